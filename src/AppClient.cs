/*
 * Boots the app and coordinates state that outlives any one scene, as a singleton component. Awake
 * registers local notifications and builds the settings store, the web API manager and the
 * purchasing manager. Start then runs the text-table, API-start and master-data coroutines, and
 * raises IsDataReady once all three finish. Each frame, Update acts on flags set elsewhere (fade,
 * back, restart, quit) and schedules the date and interval web API calls; the interval call in
 * turn downloads banner textures. A failed API flow reaches onFlowError, which sets the restart
 * flags that Update turns into the reStart coroutine. Most static members forward reads, writes
 * and saves to the AppSettings instance owned by this singleton, and a reference-counted pause
 * switches off components under the home scene and later switches them back on.
 */
using Mansion3d;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UI;
using UI.Home;

/// <summary>
/// Appクロス処理用singleton
/// </summary>
public class AppClient : EngineSingleton<AppClient>
{
	/// <summary>
	/// アプリケーションダイアログ構造体
	/// </summary>
	private class AppDialog : MonoBehaviour
	{
		/// <summary>
		/// ダイアログ表示
		/// </summary>
		/// <param name="dialogInfo">ダイアログ情報</param>
		/// <param name="oz">指定したらZ方向のオフセットをつける</param>
		public void Open(DialogInfo dialogInfo, float oz = 0f, bool unscaled = false)
		{
			// The coroutine runs on this component, so deactivating or destroying the AppDialog
			// object also stops a dialog that is still being waited on.
			StartCoroutine(open(dialogInfo, oz, unscaled));
		}

		/// <summary>
		/// ダイアログ開く
		/// </summary>
		/// <param name="dialogInfo">ダイアログ情報</param>
		/// <param name="oz">オフセット値</param>
		public IEnumerator open(DialogInfo dialogInfo, float oz, bool unscaled = false)
		{
			// A new dialog is instantiated from the UIManager prefab on every call, and the dialog
			// field always refers to the most recently opened one.
			GameObject dlg = Instantiate(EngineSingleton<UIManager>.Instance.commonDialogPrefab);
			dialog = dlg.GetComponent<CommonDialog>();
			if (unscaled) dialog.SetAnimationUnscaled(); // Pause処理等でゲーム内の時間が止まっていてもダイアログが表示できるようにする
			// This must come after dialog is assigned, because SetActive does nothing while the
			// field is null.
			this.SetActive(true);
			// Yields whatever SetInfo returns, so the offset and the close wait start only after
			// it has finished.
			yield return dialog.SetInfo(dialogInfo);
			// A zero offset leaves the Root child untouched; any other value is added to its local
			// Z. For example, oz = -10 moves a Root at z 0 to z -10.
			if (oz != 0f)
			{
				Transform rt = dlg.transform.Find("Root");
				Vector3 pos = rt.localPosition;
				pos.z += oz;
				rt.localPosition = pos;
			}
			// Checked once per frame; it ends when the dialog object has been destroyed (Unity
			// null) or when it reports itself inactive.
			yield return new WaitUntil(() => {
				return dialog == null || !dialog.IsActive;
			});
			// A dialog that only reported inactive is still alive here, so its result is copied
			// before it is destroyed. A dialog destroyed by other code gives Result -1 instead.
			if (dialog != null)
			{
				Result = dialog.result;
				Destroy(dlg);
				close();
			}
			else Result = -1;
		}

		/// <summary>
		/// ダイアログ閉じる
		/// </summary>
		private void close()
		{
			// Deactivates before clearing the field, since SetActive only reaches the dialog while
			// the field is set. Clearing the field makes IsActive false.
			this.SetActive(false);
			this.dialog = null;
		}

		/// <summary>
		/// ダイアログ アクティブ設定
		/// </summary>
		/// <param name="active">アクティブ</param>
		public void SetActive(bool active)
		{
			if (dialog != null) dialog.SetActive(active);
		}

		/// <summary>
		/// ダイアログがアクティブかどうか
		/// </summary>
		public bool IsActive
		{
			get
			{
				// Reports whether a dialog instance is held, not whether it is visible, so it
				// stays true from Open until the wait for closing ends.
				return dialog != null;
			}
		}

		/// <summary>
		/// Keeps the result of the last finished dialog until the next one finishes; before any
		/// dialog has finished it reads 0.
		/// </summary>
		public int Result { get; private set; }

		private CommonDialog dialog;
	}

	/// <summary>
	/// 外部のWebApi一次データが取れているかどうか
	/// </summary>
	public static bool IsDataReady { get; private set; }

	/// <summary>
	/// ホームバナーの個数
	/// </summary>
	public int HomeBannerCount { get; private set; }

	/// <summary>
	/// ダウンロードしたバナーテクスチャ
	/// </summary>
	private Dictionary<int, Texture> bannerTextures;

	/// <summary>
	/// Builds appSettings and loads its options here, ahead of Start, so the static AppSettings and
	/// AppOptions accessors find a loaded instance. Routing OnFlowError to onFlowError sends every
	/// failed API flow into the restart logic.
	/// </summary>
	private void Awake()
	{
		LocalNotification.Register();
		cancelLocalNotification();
		appSettings = new AppSettings();
		appSettings.LoadOptions();
		WebApiManager.CreateInstance();
		WebApiManager.OnFlowError = onFlowError;
		PurchasingManager.CreateInstance();
		bannerTextures = new Dictionary<int, Texture>();
	}
	
	/// <summary>
	/// Because it returns IEnumerator, Start runs as a coroutine. The three setup coroutines are
	/// started back to back and run side by side. The loop then waits on each handle in turn, so
	/// IsDataReady becomes true only after all of them have ended, whichever one ends first.
	/// </summary>
	private IEnumerator Start()
	{
		coSetup = new List<Coroutine>();
		// 言語データのセットアップ
		coSetup.Add(StartCoroutine(ResourceManager.Instance.CoSetupTextTable()));
        // アプリケーション用 Dialogオブジェクトの構築
		{
			// The dialog host is a child of this object and so shares its lifetime. No
			// CommonDialog exists yet, so the SetActive(false) call has no effect at this point.
			GameObject obj = new GameObject("AppDialog");
			obj.transform.SetParent(this.transform);
			appDialog = obj.AddComponent<AppDialog>();
			appDialog.SetActive(false);
		}
		// API
		coSetup.Add(StartCoroutine(startApiStart()));
		// 汎用データのセットアップ
		coSetupMasterData = ResourceManager.Instance.CoSetupMasterData();
		coSetup.Add(StartCoroutine(coSetupMasterData));
		
		int len = coSetup.Count;
		for(int i=0;i<len;++i)
		{
			yield return coSetup[i];
		}
		// Cleared so that a later reStart does not try to stop a load that has already finished.
		coSetupMasterData = null;
		IsDataReady = true;
	}

    /// <summary>
    /// Builds each character by XOR-ing the egoh entry with ~-piyo at the same index. The result
    /// has egoh's length, so piyo must have at least as many entries.
    /// </summary>
    public string hoge
    {
        get
        {
            int len = egoh.Length;
            char[] ret = new char[len];
            for (int i = 0; i < len; ++i)
            {
                ret[i] = (char)(egoh[i] ^ ~-piyo[i]);
            }
            return new string(ret);
        }
    }

