/// <summary>
/// 画面の向き
/// </summary>
public enum ScreenMode
{
    Portrait,
    LandScape,
    LandScape2
}

/// <summary>
/// 仮想画面サイズ情報
/// </summary>
public static class EngineConfig
{
    public static bool IsFixedHeight = false;
    public static bool IsPortrait = true;
    /// <summary>
    /// The default virtual height of 1138 lies inside the 960 to 1386 range given next.
    /// </summary>
    public static float VirtualGameHeight = 1138f;
    public static float VirtualGameMinHeight = 960f;
    public static float VirtualGameMaxHeight = 1386f;
    /// <summary>
    /// All three width values are 640, so height is the only dimension with a range.
    /// </summary>
    public static float VirtualGameWidth = 640f;
    public static float VirtualGameMinWidth = 640f;
    public static float VirtualGameMaxWidth = 640f;
}
