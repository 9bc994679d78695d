/*
 * Starts a bingo puzzle on the server and tracks WebApiManager.IsInPuzzle around the call.
 */
using System;
using UnityEngine.Networking;

public partial class WebApiManager
{
	[Serializable]
	public class ApiPuzzleStartBingo : ApiBase
	{
		[Serializable]
		public class Response : ResponseBase
		{
			public int challenge_count;
			public U_Player u_player;
			public U_StoryCardSet u_story_card_set;

			public override WebApiStatus Setup( string json, string url )
			{
				// An OK reply only produces a report; challenge_count and the player fields are
				// not loaded into client state here.
				if( base.Setup( json, url ) == WebApiStatus.OK ) {
					this.report();
				} else {
					WebApiManager.IsInPuzzle = false;
				}
				return this.StatusCode;
			}
			private void report()
			{
				reportResult( "challenge_count : " + this.challenge_count +
				              "\nu_player : [" + this.u_player +
				              "]\nu_story_card_set : [" + this.u_story_card_set +
				              "]\n" );
			}
		}
		public Response ResponseData { get { return (Response)this.response; } }

		private string url = "api/puzzle/bingstart.json";

		public ulong enemy_id;
		public int boost_type_1;
		public int boost_type_2;
		public int boost_type_3;
		public int boost_type_4;
		public int bingcard_id;
		public ulong[] unit_id_list;

		public ApiPuzzleStartBingo()
		{
			this.response = new Response();
		}

		public override void Post()
		{
			// Set before sending; Setup clears it on any non-OK status, so after a reply it stays
			// true only if the status was OK.
			WebApiManager.IsInPuzzle = true;
			this.Post( this.url );
		}
	}
}