    /// <summary>
    /// Applies the same transform as hoge, but to aguf; the result has aguf's length.
    /// </summary>
    public string fuga
    {
        get
        {
            int len = aguf.Length;
            char[] ret = new char[len];
            for (int i = 0; i < len; ++i)
            {
                ret[i] = (char)(aguf[i] ^ ~-piyo[i]);
            }
            return new string(ret);
        }
    }
    static int[] egoh = { 100, 101, 118, 45, 107, 101, 121, 45, 49 }, aguf = { 100, 101, 118, 45, 105, 118, 45, 48, 49, 50, 51, 52, 53, 54, 55, 56 };
    /// <summary>
    /// Both getters index piyo, so it must be at least as long as the longer of egoh and aguf; its
    /// 16 entries match aguf's 16.
    /// </summary>
    static int[] piyo = { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 };

    /// <summary>
    /// API を叩くのを開始する
    /// </summary>
    /// <returns></returns>
    private IEnumerator startApiStart()
	{

		// Repeats the request with no delay until it returns OK, or VersionException with error
		// code 1. Any other failure sends it straight back into the loop, so IsApiStartDone stays
		// false until one of those two outcomes occurs.
		while (true)
		{
			var api = WebApiManager.StartApiStart();
			yield return new WaitUntil(()=>{
				return api.IsDone;
			});
			if (api.StatusCode == WebApiStatus.OK) break;
			else if (api.StatusCode == WebApiStatus.VersionException && api.ErrorCode == 1) break; /* アプリケーションバージョンアップを促すエラー */
		}
		IsApiStartDone = true;
	}
	/// <summary>
	/// アプリケーションを再スタートさせます
	/// </summary>
	/// <returns></returns>
	private IEnumerator reStart()
	{
		// Stops a master data load that is still running, so that a restart arriving during Start
		// or during an earlier restart does not leave two loads running at once.
		if (coSetupMasterData != null) {
			StopCoroutine(coSetupMasterData);
			coSetupMasterData = null;
		}
		// ポーズ状態だったら解除
		while (pauseRef > 0)
		{
			// Each ResumeMansion call lowers pauseRef by one, so looping until it reaches zero
			// undoes any depth of nested pauses and switches the saved components back on.
			ResumeMansion();
		}
        // Clears the cached models first, so the assets they held can be released by the unload
        // that follows.
        BattlePrepare.ResetModelCache();
        Resources.UnloadUnusedAssets();
        string activeSceneName = SceneManager.GetActiveScene().name;
        bool loadScene = false;
        // After a VersionException with code 1, TitleScene is not reloaded if it is already
        // active; every other restart reloads it. For example, a forced-update error raised on
        // TitleScene keeps the scene and the current settings, while the same error on HomeScene
        // reloads TitleScene.
        if (isVersionException1)
        {
            if (activeSceneName != "TitleScene")
            {
                loadScene = true;
            }
        }
        else
        {
            loadScene = true;
        }
        if (loadScene == true)
        {
            // Uuid, PublicId and a copy of the option block are captured before appSettings is
            // replaced, and are then handed to LoadOptions on the new instance.
            string uuid = appSettings.option.Uuid;
            long publicId = appSettings.option.PublicId;
            AppSettings.appSettingOption backupappSettingOption = new AppSettings.appSettingOption(appSettings.option);
            appSettings = new AppSettings();
            appSettings.LoadOptions(true, uuid, publicId, backupappSettingOption);
            SceneManager.LoadScene("TitleScene");
            CriAudioManager.Instance.StopBGM();
        }
        // IsDataReady stays false until the master data reload finishes, which also stops
        // TickStamina from running in Update.
        IsDataReady = false;
        ResourceManager.Instance.OnLogout();
        // The argument is true only for a version-exception-1 restart during which TitleScene
        // stayed loaded.
        coSetupMasterData = ResourceManager.Instance.CoSetupMasterData(isVersionException1 && activeSceneName == "TitleScene");
        yield return coSetupMasterData;
        // Making WebApiIntervalStart equal WebApiIntervalReady again re-arms the first-interval
        // trigger in coWebApiDate. It also idles the 15-minute timer in Update until an interval
        // call completes.
        WebApiIntervalStart = WebApiIntervalReady;
        IsDataReady = true;
        // The static IsRestart flag is cleared last, after the reload has completed.
        IsRestart = false;
    }

	/// <summary>
	/// The Unix epoch, held with Unspecified kind. DateTime subtraction ignores Kind, so the
	/// seconds below are counted on whatever clock LastServerTime uses.
	/// </summary>
	static public DateTime BaseUnixTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
	static public DateTime CurrentDateTime
	{
		get
		{
			// Returns the server time from the last API response rather than the device clock.
			return WebApiManager.LastServerTime;
		}
	}
	static public TimeSpan CurrentUnixTime
	{
		get
		{
			return CurrentDateTime - BaseUnixTime;
		}
	}
	static public long CurrentUnixSeconds
	{
		get
		{
			// TotalSeconds is truncated toward zero, so 90.9 seconds becomes 90.
			return (long)CurrentUnixTime.TotalSeconds;
		}
	}
	static public TimeSpan GetUnixTime(DateTime time)
	{
		return time - BaseUnixTime;
	}
	static public long GetUnixSeconds(DateTime time)
	{
		return (long)GetUnixTime(time).TotalSeconds;
	}

	/// <summary>
	/// Update and coWebApiDate move this value through None or Done, then Start, then Wait, and
	/// back again; other code can set it to Start to force a date call.
	/// </summary>
	public static ReqWebApiDateState ReqWebApiDate { get; set; }
	/// <summary>
	/// A positive value requests an interval call, -1 means a call is in flight, and 0 means idle.
	/// Update and coWebApiInterval switch between these states.
	/// </summary>
	public static int ReqWebApiInterval { get; set; }
	public static bool IsRestart { get; private set; }
	public static bool IsApiStartDone { get; private set; }

	const float LONG_PRESS_TIME = 0.5f;
	/// <summary>
	/// メニュー長押し時間
	/// </summary>
	private float longPress;
	/// <summary>
	/// アプリレベル終了
	/// </summary>
	bool isQuit;
    /// <summary>
    /// 戻る
    /// </summary>
    bool isBack;
    /// <summary>
    /// フェード
    /// </summary>
    private bool isFade;
    /// <summary>
    /// リスタート
    /// </summary>
    private bool isRestart;
    /// <summary>
    /// True when the most recent restart came from a VersionException with error code 1; reStart
    /// reads it to decide whether to reload TitleScene.
    /// </summary>
    private bool isVersionException1;
    /// <summary>
    /// 内部キャッシュのAPIレスポンス
    /// </summary>
    private AppSettings appSettings;

	private AppDialog appDialog;

	/// <summary>
	/// 非同期処理のコルーチン
	/// </summary>
	private List<Coroutine> coSetup;

	/// <summary>
	/// Armed after a failed date call and counted down in Update; when it drops below zero a new
	/// date request is issued. A value of zero means no retry is pending.
	/// </summary>
	private float WebApiDateRetryTimer;
	const float WEBAPI_DATE_RETRY_INTERVAL = 10f;
	/// <summary>
	/// The two fields start equal. While they stay equal, the 15-minute timer in Update is idle and
	/// the first interval call comes from a successful date call instead.
	/// </summary>
	private DateTime WebApiIntervalStart = new DateTime(0);
	private DateTime WebApiIntervalReady = new DateTime(0);
	/// <summary>
	/// 端末局時間の間隔 v.1.0.0 最小15分
	/// </summary>
	private TimeSpan WEBAPI_INTERVAL_INTERVAL = new TimeSpan(0, 15, 0);

