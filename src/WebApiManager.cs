/*
 * Sends WebApi requests as encrypted JSON POSTs and runs the retry, re-authentication and
 * error-dialog flow around them, while also holding static session state such as cookies, ids,
 * master data, login-bonus tables and feature gates. Start must finish first: it prepares the
 * request header, loads the server URL from the "apiserver" asset and then sets IsReady, which
 * each post coroutine waits on. Post marks the ApiBase busy and runs post, which loops until a
 * response is accepted: encrypt, send, gunzip, decrypt, capture cookies, then get a status from
 * the setup callback or the ApiBase. Network failures, auth error 4 and handler-requested retries
 * resend the same body, and the connecting icon and busy flag are cleared only after the loop
 * exits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UI;
using ICSharpCode.SharpZipLib.GZip;

public partial class WebApiManager : EngineSingleton<WebApiManager>
{
	/// <summary>
	/// Built in Start and used by post to add headers to every outgoing request; post cannot run
	/// before Start has called Setup on it.
	/// </summary>
	WebApiManager.RequestHeader requestHeader;

	/// <summary>
	/// A request that runs past this many seconds is aborted by UnityWebRequest and reported as a
	/// network error, which leads to the connection-error dialog and a resend.
	/// </summary>
	private const int WEBREQUEST_TIMEOUT_SECONDS = 60;          // Webリクエスト・タイムアウトする秒数
	/// <summary>
	/// Delay before the connecting icon is shown, so requests that finish within a second never
	/// flash it.
	/// </summary>
	private const float CONNECTING_ICON_INTERVAL = 1f;          // 通信中アイコン表示時間

	// WebApi 処理中に発生した特定のエラーをハンドリングする
	public static DelegateFlowError OnFlowError;

	// クエリーにより返すレスポンスを切り替える為にURLタグを使用している
	public static string BaseURL { get{ return baseUrl; } }
	public static string URLTag { get{ string[] s = BaseURL.Split('.')[0].Split('/');  return s[s.Length - 1]; } }

	public static bool CheckAssetBundleVersion( long version )
	{
		// Inclusive test: with AssetBundleVersion 20190329 both the 20190218 and 20190329 gates
		// below pass, while with 20190218 only the 20190218 gates do.
		return AssetBundleVersion >= version;
	}

	public static bool IsShopOpen { get; private set; }
	public static long PublicId { get; private set; }
	/// <summary>
	/// Requires both a nonzero PublicId and a captured cookie, so Logout, which clears both, always
	/// makes this false.
	/// </summary>
	public static bool IsAuthorized { get { return PublicId != 0 && Cookie != null; } }
	public static bool IsDateChanged { get; set; }
	public static DateTime LastServerTime { get; private set; }
	public static int LastErrorCode { get; private set; }
	public static ResponseBase.DialogMessage LastDialogMessage { get; private set; }
	public static string LastErrorMessage { get; private set; }
	public static bool DisableConnectingIcon { get; set; }

	// WebApi 参照
	WebApiManager.ApiStart apiStart;
	WebApiManager.ApiMaster apiMaster;
	WebApiManager.ApiAuth apiAuth;
	WebApiManager.ApiRegist apiRegist;
	WebApiManager.ApiPlayer apiPlayer;
	WebApiManager.ApiDate apiDate;
	WebApiManager.ApiInterval apiInterval;
	WebApiManager.ApiBondsEvent apiBondsEvent;
	WebApiManager.ApiPrmBondsEvent apiPrmBondsEvent;
	WebApiManager.ApiVisitEvent apiVisitEvent;
	WebApiManager.ApiBoxList apiBoxList;
	WebApiManager.ApiBoxGet apiBoxGet;
	WebApiManager.ApiBoxHistory apiBoxHistory;
	WebApiManager.ApiTreasureBoxOpen apiTreasureBoxOpen;
	WebApiManager.ApiUnitSet apiUnitSet;
	WebApiManager.ApiUnitLevel apiUnitLevel;
	WebApiManager.ApiUnitFavorite apiUnitFavorite;
	WebApiManager.ApiUnitSkillTicket apiUnitSkillTicket;
	WebApiManager.ApiUnitLevelTicket apiUnitLevelTicket;
	WebApiManager.ApiItemPurchase apiItemPurchase;
	WebApiManager.ApiPrmItemPurchase apiPrmItemPurchase;
	WebApiManager.ApiRoomRelease apiRoomRelease;
	WebApiManager.ApiRoomUnit apiRoomUnit;
	WebApiManager.ApiRoomRoommate apiRoomRoommate;
	WebApiManager.ApiRoomItem apiRoomItem;
	WebApiManager.ApiPrmRoomRelease apiPrmRoomRelease;
	WebApiManager.ApiPrmRoomItem apiPrmRoomItem;
	WebApiManager.ApiPrmRoomUnitReserve apiPrmRoomUnitReserve;
	WebApiManager.ApiScoreAttackRanking apiScoreAttackRanking;
	WebApiManager.ApiPlayerName apiPlayerName;
	WebApiManager.ApiPlayerGreetings apiPlayerGreetings;
	WebApiManager.ApiPlayerBirthday apiPlayerBirthday;
	WebApiManager.ApiPlayerStamina apiPlayerStamina;
	WebApiManager.ApiTransferPublish apiTransferPublish;
	WebApiManager.ApiTransferConfirm apiTransferConfirm;
	WebApiManager.ApiTransferExecute apiTransferExecute;
	WebApiManager.ApiTwitterStatus apiTwitterStatus;
	WebApiManager.ApiGashaList apiGashaList;
	WebApiManager.ApiGasha apiGasha;
	WebApiManager.ApiChallengeList apiChallengeList;
	WebApiManager.ApiChallengeGet apiChallengeGet;
	WebApiManager.ApiFriendFollow apiFriendFollow;
	WebApiManager.ApiFriendFollowIds apiFriendFollowIds;
	WebApiManager.ApiFriendFollowList apiFriendFollowList;
	WebApiManager.ApiFriendFollowerIds apiFriendFollowerIds;
	WebApiManager.ApiFriendFollowerList apiFriendFollowerList;
	WebApiManager.ApiFriendIds apiFriendIds;
	WebApiManager.ApiFriendList apiFriendList;
	WebApiManager.ApiFriendSearch apiFriendSearch;
	WebApiManager.ApiFriendRoom apiFriendRoom;
	WebApiManager.ApiFriendBene apiFriendBene;
	WebApiManager.ApiFriendUnfollow apiFriendUnfollow;
	WebApiManager.ApiFriendUnfollower apiFriendUnfollower;
	WebApiManager.ApiShopCheck apiShopCheck;
	WebApiManager.ApiShopVerify apiShopVerify;
	WebApiManager.ApiShopErrorlog apiShopErrorlog;

	WebApiManager.WebViewNews  webViewNews;
	WebApiManager.WebViewHelp  webViewHelp;
	WebApiManager.WebViewTwitter webViewTwitter;

	WebApiManager.ApiPuzzleStart apiPuzzleStart;
	WebApiManager.ApiPuzzleResult apiPuzzleResult;
	WebApiManager.ApiPuzzleRetire apiPuzzleRetire;

	WebApiManager.ApiPuzzleStartScoreAttack apiPuzzleStartScoreAttack;
	WebApiManager.ApiPuzzleResultScoreAttack apiPuzzleResultScoreAttack;
	WebApiManager.ApiPuzzleRetireScoreAttack apiPuzzleRetireScoreAttack;

	WebApiManager.ApiPuzzleStartBingo apiPuzzleStartBingo;
	WebApiManager.ApiPuzzleResultBingo apiPuzzleResultBingo;
	WebApiManager.ApiPuzzleRetireBingo apiPuzzleRetireBingo;

	WebApiManager.ApiTutorialProgress apiTutorialProgress;
	WebApiManager.ApiTutorialSpot     apiTutorialSpot;
	WebApiManager.ApiTutorialGashaList apiTutorialGashaList;
	WebApiManager.ApiTutorialGashaBoxTicket apiTutorialGashaBoxTicket;
	WebApiManager.ApiTutorialGashaDecide apiTutorialGashaDecide;

	// ユーザーは SSL 処理を使用 ( サーバにより変更可能 )
	bool encrypt = true;


	// GZIP圧縮されてるかを判定
	bool IsGzip( byte[ ] data )
	{
		// 謎ヘッダー
		return data != null && data.Length >= 3 && data[ 0 ] == 0x1f && data[ 1 ] == 0x8b && data[ 2 ] == 0x08;
	}

	void Awake()
	{
	}

	bool IsReady{ get; set; }
	/// <summary>
	/// Sets IsReady only after the header is ready and the base URL is loaded; post waits on that
	/// flag, so requests made before then are queued rather than sent.
	/// </summary>
	IEnumerator Start()
	{
		this.requestHeader = new RequestHeader();
		yield return new WaitUntil( () => this.requestHeader.IsReady );
		this.requestHeader.Setup();

		// When the asset is absent, baseUrl keeps whatever value it already had.
		TextAsset json = ResourceManager.LoadAsset<TextAsset>( "apiserver" );
		if( json != null )
		{
			ApiServerInfo apiServerInfo = JsonUtility.FromJson<ApiServerInfo>( json.text );
			baseUrl = apiServerInfo.url;
		}
		IsReady = true;
	}

	public static void Logout()
	{
		// 認証キー削除
		PublicId = 0;
		// Clears the session cookie used to authenticate requests; WebViewCookie is left as it is.
		Cookie = null;
	}

	//======================================================================//
	//	Post
	//======================================================================//
	public void Post(string url, ApiBase webApi, OnFinished setup, OnError onError)
	{
		// Marked busy here, before the coroutine starts, and cleared only at the very end of post,
		// so callers can poll the ApiBase for completion.
		webApi.SetBusy(true);
		StartCoroutine(post(url, webApi, setup, onError));
	}
	IEnumerator post(string url, ApiBase webApi, OnFinished setup, OnError onError)
	{
		// Holds every request until Start has set the base URL and header.
		yield return new WaitUntil( () => IsReady );
		IEnumerator coConnectingIcon = null;
		// 通信中アイコン表示処理開始
		if( !DisableConnectingIcon )
		{
			// The same enumerator is kept so it can be stopped later if the request ends before
			// the icon delay runs out.
			coConnectingIcon = startConnectingIcon();
			StartCoroutine(coConnectingIcon);
		}
		// Takes the url from its last '.' onward, so "news/index.html" gives ".html"; such
		// responses are not decrypted below. The url must contain a '.', because with none
		// LastIndexOf gives -1 and Remove throws.
		bool isHtml = url.Remove( 0, url.LastIndexOf( "." ) ) == ".html";

		string bodyJson = JsonUtility.ToJson(webApi, false);
		string prefix = "WebApi(" + url + "): ";

		// One CryptManager instance both encrypts this request and decrypts every response to it.
		CryptManager crypt = new CryptManager(AppClient.Instance.hoge, AppClient.Instance.fuga);
		// POSTの場合はtrueを渡す
		bodyJson = crypt.Encrypt(bodyJson, true);
		// The body is encoded once outside the loop, so each resend uses the same bytes.
		byte[] byteJson = System.Text.Encoding.UTF8.GetBytes(bodyJson);

		bool done = false;
		while( !done )
		{
			// Posts an empty form, then replaces the upload handler so the raw encrypted bytes
			// become the body.
			using(UnityWebRequest request = UnityWebRequest.Post(BaseURL + url, string.Empty))
			{
				request.uploadHandler = new UploadHandlerRaw( byteJson );
				request.downloadHandler = new DownloadHandlerBuffer();
				request.timeout = WEBREQUEST_TIMEOUT_SECONDS;
				this.requestHeader.Build( request, prefix );

				yield return request.Send();

				// サーバー接続エラー
				if(request.isNetworkError || request.isHttpError)
				{
					// Both transport failures and HTTP error statuses end up here; after the user
					// closes the dialog, continue builds a new request and sends the same body
					// again.
					string desc = ResourceManager.TextDatabase.GetBuiltInText("ConnectionError");
					DialogInfo info = new DialogInfo(desc, DialogInfo.Buttons.OK);

					AppClient.Instance.OpenDialog(info);
					yield return new WaitUntil( () => !AppClient.Instance.IsDialogActive );

					continue;
				}

				// レスポンスボディ解析
				string responseJson;
				int responseSize;
				byte[ ] data = request.downloadHandler.data;
				// The server may or may not gzip the body, so the first bytes are checked instead
				// of relying on response headers.
				bool gzip = IsGzip( data );
				if( gzip )
				{
					responseJson = string.Empty;
					responseSize = 0;
					byte[ ] buffer = new byte[ 4096 ];
					using( GZipInputStream gzipInputStream = new GZipInputStream( new System.IO.MemoryStream( data ) ) )
					using( System.IO.MemoryStream decompressed = new System.IO.MemoryStream() )
					{
						while( true )
						{
							// Reads 4096-byte chunks until Read returns 0, and only then decodes
							// the joined bytes as UTF-8, so a multibyte character split between
							// chunks still decodes correctly.
							int len = gzipInputStream.Read( buffer, 0, buffer.Length );
							if( len == 0 )
							{
								break;
							}
							decompressed.Write( buffer, 0, len );
							responseSize += len;
						}
						responseJson = System.Text.Encoding.UTF8.GetString( decompressed.ToArray() );
					}
				}
				else
				{
					responseJson = request.downloadHandler.text;
					responseSize = responseJson.Length;
				}
				if( !isHtml )
				{
					// HTML pages come back as plain text; all other responses are decrypted with
					// the same crypt used for the request.
					responseJson = crypt.Decrypt(responseJson, true);
				}

				string cookie = request.GetResponseHeader( "Set-Cookie" );
				if( cookie != null )
				{
					int p = cookie.IndexOf( "ssid=" );
					// Skips any "ssid=" preceded by '_', such as the tail of "webview_ssid=", so
					// that Cookie gets the plain session id; a match at index 0 is taken as is,
					// and -1 ends the loop.
					while( p > 0 && cookie[ p - 1 ] == '_' )
					{
						p = cookie.IndexOf( "ssid=", p + 1 );
					}
					if( p >= 0 )
					{
						// Cookie holds everything from "ssid=" to the end of the header, including
						// any attributes after it.
						Cookie = cookie.Substring( p );
					}
					p = cookie.IndexOf( "webview_ssid=" );
					if( p >= 0 )
					{
						WebViewCookie = cookie.Substring( p );
					}
				}
				// 全体処理開始
				WebApiStatus webApiStatus;
				// The setup callback parses the decrypted JSON and decides the status; with no
				// callback the status already stored on the ApiBase is used.
				if( setup != null )
				{
					webApiStatus = setup( responseJson, url );
				}
				else
				{
					webApiStatus = webApi.StatusCode;
				}
				// 正常
				if(webApiStatus == WebApiStatus.OK)
				{
					done = true;
				}
				// プレイヤー認証エラー
				// 有効なユーザでcookieがない場合、再起動すると該当
				// 長時間放置すると該当の可能性あり
				else if( (webApiStatus == WebApiStatus.PlayerException) && (webApi.ErrorCode == 4) )
				{
					// 取得用ユーザ情報取得
					ApiAuth apiAuth = new ApiAuth();
					apiAuth.Post();
					yield return new WaitUntil( () => apiAuth.IsDone );

					// ゲームシステム再起動処理中の場合、処理を抜ける
					done = AppClient.IsRestart;
				}
				else if( onError != null )
				{
					// Starts at None, so if the handler never calls back, no dialog is shown and
					// no retry occurs.
					WebApiReact react = WebApiReact.None;
					// エラー処理開始
					yield return onError( (result) => react = result );
					// エラーダイアログ表示
					if((react & WebApiReact.PopupDialog) != 0)
					{
						// Uses the server's body text when the server sent a dialog message; with
						// neither header nor body set it shows the status and code, for example
						// "(PlayerException-3)".
						string desc = (LastDialogMessage.header == null && LastDialogMessage.body == null) ? string.Format("({0}-{1})\n", webApiStatus, LastErrorCode) : LastDialogMessage.body;
						DialogInfo info = new DialogInfo(desc, DialogInfo.Buttons.OK);

						AppClient.Instance.OpenDialog(info);
						yield return new WaitUntil( () => !AppClient.Instance.IsDialogActive );
					}
					// Branches on the status stored in the ApiBase rather than on the setup
					// result, and only the codes listed below trigger OnFlowError or a store jump;
					// other codes fall through to the retry decision.
					switch(webApi.StatusCode)
					{
						// バージョンエラー
						case WebApiStatus.VersionException:
							switch (webApi.ErrorCode)
							{
								// リトライ
								case 1:
									// Mix : BaseURL 変更
									string _url = webApi.response.base_url_apple_review;
									// A non-empty base_url_apple_review replaces baseUrl, so this
									// resend and later ones go to the new server.
									if ( ! string.IsNullOrEmpty( _url ) )
									{
										baseUrl = _url;
									}

									// スタートAPI以外の場合、フロー処理
									if( url != ApiStart.url && OnFlowError != null )
									{
										// Skipped for the start API so its own caller handles this
										// error instead of the shared flow.
										yield return OnFlowError( webApi.StatusCode, webApi.ErrorCode );
									}
									break;
								// ストア誘導
								case 2:
									// ストアを強制的に開く
									Application.OpenURL(webApi.response.url_store);
									break;
							}
							break;
						// マスターエラー
						case WebApiStatus.MasterException:
							switch(webApi.ErrorCode)
							{
								// リトライ
								case 1:
									if( OnFlowError != null )
									{
										yield return OnFlowError( webApi.StatusCode, webApi.ErrorCode );
									}
									break;
							}
							break;
						// プレイヤーエラー
						case WebApiStatus.PlayerException:
							switch(webApi.ErrorCode)
							{
								// リトライ ( タイトル画面以外 )
								case 1:
									// On the title screen the flow handler is skipped and only the
									// dialog and the retry flag apply.
									if( SceneManager.GetActiveScene().name != "TitleScene" && OnFlowError != null )
									{
										yield return OnFlowError( webApi.StatusCode, webApi.ErrorCode );
									}
									break;
							}
							break;

						// サーバーメンテナンス
						case WebApiStatus.ServiceUnavailable:
							switch(webApi.ErrorCode)
							{
								// リトライ
								case  1:
								// Codes 1 and 2 both go to the flow handler.
								case  2: // メンテ中
									if( OnFlowError != null )
									{
										yield return OnFlowError( webApi.StatusCode, webApi.ErrorCode );
									}
									break;
							}
							break;
						// 復旧機能中エラー ( ポップアップのみ )
						case WebApiStatus.TransferCodeException:
							// Only the dialog shown above applies; no flow handler is called.
							break;
						// 商品情報処理エラー
						case WebApiStatus.ProductException:
							switch(webApi.ErrorCode)
							{
								// バージョン不一致エラー
								case 11:
									if( OnFlowError != null )
									{
										yield return OnFlowError( webApi.StatusCode, webApi.ErrorCode );
									}
									break;
							}
							break;
					}
					// The loop runs again only if the handler set the Retry flag, and that runs
					// after any dialog or flow handler above has finished.
					done = (react & WebApiReact.Retry) == 0;
				}
				else
				{
					// With no error handler, a non-OK status ends the request with no dialog and
					// no retry.
					done = true;
				}
			}
		}
		// 通信中アイコン表示開始処理の停止・通信中アイコンの停止
		if( coConnectingIcon != null )
		{
			// Stopping the coroutine cancels a pending show, and SetActive(false) hides the icon
			// if it already appeared.
			StopCoroutine( coConnectingIcon );
			UIManager.ConnectingIcon.SetActive( false );
		}
		// Clears the flag set in Post, so callers see completion only after any dialogs and flow
		// handling are done.
		webApi.SetBusy(false);
	}

	// 通信中アイコン表示
	IEnumerator startConnectingIcon()
	{
		// Shows the icon only after the delay; if post stops this coroutine first, the icon never
		// appears.
		yield return new WaitForSeconds( CONNECTING_ICON_INTERVAL );
		UIManager.ConnectingIcon.SetActive( true );
	}
	//======================================================================//
	//	Common
	//======================================================================//
	public static int PresentBoxCount { get; private set; }
	public static int ChallengeClearCount { get; private set; }
	public static int LoginBonusCount { get; private set; }
	public static int LoginDaysCount { get; private set; }

	public static U_VisitPlayer GuestPlayer { get; private set; }

	public static string TransferCode { get; private set; }
	public static string TransferToken { get; private set; }
	public static bool EnableUpdateFriendFollowerIds { get; set; }
	public static bool EnableUpdateFriendIds { get; set; }

	public static ScoreAttackRankingInfo[] ScoreAttackRankingPopup { get; set; }

	public static int PlayerId{ get; private set; }

	//--------------------
	// 　期間限定機能の
	// 　表示チェック　
	//--------------------

	// スコアアタック評価ランキング 解禁チェック
	public static bool IsEnableScoreRanking
	{
		get
		{
			// The version gates below all use CheckAssetBundleVersion, so they turn true once the
			// loaded asset bundle version reaches the given value.
			return CheckAssetBundleVersion( 20190218 );
		}
	}
	// ランキング テスト
	public static bool IsEnableTestRankingResult
	{
		get
		{
			// Always false, so any feature gated on it stays off.
			return false;
		}
	}
	// トレジャーボックス 商品表示解禁
	public static bool IsEnableTreasureBox
	{
		get
		{
			return CheckAssetBundleVersion( 20190218 );
		}
	}
	// 特別ルーム 追加チェック
	public static bool IsEnablePremiumRoom
	{
		get
		{
			return CheckAssetBundleVersion( 20190218 );
		}
	}
	// ショップ解禁 商品表示解禁
	public static bool IsEnableShopMenu
	{
		get
		{
			return CheckAssetBundleVersion( 20190218 );
		}
	}
	// 入居予約 解禁
	public static bool IsEnableEnterReservation
	{
		get
		{
			return CheckAssetBundleVersion( 20190329 );
		}
	}
	// 同棲モード 解禁
	public static bool IsEnableLivingTogether
	{
		get
		{
			return CheckAssetBundleVersion( 20190329 );
		}
	}

	//======================================================================//
	//	Start
	//======================================================================//
	public static M_Banner[] HomeBanners { get; set; }
	public static M_Banner[] ShopBanners { get; set; }

	public static M_LoginBonus[] LoginBonusTable { get; private set; }
	public static U_LoginBonus[] LoginBonusState { get; private set; }

	public static M_LoginBonus GetLoginBonusTable(int login_bonus_id)
	{
		// Returns the first entry with a matching id, or the element type's default when none
		// matches; Array.Find throws if the table is still null.
		return Array.Find(LoginBonusTable, (c) => c.login_bonus_id == login_bonus_id);
	}

	public static U_LoginBonus GetLoginBonusState(int login_bonus_id)
	{
		// Same lookup as GetLoginBonusTable, applied to the player's login-bonus state.
		return Array.Find(LoginBonusState, (c) => c.login_bonus_id == login_bonus_id);
	}

	public static int BeneCount  { get; set; }

	// WebApi 開始
	public static ApiStart StartApiStart( )
	{
		// One ApiStart is created on first use and reused, so every call posts the same object and
		// returns it for the caller to poll.
		if( Instance.apiStart == null )
		{
			Instance.apiStart = new ApiStart( );
		}

		Instance.apiStart.Post( );

		return Instance.apiStart;
	}

	// WebApi マスタデータ
	public static ApiMaster StartApiMaster( bool get_all = false )
	{
		// Lazily created and reused like apiStart.
		if( Instance.apiMaster == null )
		{
			Instance.apiMaster = new ApiMaster( );
		}

		// 全件取得の場合は、登録日を最小値に戻す
		if( get_all ) MasterLastUpdated = DefaultMasterLastUpdated;

		Instance.apiMaster.Post( );

		return Instance.apiMaster;
	}

	public static ApiMaster.Response MasterResponse { get; set; }

	public static void UpdateMasterResponse(ApiMaster.Response response)
	{
		// Scalar settings are copied straight from the new response into r, which is read from
		// MasterResponse; the tables that follow are combined through updateResponse instead.
		ApiMaster.Response r = MasterResponse;

		r.master_last_updated = response.master_last_updated;
		r.master_op_date = response.master_op_date;
		r.base_url_assetbundle = response.base_url_assetbundle;
		r.asset_bundle_version = response.asset_bundle_version;
		r.url_store = response.url_store;
		r.url_review = response.url_review;
		r.url_support = response.url_support;
		r.is_shop_open = response.is_shop_open;

		// The lambda passed with each table tells updateResponse which key pairs an old row with a
		// new one, for example product_id for m_product.
		r.m_product_limit = updateResponse(r.m_product_limit, response.m_product_limit, (a, b) => a.id == b.id);
		r.m_product = updateResponse(r.m_product, response.m_product, (a, b) => a.product_id == b.product_id);
		// These tables are passed without a key lambda.
		r.m_global_setting = updateResponse(r.m_global_setting, response.m_global_setting);
		r.m_unit = updateResponse(r.m_unit, response.m_unit, (a, b) => a.UnitId == b.UnitId);
		r.m_chara = updateResponse(r.m_chara, response.m_chara, (a, b) => a.CharaId == b.CharaId);
		r.m_chara_attr = updateResponse(r.m_chara_attr, response.m_chara_attr, (a, b) => a.AttrId == b.AttrId);
		r.m_enemy = updateResponse(r.m_enemy, response.m_enemy, (a, b) => a.EnemyId == b.EnemyId);
		r.m_skill_set = updateResponse(r.m_skill_set, response.m_skill_set, (a, b) => a.SkillSetId == b.SkillSetId);
		r.m_skill_level = updateResponse(r.m_skill_level, response.m_skill_level, (a, b) => a.SkillLevelId == b.SkillLevelId);
		r.m_leader_skill_set = updateResponse(r.m_leader_skill_set, response.m_leader_skill_set, (a, b) => a.LeaderSkillSetId == b.LeaderSkillSetId);
		r.m_piece_type = updateResponse(r.m_piece_type, response.m_piece_type, (a, b) => a.PieceTypeId == b.PieceTypeId);

		r.m_score_config = updateResponse(r.m_score_config, response.m_score_config);
		r.m_score_match_bonus = updateResponse(r.m_score_match_bonus, response.m_score_match_bonus);
		r.m_score_size_bonus = updateResponse(r.m_score_size_bonus, response.m_score_size_bonus);
		r.m_score_samesize_bonus = updateResponse(r.m_score_samesize_bonus, response.m_score_samesize_bonus);
		r.m_combo_bonus = updateResponse(r.m_combo_bonus, response.m_combo_bonus);
		r.m_over_kill_time = updateResponse(r.m_over_kill_time, response.m_over_kill_time);
		r.m_coin_chain = updateResponse(r.m_coin_chain, response.m_coin_chain);
		r.m_coin_shape_bonus = updateResponse(r.m_coin_shape_bonus, response.m_coin_shape_bonus);

		r.m_shape = updateResponse(r.m_shape, response.m_shape, (a, b) => a.ShapeId == b.ShapeId);
		r.m_mansion_level = updateResponse(r.m_mansion_level, response.m_mansion_level, (a, b) => a.MansionLevel == b.MansionLevel);
		r.m_unit_level = updateResponse(r.m_unit_level, response.m_unit_level, (a, b) => a.UnitLevel == b.UnitLevel);
		r.m_enemy_level = updateResponse(r.m_enemy_level, response.m_enemy_level, (a, b) => a.EnemyLevel == b.EnemyLevel);
		r.m_story_card = updateResponse(r.m_story_card, response.m_story_card, (a, b) => a.StoryCardId == b.StoryCardId);
		r.m_bingcard = updateResponse(r.m_bingcard, response.m_bingcard, (a, b) => a.BingCardId == b.BingCardId);
		r.m_mission = updateResponse(r.m_mission, response.m_mission, (a, b) => a.MissionId == b.MissionId);
		r.m_score_attack = updateResponse(r.m_score_attack, response.m_score_attack, (a, b) => a.ScoreAttackId == b.ScoreAttackId);


		// Item, reward, gasha-ticket and treasure-box tables follow the same pattern, each paired
		// on its own id field.
		r.m_item = updateResponse(r.m_item, response.m_item, (a, b) => a.ItemId == b.ItemId);
		r.m_prm_item = updateResponse(r.m_prm_item, response.m_prm_item, (a, b) => a.PrmItemId == b.PrmItemId);
		r.m_reward = updateResponse(r.m_reward, response.m_reward, (a, b) => a.RewardId == b.RewardId);
		r.m_reward_management = updateResponse(r.m_reward_management, response.m_reward_management, (a, b) => a.RewardManagementId == b.RewardManagementId);
		r.m_gasha_ticket = updateResponse(r.m_gasha_ticket, response.m_gasha_ticket, (a, b) => a.gasha_ticket_id == b.gasha_ticket_id);
		r.m_treasure_box = updateResponse(r.m_treasure_box, response.m_treasure_box, (a, b) => a.treasure_box_id == b.treasure_box_id);
	}
}
