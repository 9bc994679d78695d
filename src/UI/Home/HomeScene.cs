/*
 * Runs the home scene through a state machine. Setup finds the pages placed in the scene, loads
 * the tutorial, the 3D mansion and the voices. Entry either routes the tutorial or opens the first
 * page. Main starts page changes one at a time and polls the login bonus and friend visits. Once
 * nextSceneName is set, End fades out and loads that scene. Pages are cached by PageId and swapped
 * behind the transition fade while the frame animator plays IN and OUT. The scene also opens and
 * tracks the sub windows, and the static Instance lets them call back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Mansion3d;

namespace UI.Home
{
	/// <summary>
	/// ホームシーン: the home pages (PageId), header/footer and the windows opened over them.
	/// </summary>
	public class HomeScene : SceneBase
	{
		/// <summary>
		/// 状態.
		/// </summary>
		public enum State
		{
			/// <summary>
			/// PostInit registers the states by int value, so the order of these members is the
			/// state id.
			/// </summary>
			Setup,
			Entry,
			Main,
			End,
		}

		/// <summary>
		/// Header/footer buttons; handed to the current page's OnClicked.
		/// </summary>
		public enum ButtonId
		{
			/// <summary>
			/// OnClickedButton casts a plain int to this enum, so buttons send a member's position.
			/// Inserting a member shifts the ids of all later members.
			/// </summary>
			Back,
			Character,
			CharaCatalog,
			CharaChange,
			Makeover,
			Gacha,
			Battle,
			BattleStart,
			BattleOk,
			BattleNext,
			BattleReturn,
			SortButton,
			Setup,
			Plus,
			FriendList,
			FollowTab,
			FollowersTab,
			SearchTab,
			Buy,
			EnterReservation,
			Favorite,
			Present,
			TreasureBox,
			LivingTogether,
			PremiumRoom,
		}

		/// <summary>Frame animation of the mansion page.</summary>
		public const string HomeAnim = "Home";

		/// <summary>Rewards are granted by the server (WebApi), not locally.</summary>
		public const bool IsWebApi = true;

		/// <summary>
		/// Set in Awake and cleared in OnDestroy only if it still points to this scene, so an older
		/// scene's destruction does not clear a newer one.
		/// </summary>
		public static HomeScene Instance { get; private set; }
		/// <summary>
		/// Created in Setup_Enter only when a fade transform is assigned. While it is null,
		/// changePage skips the fades.
		/// </summary>
		public static TransitionCtl TransitionCtl { get; private set; }

		/// <summary>3D mansion of the scene.</summary>
		public static MansionScene Mansion3d { get { return MansionScene.Instance; } }
		/// <summary>
		/// Null while no MansionScene exists, for example before Setup_Enter instantiates the
		/// Mansion3d prefab or during a mansion reload.
		/// </summary>
		public static GameObject MansionModel { get { return MansionScene.Instance != null ? MansionScene.Instance.gameObject : null; } }

		//--------------------------------------------------------------------
		// scene content
		//--------------------------------------------------------------------
		public UIHeader uiHeader;
		public UIFooter uiFooter;
		public Animator frameAnim;
		public Transform fadeRoot;
		public Transform headerRoot;
		public Transform footerRoot;
		public Transform pageRoot;
		public Transform windowRoot;
		public Transform fade;
		public TextMeshProUGUI headerCharaName;
		public UILivingTogetherButton livingTogetherButton;
		public UIEnterReservationButton enterReservationButton;
		public Sprite[] unitPanelSprites;
		public Sprite[] gachaTicketSprites;
		public Sprite[] rewardSprites;
		public float header_dfy;
		public float footer_dfy;
		public bool IsCampaignUI;
		public float CampaignUIOffsetY;

		//--------------------------------------------------------------------
		// pages
		//--------------------------------------------------------------------
		private Dictionary<PageId, PageBase> pages = new Dictionary<PageId, PageBase>();
		/// <summary>
		/// The page shown now. It is null between leaving the old page and showing the new one in
		/// changePage.
		/// </summary>
		private PageBase currentPage;
		/// <summary>
		/// Set by RegisterNextPage or taken from currentPage.Selected, and consumed by Main_Tick.
		/// PageId.None means no change is waiting.
		/// </summary>
		private PageId nextPage = PageId.None;
		private bool reloadPage;
		/// <summary>
		/// True while a changePage coroutine runs. Main_Tick starts no other change, and OnClicked
		/// ignores buttons, until it clears.
		/// </summary>
		private bool changingPage;
		private OpCutScene opCutScene;
		/// <summary>
		/// Once set, Entry_Tick and Main_Tick move to End, which fades out and loads this scene.
		/// </summary>
		private string nextSceneName;

		public PageId CurrentId { get; private set; } = PageId.None;
		public Mansion MansionUI { get; private set; }
		public UITutorial Tutorial { get; private set; }
		public bool IsReady { get; private set; }

		public UICoin UIHeaderCoin { get { return uiHeader.UIHeaderCoin; } }
		public UIPoint UIHeaderPoint { get { return uiHeader.UIHeaderPoint; } }
		public MansionRoom CurrentRoom { get { return MansionUI != null ? MansionUI.Current : null; } }

		//--------------------------------------------------------------------
		// friend visit
		//--------------------------------------------------------------------
		public WebApiManager.VisitPlayer visitPlayer;
		public WebApiManager.VisitPlayerRoom visitPlayerRoom;
		/// <summary>
		/// leaveFriendRoom returns to the friend list when this is 0. Any other value sends the
		/// player back to their own mansion page.
		/// </summary>
		public int visitFromRanking;
		public bool IsFriendRoom { get { return visitPlayer != null; } }

		//--------------------------------------------------------------------
		// premium rooms / shop
		//--------------------------------------------------------------------
		public PremiumRoomInfo currentPremiumRoomInfo;
		public bool shopMenuToFurnitureShop;
		public bool prmRoomListToFurnitureShop;
		/// <summary>
		/// Shop mode covers the premium shop page and the two routing flags. closeFurnitureShop
		/// clears both flags.
		/// </summary>
		public bool IsShop { get { return CurrentId == PageId.PremiumShop || shopMenuToFurnitureShop || prmRoomListToFurnitureShop; } }

		//--------------------------------------------------------------------
		// windows
		//--------------------------------------------------------------------
		private LoginBonusWindow loginBonusWindow;
		private InfoWindow infoWindow;
		private MenuWindow menuWindow;
		private WebViewWindow webViewWindow;
		private StoryCardWindow storyCardWindow;
		private GameObject rankingWindow;
		private GameObject purchaseWindow;
		private CharacterChange characterChange;
		private FurnitureChange furnitureChange;
		private PremiumRoomList premiumRoomList;
		private FurnitureShop furnitureShop;
		private CommonDialog helpDialog;
		private PresentBoxWindow presentBoxWindow;
		private TreasureBoxOpenWindow treasureBoxWindow;
		private Dictionary<string, GameObject> iconObjs = new Dictionary<string, GameObject>();

		public bool IsOpenWebView { get { return webViewWindow != null; } }
		public bool IsWebViewOpened { get { return webViewWindow != null; } }
		public bool IsOpenStoryCardWindow { get { return storyCardWindow != null; } }
		public bool IsOpenRankingWindow { get; private set; }
		public bool IsOpenPurchaseWindow { get; private set; }
		/// <summary>
		/// helpDialog is kept and reused after closing, so it counts as open only while IsActive is
		/// true.
		/// </summary>
		public bool IsActiveHelp { get { return helpDialog != null && helpDialog.IsActive; } }
		public bool IsClosingCharacterList { get; private set; }
		public bool IsClosingFurnitureList { get; private set; }
		public bool IsSubWindow
		{
			get
			{
				// OpenMenuWindow, OpenPresentBoxWindow, OpenTreasureBoxWindow, OpenPremiumRoomList
				// and OpenStoryCard refuse to open while this is true. Main_Tick also holds back
				// the login bonus and visit events.
				return loginBonusWindow != null || infoWindow != null || menuWindow != null || webViewWindow != null
					|| IsOpenRankingWindow || IsOpenPurchaseWindow || characterChange != null || furnitureChange != null || IsActiveHelp
					|| presentBoxWindow != null || treasureBoxWindow != null || premiumRoomList != null || furnitureShop != null;
			}
		}

		/// <summary>
		/// While true, OnClicked ignores every header and footer button.
		/// </summary>
		public bool IsTouchedScreeshotButton { get; set; }
		public bool IsTouchedBeneButton { get; set; }

		/// <summary>Products of the purchase window.</summary>
		public WebApiManager.M_Product[] PurchaseProducts { get; private set; }
		public int PurchaseNeedDiamonds { get; private set; }

		/// <summary>Last score attack ranking fetched for the ranking window.</summary>
		public WebApiManager.ApiScoreAttackRanking.Response Ranking { get; private set; }

		//--------------------------------------------------------------------
		// frame animation
		//--------------------------------------------------------------------
		public string LastFrameAnimName { get; private set; }
		/// <summary>
		/// True after an animation whose name ends in OUT was played. It keeps playAnimIn and
		/// PlayAnimOut from closing a frame that is already closed.
		/// </summary>
		private bool frameOut;
		private bool frameClosing;
		private Coroutine coFrameAnim;

		public bool IsFrameAnimClosing
		{
			// True from the play of an OUT state until that state reaches normalized time 1.
			get { return frameClosing && frameAnim.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f; }
		}

		//====================================================================
		// sound
		//====================================================================
		public static int PlaySound(SoundId id, bool loop = false)
		{
			// The returned index is what StopLoopSound takes to stop a looping sound.
			return EngineSingleton<CriAudioManager>.Instance.PlaySound(id, loop);
		}

		public static void StopLoopSound(int index)
		{
			EngineSingleton<CriAudioManager>.Instance.StopLoopSound(index);
		}

		//====================================================================
		// scene
		//====================================================================
		protected override void Awake()
		{
			base.Awake();
			Instance = this;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (Instance == this)
			{
				Instance = null;
				TransitionCtl = null;
			}
		}

		protected override void Update()
		{
			base.Update();
			// TransitionCtl is static and is advanced only here, so the fade waits in changePage
			// need this scene to be updating.
			if (TransitionCtl != null)
			{
				TransitionCtl.Update();
			}
		}

		protected override void PostInit()
		{
			this.stateMachine = this.gameObject.AddComponent<StateMachine>();
			// The machine gets one slot per State name (four here), and each slot is registered
			// under its int value below.
			this.stateMachine.Reset(Enum.GetNames(typeof(State)).Length);

			this.stateMachine.RegisterState((int)State.Setup, State.Setup.ToString(), Setup_Enter, Setup_Tick, Setup_Exit);
			this.stateMachine.RegisterState((int)State.Entry, State.Entry.ToString(), Entry_Enter, Entry_Tick, Entry_Exit);
			this.stateMachine.RegisterState((int)State.Main, State.Main.ToString(), Main_Enter, Main_Tick, Main_Exit);
			this.stateMachine.RegisterState((int)State.End, State.End.ToString(), End_Enter, End_Tick, End_Exit);
		}

		//--------------------------------------------------------------------
		// Setup: tutorial, 3D mansion, sound
		//--------------------------------------------------------------------
		public void Setup_Enter(StateMachine sm)
		{
			// pages placed in the scene itself (the others come from the scene's UI prefabs)
			PageBase[] placed = GetComponentsInChildren<PageBase>(true);
			// Only components whose class name parses as a PageId are cached; a class Mansion
			// becomes PageId.Mansion. They start hidden, and changePage shows them.
			for (int i = 0; i < placed.Length; i++)
			{
				PageId id;
				if (Enum.TryParse(placed[i].GetType().Name, out id))
				{
					pages[id] = placed[i];
					placed[i].gameObject.SetActive(false);
				}
			}

			if (fade != null)
			{
				TransitionCtl = new TransitionCtl(fade);
				if (fadeRoot != null)
				{
					TransitionCtl.SetFadeRoot(fadeRoot);
				}
			}

			// The tutorial is looked up or built only while the stored step is not Completed.
			// Otherwise Tutorial stays null, which is what allows the login bonus, visit and bene
			// checks later.
			if (AppClient.AppOptions.TutorialStep != (int)UITutorial.StepId.Completed)
			{
				Tutorial = GetComponentInChildren<UITutorial>(true);
				GameObject prefab = GetUiPrefab("Tutorial");
				// A UITutorial already in the scene is used first; the prefab is instantiated only
				// when none is found.
				if (Tutorial == null && prefab != null)
				{
					GameObject obj = InstantiateUiPrefab(prefab, true);
					Tutorial = obj.GetComponent<UITutorial>();
				}
			}

			// the premium rooms' talk and unit caches
			PremiumRoom.ResetTalkPattern();

			GameObject mansionPrefab = GetScenePrefab("Mansion3d");
			// A mansion left from an earlier load is kept rather than duplicated.
			if (mansionPrefab != null && MansionScene.Instance == null)
			{
				InstantiateScenePrefab(mansionPrefab);
			}

			var playerData = ResourceManager.PlayerData;
			var audio = EngineSingleton<CriAudioManager>.Instance;
			audio.MatchCueSheets(new List<string> { "BuiltIn", "Common" });
			audio.LoadCharaAudio(playerData.LeaderCharaID);
			// The leader's and sub's voices are loaded here; SetTeamLeader and SetTeamSub load
			// them again when the team changes.
			audio.LoadCharaAudio(playerData.SubCharaID);
		}

		public void Setup_Tick(StateMachine sm)
		{
			// Entry waits for both the app data and the player data, and then for any existing
			// mansion to finish loading.
			if (!AppClient.IsDataReady || !ResourceManager.IsPlayerDataReady)
			{
				return;
			}
			if (MansionScene.Instance != null && !MansionScene.Instance.IsReady)
			{
				return;
			}
			sm.ReserveState((int)State.Entry);
		}

		public void Setup_Exit(StateMachine sm)
		{
			if (uiFooter != null)
			{
				uiFooter.SetTeamLeader(ResourceManager.PlayerData.LeaderCharaID);
				uiFooter.SetTeamSub(ResourceManager.PlayerData.SubCharaID);
			}
			// IsReady becomes true only after the footer shows the team, as Setup hands over to
			// Entry.
			IsReady = true;
		}

		//--------------------------------------------------------------------
		// Entry: first page, tutorial steps, login bonus
		//--------------------------------------------------------------------
		private bool entering;
		private bool showingLoginBonus;
		private bool visitEventRunning;
		private WebApiManager.U_VisitPlayer visitedGuest;

		public void Entry_Enter(StateMachine sm)
		{
			// Entry_Tick leaves Entry only after entry() clears this flag. It goes to End if a
			// scene was chosen meanwhile, such as a tutorial battle, and to Main otherwise.
			entering = true;
			StartCoroutine(entry());
		}

		public void Entry_Tick(StateMachine sm)
		{
			if (!entering)
			{
				sm.ReserveState((int)(nextSceneName != null ? State.End : State.Main));
			}
		}

		public void Entry_Exit(StateMachine sm)
		{
		}

		private IEnumerator entry()
		{
			var playerData = ResourceManager.PlayerData;
			// Whether the player came back from the battle scene decides both the tutorial step
			// advance and whether the result page opens.
			bool fromBattle = SceneBase.PrevSceneName == "PuzzleScene";

			if (Tutorial != null)
			{
				// The tutorial checks run top to bottom, so a step set in one block can match a
				// later check. For example, Battle2 advancing to Gacha then meets the IsGacha
				// check.
				if (Tutorial.IsStart)
				{
					// opening cut scene, then the first tutorial battle
					GameObject prefab = GetUiPrefab("OpCutScene");
					if (prefab != null)
					{
						GameObject obj = InstantiateUiPrefab(prefab, true);
						opCutScene = obj.GetComponent<OpCutScene>();
						opCutScene.Play();
						// The fade-in starts with the cut scene so it is visible; the object is
						// destroyed once it stops playing.
						UIManager.FadeController.StartState(FadeController.EState.FadeIn, true, 1f);
						yield return new WaitUntil(() => !opCutScene.IsPlaying);
						Destroy(obj);
						opCutScene = null;
					}
					yield return Tutorial.CoSetStep(UITutorial.StepId.Battle1);
					GotoTutorialPuzzle();
					// GotoTutorialPuzzle has already set nextSceneName, so clearing the flag sends
					// Entry_Tick straight to End.
					entering = false;
					yield break;
				}
				if (Tutorial.IsBattle1)
				{
					if (fromBattle)
					{
						yield return Tutorial.CoSetStep(UITutorial.StepId.Battle2);
					}
					GotoTutorialPuzzle();
					entering = false;
					yield break;
				}
				if (Tutorial.IsBattle2)
				{
					if (!fromBattle)
					{
						GotoTutorialPuzzle();
						entering = false;
						yield break;
					}
					yield return Tutorial.CoSetStep(UITutorial.StepId.Gacha);
				}
				if (Tutorial.IsGacha)
				{
					changePageNow(PageId.CharacterGacha);
					UIManager.FadeController.StartState(FadeController.EState.FadeIn, true, 1f);
					entering = false;
					yield break;
				}
				// In Battle3, coming back from the battle falls through to the normal pages;
				// otherwise the third tutorial battle starts again.
				if (Tutorial.IsBattle3 && !fromBattle)
				{
					GotoTutorialPuzzle();
					entering = false;
					yield break;
				}
			}

			// The result page needs a stored result; coming back from the battle without one lands
			// on the mansion.
			if (fromBattle && playerData.LastBattleResult != null)
			{
				// back from a battle: the result page
				changePageNow(PageId.BattleResult);
				EngineSingleton<CriAudioManager>.Instance.PlayBGM(SoundId.BGM_04_Result);
			}
			else
			{
				changePageNow(PageId.Mansion);
				EngineSingleton<CriAudioManager>.Instance.PlayBGM(SoundId.BGM_02_Main);
			}
			UIManager.FadeController.StartState(FadeController.EState.FadeIn, true, 1f);

			if (Tutorial == null)
			{
				// The bene ticker starts only outside the tutorial and when the server count is
				// above zero.
				if (WebApiManager.BeneCount > 0 && uiHeader != null)
				{
					uiHeader.ActivateBeneCountTicker(true);
				}
			}
			entering = false;
		}

		/// <summary>A login bonus of the day (date API) not shown yet.</summary>
		private bool hasLoginBonus()
		{
			var states = AppSettings.tempLoginBonus.LoginBonusState;
			// True when any stored login bonus still has pop_up_flag set; a null list counts as
			// none.
			return states != null && Array.Exists(states, c => c.pop_up_flag);
		}

		/// <summary>Login bonus windows of the day, one after another.</summary>
		private IEnumerator openLoginBonus()
		{
			var states = AppSettings.tempLoginBonus.LoginBonusState;
			for (int i = 0; i < states.Length; i++)
			{
				var state = states[i];
				// Entries without the flag or without a known bonus table are skipped and stay
				// stored. Every other entry is removed after its window closes, or at once if the
				// prefab is missing.
				if (!state.pop_up_flag || WebApiManager.GetLoginBonusTable(state.login_bonus_id) == null)
				{
					continue;
				}
				GameObject prefab = GetUiPrefab("LoginBonusWindow");
				if (prefab != null)
				{
					GameObject obj = InstantiateUiPrefab(prefab, true);
					loginBonusWindow = obj.GetComponent<LoginBonusWindow>();
					yield return loginBonusWindow.Open(state.login_bonus_id);
					// The next bonus waits until loginBonusWindow has been cleared, which
					// CloseLoginBonus does.
					yield return new WaitUntil(() => loginBonusWindow == null);
				}
				AppSettings.tempLoginBonus.Remove(state.login_bonus_id);
			}
			// Clearing the flag lets Main_Tick show bonuses that arrive later.
			showingLoginBonus = false;
		}

		public IEnumerator CloseLoginBonus()
		{
			if (loginBonusWindow == null)
			{
				yield break;
			}
			yield return loginBonusWindow.Close();
			loginBonusWindow = null;
		}

		//--------------------------------------------------------------------
		// Main: page switching and badges
		//--------------------------------------------------------------------
		public void Main_Enter(StateMachine sm)
		{
		}

		public void Main_Tick(StateMachine sm)
		{
			if (nextSceneName != null)
			{
				sm.ReserveState((int)State.End);
				return;
			}

			if (!changingPage)
			{
				// A page can request a change through Selected, but a change registered with
				// RegisterNextPage takes priority.
				if (nextPage == PageId.None && currentPage != null && currentPage.IsSelected)
				{
					nextPage = currentPage.Selected;
				}
				if (nextPage != PageId.None)
				{
					PageId id = nextPage;
					// The request is copied and cleared before the coroutine starts, so a
					// RegisterNextPage made during the change waits for a later tick.
					bool reload = reloadPage;
					nextPage = PageId.None;
					reloadPage = false;
					changingPage = true;
					StartCoroutine(changePage(id, reload));
				}
			}

			// These checks run only on the player's own mansion page, outside the tutorial, with
			// no page change or sub window in progress.
			if (Tutorial == null && !changingPage && CurrentId == PageId.Mansion && !IsFriendRoom && !IsSubWindow)
			{
				if (!showingLoginBonus && hasLoginBonus())
				{
					showingLoginBonus = true;
					StartCoroutine(openLoginBonus());
				}
				// a friend visited this mansion (interval API)
				var guest = WebApiManager.GuestPlayer;
				// visitedGuest holds the last guest object handled, so the same guest is not
				// handled twice. visitEventRunning blocks a second call until StartApiVisitEvent
				// ends.
				if (!visitEventRunning && guest != null && guest.visit_event_id > 0 && guest != visitedGuest)
				{
					visitedGuest = guest;
					visitEventRunning = true;
					StartCoroutine(StartApiVisitEvent());
				}
			}

			// Badges are updated on every Main tick, including during page changes.
			updateBadges();
		}

		public void Main_Exit(StateMachine sm)
		{
		}

		private void updateBadges()
		{
			if (uiHeader == null)
			{
				return;
			}
			bool present = WebApiManager.PresentBoxCount > 0;
			// Each badge is switched only when its state differs, so the header is not touched
			// every frame.
			if (uiHeader.presentButton != null && uiHeader.IsActivePresentBadge != present)
			{
				uiHeader.ActivatePresentBadge(present);
			}
			bool challenge = WebApiManager.ChallengeClearCount > 0;
			if (uiHeader.challengeButton != null && uiHeader.IsActiveChallengeBadge != challenge)
			{
				uiHeader.ActivateChallengeBadge(challenge);
			}
		}

		//--------------------------------------------------------------------
		// End: leave the scene
		//--------------------------------------------------------------------
		public void End_Enter(StateMachine sm)
		{
			if (MansionUI != null)
			{
				// Particles are removed before the fade-out begins.
				MansionUI.KillParticleImmediate();
			}
			UIManager.FadeController.StartState(FadeController.EState.FadeOut, true, 1f);
		}

		public void End_Tick(StateMachine sm)
		{
			// The next scene loads only once the fade-out has reached full black.
			if (UIManager.FadeController.CurrentState == FadeController.EState.Black)
			{
				LoadLevel(nextSceneName);
			}
		}

		public void End_Exit(StateMachine sm)
		{
		}

		public void GotoTitle()
		{
			// The stored battle result is cleared so that the next home entry does not open the
			// result page.
			ResourceManager.PlayerData.SetBattleResult(null);
			nextSceneName = "TitleScene";
		}

		/// <summary>The next tutorial battle (enemy by tutorial step).</summary>
		public void GotoTutorialPuzzle()
		{
			var global = ResourceManager.GlobalDatabase.GetGlobalSettings();
			ulong enemyId;
			// Battle2 and Battle3 have their own enemies; every other case, including no tutorial,
			// uses the first enemy. The enemy level is always 1.
			if (Tutorial != null && Tutorial.IsBattle2)
			{
				enemyId = global.TutorialEnemy2Id;
			}
			else if (Tutorial != null && Tutorial.IsBattle3)
			{
				enemyId = global.TutorialEnemy3Id;
			}
			else
			{
				enemyId = global.TutorialEnemy1Id;
			}
			var playerData = ResourceManager.PlayerData;
			playerData.SetEnemyID(enemyId);
			playerData.SetEnemyLevel(1);
			playerData.PopulateOtherCharas();
			nextSceneName = "PuzzleScene";
			// From Main, End is reserved here; from Entry, Entry_Tick sees nextSceneName and
			// reserves End itself.
			if (stateMachine != null && stateMachine.CurrentStateId == (int)State.Main)
			{
				stateMachine.ReserveState((int)State.End);
			}
		}

		//====================================================================
		// pages
		//====================================================================
		public void RegisterNextPage(PageId id, bool reload = false)
		{
			// Only the latest request is kept, and Main_Tick applies it once no change is running.
			// With reload, changePage destroys the current page instead of caching it.
			nextPage = id;
			reloadPage = reload;
		}

		/// <summary>Header/footer button (ButtonId as int) for the current page.</summary>
		public void OnClickedButton(int id)
		{
			OnClicked((ButtonId)id);
		}

		public void OnClicked(ButtonId id)
		{
			// Buttons do nothing during a page change or while the screenshot flag is set.
			if (changingPage || IsTouchedScreeshotButton)
			{
				return;
			}
			switch (id)
			{
				case ButtonId.Back:
					// Back first leaves a visited friend's mansion, then closes the character
					// change, furniture change or furniture shop in that order. Each of these
					// returns before the page sees the click.
					if (IsFriendRoom && CurrentId == PageId.Mansion && !IsSubWindow)
					{
						leaveFriendRoom();
						return;
					}
					if (characterChange != null)
					{
						StartCoroutine(closeCharacterChange());
						return;
					}
					if (furnitureChange != null)
					{
						StartCoroutine(closeFurnitureChange());
						return;
					}
					if (furnitureShop != null)
					{
						closeFurnitureShop();
						return;
					}
					break;
				case ButtonId.CharaChange:
					if (characterChange == null && CurrentRoom != null)
					{
						StartCoroutine(openCharacterChange(CurrentRoom, null));
					}
					break;
				case ButtonId.LivingTogether:
					if (characterChange == null && CurrentRoom != null)
					{
						// While the living-together button is disabled, pressing it only plays the
						// buzzer.
						if (livingTogetherButton.IsEnable)
						{
							StartCoroutine(openCharacterChange(CurrentRoom, null, true));
						}
						else
						{
							PlaySound(SoundId.SE_0040_Buzzer);
						}
					}
					break;
				case ButtonId.EnterReservation:
					// Entry reservation works only while the current page is a premium room.
					var prmRoom = currentPage as PremiumRoom;
					if (characterChange == null && prmRoom != null)
					{
						StartCoroutine(openCharacterChange(null, prmRoom));
					}
					break;
				case ButtonId.PremiumRoom:
					OpenPremiumRoomList();
					break;
				case ButtonId.Battle:
					OpenStoryCard();
					break;
				case ButtonId.Favorite:
					// A room whose OwnerId is 0 cannot be made a favorite.
					if (CurrentRoom != null && CurrentRoom.OwnerId != 0)
					{
						PlaySound(SoundId.SE_0010_OK);
						WebApiManager.StartApiUnitFavorite(CurrentRoom.OwnerId);
					}
					break;
				case ButtonId.Present:
					OpenPresentBoxWindow();
					break;
				case ButtonId.TreasureBox:
					OpenTreasureBoxWindow();
					break;
				case ButtonId.Makeover:
					if (furnitureChange == null)
					{
						var prm = currentPage as PremiumRoom;
						// openFurnitureChange checks the premium room first, so a premium room
						// page wins over CurrentRoom.
						if (prm != null || CurrentRoom != null)
						{
							StartCoroutine(openFurnitureChange(CurrentRoom, prm));
						}
					}
					break;
			}
			// Every button except the handled Back cases also reaches the current page, which adds
			// its own handling.
			if (currentPage != null)
			{
				currentPage.OnClicked(id);
			}
		}

		private void leaveFriendRoom()
		{
			PlaySound(SoundId.SE_0030_Cancel);
			int from = visitFromRanking;
			visitPlayer = null;
			visitPlayerRoom = null;
			visitFromRanking = 0;
			// The friend's data is cleared before the reload, so the rebuilt mansion is the
			// player's own.
			RegisterNextPage(from == 0 ? PageId.FriendList : PageId.Mansion, true);
		}

		private void changePageNow(PageId id)
		{
			changingPage = true;
			// Used by entry() outside Main; the coroutine clears changingPage itself when it
			// finishes.
			StartCoroutine(changePage(id, false));
		}

		private string getPageName(PageId id)
		{
			switch (id)
			{
				case PageId.PremiumShop:
					// PremiumShop has no prefab of its own and loads the PremiumRoom page.
					return PageId.PremiumRoom.ToString();
				default:
					return id.ToString();
			}
		}

		private string getFrameAnimName(PageId id)
		{
			switch (id)
			{
				// null means changePage starts no frame animation. Pages not listed here play the
				// frame named after their PageId.
				case PageId.Mansion: return HomeAnim;
				case PageId.CharacterGacha: return "CharacterGasya";
				case PageId.PremiumShop: return "PremiumRoomShop";
				// these pages play their own frame animation
				case PageId.BattleResult:
				case PageId.BattleResultUnit:
				case PageId.PremiumRoom:
					return null;
				default: return id.ToString();
			}
		}

		private IEnumerator changePage(PageId id, bool reload)
		{
			PageId prev = CurrentId;

			// Battle is not a page: it sets the puzzle scene as the next scene, and Main_Tick then
			// moves to End.
			if (id == PageId.Battle)
			{
				// the battle is its own scene
				nextSceneName = "PuzzleScene";
				changingPage = false;
				yield break;
			}

			if (currentPage != null && TransitionCtl != null)
			{
				TransitionCtl.Out();
				// The old page stays visible until the transition has covered the screen.
				yield return new WaitUntil(() => TransitionCtl.IsOutCompleted);
			}

			if (currentPage != null)
			{
				currentPage.Leave();
				// Normally the old page is only hidden. With DiscardCache or a reload it is
				// destroyed, removed from pages, and cleared from MansionUI if it was the mansion.
				if (currentPage.DiscardCache || reload)
				{
					// PremiumShop was cached under PremiumRoom, so that is the key to remove.
					pages.Remove(CurrentId == PageId.PremiumShop ? PageId.PremiumRoom : CurrentId);
					if (currentPage == MansionUI)
					{
						MansionUI = null;
					}
					Destroy(currentPage.gameObject);
				}
				else
				{
					currentPage.SetActive(false);
				}
				currentPage = null;
			}

			// A mansion reload also rebuilds the 3D model. The old model is destroyed, one frame
			// passes so the Destroy has taken effect, and then the new one is awaited until ready.
			if (reload && id == PageId.Mansion && MansionScene.Instance != null)
			{
				// rebuild the rooms (new floor, friend's mansion, back home)
				GameObject model = MansionScene.Instance.gameObject;
				GameObject prefab = GetScenePrefab("Mansion3d");
				if (prefab != null)
				{
					Destroy(model);
					yield return null;
					InstantiateScenePrefab(prefab);
					yield return new WaitUntil(() => MansionScene.Instance != null && MansionScene.Instance.IsReady);
				}
			}

			CurrentId = id;
			// Opening PremiumShop sets CurrentId to PremiumShop but stores the page under
			// PremiumRoom, so the shop and the room share one instance.
			PageId key = (id == PageId.PremiumShop) ? PageId.PremiumRoom : id;
			PageBase page;
			// A cached page that Unity has destroyed counts as missing and is built again from its
			// UI prefab.
			if (!pages.TryGetValue(key, out page) || page == null)
			{
				page = null;
				GameObject prefab = GetUiPrefab(getPageName(id));
				if (prefab != null)
				{
					// Without a pageRoot, the page is instantiated as a UI prefab. If the prefab
					// is missing, page stays null and no page is shown.
					GameObject obj = (pageRoot != null) ? InstantiatePrefab(prefab, pageRoot.gameObject) : InstantiateUiPrefab(prefab, true);
					page = obj.GetComponent<PageBase>();
					pages[key] = page;
				}
			}
			currentPage = page;
			if (page != null)
			{
				page.Previous = prev;
				page.SetActive(true);
				var mansion = page as Mansion;
				// A newly shown mansion page becomes MansionUI: its talk patterns are reset and
				// its cut-ins are set up before the change finishes.
				if (mansion != null && MansionUI != mansion)
				{
					MansionUI = mansion;
					Mansion.ResetTalkPattern();
					yield return MansionUI.SetupCutIn();
				}
			}
			// The mansion page is hidden while another page is shown, though it stays cached.
			if (MansionUI != null && MansionUI != page)
			{
				MansionUI.gameObject.SetActive(false);
			}

			if (uiFooter != null)
			{
				// Character change is allowed only in the player's own mansion and bene only in a
				// friend's; favorite always starts off.
				uiFooter.EnableCharaChangeButton(id == PageId.Mansion && !IsFriendRoom);
				uiFooter.EnableFavoriteButton(false);
				uiFooter.ActivateBeneButton(id == PageId.Mansion && IsFriendRoom);
			}
			// Both room buttons start disabled on every page, and their visibility follows the
			// CurrentId set above.
			EnableLivingTogetherButton(false);
			EnableEnterReservationButton(false);

			string anim = getFrameAnimName(id);
			if (anim != null)
			{
				PlayAnimIn(anim);
			}

			// The very first page gets no fade-in, since nothing faded out before it.
			if (prev != PageId.None && TransitionCtl != null)
			{
				TransitionCtl.In();
			}
			// changingPage is cleared before the one-frame wait, so another change can start
			// during that frame.
			changingPage = false;
			if (page != null)
			{
				yield return null;	// a new page's Start has run
				page.OpenSpotTutorial();
			}
		}

		//====================================================================
		// frame animation
		//====================================================================
		public void PlayAnim(string name, float normalizedTime = 0f)
		{
			frameAnim.Play(name, 0, normalizedTime);
			// Any name ending in OUT marks the frame as closed; any other name reopens it.
			frameOut = name.EndsWith("OUT");
			frameClosing = frameOut;
		}

		/// <summary>Shows the frame name; playOut first closes the frame shown now.</summary>
		public void PlayAnimIn(string name, bool playOut = true)
		{
			// Only one frame change runs at a time; a new call cancels the previous one, even in
			// the middle of its OUT.
			if (coFrameAnim != null)
			{
				StopCoroutine(coFrameAnim);
			}
			coFrameAnim = StartCoroutine(playAnimIn(name, playOut));
		}

		private IEnumerator playAnimIn(string name, bool playOut)
		{
			// The old frame's OUT plays first only if it is open, differs from the new name, and
			// playOut is set. For example, going from Home to PremiumRoomShop plays HomeOUT, waits
			// for its end, and then plays PremiumRoomShop.
			if (playOut && !frameOut && !string.IsNullOrEmpty(LastFrameAnimName) && LastFrameAnimName != name)
			{
				PlayAnim(LastFrameAnimName + "OUT");
				yield return null;
				yield return new WaitUntil(() => frameAnim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f);
			}
			LastFrameAnimName = name;
			PlayAnim(name);
			coFrameAnim = null;
		}

		public void PlayAnimOut()
		{
			if (coFrameAnim != null)
			{
				StopCoroutine(coFrameAnim);
				coFrameAnim = null;
			}
			// Nothing happens when the frame is already closed or no frame has been shown.
			if (!frameOut && !string.IsNullOrEmpty(LastFrameAnimName))
			{
				PlayAnim(LastFrameAnimName + "OUT");
			}
		}

		public void ActivateAllButtons(bool active)
		{
			Transform[] roots = { headerRoot, footerRoot };
			for (int i = 0; i < roots.Length; i++)
			{
				if (roots[i] == null)
				{
					continue;
				}
				Button[] buttons = roots[i].GetComponentsInChildren<Button>(true);
				for (int j = 0; j < buttons.Length; j++)
				{
					// Disabling the Button component stops clicks but leaves the buttons visible.
					buttons[j].enabled = active;
				}
			}
		}

		//====================================================================
		// header / footer
		//====================================================================
		public void SetTeamLeader(ulong unit_id)
		{
			uiFooter.SetTeamLeader(unit_id);
			EngineSingleton<CriAudioManager>.Instance.LoadCharaAudio(unit_id);
		}

		public void SetTeamSub(ulong unit_id)
		{
			uiFooter.SetTeamSub(unit_id);
			EngineSingleton<CriAudioManager>.Instance.LoadCharaAudio(unit_id);
		}

		public void EnableLivingTogetherButton(bool enable)
		{
			if (livingTogetherButton != null)
			{
				// The button is visible only on the mansion page with a room of the player's own.
				// enable sets IsEnable, which OnClicked checks.
				livingTogetherButton.SetActive(CurrentId == PageId.Mansion && CurrentRoom != null && !IsFriendRoom);
				livingTogetherButton.SetEnable(enable);
			}
		}

		public void EnableEnterReservationButton(bool enable)
		{
			if (enterReservationButton != null)
			{
				enterReservationButton.SetActive(CurrentId == PageId.PremiumRoom);
				enterReservationButton.SetEnable(enable);
			}
		}

		public void UpdateEnterReservationCount(ulong[] reserved)
		{
			int num = 0;
			if (enterReservationButton != null)
			{
				// The count comes from the button when it exists; otherwise it is the number of
				// non-zero ids, so {5, 0, 9, 0, 0, 0} gives 2.
				num = enterReservationButton.UpdateCount(reserved);
			}
			else
			{
				num = Array.FindAll(reserved, c => c > 0UL).Length;
			}
			if (uiHeader != null)
			{
				uiHeader.SetEnterReservationCount(num);
			}
		}

		public void DisableRoomInfo()
		{
			if (MansionUI != null)
			{
				MansionUI.DisableRoomInfo();
			}
		}

		/// <summary>Bene for the friend whose mansion is shown.</summary>
		public void Bene()
		{
			// Bene applies only while visiting a friend.
			if (visitPlayer != null)
			{
				StartCoroutine(StartApiFriendBene(visitPlayer.public_id));
			}
		}

		public IEnumerator StartApiFriendBene(long public_id)
		{
			PlaySound(SoundId.SE_0010_OK);
			var webApi = WebApiManager.StartApiFriendBene(public_id);
			yield return new WaitUntil(() => webApi.IsDone);
		}

		/// <summary>Reward of a friend's visit to this mansion (WebApiManager.GuestPlayer).</summary>
		public IEnumerator StartApiVisitEvent()
		{
			var guest = WebApiManager.GuestPlayer;
			var webApi = WebApiManager.StartApiVisitEvent();
			yield return new WaitUntil(() => webApi.IsDone);
			// The guest was read before the call, so a GuestPlayer that changes during the call
			// does not affect which unit button appears.
			if (webApi.StatusCode == WebApiStatus.OK && guest != null && guest.unit_id > 0 && uiFooter != null)
			{
				uiFooter.ActivateGuestButton(guest.unit_id);
			}
			// Cleared whatever the result, so Main_Tick can start the next visit event.
			visitEventRunning = false;
		}

		//====================================================================
		// icons and rewards
		//====================================================================
		public GameObject GetCharacterIconObj(string name)
		{
			GameObject obj;
			// The UI prefabs are tried first, then an asset of the same name. A null or destroyed
			// cache entry is looked up again.
			if (!iconObjs.TryGetValue(name, out obj) || obj == null)
			{
				obj = GetUiPrefab(name);
				if (obj == null)
				{
					obj = ResourceManager.LoadAsset<GameObject>(name);
				}
				iconObjs[name] = obj;
			}
			return obj;
		}

		public Sprite GetUnitPanelSprite(UnitInfo unitInfo)
		{
			int idx = unitInfo.UnitPanelColorIndex;
			// An index outside the sprite array gives null.
			return (idx >= 0 && idx < unitPanelSprites.Length) ? unitPanelSprites[idx] : null;
		}

		public Sprite GetGachaTicketIcon(TicketInfo ticketInfo)
		{
			int idx = ticketInfo.IconId;
			return (idx >= 0 && idx < gachaTicketSprites.Length) ? gachaTicketSprites[idx] : null;
		}

		public void SetRewardIcon(Image image, RewardInfo reward)
		{
			SetRewardIcon(image, reward.RewardType, reward.MiscId);
		}

		public void SetRewardIcon(Image image, RewardTypeId type, ulong misc_id)
		{
			StartCoroutine(setRewardIcon(image, type, misc_id));
		}

		private IEnumerator setRewardIcon(Image image, RewardTypeId type, ulong misc_id)
		{
			// Unit and item rewards load an icon file asynchronously; tickets and all other kinds
			// set their sprite at once and stop.
			string file = null;
			switch (type)
			{
				case RewardTypeId.Unit:
					UnitInfo unitInfo = ResourceManager.CharacterDatabase.GetUnitData(misc_id);
					file = unitInfo != null ? unitInfo.CharaIconName : null;
					break;
				case RewardTypeId.Item:
					file = ResourceManager.ItemDatabase.GetIconName((int)misc_id);
					break;
				case RewardTypeId.GachaTicket:
					TicketInfo ticketInfo = ResourceManager.ItemDatabase.GetTicket((int)misc_id);
					if (ticketInfo != null)
					{
						image.sprite = GetGachaTicketIcon(ticketInfo);
					}
					yield break;
				default:
					// the reward kinds in order of RewardTypeId
					int idx = Array.IndexOf(Enum.GetValues(typeof(RewardTypeId)), type);
					if (rewardSprites != null && idx >= 0 && idx < rewardSprites.Length)
					{
						image.sprite = rewardSprites[idx];
					}
					yield break;
			}
			if (string.IsNullOrEmpty(file))
			{
				yield break;
			}
			var res = ResourceManager.LoadAssetAsync<Sprite>(file, false);
			yield return new WaitUntil(() => res.IsDone);
			// The image may be destroyed while the asset loads, so it is checked before the sprite
			// is set.
			if (image != null)
			{
				image.sprite = res.GetAsset<Sprite>();
			}
		}

		/// <summary>Reward text: format {0} name, {1} number. grant adds it to the local player.</summary>
		public string GetRewardText(string format, RewardInfo reward, bool grant = false)
		{
			// With grant, coins, diamonds, shopping points or stamina are added to the local
			// settings and the player data is reloaded. Other reward kinds change nothing locally.
			if (grant)
			{
				var player = AppClient.AppSettings.player;
				switch (reward.RewardType)
				{
					case RewardTypeId.Coin: player.Coins += reward.Num; break;
					case RewardTypeId.Dia: player.Diamonds += reward.Num; break;
					case RewardTypeId.Point: player.ShoppingPoint += reward.Num; break;
					case RewardTypeId.Stamina: player.Stamina += reward.Num; break;
				}
				AppClient.LoadPlayerData(ResourceManager.PlayerData);
			}
			// For example, the format "{0} x{1}" with Num 100 gives the reward name followed by "
			// x100".
			return string.Format(format, reward.Name, reward.Num);
		}

		//====================================================================
		// windows
		//====================================================================
		private GameObject openWindow(string name, Transform parent = null)
		{
			GameObject prefab = GetUiPrefab(name);
			// UI prefabs are tried first, then an asset of the same name. The result is null when
			// neither exists, so every caller checks it.
			if (prefab == null)
			{
				prefab = ResourceManager.LoadAsset<GameObject>(name);
			}
			if (prefab == null)
			{
				return null;
			}
			if (parent == null)
			{
				parent = windowRoot;
			}
			// Windows go under windowRoot unless a parent is given; with neither, they become a UI
			// prefab instance.
			return (parent != null) ? InstantiatePrefab(prefab, parent.gameObject) : InstantiateUiPrefab(prefab, true);
		}

		/// <summary>Menu (player info, settings, news, help...).</summary>
		public void OpenMenuWindow()
		{
			if (menuWindow != null || IsSubWindow)
			{
				return;
			}
			GameObject obj = openWindow("MenuWindow");
			if (obj != null)
			{
				menuWindow = obj.GetComponent<MenuWindow>();
				StartCoroutine(menuWindow.Open());
			}
		}

		public void CloseMenuWindow()
		{
			if (menuWindow != null)
			{
				// The field is cleared at once, so IsSubWindow turns false before the window has
				// finished closing.
				menuWindow.Close();
				menuWindow = null;
			}
		}

		/// <summary>Maintenance / update notices.</summary>
		public void OpenInfoWindow()
		{
			// This opener checks only its own field, not IsSubWindow.
			if (infoWindow != null)
			{
				return;
			}
			GameObject obj = openWindow("InfoWindow");
			if (obj != null)
			{
				PlaySound(SoundId.SE_0050_Open);
				infoWindow = obj.GetComponent<InfoWindow>();
				StartCoroutine(infoWindow.Open());
			}
		}

		public void CloseInfoWindow()
		{
			if (infoWindow != null)
			{
				StartCoroutine(infoWindow.Close());
				infoWindow = null;
			}
		}

		/// <summary>Present box (header button).</summary>
		public void OpenPresentBoxWindow()
		{
			if (IsSubWindow)
			{
				return;
			}
			GameObject obj = openWindow("PresentBoxWindow");
			if (obj != null)
			{
				presentBoxWindow = obj.GetComponent<PresentBoxWindow>();
			}
		}

		/// <summary>Opens the treasure boxes of the first kind the player holds (header button).</summary>
		public void OpenTreasureBoxWindow()
		{
			// Only the first kind with a count above zero is opened; with none, nothing opens.
			var box = Array.Find(AppClient.GetPlayerTreasureBoxAll(), c => c.treasure_box_num > 0);
			if (box == null || IsSubWindow)
			{
				return;
			}
			GameObject obj = openWindow("TreasureBoxOpenWindow");
			if (obj != null)
			{
				treasureBoxWindow = obj.GetComponent<TreasureBoxOpenWindow>();
				treasureBoxWindow.Open((TreasureBoxId)box.treasure_box_id, box.treasure_box_num);
			}
		}

		private WebViewWindow createWebViewWindow()
		{
			// Returns null while a web view is open, so a second request does nothing.
			if (webViewWindow != null)
			{
				return null;
			}
			GameObject obj = openWindow("WebViewWindow");
			if (obj == null)
			{
				return null;
			}
			webViewWindow = obj.GetComponent<WebViewWindow>();
			return webViewWindow;
		}

		public void OpenWebViewWindow(string url, string title)
		{
			var window = createWebViewWindow();
			if (window != null)
			{
				StartCoroutine(window.Open(url, title, CloseWebViewWindow));
			}
		}

		public void OpenWebViewNews(string url, string title)
		{
			var window = createWebViewWindow();
			if (window != null)
			{
				StartCoroutine(window.OpenNews(url, title, CloseWebViewWindow));
			}
		}

		public void OpenWebViewNewsTop()
		{
			OpenWebViewNews(WebApiManager.BaseURL + "webview/news/list.html", ResourceManager.TextDatabase.GetCommonText("MenuButtonAnnounce"));
		}

		public void OpenWebViewHelpTop()
		{
			var window = createWebViewWindow();
			if (window != null)
			{
				StartCoroutine(window.OpenHelp(WebApiManager.BaseURL + "webview/help/list.html", ResourceManager.TextDatabase.GetCommonText("MenuButtonHelp"), CloseWebViewWindow));
			}
		}

		public void OpenWebViewTwitter(string url, string title)
		{
			var window = createWebViewWindow();
			if (window != null)
			{
				// A URL ending in del.html opens as Del; any other opens as Login.
				var twl = url.EndsWith("del.html") ? WebApiManager.TwitterLink.Del : WebApiManager.TwitterLink.Login;
				StartCoroutine(window.OpenTwitter(url, (int)twl, title, CloseWebViewWindow));
			}
		}

		public void CloseWebViewWindow()
		{
			if (webViewWindow != null)
			{
				var window = webViewWindow;
				// The field is cleared before Close runs, so a new web view can be created while
				// the old one closes.
				webViewWindow = null;
				StartCoroutine(window.Close());
			}
		}

		/// <summary>Help text of a spot tutorial (text key name) in a dialog.</summary>
		public void OpenHelpDialog(string name, Transform parent, bool use_image)
		{
			StartCoroutine(openHelpDialog(name, parent, use_image));
		}

		private IEnumerator openHelpDialog(string name, Transform parent, bool use_image)
		{
			// A second help request waits until the current one is closed, then reuses the same
			// dialog.
			yield return new WaitUntil(() => !IsActiveHelp);
			if (helpDialog == null)
			{
				GameObject prefab = EngineSingleton<UIManager>.Instance.commonDialogPrefab;
				if (prefab == null)
				{
					yield break;
				}
				// The dialog is created once under the first parent given, and later calls reuse
				// it there.
				helpDialog = InstantiatePrefab(prefab, parent.gameObject).GetComponent<CommonDialog>();
			}
			var text = ResourceManager.TextDatabase;
			// The title key is name + Title and the body key is name itself. A missing common key
			// falls back to the built-in text, then to the key.
			var info = new DialogInfo(text.GetCommonText(name + "Title"), text.GetCommonText(name), 1);
			helpDialog.SetActive(true);
			yield return helpDialog.SetInfo(info);
		}

		//--------------------------------------------------------------------
		// story cards and ranking
		//--------------------------------------------------------------------
		public void OpenStoryCard()
		{
			if (storyCardWindow != null || IsSubWindow)
			{
				return;
			}
			GameObject obj = openWindow("StoryCardWindow");
			if (obj != null)
			{
				storyCardWindow = obj.GetComponent<StoryCardWindow>();
				// The mansion is paused while the story card window is open.
				EngineSingleton<AppClient>.Instance.PauseMansion();
				StartCoroutine(storyCardWindow.Open(ResourceManager.StoryCardDatabase.GetCardAll()));
			}
		}

		/// <summary>Closes the story card window; toPrepare goes on to the battle preparation.</summary>
		public void CloseStoryCard(bool toPrepare)
		{
			if (storyCardWindow == null)
			{
				return;
			}
			StartCoroutine(closeStoryCard(toPrepare));
		}

		private IEnumerator closeStoryCard(bool toPrepare)
		{
			yield return storyCardWindow.Close();
			storyCardWindow = null;
			// The preparation page opens only when toPrepare is set and the window's static Result
			// is 1.
			if (toPrepare && StoryCardWindow.Result == 1)
			{
				RegisterNextPage(PageId.BattlePrepare);
			}
		}

		public void OpenRanking(Transform parent)
		{
			if (IsOpenRankingWindow)
			{
				return;
			}
			StartCoroutine(openRanking(parent));
		}

		private IEnumerator openRanking(Transform parent)
		{
			// Set before the request so that a second OpenRanking during the call is ignored;
			// cleared again on failure.
			IsOpenRankingWindow = true;
			var webApi = WebApiManager.StartApiScoreAttackRanking();
			yield return new WaitUntil(() => webApi.IsDone);
			if (webApi.StatusCode != WebApiStatus.OK)
			{
				IsOpenRankingWindow = false;
				yield break;
			}
			Ranking = webApi.ResponseData;
			PlaySound(SoundId.SE_0050_Open);
			rankingWindow = openWindow("RankingWindow", parent);
		}

		public void CloseRanking(bool immediate)
		{
			if (!IsOpenRankingWindow)
			{
				return;
			}
			// With immediate, the window closes without the close sound.
			if (!immediate)
			{
				PlaySound(SoundId.SE_0060_Close);
			}
			if (rankingWindow != null)
			{
				Destroy(rankingWindow);
				rankingWindow = null;
			}
			IsOpenRankingWindow = false;
		}

		//--------------------------------------------------------------------
		// character detail, room mates and furniture
		//--------------------------------------------------------------------
		public void OpenCharacterDetail()
		{
			PlaySound(SoundId.SE_0050_Open);
			PlayAnimIn("CharacterDetail");
		}

		private IEnumerator openCharacterChange(MansionRoom room, PremiumRoom prmRoom, bool is_guest_change = false)
		{
			GameObject obj = openWindow("CharacterChange");
			if (obj == null)
			{
				yield break;
			}
			PlaySound(SoundId.SE_0050_Open);
			characterChange = obj.GetComponent<CharacterChange>();
			// All owned units are offered. A premium room gets the reservation setup; a mansion
			// room gets the owner setup, or the roommate setup with is_guest_change.
			ulong[] units = AppClient.GetPlayerUnitAll();
			if (prmRoom != null)
			{
				yield return characterChange.Setup(prmRoom, units);
			}
			else
			{
				yield return characterChange.Setup(room, units, is_guest_change);
			}
		}

		private IEnumerator closeCharacterChange()
		{
			IsClosingCharacterList = true;
			PlaySound(SoundId.SE_0030_Cancel);
			// the change goes to the server; its reply loads the rooms
			WebApiManager.ApiBase api = null;
			// The request depends on the current page and the window's mode: premium reservations,
			// a roommate, or room owners. A request is sent only when the matching Change method
			// returns true.
			var prmRoom = currentPage as PremiumRoom;
			if (prmRoom != null)
			{
				if (characterChange.IsReservationChanged && characterChange.ChangeReservation())
				{
					api = WebApiManager.StartApiPrmRoomUnitReserve(prmRoom.prm_room_info.prm_room_no, prmRoom.prm_room_info.reserved);
				}
			}
			else if (characterChange.IsGuestChange)
			{
				if (characterChange.ChangeGuest())
				{
					api = WebApiManager.StartApiRoomRoommate(CurrentRoom.Id, CurrentRoom.GuestId);
				}
			}
			else if (characterChange.ChangeOwner())
			{
				api = WebApiManager.StartApiRoomUnit(AppClient.GetCharacterRooms());
			}
			// The window stays until any request has answered and it has stopped loading, and is
			// then destroyed.
			yield return new WaitUntil(() => (api == null || api.IsDone) && !characterChange.IsLoading);
			Destroy(characterChange.gameObject);
			characterChange = null;
			IsClosingCharacterList = false;
		}

		private IEnumerator openFurnitureChange(MansionRoom room, PremiumRoom prmRoom)
		{
			GameObject obj = openWindow("FurnitureChange");
			if (obj == null)
			{
				yield break;
			}
			PlaySound(SoundId.SE_0050_Open);
			furnitureChange = obj.GetComponent<FurnitureChange>();
			if (prmRoom != null)
			{
				yield return furnitureChange.Setup(prmRoom);
			}
			else
			{
				yield return furnitureChange.Setup(room);
			}
		}

		private IEnumerator closeFurnitureChange()
		{
			IsClosingFurnitureList = true;
			PlaySound(SoundId.SE_0030_Cancel);
			yield return furnitureChange.Close();
			furnitureChange = null;
			IsClosingFurnitureList = false;
		}

		//--------------------------------------------------------------------
		// premium rooms and the furniture shop
		//--------------------------------------------------------------------
		/// <summary>Premium room list (premium room button).</summary>
		public void OpenPremiumRoomList()
		{
			if (IsSubWindow)
			{
				return;
			}
			GameObject obj = openWindow("PremiumRoomList");
			if (obj != null)
			{
				PlaySound(SoundId.SE_0050_Open);
				premiumRoomList = obj.GetComponent<PremiumRoomList>();
				premiumRoomList.Open();
				// The premium room spot tutorial opens over the list while CheckPremiumRoom
				// returns false.
				if (!AppClient.SpotTutorial.CheckPremiumRoom())
				{
					AppClient.SpotTutorial.OpenPremiumRoom(obj.transform);
				}
			}
		}

		/// <summary>Furniture shop for the room the player is in, else for the first released room, zoomed to in shop mode.</summary>
		public void OpenFurnitureShop()
		{
			MansionRoom room = CurrentRoom;
			// With no zoomed room, the first character room the mansion has opened is found and
			// zoomed in shop mode.
			if (room == null)
			{
				CharacterRoom chrRoom = Array.Find(AppClient.GetCharacterRooms(), c => AppClient.MansionStatus.IsOpened(c.Room));
				room = MansionScene.Instance.FindRoom(chrRoom.Room);
				MansionUI.Zoom(room, true);
			}
			GameObject obj = openWindow("FurnitureShop");
			if (obj == null)
			{
				return;
			}
			PlaySound(SoundId.SE_0050_Open);
			furnitureShop = obj.GetComponent<FurnitureShop>();
			StartCoroutine(furnitureShop.Setup(room, ResourceManager.ItemDatabase.GetItemAll()));
			if (!AppClient.SpotTutorial.CheckShop())
			{
				AppClient.SpotTutorial.OpenShop(obj.transform);
			}
		}

		private void closeFurnitureShop()
		{
			PlaySound(SoundId.SE_0030_Cancel);
			// the room's own furniture again, after the shop's preview
			StartCoroutine(furnitureShop.Room.RestoreFurnitures());
			Destroy(furnitureShop.gameObject);
			furnitureShop = null;
			// leave the room as the mansion page's Back does, then end shop mode
			if (CurrentRoom != null)
			{
				MansionUI.Zoom(CurrentRoom);
			}
			shopMenuToFurnitureShop = false;
			prmRoomListToFurnitureShop = false;
		}

		//--------------------------------------------------------------------
		// purchase (diamonds)
		//--------------------------------------------------------------------
		/// <summary>Diamond shop; diamonds is the number still missing (0 = any).</summary>
		public IEnumerator OpenPurchaseWindow(int diamonds)
		{
			IsOpenPurchaseWindow = true;
			PurchaseNeedDiamonds = diamonds;

			var master = WebApiManager.MasterResponse;
			// Products come from the master response, or an empty list if it is missing, sorted by
			// sort_no: 3, 1, 2 becomes 1, 2, 3.
			var products = new List<WebApiManager.M_Product>(master != null && master.m_product != null ? master.m_product : new WebApiManager.M_Product[0]);
			products.Sort((a, b) => a.sort_no - b.sort_no);
			PurchaseProducts = products.ToArray();

			// The store is set up here only if it has not been initialized yet.
			if (!PurchasingManager.IsInitialized)
			{
				EngineSingleton<PurchasingManager>.Instance.Setup(PurchaseProducts);
			}

			PlaySound(SoundId.SE_0050_Open);
			purchaseWindow = openWindow("PurchaseWindow");
			yield return null;
		}

		public void ClosePurchaseWindow()
		{
			if (purchaseWindow != null)
			{
				PlaySound(SoundId.SE_0060_Close);
				Destroy(purchaseWindow);
				purchaseWindow = null;
			}
			// The flag is cleared even when no window object was created.
			IsOpenPurchaseWindow = false;
		}

		/// <summary>Buy a product of the purchase window: check, store, verify.</summary>
		public IEnumerator Purchase(int product_id)
		{
			// An unknown product id does nothing; PurchaseProducts comes from the last
			// OpenPurchaseWindow.
			var product = Array.Find(PurchaseProducts, c => c.product_id == product_id);
			if (product == null)
			{
				yield break;
			}
			PlaySound(SoundId.SE_0010_OK);

			// The steps run in order: a server check returns a token, the store purchase uses it,
			// and the receipt goes to verification. A failed check stops without a message, while
			// store failures are logged to the server and shown in a dialog.
			var check = WebApiManager.StartApiShopCheck(product.product_key);
			yield return new WaitUntil(() => check.IsDone);
			if (check.StatusCode != WebApiStatus.OK)
			{
				yield break;
			}

			var storeProduct = PurchasingManager.Purchase(product.product_key, check.ResponseData.token);
			if (storeProduct == null || !storeProduct.availableToPurchase)
			{
				yield return purchaseFailed("store unavailable: " + product.product_key);
				yield break;
			}
			// The store result is read from PurchasingManager's static IsDone, IsError and
			// FailureReason.
			yield return new WaitUntil(() => PurchasingManager.IsDone);
			if (PurchasingManager.IsError)
			{
				yield return purchaseFailed(PurchasingManager.FailureReason.ToString());
				yield break;
			}

			var verify = WebApiManager.StartApiShopVerify(product.product_key, PurchasingManager.LastReceipt);
			yield return new WaitUntil(() => verify.IsDone);
		}

		private IEnumerator purchaseFailed(string reason)
		{
			var errorlog = WebApiManager.StartApiShopErrorlog(reason);
			yield return new WaitUntil(() => errorlog.IsDone);
			// The wait covers the player closing the dialog, so Purchase ends only after that.
			var info = new DialogInfo(ResourceManager.TextDatabase.GetCommonText("PurchaseFailed"), 1);
			EngineSingleton<AppClient>.Instance.OpenDialog(info);
			yield return new WaitUntil(() => !EngineSingleton<AppClient>.Instance.IsDialogActive);
		}
	}
}