	/// <summary>
	/// ロード中を表す Coroutine
	/// </summary>
	private IEnumerator coSetupMasterData;

	/// <summary>
	/// Holds the MansionScene that PauseMansion switched off, so that ResumeMansion can switch it
	/// back on and then clear the field.
	/// </summary>
	private MansionScene mansion3d;

	/// <summary>
	/// At most one of the fade, back, restart and quit flags is served per frame, in that order of
	/// priority. A pending fade therefore holds back a restart until the fade controller reports
	/// Black.
	/// </summary>
	private void Update()
	{
		if (IsDataReady == true && ResourceManager.IsPlayerDataReady == true)
		{
			TickStamina();
		}
		if (isFade)
		{
			// The fade-out starts once, from the idle state; later frames only wait for Black,
			// after which the remaining flags are served.
			if (UIManager.FadeController.CurrentState == FadeController.EState.None)
			{
				UIManager.FadeController.StartState(FadeController.EState.FadeOut, true);
			}
			else if (UIManager.FadeController.CurrentState == FadeController.EState.Black)
			{
				isFade = false;
			}
		}
		else if (isBack)
		{
			isBack = false;
			SceneBase scene = Engine.SceneBase;
			// On TitleScene, back quits the app, and on HomeScene it returns to the title. On any
			// other scene, the scene object is destroyed and HomeScene is loaded if it is in the
			// build; otherwise a full restart is requested.
			switch (SceneManager.GetActiveScene().name)
			{
			case "TitleScene":
				this.isQuit = true;
				break;
			case "HomeScene":
				if (scene != null)
				{
					((HomeScene)scene).GotoTitle();
				}
				break;
			case "PuzzleScene":
			default:
				if (scene != null)
				{
					GameObject.DestroyImmediate(scene.gameObject);
                    if (SceneUtility.GetBuildIndexByScenePath("Assets/Scenes/HomeScene.unity") >= 0)
                    {
                        scene.LoadLevel("HomeScene");
                    }
                    else
                    {
                        SetRestart();
                    }
                }
				break;
			}
		}
		else if (isRestart)
		{
			// Cleared before the coroutine starts, so each restart request launches reStart only
			// once.
			isRestart = false;
			StartCoroutine(reStart());
		}
		else if (isQuit)
		{
			// Quitting waits, checking again every frame, while SocialPlatform reports busy.
			if (SocialPlatform.IsBusy == false)
			{
				Application.Quit();
				isQuit = false;
			}
		}
		// Web API scheduling stops once a quit is pending. In None or Done, the date state machine
		// waits for a date change or for the retry timer to run out. Start launches coWebApiDate,
		// and Wait does nothing until that coroutine sets Done or None.
		if (!isQuit)
		{
			switch (ReqWebApiDate)
			{
			case ReqWebApiDateState.Start:
				// The state remains Start during a puzzle, so the date call goes out on the first
				// frame after the puzzle ends.
				if (WebApiManager.IsInPuzzle == true) break; // パフォーマンスへの影響を考え、通信は行わない
				StartCoroutine(coWebApiDate());
				ReqWebApiDate = ReqWebApiDateState.Wait;
				break;
			case ReqWebApiDateState.Wait:
				break;
			default:
				if (WebApiManager.IsDateChanged)
				{
					ReqWebApiDate = ReqWebApiDateState.Start;
				}
				else if (WebApiDateRetryTimer > 0f)
				{
					// After a failure the timer starts at 10 seconds; at 60 fps it goes below zero
					// after about 600 frames, and the state becomes Start.
					WebApiDateRetryTimer -= Time.deltaTime;
					if (WebApiDateRetryTimer < 0f)
					{
						WebApiDateRetryTimer = 0f;
						ReqWebApiDate = ReqWebApiDateState.Start;
					}
				}
				break;
			}
			// Only HomeScene and PuzzleScene start the call. In any other scene the positive value
			// is kept, and the call runs once one of those two scenes is active.
			if (ReqWebApiInterval > 0)
			{
				switch (SceneManager.GetActiveScene().name)
				{
				case "HomeScene":
				case "PuzzleScene":
					if (WebApiManager.IsInPuzzle == true)
					{
						// パフォーマンスへの影響を考え、通信は行わない
					}
					else
					{
						StartCoroutine(coWebApiInterval());
						ReqWebApiInterval = -1;
					}
					break;
				}
			}
			else if (ReqWebApiInterval >= 0 && WebApiIntervalStart != WebApiIntervalReady)
			{
				if (System.DateTime.Now - WebApiIntervalStart >= WEBAPI_INTERVAL_INTERVAL)
				{
					WebApiIntervalStart = System.DateTime.Now;
					ReqWebApiInterval = 1;
				}
			}
		}
	}

	/// <summary>
	/// The date-changed flag is cleared before the request, so a change that arrives during the
	/// request triggers another one after it. On success, the first interval call is requested if
	/// none has completed since startup or restart; on failure, the retry timer is armed.
	/// </summary>
	private IEnumerator coWebApiDate()
	{
		WebApiManager.IsDateChanged = false;
		WebApiManager.EnableUpdateFriendFollowerIds = true;
		WebApiManager.EnableUpdateFriendIds = true;
		WebApiManager.ApiDate api = WebApiManager.StartApiDate();
		yield return new WaitUntil(()=>{
			return api.IsDone;
		});
		if (api.StatusCode == WebApiStatus.OK)
		{
			ReqWebApiDate = ReqWebApiDateState.Done;
			if (ReqWebApiInterval == 0 && WebApiIntervalStart == WebApiIntervalReady)
			{
				ReqWebApiInterval = 1;
			}
		}
		else
		{
			ReqWebApiDate = ReqWebApiDateState.None;
			WebApiDateRetryTimer = WEBAPI_DATE_RETRY_INTERVAL;
		}
	}

	/// <summary>
	/// ReqWebApiInterval returns to 0 and WebApiIntervalStart is stamped whatever the outcome, so a
	/// failed call is tried again only after the next 15-minute wait.
	/// </summary>
	private IEnumerator coWebApiInterval()
	{
		WebApiManager.ApiInterval api = WebApiManager.StartApiInterval();
		yield return new WaitUntil(()=>{
			return api.IsDone;
		});
		ReqWebApiInterval = 0;
		if (api.StatusCode == WebApiStatus.OK)
		{
			var result = api.ResponseData;
			// The texture downloads run as a separate coroutine, so UpdateBanners runs before any
			// texture has arrived, and GetHomeBanner returns null for a banner until its download
			// completes.
			StartCoroutine(loadBanners(result.m_banner));

			UIBanner.UpdateBanners(result.m_banner);
		}
		WebApiIntervalStart = System.DateTime.Now;
	}

