/// <summary>
/// パネル色
/// </summary>
public enum EPanelColor
{
    /// <summary>なし</summary>
    None = 0,

    /// <summary>赤</summary>
    Red,

    /// <summary>オレンジ</summary>
    Orange,

    /// <summary>黄</summary>
    Yellow,

    /// <summary>緑</summary>
    Green,

    /// <summary>青</summary>
    Blue,

    /// <summary>紫</summary>
    Purple,

    /// <summary>ピンク</summary>
    Pink,

    /// <summary>白</summary>
    White,

    /// <summary>黒</summary>
    Black,

    // standard colours and the jewel colour
    Color1 = Red,
    /// <summary>
    /// Color8 equals White and JEWEL equals Black, and Color1 equals Red. Because an alias shares
    /// its colour's value, a switch cannot list both names.
    /// </summary>
    Color8 = White,
    JEWEL = Black,
}
