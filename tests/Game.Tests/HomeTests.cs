using System;
using System.Collections;
using UI;
using UI.Home;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Home scene jobs (issue 7): from the handler a screen calls, through HomeScene, to the server stand-in and the data.
/// </summary>
public class HomeTests
{
	/// <summary>A registered player at the given tutorial step (the title's Start), then the home scene with its fade.</summary>
	static HomeScene EnterHome(int tutorialStep = (int)UITutorial.StepId.Completed, Action<HomeScene> content = null)
	{
		WebApiManager.DisableConnectingIcon = true;
		AppClient.ReqWebApiInterval = 0;
		AppClient.ReqWebApiDate = AppClient.ReqWebApiDateState.None;
		Harness.Boot();
		Harness.RunUntil(() => EngineSingleton<AppClient>.IsInstanced && ResourceManager.TextDatabase != null && AppClient.IsApiStartDone, 30);
		EngineSingleton<CriAudioManager>.Instance.SetAtomMaster(New<CriAtom>());
		var fade = New<FadeController>();
		fade.FadeAnim = fade.gameObject.AddComponent<Animator>();
		fade.AnimNames = Enum.GetNames(typeof(FadeController.EState));
		EngineSingleton<UIManager>.Instance.FadePrefab = fade.gameObject;
		EngineSingleton<UIManager>.Instance.InitializeUIPrefabs();
		ResourceManager.IsReadyToSetupMaster = true;
		Harness.RunUntil(() => ResourceManager.IsMasterDataReady, 30);
		AppClient.SavePlayerName("Tester");
		AppClient.LoadPlayerData(ResourceManager.PlayerData);
		Wait(WebApiManager.StartApiRegist());
		Harness.Server.State.Player["tutorial_progress"] = tutorialStep;
		ResourceManager.Instance.StartCoroutine(ResourceManager.Instance.CoSetupPlayerData());
		Harness.RunUntil(() => ResourceManager.IsPlayerDataReady, 30);

		SceneManager.LoadScene("HomeScene");
		HomeScene home = null;
		Harness.RunUntil(() => (home = Object.FindObjectOfType<HomeScene>()) != null);
		home.fade = New<Image>(home.gameObject).transform;
		home.fade.gameObject.SetActive(false);
		home.frameAnim = home.gameObject.AddComponent<Animator>();
		if (content != null)
		{
			content(home);
		}
		Harness.RunUntil(() => State(home) == HomeScene.State.Main || State(home) == HomeScene.State.End, 30);
		return home;
	}

	static HomeScene.State State(HomeScene home)
	{
		StateMachine sm = home.GetComponent<StateMachine>();
		return sm != null ? (HomeScene.State)sm.CurrentStateId : HomeScene.State.Setup;
	}

	static T New<T>(GameObject parent = null) where T : Component
	{
		var go = new GameObject(typeof(T).Name);
		if (parent != null)
			go.transform.SetParent(parent.transform, false);
		return go.AddComponent<T>();
	}

	static void Wait(WebApiManager.ApiBase api)
	{
		Harness.RunUntil(() => api.IsDone, 30);
		Assert.Equal(WebApiStatus.OK, api.StatusCode);
	}

	static void Run(MonoBehaviour host, IEnumerator co)
	{
		bool done = false;
		host.StartCoroutine(Then(co, () => done = true));
		Harness.RunUntil(() => done, 30);
	}

	static IEnumerator Then(IEnumerator co, Action end)
	{
		yield return co;
		end();
	}

	static int ServerInt(string key)
	{
		return (int)Harness.Server.State.Player[key];
	}

	[Fact]
	public void EntryShowsMansionAndTheDaysLoginBonus()	// home entry, J38
	{
		HomeScene home = EnterHome(content: h => LoginBonusPrefab(h));

		Assert.Equal(PageId.Mansion, home.CurrentId);
		Assert.Equal(HomeScene.State.Main, State(home));
		// the date API's login bonus is shown once with the dates of the server's table, then taken off the pending list
		LoginBonusWindow window = null;
		Harness.RunUntil(() => (window = Object.FindObjectOfType<LoginBonusWindow>()) != null, 30);
		Harness.RunUntil(() => window.dateRange.text != "", 30);
		Assert.Equal("1月1日 0:00～12月31日 23:59", window.dateRange.text);	// op_date 2019-01-01 00:00:00, ed_date 2099-12-31 23:59:59
		Input.FeedTouches(new Touch { phase = TouchPhase.Ended });	// a tap closes it
		Harness.RunUntil(() => window == null, 30);
		Input.FeedTouches();
		Harness.RunUntil(() => AppClient.ReqWebApiDate == AppClient.ReqWebApiDateState.Done
			&& !Array.Exists(AppSettings.tempLoginBonus.LoginBonusState, c => c.pop_up_flag), 30);
	}