	/// <summary>
	/// バナー画像取得
	/// </summary>
	/// <param name="m_banners"></param>
	/// <returns></returns>
	private IEnumerator loadBanners(WebApiManager.M_Banner[] m_banners)
	{
		// Downloads one banner at a time and skips ids already cached, so repeated responses do
		// not fetch the same texture again. A failed download is not cached and is tried again
		// with the next response. HomeBannerCount counts cached textures, not the banners in the
		// latest response.
		int len = m_banners.Length;
		for (int i = 0; i < len; i++)
		{
			var banner = m_banners[i];
			if (!bannerTextures.ContainsKey(banner.banner_id))
			{
				using (UnityWebRequest www = UnityWebRequestTexture.GetTexture(banner.banner_url))
				{
					yield return www.SendWebRequest();

					if (www.isNetworkError || www.isHttpError) continue;
					else
					{
						bannerTextures.Add(banner.banner_id, DownloadHandlerTexture.GetContent(www));
						HomeBannerCount++;
					}
				}
			}
		}
	}
	/// <summary>
	/// Returns null for an id that is unknown or whose download has not finished.
	/// </summary>
	public Texture GetHomeBanner(int banner_id)
	{
		Texture ret;
		if (bannerTextures.TryGetValue(banner_id, out ret))
		{
			return ret;
		}
		return null;
	}

	/// <summary>
	/// Ticking stops once stamina reaches 5. Below that, the player's stamina timer is advanced and
	/// settings are saved only when the value rose, for example from 3 to 4, so frames with no
	/// recovery do not write anything.
	/// </summary>
	private void TickStamina()
	{
		if (!EngineSingleton<ResourceManager>.IsInstanced)
			return;
		PlayerData pd = ResourceManager.PlayerData;
		if (pd == null || pd.Stamina >= 5)
		{
			return;
		}
		int nOldValue = pd.Stamina;
		pd.TickStaminaTimer();
		if (nOldValue < pd.Stamina)
		{
			SaveSettings();
		}
	}

	/// <summary>
	/// Sets both flags. Update finishes the fade to Black before it serves isQuit, and the pending
	/// quit also halts web API scheduling.
	/// </summary>
	public void Quit()
	{
		isFade = true;
		isQuit = true;
	}

	#region app状態変化
	void OnApplicationFocus(bool hasFocus)
	{

	}
	/// <summary>
	/// Going to the background schedules the stamina notification, but only after Engine setup is
	/// complete; returning to the foreground cancels all pending notifications.
	/// </summary>
	void OnApplicationPause(bool pauseStatus)
	{
		if (pauseStatus)
		{
			if (Engine.HasSetup) sendLocalNotification();
		}
		else
		{
			cancelLocalNotification();
		}
	}
	void OnApplicationQuit()
	{
		sendLocalNotification();
	}
	#endregion

	#region ローカルプッシュ通知
	public enum LocalNotifyId : int
	{
		Test = 0x0,
		/// <summary>
		/// スタミナ回復完了
		/// </summary>
		StaminaMax = 0x1
	}
	/// <summary>
	/// The remaining time is truncated to an int. When it is zero or less, stamina is already full
	/// and nothing is scheduled. The StaminaMax id lets cancelLocalNotification remove the
	/// notification later.
	/// </summary>
	private void sendLocalNotification()
	{
		// プッシュ通知設定がONかつ情報取れた時
		if (AppOptions.StaminaMaxNotify)
		{
			PlayerData pd = ResourceManager.PlayerData;
			if (pd != null && ResourceManager.TextDatabase != null)
			{
				int remain = (int)pd.StaminaMaxRecoveryTime;
				if (remain > 0)
				{
					int id = (int)LocalNotifyId.StaminaMax;
					string msg = ResourceManager.TextDatabase.GetBuiltInText("LocalNotifyStaminaMax");
					string title = ResourceManager.TextDatabase.GetBuiltInText("LocalNotifyStaminaMaxName");
					LocalNotification.Send(id, remain, msg, title);
				}
			}
		}
	}
	private void cancelLocalNotification()
	{
		LocalNotification.CancelAll(Utils.EnumLength<LocalNotifyId>());
	}
	#endregion
	/// <summary>
	/// 内部キャッシュのAPIレスポンス
	/// </summary>
	public static AppSettings AppSettings
	{
		// Every static accessor goes through the singleton instance. reStart replaces appSettings,
		// so sub-objects obtained before a restart belong to the instance that was replaced.
		get
		{
			return EngineSingleton<AppClient>.Instance.appSettings;
		}
	}

	public static AppSettings.Option AppOptions
	{
		get
		{
			return AppSettings.option;
		}
	}

	/// <summary>
	/// プレイヤー内部キャッシュ
	/// </summary>
	private static AppSettings.Player PlayerSettings
	{
		get
		{
			return AppSettings.player;
		}
	}

	/// <summary>
	/// キャラクター内部キャッシュ
	/// </summary>
	private static AppSettings.Characters CharacterData
	{
		get
		{
			return AppSettings.characters;
		}
	}

	/// <summary>
	/// ストーリーカード内部キャッシュ
	/// </summary>
	private static AppSettings.MissionProgressTable MissionProgressTable
	{
		get
		{
			return AppSettings.missionProgressTable;
		}
	}

	private static AppSettings.StoryCardEnemyTable StoryCardEnemyTable
	{
		get
		{
			return AppSettings.storycardEnemyTable;
		}
	}
	private static AppSettings.StoryCardScoreTable StoryCardScoreTable
	{
		get
		{
			return AppSettings.storycardScoreTable;
		}
	}

	/// <summary>
	/// 個人ごとのアイテム配置状態内部キャッシュ
	/// </summary>
	private static AppSettings.CharaItemTable CharaItemTable
	{
		get
		{
			return AppSettings.charaItemTable;
		}
	}

	/// <summary>
	/// ミレニキャラの部屋内部キャッシュ
	/// </summary>
	private static AppSettings.CharaRoomTable CharaRoomTable
	{
		get
		{
			return AppSettings.charaRoomTable;
		}
	}

	/// <summary>
	/// プレミアム部屋内部キャッシュ
	/// </summary>
	private static AppSettings.PrmRoomTable PrmRoomTable
	{
		get
		{
			return AppSettings.prmRoomTable;
		}
	}

	/// <summary>
	/// マンション管理内部キャッシュ
	/// </summary>
	public static AppSettings.MansionStatus MansionStatus
	{
		get
		{
			return AppSettings.mansionStatus;
		}
	}

	/// <summary>
	/// プレゼントボックス内部キャッシュ
	/// </summary>
	public static AppSettings.PresentBox PresentBox
	{
		get
		{
			return AppSettings.presentBox;
		}
	}

	/// <summary>
	/// 操作ヘルプ
	/// </summary>
	public static SpotTutorial SpotTutorial
	{
		get
		{
			return AppOptions.SpotTutorial;
		}
	}

	/// <summary>
	/// プレイヤー名を保存
	/// </summary>
	/// <param name="name">Name.</param>
	public static void SavePlayerName(string name)
	{
		// Each of these setters updates the cached player and then persists the whole settings
		// store at once.
		PlayerSettings.SetName(name);
		AppSettings.Save();
	}

	/// <summary>
	/// プレイヤーの挨拶を設定して保存します。
	/// </summary>
	/// <param name="greetings">Greetings.</param>
	public static void SavePlayerGreetings(string greetings)
	{
		PlayerSettings.SetGreetings(greetings);
		AppSettings.Save();
	}

	/// <summary>
	/// プレイヤーの誕生日を設定して保存します。
	/// </summary>
	/// <param name="birthday">Birthday.</param>
	public static void SavePlayerBirthday(string birthday)
	{
		PlayerSettings.SetBirthday(birthday);
		AppSettings.Save();
	}

	/// <summary>
	/// プレイヤー情報を保存
	/// </summary>
	public static void SaveSettings()
	{
		// Copies the runtime PlayerData and the character database into the cache before saving,
		// so the stored copy matches memory. TickStamina calls this each time stamina rises.
		PlayerSettings.SetData(ResourceManager.PlayerData);
		CharacterData.SetData(ResourceManager.CharacterDatabase);
		AppSettings.Save();
	}

