/*
 * Declares the tutorial progress request: the caller sets tutorial_progress and calls Post, which
 * sends to the progress URL; the Response keeps only the status.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;

public partial class WebApiManager
{
	[Serializable]
	public class ApiTutorialProgress : ApiBase
	{
		[Serializable]
		public class Response : ResponseBase
		{
			public override WebApiStatus Setup( string json, string url )
			{
				if( base.Setup( json, url ) == WebApiStatus.OK ) {
					this.report();
				}
				return this.StatusCode;
			}

			/// <summary>
			/// Answers the error callback at once with WebApiReact.None and ends without waiting a
			/// frame.
			/// </summary>
			public override IEnumerator OnError( Action<WebApiReact> react ) {
				react( WebApiReact.None );
				yield break;
			}

			private void report()
			{
			}
		}
		public Response ResponseData { get { return (Response)this.response; } }

		private string url = "api/tutorial/progress.json";

		public int tutorial_progress;

		public ApiTutorialProgress()
		{
			this.response = new Response();
		}

		public override void Post()
		{
			this.Post( this.url );
		}
	}
}
