// Stands in for the GrowthPush SDK (push analytics): it keeps the events tracked, in order.
using System.Collections.Generic;

public class GrowthPush
{
	private static readonly GrowthPush instance = new GrowthPush();

	public readonly List<string> TrackedEvents = new List<string>();

	public static GrowthPush GetInstance()
	{
		return instance;
	}

	public void TrackEvent(string name)
	{
		// Only records the name; unlike the GrowthPush SDK, nothing is sent to its service.
		TrackedEvents.Add(name);
	}
}