	/// <summary>
	/// サーバーデータの読込
	/// </summary>
	/// <param name="response">サーバーレスポンス</param>
	public static void LoadUserData(WebApiManager.ApiPlayer.Response response = null)
	{
		AppSettings.Load(response);
	}

	/// <summary>
	/// プレイヤー情報の読込
	/// </summary>
	/// <param name="data">Data.</param>
	public static void LoadPlayerData(PlayerData data)
	{
		// Works in the opposite direction to SaveSettings, pushing the cached player values into
		// the runtime PlayerData.
		data.SetPlayerData(PlayerSettings);
		data.SetBattleData(PlayerSettings);
	}

	/// <summary>
	/// キャラクターの読み込み
	/// </summary>
	/// <param name="data">Data.</param>
	public static void LoadCharacterData(CharacterDatabase data)
	{
		// The character cache is initialized from the database only the first time; after that,
		// the cache is pushed back into the database.
		if (!CharacterData.IsInitialized)
		{
			CharacterData.InitializeData(data);
		}
		data.SetCharacterData(CharacterData);
	}

	/// <summary>
	/// キャラクターと配置情報を取得
	/// </summary>
	/// <returns>キャラ配置情報</returns>
	/// <param name="id">キャラクターID</param>
	public static CharacterItem GetCharacterItem(ulong id)
	{
		return CharaItemTable.FindData(id);
	}

	/// <summary>
	/// キャラクターの配置データを設定
	/// </summary>
	/// <param name="id">キャラクターID</param>
	/// <param name="list">配置データリスト</param> 
	public static void SaveCharacterItem(ulong id, List<int> list)
	{
		CharaItemTable.SetData(id, list);
		AppSettings.SaveCharaItems();
	}

	/// <summary>
	/// キャラクターの配置データを設定
	/// </summary>
	/// <param name="id">キャラクターID</param>
	/// <param name="list">配置データリスト</param>
	public static void SaveCharacterItem(ulong id, List<MansionRoom.ObjInfo> list)
	{
		CharaItemTable.SetData(id, list);
		AppSettings.SaveCharaItems();
	}

	/// <summary>
	/// キャラクターマンションデータ取得
	/// </summary>
	/// <returns></returns>
	public static CharacterRoom[] GetCharacterRooms()
	{
		return CharaRoomTable.rooms;
	}

	/// <summary>
	/// キャラクターマンションデータ取得
	/// </summary>
	/// <returns></returns>
	public static CharacterRoom GetCharacterRoom(int room)
	{
		return CharaRoomTable.FindData(room);
	}

	/// <summary>
	/// マンションへキャラクターを配置
	/// </summary>
	/// <param name="room">Room.</param>
	/// <param name="id">Identifier.</param>
	public static void SetCharacterRoom(int room, ulong id)
	{
		// Unlike the Save variants below, this only changes the cache; SaveCharacterRooms must be
		// called afterwards to persist it.
		CharaRoomTable.SetData(room, id);
	}

	/// <summary>
	/// マンションへキャラクターを保存
	/// </summary>
	public static void SaveCharacterRooms()
	{
		AppSettings.SaveCharaRooms();
	}

	/// <summary>
	/// マンションへキャラクターを配置
	/// </summary>
	public static void SaveCharacterRoom(int room, ulong owner_id)
	{
		CharaRoomTable.SetData(room, owner_id);
		AppSettings.SaveCharaRooms();
	}

	/// <summary>
	/// マンションへキャラクターを配置
	/// </summary>
	public static void SaveCharacterRoom(int room, ulong owner_id, ulong guest_id)
	{
		CharaRoomTable.SetData(room, owner_id, guest_id);
		AppSettings.SaveCharaRooms();
	}
	/// <summary>
	/// マンションへキャラクターを配置
	/// </summary>
	public static void SaveCharacterRoomGuest(int room, ulong guest_id, bool is_fixed = false)
	{
		CharaRoomTable.SetGuest(room, guest_id, is_fixed);
		AppSettings.SaveCharaRooms();
	}

	/// <summary>
	/// サーバーの部屋情報をキャラクター部屋データへ格納する
	/// </summary>
	public static void LoadCharacterRoom(WebApiManager.U_Room[] u_room)
	{
		AppSettings.charaRoomTable.Load(u_room);
	}

	public static void SavePremiumRooms()
	{
		AppSettings.SavePrmRooms();
	}

	/// <summary>
	/// サーバーよりラッピングされた情報を加工して各データクラスに再格納する
	/// </summary>
	/// <returns></returns>
	public static void LoadPremiumRoom(WebApiManager.U_PrmRoom[] u_prm_room)
	{
		AppSettings.prmRoomTable.Load(u_prm_room);//配列の中の各データクラスに格納
	}

	//部屋アイテム取得
	public static void LoadPremiumRoomItem(WebApiManager.U_PrmRoomItem[] u_prm_room_item)
	{
		AppSettings.prmRoomTable.Load(u_prm_room_item);//配列の中の各データクラスに格納
	}

	/// <summary>
	/// 部屋の配置を取得
	/// </summary>
	/// <returns></returns>
	public static PremiumRoomInfo[] GetPremiumRooms()
	{
		return PrmRoomTable.rooms;
	}

	/// <summary>
	/// プレミアムルーム取得
	/// </summary>
	/// <returns>キャラ配置情報</returns>
	/// <param name="room">部屋を指定</param>
	public static PremiumRoomInfo GetPremiumRoom(int room)
	{
		return PrmRoomTable.FindData(room);
	}

	/// <summary>
	/// 現在挑戦中の事件ID
	/// </summary>
	/// <returns></returns>
	public static int GetCurrentStoryCardId()
	{
		// CurrentStorycard holds the card id at index 0 and the mission id at index 1.
		return AppOptions.CurrentStorycard[0];
	}

	/// <summary>
	/// 現在挑戦中の事件ミッションID
	/// </summary>
	/// <returns></returns>
	public static int GetCurrentStoryCardMissionId()
	{
		return AppOptions.CurrentStorycard[1];
	}

	/// <summary>
	/// 現在挑戦中の事件を変更
	/// </summary>
	/// <param name="card">事件情報</param>
	public static void SetCurrentStoryCard(StoryCardInfo card)
	{
		SetCurrentStoryCard(card.Id, card.CurrentMissionId);
	}

	/// <summary>
	/// 現在挑戦中の事件を変更
	/// </summary>
	/// <param name="card_id"></param>
	/// <param name="mission_id"></param>
	public static void SetCurrentStoryCard(int card_id, int mission_id)
	{
		// Only the in-memory options change; SaveOptions persists them.
		AppOptions.CurrentStorycard[0] = card_id;
		AppOptions.CurrentStorycard[1] = mission_id;
	}