	[Fact]
	public void SelectingBattleLeavesForThePuzzle()	// J26 (home side)
	{
		HomeScene home = EnterHome(content: h => New<BattlePrepare>(h.gameObject));
		home.RegisterNextPage(PageId.BattlePrepare);
		Harness.RunUntil(() => home.CurrentId == PageId.BattlePrepare, 30);
		BattlePrepare page = Object.FindObjectOfType<BattlePrepare>();

		page.Selected = PageId.Battle;
		Harness.RunUntil(() => State(home) == HomeScene.State.End, 30);

		Assert.Equal(FadeController.EState.FadeOut, UIManager.FadeController.CurrentState);
	}

	[Fact]
	public void FriendVisitSendsBeneAndCollectsTheVisitEvent()	// J41
	{
		HomeScene home = EnterHome();
		// the interval API reports a friend's visit; the visit event collects it (a bene), once
		Harness.RunUntil(() => ServerInt("bene") >= 1, 30);
		int bene = ServerInt("bene");

		home.visitPlayer = new WebApiManager.VisitPlayer { public_id = 200000001 };
		home.Bene();
		Harness.RunUntil(() => ServerInt("bene") == bene + 1, 30);
	}

	[Fact]
	public void DiamondPurchaseStaysUnpaid()	// J44
	{
		HomeScene home = EnterHome();
		int paid = ResourceManager.PlayerData.PaidDiamonds;

		Run(home, home.OpenPurchaseWindow(0));
		Assert.True(home.IsOpenPurchaseWindow);
		Assert.NotEmpty(home.PurchaseProducts);
		Harness.RunUntil(() => PurchasingManager.IsInitialized, 30);
		Run(home, home.Purchase(home.PurchaseProducts[0].product_id));

		Assert.True(PurchasingManager.IsError);
		Assert.Equal(UnityEngine.Purchasing.PurchaseFailureReason.UserCancelled, PurchasingManager.FailureReason);
		Assert.Equal(0, Harness.Server.State.ThisMonthCharge);
		Assert.Equal(paid, ResourceManager.PlayerData.PaidDiamonds);
		home.ClosePurchaseWindow();
		Assert.False(home.IsOpenPurchaseWindow);
	}

	[Fact]
	public void TutorialStartGoesToTheFirstTutorialBattle()	// J54
	{
		HomeScene home = EnterHome((int)UITutorial.StepId.Start, h => New<UITutorial>(h.gameObject));

		Harness.RunUntil(() => State(home) == HomeScene.State.End, 30);
		Assert.Equal((int)UITutorial.StepId.Battle1, ServerInt("tutorial_progress"));
		Assert.Equal(ResourceManager.GlobalDatabase.GetGlobalSettings().TutorialEnemy1Id, ResourceManager.PlayerData.EnemyID);
		// the battle sets up the whole team: the server's leader and sub, then the other charas
		UIManager.FadeController.FadeAnim.Play("Black");	// the fade out's animation has ended
		PuzzleScene puzzle = null;
		Harness.RunUntil(() => (puzzle = Object.FindObjectOfType<PuzzleScene>()) != null && puzzle.PuzzleStage != null, 30);
		ulong[] team = Array.ConvertAll(puzzle.PuzzleStage.CharaList, c => c.Chara.Id);
		Assert.Equal((ulong)Harness.Server.State.Data["u_unit_set"]["leader_unit_id"], team[0]);
		Assert.Equal((ulong)Harness.Server.State.Data["u_unit_set"]["sub_unit_id"], team[1]);
		Assert.DoesNotContain(0ul, team);
	}

