using System;

public static class Utility
{
	/// <summary>
	/// Unix time (seconds) of a date and a time written as hhmmss.
	/// </summary>
	public static long MakeTimestamp(int year, int month, int day, int hhmmss)
	{
		DateTime date = new DateTime(year, month, day, hhmmss / 10000, hhmmss / 100 % 100, hhmmss % 100);
		return (long)(date - AppClient.BaseUnixTime).TotalSeconds;
	}
}
