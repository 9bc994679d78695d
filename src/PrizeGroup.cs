/// <summary>
/// 景品グループ
/// </summary>
public enum PrizeGroup
{
    /// <summary>
    /// Each _up member takes the even value just below its plain letter.
    /// </summary>
    S_up = 0,
    S = 1,
    A_up = 2,
    A = 3,
    B_up = 4,
    B = 5,
    C_up = 6,
    C = 7,
}
