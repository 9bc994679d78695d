/// <summary>
/// スキルの対象種
/// </summary>
public enum ESkillTargetType
{
    /// <summary>なし</summary>
    None = 0,

    /// <summary>全て</summary>
    Everything,

    /// <summary>オブジェクト全て</summary>
    Object_All,

    /// <summary>キャラ全て</summary>
    Piece_All,

    /// <summary>自身のみ</summary>
    Piece_Me,

    /// <summary>スキルの指定</summary>
    Piece_Him,

    /// <summary>全味方</summary>
    Piece_Party,

    /// <summary>自身以外</summary>
    Piece_Excluding_Me,

    /// <summary>味方+スタン以外</summary>
    Piece_Excluding_Him,

    /// <summary>対象指定</summary>
    Piece_Them,

    /// <summary>ジャミング状態の味方キャラ</summary>
    Piece_Jammer,

    /// <summary>敵キャラ</summary>
    Piece_Enemy,

    /// <summary>爆弾オブジェクト全て</summary>
    Bomb_All,

    /// <summary>通常爆弾オブジェクト</summary>
    Bomb_Normal,

    /// <summary>特殊なオブジェクト</summary>
    Bomb_Special,

    /// <summary>スタンドオブジェクト全て</summary>
    Stand_All,

    /// <summary>自身のスタンドオブジェクト</summary>
    Stand_Me,

    /// <summary>味方のスタンドオブジェクト</summary>
    Stand_Him,

    /// <summary>リーダー</summary>
    Piece_Leader,

    /// <summary>サブ</summary>
    Piece_Sub,

    /// <summary>通常ピースキャラ</summary>
    Standard_Pieces_Stand = 32,

    /// <summary>通常爆弾</summary>
    Normal_Bomb = 33,

    /// <summary>敵デバフピース</summary>
    Normal_Enemy_DeBuff = 34,

    /// <summary>通常+爆弾+デバフ</summary>
    Normal_Bomb_Elem_DeBuff = 35,

    /// <summary>通常+属性デバフ+属性バフ</summary>
    Normal_Buff_DeBuff = 36,

    /// <summary>通常ピースキャラ+スタンド</summary>
    Standard_Erase = 37,

    /// <summary>自身以外(爆弾以外)</summary>
    Piece_Me_ExcludeBomb = 38,

    /// <summary>敵+敵の使用スタンド</summary>
    Enemy_Use_Pieces = 39,

    /// <summary>全て爆弾以外</summary>
    Except_Bomb = 40,

    /// <summary>オブジェクト全て</summary>
    Everything_And_Blank = 41,

    /// <summary>敵</summary>
    Enemy_And_Blank = 42,

    /// <summary>味方キャラ+スタンド(爆弾以外)</summary>
    Piece_Excluding_Him_Bomb = 43,

    /// <summary>キャラ(爆弾以外)</summary>
    Piece_Him_Excluding_Bomb = 44,
}
