/// <summary>
/// Challenge range
/// </summary>
public enum ChallengeRangeId
{
    Total = 0,
    OneShot = 1,
}
