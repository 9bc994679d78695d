// Stands in for the Adjust SDK (com.adjust.sdk, install analytics): it keeps the session callback parameters set.
using System.Collections.Generic;

namespace com.adjust.sdk
{
	public static class Adjust
	{
		public static readonly Dictionary<string, string> SessionCallbackParameters = new Dictionary<string, string>();

		/// <summary>
		/// Values are only stored here; the real SDK also sends them with each session.
		/// </summary>
		public static void addSessionCallbackParameter(string key, string value)
		{
			SessionCallbackParameters[key] = value;
		}
	}
}
