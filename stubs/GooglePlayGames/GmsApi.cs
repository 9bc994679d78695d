// Stands in for the Google Play services Java bindings (Com.Google.Android.Gms.*) that the game's Play Games files name; the rest of them are in src.
namespace Com.Google.Android.Gms.Common.Api
{
	/// <summary>
	/// Empty, unlike the Play services class, whose members are all missing here.
	/// </summary>
	public class GoogleApiClient
	{
	}

	public interface PendingResult<R>
	{
	}

	public class Status
	{
	}
}

namespace Com.Google.Android.Gms.Games.Stats
{
	public class Stats_LoadPlayerStatsResultObject
	{
	}
}
