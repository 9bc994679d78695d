/*
 * Declares three tutorial gasha requests on WebApiManager. Each is an ApiBase whose constructor
 * installs its own Response and whose Post sends to a fixed relative URL. Each Response.Setup
 * defers to the base parse, writes its report only when the status is OK, and returns StatusCode
 * either way.
 */
using System;
using UnityEngine.Networking;

public partial class WebApiManager
{
	[Serializable]
	public class ApiTutorialGashaList : ApiBase
	{
		[Serializable]
		public class Response : ResponseBase
		{
			public M_Gasha[] m_gasha;
			public M_GashaBox[] m_gasha_box;

			public override WebApiStatus Setup( string json, string url )
			{
				if( base.Setup( json, url ) == WebApiStatus.OK ) {
					this.report();
				}
				return this.StatusCode;
			}
			private void report()
			{
				// Null arrays are reported with a length of 0 instead of throwing.
				reportResult( "m_gasha : [" + this.m_gasha +
				              "], " + ( this.m_gasha != null ? this.m_gasha.Length : 0 ) +
				              "\nm_gasha_box : [" + this.m_gasha_box +
				              "], " + ( this.m_gasha_box != null ? this.m_gasha_box.Length : 0 ) +
				              "\n" );
			}
		}
		/// <summary>
		/// The cast relies on the constructor having stored a Response of this nested type.
		/// </summary>
		public Response ResponseData { get { return (Response)this.response; } }

		private string url = "api/tutorial/gashalist.json";

		public ApiTutorialGashaList()
		{
			this.response = new Response();
		}

		public override void Post()
		{
			this.Post( this.url );
		}
	}

	[Serializable]
	public class ApiTutorialGashaBoxTicket : ApiBase
	{
		[Serializable]
		public class Response : ResponseBase
		{
			public ulong unit_id;
			public override WebApiStatus Setup( string json, string url )
			{
				if( base.Setup( json, url ) == WebApiStatus.OK ) {
					this.report();
				}
				return this.StatusCode;
			}
			private void report()
			{
				reportResult( "unit_id : " + this.unit_id + "\n" );
			}
		}
		public Response ResponseData { get { return (Response)this.response; } }

		private string url = "api/tutorial/gashaboxticket.json";

		/// <summary>
		/// Left for the caller to fill before Post; this class does not read them itself.
		/// </summary>
		public int gasha_id;
		public int gasha_ticket_id;

		public ApiTutorialGashaBoxTicket()
		{
			this.response = new Response();
		}

		public override void Post()
		{
			this.Post( this.url );
		}
	}

	[Serializable]
	public class ApiTutorialGashaDecide : ApiBase
	{
		[Serializable]
		public class Response : ResponseBase
		{
			public override WebApiStatus Setup( string json, string url )
			{
				// The decide reply has no fields here, so only the status matters.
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

		private string url = "api/tutorial/gashadecide.json";

		public ApiTutorialGashaDecide()
		{
			this.response = new Response();
		}

		public override void Post()
		{
			this.Post( this.url );
		}
	}
}
