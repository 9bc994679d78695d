/// <summary>
/// ピースカテゴリ
/// </summary>
public enum EPieceCategory
{
    /// <summary>なし、全て</summary>
    None = 0,

    /// <summary>普通ピース</summary>
    Normal = 1,

    /// <summary>キャラピース</summary>
    Piece = 2,

    /// <summary>爆弾ピース</summary>
    Bomb = 3,

    /// <summary>スタンドピース</summary>
    Stand = 4,

    /// <summary>属性ピース</summary>
    Elemental = 5,

    /// <summary>空白ピース</summary>
    Blank = 6,

    /// <summary>敵ピース</summary>
    Enemy = 7,

    /// <summary>味方属性バフ</summary>
    Buff = 8,

    /// <summary>敵属性デバフ</summary>
    DeBuff = 9,
}
