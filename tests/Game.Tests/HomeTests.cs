/*
 * End-to-end xUnit checks of the home scene, run one at a time against the local game server that
 * Harness starts. Each test boots the game through EnterHome: it registers a player, loads the
 * player data and enters the home scene, then drives one feature through the handler a screen
 * would call. It asserts on both the client's data and the server's State. Scene objects that the
 * editor would normally wire are built in code with New, UiPrefab and the builder helpers, and
 * reflection sets private fields and properties that have no public setter. Every wait goes
 * through Harness.RunUntil, which steps frames until a condition holds or fails the test after its
 * time limit.
 */
using System;
using System.Collections;
using System.Linq;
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
		// The connecting icon is turned off and the interval and date requests are reset before
		// booting, so no call left over from an earlier test runs first.
		WebApiManager.DisableConnectingIcon = true;
		AppClient.ReqWebApiInterval = 0;
		AppClient.ReqWebApiDate = AppClient.ReqWebApiDateState.None;
		Harness.Boot();
		// Boot loads only the title scene. This waits up to 30 s until the AppClient singleton
		// exists, text data is loaded and the start API has finished.
		Harness.RunUntil(() => EngineSingleton<AppClient>.IsInstanced && ResourceManager.TextDatabase != null && AppClient.IsApiStartDone, 30);
		// The audio manager, fade controller and UI prefabs get minimal objects here. The fade
		// controller's Animator and its state names are taken from FadeController.EState, so every
		// fade state has a name.
		EngineSingleton<CriAudioManager>.Instance.SetAtomMaster(New<CriAtom>());
		var fade = New<FadeController>();
		fade.FadeAnim = fade.gameObject.AddComponent<Animator>();
		fade.AnimNames = Enum.GetNames(typeof(FadeController.EState));
		EngineSingleton<UIManager>.Instance.FadePrefab = fade.gameObject;
		EngineSingleton<UIManager>.Instance.InitializeUIPrefabs();
		// Master data setup is held back until this flag is raised, then the test waits for it to
		// finish before it registers a player.
		ResourceManager.IsReadyToSetupMaster = true;
		Harness.RunUntil(() => ResourceManager.IsMasterDataReady, 30);
		AppClient.SavePlayerName("Tester");
		AppClient.LoadPlayerData(ResourceManager.PlayerData);
		// Registration must succeed: Wait fails the test unless the status is OK.
		Wait(WebApiManager.StartApiRegist());
		// The tutorial step is written to the server after registration and before
		// CoSetupPlayerData, so the player data load that follows brings this step to the client.
		Harness.Server.State.Player["tutorial_progress"] = tutorialStep;
		ResourceManager.Instance.StartCoroutine(ResourceManager.Instance.CoSetupPlayerData());
		Harness.RunUntil(() => ResourceManager.IsPlayerDataReady, 30);

		SceneManager.LoadScene("HomeScene");
		HomeScene home = null;
		Harness.RunUntil(() => (home = Object.FindObjectOfType<HomeScene>()) != null);
		// The scene's fade target and frame animator are filled with bare objects. The fade image
		// starts inactive.
		home.fade = New<Image>(home.gameObject).transform;
		home.fade.gameObject.SetActive(false);
		home.frameAnim = home.gameObject.AddComponent<Animator>();
		// The content callback runs before the wait for Main. Pages and prefabs a test adds are
		// therefore in place while the scene still sets itself up.
		if (content != null)
		{
			content(home);
		}
		// The wait accepts End as well as Main, because a tutorial start leaves the home scene
		// without reaching Main.
		Harness.RunUntil(() => State(home) == HomeScene.State.Main || State(home) == HomeScene.State.End, 30);
		return home;
	}

	static HomeScene.State State(HomeScene home)
	{
		StateMachine sm = home.GetComponent<StateMachine>();
		// Before the scene has added its StateMachine, the state reads as Setup.
		return sm != null ? (HomeScene.State)sm.CurrentStateId : HomeScene.State.Setup;
	}

	static T New<T>(GameObject parent = null) where T : Component
	{
		// The new GameObject is named after the component type; UiPrefab relies on that name as
		// its map key. It is parented with worldPositionStays false.
		var go = new GameObject(typeof(T).Name);
		if (parent != null)
			go.transform.SetParent(parent.transform, false);
		return go.AddComponent<T>();
	}

	static void Wait(WebApiManager.ApiBase api)
	{
		// Waits up to 30 s for the call to finish, then fails unless its status is OK. Tests that
		// expect an error wait on IsDone themselves instead.
		Harness.RunUntil(() => api.IsDone, 30);
		Assert.Equal(WebApiStatus.OK, api.StatusCode);
	}

	static void Run(MonoBehaviour host, IEnumerator co)
	{
		bool done = false;
		// Then sets the flag only after the wrapped coroutine has run to its end, so Run blocks,
		// stepping frames, until the whole coroutine is done.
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
		// The server keeps player values as JSON tokens, and this casts the named one to int.
		return (int)Harness.Server.State.Player[key];
	}

	[Fact]
	public void EntryShowsMansionAndTheDaysLoginBonus()	// home entry
	{
		HomeScene home = EnterHome(content: h => LoginBonusPrefab(h));

		Assert.Equal(PageId.Mansion, home.CurrentId);
		Assert.Equal(HomeScene.State.Main, State(home));
		// the date API's login bonus is shown once with the dates of the server's table, then taken off the pending list
		LoginBonusWindow window = null;
		Harness.RunUntil(() => (window = Object.FindObjectOfType<LoginBonusWindow>()) != null, 30);
		Harness.RunUntil(() => window.dateRange.text != "", 30);
		// The window fills dateRange only once it has set itself up, which is why the test first
		// waits for the text to be non-empty.
		Assert.Equal("1月1日 0:00～12月31日 23:59", window.dateRange.text);	// op_date 2019-01-01 00:00:00, ed_date 2099-12-31 23:59:59
		// One ended touch is fed to close the window; the empty FeedTouches call after it clears
		// the feed so the tap does not repeat.
		Input.FeedTouches(new Touch { phase = TouchPhase.Ended });	// a tap closes it
		Harness.RunUntil(() => window == null, 30);
		Input.FeedTouches();
		// The bonus counts as handled once the date request is Done and no login bonus entry still
		// has pop_up_flag set.
		Harness.RunUntil(() => AppClient.ReqWebApiDate == AppClient.ReqWebApiDateState.Done
			&& !Array.Exists(AppSettings.tempLoginBonus.LoginBonusState, c => c.pop_up_flag), 30);
	}

	[Fact]
	public void SelectingBattleLeavesForThePuzzle()
	{
		HomeScene home = EnterHome(content: h => New<BattlePrepare>(h.gameObject));
		home.RegisterNextPage(PageId.BattlePrepare);
		Harness.RunUntil(() => home.CurrentId == PageId.BattlePrepare, 30);
		BattlePrepare page = Object.FindObjectOfType<BattlePrepare>();

		// Setting Selected to Battle is what the page's battle choice leaves. The home scene
		// answers by moving to End, with the fade controller in FadeOut.
		page.Selected = PageId.Battle;
		Harness.RunUntil(() => State(home) == HomeScene.State.End, 30);

		Assert.Equal(FadeController.EState.FadeOut, UIManager.FadeController.CurrentState);
	}

	[Fact]
	public void FriendVisitSendsBeneAndCollectsTheVisitEvent()
	{
		HomeScene home = EnterHome();
		// no friend has visited: the interval API reports none and nothing is collected
		Harness.RunUntil(() => Array.Exists(Harness.Server.Calls.ToArray(), c => c == "base/interval") && AppClient.ReqWebApiInterval == 0, 30);
		PlayerHost.RunFrames(30);
		Assert.Equal(0, ServerInt("bene"));
		// a friend's visit is pending: the next interval reports it and the home collects it (a bene), once
		Harness.Server.State.PendingVisit = 200000001;
		AppClient.ReqWebApiInterval = 1;
		Harness.RunUntil(() => ServerInt("bene") == 1 && Harness.Server.State.PendingVisit == 0, 30);
		// A second interval is run on purpose: exactly one visit/event call on the server shows
		// the same visit was not collected twice.
		AppClient.ReqWebApiInterval = 1;
		Harness.RunUntil(() => AppClient.ReqWebApiInterval == 0, 30);
		PlayerHost.RunFrames(30);
		Assert.Single(Harness.Server.Calls, c => c == "visit/event");
		int bene = ServerInt("bene");

		// A direct Bene to a named visitor raises the server's bene count by exactly one over the
		// value read just before.
		home.visitPlayer = new WebApiManager.VisitPlayer { public_id = 200000001 };
		home.Bene();
		Harness.RunUntil(() => ServerInt("bene") == bene + 1, 30);
	}

	[Fact]
	public void DiamondPurchaseStaysUnpaid()
	{
		HomeScene home = EnterHome();
		int paid = ResourceManager.PlayerData.PaidDiamonds;

		Run(home, home.OpenPurchaseWindow(0));
		Assert.True(home.IsOpenPurchaseWindow);
		Assert.NotEmpty(home.PurchaseProducts);
		Harness.RunUntil(() => PurchasingManager.IsInitialized, 30);
		// The purchase of the first listed product is expected to end with UserCancelled, so
		// neither the server's monthly charge nor the paid diamonds change.
		Run(home, home.Purchase(home.PurchaseProducts[0].product_id));

		Assert.True(PurchasingManager.IsError);
		Assert.Equal(UnityEngine.Purchasing.PurchaseFailureReason.UserCancelled, PurchasingManager.FailureReason);
		Assert.Equal(0, Harness.Server.State.ThisMonthCharge);
		Assert.Equal(paid, ResourceManager.PlayerData.PaidDiamonds);
		home.ClosePurchaseWindow();
		Assert.False(home.IsOpenPurchaseWindow);
	}

	[Fact]
	public void TutorialStartGoesToTheFirstTutorialBattle()
	{
		HomeScene home = EnterHome((int)UITutorial.StepId.Start, h => New<UITutorial>(h.gameObject));

		// At StepId.Start the home scene ends on its own. The server's tutorial_progress becomes
		// Battle1, and the chosen enemy is the global settings' first tutorial enemy.
		Harness.RunUntil(() => State(home) == HomeScene.State.End, 30);
		Assert.Equal((int)UITutorial.StepId.Battle1, ServerInt("tutorial_progress"));
		Assert.Equal(ResourceManager.GlobalDatabase.GetGlobalSettings().TutorialEnemy1Id, ResourceManager.PlayerData.EnemyID);
		// the tutorial battles have enemies of their own: story card 2's battles are not tutorial battles
		var stage = new StageInfo();
		// StageInfo is checked against two enemies: the tutorial enemy must count as tutorial, and
		// the enemy of story card 2's first mission must not.
		stage.Setup(ResourceManager.CharacterDatabase.GetEnemyData(ResourceManager.PlayerData.EnemyID), 1);
		Assert.True(stage.IsTutorial);
		stage.Setup(ResourceManager.CharacterDatabase.GetEnemyData(ResourceManager.StoryCardDatabase.GetCardById(2).MissionIds[0].EnemyId), 3);
		Assert.False(stage.IsTutorial);
		// the battle sets up the whole team: the server's leader and sub, then the other charas
		UIManager.FadeController.FadeAnim.Play("Black");	// the fade out's animation has ended
		PuzzleScene puzzle = null;
		Harness.RunUntil(() => (puzzle = Object.FindObjectOfType<PuzzleScene>()) != null && puzzle.PuzzleStage != null, 30);
		// The team's ids in CharaList order must start with the server's leader and then its sub,
		// and no slot may hold id 0.
		ulong[] team = Array.ConvertAll(puzzle.PuzzleStage.CharaList, c => c.Chara.Id);
		Assert.Equal((ulong)Harness.Server.State.Data["u_unit_set"]["leader_unit_id"], team[0]);
		Assert.Equal((ulong)Harness.Server.State.Data["u_unit_set"]["sub_unit_id"], team[1]);
		Assert.DoesNotContain(0ul, team);
	}

	[Fact]
	public void SetupSavesTheChangedTeam()
	{
		// The footer and the CharacterSelect page get the parts their code reads: two buttons, a
		// bene object with an Animator and a Button, and two CharacterSimple slots.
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
		// The wait also requires the page transition's fade to be inactive, and two more frames
		// run before the page is used.
		Harness.RunUntil(() => home.CurrentId == PageId.CharacterSelect && !HomeScene.TransitionCtl.IsFadeActive, 30);
		PlayerHost.RunFrames(2);
		var page = Object.FindObjectOfType<CharacterSelect>();
		// leader and sub swapped on the page
		page.StartCoroutine(page.Leader.Setup(page, sub));
		page.StartCoroutine(page.Sub.Setup(page, leader));

		home.OnClicked(HomeScene.ButtonId.Setup);

		// The Setup click must reach the server: the leader becomes the old sub and the sub the
		// old leader. The client's leader follows, and the scene returns to the mansion page.
		Harness.RunUntil(() => (ulong)Harness.Server.State.Data["u_unit_set"]["leader_unit_id"] == sub, 30);
		Assert.Equal(leader, (ulong)Harness.Server.State.Data["u_unit_set"]["sub_unit_id"]);
		Assert.Equal(sub, player.LeaderCharaID);
		Harness.RunUntil(() => home.CurrentId == PageId.Mansion, 30);
	}

	[Fact]
	public void TransferCodeIsPublished()
	{
		EnterHome();
		var window = New<TransferCodeWindow>();
		var w = new GameObject("Window");
		// The window's hierarchy is built as window, Root, Window, then Issue with two buttons and
		// IDPassword with ID and Password. Each input field sits under an Image object whose name
		// is set.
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
		// One host step lets Unity run the new components' startup before the publish button is
		// clicked.
		PlayerHost.Step();

		publish.onClick.Invoke();

		// Publishing is complete once the password field is filled. Both the client's TransferCode
		// and the field text must equal the code the server issued.
		Harness.RunUntil(() => !string.IsNullOrEmpty(password.text), 30);
		Assert.Equal(Harness.Server.State.TransferCode, WebApiManager.TransferCode);
		Assert.Equal(WebApiManager.TransferCode, password.text);
	}

	[Fact]
	public void PaymentLawPagesOpenInTheWebView()
	{
		HomeScene home = EnterHome();
		// The web view window is registered as a scene UI prefab with its title, animator, an
		// empty button list and a WebView child. The Other page gets a FundSettlement row holding
		// a Button named Button.
		var web = UiPrefab<WebViewWindow>(home);
		web.titleText = New<TMPro.TextMeshProUGUI>(web.gameObject);
		web.anim = web.gameObject.AddComponent<Animator>();
		web.button = new Button[0];
		New<WebView>(web.gameObject);
		var other = New<Other>();
		other.labels = new TMPro.TextMeshProUGUI[0];
		var row = new GameObject("FundSettlement");
		row.transform.SetParent(other.transform, false);
		var button = New<Button>(row);
		button.name = "Button";
		New<TMPro.TextMeshProUGUI>(button.gameObject);
		PlayerHost.Step();

		button.onClick.Invoke();

		WebView view = null;
		// The click must open a WebView on PaymentServicesActURL. Both law page URLs are then
		// fetched directly and must answer 200.
		Harness.RunUntil(() => (view = Object.FindObjectOfType<WebView>()) != null && view.IsOpen);
		Assert.Equal(Other.PaymentServicesActURL, view.Url);
		Assert.Equal(200, Harness.Status(view.Url));
		Assert.Equal(200, Harness.Status(Other.SpecifiedCommercialTransactionsActURL));
	}

	[Fact]
	public void BattleEndReturnsToTheResultPage()
	{
		HomeScene home = EnterHome();
		home.LoadLevel("PuzzleScene");
		PuzzleScene puzzle = null;
		Harness.RunUntil(() => (puzzle = Object.FindObjectOfType<PuzzleScene>()) != null);

		puzzle.LoadLevel("HomeScene");
		// The battle result is stored after the scene load is requested and before the new home
		// scene is found, so the new scene can already see it.
		ResourceManager.PlayerData.SetBattleResult(new BattleResultData { IsVictory = true, Score = 1000 });
		Harness.RunUntil(() => (home = Object.FindObjectOfType<HomeScene>()) != null);
		home.fade = New<Image>(home.gameObject).transform;
		home.frameAnim = home.gameObject.AddComponent<Animator>();
		// The new home scene gets its fade and frame animator again, and must reach Main on the
		// BattleResult page.
		Harness.RunUntil(() => State(home) == HomeScene.State.Main, 30);

		Assert.Equal(PageId.BattleResult, home.CurrentId);
	}

	[Fact]
	public void LevelTicketRaisesTheUnit()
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

		// The window is gone once Unity's null check on it holds. The server's level_ticket must
		// then be 0 and the unit's exp higher than before.
		Harness.RunUntil(() => up == null, 30);
		Assert.Equal(0, ServerInt("level_ticket"));
		Assert.True(ResourceManager.CharacterDatabase.GetUnitData(unit.Id).variant.Exp > exp);
	}

	[Fact]
	public void BattlePrepareOpensAndChargesDiamondBoostsInDiamonds()
	{
		BattlePrepare page = null;
		HomeScene home = EnterHome(content: h => {
			// the page's inspector fields that Start and the start button use
			page = New<BattlePrepare>(h.gameObject);
			page.itemRoot = new GameObject("Items").transform;
			page.itemRoot.SetParent(page.transform, false);
			for (int i = 0; i < 4; i++)
			{
				var item = New<BattlePrepareItem>(page.itemRoot.gameObject);
				item.text = New<Text>(item.gameObject);
				item.icon = New<Image>(item.gameObject);
				item.anim = item.gameObject.AddComponent<Animator>();
			}
			page.iconTicket = new Sprite[4];
			page.textAtkPower = New<TMPro.TextMeshProUGUI>(page.gameObject);
			page.mansionBuff = New<TMPro.TextMeshProUGUI>(page.gameObject);
			page.itemDesc = New<TMPro.TextMeshProUGUI>(page.gameObject);
			page.coindiaText = New<TMPro.TextMeshProUGUI>(page.gameObject);
			page.levelText = new[] { New<Text>(page.gameObject), New<Text>(page.gameObject), New<Text>(page.gameObject) };
			page.bossTag = new GameObject("Boss");
			page.helpButton = New<Button>(page.gameObject);
			page.startAnim = New<Animator>(page.gameObject);
		});
		home.RegisterNextPage(PageId.BattlePrepare);
		Harness.RunUntil(() => home.CurrentId == PageId.BattlePrepare && page.IsReady, 30);
		Assert.False(string.IsNullOrEmpty(page.textAtkPower.text));	// the attack power with the card's bonus units
		// The coin and diamond mode is switched on if it is off, so the boost below is paid with
		// diamonds.
		if (!page.IsCoinDia)
			page.onClickedCoinDia();
		var player = ResourceManager.PlayerData;
		int diamonds = player.TotalDiamonds;

		// Clicking the second item with no ticket buys boost 2 for diamonds. After the start call,
		// the client's diamonds are lower by exactly Boost2PriceDia, and the client's diamond
		// total equals the server's free_dia plus dia.
		page.itemRoot.GetComponentsInChildren<BattlePrepareItem>()[1].OnClicked(false);	// no ticket: paid in diamonds
		page.OnClicked(HomeScene.ButtonId.BattleStart);

		Harness.RunUntil(() => Harness.Server.State.Battle != null && WebApiManager.CreateApiPuzzleStart().IsDone, 30);
		Assert.Equal(diamonds - ResourceManager.GlobalDatabase.GetGlobalSettings().Boost2PriceDia, player.TotalDiamonds);
		Assert.Equal(player.TotalDiamonds, ServerInt("free_dia") + ServerInt("dia"));
		Assert.Equal(player.Coins, ServerInt("coin"));
	}

	[Fact]
	public void BondsEventOfTheDayIsCollectedOnce()
	{
		EnterHome();
		// the day's first date call has another unit visit the leader's room; the interval brings it to the client's rooms,
		// from which the mansion sets the room's event state and Mansion.playAnimIn sends the bonds event
		CharacterRoom room = null;
		// The test waits for room 101 to exist on the client with an event above 0, and checks
		// that its guest is the sub unit.
		Harness.RunUntil(() => (room = AppClient.GetCharacterRoom(101)) != null && room.Event > 0, 30);
		Assert.Equal(ResourceManager.PlayerData.SubCharaID, room.Guest);

		// The server is told to return two tickets of id 1 in its next reply, so after the bonds
		// event the client must hold exactly 2.
		Harness.ServeUnitSkillTickets(2);
		var api = WebApiManager.StartApiBondsEvent(room.Room);
		Wait(api);
		Assert.Equal(2, Harness.UnitSkillTickets());
		MansionExp level = ResourceManager.MansionDatabase.GetMansionExpDataByLevel(1);
		// The reply's mansion exp and coin must equal the talk rewards of mansion level 1, and the
		// server's room must then have bonds_event_id 0.
		Assert.Equal((int)level.TalkExp, api.ResponseData.mansion_exp);
		Assert.Equal(level.TalkCoin, api.ResponseData.coin);
		Assert.Equal(0, (int)Harness.Server.State.Data["u_room"][0]["bonds_event_id"]);
		// collected: the room has no event to collect again
		api = WebApiManager.StartApiBondsEvent(room.Room);
		Harness.RunUntil(() => api.IsDone, 30);
		Assert.Equal(WebApiStatus.BondsException, api.StatusCode);
	}

	[Fact]
	public void FurnitureIsPaidAsTheShopPricesItAndGivesItsExp()
	{
		EnterHome();
		Harness.Server.State.Player["shopping_point"] = 2000;
		int coin = ServerInt("coin");

		// what FurnitureShop.saveItemPurchase sends, one item at a time; the reply's exp is the gain the shop shows and adds
		foreach (int id in new[] { 1001, 2001 })
		{
			// The items are bought one at a time, and each reply's mansion_exp must equal that
			// item's MansionExp.
			var api = WebApiManager.StartApiItemPurchase(new[] { id });
			Wait(api);
			Assert.Equal(ResourceManager.ItemDatabase.GetInfo(id).MansionExp, api.ResponseData.mansion_exp);
		}
		// The server's points drop by the sum of both items' first price. For example, prices of
		// 300 and 500 would leave 2000 - 800 = 1200. The client's ShoppingPoint must match, and
		// coins must not change.
		int price = ResourceManager.ItemDatabase.GetInfo(1001).Price[0] + ResourceManager.ItemDatabase.GetInfo(2001).Price[0];
		Assert.Equal(2000 - price, ServerInt("shopping_point"));
		Assert.Equal(ServerInt("shopping_point"), ResourceManager.PlayerData.ShoppingPoint);
		Assert.Equal(coin, ServerInt("coin"));
	}

	[Fact]
	public void LevelUpUnlocksTheLevelsRoomForThePlayerToRelease()
	{
		EnterHome();
		// 190 exp plus item 1001's exp is meant to reach mansion level 2, as the existing comment
		// notes.
		Harness.Server.State.Player["mansion_exp"] = 190;
		Harness.Server.State.Player["shopping_point"] = 500;
		Wait(WebApiManager.StartApiItemPurchase(new[] { 1001 }));	// level 2, whose row names room 102
		// a present's reply loads the rooms as the server keeps them
		Wait(WebApiManager.StartApiBoxGet(new[] { 1UL }));
		Assert.True(AppClient.MansionStatus.IsUnlocked(102));
		Assert.True(AppClient.MansionStatus.IsLocked(103));

		// Room 103 is still locked, so its release must fail with RoomException; room 102
		// releases, and the server marks it is_release.
		var refused = WebApiManager.StartApiRoomRelease(103);
		Harness.RunUntil(() => refused.IsDone, 30);
		Assert.Equal(WebApiStatus.RoomException, refused.StatusCode);
		Wait(WebApiManager.StartApiRoomRelease(102));	// what Mansion.releaseRoom sends
		Assert.True((bool)Harness.Server.State.Data["u_room"].Single(r => (int)r["room_no"] == 102)["is_release"]);
	}

	[Fact]
	public void RoomOwnerChangeReachesTheServer()
	{
		HomeScene home = EnterHome();
		var room = ZoomIntoRoom101(home);
		OpenCharacterChange(home, HomeScene.ButtonId.CharaChange);
		// what picking the sub leaves, beside the room's models
		ulong sub = ResourceManager.PlayerData.SubCharaID;
		// Picking a character is replaced by setting the room's owner and saving it through
		// AppClient, so only the Back click has to send the change.
		room.OwnerId = sub;
		AppClient.SaveCharacterRoom(room.Id, sub);

		home.OnClicked(HomeScene.ButtonId.Back);

		// Back closes the character window, and room 101's unit_id on the server and on the client
		// must both be the sub.
		Harness.RunUntil(() => Object.FindObjectOfType<CharacterChange>() == null, 30);
		Assert.Equal(sub, (ulong)Harness.Server.State.Data["u_room"].Single(r => (int)r["room_no"] == 101)["unit_id"]);
		Assert.Equal(sub, AppClient.GetCharacterRoom(101).Id);
	}

	[Fact]
	public void LivingTogetherSendsTheRoomsGuest()
	{
		HomeScene home = EnterHome();
		var room = ZoomIntoRoom101(home);
		var button = home.livingTogetherButton = New<UILivingTogetherButton>(home.gameObject);
		button.anim = button.gameObject.AddComponent<Animator>();
		button.button = New<Button>(button.gameObject);
		UnitInfo owner = ResourceManager.CharacterDatabase.GetUnitData(room.OwnerId);
		// Owner skill level 5 is the case where the living together button opens the window in
		// guest mode.
		owner.variant.SkillLevel = 5;
		room.UpdateLivingTogetherButton();
		CharacterChange window = OpenCharacterChange(home, HomeScene.ButtonId.LivingTogether);
		Assert.True(window.IsGuestChange);
		// what picking the sub leaves: the room's guest, fixed
		ulong sub = ResourceManager.PlayerData.SubCharaID;
		room.GuestId = sub;
		room.IsFixedGuest = true;
		// The window's private selected index is set by reflection to the sub's position in
		// GetPlayerUnitAll. That is the index a real pick would leave.
		typeof(CharacterChange).GetField("selected", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
			.SetValue(window, Array.IndexOf(AppClient.GetPlayerUnitAll(), sub));

		home.OnClicked(HomeScene.ButtonId.Back);

		Harness.RunUntil(() => window == null, 30);
		Assert.Equal(sub, (ulong)Harness.Server.State.Data["u_room"].Single(r => (int)r["room_no"] == 101)["roommate_unit_id"]);
		// A fresh player load is run to show that the guest set on the server comes back to the
		// client's room 101.
		Run(home, ResourceManager.Instance.CoSetupPlayerData());	// the next player load
		Assert.Equal(sub, Array.Find(AppClient.GetCharacterRooms(), c => c.Room == 101).Guest);
		// an owner below skill level 5: the tap opens nothing and sends nothing
		owner.variant.SkillLevel = 4;
		room.UpdateLivingTogetherButton();
		home.OnClicked(HomeScene.ButtonId.LivingTogether);
		PlayerHost.RunFrames(5);
		Assert.Null(Object.FindObjectOfType<CharacterChange>());
		Assert.Single(Harness.Server.Calls, c => c == "room/roommate");
	}

	/// <summary>The mansion page zoomed into room 101, whose owner is the leader.</summary>
	static Mansion3d.MansionRoom ZoomIntoRoom101(HomeScene home)
	{
		// Mansion.Current and HomeScene.MansionUI are set by reflection, so the scene behaves as
		// if zoomed into room 101, owned by the leader.
		var mansion = New<Mansion>();
		var room = New<Mansion3d.MansionRoom>();
		room.Id = 101;
		room.OwnerId = ResourceManager.PlayerData.LeaderCharaID;
		typeof(Mansion).GetProperty("Current").SetValue(mansion, room);
		typeof(HomeScene).GetProperty("MansionUI").SetValue(home, mansion);
		return room;
	}

	[Fact]
	public void PremiumRoomListOpensTheFurnitureShops()
	{
		HomeScene home = EnterHome(content: h => {
			// Two furniture shops are set up: one as the PremiumRoom page's shopPrefab, and one
			// registered as a scene UI prefab.
			var page = UiPrefab<PremiumRoom>(h);
			page.root = New<Image>(page.gameObject).transform;
			page.shopPrefab = FurnitureShopParts(New<FurnitureShop>(page.transform.parent.gameObject)).gameObject;
			FurnitureShopParts(UiPrefab<FurnitureShop>(h));
		});
		PremiumRoomListPrefab(home);
		var room = ZoomIntoRoom101(home);
		// listed gathers the non-zero item ids of every list panel, inactive ones included, so
		// empty slots do not count.
		Func<FurnitureShop, int[]> listed = w => w.listRoot.GetComponentsInChildren<ItemListPanel>(true).SelectMany(p => p.GetItems()).Where(id => id > 0).ToArray();

		// the furniture shop, for the room the player is in, in shop mode
		PremiumRoomList list = OpenPremiumRoomList(home);
		// The third button opens the furniture shop for the current room. The list must close, the
		// scene must be in shop mode, and every listed id must be a normal item.
		list.buttons[2].onClick.Invoke();
		FurnitureShop shop = null;
		Harness.RunUntil(() => (shop = Object.FindObjectOfType<FurnitureShop>()) != null && listed(shop).Length > 0 && list == null, 30);
		Assert.Same(room, shop.Room);
		Assert.True(home.IsShop);
		Assert.All(listed(shop), id => Assert.Contains(ResourceManager.ItemDatabase.GetItemAll(), i => i.Id == id));
		// a tap on an item the player can pay for goes on to the purchase's confirm window
		AppClient.AppSettings.player.ShoppingPoint = 5000;
		AppClient.LoadPlayerData(ResourceManager.PlayerData);
		shop.SetSelected(listed(shop)[0]);
		Assert.True(shop.IsOpenDialog);
		home.OnClicked(HomeScene.ButtonId.Back);
		PlayerHost.Step();
		Assert.True(shop == null);
		Assert.False(home.IsShop);

		// the premium furniture shop is its page
		list = OpenPremiumRoomList(home);
		// The second button switches to the PremiumShop page, and every id it lists must be a
		// premium item.
		list.buttons[1].onClick.Invoke();
		Harness.RunUntil(() => home.CurrentId == PageId.PremiumShop && (shop = Object.FindObjectOfType<FurnitureShop>()) != null && listed(shop).Length > 0, 30);
		Assert.All(listed(shop), id => Assert.Contains(ResourceManager.ItemDatabase.GetPrmItemAll(), i => i.Id == id));
	}

	/// <summary>A furniture shop with the parts its layout holds: tabs, arrows, scroll bar, premium furniture and the list page.</summary>
	static FurnitureShop FurnitureShopParts(FurnitureShop w)
	{
		// The shop gets two tabs, two arrows, ten premium images and frames, and a list panel with
		// fifteen slots. The panel is placed beside the shop under its inactive holder and used as
		// listAreaPrefab.
		w.listRoot = New<Image>(w.gameObject).transform;
		w.shopButton = new[] { New<Button>(w.gameObject), New<Button>(w.gameObject) };
		w.tabAnim = new[] { New<Animator>(w.gameObject), New<Animator>(w.gameObject) };
		w.arrowButton = new[] { New<ButtonEx>(w.gameObject), New<ButtonEx>(w.gameObject) };
		w.groupText = New<TMPro.TextMeshProUGUI>(w.gameObject);
		w.scrollBar = New<Scrollbar>(w.gameObject);
		w.premiunFurnitureImage = Array.ConvertAll(new int[10], i => New<Image>(w.gameObject));
		w.premiumFurnitureFrame = Array.ConvertAll(new int[10], i => New<Image>(w.gameObject).gameObject);
		var panel = New<ItemListPanel>(w.transform.parent.gameObject);
		panel.trs = Array.ConvertAll(new int[15], i => New<Image>(panel.gameObject).transform);
		panel.cateText = new TMPro.TextMeshProUGUI[0];
		w.listAreaPrefab = panel.gameObject;
		return w;
	}

	/// <summary>The premium room list of the scene's UI prefabs: a row per room, Back, premium shop and furniture shop.</summary>
	static void PremiumRoomListPrefab(HomeScene home)
	{
		var w = UiPrefab<PremiumRoomList>(home);
		w.bannerRoot = New<Image>(w.gameObject).transform;
		w.bannerPrefab = New<Button>(w.transform.parent.gameObject).gameObject;
		// The three buttons are Back, premium shop and furniture shop, in that order, matching the
		// indexes the tests click.
		w.buttons = new[] { New<Button>(w.gameObject), New<Button>(w.gameObject), New<Button>(w.gameObject) };
		w.anim = w.gameObject.AddComponent<Animator>();
	}

	static PremiumRoomList OpenPremiumRoomList(HomeScene home)
	{
		home.OnClicked(HomeScene.ButtonId.PremiumRoom);
		PremiumRoomList list = null;
		Harness.RunUntil(() => (list = Object.FindObjectOfType<PremiumRoomList>()) != null, 30);
		return list;
	}

	/// <summary>The character window of the scene's UI prefabs, opened by its footer button and set up.</summary>
	static CharacterChange OpenCharacterChange(HomeScene home, HomeScene.ButtonId button)
	{
		home.headerCharaName = New<TMPro.TextMeshProUGUI>(home.gameObject);
		var w = UiPrefab<CharacterChange>(home);
		w.listRoot = New<Image>(w.gameObject).transform;
		w.listAreaPrefab = New<CharacterListPanel>(w.transform.parent.gameObject).gameObject;
		w.arrowButton = new[] { New<ButtonEx>(w.gameObject), New<ButtonEx>(w.gameObject) };
		w.premiunFurnitureImage = new Image[0];
		w.enterReservationText = New<TMPro.TextMeshProUGUI>(w.gameObject);
		home.OnClicked(button);
		CharacterChange window = null;
		// The window counts as ready once its flickCtl is set. For EnterReservation it must also
		// have its reserved array.
		Harness.RunUntil(() => (window = Object.FindObjectOfType<CharacterChange>()) != null && window.flickCtl != null && (button != HomeScene.ButtonId.EnterReservation || window.reserved != null), 30);
		return window;
	}

	[Fact]
	public void MansionLevelUpReleasesThePremiumRoomAndItsBondsEvent()
	{
		HomeScene home = EnterHome(content: h => {
			var page = UiPrefab<PremiumRoom>(h);
			page.images = Array.ConvertAll(new int[10], i => New<Image>(New<Image>(page.gameObject).gameObject));	// a furniture image per category
			page.charaRoot = new Transform[0];
			page.uiScreenshotObj = New<Animator>(page.gameObject).gameObject;
			New<Button>(page.uiScreenshotObj);
		});
		PremiumRoomListPrefab(home);
		// a new player has no premium room: its list is empty
		PremiumRoomList list = OpenPremiumRoomList(home);
		// A new player's list has no banner buttons, and Back at index 0 closes it.
		Assert.Empty(list.bannerRoot.GetComponentsInChildren<Button>());
		list.buttons[0].onClick.Invoke();	// Back
		Harness.RunUntil(() => list == null, 30);
		// a purchase short of level 5, whose level row names premium room 1
		Harness.Server.State.Player["mansion_level"] = 4;
		Harness.Server.State.Player["mansion_exp"] = 3190;
		Harness.Server.State.Player["shopping_point"] = 500;

		Wait(WebApiManager.StartApiItemPurchase(new[] { 1001 }));

		Assert.Equal(5, ServerInt("mansion_level"));
		Assert.False(AppClient.GetPremiumRoom(1).is_release);
		// its row releases it, then enters it
		list = OpenPremiumRoomList(home);
		Button row = list.bannerRoot.GetComponentsInChildren<Button>().Single();
		// The first click on the room's row releases it on the client and on the server. The
		// second click, after two frames, closes the list and enters the room.
		row.onClick.Invoke();
		Harness.RunUntil(() => AppClient.GetPremiumRoom(1).is_release, 30);
		Assert.True((bool)Harness.Server.State.Data["u_prm_room"][0]["is_release"]);
		PlayerHost.RunFrames(2);
		row.onClick.Invoke();
		PremiumRoom room = null;
		Harness.RunUntil(() => list == null, 30);
		Harness.RunUntil(() => (room = Object.FindObjectOfType<PremiumRoom>()) != null, 30);
		Harness.RunUntil(() => room.IsReady, 30);
		Assert.Equal(PageId.PremiumRoom, home.CurrentId);
		Assert.Equal(1, room.prm_room_info.prm_room_no);
		// decorated (FurnitureChange's save): the server keeps its furniture
		New<FurnitureChange>().SavePremiumFurnitures(1, new[] { 200001 });
		Harness.RunUntil(() => ((Newtonsoft.Json.Linq.JArray)Harness.Server.State.Data["u_prm_room_item"]).Count == 1, 30);
		Assert.Equal(200001, (int)Harness.Server.State.Data["u_prm_room_item"][0]["prm_item_id"]);

		// the leader reserved in it on the room's character window (EnterReservation, pick, Back)
		CharacterChange window = OpenCharacterChange(home, HomeScene.ButtonId.EnterReservation);
		// Setting reserved[0] is what picking the leader leaves. The server's earlier login day
		// makes the next date call count as a new day, which the test waits for before asking for
		// an interval.
		window.reserved[0] = ResourceManager.PlayerData.LeaderCharaID;	// what the pick leaves, beside the model it loads
		Harness.Server.State.LoginDay = "2000-01-01";	// the next day
		home.OnClicked(HomeScene.ButtonId.Back);
		Harness.RunUntil(() => window == null, 30);
		Assert.Equal(ResourceManager.PlayerData.LeaderCharaID, (ulong)Harness.Server.State.Data["u_prm_room"][0]["unit_id1"]);
		// the day's date call gives it a bonds event, which PremiumRoom.setMansionExp collects once
		Harness.RunUntil(() => Harness.Server.State.LoginDay != "2000-01-01", 30);
		AppClient.ReqWebApiInterval = 1;	// the interval timer's next call
		// After the interval, room 1 carries a bonds event. Collecting it gives level 5's
		// PRMTalkExp, and a second collection fails with PrmBondsException.
		Harness.RunUntil(() => AppClient.GetPremiumRoom(1).prm_bonds_event_id > 0, 30);
		var api = WebApiManager.StartApiPrmBondsEvent(1);
		Wait(api);
		Assert.Equal((int)ResourceManager.MansionDatabase.GetMansionExpDataByLevel(5).PRMTalkExp, api.ResponseData.mansion_exp);
		api = WebApiManager.StartApiPrmBondsEvent(1);
		Harness.RunUntil(() => api.IsDone, 30);
		Assert.Equal(WebApiStatus.PrmBondsException, api.StatusCode);
	}

	[Fact]
	public void SettingsPageTogglesPowerSaving()
	{
		EnterHome();
		// the settings page with a button outside its list, then an ON and an OFF button in each row
		var page = new GameObject("MenuSetting");
		// The page stays inactive while its rows are added, so its components start only once the
		// whole hierarchy exists.
		page.SetActive(false);
		page.AddComponent<MenuSetting>().labels = new TMPro.TextMeshProUGUI[0];
		// Each entry is a row and a button name: "Game.ON" makes a row Game with a Button named
		// ON, and Header holds the single Close button outside the list.
		var buttons = new[] { "Header.Close", "Game.ON", "Game.OFF", "Notification.ON", "Notification.OFF" }.Select(name => {
			var row = new GameObject(name.Split('.')[0]);
			row.transform.SetParent(page.transform, false);
			var button = New<Button>(row);
			button.name = name.Split('.')[1];
			button.gameObject.AddComponent<Animator>();
			return button;
		}).ToArray();
		page.SetActive(true);
		PlayerHost.Step();

		bool saving = AppClient.AppOptions.PowerSaving;
		// Clicking Game's ON button flips PowerSaving. If it was off, it becomes on and the frame
		// rate is 30; if it was on, the frame rate is 60.
		buttons[1].onClick.Invoke();
		Assert.Equal(!saving, AppClient.AppOptions.PowerSaving);
		Assert.Equal(saving ? 60 : 30, AppClient.AppOptions.FrameRate);
	}

	[Fact]
	public void SkillTicketLevelFollowsTheSkillTable()
	{
		EnterHome();
		Harness.Server.State.Player["skill_ticket"] = 3;
		UnitInfo unit = ResourceManager.CharacterDatabase.GetUnitData(ResourceManager.PlayerData.LeaderCharaID);
		var window = new GameObject("SkillTicketWindow");
		window.SetActive(false);
		window.AddComponent<SkillTicketWindow>().skillIcons = new CharacterSkillIcon[0];
		var up = New<SkillTicketUp>();
		up.levelNum = New<TMPro.TextMeshProUGUI>(up.gameObject);
		up.pieceNum = new[] { 0, 1, 2, 3 }.Select(i => New<TMPro.TextMeshProUGUI>(up.gameObject)).ToArray();
		up.expGauge = new GameObject("Gauge", typeof(RectTransform)).AddComponent<CommonGauge>();
		up.anim = up.gameObject.AddComponent<Animator>();
		up.levelupAnim = New<Animator>(up.gameObject);
		PlayerHost.Step();

		// Four tickets of id 1 are served for the reply. Three tickets give 300 skill exp, which
		// passes the 200 step but not the 400 step of the table, so both client and server show
		// skill level 3.
		Harness.ServeUnitSkillTickets(4);
		// 300 exp: level 3 of m_skill_level (100, 200, 400, 800)
		up.Open(window.GetComponent<SkillTicketWindow>(), unit, 3);

		Harness.RunUntil(() => up == null, 30);
		var served = Harness.Server.State.Data["u_unit"].First(u => (ulong)u["unit_id"] == unit.Id);
		Assert.Equal(300, (int)served["skill_exp"]);
		Assert.Equal(3, ResourceManager.CharacterDatabase.GetUnitData(unit.Id).variant.SkillLevel);
		Assert.Equal(3, (int)served["skill_level"]);
		Assert.Equal(4, Harness.UnitSkillTickets());
	}

	[Fact]
	public void UnlockRaisesTheCapToTheNextLevelRow()
	{
		HomeScene home = EnterHome();
		UnitInfo unit = ResourceManager.CharacterDatabase.GetUnitData(ResourceManager.PlayerData.LeaderCharaID);
		int coins = ResourceManager.PlayerData.Coins;
		var w = New<UnlockWindow>();
		w.levelText = new[] { New<TMPro.TextMeshProUGUI>(w.gameObject), New<TMPro.TextMeshProUGUI>(w.gameObject) };
		w.coinText = New<Text>(w.gameObject);
		w.anim = w.gameObject.AddComponent<Animator>();
		New<Button>(w.gameObject).name = "OKButton";
		PlayerHost.Step();
		w.Setup(unit.Id, home.transform);
		// The test waits for the opening animation to finish before it checks that the next cap
		// shown is 11.
		Harness.RunUntil(() => w.anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1, 30);	// opened
		Assert.Equal("11", w.levelText[1].text);

		w.GetComponentInChildren<Button>().onClick.Invoke();

		// The OK click must lower the client's coins. The server's coins must drop by the price
		// shown in coinText, and the unit's max level on both sides must be 11.
		Harness.RunUntil(() => ResourceManager.PlayerData.Coins < coins, 30);
		var served = Harness.Server.State.Data["u_unit"].First(u => (ulong)u["unit_id"] == unit.Id);
		Assert.Equal(11, (int)served["max_release_level"]);
		Assert.Equal(coins - int.Parse(w.coinText.text), ServerInt("coin"));
		Assert.Equal(11, unit.variant.MaxLevel);
	}

	/// <summary>The gacha page, placed in the scene (inactive until shown), with a banner template per gacha type, each with one draw button.</summary>
	static void GachaPage(HomeScene home)
	{
		var go = new GameObject("CharacterGacha");
		go.SetActive(false);
		go.transform.SetParent(home.transform, false);
		var page = go.AddComponent<CharacterGacha>();
		// The test builds five banners named Banner1 to Banner5, one per gacha type in order. Each
		// has a single draw button with a price text, and the page stays inactive until it is
		// shown.
		page.gachaBanner = Enumerable.Range(1, 5).Select(type => {
			var banner = New<UIGachaBanner>(page.gameObject);
			banner.name = "Banner" + type;
			banner.bannerImage = New<RawImage>(banner.gameObject);
			banner.dateText = New<TMPro.TextMeshProUGUI>(banner.gameObject);
			banner.btnBuy = new[] { New<UIGachaButton>(banner.gameObject) };
			banner.btnBuy[0].priceText = New<TMPro.TextMeshProUGUI>(banner.btnBuy[0].gameObject);
			return banner;
		}).ToArray();
	}

	static CharacterGacha OpenGachaPage(HomeScene home)
	{
		home.RegisterNextPage(PageId.CharacterGacha);
		CharacterGacha page = null;
		Harness.RunUntil(() => (page = Object.FindObjectOfType<CharacterGacha>()) != null && page.IsReady, 30);
		return page;
	}

	static WebApiManager.ApiGasha.Response Draw(GachaInfo info, GachaKind kind, int num)
	{
		var api = WebApiManager.StartApiGasha(info, new GachaKindInfo(kind, num));
		Wait(api);
		// what the page does with the reply (CharacterGacha.procGacha)
		ResourceManager.GachaDatabase.UpdateGacha(api.ResponseData.u_gasha);
		if (info.Type == GachaType.Box)
			ResourceManager.GachaDatabase.UpdatePrize(api.ResponseData.u_gasha_box);
		return api.ResponseData;
	}

	[Fact]
	public void GachaListOffersBoxAndStepUp()
	{
		CharacterGacha page = OpenGachaPage(EnterHome(content: GachaPage));

		var shown = page.GetComponentsInChildren<UIGachaBanner>().Where(b => b.gameObject.activeSelf).ToArray();
		// Both the box banner (type 3) and the step-up banner (type 5) must be shown. The step-up
		// banner shows step 1's price of 10, and the box holds 2 prizes in total.
		Assert.Contains(shown, b => b.name.StartsWith("Banner3"));
		var step = shown.Single(b => b.name.StartsWith("Banner5"));
		Assert.Equal("10", step.btnBuy[0].priceText.text);	// the price of step 1
		Assert.Equal("12月31日 23:59まで", step.dateText.text);	// its end date, 2099-12-31 23:59:59
		Assert.Equal(1, ResourceManager.GachaDatabase.GetGacha(5).u_gasha.step);
		Assert.Equal(2, ResourceManager.GachaDatabase.GetPrizeAll(3).Sum(p => p.Remain));

		// the result screen closes after its fade out, then the fade is made ready for the page again
		var result = New<CharacterGachaResult>(page.gameObject);
		result.gameObject.AddComponent<Canvas>();
		PlayerHost.Step();
		// Closing the result screen destroys it, and one step later the page transition is back to
		// none.
		result.Close();
		Harness.RunUntil(() => result == null, 30);
		PlayerHost.Step();
		Assert.True(HomeScene.TransitionCtl.IsNone);
	}

	[Fact]
	public void BoxEmptiesAndStepUpAdvances()
	{
		CharacterGacha page = OpenGachaPage(EnterHome(content: GachaPage));
		var gachas = ResourceManager.GachaDatabase;
		GachaInfo box = gachas.GetGacha(3), step = gachas.GetGacha(5);

		// Two coin draws take the box's 2 remaining prizes to 0. A third draw is refused with
		// GashaException, and the server's coins stay the same.
		Draw(box, GachaKind.Coin, box.Coin);
		Draw(box, GachaKind.Coin, box.Coin);
		Assert.Equal(0, gachas.GetPrizeAll(3).Sum(p => p.Remain));
		int coins = ServerInt("coin");
		var refused = WebApiManager.StartApiGasha(box, new GachaKindInfo(GachaKind.Coin, box.Coin));
		Harness.RunUntil(() => refused.IsDone, 30);
		Assert.Equal(WebApiStatus.GashaException, refused.StatusCode);
		Assert.Equal(coins, ServerInt("coin"));

		// The first draw is at step 1 for 10 diamonds. Resetting the banner moves it to step 2 at
		// 30, and the second draw wraps back to step 1. The server's free_dia becomes 50 - 10 - 30
		// = 10.
		var first = Draw(step, GachaKind.Dia10, step.Dia10);
		page.GetComponentsInChildren<UIGachaBanner>().Single(b => b.name.StartsWith("Banner5") && b.gameObject.activeSelf).Reset();
		Assert.Equal(2, step.u_gasha.step);
		Assert.Equal(30, step.Dia10);
		var second = Draw(step, GachaKind.Dia10, step.Dia10);
		Assert.Equal(1, step.u_gasha.step);
		Assert.Equal(50 - 10 - 30, ServerInt("free_dia"));
		Assert.Contains(second.unit_get_info, u => u.unit_id == 30010000);	// step 2's sure prize
		// 19 draws of two units: duplicates take one to the top of m_skill_level, and no further
		var got = first.unit_get_info.Concat(second.unit_get_info).ToArray();
		// Every unit drawn across both draws must end at skill level 1 to 5, and at least one
		// duplicate must reach 5 with is_level_max set.
		Assert.All(got, u => Assert.InRange(u.after_skill_level, 1, 5));
		Assert.Contains(got, u => u.is_level_max && u.after_skill_level == 5);
	}

	[Fact]
	public void TutorialGachaUnitStaysTheFavourite()
	{
		OpenGachaPage(EnterHome((int)UITutorial.StepId.Gacha, h => {
			New<UITutorial>(h.gameObject);
			GachaPage(h);
			h.uiFooter = New<UIFooter>(h.gameObject);	// the tutorial locks its buttons
			h.uiFooter.charachangeButton = new GameObject("CharaChange");
			h.uiFooter.favoriteButton = new GameObject("Favorite");
			h.uiFooter.beneObject = new GameObject("Bene");
		}));
		GachaInfo info = ResourceManager.GachaDatabase.GetActiveGachaByType(GachaType.Tutorial)[0];
		// The tutorial gacha's button must show a price of 1. The draw, decide and favourite calls
		// are made directly because their prefabs are not built here.
		Assert.Equal("1", Object.FindObjectOfType<UIGachaButton>().priceText.text);	// a draw for one ticket
		// the calls of CharacterGacha.procGacha and GachaCutScene.dispGetInfo (their prefabs are not here)
		var draw = WebApiManager.StartApiTutorialGashaBoxTicket(info.Id, info.Ticket1.Id);
		Wait(draw);
		ulong unit = draw.ResponseData.unit_id;
		Wait(WebApiManager.StartApiTutorialGashaDecide());
		AppClient.LoadPlayerUnitFavorite(unit);
		AppClient.LoadPlayerData(ResourceManager.PlayerData);

		// the next player load
		var player = WebApiManager.StartApiPlayer();
		Wait(player);
		// A fresh player call loads the user data again, and the favourite must still be the unit
		// from the tutorial draw.
		AppClient.LoadUserData(player.ResponseData);
		AppClient.LoadPlayerData(ResourceManager.PlayerData);
		Assert.Equal(unit, ResourceManager.PlayerData.FavoriteCharaID);
	}

	/// <summary>A UI prefab of the scene's list (as the editor fills it), kept under an inactive holder as an asset is.</summary>
	static T UiPrefab<T>(SceneBase scene) where T : Component
	{
		// The holder is inactive so the prefab does not run. The prefab is added to the scene's
		// private uiPrefabMap by reflection, under the type name that New gave it.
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
		// roots builds one row per count under the window, giving the icon rows of 1, 4, 7 and 12
		// slots.
		Func<int, Transform[]> roots = n => {
			var row = New<Image>(w.gameObject);
			return Array.ConvertAll(new int[n], i => New<Image>(row.gameObject).transform);
		};
		w.iconRoot1 = roots(1); w.iconRoot4 = roots(4); w.iconRoot7 = roots(7); w.iconRoot12 = roots(12);
		w.dateRange = New<TMPro.TextMeshProUGUI>(w.gameObject);
		// dateRange starts empty, so a test can tell when the window has filled it.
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
	public void BattleButtonOpensMissionSelectAndDecideGoesToPrepare()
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

		// The battle button must open the story card window. Clicking button 1 (decide) goes to
		// BattlePrepare and closes the window.
		home.OnClickedButton((int)HomeScene.ButtonId.Battle);

		Assert.True(home.IsOpenStoryCardWindow);
		StoryCardWindow window = Object.FindObjectsOfType<StoryCardWindow>()[0];
		Harness.RunUntil(() => window.IsReady && window.IsOpened, 30);
		window.button[1].onClick.Invoke();	// decide
		Harness.RunUntil(() => home.CurrentId == PageId.BattlePrepare, 30);
		Assert.False(home.IsOpenStoryCardWindow);
	}

	[Fact]
	public void FavouriteButtonMakesTheRoomOwnerFavourite()
	{
		HomeScene home = EnterHome();
		var mansion = New<Mansion>();
		var room = New<Mansion3d.MansionRoom>();
		// The room's owner is set to the sub, so the favourite button is checked on a unit other
		// than the leader. Both the client's favourite and the server's u_unit_favorite must
		// become that owner.
		room.OwnerId = ResourceManager.PlayerData.SubCharaID;
		typeof(Mansion).GetProperty("Current").SetValue(mansion, room);	// zoomed into the room
		typeof(HomeScene).GetProperty("MansionUI").SetValue(home, mansion);

		home.OnClickedButton((int)HomeScene.ButtonId.Favorite);

		Harness.RunUntil(() => ResourceManager.PlayerData.FavoriteCharaID == room.OwnerId, 30);
		Assert.Equal(room.OwnerId, (ulong)Harness.Server.State.Data["u_unit_favorite"]["unit_id"]);
	}

	[Fact]
	public void HeaderButtonsOpenPresentBoxAndTreasureBox()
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
		// held is a treasure box the player has at least one of, so opening treasure boxes must
		// take its count to 0.
		var held = Array.Find(AppClient.GetPlayerTreasureBoxAll(), c => c.treasure_box_num > 0);

		home.OnClickedButton((int)HomeScene.ButtonId.Present);
		// The present window counts as loaded once the client's present list has PresentBoxCount
		// entries, and button 0 closes it.
		Harness.RunUntil(() => PresentBoxWindow.Instance != null && AppClient.PresentBox.Count == WebApiManager.PresentBoxCount, 30);
		Assert.True(home.IsSubWindow);
		PresentBoxWindow.Instance.buttons[0].onClick.Invoke();	// close
		Harness.RunUntil(() => PresentBoxWindow.Instance == null, 30);

		home.OnClickedButton((int)HomeScene.ButtonId.TreasureBox);
		Harness.RunUntil(() => AppClient.GetPlayerTreasureBox((TreasureBoxId)held.treasure_box_id).treasure_box_num == 0, 30);
		Assert.Equal(0, (int)((Newtonsoft.Json.Linq.JArray)Harness.Server.State.Data["u_treasure_box"])[0]["treasure_box_num"]);
	}

	[Fact]
	public void PageSwitchOpensItsSpotTutorialInTheCommonDialog()
	{
		HomeScene home = EnterHome(content: h => New<FriendList>(h.gameObject));
		// The common dialog prefab is placed under a Canvas that is a scene UI prefab, with two
		// button roots and six buttons.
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
		// The server's tutorial_spot must equal only the FollowList bit, 1U shifted by that id. An
		// id of 3, for example, would give 8.
		Harness.RunUntil(() => (uint)Harness.Server.State.Player["tutorial_spot"] == 1U << (int)SpotTutorial.Id.FollowList, 30);
	}
}
