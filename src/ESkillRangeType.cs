/// <summary>
/// スキル範囲の入力方法
/// </summary>
public enum ESkillRangeType
{
    /// <summary>
    /// なし
    /// </summary>
    None = 0,

    /// <summary>
    /// どこでも残りTap数指定
    /// </summary>
    Anywhere = 1,

    /// <summary>
    /// 指定エリア
    /// </summary>
    Range_Static = 2,

    /// <summary>
    /// 指定エリアTap
    /// </summary>
    Range_Tap,

    /// <summary>
    /// 範囲外Tap
    /// </summary>
    Exclude_Point_Tap,

    /// <summary>
    /// 指定方向Flick
    /// </summary>
    Line1_Flick,

    /// <summary>
    /// ランダム指定対象
    /// </summary>
    Range_Random,

    /// <summary>
    /// ランダム指定エリアTap
    /// </summary>
    Random_In_Range,

    /// <summary>
    /// ランダム指定エリアTapかぶり禁止
    /// </summary>
    Random_In_Range_NoOverLap,

    // range tests of the input kinds
    Tap_Piece = Range_Tap,
    /// <summary>
    /// Tap_EnemyPlayer equals Exclude_Point_Tap, and Tap_Piece equals Range_Tap.
    /// </summary>
    Tap_EnemyPlayer = Exclude_Point_Tap,
    /// <summary>
    /// Flick_Piece and Flick_Area both equal Line1_Flick. The three cannot be told apart at
    /// runtime, and ToString may return any of them.
    /// </summary>
    Flick_Piece = Line1_Flick,
    Flick_Area = Line1_Flick,
}
