// Stands in for the SocialConnector plugin (the device's share sheet): it keeps what it was last asked to share.
namespace SocialConnector
{
	public static class SocialConnector
	{
		public static string LastText { get; private set; }
		public static string LastUrl { get; private set; }
		public static string LastImagePath { get; private set; }

		public static void Share(string text, string url, string textureUrl)
		{
			LastText = text;
			LastUrl = url;
			LastImagePath = textureUrl;
		}
	}
}
