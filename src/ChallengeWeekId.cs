/// <summary>
/// Day of week of a weekly challenge
/// </summary>
public enum ChallengeWeekId
{
	/// <summary>
	/// Numbering matches System.DayOfWeek, Sunday 0 through Saturday 6.
	/// </summary>
	Sunday = 0,
	Monday = 1,
	Tuesday = 2,
	Wednesday = 3,
	Thursday = 4,
	Friday = 5,
	Saturday = 6,
}
