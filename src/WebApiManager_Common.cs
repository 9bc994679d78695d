using System;
using System.IO.Compression;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public partial class WebApiManager : EngineSingleton<WebApiManager>
{
	private static string baseUrl = "https://dev-api.game.example/";

	public class RequestHeader
	{
		public enum Key{
			ContentType,
			AcceptEncoding,
			X_Platform,
			X_PlatformVersion,
			X_Model,
			X_Sim,
			X_Uuid,
			X_PlatformUserId,
			X_AdId,
			X_RequestId,
			X_AppVersion,
			X_Encryption,
			X_PublicId,
			X_MasterLastUpdated,
			X_MasterOpDate,
			Cookie,
		}
		private string[] keys;
		private string[] values;

		public RequestHeader()
		{
			setAcceptEncoding();
			setPlatform();
			setPlatformVersion();
			setModel();
			setPlatformUserId();
			setAdId();
			setAppVersion();
			setEncryption();

			IsReady = true;
		}

		private string AcceptEncoding { get; set; }
		private string Platform { get; set; }
		private string PlatformVersion { get; set; }
		private string Model { get; set; }
		private string Uuid { get { return AppClient.AppOptions.Uuid; } } 
		private string PlatformUserId { get; set; }
		private string AdId { get; set; }
		private string AppVersion { get; set; }
		private string Encryption { get; set; }


		private string CurrentLocalUnixTime
		{
			get { return ((long)(DateTime.Now - AppClient.BaseUnixTime).TotalMilliseconds).ToString(); }
		}

		public bool IsReady
		{
			get; private set;
		}

		public void Setup()
		{
			keys = new string[]{
				"Content-Type",
				"Accept-Encoding",
				"X-Platform",
				"X-Platform-Version",
				"X-Model",
				"X-Sim",
				"X-Uuid",
				"X-Platform-User-Id",
				"X-Ad-Id",
				"X-Request-Id",
				"X-App-Version",
				"X-Encryption",
				"X-Public-Id",
				"X-Master-Last-Updated",
				"X-Master-Op-Date",
				"Cookie"};
			values = new string[]{
				"application/json",
				AcceptEncoding,
				Platform,
				PlatformVersion,
				Model,
				"0",
				Uuid,
				PlatformUserId,
				AdId,
				"", // Make every time.
				AppVersion,
				Encryption,
				"0",
				"2017-01-01 00:00:00",
				"2017-01-01 00:00:00",
				"",
			};
		}
		private void setAcceptEncoding()
		{
			AcceptEncoding = "gzip";
		}
		private void setPlatform()
		{
#if UNITY_ANDROID
		Platform = "1";
#endif
		Platform = "1";
		}
		private void setPlatformVersion()
		{
		PlatformVersion = "4.1";
#if UNITY_ANDROID
		AndroidJavaClass ver = new AndroidJavaClass ("android.os.Build$VERSION");
		var sdkNumber = ver.GetStatic<int>("SDK_INT");
		PlatformVersion = sdkNumber.ToString();
#endif
		}
		private void setModel()
		{
			Model = SystemInfo.deviceModel;
		}
		private void setPlatformUserId()
		{
			PlatformUserId = "0";
#if UNITY_ANDROID
			AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaObject contentResolver = currentActivity.Call<AndroidJavaObject>("getContentResolver");
			AndroidJavaClass secure = new AndroidJavaClass("android.provider.Settings$Secure");
			PlatformUserId = secure.CallStatic<string>("getString", contentResolver, "android_id");
#endif
		}
		private void setAdId()
		{
			Application.RequestAdvertisingIdentifierAsync((advertisingId, trackingEnabled, error) =>
			{
				AdId = advertisingId;
			});
		}
		private void setAppVersion()
		{
			// 0.0.0aa
			var temp = Application.version.Split('.');
			var version = string.Format("{0}.{1}.{2}", temp[0], temp[1], temp[2].Length > 2 ? temp[2].Substring(0, 2) : temp[2]);
			AppVersion = version;
		}

		private void setEncryption()
		{
			Encryption = "1";
		}

		public void SetHeader()
		{
			values[(int)Key.X_Uuid] = !string.IsNullOrEmpty(Uuid) ? Uuid : "0";
			values[(int)Key.X_RequestId] = CurrentLocalUnixTime;
			values[(int)Key.X_PublicId] = WebApiManager.PublicId.ToString();
			values[(int)Key.X_MasterLastUpdated] = WebApiManager.MasterLastUpdated;
			values[(int)Key.X_MasterOpDate] = WebApiManager.MasterOpDate;
			values[(int)Key.Cookie] = WebApiManager.Cookie;
		}
		public string GetHeaderKey(Key key)
		{
			return keys[(int)key];
		}

		public string GetHeaderValue(Key key)
		{
			return values[(int)key];
		}

		public void Build(UnityWebRequest req, string prefix)
		{
			SetHeader();
			dumpLog(prefix);
			for(int i = 0; i < keys.Length; i++)
			{
				if(i == (int)Key.Cookie && values[i] == null){
					continue;
				}
				req.SetRequestHeader(keys[i], values[i]);
			}
		}

		private void dumpLog(string prefix)
		{
		}
	}

	//
	// ResponseBase for Common.
	//
	[Serializable]
	public abstract class ResponseBase
	{
		public DateTime ServerTime
		{
			get; private set;
		}
		public string date;
		public WebApiStatus StatusCode { get { return (WebApiStatus)status_code; } }
		public int status_code;
		public string ReasonPhrase { get {return reason_phrase;} }
		public string reason_phrase;
		public int ErrorCode { get { return error_code; } }
		public int error_code;
		public bool IsStatusOK { get { return StatusCode == WebApiStatus.OK; } }
		public bool date_changed_flag;


		[Serializable]
		public class DialogMessage
		{
			public string header;
			public string body;
			public string url_scheme;
		}
		public DialogMessage dialog_message;
		public string error_message;

		public string base_url_apple_review;
		public string url_store;

		private string reportPrefix;

		protected ResponseBase()
		{
		}

		public virtual WebApiStatus Setup(string json,string url)
		{
			reportPrefix = "WebApi("+url+"): ";
			JsonUtility.FromJsonOverwrite(json, this);
			ServerTime = DateTime.Parse(date);
			LastServerTime = ServerTime;

			if (!IsDateChanged && date_changed_flag)
			{
				IsDateChanged = date_changed_flag;
			}
			
			LastErrorCode = error_code;
			LastDialogMessage = dialog_message;
			LastErrorMessage = error_message;

			// ログ出力。
			reportStatus();

			return StatusCode;
		}
		public virtual IEnumerator OnError(Action<WebApiReact> react){
			switch (this.StatusCode)
			{
				case WebApiStatus.BadRequest:
				// DialogMessageのエラー表示。
				react(WebApiReact.PopupDialog);
				break;

				case WebApiStatus.VersionException:
				// バージョンに問題があるので、再起動しないと、データ送信ができない。
				switch(this.ErrorCode){
				  case 1:
				  react(WebApiReact.None);
				  break;
				  
				  case 2:
				  react(WebApiReact.Default);
				  break;
				}
				break;

				case WebApiStatus.MasterException:
				// DialogMessageのエラー表示。
				react(WebApiReact.PopupDialog);
				break;

				case WebApiStatus.BoxException:
				case WebApiStatus.GashaException:
				case WebApiStatus.UnitException:
				case WebApiStatus.PuzzleException:
				case WebApiStatus.StoryCardException:
				case WebApiStatus.ItemException:
				case WebApiStatus.RoomException:
				case WebApiStatus.BondsException:
				case WebApiStatus.ChallengeException:
				case WebApiStatus.TutorialException:
				case WebApiStatus.FriendException:
				case WebApiStatus.VisitException:
				case WebApiStatus.ScoreAttackException:
				case WebApiStatus.TreasureBoxException:
				case WebApiStatus.PrmItemException:
				case WebApiStatus.PrmRoomException:
				case WebApiStatus.PrmBondsException:
				case WebApiStatus.BingCardException:
				case WebApiStatus.UnitSkillTicketException:
				case WebApiStatus.PlayerException:
				case WebApiStatus.TransferCodeException:
				case WebApiStatus.ProductException:
				react(WebApiReact.PopupDialog);
				break;

				case WebApiStatus.InternalServerError:
				// 共通のエラー。
				react(WebApiReact.Default);
				break;

				case WebApiStatus.ServiceUnavailable:
				react(WebApiReact.PopupDialog);
				break;

				default:
				react(WebApiReact.Default);
				break;
			}
			yield break;
		}
		protected void reportStatus()
		{
			string color = StatusCode == WebApiStatus.OK ? "yellow" : "#FF8000";
		}
		protected void reportResult(string str)
		{
		}
	}

	//
	// ApiBase for Common.
	//
	public abstract class ApiBase
	{
		public abstract void Post();
		public ResponseBase response;

		public ResponseBase ResponseData { get { return response; } }
		protected void Post(string url)
		{
			EngineSingleton<WebApiManager>.Instance.Post(url, this, response.Setup,response.OnError);
		}

		public bool IsBusy { get; private set; }
		public bool IsDone { get { return !IsBusy; } }
		public void SetBusy(bool busy)
		{
			IsBusy = busy;
		}
		public DateTime ServerTime
		{
			get { return response.ServerTime;}
		}

		public WebApiStatus StatusCode { get { return response.StatusCode; } }
		public string ReasonPhrase { get { return response.ReasonPhrase; } }
		public int ErrorCode { get { return response.ErrorCode; } }
		public ResponseBase.DialogMessage DialogMessage { get { return response.dialog_message; } }
	}
}
