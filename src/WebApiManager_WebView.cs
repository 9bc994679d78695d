/*
 * Starts web view requests for news, help and a Twitter link, each kept as one object that is
 * created on first use and cached on the singleton. The Build*Header methods create or reuse the
 * same news and help objects but only call BuildHeader, without posting.
 */
using System.Security.Cryptography.X509Certificates;
using UnityEngine;
using UnityEngine.Networking;

public partial class WebApiManager : EngineSingleton<WebApiManager>
{
	/// <summary>
	/// When no id is passed, news_id is -1, and that value is stored as-is before Post.
	/// </summary>
	public static WebViewNews StartWebViewNews(int news_id = -1)
	{
		if (Instance.webViewNews == null)
		{
			Instance.webViewNews = new WebViewNews();
		}
		Instance.webViewNews.news_id = news_id;
		Instance.webViewNews.Post();
		return Instance.webViewNews;
	}
	/// <summary>
	/// This uses the same cached object as StartWebViewNews, so a news_id set by an earlier start
	/// call is left unchanged here.
	/// </summary>
	public static WebViewNews BuildWebViewNewsHeader(){
		if (Instance.webViewNews == null)
		{
			Instance.webViewNews = new WebViewNews();
		}
		Instance.webViewNews.BuildHeader();
		return Instance.webViewNews;
	}

	public static WebViewHelp StartWebViewHelp(int help_id = -1)
	{
		if (Instance.webViewHelp == null)
		{
			Instance.webViewHelp = new WebViewHelp();
		}
		Instance.webViewHelp.help_id = help_id;
		Instance.webViewHelp.Post();
		return Instance.webViewHelp;
	}
	/// <summary>
	/// This only builds the header, and help_id keeps whatever value the last StartWebViewHelp call
	/// stored.
	/// </summary>
	public static WebViewHelp BuildWebViewHelpHeader()
	{
		if (Instance.webViewHelp == null)
		{
			Instance.webViewHelp = new WebViewHelp();
		}
		Instance.webViewHelp.BuildHeader();
		return Instance.webViewHelp;
	}


	public static WebViewTwitter StartWebViewTwitter(TwitterLink twl)
	{
		if (Instance.webViewTwitter == null)
		{
			Instance.webViewTwitter = new WebViewTwitter();
		}
		Instance.webViewTwitter.twl = twl;
		Instance.webViewTwitter.Post();
		return Instance.webViewTwitter;
	}
}
