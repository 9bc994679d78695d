/*
 * Drives the character gacha page. On start it waits for master data and authorization, fetches
 * either the tutorial or the regular gacha list, fills the gacha database and clones one banner
 * per shown gacha. Banners call back into OpenConfirm or OpenDetail, which store a coroutine in
 * coGacha. While coGacha is non-null the page reports IsBusy, and endGacha or detailGacha clear
 * it. A draw passes through limit checks, a currency check, a confirmation window, the draw API
 * and a cut scene that deactivates this object. The result screen is reached through gachaResult,
 * and the back button closes the topmost open window first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UI.Home
{
	/// <summary>
	/// ガチャ.
	/// </summary>
	public class CharacterGacha : GachaBase
	{
		/// <summary>
		/// Template banners indexed by gacha type minus one; they are hidden at start and only
		/// their clones are shown.
		/// </summary>
		public UIGachaBanner[] gachaBanner;	//!< ガチャバナー

		/// <summary>
		/// Cloned banners, one per gacha shown; every button enable and reset loop walks this
		/// array.
		/// </summary>
		UIGachaBanner[] banners;	//!< ガチャバナーリスト
		/// <summary>
		/// The running confirm or detail flow, kept so OnEnable can restart it after the object is
		/// reactivated.
		/// </summary>
		private IEnumerator coGacha;
		private GachaConfirmWindow confirm;
		private GachaDetailWindow detail;
		/// <summary>
		/// Only filled on the regular path; it stays null during the tutorial and is handed to the
		/// detail window as it is.
		/// </summary>
		private WebApiManager.ApiGashaList.Response responseGashaList;
		private UITutorial tutorial;

		public const float DIALOG_OZ = -20f;
		
		/// <summary>
		/// True from OpenConfirm or OpenDetail until the flow sets coGacha back to null.
		/// </summary>
		public override bool IsBusy { get { return coGacha != null; } }

		public bool IsCutScene { get; private set; }

		/// <summary>
		/// ガチャの結果
		/// </summary>
		public CharacterGachaResult gachaResult { get; set; }
		/// <summary>
		/// キャラ詳細
		/// </summary>
		public CharacterDetail characterDetail { get { return gachaResult != null ? gachaResult.characterDetail : null; } }
		/// <summary>
		/// 遅延ロードされたキャラ詳細リソース
		/// </summary>
		public ResourceWrapper loadingCharacterDetail { get { return gachaResult != null ? gachaResult.loadingCharacterDetail : null; } }
		/// <summary>
		/// キャラ詳細ウィンドウが開いているか
		/// </summary>
		public bool IsOpenDetailWindow { get { return gachaResult.IsOpenDetailWindow; } }
		/// <summary>
		/// 解放ウィンドウが開いているか
		/// </summary>
		public bool IsOpenUnlockWindow { get { return gachaResult.IsOpenUnlockWindow; } }
		/// <summary>
		/// プレミアムガチャチケットウィンドウが開いているか
		/// </summary>
		public bool IsOpenTicketWindow { get { return gachaResult.IsOpenTicketWindow; } }
		/// <summary>
		/// いずれかのサブウィンドが開いているか
		/// </summary>
		public bool IsOpenSubWindow { get { return IsOpenUnlockWindow || IsOpenTicketWindow; } }

		/// <summary>
		/// ガチャ結果のキャラクター決定が完了しているか
		/// </summary>
		public bool IsDecided { get; set; }

		/// <summary>
		/// Awake this instance.
		/// </summary>
		private void Awake()
		{
			DiscardCache = true;
		}

		/// <summary>
		/// Start this instance.
		/// </summary>
		IEnumerator Start()
		{
			// バナーを全て非アクティブ化
			Transform parent = gachaBanner[0].transform.parent;
			// The templates are switched off so only the clones created below are visible.
			for (int i = 0; i < gachaBanner.Length; ++i) {
				gachaBanner[i].gameObject.SetActive(false);
			}

			tutorial = HomeScene.Instance.Tutorial;
			// During the gacha tutorial step the home, back and transaction buttons are disabled
			// so only the gacha can be used.
			if (tutorial != null && tutorial.IsGacha) {
				HomeScene.Instance.ActivateAllButtons(false);
				HomeScene.Instance.uiFooter.EnableBackButton(false);
				HomeScene.Instance.uiFooter.EnableTransactionButton(false);
			}

			// マスターデータの準備待ち
			yield return new WaitUntil(() => ResourceManager.IsMasterDataReady);

			// API認証の待ち
			yield return new WaitUntil(() => WebApiManager.IsAuthorized);

			if (tutorial != null) {
				// チュートリアル専用ガチャリストの取得
				var webApi = WebApiManager.StartApiTutorialGashaList();

				yield return new WaitUntil(() => webApi.IsDone);

				// On a failed request the coroutine ends here, so IsReady stays false and no
				// banners are created.
				if (webApi.StatusCode != WebApiStatus.OK) {
					yield break;
				}

				// ガチャリストの更新
				WebApiManager.ApiTutorialGashaList.Response responseTutorialGashaList = webApi.ResponseData;
				// Both the gacha list and its prizes are loaded from the same response before the
				// banners read them.
				ResourceManager.GachaDatabase.SetupGacha(responseTutorialGashaList);
				ResourceManager.GachaDatabase.SetupPrize(responseTutorialGashaList);
			} else {
				//通常ガチャリストの取得
				var webApi = WebApiManager.StartApiGashaList();

				yield return new WaitUntil(() => webApi.IsDone);

				if (webApi.StatusCode != WebApiStatus.OK) {
					yield break;
				}

				// ガチャリストの更新
				responseGashaList = webApi.ResponseData;
				ResourceManager.GachaDatabase.SetupGacha(responseGashaList);
				ResourceManager.GachaDatabase.SetupPrize(responseGashaList);
			}

			// ガシャ1種類ずつに対しバナーを配置
			GachaInfo[] info = ResourceManager.GachaDatabase.GetActiveGachaAll();
			List<GachaInfo> list = new List<GachaInfo>();

			// Tutorial sessions show only Tutorial-type gachas, and regular sessions show every
			// other type.
			for (int i = 0; i < info.Length; ++i) {
				if (tutorial != null) {
					if (info[i].Type == GachaType.Tutorial) {
						list.Add(info[i]);
					}
				} else if (info[i].Type != GachaType.Tutorial) {
					list.Add(info[i]);
				}
			}
			info = list.ToArray();

			int len = info.Length;
			banners = new UIGachaBanner[len];

			for (int i = 0; i < len; ++i) {
				int type = (int)info[i].Type;

				// Picks the template by enum value: a gacha whose Type is 1 clones gachaBanner[0],
				// so the template array must follow the GachaType numbering starting at one.
				GameObject obj = Instantiate(gachaBanner[type - 1].gameObject, parent, false);
				obj.SetActive(true);

				banners[i] = obj.GetComponent<UIGachaBanner>();
				banners[i].Setup(this, info[i]);
			}

			// Set before the tutorial popup, so the page counts as ready while the popup is shown.
			IsReady = true;

			// Banner buttons are blocked while the tutorial popup is up and re-enabled once it is
			// dismissed.
			if (tutorial != null && tutorial.IsGacha) {
				for (int i = 0; i < len; ++i) {
					banners[i].EnableButton(false);
				}

				yield return new WaitForSeconds(0.25f);

				yield return tutorial.PopupAndWait(300010);

				for (int i = 0; i < len; ++i) {
					banners[i].EnableButton(true);
				}
			}
		}

		/// <summary>
		/// Raises the enable event.
		/// </summary>
		void OnEnable()
		{
			// cutSceneGacha deactivates this object, which stops its coroutines in Unity;
			// restarting the same enumerator here continues the stored flow from its last yield
			// instead of starting it over.
			if (coGacha != null) {
				StartCoroutine(coGacha);
			}
		}

		/// <summary>
		/// Raises the clicked event.
		/// </summary>
		/// <param name="id">Identifier.</param>
		public override void OnClicked(HomeScene.ButtonId id)
		{
			// All input is ignored while a web view is open.
			if (HomeScene.Instance.IsWebViewOpened) {
				return;
			}

			// Back closes the topmost layer first: the confirm window, the detail window, a
			// character detail sub-window, the character detail itself, the result screen, and
			// only then does it leave to the mansion page. The confirm and detail fields are not
			// cleared, so once their objects are destroyed they compare as null through Unity's
			// object equality and the chain moves on.
			switch (id) {
			case HomeScene.ButtonId.Back:
				if (confirm != null) {
					confirm.OnClickedBack();
				} else if (detail != null) {
					detail.OnClickedBack();
				} else if (characterDetail != null) {
					if (characterDetail.IsUnlockWindow || characterDetail.IsTicketWindow) {
						characterDetail.OnClickedBack();
					} else {
						gachaResult.CloseCharacterDetail();
					}
				} else if (gachaResult != null) {
					gachaResult.Close();
				} else {
					// Leaving is blocked during the tutorial and while a flow is running.
					if (tutorial != null) {
						return;
					}

					if (coGacha == null) {
						Selected = PageId.Mansion;
					}
				}
				break;
			case HomeScene.ButtonId.BattleOk:
				// The OK button closes the result only after its icons have loaded and no fade is
				// in progress.
				if (gachaResult != null && gachaResult.IsReady && UIManager.FadeController.CurrentState == FadeController.EState.None) {
					gachaResult.Close();
				}
				break;
			}
		}

		/// <summary>
		/// ガシャの確認ウィンドウを開く
		/// </summary>
		public override void OpenConfirm(GachaInfo info, GachaKindInfo kind)
		{
			// Stored before starting, so IsBusy turns true at once and OnEnable can resume the
			// flow.
			coGacha = procGacha(info, kind);

			StartCoroutine(coGacha);
		}

		IEnumerator procGacha(GachaInfo info, GachaKindInfo kind)
		{
			// 画面上の全てのボタンを非アクティブ化
			for (int i = 0; i < banners.Length; ++i) {
				// All banners stay disabled for the whole flow; each exit path below calls
				// endGacha, which turns them back on.
				banners[i].EnableButton(false);
			}

			// 選択中のガシャに対する景品情報を取得
			PrizeInfo[] prize = ResourceManager.GachaDatabase.GetPrizeAll(info.Id);
			// A gacha without prize data cannot be drawn, so the flow ends before any dialog
			// appears.
			if (prize.Length <= 0) {
				endGacha();
				yield break;
			}

			// 最後のガシャではないか
			int remainCount = 0;
			// Only positive remains are summed; for example, remains 3, 0 and 2 give 5, and a
			// total of 0 means an exhausted box.
			for (int i = 0; i < prize.Length; ++i) {
				if (prize[i].Remain > 0) {
					remainCount += prize[i].Remain;
				}
			}

			// 消費アイテム情報取得
			PlayerData playerData = ResourceManager.PlayerData;
			TextDatabase textDatabase = ResourceManager.TextDatabase;

			// A box gacha with nothing left, or a count-limited gacha with no draws left, only
			// shows a message and never reaches the payment step.
			if (info.Type == GachaType.Box && remainCount <= 0) {
				// ボックスの残りが無いのでガチャ不可
				DialogInfo dialogInfo = new DialogInfo(
					                        textDatabase.GetCommonText("GashsCantBuyMoreBox"),
					                        (int)DialogType.Single);

				EngineSingleton<AppClient>.Instance.OpenDialog(dialogInfo);

				yield return new WaitUntil(() => !EngineSingleton<AppClient>.Instance.IsDialogActive);
			} else if (info.LimitCount > 0 && info.RemainCount == 0) {
				DialogInfo dialogInfo = new DialogInfo(
					                        textDatabase.GetCommonText("GashsCantBuyMore"),
					                        (int)DialogType.Single);

				EngineSingleton<AppClient>.Instance.OpenDialog(dialogInfo);

				yield return new WaitUntil(() => !EngineSingleton<AppClient>.Instance.IsDialogActive);
			} else {
				// ガチャ確認ダイアログを開く
				string title;
				switch (info.Type) {
				case GachaType.Normal:
				case GachaType.Premium:
				case GachaType.Box:
				case GachaType.StepUp:
					// The text key is built from the enum name, so Premium looks up
					// "GachaPremium"; other types get an empty title.
					title = textDatabase.GetCommonText("Gacha" + info.Type);
					break;
				default:
					title = string.Empty;
					break;
				}

				// 支払うものによって必要な数があるかどうか
				bool payOk;
				string errMsg;

				// Tickets always pass, and coin and diamond kinds compare the balance with
				// kind.num. Dia counts free plus paid diamonds, while PaidDia counts only paid
				// ones. Any other kind fails with no message and ends the flow silently.
				switch (kind.kind) {
				case GachaKind.Ticket:
				case GachaKind.Ticket10:
					payOk = true;
					errMsg = null;
					break;
				case GachaKind.Coin:
				case GachaKind.Coin10:
					payOk = playerData.Coins >= kind.num;
					errMsg = !payOk ? textDatabase.GetCommonText("GachaLessCoins") : null;
					break;
				case GachaKind.Dia:
				case GachaKind.Dia10:
					payOk = playerData.Diamonds + playerData.PaidDiamonds >= kind.num;
					errMsg = !payOk ? textDatabase.GetCommonText("GachaLessDiamonds") : null;
					break;
				case GachaKind.PaidDia:
				case GachaKind.PaidDia10:
					payOk = playerData.PaidDiamonds >= kind.num;
					errMsg = !payOk ? textDatabase.GetCommonText("GachaLessPaidDiamonds") : null;
					break;
				default:
					payOk = false;
					errMsg = null;
					break;
				}

				if (payOk == false) {
					if (errMsg != null) {
						switch (kind.kind) {
						case GachaKind.Dia:
						case GachaKind.Dia10:
						case GachaKind.PaidDia:
						case GachaKind.PaidDia10:
							switch (kind.kind) {
							case GachaKind.Dia:
							case GachaKind.Dia10:
								// The message shows the shortfall: with 50 free and 30 paid
								// diamonds and a price of 100, Dia reports 20 missing, while
								// PaidDia would report 70.
								errMsg = string.Format(
									textDatabase.GetCommonText("WindowMessageLessDia"),
									kind.num - (playerData.Diamonds + playerData.PaidDiamonds));
								break;
							default:
								errMsg = string.Format(
									textDatabase.GetCommonText("WindowMessageLessDia"),
									kind.num - playerData.PaidDiamonds);
								break;
							}

							DialogInfo dialogInfo = new DialogInfo(
								                        errMsg,
								                        (int)DialogType.To);

							EngineSingleton<AppClient>.Instance.OpenDialog(dialogInfo, DIALOG_OZ);

							yield return new WaitUntil(() => !EngineSingleton<AppClient>.Instance.IsDialogActive);

							// A result of 1 from the two-choice dialog opens the purchase window,
							// and the flow waits for it to close before ending.
							if (EngineSingleton<AppClient>.Instance.DialogResult == 1) {
								// ダイアログ遷移
								yield return HomeScene.Instance.OpenPurchaseWindow(0);
								yield return new WaitUntil(() => !HomeScene.Instance.IsOpenPurchaseWindow);
							}
							break;
						default:
							// A coin shortage uses a single-button dialog that carries the gacha
							// title.
							dialogInfo = new DialogInfo(
								title,
								errMsg,
								(int)DialogType.Single);

							EngineSingleton<AppClient>.Instance.OpenDialog(dialogInfo);

							yield return new WaitUntil(() => !EngineSingleton<AppClient>.Instance.IsDialogActive);
							break;
						}
					}
						
					endGacha();
					yield break;
				}

				// confirmGacha writes its answer to confirmResult; declining skips the draw and
				// falls through to endGacha.
				yield return confirmGacha(info, kind);

				if (confirmResult) {
					int tutorialBoxRemain;
					int tutorialBoxIndex;

					if (tutorial != null) {
						tutorialBoxRemain = prize.Length - 1;
						tutorialBoxIndex = Random.Range(0, prize.Length);
					} else {
						tutorialBoxRemain = 0;
						tutorialBoxIndex = 0;
					}

					// A regular draw leaves the loop after one pass. The gacha tutorial step keeps
					// drawing as long as tutorial.IsGacha stays true, and the battle-3 tutorial
					// step leaves after moving to the puzzle.
					for (;;) {
						List<GachaUnitInfo> unitList = new List<GachaUnitInfo>();

						if (tutorial != null) {
							// チュートリアルガシャWEB API呼び出し
							var webApi = WebApiManager.StartApiTutorialGashaBoxTicket(info.Id, kind.id);

							yield return new WaitUntil(() => webApi.IsDone);

							if (webApi.StatusCode != WebApiStatus.OK) {
								endGacha();
								yield break;
							}

							// 当たったキャラを取得
							WebApiManager.ApiTutorialGashaBoxTicket.Response responseGasha = webApi.ResponseData;
							// The tutorial API returns a single unit per call.
							unitList.Add(new GachaUnitInfo(responseGasha.unit_id));
						} else {
							// ガシャWEBAPI呼び出し
							var webApi = WebApiManager.StartApiGasha(info, kind);

							yield return new WaitUntil(() => webApi.IsDone);

							if (webApi.StatusCode != WebApiStatus.OK) {
								endGacha();
								yield break;
							}

							// 当たったキャラを取得
							WebApiManager.ApiGasha.Response responseGasha = webApi.ResponseData;

							// The server's gacha state is stored, and each banner is reset so it
							// reflects that state.
							ResourceManager.GachaDatabase.UpdateGacha(responseGasha.u_gasha);

							for (int i = 0; i < banners.Length; ++i) {
								banners[i].Reset();
							}

							for (int i = 0; i < responseGasha.unit_get_info.Length; ++i) {
								GachaUnitInfo info2 = new GachaUnitInfo(responseGasha.unit_get_info[i].unit_id);
								info2.unit_get_info = responseGasha.unit_get_info[i];
								unitList.Add(info2);
							}

							// ボックス景品の更新
							if (info.Type == GachaType.Box) {
								// Box gachas also refresh their remaining prizes, which the
								// remainCount check reads on the next draw.
								ResourceManager.GachaDatabase.UpdatePrize(responseGasha.u_gasha_box);
							}
						}

						GachaUnitInfo[] unitIds = unitList.ToArray();
						for (int i = 0; i < unitIds.Length; i++) {
							UnitInfo unit = ResourceManager.CharacterDatabase.GetUnitData(unitIds[i].id);

							if (tutorial != null) {
								// Tutorial draws are always flagged new; regular draws are new
								// when the server sent no get info or marked this as the first
								// acquisition.
								unitIds[i].isNew = true;
							} else {
								unitIds[i].isNew = unitIds[i].unit_get_info == null || unitIds[i].unit_get_info.is_first_time;
							}
						}

						if (tutorial != null) {
							// The gacha BGM starts only if it is not the last one played, so
							// repeated tutorial draws do not restart it.
							if (EngineSingleton<CriAudioManager>.Instance.LastPlayedBGM != SoundId.BGM_03_Gasha) {
								EngineSingleton<CriAudioManager>.Instance.StopBGM();
								EngineSingleton<CriAudioManager>.Instance.PlayBGM(SoundId.BGM_03_Gasha);
							}
						}
							
						// ガシャ演出再生
						yield return cutSceneGacha(info, kind.IsGasha10, unitIds);

						if (tutorial != null && tutorial.IsGacha) {
							// チュートリアル(WebAPI)のガシャなので継続(最後に手持ちキャラに入る)
						} else if (tutorial != null && tutorial.IsBattle3) {
							// チュートリアルバトル3
							HomeScene.Instance.GotoTutorialPuzzle();

							// 石を消費
							consume(playerData, kind);
							break;
						} else {
							// 石を消費
							consume(playerData, kind);

							for (int i = 0; i < banners.Length; ++i) {
								banners[i].Reset();
							}

							break;
						}
					}
				}
			}

			IsCutScene = false;

			// 終了
			endGacha();
		}

		/// <summary>
		/// ガチャ終了
		/// </summary>
		void endGacha()
		{
			// Clearing coGacha ends IsBusy and keeps OnEnable from restarting a finished flow.
			coGacha = null;

			for (int i = 0; i < banners.Length; ++i) {
				banners[i].EnableButton(true);
			}
		}

		/// <summary>
		/// 消費
		/// </summary>
		/// <param name="playerData">Player data.</param>
		/// <param name="kind">Kind.</param>
		void consume(PlayerData playerData, GachaKindInfo kind)
		{
		}

		// 確認ダイアログを開く
		bool confirmResult;

		/// <summary>
		/// Loads the confirmation window under this page, waits until it deactivates, keeps its
		/// answer in confirmResult and then destroys it.
		/// </summary>
		IEnumerator confirmGacha(GachaInfo info, GachaKindInfo kind)
		{

			ResourceWrapper res = ResourceManager.LoadAssetAsync<GameObject>("GashaConfirmationWindow", false);
			yield return new WaitUntil(() => res.IsDone);

			GameObject obj = Instantiate(
				                 res.GetAsset<GameObject>(),
				                 this.transform,
				                 false);

			confirm = obj.GetComponent<GachaConfirmWindow>();
			confirm.Open(info, kind);

			yield return new WaitUntil(() => !confirm.IsActive);
			
			confirmResult = confirm.Result;
			Destroy(obj, 0f);
		}

		/// <summary>
		/// ガチャ実行
		/// </summary>
		/// <param name="unitIds">Unit identifiers.</param>
		IEnumerator cutSceneGacha(GachaInfo info, bool isGasha10, GachaUnitInfo[] unitIds)
		{
			IsCutScene = true;

			// Only Normal uses the plain cut scene; every other listed type uses the premium one.
			HomeScene.Instance.PlayAnimOut();	// ガシャ演出ではヘッダーフッターのボタンだけ消す
			HomeScene.TransitionCtl.OutSlow();		// 背景・キャラはガシャ演出用に溶暗

			string name;

			switch (info.Type) {
			case GachaType.Normal:
				name = "GashaCutScene";
				break;
			case GachaType.Premium:
			case GachaType.Box:
			case GachaType.Tutorial:
			case GachaType.StepUp:
				name = "GashaCutScenePremium";
				break;
			default:
				name = "GashaCutScene";
				break;
			}

			ResourceWrapper res = ResourceManager.LoadAssetAsync<GameObject>(name, false);
			yield return new WaitUntil(() => res.IsDone);

			GameObject src = res.GetAsset<GameObject>();

			// Created at the scene root with no parent, so it keeps running after this page object
			// is deactivated below.
			GameObject obj = Instantiate(src, null, false);
			GachaCutScene gachaCutScene = obj.GetComponent<GachaCutScene>();
			gachaCutScene.Setup(this, info, isGasha10, unitIds);

			// ガシャキャラ表示が完了するまで
			yield return new WaitUntil(() => !HomeScene.TransitionCtl.IsOut);

			HomeScene.Instance.fadeRoot.gameObject.SetActive(false);
			HomeScene.Instance.headerRoot.gameObject.SetActive(false);
			HomeScene.Instance.footerRoot.gameObject.SetActive(false);
			this.gameObject.SetActive(false);

			// 暗転のまま戻す
			UIManager.FadeController.StartState(FadeController.EState.None, false, 1f);
		}

		/// <summary>
		/// カタログダイアログを開く
		/// </summary>
		public override void OpenDetail(GachaInfo info)
		{
			// Shares coGacha with the draw flow, so the page counts as busy while the catalog
			// window is open.
			coGacha = detailGacha(info);

			StartCoroutine(coGacha);
		}

		IEnumerator detailGacha(GachaInfo info)
		{
			string name;
			// Box and step-up gachas use their own detail prefab; all others use the common one.
			switch (info.Type) {
			case GachaType.Box:
				name = "GashaBoxDetailWindow";
				break;
			case GachaType.StepUp:
				name = "StepUPGashaDetailWindow";
				break;
			default:
				name = "GashaDetailWindow";
				break;
			}

			ResourceWrapper res = ResourceManager.LoadAssetAsync<GameObject>(name, false);
			yield return new WaitUntil(() => res.IsDone);

			GameObject obj = Instantiate(
				                 res.GetAsset<GameObject>(),
				                 this.transform,
				                 false);
			
			detail = obj.GetComponent<GachaDetailWindow>();
			
			detail.Open(info, responseGashaList);
			
			yield return new WaitUntil(() => !detail.IsActive);
			
			Destroy(obj, 0f);

			// Clears coGacha directly, because this flow never disabled the banners and so
			// endGacha is not needed.
			coGacha = null;
		}

		/// <summary>
		/// ガチャで当たったキャラ情報
		/// </summary>
		public class GachaUnitInfo
		{
			/// <summary>
			/// Unit id returned by the draw API.
			/// </summary>
			public ulong id;
			public bool isNew;
			/// <summary>
			/// Raw acquisition record; it is null for tutorial draws, which the isNew rule treats
			/// as new.
			/// </summary>
			public WebApiManager.UnitGetInfo unit_get_info;

			public GachaUnitInfo()
			{
			}

			public GachaUnitInfo(ulong id)
			{
				this.id = id;
			}
		}
	}
}