	/// <summary>
	/// クリア後ビンゴカードチェック
	/// </summary>
	/// <returns>The missions.</returns>
	public static MissionProgress GetMissionProgress(MissionInfo mission)
	{
		return MissionProgressTable.FindData(mission.storyCard.Id, mission.Id);
	}
	public static MissionProgress GetMissionProgress(StoryCardInfo card)
	{
		// Uses the card's progress mission_idx as the mission key, not CurrentMissionId.
		return MissionProgressTable.FindData(card.Id, card.progress.mission_idx);
	}
	public static MissionProgress[] GetMissionProgressAll(StoryCardInfo card)
	{
		return MissionProgressTable.FindDataAll(card.Id);
	}
	public static MissionProgress GetMissionProgress(int card_id, int mission_id)
	{
		return MissionProgressTable.FindData(card_id, mission_id);
	}
	public static void SetMissionProgress(MissionProgress progress)
	{
		MissionProgressTable.SetData(progress);
	}
	public static void LoadMissionProgress(WebApiManager.U_BingCard[] u_bingcard, bool _add = false)
	{
		MissionProgressTable.Load(u_bingcard, _add);
	}
	public static void ResetMissionProgress()
	{
		MissionProgressTable.ResetData();
	}
	public static void SaveMissionProgress()
	{
		AppSettings.SaveMissionProgress();
	}
	public static StoryCardEnemy GetStoryCardEnemy(int card_id)
	{
		return StoryCardEnemyTable.FindData(card_id);
	}
	public static void SetStoryCardEnemy(int card_id, ulong enemy_id)
	{
		StoryCardEnemyTable.SetData(card_id, enemy_id);
	}
	public static void ResetStoryCardEnemy()
	{
		StoryCardEnemyTable.ResetData();
	}
	public static void SaveStoryCardEnemy()
	{
		AppSettings.SaveStoryCardEnemy();
	}
	public static void LoadStoryCardEnemy()
	{
		AppSettings.LoadStoryCardEnemy();
	}
	public static void SetStoryCardScore(StoryCardInfo card, ulong score)
	{
		// The overloads that take a card use the first MissionIds entry as the mission key for
		// scores.
		SetStoryCardScore(card.Id, card.MissionIds[0].Id, score);
	}
	public static void SetStoryCardScore(int card_id, int mission_id, ulong score)
	{
		StoryCardScoreTable.SetData(card_id, mission_id, score);
	}
	public static void LoadStoryCardScore()
	{
		AppSettings.LoadStoryCardScore();
	}
	public static void LoadStoryCardScore(WebApiManager.U_StoryCardScore[] u_story_card_highest_score)
	{
		AppSettings.storycardScoreTable.Load(u_story_card_highest_score);
	}
	public static void SaveStoryCardScore()
	{
		AppSettings.SaveStoryCardScore();
	}
	public static StoryCardScoreInfo GetStoryCardScoreInfo(StoryCardInfo card)
	{
		return GetStoryCardScoreInfo(card.Id, card.MissionIds[0].Id);
	}
	public static StoryCardScoreInfo GetStoryCardScoreInfo(int card_id, int mission_id)
	{
		return StoryCardScoreTable.FindData(card_id, mission_id);
	}
	public static ulong GetStoryCardScore(StoryCardInfo card)
	{
		return GetStoryCardScore(card.Id, card.MissionIds[0].Id);
	}
	public static ulong GetStoryCardScore(int card_id, int mission_id)
	{
		StoryCardScoreInfo info = GetStoryCardScoreInfo(card_id, mission_id);
		// A missing score record reads as 0.
		if (info != null)
		{
			return info.highest_score;
		}
		return 0;
	}

	/// <summary>
	/// サーバーラッピングされた情報を加工して各データクラスに再格納する
	/// </summary>
	/// <returns></returns>
	public static void LoadPlayer(WebApiManager.U_Player u_player, bool isUpdateCoin = true)
	{
		PlayerSettings.LoadPlayer(u_player, isUpdateCoin);
	}

	public static void LoadMansionStatus(WebApiManager.U_Player u_player, WebApiManager.U_Room[] u_room)
	{
		MansionStatus.Load(u_player, u_room);
	}

	public static void LoadPlayerUnitSet(WebApiManager.U_UnitSet u_unit_set)
	{
		PlayerSettings.LoadUnitSet(u_unit_set);
	}

	public static void LoadPlayerUnitFavorite(ulong unit_id)
	{
		// Wraps a bare unit id in a U_UnitFavorite, so both overloads share one load path.
		PlayerSettings.LoadUnitFavorite(new WebApiManager.U_UnitFavorite() { unit_id = unit_id });
	}

	public static void LoadPlayerUnitFavorite(WebApiManager.U_UnitFavorite u_unit_favorite)
	{
		PlayerSettings.LoadUnitFavorite(u_unit_favorite);
	}

	public static void LoadPlayerUnits(WebApiManager.U_Unit[] u_unit, bool _add = false)
	{
		// Units are loaded into the player cache, then into the character cache, and finally the
		// character cache is pushed into ResourceManager's database. This order lets
		// LoadCharacterData see the new units.
		PlayerSettings.LoadUnits(u_unit, _add);
		CharacterData.Load(u_unit);
		LoadCharacterData(ResourceManager.CharacterDatabase);
	}

	public static ulong[] GetPlayerUnitAll()
	{
		return PlayerSettings.Units.Ids;
	}

	public static ulong GetPlayerUnit(ulong unit_id)
	{
		return PlayerSettings.FindUnit(unit_id);
	}

	public static void AddPlayerUnit(ulong unit_id)
	{
		PlayerSettings.SetUnit(unit_id);
	}

	public static void RemovePlayerUnit(ulong unit_id)
	{
		PlayerSettings.RemoveUnit(unit_id);
	}

	public static void ResetPlayerUnitToMinimum()
	{
		PlayerSettings.ResetToMinimumUnit();
	}

	/// <summary>
	/// The unit, item, premium item, ticket and treasure box save methods all call the same
	/// PlayerSettings.Save.
	/// </summary>
	public static void SavePlayerUnit()
	{
		PlayerSettings.Save();
	}

	public static void LoadPlayerUnitSkillTickets(WebApiManager.U_UnitSkillTicket[] u_unit_skill_ticket, bool _add = false)
	{
		PlayerSettings.LoadUnitSkillTickets(u_unit_skill_ticket, _add);
	}

	public static void LoadPlayerItems(WebApiManager.U_Item[] u_item, bool _add = false)
	{
		PlayerSettings.LoadItems(u_item, _add);
	}

	public static int[] GetPlayerItemAll()
	{
		return PlayerSettings.Items.GetAll();
	}

	public static int GetPlayerItem(int item_id)
	{
		return PlayerSettings.FindItem(item_id);
	}

	public static void AddPlayerItem(int item_id)
	{
		PlayerSettings.SetItem(item_id);
	}

	public static void SavePlayerItem()
	{
		PlayerSettings.Save();
	}

	/// <summary>
	/// 持っている壁紙アイテムからランダムに1つのアイテムID取得
	/// </summary>
	/// <returns></returns>
	public static int GetPlayerRandomWallpaper()
	{
		return PlayerSettings.Items.GetRandomWallpaper();
	}

	/// <summary>
	/// 持っている家具アイテムからランダムに1つのアイテムID取得
	/// </summary>
	/// <returns></returns>
	public static int GetPlayerRandomFurniture()
	{
		return PlayerSettings.Items.GetRandomFurniture();
	}

	public static void LoadPlayerPrmItems(WebApiManager.U_PrmItem[] u_prm_item, bool _add = false)
	{
		PlayerSettings.LoadPrmItems(u_prm_item, _add);
	}

	public static int[] GetPlayerPrmItemAll()
	{
		return PlayerSettings.PrmItems.GetAll();
	}

	public static int GetPlayerPrmItem(int item_id)
	{
		return PlayerSettings.FindPrmItem(item_id);
	}