	[Fact]
	public void SetupSavesTheChangedTeam()	// J16
	{
		HomeScene home = EnterHome(content: h => {
			h.uiFooter = New<UIFooter>(h.gameObject);
			h.uiFooter.charachangeButton = new GameObject("CharaChange");
			h.uiFooter.favoriteButton = new GameObject("Favorite");
			h.uiFooter.beneObject = New<Animator>(h.uiFooter.gameObject).gameObject;
			New<Button>(h.uiFooter.beneObject);
			var select = New<CharacterSelect>(h.gameObject);
			select.chrSimple = new[] { New<CharacterSimple>(select.gameObject), New<CharacterSimple>(select.gameObject) };
		});
		var player = ResourceManager.PlayerData;
		ulong leader = player.LeaderCharaID, sub = player.SubCharaID;
		home.RegisterNextPage(PageId.CharacterSelect);
		Harness.RunUntil(() => home.CurrentId == PageId.CharacterSelect && !HomeScene.TransitionCtl.IsFadeActive, 30);
		PlayerHost.RunFrames(2);
		var page = Object.FindObjectOfType<CharacterSelect>();
		// leader and sub swapped on the page
		page.StartCoroutine(page.Leader.Setup(page, sub));
		page.StartCoroutine(page.Sub.Setup(page, leader));

		home.OnClicked(HomeScene.ButtonId.Setup);

		Harness.RunUntil(() => (ulong)Harness.Server.State.Data["u_unit_set"]["leader_unit_id"] == sub, 30);
		Assert.Equal(leader, (ulong)Harness.Server.State.Data["u_unit_set"]["sub_unit_id"]);
		Assert.Equal(sub, player.LeaderCharaID);
		Harness.RunUntil(() => home.CurrentId == PageId.Mansion, 30);
	}

	[Fact]
	public void TransferCodeIsPublished()	// J48
	{
		EnterHome();
		var window = New<TransferCodeWindow>();
		var w = new GameObject("Window");
		w.transform.SetParent(new GameObject("Root").transform, false);
		w.transform.parent.SetParent(window.transform, false);
		var issue = new GameObject("Issue");
		issue.transform.SetParent(w.transform, false);
		var publish = New<Button>(issue);
		New<Button>(issue);
		var codes = new GameObject("IDPassword");
		codes.transform.SetParent(w.transform, false);
		New<TMPro.TMP_InputField>(New<Image>(codes).gameObject).transform.parent.name = "ID";
		var password = New<TMPro.TMP_InputField>(New<Image>(codes).gameObject);
		password.transform.parent.name = "Password";
		PlayerHost.Step();

		publish.onClick.Invoke();

		Harness.RunUntil(() => !string.IsNullOrEmpty(password.text), 30);
		Assert.Equal(Harness.Server.State.TransferCode, WebApiManager.TransferCode);
		Assert.Equal(WebApiManager.TransferCode, password.text);
	}

	[Fact]
	public void BattleEndReturnsToTheResultPage()	// J29 (home side)
	{
		HomeScene home = EnterHome();
		home.LoadLevel("PuzzleScene");
		PuzzleScene puzzle = null;
		Harness.RunUntil(() => (puzzle = Object.FindObjectOfType<PuzzleScene>()) != null);

		puzzle.LoadLevel("HomeScene");
		ResourceManager.PlayerData.SetBattleResult(new BattleResultData { IsVictory = true, Score = 1000 });
		Harness.RunUntil(() => (home = Object.FindObjectOfType<HomeScene>()) != null);
		home.fade = New<Image>(home.gameObject).transform;
		home.frameAnim = home.gameObject.AddComponent<Animator>();
		Harness.RunUntil(() => State(home) == HomeScene.State.Main, 30);

		Assert.Equal(PageId.BattleResult, home.CurrentId);
	}

	[Fact]
	public void LevelTicketRaisesTheUnit()	// J18
	{
		EnterHome();
		UnitInfo unit = ResourceManager.CharacterDatabase.GetUnitData(ResourceManager.PlayerData.LeaderCharaID);
		ulong exp = unit.variant.Exp;
		var up = New<LevelTicketUp>();
		up.levelNum = New<TMPro.TextMeshProUGUI>(up.gameObject);
		up.powerNum = New<TMPro.TextMeshProUGUI>(up.gameObject);
		up.expGauge = new GameObject("Gauge", typeof(RectTransform)).AddComponent<CommonGauge>();
		up.anim = up.gameObject.AddComponent<Animator>();
		up.levelupAnim = New<Animator>(up.gameObject);
		up.maxupRoot = new GameObject("MaxUp");
		up.maxupText = New<TMPro.TextMeshProUGUI>(up.maxupRoot);
		PlayerHost.Step();

		up.Open(unit, 1);

		Harness.RunUntil(() => up == null, 30);
		Assert.Equal(0, ServerInt("level_ticket"));
		Assert.True(ResourceManager.CharacterDatabase.GetUnitData(unit.Id).variant.Exp > exp);
	}

