/// <summary>
/// ピースに付与できる処理の種類
/// </summary>
public enum EPieceEffectType
{
    /// <summary>
    /// なし
    /// </summary>
    None = 0,

    /// <summary>
    /// 耐久力があり、0になるまで破壊できない
    /// </summary>
    Durable = 1,

    /// <summary>
    /// ドロップ時にTimer+=Paramしてマイナスになると消す
    /// </summary>
    DeleteTimer = 2,

    /// <summary>
    /// コンプリート時にTimer+=Paramしてマイナスになるとパネルを変更する
    /// </summary>
    ChangeTimer = 3,

    /// <summary>
    /// 消された時、Param1=消したピースの個数、ドロップ時、Param2=一部消した時のサイズ
    /// </summary>
    MatchNum = 4,

    /// <summary>
    /// 消された時にバトル時間をParamだけ変更
    /// </summary>
    TimeChange = 5,

    /// <summary>
    /// 消された時に得点をParam倍にする
    /// </summary>
    ScoreBoost = 1001,

    /// <summary>
    /// 消されても消えない
    /// </summary>
    DurableOnMatch = 1002,

    /// <summary>
    /// Param=敵HP0.?%またはParam2=高得点消し時得点?.?%
    /// </summary>
    ScoreBoostSplit = 1003,

    /// <summary>
    /// 消えた時、Bombピース（Param*Param2*Param3個）を周辺に出現させる 
    /// </summary>
    ShapeBomb = 2001,

    /// <summary>
    /// 消えた時、Param%の確率で元の位置にもピースを復帰させる
    /// </summary>
    PieceReturn = 2002,

    /// <summary>
    /// 敵HP回復が一部封印
    /// </summary>
    BubbleBomb = 2003,

    /// <summary>
    /// Param*Param2回スキル発動後、?%の確率でスタンドピースと入れ替え
    /// </summary>
    EraseBomb = 2004,
}
