/*
 * Tells the server a bingo puzzle was abandoned. The request has no fields of its own, and Setup
 * only checks the status, since the reply carries no data and the report is empty.
 */
using System;
using UnityEngine.Networking;

public partial class WebApiManager
{
	[Serializable]
	public class ApiPuzzleRetireBingo : ApiBase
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
			private void report()
			{
			}
		}
		public Response ResponseData { get { return (Response)this.response; } }

		private string url = "api/puzzle/bingretire.json";

		public ApiPuzzleRetireBingo()
		{
			this.response = new Response();
		}

		public override void Post()
		{
			this.Post( this.url );
		}
	}
}
