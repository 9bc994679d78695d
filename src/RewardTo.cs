/// <summary>
/// 報酬の受け取り先
/// </summary>
public enum RewardTo
{
    /// <summary>
    /// Direct is zero, the value of an unassigned field.
    /// </summary>
    Direct = 0,
    PresentBox = 1,
}
