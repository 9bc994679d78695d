/// <summary>
/// ミッションの集計範囲
/// </summary>
public enum MissionRangeId
{
    /// <summary>
    /// Total is zero, so an unset field reads as Total.
    /// </summary>
    Total = 0,
    OneShot = 1,
}
