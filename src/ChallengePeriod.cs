/// <summary>
/// Challenge period
/// </summary>
public enum ChallengePeriod
{
	None = 0,
	Permanent = 1,
	Daily = 2,
	Weekly = 3,
}
