/*
 * Runs the title screen. Load creates the title UI windows, then waits for built-in assets and API
 * startup. A StateMachine built in PostInit moves through Setup, Permission and Main. From Main it
 * either goes straight to End, or first passes through TermsOfService and NameInput and returns to
 * Main. Main_Tick runs a MainStep sequence: a storage check, master and player data setup, then
 * either the download prompt or the terms. The public Show/Hide methods open sub-windows and set
 * ShowingSubMenu, which pauses Main_Tick. Setting selectedScene moves the machine to End, which
 * fades out and loads that scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using UI;

/// <summary>
/// タイトルシーン.
/// </summary>
public class TitleScene : SceneBase
{
	/// <summary>
	/// 状態.
	/// </summary>
	public enum State
	{
		/// <summary>
		/// PostInit casts these values to int as state ids and sizes the machine by the member
		/// count, so each new member needs a matching RegisterState call.
		/// </summary>
		Setup,
		Permission,
		Main,
		TermsOfService,
		NameInput,
		End,
	}

	/// <summary>
	/// タイトルメニュー.
	/// </summary>
	private TitleMenu titleMenu = null;

	/// <summary>
	/// 引継ぎウィンドウ.
	/// </summary>
	private TakeOverDataWindow takeOverWindow = null;

	/// <summary>
	/// 引継ぎ注意ウィンドウ.
	/// </summary>
	private TakeOverDataAttentionWindow takeOverAttentionWindow = null;

	/// <summary>
	/// お問い合わせウィンドウ.
	/// </summary>
	private ContactUsWindow contactWindow = null;

	/// <summary>
	/// 利用規約ウィンドウ.
	/// </summary>
	private TermsOfServiceWindow termsOfSevice = null;

	/// <summary>
	/// Web表示ウィンドウ.
	/// </summary>
	private TitleWebViewWindow webView = null;

	/// <summary>
	/// プレーヤー名入力ウィンドウ.
	/// </summary>
	private PlayerNameInputWindow playerNameInput = null;

	/// <summary>
	/// 制作会社表示ウィンドウ.
	/// </summary>
	private OneShotEffect regulationWindow;

	/// <summary>
	/// 汎用ダイアログウィンドウ.
	/// </summary>
	private CommonDialog genericWindow;

	/// <summary>
	/// ロードティッカーのルートオブジェクト.
	/// </summary>
	public GameObject LoadTickerRoot;

	/// <summary>
	/// シーンカメラ.
	/// </summary>
	private Camera sceneCamera = null;

	/// <summary>
	/// 選択されたシーン名.
	/// </summary>
	private string selectedScene = null;

	/// <summary>
	/// 読み込みが完了しているかどうか.
	/// </summary>
	private bool loadComplete = false;

	/// <summary>
	/// WebApiインスタンス.
	/// </summary>
	private WebApiManager.ApiBase webApi = null;

	/// <summary>
	/// Sub-steps of the Main state, advanced one per tick by Main_Tick only while the title menu's
	/// start is pressed.
	/// </summary>
	private enum MainStep {
		CheckStorage,
		SetupMaster,
		SetupPlayer,
		WaitSetup,
		GotoNext,
	}
	/// <summary>
	/// Main sets this from WebApiManager.IsAuthorized and TermsOfService sets it from the terms
	/// window. It decides whether the game starts or the terms are shown.
	/// </summary>
	private bool IsTermsAccepted = false;

	/// <summary>
	/// パーミッションチェックの終了フラグ
	/// </summary>
	private bool HasPermissionCheckDone;

	/// <summary>
	/// メインの進行.
	/// </summary>
	private TitleScene.MainStep mainStep;

	/// <summary>
	/// チェック用コルーチン.
	/// </summary>
	private Coroutine coCheck = null;

	/// <summary>
	/// サブメニュー表示中.
	/// </summary>
	private bool ShowingSubMenu = false;
	
	protected override void Awake()
	{
		base.Awake();

		// Only when arriving from another scene are the load ticker and this scene's own camera
		// dropped. On a first launch the ticker stays until Load destroys it after the fade-in.
		if (!string.IsNullOrEmpty(SceneBase.PrevSceneName))
		{
			if (this.LoadTickerRoot != null)
			{
				GameObject.DestroyObject(LoadTickerRoot);
				this.LoadTickerRoot = null;
			}

			// The child camera is disabled here. updateCamera later replaces the reference with
			// Engine.UiCamera.
			this.sceneCamera = this.gameObject.GetComponentInChildren<Camera>();
			this.sceneCamera.enabled = false;
		}

		return;
	}

	/// <summary>
	/// Starts the base start and Load as separate coroutines, so Start finishes after one frame
	/// without waiting for either.
	/// </summary>
	protected override IEnumerator Start()
	{
		StartCoroutine(base.Start());

		StartCoroutine(this.Load());
		
		yield return null;
	}

	/// <summary>
	/// Creates each window in turn with a one-frame yield between them. It then waits for built-in
	/// assets, fades in, plays the regulation effect and sets loadComplete once API startup is
	/// done. Setup_Tick does nothing until that flag is set.
	/// </summary>
	private IEnumerator Load()
	{
		{
			sceneCamera = this.gameObject.GetComponentInChildren<Camera>();
			StartCoroutine(updateCamera());
		}

		// The common dialog prefab loads asynchronously while the other windows are instantiated.
		// It is only collected after the name input window exists.
		ResourceWrapper genericLoader = ResourceManager.LoadAssetAsync<GameObject>( "CommonDialog", false );
		yield return new WaitUntil(()=>this.HasStarted);

		// 引継ぎウィンドウ.
		{
			GameObject prefab = this.GetUiPrefab("TakeoverDataWindow");
			if (prefab != null)
			{
				GameObject go = EngineBehaviour.InstantiateUiPrefab(prefab, true);
				this.takeOverWindow = go.GetComponent<TakeOverDataWindow>();
				this.takeOverWindow.enabled = true;
			}
		}
		yield return null;

		// 制作会社表示.
		{
			GameObject prefab = this.GetUiPrefab("RegulationWindow");
			if (prefab != null)
			{
				GameObject go = EngineBehaviour.InstantiateUiPrefab(prefab, true);
				this.regulationWindow = go.GetComponent<OneShotEffect>();
				// Kept inactive until PlayEffect is called after the fade-in.
				this.regulationWindow.gameObject.SetActive(false);
			}
		}
		yield return null;

		// 引継ぎ注意ウィンドウ.
		{
			GameObject prefab = this.GetUiPrefab("TakeoverDataAttentionWindow");
			if ( prefab != null )
			{
				GameObject go = EngineBehaviour.InstantiateUiPrefab( prefab, true );
				this.takeOverAttentionWindow = go.GetComponent<TakeOverDataAttentionWindow>();
				this.takeOverAttentionWindow.enabled = true;
			}
		}
		yield return null;

		// お問い合わせウィンドウ.
		{
			GameObject prefab = this.GetUiPrefab("ContactUsWindow");
			if (prefab != null)
			{
				GameObject go = EngineBehaviour.InstantiateUiPrefab(prefab, true);
				this.contactWindow = go.GetComponent<ContactUsWindow>();
			}
		}
		yield return null;

		// 利用規約ウィンドウ.
		{
			GameObject prefab = this.GetUiPrefab("TermsOfServiceWindow");
			if (prefab != null)
			{
				GameObject go = EngineBehaviour.InstantiateUiPrefab(prefab, true);
				this.termsOfSevice = go.GetComponent<TermsOfServiceWindow>();
			}
		}
		yield return null;
		
		// プレーヤー名入力画面.
		{
			GameObject prefab = this.GetUiPrefab("PlayerNameInputWindow");
			if (prefab != null)
			{
				GameObject go = EngineBehaviour.InstantiateUiPrefab(prefab, true);
				this.playerNameInput = go.GetComponent<PlayerNameInputWindow>();
			}
		}

		yield return new WaitUntil( ()=>{
			return genericLoader.IsDone;
		});

		// 汎用ダイアログウィンドウ
		{
			GameObject prefab = genericLoader.GetAsset<GameObject>();
			if( prefab != null )
			{
				GameObject go = EngineBehaviour.InstantiateUiPrefab( prefab, true );
				this.genericWindow = go.GetComponent<CommonDialog>();
			}
		}
		yield return null;

		// タイトルメニュー.
		{
			GameObject prefab = this.GetUiPrefab("Title");
			if (prefab != null)
			{
				GameObject go = EngineBehaviour.InstantiateUiPrefab(prefab, true);
				this.titleMenu = go.GetComponent<TitleMenu>();
				// The menu stays hidden until Setup_Tick sees the regulation effect finish or its
				// animation rate reach 1.0.
				this.titleMenu.gameObject.SetActive(false);
			}
		}

		yield return new WaitUntil(() => ResourceManager.IsBuiltInAssetReady);

		// フェードイン.
		UIManager.FadeController.StartState(UI.FadeController.EState.FadeIn, true, 1.0f);
		// 制作会社表示開始.
		this.regulationWindow.PlayEffect(1.0f);		

		yield return new WaitForSeconds(0.2f);

		// Runs 0.2 s after the fade starts. On re-entry Awake has already destroyed the ticker and
		// nulled the field, so this is skipped.
		if (this.LoadTickerRoot != null)
		{
			GameObject.DestroyObject(LoadTickerRoot);
		}

		// loadComplete is raised only after API startup, and social sign-in is attempted after
		// that.
		yield return new WaitUntil(()=>AppClient.IsApiStartDone);

		this.loadComplete = true;

		SocialPlatform.AutoSignIn();
	}

	/// <summary>
	/// After Engine setup, polls each frame until a UI camera different from sceneCamera exists. It
	/// then disables the old camera, adopts the UI camera and ends.
	/// </summary>
	private IEnumerator updateCamera()
	{
		yield return new WaitUntil( ()=>{ return Engine.HasSetup; } );

		Canvas canvas = this.GetComponent<Canvas>();

		while( true )
		{
			if( Engine.UiCamera != null && Engine.UiCamera != this.sceneCamera )
			{
				if( this.sceneCamera != null )
				{
					this.sceneCamera.enabled = false;
				}
				
				this.sceneCamera = Engine.UiCamera;
				break;
			}

			yield return null;
		}
	}

	protected override void PostInit()
	{
		// The machine is sized to the number of State members. Each int id registered here must be
		// the same value later passed to ReserveState.
		this.stateMachine = this.gameObject.AddComponent<StateMachine>();
		this.stateMachine.Reset(Enum.GetNames(typeof(State)).Length);

		this.stateMachine.RegisterState(
			(int)State.Setup,
			State.Setup.ToString(),
			this.Setup_Enter,
			this.Setup_Tick,
			this.Setup_Exit
		);

		this.stateMachine.RegisterState(
			(int)State.Permission,
			State.Permission.ToString(),
			this.Permission_Enter,
			this.Permission_Tick,
			this.Permission_Exit
		);

		this.stateMachine.RegisterState(
			(int)State.Main,
			State.Main.ToString(),
			this.Main_Enter,
			this.Main_Tick,
			this.Main_Exit
		);

		this.stateMachine.RegisterState(
			(int)State.TermsOfService,
			State.TermsOfService.ToString(),
			this.TermsOfService_Enter,
			this.TermsOfService_Tick,
			this.TermsOfService_Exit
		);

		this.stateMachine.RegisterState(
			(int)State.NameInput,
			State.NameInput.ToString(),
			this.NameInput_Enter,
			this.NameInput_Tick,
			this.NameInput_Exit
		);

		this.stateMachine.RegisterState(
			(int)State.End,
			State.End.ToString(),
			this.End_Enter,
			this.End_Tick,
			this.End_Exit
		);

		return;
	}
	
	/// <summary>
	/// ステートマシン：セットアップ：開始.
	/// </summary>
	public void Setup_Enter(StateMachine sm)
	{
	}
	
	/// <summary>
	/// ステートマシン：セットアップ：更新.
	/// </summary>
	public void Setup_Tick(StateMachine sm)
	{
		// Nothing advances until Load has finished, so the menu cannot appear before every window
		// exists.
		if (this.loadComplete == false)
		{
			return;
		}

		switch( sm.CurrentState.Step )
		{
		// Step 0: the menu and title BGM start as soon as the animation rate reaches 1.0, but the
		// step only advances once the effect reports complete. The activeSelf check stops the BGM
		// from restarting on later ticks.
		case 0:
			// 制作会社表示完了待ち
			if( this.regulationWindow.IsComplete || this.regulationWindow.GetAnimRate() >= 1.0f )
			{
				if( !this.titleMenu.gameObject.activeSelf )
				{
					// タイトルメニュー表示
					this.titleMenu.gameObject.SetActive( true );
					// 音楽再生
					CriAudioManager.Instance.PlayBGM( SoundId.BGM_01_Title );
				}
			}

			if( this.regulationWindow.IsComplete )
			{
				// 終了していたら非表示
				this.regulationWindow.gameObject.SetActive( false );
				sm.CurrentState.Step++;
			}
			break;

		// Step 1 only hands over to the permission check.
		case 1:
			sm.ReserveState((int)State.Permission);
			break;

		default:
		break;
		}
	}
	
	/// <summary>
	/// ステートマシン：セットアップ：終了.
	/// </summary>
	public void Setup_Exit(StateMachine sm)
	{
	}
	
	/// <summary>
	/// ステートマシン：パーミッションチェック：開始.
	/// </summary>
	public void Permission_Enter(StateMachine sm)
	{
		// The permission manager exists only for this state; Permission_Exit destroys it.
		PermissionManager.CreateInstance();
		this.StartPermissionCheck();
	}
	
	/// <summary>
	/// ステートマシン：パーミッションチェック：更新.
	/// </summary>
	public void Permission_Tick(StateMachine sm)
	{
		if (this.HasPermissionCheckDone == false) {
			return;
		}
		sm.ReserveState((int)TitleScene.State.Main);
	}
	
	/// <summary>
	/// ステートマシン：パーミッションチェック：終了.
	/// </summary>
	public void Permission_Exit(StateMachine sm)
	{
		PermissionManager.DestroyInstance();
	}

	/// <summary>
	/// Clears the done flag before starting, so Permission_Tick waits for this run even if an
	/// earlier run had set it.
	/// </summary>
	private void StartPermissionCheck() {
		this.HasPermissionCheckDone = false;
		StartCoroutine(PermissionCheckCoroutine());
	}

	/// <summary>
	/// Checks each listed permission in turn and retries it until granted. The state therefore
	/// cannot leave Permission while access is refused; the dialogs' quit button ends the app
	/// instead.
	/// </summary>
	private IEnumerator PermissionCheckCoroutine() {
		AndroidPermission[] permissions = new AndroidPermission[] {
			AndroidPermission.WRITE_EXTERNAL_STORAGE,
		};

		for (int i = 0; i < permissions.Length; ++i) {
			AndroidPermission permission = permissions[i];
			bool isGranted = false;
			while (!isGranted) {
				// Each attempt reports through the callback, and a denial repeats the whole
				// check-and-request sequence.
				yield return this.StartCoroutine(this.PermissionCheckSubCoroutine(permission, (bool granted) => { isGranted = granted; }));
			}
		}

		this.HasPermissionCheckDone = true;
	}

	/// <summary>
	/// One attempt. If the permission is already granted it returns at once. Otherwise it may show
	/// an explanation first, then requests the permission and waits for the answer. After a denial
	/// it returns if the system still allows an explanation, so the caller asks again. If not, it
	/// offers quit or settings and pauses before the caller retries.
	/// </summary>
	private IEnumerator PermissionCheckSubCoroutine(AndroidPermission permission, Action<bool> grantedCallback) {
		bool granted = PermissionManager.CheckPermission(permission);
		if (granted) {
			grantedCallback.Invoke(true);
			yield break;
		}

		bool isShow = PermissionManager.ShouldShowRationale(permission);
		if (isShow) {
			yield return this.StartCoroutine(ShowRationale());
		}

		bool hasChecked = false;
		PermissionManager.RequestPermission(permission, (bool _granted) => {
			granted = _granted;
			hasChecked = true;
		});
		yield return new WaitUntil(() => hasChecked);

		if (granted) {
			grantedCallback.Invoke(true);
			yield break;
		}			

		// ShouldShowRationale being false right after a denial is treated as the case where the
		// system will no longer prompt.
		bool shows = PermissionManager.ShouldShowRationale(permission);
		if (shows) {
			yield break;
		}
		yield return this.StartCoroutine(ShowNeverAskAgain());
		// Waits one second before returning, so the next attempt's check does not run immediately.
		yield return new WaitForSeconds(1.0f);
	}

	private IEnumerator ShowRationale() {
		string text = ResourceManager.TextDatabase.GetBuiltInText("AndroidPermissionRationale");
		string textQuit = ResourceManager.TextDatabase.GetBuiltInText("AndroidPermissionQuit");
		string textRetry = ResourceManager.TextDatabase.GetBuiltInText("AndroidPermissionOK");
		DialogInfo dialogInfo = new DialogInfo(text);
		dialogInfo.SetButton(0, textQuit);
		dialogInfo.SetButton(1, textRetry);
		AppClient.Instance.OpenDialog(dialogInfo, 0.0f, false);

		// Button 0 quits; button 1 continues to the permission request.
		yield return new WaitUntil(() => !AppClient.Instance.IsDialogActive);

		switch (AppClient.Instance.DialogResult) {
			case 0:
				AppClient.Instance.Quit();
				// WaitWhile(() => true) never completes, so nothing after the quit call runs in
				// this coroutine.
				yield return new WaitWhile(() => true);
				break;
			case 1:
				break;
			default:
				break;
		}
	}

	private IEnumerator ShowNeverAskAgain() {
		string text = ResourceManager.TextDatabase.GetBuiltInText("AndroidPermissionNeverAskAgain");
		string textQuit = ResourceManager.TextDatabase.GetBuiltInText("AndroidPermissionQuit");
		string textRetry = ResourceManager.TextDatabase.GetBuiltInText("AndroidPermissionSettings");
		DialogInfo dialogInfo = new DialogInfo(text);
		dialogInfo.SetButton(0, textQuit);
		dialogInfo.SetButton(1, textRetry);
		AppClient.Instance.OpenDialog(dialogInfo, 0.0f, false);

		yield return new WaitUntil(() => !AppClient.Instance.IsDialogActive);

		switch (AppClient.Instance.DialogResult) {
			case 0:
				AppClient.Instance.Quit();
				yield return new WaitWhile(() => true);
				break;
			case 1:
				// After opening settings the attempt ends, and the caller checks the permission
				// again.
				PermissionManager.OpenSettings();
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// ステートマシン：メイン：開始.
	/// </summary>
	public void Main_Enter(StateMachine sm)
	{
		this.titleMenu.SocialButtonReady();
		// If master setup was already requested, the storage check and master setup steps are
		// skipped.
		this.mainStep = (ResourceManager.IsReadyToSetupMaster) ? MainStep.SetupPlayer : MainStep.CheckStorage;
	}
	
	/// <summary>
	/// ステートマシン：メイン：更新.
	/// </summary>
	public void Main_Tick(StateMachine sm)
	{
		// While a sub-window is open nothing in Main runs, including the back-button check and the
		// scene switch below.
		if (this.ShowingSubMenu == true)
		{
			return;
		}

		// Swith pressed at Android
		if(AppClient.IsBackButton() && !titleMenu.StartPressed)
		{
			this.ShowExitApp();
		}

		// Play To Start
		if (this.titleMenu.StartPressed == true)
		{
			switch (this.mainStep)
			{
			case MainStep.CheckStorage:
				// coCheck prevents a second storage check while the first is still waiting on its
				// dialog. The callback clears it, so after a failure the next started tick checks
				// again from CheckStorage.
				if (this.coCheck == null)
				{
					this.coCheck = this.StartCoroutine(
						this.checkStorage((ret) => {
							if (ret)
							{
								this.titleMenu.ShowLoading(true);
								WebApiManager.DisableConnectingIcon = true;
								this.mainStep = TitleScene.MainStep.SetupMaster;
							}
							else
							{
								this.titleMenu.ResetStatus();
								this.mainStep = TitleScene.MainStep.CheckStorage;
							}
							this.coCheck = null;
							}
						 )
					);
				}
				break;

			// Only sets IsReadyToSetupMaster; SetupPlayer then polls IsMasterDataReady before
			// going further.
			case MainStep.SetupMaster:
				if(!ResourceManager.IsReadyToSetupMaster)
				{
					ResourceManager.IsReadyToSetupMaster = true;
					this.mainStep = MainStep.SetupPlayer;
				}
				break;

			case MainStep.SetupPlayer:
				if (ResourceManager.IsMasterDataReady)
				{
					// Player data setup runs as its own coroutine; WaitSetup polls
					// IsPlayerDataReady instead of waiting on it.
					this.StartCoroutine(ResourceManager.Instance.CoSetupPlayerData());

					// growth push対応
					GrowthPush.GetInstance().TrackEvent( "Login" );

					this.mainStep = MainStep.WaitSetup;
				}
				break;

			case MainStep.WaitSetup:
				if (ResourceManager.IsPlayerDataReady)
				{
					this.mainStep = MainStep.GotoNext;
				}
				break;

			// Waits for any authentication in progress before reading IsAuthorized. An authorized
			// player goes to StartGame, and any other player must accept the terms first.
			case MainStep.GotoNext:
				if (WebApiManager.IsAuthBusy)
				{
					break;
				}
				this.titleMenu.ShowLoading(false);
				WebApiManager.DisableConnectingIcon = false;

				this.IsTermsAccepted = WebApiManager.IsAuthorized;
				if (this.IsTermsAccepted)
				{
					this.StartGame();
				}
				else
				{
					sm.ReserveState((int)State.TermsOfService);
				}

				break;
			}
		}

		// Any path that sets selectedScene, including sub-window coroutines, ends Main here on the
		// first tick where ShowingSubMenu is false.
		if (this.selectedScene != null)
		{
			sm.ReserveState((int)State.End);
		}
	}

	/// <summary>
	/// アプリ終了の表示.
	/// </summary>
	public void ShowExitApp()
	{
		// Ignored outside Main, so the exit dialog cannot open during terms or name input.
		if(this.stateMachine.CurrentState.StateId != (int)State.Main)
		{
			return;
		}

		CriAudioManager.Instance.PlaySound( SoundId.SE_0010_OK, false );

		DialogInfo info = new DialogInfo(ResourceManager.TextDatabase.GetBuiltInText("Title_GameExit"));

		this.genericWindow.SetActive(true);

		StartCoroutine(showExitApp(info));
	}

	/// <summary>
	/// アプリ終了.
	/// </summary>
	private IEnumerator showExitApp(DialogInfo info)
	{
		// ShowingSubMenu pauses Main_Tick until the dialog closes. Result 1 quits, and any other
		// result returns to the title.
		this.ShowingSubMenu = true;

		yield return this.genericWindow.SetInfo( info );

		yield return new WaitUntil( ()=>{ return !this.genericWindow.IsActive; } );

		if(this.genericWindow.result == 1)
		{
			Application.Quit();
		}

		this.ShowingSubMenu = false;
	}

	/// <summary>
	/// ステートマシン：メイン：終了.
	/// </summary>
	public void Main_Exit(StateMachine sm)
	{
	}

	/// <summary>
	/// Reports true at once when the app settings option exists. Otherwise it shows an OK-only
	/// warning and reports false after the dialog closes.
	/// </summary>
	private IEnumerator checkStorage(System.Action<bool> cb)
	{
		if(AppClient.AppSettings.option.IsExist)
		{
			cb(true);
		}
		else
		{
			string str = ResourceManager.TextDatabase.GetBuiltInText("StorageWarning");

			DialogInfo info = new DialogInfo(str,DialogInfo.DialogButtons.OK);
			AppClient.Instance.OpenDialog( info, 0.0f, false );

			yield return new WaitUntil( ()=>{ return !AppClient.Instance.IsDialogActive; } );

			cb(false);
		}
	}

	private void StartGame()
	{
		// With selectedType set to 1, the HomeScene branch is not taken and every start goes
		// through ConfirmDownload.
		int selectedType = 1;

		if (selectedType == 0)
		{
			this.selectedScene = "HomeScene";
			return;
		}

		this.StartCoroutine(this.ConfirmDownload(selectedType));
		return;
	}

	/// <summary>
	/// ダウンロード確認.
	/// </summary>
	private IEnumerator ConfirmDownload(int next)
	{
		// Integer division by 1 MiB means any size below 1,048,576 bytes, including zero, gives 0
		// and goes to DownloadScene with no prompt. For example, 5,767,168 bytes gives 5, and the
		// dialog shows 5MB.
		long sizeMB = AssetBundleManager.DownloadSize / (1024 * 1024);

		if (sizeMB == 0)
		{
			this.selectedScene = "DownloadScene";
			yield break;
		}

		this.titleMenu.ResetStatus();

		string sizeText;
		if (sizeMB > 0) { 
			sizeText = sizeMB.ToString() + "MB";
		}else{
			sizeMB = AssetBundleManager.DownloadSize / 1024;
			if (sizeMB > 0)
			{
				sizeText = sizeMB.ToString() + "KB";
			}
			else
			{
				sizeText = AssetBundleManager.DownloadSize.ToString() + "Byte";
			}
		}
		{
			DialogInfo info = new DialogInfo(string.Format(ResourceManager.TextDatabase.GetCommonText("ConfirmDownload"),sizeText));
			AppClient.Instance.OpenDialog(info, 0.0f, false);
			yield return new WaitUntil(() => !AppClient.Instance.IsDialogActive);
		}

		
		// Button 1 confirms. Any other result leaves selectedScene null and mainStep at GotoNext,
		// so the next started tick reaches StartGame again.
		if (AppClient.Instance.DialogResult == 1)
		{
			// DL
			this.selectedScene = "DownloadScene";
			yield break;
		}
		else
		{
			// Cancel
			yield break;
		}
	}
	
	/// <summary>
	/// 引継ぎウィンドウ表示.
	/// </summary>
	public void ShowTakeOverWindow()
	{
		if(this.stateMachine.CurrentState.StateId != (int)State.Main)
		{
			return;
		}

		CriAudioManager.Instance.PlaySound( SoundId.SE_0010_OK, false );

		// The attention notice is shown first; coWaitTakeOverWindow opens the transfer window only
		// after the notice is hidden.
		this.takeOverAttentionWindow.Show();
		this.takeOverAttentionWindow.SetContent(ResourceManager.TextDatabase.GetBuiltInText("TitleWindowTransitionNotes"));

		StartCoroutine(this.coWaitTakeOverWindow());
	}

	/// <summary>
	/// 引継ぎウィンドウ表示待機.
	/// </summary>
	/// <returns>The co wait take over window.</returns>
	private IEnumerator coWaitTakeOverWindow()
	{
		this.ShowingSubMenu = true;

		yield return new WaitUntil( ()=>{ return !this.takeOverAttentionWindow.IsVisible; } );

		this.takeOverWindow.ShowWindow();
		yield return new WaitUntil( ()=>{ return !this.takeOverWindow.gameObject.activeSelf; } );
		// A completed transfer continues into StartGame, the same download prompt as a normal
		// start.
		if(this.takeOverWindow.IsTransferred)
		{
			this.StartGame();
		}

		this.ShowingSubMenu = false;
	}
	
	/// <summary>
	/// 引継ぎウィンドウ非表示.
	/// </summary>
	public void HideTakeOverWindow()
	{
		// Clears ShowingSubMenu directly. coWaitTakeOverWindow also clears it once the window
		// becomes inactive.
		this.ShowingSubMenu = false;

		this.takeOverWindow.HideWindow();
	}

	/// <summary>
	/// お問い合わせ表示.
	/// </summary>
	public void ShowContactWindow()
	{
		if(this.stateMachine.CurrentState.StateId != (int)State.Main)
		{
			return;
		}

		CriAudioManager.Instance.PlaySound( SoundId.SE_0010_OK, false );

		this.ShowingSubMenu = true;

		this.contactWindow.ShowWindow();
	}
	
	/// <summary>
	/// お問い合わせ非表示.
	/// </summary>
	public void HideContactWindow()
	{
		// The flag is cleared immediately, while the close animation runs as a separate coroutine.
		this.ShowingSubMenu = false;

		StartCoroutine(contactWindow.CloseWindow(false));

	}

	/// <summary>
	/// キャッシュクリア表示.
	/// </summary>
	public void ShowCacheWindow()
	{
		if(this.stateMachine.CurrentState.StateId != (int)State.Main)
		{
			return;
		}

		CriAudioManager.Instance.PlaySound( SoundId.SE_0010_OK, false );

		DialogInfo info = new DialogInfo(ResourceManager.TextDatabase.GetBuiltInText("CacheclearAnnounce"));

		this.genericWindow.SetActive( true );

		StartCoroutine(showCacheWindow(info));
	}

	/// <summary>
	/// キャッシュクリア.
	/// </summary>
	private IEnumerator showCacheWindow(DialogInfo info)
	{
		this.ShowingSubMenu = true;

		yield return this.genericWindow.SetInfo( info );

		yield return new WaitUntil( ()=>{ return !this.genericWindow.IsActive; } );

		// On confirm, the cache is cleared and a second, OK-only dialog reports success or
		// failure. ShowingSubMenu stays set through both dialogs.
		if(this.genericWindow.result == 1)
		{
			bool success = false;
			yield return AssetBundleManager.CoClearCache((ret)=> success = ret );

			info = new DialogInfo(ResourceManager.TextDatabase.GetBuiltInText(success ? "CacheclearDone" : "CacheclearFailed"), DialogInfo.DialogButtons.OK);

			this.genericWindow.SetActive( true );

			yield return this.genericWindow.SetInfo( info );

			yield return new WaitUntil( ()=>{ return !this.genericWindow.IsActive; } );
		}

		this.ShowingSubMenu = false;
	}

	/// <summary>
	/// キャッシュクリア非表示.
	/// </summary>
	public void HideCacheWindow()
	{
		this.ShowingSubMenu = false;	
		this.genericWindow.SetActive(false);
	}

	/// <summary>
	/// ステートマシン：利用規約：開始.
	/// </summary>
	public void TermsOfService_Enter(StateMachine sm)
	{
		this.termsOfSevice.ShowWindow();
	}
	
	/// <summary>
	/// ステートマシン：利用規約：更新.
	/// </summary>
	public void TermsOfService_Tick(StateMachine sm)
	{
		// Acts once the terms window stops showing. Acceptance moves to name input. Refusal resets
		// the menu and returns to Main, where Main_Enter picks the starting MainStep again.
		if (this.termsOfSevice.IsShowing == false)
		{
			this.IsTermsAccepted = this.termsOfSevice.Accepted;
			if (this.IsTermsAccepted == true)
			{
				sm.ReserveState((int)State.NameInput);
			}
			else
			{
				this.titleMenu.ResetStatus();
				sm.ReserveState((int)State.Main);
			}
		}

		return;
	}

	/// <summary>
	/// WebView表示中かどうか.
	/// </summary>
	public bool IsWebViewVisible
	{
		get
		{
			// No web view exists until ShowTerms, ShowPrivacy or ShowTwitterTransfer creates one.
			if (this.webView == null) {
				return false;
			}
			return this.webView.IsVisible;
		}
	}

	/// <summary>
	/// 利用規約表示.
	/// </summary>
	public IEnumerator ShowTerms() {
		// Only one web view exists at a time, so a call while one is open does nothing. The window
		// is created, shown, and given its page and title 0.1 s later.
		if (this.webView != null) {
			yield break;
		}

		GameObject prefab = this.GetUiPrefab("TitleWebViewWindow");
		if (prefab != null)
		{
			GameObject go = EngineBehaviour.InstantiateUiPrefab(prefab, true);
			this.webView = go.GetComponent<TitleWebViewWindow>();
		}

		yield return null;

		this.webView.ShowWindow();

		yield return new WaitForSeconds(0.1f);

		this.webView.SetData("https://legal.publisher.example/terms/nejp", "利用規約", this.CloseWebView);
	}

	/// <summary>
	/// プライバシーポリシー表示.
	/// </summary>
	public IEnumerator ShowPrivacy()
	{
		if (this.webView != null)
		{
			yield break;
		}

		GameObject prefab = this.GetUiPrefab("TitleWebViewWindow");
		if (prefab != null)
		{
			GameObject go = EngineBehaviour.InstantiateUiPrefab(prefab, true);
			this.webView = go.GetComponent<TitleWebViewWindow>();
		}

		yield return null;

		this.webView.ShowWindow();

		yield return new WaitForSeconds(0.1f);

		this.webView.SetData("https://legal.publisher.example/privacy/jp", "プライバシーポリシー", this.CloseWebView);
	}

	/// <summary>
	/// WebView閉じる.
	/// </summary>
	public void CloseWebView()
	{
		StartCoroutine(closeWebView());
	}

	/// <summary>
	/// WebView表示終了処理.
	/// </summary>
	private IEnumerator closeWebView()
	{
		// Hides the window and waits until it is invisible or another call has cleared the field.
		// It then destroys the window and clears the field, which lets a new web view be created.
		if( this.webView == null ){
			yield break;
		}

		this.webView.HideWindow();

		yield return new WaitUntil( ()=>{ return (this.webView == null || !this.webView.IsVisible); } );

		if( this.webView == null ){
			yield break;
		}

		GameObject.Destroy(this.webView.gameObject);
		this.webView = null;
	}

	/// <summary>
	/// ステートマシン：利用規約：終了.
	/// </summary>
	public void TermsOfService_Exit(StateMachine sm)
	{
	}
	
	/// <summary>
	/// ステートマシン：プレーヤー名入力：開始.
	/// </summary>
	public void NameInput_Enter(StateMachine sm)
	{
	}
	
	/// <summary>
	/// ステートマシン：プレーヤー名入力：更新.
	/// </summary>
	public void NameInput_Tick(StateMachine sm)
	{
		// Steps run in order: 0 shows the name window, 1 waits for it to close and asks for
		// confirmation, and 2 reads the answer. Steps 3–4 send registration, 5–6 auth and 7–8 the
		// player request. A failed registration restarts from name entry. A failed auth or player
		// request steps back one to send the same request again.
		switch( sm.CurrentState.Step )
		{
		case 0:
			this.playerNameInput.ShowWindow(0);
			sm.CurrentState.Step += 1;
			break;

		case 1:
			if (this.playerNameInput.IsShowing == false)
			{
				this.ShowNameConfirm();
				sm.CurrentState.Step += 1;
			}
			break;
		
		case 2:
			if( !this.genericWindow.IsActive )
			{
				// Result 0 is the No button set in ShowNameConfirm, which sends the player back to
				// name entry.
				if( this.genericWindow.result == 0 )
				{
					sm.CurrentState.Step = 0;
				}
				else
				{
					AppClient.SavePlayerName( this.playerNameInput.Name );
					AppClient.LoadPlayerData( ResourceManager.PlayerData );
					sm.CurrentState.Step += 1;
				}
			}
			break;
		
		case 3:
			this.webApi = WebApiManager.StartApiRegist();
			sm.CurrentState.Step += 1;
			break;

		case 4:
			if (this.webApi.IsDone)
			{
				if (this.webApi.StatusCode == WebApiStatus.OK)
				{
					sm.CurrentState.Step += 1;
				}
				else
				{
					sm.CurrentState.Step = 0;
				}
			}
			break;

		case 5:
			this.webApi = WebApiManager.StartApiAuth();
			sm.CurrentState.Step += 1;
			break;

		case 6:
			if (this.webApi.IsDone)
			{
				if (webApi.StatusCode == WebApiStatus.OK)
				{
					// After a successful auth, the public id is attached as a session callback
					// parameter.
					com.adjust.sdk.Adjust.addSessionCallbackParameter("app_user_id", AppClient.AppOptions.PublicId.ToString());
					sm.CurrentState.Step += 1;
				}
				else
				{
					sm.CurrentState.Step -= 1;
				}
			}
			break;

		case 7:
			this.webApi = WebApiManager.StartApiPlayer();
			sm.CurrentState.Step += 1;
			break;
		
		case 8:
			if (this.webApi.IsDone)
			{
				if (this.webApi.StatusCode == WebApiStatus.OK)
				{
					AppClient.LoadUserData((WebApiManager.ApiPlayer.Response)webApi.ResponseData);
					AppClient.LoadPlayerData( ResourceManager.PlayerData );
					// A Done date-request state is set back to Start; any other state is left
					// unchanged.
					if( AppClient.ReqWebApiDate == AppClient.ReqWebApiDateState.Done )
					{
						AppClient.ReqWebApiDate = AppClient.ReqWebApiDateState.Start;
					}
					// Returns to Main, where Main_Enter picks the starting MainStep again.
					sm.ReserveState((int)State.Main);
				}
				else
				{
					sm.CurrentState.Step -= 1;
				}
			}
			break;

		default:
			break;
		}
	}

	/// <summary>
	/// プレーヤー名確認.
	/// </summary>
	private void ShowNameConfirm()
	{
		string message = string.Format(ResourceManager.TextDatabase.GetCommonText("PlayerNameConfirm"), this.playerNameInput.Name);

		// Button 0 is No and 1 is Yes. The SetInfo coroutine is not awaited; NameInput step 2
		// polls IsActive instead.
		DialogInfo info = new DialogInfo("名前確認", message);
		info.SetButton(0, "いいえ");
		info.SetButton(1, "はい");

		this.genericWindow.SetActive(true);
		StartCoroutine(this.genericWindow.SetInfo(info));
	}

	/// <summary>
	/// ステートマシン：プレーヤー名入力：終了.
	/// </summary>
	public void NameInput_Exit(StateMachine sm)
	{
	}

	/// <summary>
	/// ステートマシン：終了.
	/// </summary>
	public void End_Enter(StateMachine sm)
	{
		// HomeScene uses the fade with loading unless TutorialStep is 1. Every other scene gets a
		// plain 0.5 s fade-out.
		if (this.selectedScene == "HomeScene")
		{
			if( AppClient.AppOptions.TutorialStep == 1 )
			{
				UIManager.FadeController.StartState(UI.FadeController.EState.FadeOut, true, 0.5f);
			}
			else
			{
				UIManager.FadeController.StartState(UI.FadeController.EState.FadeOutAndLoading, true, 0.5f);
			}
		}
		else
		{
			UIManager.FadeController.StartState(UI.FadeController.EState.FadeOut, true, 0.5f);
		}
	}
	
	/// <summary>
	/// ステートマシン：終了.
	/// </summary>
	public void End_Tick(StateMachine sm)
	{
		// Loads the scene once the fade reaches Black. The title BGM is stopped for every scene
		// except DownloadScene.
		if (UIManager.FadeController.CurrentState == UI.FadeController.EState.Black)
		{
			if( this.selectedScene != "DownloadScene" ){
				CriAudioManager.Instance.StopBGM();
			}
			this.LoadLevel(this.selectedScene);
		}
	}

	/// <summary>
	/// ステートマシン：終了.
	/// </summary>
	public void End_Exit(StateMachine sm)
	{
	}

	/// <summary>
	/// Twitter引継ぎコード申請.
	/// </summary>
	public IEnumerator ShowTwitterTransfer()
	{
		// Unlike ShowTerms, an open web view is closed and destroyed first, then a new one is
		// created. This coroutine returns only after that new web view is gone again.
		if (this.webView != null)
		{
			this.CloseWebView();
			yield return new WaitUntil( ()=>(this.webView == null));
		}

		GameObject prefab = this.GetUiPrefab("TitleWebViewWindow");
		if (prefab != null)
		{
			GameObject go = EngineBehaviour.InstantiateUiPrefab(prefab, true);
			this.webView = go.GetComponent<TitleWebViewWindow>();
		}

		yield return null;

		this.webView.ShowWindow();

		yield return new WaitForSeconds(0.1f);

		yield return this.webView.SetTwitterTransfer(WebApiManager.BaseURL+"webview/twitter/transfer.html" , ResourceManager.TextDatabase.GetBuiltInText("TitleButtonTransitionLinkTwitter"));
		yield return new WaitUntil( ()=>(this.webView == null) );
	}
}