	public static void AddPlayerPrmItem(int item_id)
	{
		PlayerSettings.SetPrmItem(item_id);
	}

	public static void SavePlayerPrmItem()
	{
		PlayerSettings.Save();
	}

	public static void LoadPlayerTickets(WebApiManager.U_GashaTicket[] u_gasha_ticket, bool _add = false)
	{
		PlayerSettings.LoadTickets(u_gasha_ticket, _add);
	}

	public static AppSettings.TicketList.Ticket[] GetPlayerTicketAll()
	{
		return PlayerSettings.Tickets.ticket;
	}

	public static AppSettings.TicketList.Ticket GetPlayerTicket(int ticket_id)
	{
		return PlayerSettings.FindTicket(ticket_id);
	}

	public static void AddPlayerTicket(int ticket_id, int num)
	{
		PlayerSettings.SetTicket(ticket_id, num);
	}

	public static void SavePlayerTicket()
	{
		PlayerSettings.Save();
	}

	public static void LoadPlayerTreasureBox(WebApiManager.U_TreasureBox[] u_treasure_box, bool _add = false)
	{
		PlayerSettings.LoadTreasureBox(u_treasure_box, _add);
	}

	public static WebApiManager.U_TreasureBox[] GetPlayerTreasureBoxAll()
	{
		return PlayerSettings.TreasureBox.TreasureBox;
	}

	public static int GetPlayerTreasureBoxCount
	{
		get
		{
            // Returns 0 when no treasure box list has been loaded.
            return PlayerSettings.TreasureBox != null ? PlayerSettings.TreasureBox.GetCount() : 0;
		}
	}

	public static WebApiManager.U_TreasureBox GetPlayerTreasureBox(TreasureBoxId treasure_box_id)
	{
		// The enum value is cast to its int id for the lookup.
		return PlayerSettings.FindTreasureBox((int)treasure_box_id);
	}

	public static void AddPlayerTreasureBox(TreasureBoxId treasure_box_id, int num)
	{
		PlayerSettings.SetTreasureBox((int)treasure_box_id, num);
	}

	public static void SavePlayerTreasure_box()
	{
		PlayerSettings.Save();
	}

	public static void LoadPlayerProduct(WebApiManager.U_Product[] u_product)
	{
		PlayerSettings.LoadProduct(u_product);
	}

	public static WebApiManager.U_Product GetPlayerProduct(int product_id)
	{
		return PlayerSettings.FindProduct(product_id);
	}

	/// <summary>	
	/// プレイヤーの情報を保存
	/// </summary>
	public static void SavePlayerSettings()
	{
		// Unlike SaveSettings, this copies only player data and saves through PlayerSettings,
		// leaving the character data untouched.
		PlayerSettings.SetData(ResourceManager.PlayerData);
		PlayerSettings.Save();
	}

	/// <summary>
	/// チュートリアルガチャ
	/// </summary>
	/// <returns>決定フラグ</returns>
	public static bool IsTutorialGashaDecided
	{
		get
		{
			return PlayerSettings.TutorialGashadecideFlag;
		}
	}

	/// <summary>
	/// マンションレベルの取得
	/// </summary>
	/// <returns>The level.</returns>
	public static int GetMansionLevel()
	{
		return AppSettings.mansionStatus.Level;
	}

	/// <summary>
	/// マンション経験値からマンションレベル取得
	/// </summary>
	/// <returns>The mansion level by exp.</returns>
	/// <param name="exp">Exp.</param>
	public static int GetMansionLevelByExp(ulong exp)
	{
		return ResourceManager.MansionDatabase.GetMansionLevelByExp(exp);
	}

	/// <summary>
	/// マンションの経験値
	/// </summary>
	/// <returns>The exp.</returns>
	public static ulong GetMansionExp()
	{
		return AppSettings.mansionStatus.Exp;
	}

	/// <summary>
	/// マンションの経験値を上げる
	/// </summary>
	/// <param name="exp">Exp.</param>
	public static void AddMansionExp(int exp)
	{
		AppSettings.mansionStatus.AddExp(exp);
	}

	/// <summary>
	/// マンションの経験値を設定
	/// </summary>
	/// <param name="exp"></param>
	public static void SetMansionExp(ulong exp)
	{
		AppSettings.mansionStatus.SetExp(exp);
	}

	/// <summary>
	/// マンションの部屋を開放
	/// </summary>
	/// <param name="room_id">部屋ID</param>
	public static void OpenMansionRoom(int room_id)
	{
		AppSettings.mansionStatus.Open(room_id);
	}

	/// <summary>
	/// マンションの経験値を最大まで上げる。
	/// </summary>
	public static void SetMansionExpToMax()
	{
		AppSettings.mansionStatus.ToMax();
	}

	/// <summary>
	/// マンションステータスの保存
	/// </summary>
	public static void SaveMansionStatus()
	{
		AppSettings.SaveMansionStatus();
	}

	/// <summary>
	/// 各種設定の保存
	/// </summary>
	public static void SaveOptions()
	{
		AppSettings.SaveOptions();
	}
	#region DialogCallback

	/// <summary>
	/// Open runs the coroutine synchronously up to its first yield, so IsDialogActive is already
	/// true when this returns. Callers poll it until it turns false and then read DialogResult.
	/// </summary>
	public void OpenDialog(DialogInfo dialogInfo, float oz = 0f, bool unscaled = false)
	{
		appDialog.SetActive(true);
		appDialog.Open(dialogInfo, oz, unscaled);
	}

	public bool IsDialogActive
	{
		get
		{
			return appDialog.IsActive;
		}
	}
	public int DialogResult
	{
		get
		{
			return appDialog.Result;
		}
	}
	#endregion

	public static GameObject RubyTextPrefab
	{
		get
		{
			return UIManager.Instance.rubyTextPrefab;
		}
	}

	public static bool IsBackButton()
	{
		// True only on the frame Escape is released; in Unity on Android the back button is
		// reported as Escape.
		return InputManager.GetKeyUp(KeyCode.Escape);
	}

	#region pause スタブ処理
	/// <summary>
	/// メンテナンスモード処理
	/// ポーズ中は、処理を行わないように
	/// メンテナンスの判定以外の初出を止める
	/// </summary>

	private int pauseRef;

	/// <summary>
	/// ポーズがかけられた時、止めた状態のコンポーネントのあるゲームオブジェクト群を参照保持しておく
	/// ポーズ状態中に変更があった場合、リセットされる
	/// </summary>
	private Behaviour[] components;
    private Behaviour[] components2;

