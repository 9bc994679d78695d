/*
 * Shared enums and delegate types for WebApiManager. OnError and OnFinished match the Response
 * OnError and Setup overrides, and DelegateFlowError returns a coroutine.
 */
using System;
using System.Collections;

public partial class WebApiManager
{
	public enum BannerType
	{
		Both = 1,
		Home = 2,
		Shop = 3,
	}

	public delegate IEnumerator DelegateFlowError( WebApiStatus statusCode, int errorCode );

	public enum LoginBonusType
	{
		Daily = 1,
		Event = 2,
		Comeback = 3,
	}

	public delegate IEnumerator OnError( Action<WebApiReact> callback );

	public delegate WebApiStatus OnFinished( string json, string url );

	public enum TwitterLink
	{
		Login = 0,
		Del = 1,
		Transfer = 2,
	}
}