	[Fact]
	public void PremiumRoomFurnitureIsSaved()	// J13 (decorate)
	{
		EnterHome();
		var change = New<FurnitureChange>();

		change.SavePremiumFurnitures(1, new[] { 200001 });

		Harness.RunUntil(() => ((Newtonsoft.Json.Linq.JArray)Harness.Server.State.Data["u_prm_room_item"]).Count == 1, 30);
		Assert.Equal(200001, (int)Harness.Server.State.Data["u_prm_room_item"][0]["prm_item_id"]);
	}

	/// <summary>A UI prefab of the scene's list (as the editor fills it), kept under an inactive holder as an asset is.</summary>
	static T UiPrefab<T>(SceneBase scene) where T : Component
	{
		var holder = new GameObject("Prefabs");
		holder.SetActive(false);
		T prefab = New<T>(holder);
		var map = (System.Collections.Generic.Dictionary<string, SceneBase.ScenePrefab>)typeof(SceneBase)
			.GetField("uiPrefabMap", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(scene);
		map[prefab.name] = new SceneBase.ScenePrefab(prefab.gameObject, false);
		return prefab;
	}

	/// <summary>The login bonus window of the scene's UI prefabs, with the parts its layout holds.</summary>
	static LoginBonusWindow LoginBonusPrefab(HomeScene home)
	{
		home.gachaTicketSprites = new Sprite[0];
		var w = UiPrefab<LoginBonusWindow>(home);
		w.anim = w.gameObject.AddComponent<Animator>();
		w.buttons = new Button[0];
		w.modelRoot = new Transform[0];
		Func<int, Transform[]> roots = n => {
			var row = New<Image>(w.gameObject);
			return Array.ConvertAll(new int[n], i => New<Image>(row.gameObject).transform);
		};
		w.iconRoot1 = roots(1); w.iconRoot4 = roots(4); w.iconRoot7 = roots(7); w.iconRoot12 = roots(12);
		w.dateRange = New<TMPro.TextMeshProUGUI>(w.gameObject);
		w.dateRange.text = "";
		var icon = New<LoginBonusIcon>(w.transform.parent.gameObject);
		icon.itemIcon = New<Image>(icon.gameObject);
		icon.itemNum = New<TMPro.TextMeshProUGUI>(icon.gameObject);
		icon.dayText = New<TMPro.TextMeshProUGUI>(icon.gameObject);
		icon.getTag = New<Image>(icon.gameObject).gameObject;
		icon.anim = icon.gameObject.AddComponent<Animator>();
		w.iconObj = icon.gameObject;
		return w;
	}

	static Button[] Buttons(GameObject parent, int n)
	{
		var buttons = new Button[n];
		for (int i = 0; i < n; i++)
			buttons[i] = New<Button>(New<Image>(parent).gameObject);
		return buttons;
	}

	[Fact]
	public void BattleButtonOpensMissionSelectAndDecideGoesToPrepare()	// J25
	{
		HomeScene home = EnterHome(content: h => New<BattlePrepare>(h.gameObject));
		var w = UiPrefab<StoryCardWindow>(home);
		w.cardRoot = New<Image>(w.gameObject).transform;
		var card = New<StoryCardCard>(w.transform.parent.gameObject);
		card.anim = card.gameObject.AddComponent<Animator>();
		card.bgImage = New<Image>(card.gameObject);
		card.lockedText = New<TMPro.TextMeshProUGUI>(card.gameObject);
		card.lockedTextObj = card.lockedText.gameObject;
		w.cardObj = card.gameObject;
		w.button = Buttons(w.gameObject, 4);
		w.arrowButton = new[] { New<ButtonEx>(w.gameObject), New<ButtonEx>(w.gameObject) };
		w.rootAnim = w.gameObject.AddComponent<Animator>();
		w.challengeButtonSprite = new Sprite[2];
		w.challengeButtonImage = New<Image>(w.gameObject);

		home.OnClickedButton((int)HomeScene.ButtonId.Battle);

		Assert.True(home.IsOpenStoryCardWindow);
		StoryCardWindow window = Object.FindObjectsOfType<StoryCardWindow>()[0];
		Harness.RunUntil(() => window.IsReady && window.IsOpened, 30);
		window.button[1].onClick.Invoke();	// decide
		Harness.RunUntil(() => home.CurrentId == PageId.BattlePrepare, 30);
		Assert.False(home.IsOpenStoryCardWindow);
	}

	[Fact]
	public void FavouriteButtonMakesTheRoomOwnerFavourite()	// J21
	{
		HomeScene home = EnterHome();
		var mansion = New<Mansion>();
		var room = New<Mansion3d.MansionRoom>();
		room.OwnerId = ResourceManager.PlayerData.SubCharaID;
		typeof(Mansion).GetProperty("Current").SetValue(mansion, room);	// zoomed into the room
		typeof(HomeScene).GetProperty("MansionUI").SetValue(home, mansion);

		home.OnClickedButton((int)HomeScene.ButtonId.Favorite);

		Harness.RunUntil(() => ResourceManager.PlayerData.FavoriteCharaID == room.OwnerId, 30);
		Assert.Equal(room.OwnerId, (ulong)Harness.Server.State.Data["u_unit_favorite"]["unit_id"]);
	}

	[Fact]
	public void HeaderButtonsOpenPresentBoxAndTreasureBox()	// J34, J35
	{
		HomeScene home = EnterHome();
		var present = UiPrefab<PresentBoxWindow>(home);
		present.anim = present.gameObject.AddComponent<Animator>();
		present.bannerRoot = New<Image>(present.gameObject).transform;
		present.bannerPrefab = New<Image>(present.transform.parent.gameObject).gameObject;
		present.bannerPrefab.AddComponent<ItemListBanner>();
		present.textCenter = New<TMPro.TextMeshProUGUI>(present.gameObject);
		present.buttons = Buttons(present.gameObject, 3);
		var box = UiPrefab<TreasureBoxOpenWindow>(home);
		box.anim = box.gameObject.AddComponent<Animator>();
		box.buttons = Buttons(box.gameObject, 1);
		var held = Array.Find(AppClient.GetPlayerTreasureBoxAll(), c => c.treasure_box_num > 0);

		home.OnClickedButton((int)HomeScene.ButtonId.Present);
		Harness.RunUntil(() => PresentBoxWindow.Instance != null && AppClient.PresentBox.Count == WebApiManager.PresentBoxCount, 30);
		Assert.True(home.IsSubWindow);
		PresentBoxWindow.Instance.buttons[0].onClick.Invoke();	// close
		Harness.RunUntil(() => PresentBoxWindow.Instance == null, 30);

		home.OnClickedButton((int)HomeScene.ButtonId.TreasureBox);
		Harness.RunUntil(() => AppClient.GetPlayerTreasureBox((TreasureBoxId)held.treasure_box_id).treasure_box_num == 0, 30);
		Assert.Equal(0, (int)((Newtonsoft.Json.Linq.JArray)Harness.Server.State.Data["u_treasure_box"])[0]["treasure_box_num"]);
	}

	[Fact]
	public void PageSwitchOpensItsSpotTutorialInTheCommonDialog()	// J52
	{
		HomeScene home = EnterHome(content: h => New<FriendList>(h.gameObject));
		var dialog = New<CommonDialog>(UiPrefab<Canvas>(home).gameObject);
		dialog.gameObject.AddComponent<Canvas>();
		dialog.titleText = New<TMPro.TextMeshProUGUI>(dialog.gameObject);
		dialog.descText = New<TMPro.TextMeshProUGUI>(dialog.gameObject);
		dialog.buttonRoot = new[] { New<Image>(dialog.gameObject).transform, New<Image>(dialog.gameObject).transform };
		dialog.button = Buttons(dialog.gameObject, 6);
		EngineSingleton<UIManager>.Instance.commonDialogPrefab = dialog.gameObject;

		home.RegisterNextPage(PageId.FriendList);

		Harness.RunUntil(() => home.IsActiveHelp, 30);
		Assert.Equal(ResourceManager.TextDatabase.GetCommonText("SpotTutorialFollowList"),
			Object.FindObjectOfType<FriendList>().GetComponentInChildren<CommonDialog>().descText.text);
		Harness.RunUntil(() => (uint)Harness.Server.State.Player["tutorial_spot"] == 1U << (int)SpotTutorial.Id.FollowList, 30);
	}
}
