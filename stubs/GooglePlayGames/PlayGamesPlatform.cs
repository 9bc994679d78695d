// Stands in for Google Play Games (GooglePlayGames): the sign-in service, which stays signed out.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		private class LocalUser : ILocalUser
		{
			public bool authenticated { get { return false; } }

			/// <summary>
			/// Fails at once here and authenticated stays false; the real plugin tries to sign in.
			/// </summary>
			public void Authenticate(Action<bool> callback)
			{
				callback(false);
			}
		}

		private static PlayGamesPlatform instance;
		private readonly LocalUser user = new LocalUser();

		public static PlayGamesPlatform Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new PlayGamesPlatform();
				}
				return instance;
			}
		}

		// Makes Play Games the platform behind UnityEngine.Social.
		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			return Instance;
		}

		public ILocalUser localUser
		{
			get { return user; }
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			callback(false);
		}

		/// <summary>
		/// Empty here; the real one opens the achievements screen.
		/// </summary>
		public void ShowAchievementsUI()
		{
		}

		public void SignOut()
		{
		}
	}
}

namespace GooglePlayGames.BasicApi
{
	public enum CommonStatusCodes
	{
	}

	public enum Gravity
	{
	}

	public class PlayerStats
	{
	}

	public struct PlayGamesClientConfiguration
	{
	}
}

namespace GooglePlayGames.BasicApi.Events
{
	public interface IEvent
	{
	}
}

namespace GooglePlayGames.BasicApi.Multiplayer
{
	public class Invitation
	{
	}
}

namespace GooglePlayGames.BasicApi.Nearby
{
	public interface INearbyConnectionClient
	{
	}
}

namespace GooglePlayGames.OurUtils
{
	public static class Logger
	{
	}
}

namespace GooglePlayGames.Native.PInvoke
{
	public class PlatformConfiguration
	{
	}
}
