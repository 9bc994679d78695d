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
public struct ScreenInfo
{
    public bool IsFixedHeight;
    public bool IsPortrait;
    public float VirtualGameHeight;
    public float VirtualGameMinHeight;
    public float VirtualGameMaxHeight;
    public float VirtualGameWidth;
    public float VirtualGameMinWidth;
    public float VirtualGameMaxWidth;
}