    /// <summary>
    /// マンションロード
    /// </summary>
    public void PauseMansion()
	{
		// Only the first of several nested pauses, the one taking the count from 0 to 1, collects
		// and switches off components; later calls only raise the count. The lists hold only
		// components that were enabled, so resuming does not switch on anything that was already
		// off.
		if (++pauseRef == 1)
		{
			// マンションPAUSE設定
			var mansion3dRoot = HomeScene.MansionModel;
			if (mansion3dRoot != null)
			{
				mansion3d = mansion3dRoot.GetComponent<MansionScene>();
				if (mansion3d != null)
				{
					mansion3d.enabled = false;
				}
				// Rendering, UI graphics, camera, light and audio listener components stay on so
				// the scene keeps drawing; other behaviours, scripts included, are switched off.
				components = System.Array.FindAll(mansion3dRoot.GetComponentsInChildren<Behaviour>(), (com) => {
					return (
						com.enabled // 一つでも無効化していないものがあったら
						&& !com.GetType().Equals(typeof(CanvasGroup)) // Canvasグループは表示整理用
						&& !com.GetType().Equals(typeof(Camera)) // カメラは、スタブ解除前に他の処理ができるように
						&& !com.GetType().Equals(typeof(Light)) // ライトはシーン継続
						&& !com.GetType().Equals(typeof(UnityEngine.UI.Image)) // Imageは、アニメーション表現を簡素化できるようにしておく
						&& !com.GetType().Equals(typeof(UnityEngine.UI.RawImage))
						&& !com.GetType().Equals(typeof(UnityEngine.UI.Text)) // Textは、アニメーション表現を簡素化できるようにしておく
						&& !com.GetType().Equals(typeof(UnityEngine.UI.Mask))
						&& !com.GetType().Equals(typeof(TMPro.TextMeshProUGUI))
						&& !com.GetType().Equals(typeof(GUILayer)) // GUILayerは、モバイルアプリでは撤去された処理
						&& !com.GetType().Equals(typeof(FlareLayer))// GUILayerは、モバイルアプリでは撤去された処理
						&& !com.GetType().Equals(typeof(AudioListener)) // AudioListnerはリセットされないように
					);
				});
			}
			if (components != null)
			{
				int len = components.Length;
				for (int i = 0; i < len; ++i)
				{
					Behaviour com = components[i];
					com.enabled = false;
				}
			}

            // ヘッダーフッター以下を影響がないようにする
            var hf = GameObject.Find("HomeSceneRoot/HeaderFooter");
            if (hf != null)
            {
                components2 = System.Array.FindAll(hf.GetComponentsInChildren<Behaviour>(), (com) => {
                    return (
                        com.enabled // 一つでも無効化していないものがあったら
                        && !com.GetType().Equals(typeof(CanvasGroup)) // Canvasグループは表示整理用
                        && !com.GetType().Equals(typeof(Canvas)) // Canvasグループは表示整理用
                        && !com.GetType().Equals(typeof(CanvasResizer)) // Canvasグループは表示整理用
                        && !com.GetType().Equals(typeof(UnityEngine.UI.CanvasScaler)) // Canvasグループは表示整理用
                        && !com.GetType().Equals(typeof(UnityEngine.UI.Image)) // Imageは、アニメーション表現を簡素化できるようにしておく
                        && !com.GetType().Equals(typeof(UnityEngine.UI.RawImage))
                        && !com.GetType().Equals(typeof(UnityEngine.UI.Text)) // Textは、アニメーション表現を簡素化できるようにしておく
						&& !com.GetType().Equals(typeof(UnityEngine.UI.Mask))
						&& !com.GetType().Equals(typeof(TMPro.TextMeshProUGUI))
                    );
                });
            }
            if (components2 != null)
            {
                int len = components2.Length;
                for (int i = 0; i < len; ++i)
                {
                    Behaviour com = components2[i];
                    com.enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// マンションリジューム
    /// </summary>
    public void ResumeMansion()
	{
		// Extra resumes clamp the count at 0, and only the call that reaches zero switches
		// components back on. The null checks skip components destroyed during the pause.
		if (--pauseRef <= 0)
		{
			pauseRef = 0;
			if (mansion3d != null)
			{
				mansion3d.enabled = true;
				mansion3d = null;
			}
			if (components != null)
			{
				int len = components.Length;
				for (int i = 0; i < len; ++i)
				{
					if (components[i] != null)
					{
						components[i].enabled = true;
					}
				}
				components = null;
			}
            if (components2 != null)
            {
                int len = components2.Length;
                for (int i = 0; i < len; ++i)
                {
                    if (components2[i] != null)
                    {
                        components2[i].enabled = true;
                    }
                }
                components2 = null;
            }
        }
    }

	/// <summary>
	/// ポーズ中はメニューウインドウCanvaseをした方からも操作できてしまうので止めます
	/// </summary>
	public void PauseMenuWindow(GameObject menuWindow = null)
	{
		// Uses the object named MenuWindow(Clone) when no window is passed. There is no reference
		// count here; each call replaces the saved list with the behaviours that are enabled at
		// that moment.
		var go = menuWindow != null ? menuWindow : GameObject.Find("MenuWindow(Clone)");
		if (go != null)
		{
			components3 = System.Array.FindAll(go.GetComponentsInChildren<Behaviour>(), (com) => {
				return (
					com.enabled // 一つでも無効化していないものがあったら
					&& !com.GetType().Equals(typeof(CanvasGroup)) // Canvasグループは表示整理用
					&& !com.GetType().Equals(typeof(Canvas)) // Canvasグループは表示整理用
					&& !com.GetType().Equals(typeof(CanvasResizer)) // Canvasグループは表示整理用
					&& !com.GetType().Equals(typeof(UnityEngine.UI.CanvasScaler)) // Canvasグループは表示整理用
					&& !com.GetType().Equals(typeof(UnityEngine.UI.Image)) // Imageは、アニメーション表現を簡素化できるようにしておく
					&& !com.GetType().Equals(typeof(UnityEngine.UI.RawImage))
					&& !com.GetType().Equals(typeof(UnityEngine.UI.Text)) // Textは、アニメーション表現を簡素化できるようにしておく
					&& !com.GetType().Equals(typeof(UnityEngine.UI.Mask))
					&& !com.GetType().Equals(typeof(TMPro.TextMeshProUGUI))
				);
			});
		}
		if (components3 != null)
		{
			int len = components3.Length;
			for (int i = 0; i < len; ++i)
			{
				Behaviour com = components3[i];
				com.enabled = false;
			}
		}
	}

	public void ResumeMenuWindow()
	{
		// Switches back on only the behaviours saved by the latest PauseMenuWindow call, skipping
		// any destroyed since.
		if (components3 != null)
		{
			int len = components3.Length;
			for (int i = 0; i < len; ++i)
			{
				if (components3[i] != null)
				{
					components3[i].enabled = true;
				}
			}
			components3 = null;
		}
	}
	private Behaviour [] components3;
    #endregion

	#region WebApiManager
	private IEnumerator onFlowError(WebApiStatus statusCode, int errorCode)
	{
		// Fades out first unless on TitleScene; the restart itself happens in Update once the fade
		// has reached Black.
		isFade = SceneManager.GetActiveScene().name != "TitleScene";
		SetRestart(statusCode, errorCode);
		yield break;
	}

	public void SetRestart(WebApiStatus statusCode, int errorCode)
	{
		// Logs out and raises both the instance flag read by Update and the static IsRestart seen
		// by other code; reStart clears the static flag when it ends.
		WebApiManager.Logout();
		this.isRestart = true;
		AppClient.IsRestart = true;
        this.isVersionException1 = statusCode == WebApiStatus.VersionException && errorCode == 1;
    }

    public void SetRestart()
    {
        // This form records a restart that is not a version exception, so reStart always reloads
        // TitleScene.
        SetRestart(WebApiStatus.OK, 0);
    }
    #endregion

    /// <summary>
    /// WebApi サーバー時刻 要求状態
    /// </summary>
    public enum ReqWebApiDateState
	{
		/// <summary>
		/// 要求していない
		/// </summary>
		None,
		/// <summary>
		/// 要求しないといけない
		/// </summary>
		Start,
		/// <summary>
		/// 要求した
		/// </summary>
		Wait,
		/// <summary>
		/// 要求終了した
		/// </summary>
		Done
	}
}
