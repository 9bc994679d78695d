/*
 * Request and reply types for the friend, shop, web view and puzzle server calls, nested in the
 * WebApiManager singleton. Most call classes create their own Response in the constructor, post to
 * a relative path, and expose that reply through ResponseData, which casts the inherited response
 * field. Most replies run the base Setup first. Only when it returns OK do they copy values into
 * shared WebApiManager state or AppClient's player stores and log a summary; they return
 * StatusCode in every case. The web view replies keep the raw page and set a 200 status
 * themselves. The two puzzle start calls raise IsInPuzzle on Post and lower it again when the
 * reply is not OK.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Networking;

public partial class WebApiManager : EngineSingleton<WebApiManager>
{
	public partial class ApiFriendFollowIds : ApiBase
	{
		public override void Post() { Post (url); }
		/// <summary>
		/// ResponseData is a plain cast of the inherited response field, so it only works while
		/// response holds this class's Response; any other object makes the cast throw
		/// InvalidCastException.
		/// </summary>
		public Response ResponseData { get { return (Response)response; } }
		[System.Serializable]
		public class Response : ResponseBase
		{
			public Response() {}
			/// <summary>
			/// follow_count and follow_ids arrive as separate reply fields, and nothing here checks
			/// that the count equals the array length.
			/// </summary>
			public int follow_count;
			public long[] follow_ids;

			/// <summary>
			/// This is the shape most replies in this class share: base.Setup decides the status,
			/// and the follow-up step runs only on OK. A failed reply therefore leaves shared state
			/// as it was, and the caller still gets the status.
			/// </summary>
			public override WebApiStatus Setup(string json, string url)
			{
				if (base.Setup(json, url) == WebApiStatus.OK)
				{
					report();
				}
				return StatusCode;
			}
			private void report()
			{
			}
		}
	}
	
	[System.Serializable]
	public class ApiFriendFollowList : ApiBase
	{
		private string url = "api/friend/followlist.json";
		/// <summary>
		/// Installing the Response here is what lets ResponseData's cast succeed once the reply has
		/// been set up.
		/// </summary>
		public ApiFriendFollowList() { response = new Response(); }
		public override void Post() { Post (url); }
		public Response ResponseData { get { return (Response)response; } }
		/// <summary>
		/// This id list belongs to the call object, not to its reply: the caller fills it before
		/// Post, and the reply carries full VisitPlayer records in u_follow instead.
		/// </summary>
		public long[] follow_ids;
		[System.Serializable]
		public class Response : ResponseBase
		{
			public VisitPlayer[] u_follow;
			public Response() {}

			public override WebApiStatus Setup(string json, string url)
			{
				if (base.Setup(json, url) == WebApiStatus.OK)
				{
					report();
				}
				return StatusCode;
			}
			private void report()
			{
			}
		}
	}
	
	[System.Serializable]
	public class ApiFriendFollowerIds : ApiBase
	{
		private string url = "api/friend/followerids.json";
		public ApiFriendFollowerIds() { response = new Response(); }
		public override void Post() { Post (url); }
		public Response ResponseData { get { return (Response)response; } }
		[System.Serializable]
		public class Response : ResponseBase
		{
			public Response() {}
			/// <summary>
			/// The follower side mirrors ApiFriendFollowIds: a count plus an id array, with no
			/// cross-check between them.
			/// </summary>
			public int follower_count;
			public long[] follower_ids;
			public override WebApiStatus Setup(string json, string url)
			{
				if (base.Setup(json, url) == WebApiStatus.OK)
				{
					report();
				}
				return StatusCode;
			}
			private void report()
			{
			}
		}
	}

	[System.Serializable]
	public class ApiFriendFollowerList : ApiBase
	{
		private string url = "api/friend/followerlist.json";
		public ApiFriendFollowerList() { response = new Response(); }
		public override void Post() { Post (url); }
		public Response ResponseData { get { return (Response)response; } }
		/// <summary>
		/// This is the caller-filled id list for the follower list call, the counterpart of
		/// follow_ids on ApiFriendFollowList.
		/// </summary>
		public long[] follower_ids;
		[System.Serializable]
		public class Response : ResponseBase
		{
			public Response() {}
			public VisitPlayer[] u_follower;
			public override WebApiStatus Setup(string json, string url)
			{
				if (base.Setup(json, url) == WebApiStatus.OK)
				{
					report();
				}
				return StatusCode;
			}
			private void report()
			{
			}
		}
	}

	[System.Serializable]
	public class ApiFriendIds : ApiBase
	{
		private string url = "api/friend/ids.json";
		public ApiFriendIds() { response = new Response(); }
		public override void Post() { Post (url); }
		public Response ResponseData { get { return (Response)response; } }
		[System.Serializable]
		public class Response : ResponseBase
		{
			public Response() {}
			/// <summary>
			/// This reply combines both directions of ApiFriendFollowIds and ApiFriendFollowerIds
			/// in one answer: two counts and two id arrays.
			/// </summary>
			public int follow_count;
			public int follower_count;
			public long[] follow_ids;
			public long[] follower_ids;
			public override WebApiStatus Setup(string json, string url)
			{
				if (base.Setup(json, url) == WebApiStatus.OK)
				{
					report();
				}
				return StatusCode;
			}
			private void report()
			{
			}
		}
	}
	
	[System.Serializable]
	public class ApiFriendList : ApiBase
	{
		private string url = "api/friend/list.json";
		public ApiFriendList() { response = new Response(); }
		public override void Post() { Post (url); }
		public Response ResponseData { get { return (Response)response; } }
		/// <summary>
		/// Both id lists sit on the call, so one Post can ask for follow and follower records
		/// together; they come back as u_follow and u_follower.
		/// </summary>
		public long[] follow_ids;
		public long[] follower_ids;
		[System.Serializable]
		public class Response : ResponseBase
		{
			public Response() {}
			public VisitPlayer[] u_follow;
			public VisitPlayer[] u_follower;
			public override WebApiStatus Setup(string json, string url)
			{
				if (base.Setup(json, url) == WebApiStatus.OK)
				{
					report();
				}
				return StatusCode;
			}
			private void report()
			{
			}
		}
	}

	[System.Serializable]
	public class ApiFriendSearch : ApiBase
	{
		private string url = "api/friend/search.json";
		public ApiFriendSearch() { response = new Response(); }
		public override void Post() { Post (url); }
		public Response ResponseData { get { return (Response)response; } }
		/// <summary>
		/// public_id names the player to look up. The reply holds a single VisitPlayer rather than
		/// an array.
		/// </summary>
		public long public_id;
		[System.Serializable]
		public class Response : ResponseBase
		{
			public Response() {}
			public VisitPlayer search_player;
			public override WebApiStatus Setup(string json, string url)
			{
				if (base.Setup(json, url) == WebApiStatus.OK)
				{
					report();
				}
				return StatusCode;
			}
			private void report()
			{
			}
		}
	}

	[System.Serializable]
	public class ApiFriendRoom : ApiBase
	{
		private string url = "api/friend/room.json";
		public ApiFriendRoom() { response = new Response(); }
		public override void Post() { Post (url); }
		public Response ResponseData { get { return (Response)response; } }
		public long public_id;
		[System.Serializable]
		public class Response : ResponseBase
		{
			public Response() {}
			/// <summary>
			/// This call asks by public_id like the search call, but its reply carries a
			/// VisitPlayerRoom instead of a VisitPlayer.
			/// </summary>
			public VisitPlayerRoom player_room;
			public override WebApiStatus Setup(string json, string url)
			{
				if (base.Setup(json, url) == WebApiStatus.OK)
				{
					report();
				}
				return StatusCode;
			}
			private void report()
			{
			}
		}
	}

	[System.Serializable]
	public class ApiFriendBene : ApiBase
	{
		private string url = "api/friend/bene.json";
		public ApiFriendBene() { response = new Response(); }
		public override void Post() { Post (url); }
		public Response ResponseData { get { return (Response)response; } }
		public long public_id;
		[System.Serializable]
		public class Response : ResponseBase
		{
			public Response() {}
			public int challenge_count;
			public override WebApiStatus Setup(string json, string url)
			{
				if (base.Setup(json, url) == WebApiStatus.OK)
				{
					// On OK the server's challenge_count is written to the shared
					// ChallengeClearCount. A non-OK reply keeps the previous count.
					ChallengeClearCount = challenge_count;
					report();
				}
				return StatusCode;
			}
			private void report()
			{
				// The log line has the form "challenge_count : 3" plus a newline when the server
				// returns 3.
				reportResult("challenge_count : " + challenge_count + "\n");
			}
		}
	}

	[System.Serializable]
	public class ApiFriendUnfollow : ApiBase
	{
		private string url = "api/friend/unfollow.json";
		public ApiFriendUnfollow() { response = new Response(); }
		public override void Post() { Post (url); }
		public Response ResponseData { get { return (Response)response; } }
		public long public_id;
		[System.Serializable]
		public class Response : ResponseBase
		{
			public Response() {}
			public override WebApiStatus Setup(string json, string url)
			{
				if (base.Setup(json, url) == WebApiStatus.OK)
				{
					// A successful unfollow raises the shared EnableUpdateFriendIds flag; a failed
					// one leaves the flag as it was.
					EnableUpdateFriendIds = true;
					report();
				}
				return StatusCode;
			}
			private void report()
			{
			}
		}
	}
	
	[System.Serializable]
	public class ApiFriendUnfollower : ApiBase
	{
		private string url = "api/friend/unfollower.json";
		public ApiFriendUnfollower() { response = new Response(); }
		public override void Post() { Post (url); }
		public Response ResponseData { get { return (Response)response; } }
		public long public_id;
		[System.Serializable]
		public class Response : ResponseBase
		{
			public Response() {}
			public override WebApiStatus Setup(string json, string url)
			{
				if (base.Setup(json, url) == WebApiStatus.OK)
				{
					// This is the follower-side counterpart of ApiFriendUnfollow: on OK only, it
					// raises EnableUpdateFriendFollowerIds.
					EnableUpdateFriendFollowerIds = true;
					report();
				}
				return StatusCode;
			}
			private void report()
			{
			}
		}
	}

	[System.Serializable]
	public class ApiShopCheck : ApiBase
	{
		private string url = "api/shop/androidcheck.json";
		public ApiShopCheck() { response = new Response(); }
		public override void Post() { Post (url); }
		public Response ResponseData { get { return (Response)response; } }
		/// <summary>
		/// product_key is set by the caller before Post; the reply answers with a token string.
		/// </summary>
		public string product_key;
		[System.Serializable]
		public class Response : ResponseBase
		{
			public Response() {}
			public string token;
			public override WebApiStatus Setup(string json, string url)
			{
				if (base.Setup(json, url) == WebApiStatus.OK)
				{
					// The token becomes PlayerId. A null or empty token gives 0, and "42" gives
					// 42. A non-numeric token makes int.Parse throw FormatException, and one
					// outside the int range throws OverflowException, so report then does not run.
					PlayerId = string.IsNullOrEmpty(token)?0:int.Parse(token);
					report();
				}
				return StatusCode;
			}
			/// <summary>
			/// Both the ProductException case and every other status react with PopupDialog, so
			/// every error of this call shows the dialog; yield break ends the coroutine right
			/// after the single react call.
			/// </summary>
			public override IEnumerator OnError(Action<WebApiReact> react)
			{
				switch (StatusCode)
				{
				case WebApiStatus.ProductException:
					react(WebApiReact.PopupDialog);yield break;
				default:
					react(WebApiReact.PopupDialog);yield break;
				}
			}
			private void report()
			{
				reportResult("token : " + token + "\n");
			}
		}
	}

	[System.Serializable]
	public class ApiShopVerify : ApiBase
	{
		private string url = "api/shop/androidverify.json";
		public ApiShopVerify() { response = new Response(); }
		public override void Post() { Post (url); }
		public Response ResponseData { get { return (Response)response; } }
		/// <summary>
		/// purchase_data and signature are filled by the caller before Post and travel with the
		/// verify call.
		/// </summary>
		public string purchase_data;
		public string signature;
		[System.Serializable]
		public class Response : ResponseBase
		{
			public Response() {}
			public string purchase_token;
			public string transactionID { get; set; }
			public int this_month_charge;
			public string box_hash;
			public int box_count;
			public U_Player u_player;
			public U_Product[] u_product;
			public override WebApiStatus Setup(string json, string url)
			{
				if (base.Setup(json, url) == WebApiStatus.OK)
				{
					// box_count is only taken when box_hash is non-empty. For example, box_hash ""
					// with box_count 5 leaves PresentBoxCount unchanged, while any non-empty hash
					// sets it to 5.
					if (!string.IsNullOrEmpty(box_hash))
						PresentBoxCount = box_count;
					// The player and product loads come before
					// LoadPlayerData(ResourceManager.PlayerData), which runs after both. The
					// stored receipt for transactionID is deleted only after all of these loads
					// have run on an OK reply.
					AppClient.LoadPlayer(u_player, true);
					AppClient.LoadPlayerProduct(u_product);
					AppClient.LoadPlayerData(ResourceManager.PlayerData);
					PurchasingManager.DeleteReceipt(transactionID);
					report();
				}
				return StatusCode;
			}

			/// <summary>
			/// Only a ProductException with ErrorCode 2, 3 or 11 deletes the stored receipt before
			/// the dialog. Every other error code, and every other status, shows the same
			/// PopupDialog and keeps the receipt.
			/// </summary>
			public override IEnumerator OnError(Action<WebApiReact> react)
			{
				switch (StatusCode)
				{
				case WebApiStatus.ProductException:
					switch (ErrorCode)
					{
					case 2:
					case 3:
					case 11:
						PurchasingManager.DeleteReceipt(transactionID);
						react(WebApiReact.PopupDialog);
						break;
					default:
						react(WebApiReact.PopupDialog);
						break;
					}
					yield break;
				default:
					react(WebApiReact.PopupDialog);yield break;
				}
			}
			private void report()
			{
				// Arrays are concatenated as objects, so the log shows the array's type text
				// followed by its element count, with 0 when u_product is null.
				reportResult("purchase_token : " + purchase_token + "\nthis_month_charge : " + this_month_charge + "\nbox_hash : " + box_hash + "\nbox_count : " + box_count
					+ "\nu_player : [" + u_player + "]"
					+ "\nu_product : [" + u_product + "], " + ((u_product != null) ? u_product.Length : 0) + "\n");
			}
		}
	}

	[System.Serializable]
	public class ApiShopErrorlog : ApiBase
	{
		private string url = "api/shop/errorlog.json";
		public ApiShopErrorlog() { response = new Response(); }
		public override void Post() { Post (url); }
		public Response ResponseData { get { return (Response)response; } }
		/// <summary>
		/// error_log is the text the caller sends; the reply has no fields of its own.
		/// </summary>
		public string error_log;
		[System.Serializable]
		public class Response : ResponseBase
		{
			public Response() { }
			public override WebApiStatus Setup(string json, string url)
			{
				if (base.Setup(json, url) == WebApiStatus.OK)
				{
					report();
				}
				return StatusCode;
			}
			/// <summary>
			/// Unlike the other shop calls, every error status here reacts with None, so a failed
			/// error-log post shows no dialog.
			/// </summary>
			public override IEnumerator OnError(Action<WebApiReact> react)
			{
				switch (StatusCode)
				{
				default:
					react(WebApiReact.None);yield break;
				}
			}
			private void report()
			{
			}
		}
	}

	[System.Serializable]
	public class WebViewNews : ApiBase
	{
		/// <summary>
		/// There are two path templates: index 0 is the list page and index 1 takes the id through
		/// string.Format.
		/// </summary>
		private string[] url = new string[] {
			"webview/news/list.html",
			"webview/news/detail/{0}.html"
		};
		public WebViewNews() { response = new Response(); }
		public override void Post()
		{
			// A negative news_id selects the list page. Any other value, including the default 0,
			// formats the detail path: news_id 7 gives "webview/news/detail/7.html", and 0 gives
			// "webview/news/detail/0.html".
			if (news_id < 0)
				Post (url[0]);
			else
				Post(string.Format(url[1], news_id));
		}
		public int news_id { get; set; }
		public Response ResponseData { get { return (Response)response; } }
		// parameter build
		public void BuildHeader() { EngineSingleton<WebApiManager>.Instance.requestHeader.SetHeader(); }
		// key取得
		private string getHeaderKey(RequestHeader.Key key) { return EngineSingleton<WebApiManager>.Instance.requestHeader.GetHeaderKey(key); }
		// value取得
		private string getHeaderValue(RequestHeader.Key key) { return EngineSingleton<WebApiManager>.Instance.requestHeader.GetHeaderValue(key); }
		/// <summary>
		/// Returns a flat array that alternates header key and value, twelve pairs and twenty-four
		/// strings in all. The values are read from the shared requestHeader when this method runs,
		/// not when the call object is built.
		/// </summary>
		public string[] GetHeaderFields()
		{
			return new string[] {
				// X_Platform
				getHeaderKey(RequestHeader.Key.X_Platform), getHeaderValue(RequestHeader.Key.X_Platform),
				// X_PlatformVersion
				getHeaderKey(RequestHeader.Key.X_PlatformVersion), getHeaderValue(RequestHeader.Key.X_PlatformVersion),
				// X_Model
				getHeaderKey(RequestHeader.Key.X_Model), getHeaderValue(RequestHeader.Key.X_Model),
				// X_Sim
				getHeaderKey(RequestHeader.Key.X_Sim), getHeaderValue(RequestHeader.Key.X_Sim),
				// X_Uuid
				getHeaderKey(RequestHeader.Key.X_Uuid), getHeaderValue(RequestHeader.Key.X_Uuid),
				// X_PlatformUserId
				getHeaderKey(RequestHeader.Key.X_PlatformUserId), getHeaderValue(RequestHeader.Key.X_PlatformUserId),
				// X_AdId
				getHeaderKey(RequestHeader.Key.X_AdId), getHeaderValue(RequestHeader.Key.X_AdId),
				// X_RequestId
				getHeaderKey(RequestHeader.Key.X_RequestId), getHeaderValue(RequestHeader.Key.X_RequestId),
				// X_AppVersion
				getHeaderKey(RequestHeader.Key.X_AppVersion), getHeaderValue(RequestHeader.Key.X_AppVersion),
				// X_Encryption
				getHeaderKey(RequestHeader.Key.X_Encryption), getHeaderValue(RequestHeader.Key.X_Encryption),
				// X_PublicId
				getHeaderKey(RequestHeader.Key.X_PublicId), getHeaderValue(RequestHeader.Key.X_PublicId),
				// X_MasterLastUpdated
				getHeaderKey(RequestHeader.Key.X_MasterLastUpdated), getHeaderValue(RequestHeader.Key.X_MasterLastUpdated),
			};
		}
		[System.Serializable]
		public class Response : ResponseBase
		{
			public Response() {}
			public string html { get; private set; }
			public string cookie { get; private set; }
			/// <summary>
			/// Setup does not call base.Setup. The body is kept as-is in html, so the page content
			/// does not affect the outcome.
			/// </summary>
			public override WebApiStatus Setup(string html, string url)
			{
				this.html = html;
				// The cookie is copied from the shared WebViewCookie at the moment the reply is
				// set up.
				this.cookie = WebViewCookie;
				// status_code is set to 200 directly, and StatusCode is derived from it for the
				// return value.
				status_code = 200;
				return StatusCode;
			}
			private void report()
			{
			}
		}
	}

	[System.Serializable]
	public class WebViewHelp : ApiBase
	{
		private string[] url = new string[] {
			"webview/help/list.html",
			"webview/help/detail/{0}.html"
		};
		public WebViewHelp() { response = new Response(); }
		public override void Post()
		{
			// This is the same choice as WebViewNews: a negative help_id opens the list, and any
			// other value, including 0, opens "webview/help/detail/{id}.html".
			if (help_id < 0)
				Post (url[0]);
			else
				Post(string.Format(url[1], help_id));
		}
		public int help_id { get; set; }
		public Response ResponseData { get { return (Response)response; } }
		// parameter build
		public void BuildHeader() { EngineSingleton<WebApiManager>.Instance.requestHeader.SetHeader(); }
		// key取得
		private string getHeaderKey(RequestHeader.Key key) { return EngineSingleton<WebApiManager>.Instance.requestHeader.GetHeaderKey(key); }
		// value取得
		private string getHeaderValue(RequestHeader.Key key) { return EngineSingleton<WebApiManager>.Instance.requestHeader.GetHeaderValue(key); }
		public string[] GetHeaderFields()
		{
			return new string[] {
				// X_Platform
				getHeaderKey(RequestHeader.Key.X_Platform), getHeaderValue(RequestHeader.Key.X_Platform),
				// X_PlatformVersion
				getHeaderKey(RequestHeader.Key.X_PlatformVersion), getHeaderValue(RequestHeader.Key.X_PlatformVersion),
				// X_Model
				getHeaderKey(RequestHeader.Key.X_Model), getHeaderValue(RequestHeader.Key.X_Model),
				// X_Sim
				getHeaderKey(RequestHeader.Key.X_Sim), getHeaderValue(RequestHeader.Key.X_Sim),
				// X_Uuid
				getHeaderKey(RequestHeader.Key.X_Uuid), getHeaderValue(RequestHeader.Key.X_Uuid),
				// X_PlatformUserId
				getHeaderKey(RequestHeader.Key.X_PlatformUserId), getHeaderValue(RequestHeader.Key.X_PlatformUserId),
				// X_AdId
				getHeaderKey(RequestHeader.Key.X_AdId), getHeaderValue(RequestHeader.Key.X_AdId),
				// X_RequestId
				getHeaderKey(RequestHeader.Key.X_RequestId), getHeaderValue(RequestHeader.Key.X_RequestId),
				// X_AppVersion
				getHeaderKey(RequestHeader.Key.X_AppVersion), getHeaderValue(RequestHeader.Key.X_AppVersion),
				// X_Encryption
				getHeaderKey(RequestHeader.Key.X_Encryption), getHeaderValue(RequestHeader.Key.X_Encryption),
				// X_PublicId
				getHeaderKey(RequestHeader.Key.X_PublicId), getHeaderValue(RequestHeader.Key.X_PublicId),
				// X_MasterLastUpdated
				getHeaderKey(RequestHeader.Key.X_MasterLastUpdated), getHeaderValue(RequestHeader.Key.X_MasterLastUpdated),
			};
		}
		[System.Serializable]
		public class Response : ResponseBase
		{
			public Response() {}
			public string html { get; private set; }
			public string cookie { get; private set; }
			public override WebApiStatus Setup(string html, string url)
			{
				this.html = html;
				this.cookie = WebViewCookie;
				status_code = 200;
				return StatusCode;
			}
			private void report()
			{
			}
		}
	}

	[System.Serializable]
	public class WebViewTwitter : ApiBase
	{
		private string[] url = new string[] {
			"webview/twitter/login.html",
			"webview/twitter/del.html",
			"webview/twitter/transfer.html",
		};
		public WebViewTwitter() { response = new Response(); }
		/// <summary>
		/// The TwitterLink value's integer is the index into the three paths, so only the values 0
		/// to 2 resolve. Any other value makes the lookup throw IndexOutOfRangeException.
		/// </summary>
		public override void Post() { Post (url[(int)twl]); }
		public TwitterLink twl { get; set; }
		public Response ResponseData { get { return (Response)response; } }
		// key取得
		private string getHeaderKey(RequestHeader.Key key) { return EngineSingleton<WebApiManager>.Instance.requestHeader.GetHeaderKey(key); }
		// value取得
		private string getHeaderValue(RequestHeader.Key key) { return EngineSingleton<WebApiManager>.Instance.requestHeader.GetHeaderValue(key); }
		/// <summary>
		/// This builds the same twelve key and value pairs as the news and help pages, read from
		/// the shared requestHeader at call time.
		/// </summary>
		public string[] GetHeaderFields()
		{
			return new string[] {
				// X_Platform
				getHeaderKey(RequestHeader.Key.X_Platform), getHeaderValue(RequestHeader.Key.X_Platform),
				// X_PlatformVersion
				getHeaderKey(RequestHeader.Key.X_PlatformVersion), getHeaderValue(RequestHeader.Key.X_PlatformVersion),
				// X_Model
				getHeaderKey(RequestHeader.Key.X_Model), getHeaderValue(RequestHeader.Key.X_Model),
				// X_Sim
				getHeaderKey(RequestHeader.Key.X_Sim), getHeaderValue(RequestHeader.Key.X_Sim),
				// X_Uuid
				getHeaderKey(RequestHeader.Key.X_Uuid), getHeaderValue(RequestHeader.Key.X_Uuid),
				// X_PlatformUserId
				getHeaderKey(RequestHeader.Key.X_PlatformUserId), getHeaderValue(RequestHeader.Key.X_PlatformUserId),
				// X_AdId
				getHeaderKey(RequestHeader.Key.X_AdId), getHeaderValue(RequestHeader.Key.X_AdId),
				// X_RequestId
				getHeaderKey(RequestHeader.Key.X_RequestId), getHeaderValue(RequestHeader.Key.X_RequestId),
				// X_AppVersion
				getHeaderKey(RequestHeader.Key.X_AppVersion), getHeaderValue(RequestHeader.Key.X_AppVersion),
				// X_Encryption
				getHeaderKey(RequestHeader.Key.X_Encryption), getHeaderValue(RequestHeader.Key.X_Encryption),
				// X_PublicId
				getHeaderKey(RequestHeader.Key.X_PublicId), getHeaderValue(RequestHeader.Key.X_PublicId),
				// X_MasterLastUpdated
				getHeaderKey(RequestHeader.Key.X_MasterLastUpdated), getHeaderValue(RequestHeader.Key.X_MasterLastUpdated),
			};
		}
		[System.Serializable]
		public class Response : ResponseBase
		{
			public Response() {}
			public string html { get; private set; }
			/// <summary>
			/// Like the other web view replies it keeps the raw page and sets status 200, but it
			/// stores no cookie.
			/// </summary>
			public override WebApiStatus Setup(string html, string url)
			{
				this.html = html;
				status_code = 200;
				return StatusCode;
			}
			private void report()
			{
			}
		}
	}

	/// <summary>
	/// ChainInfo and the four small classes after it each pair one key (num, shape_Id, size,
	/// piece_type_id or piece_category) with a count. They are what ApiPuzzleResult's array fields
	/// hold.
	/// </summary>
	[System.Serializable]
	public class ChainInfo {
		public ChainInfo() {}
		public int num;
		public int count;
	}

	[System.Serializable]
	public class ShapeBonusInfo {
		public ShapeBonusInfo() {}
		public int shape_Id;
		public int count;
	}

	[System.Serializable]
	public class CreateBlockList {
		public CreateBlockList() {}
		public int size;
		public int count;
	}

	[System.Serializable]
	public class DeletePieceTypeIdList {
		public DeletePieceTypeIdList() {}
		public int piece_type_id;
		public int count;
	}

	[System.Serializable]
	public class DeletePieceCategoryList {
		public DeletePieceCategoryList() {}
		public int piece_category;
		public int count;
	}

	[System.Serializable]
	public class ApiPuzzleStart : ApiBase
	{
		private string url = "api/puzzle/start.json";
		public ApiPuzzleStart() { response = new Response(); }
		/// <summary>
		/// IsInPuzzle is raised before the request is sent, so it is already true while the start
		/// call is in flight; Response.Setup lowers it again if the reply is not OK.
		/// </summary>
		public override void Post() { IsInPuzzle = true; Post (url); }
		public Response ResponseData { get { return (Response)response; } }
		/// <summary>
		/// The battle setup travels on the call: the enemy, four boost slots, the story card, the
		/// mission and the unit ids of the team.
		/// </summary>
		public ulong enemy_id;
		public int boost_type_1;
		public int boost_type_2;
		public int boost_type_3;
		public int boost_type_4;
		public int story_card_id;
		public int mission_id;
		public ulong[] unit_id_list;
		[System.Serializable]
		public class Response : ResponseBase
		{
			public Response() {}
			public int challenge_count;
			public U_Player u_player;
			public U_StoryCardSet u_story_card_set;
			public override WebApiStatus Setup(string json, string url)
			{
				if (base.Setup(json, url) == WebApiStatus.OK)
				{
					report();
				}
				else
					IsInPuzzle = false;
				return StatusCode;
			}
			private void report()
			{
				reportResult("challenge_count : " + challenge_count
					+ "\nu_player : [" + u_player + "]"
					+ "\nu_story_card_set : [" + u_story_card_set + "]" + "\n");
			}
		}
	}

	[System.Serializable]
	public class ApiPuzzleResult : ApiBase
	{
		private string url = "api/puzzle/result.json";
		public ApiPuzzleResult() { response = new Response(); }
		public override void Post() { Post (url); }
		public Response ResponseData { get { return (Response)response; } }
		/// <summary>
		/// The result call carries the battle's totals as plain fields, plus five arrays of key and
		/// count pairs further down.
		/// </summary>
		public int win_flag;
		public ulong score;
		public int leader_skill_count;
		public int sub_skill_count;
		public int fever_mode_count;
		public int delete_block;
		public int delete_bomb;
		public int get_coin;
		public int reduce_hp;
		public int rush_time;
		public int combo;
		public int delete_count;
		public int delete_piece_leader;
		public int delete_piece_sub;
		public int delete_piece_other;
		public ChainInfo[] chain_info;
		public ShapeBonusInfo[] shape_bonus_info;
		public CreateBlockList[] create_block_list;
		public DeletePieceTypeIdList[] delete_piece_type_id_list;
		public DeletePieceCategoryList[] delete_piece_category_list;
		[System.Serializable]
		public class Response : ResponseBase
		{
			public Response() {}
			public string box_hash;
			public int box_count;
			public int challenge_count;
			public U_Player u_player;
			public U_StoryCardSet u_story_card_set;
			public U_StoryCard[] u_story_card;
			public U_Unit[] u_unit;
			public U_UnitSkillTicket[] u_unit_skill_ticket;
			public U_Item[] u_item;
			public U_PrmItem[] u_prm_item;
			public U_GashaTicket[] u_gasha_ticket;
			public U_TreasureBox[] u_treasure_box;
			public override WebApiStatus Setup(string json, string url)
			{
				if (base.Setup(json, url) == WebApiStatus.OK)
				{
					// As in the shop verify reply, box_count updates PresentBoxCount only when
					// box_hash is non-empty; challenge_count always replaces ChallengeClearCount
					// on OK.
					if (!string.IsNullOrEmpty(box_hash))
						PresentBoxCount = box_count;
					ChallengeClearCount = challenge_count;
					// Each collection in the reply goes to its AppClient loader with true as the
					// second argument. LoadPlayerData(ResourceManager.PlayerData) comes after all
					// of them.
					AppClient.LoadPlayer(u_player, true);
					AppClient.LoadPlayerUnits(u_unit, true);
					AppClient.LoadPlayerUnitSkillTickets(u_unit_skill_ticket, true);
					AppClient.LoadPlayerItems(u_item, true);
					AppClient.LoadPlayerPrmItems(u_prm_item, true);
					AppClient.LoadPlayerTickets(u_gasha_ticket, true);
					AppClient.LoadPlayerTreasureBox(u_treasure_box, true);
					AppClient.LoadPlayerData(ResourceManager.PlayerData);
					report();
				}
				return StatusCode;
			}
			private void report()
			{
				// Every array is logged as its type text plus its length, with 0 for null, so an
				// absent u_item shows a count of 0 instead of throwing.
				reportResult("box_hash : " + box_hash + "\nbox_count : " + box_count + "\nchallenge_count : " + challenge_count
					+ "\nu_player : [" + u_player + "]"
					+ "\nu_story_card_set : [" + u_story_card_set + "]"
					+ "\nu_story_card : [" + u_story_card + "], " + ((u_story_card != null) ? u_story_card.Length : 0)
					+ "\nu_unit : [" + u_unit + "], " + ((u_unit != null) ? u_unit.Length : 0)
					+ "\nu_unit_skill_ticket : [" + u_unit_skill_ticket + "], " + ((u_unit_skill_ticket != null) ? u_unit_skill_ticket.Length : 0)
					+ "\nu_item : [" + u_item + "], " + ((u_item != null) ? u_item.Length : 0)
					+ "\nu_prm_item : [" + u_prm_item + "], " + ((u_prm_item != null) ? u_prm_item.Length : 0)
					+ "\nu_gasha_ticket : [" + u_gasha_ticket + "], " + ((u_gasha_ticket != null) ? u_gasha_ticket.Length : 0)
					+ "\nu_treasure_box : [" + u_treasure_box + "], " + ((u_treasure_box != null) ? u_treasure_box.Length : 0) + "\n");
			}
		}
	}

	[System.Serializable]
	public class ApiPuzzleRetire : ApiBase
	{
		private string url = "api/puzzle/retire.json";
		public ApiPuzzleRetire() { response = new Response(); }
		public override void Post() { Post (url); }
		public Response ResponseData { get { return (Response)response; } }
		[System.Serializable]
		public class Response : ResponseBase
		{
			public Response() {}
			/// <summary>
			/// The retire reply carries no fields. On OK it only runs the summary step, and it
			/// leaves IsInPuzzle unchanged.
			/// </summary>
			public override WebApiStatus Setup(string json, string url)
			{
				if (base.Setup(json, url) == WebApiStatus.OK)
				{
					report();
				}
				return StatusCode;
			}
			private void report()
			{
			}
		}
	}

	[System.Serializable]
	public class ApiPuzzleStartScoreAttack : ApiBase
	{
		private string url = "api/puzzle/scoreattackstart.json";
		public ApiPuzzleStartScoreAttack() { response = new Response(); }
		/// <summary>
		/// The score attack start behaves like ApiPuzzleStart on another path: it raises IsInPuzzle
		/// on Post and sends the same request fields.
		/// </summary>
		public override void Post() { IsInPuzzle = true; Post (url); }
		public Response ResponseData { get { return (Response)response; } }
		public ulong enemy_id;
		public int boost_type_1;
		public int boost_type_2;
		public int boost_type_3;
		public int boost_type_4;
		public int story_card_id;
		public int mission_id;
		public ulong[] unit_id_list;
		[System.Serializable]
		public class Response : ResponseBase
		{
			public Response() {}
			public int challenge_count;
			public U_Player u_player;
			public U_StoryCardSet u_story_card_set;
			public override WebApiStatus Setup(string json, string url)
			{
				// As with the normal start, only a non-OK reply lowers IsInPuzzle; an OK reply
				// just logs the challenge count, the player and the story card set.
				if (base.Setup(json, url) == WebApiStatus.OK)
				{
					report();
				}
				else
					IsInPuzzle = false;
				return StatusCode;
			}
			private void report()
			{
				reportResult("challenge_count : " + challenge_count
					+ "\nu_player : [" + u_player + "]"
					+ "\nu_story_card_set : [" + u_story_card_set + "]" + "\n");
			}
		}
	}
}
// EOF
