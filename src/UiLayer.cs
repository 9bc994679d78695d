/// <summary>
/// UIレイヤー
/// </summary>
public enum UiLayer
{
    /// <summary>
    /// Values ascend from Base at 100 to PopUp at 1900, with uneven gaps.
    /// </summary>
    Base = 100,
    SelectionWindow = 200,
    DetailWindow = 300,
    TopWindow = 400,
    BuildingModel = 1000,
    OverModel = 1500,
    PopUp = 1900,
}
