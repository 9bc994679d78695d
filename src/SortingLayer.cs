/// <summary>
/// ソーティングレイヤー
/// </summary>
public enum SortingLayer
{
    /// <summary>Defaultレイヤー</summary>
    Default = 0,
    /// <summary>SortingLayer.UI_1のレイヤー</summary>
    UI,
    /// <summary>SortingLayer.UI_FX_1のレイヤー</summary>
    UiFx,
    /// <summary>SortingLayer.PopUpのレイヤー</summary>
    PopUp,
}

/// <summary>
/// ソートレイヤーIDを管理しているクラス
/// </summary>
public static class SortingLayerID
{
    /// <summary> Defaultレイヤー </summary>
    public const int Default = 0;
    /// <summary>UI_1のレイヤー</summary>
    public const int UI = 1931806709;
    /// <summary>UI_MODEL_1のレイヤー</summary>
    public const int UiModel = 1555762863;
    /// <summary>UI_FADE_EXのレイヤー</summary>
    public const int UiFadeEx = 1951900221;
    /// <summary>UI_OVERLAY_1のレイヤー</summary>
    public const int UiOverlay = -563598801;
    /// <summary>UI_FX_1のレイヤー</summary>
    public const int UiFx = 1716700315;
    /// <summary>UI_FADE_1のレイヤー</summary>
    public const int UiFade = -1150688065;
}
