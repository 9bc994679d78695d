/*
 * Builds each title and home window in code as a bare GameObject carrying only the fields its
 * handlers touch, then calls ShowWindow or Open and ButtonClicked or a button's onClick as the UI
 * would. Results are checked on the window itself and on Harness.Server.State. SignIn repeats the
 * title's boot, master setup, register, auth and player load so the home windows have a signed-in
 * player. Home adds a HomeScene component before the home windows are made. Press makes a
 * throwaway ButtonBase that carries only an EButtonID, which is what ButtonClicked receives.
 */
using System.Linq;
using TMPro;
using UI;
using UI.Home;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The title's and home's windows (issue 8): each from its own Open/handler through the server stand-in.
/// </summary>
public class WindowTests
{
	// A registered, signed-in player with master data (the steps of TitleScene.Main_Tick and NameInput_Tick).
	static void SignIn()
	{
		Boot();
		// The assignment inside the condition sets the flag on every check and is always true, so
		// the wait ends on IsMasterDataReady alone.
		Harness.RunUntil(() => (ResourceManager.IsReadyToSetupMaster = true) && ResourceManager.IsMasterDataReady, 30);
		AppClient.LoadUserData(null);
		AppClient.SavePlayerName("Tester");
		AppClient.LoadPlayerData(ResourceManager.PlayerData);
		Wait(WebApiManager.StartApiRegist());
		Wait(WebApiManager.StartApiAuth());
		var player = WebApiManager.StartApiPlayer();
		Wait(player);
		AppClient.LoadUserData(player.ResponseData);
		AppClient.LoadPlayerData(ResourceManager.PlayerData);
	}

	// The title without its scene content: no connecting icon, a sound master without cue sheets.
	static void Boot()
	{
		WebApiManager.DisableConnectingIcon = true;
		Harness.Boot();
		// The title scene must have started and the start API finished before anything is
		// registered.
		Harness.RunUntil(() => Engine.SceneBase is TitleScene && Engine.SceneBase.HasStarted && AppClient.IsApiStartDone);
		// A sound master with no cue sheets is set so the windows' sound calls have a master to
		// use.
		EngineSingleton<CriAudioManager>.Instance.SetAtomMaster(New<CriAtom>());
	}

	static void Wait(WebApiManager.ApiBase api)
	{
		Harness.RunUntil(() => api.IsDone);
		// Unlike a bare wait, this also fails the test on any non-OK status.
		Assert.Equal(WebApiStatus.OK, api.StatusCode);
	}

	/// <summary>
	/// Creates a GameObject named after the component type and adds the component; when a parent is
	/// given the object goes under it with local transforms kept.
	/// </summary>
	static T New<T>(GameObject parent = null) where T : Component
	{
		var go = new GameObject(typeof(T).Name);
		if (parent != null)
			go.transform.SetParent(parent.transform, false);
		return go.AddComponent<T>();
	}

	static GameObject Child(GameObject parent)
	{
		var go = new GameObject("Child");
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	static ButtonBase Press(EButtonID id)
	{
		var button = New<ButtonBase>();
		button.ButtonID = id;
		return button;
	}

	// A row prefab of the lists (ItemListBanner) and a friend profile prefab, as their layouts hold them.
	static GameObject Banner()
	{
		var banner = New<ItemListBanner>();
		banner.icon = New<Image>(banner.gameObject);
		banner.textName = New<TextMeshProUGUI>(banner.gameObject);
		banner.textNum = New<TextMeshProUGUI>(banner.gameObject);
		banner.textDesc = New<TextMeshProUGUI>(banner.gameObject);
		// textLimit sits on a child object, one level below the other texts.
		banner.textLimit = New<TextMeshProUGUI>(Child(banner.gameObject));
		return banner.gameObject;
	}

	static GameObject Profile()
	{
		var w = New<FriendProfileWindow>();
		w.nameText = New<TextMeshProUGUI>(w.gameObject);
		w.levelText = New<TextMeshProUGUI>(w.gameObject);
		w.beneText = New<TextMeshProUGUI>(w.gameObject);
		w.scoreText = New<TextMeshProUGUI>(w.gameObject);
		w.charaIcon = New<Image>(w.gameObject);
		w.anim = w.gameObject.AddComponent<Animator>();
		// Five buttons, each given its own text child in the loop below.
		w.buttons = Enumerable.Range(0, 5).Select(i => New<Button>(w.gameObject)).ToArray();
		foreach (var b in w.buttons)
			New<TextMeshProUGUI>(b.gameObject);
		return w.gameObject;
	}

	static System.Collections.IEnumerator Then(System.Collections.IEnumerator co, System.Action action)
	{
		yield return co;
		action();
	}

	static HomeScene Home()
	{
		return New<HomeScene>();
	}

	[Fact]
	public void TermsThenNameEntryRegisters()
	{
		Boot();
		var terms = New<TermsOfServiceWindow>();
		terms.Anim = terms.gameObject.AddComponent<Animator>();
		// One step before showing lets the new window run its first frame.
		PlayerHost.Step();
		terms.ShowWindow();
		terms.ButtonClicked(Press(EButtonID.Common_Window_Ok));
		Harness.RunUntil(() => !terms.IsShowing);
		Assert.True(terms.Accepted);

		var input = New<PlayerNameInputWindow>();
		input.Anim = input.gameObject.AddComponent<Animator>();
		input.NameInput = New<TMP_InputField>(input.gameObject);
		input.ButtonRoot = new[] { new GameObject("Title") };
		PlayerHost.Step();
		input.ShowWindow(0);
		// A name of a single space is refused; after 120 frames the window must still be showing.
		input.Name = " ";
		input.ButtonClicked(Press(EButtonID.Common_Window_Ok));	// a blank name is refused
		PlayerHost.RunFrames(120);
		Assert.True(input.IsShowing);
		input.Name = "Jotaro";
		input.ButtonClicked(Press(EButtonID.Common_Window_Ok));
		Harness.RunUntil(() => !input.IsShowing);

		// With the window closed, the same calls the title makes register the entered name.
		Harness.RunUntil(() => (ResourceManager.IsReadyToSetupMaster = true) && ResourceManager.IsMasterDataReady, 30);
		AppClient.LoadUserData(null);
		AppClient.SavePlayerName(input.Name);
		AppClient.LoadPlayerData(ResourceManager.PlayerData);
		Wait(WebApiManager.StartApiRegist());
		Assert.Equal("Jotaro", Harness.Server.State.Name);
	}

	[Fact]
	public void ContactCopiesIdAndWebViewClosesByBack()
	{
		SignIn();
		var contact = New<ContactUsWindow>();
		contact.Anim = contact.gameObject.AddComponent<Animator>();
		contact.IdText = New<TextMeshProUGUI>(contact.gameObject);
		PlayerHost.Step();
		contact.ShowWindow();
		contact.ButtonClicked(Press(EButtonID.Title_CopyID));
		// The public ID is padded to twelve digits, so 123456789 becomes 000123456789 on the
		// clipboard.
		Assert.Equal(Harness.Server.State.PublicId.ToString("000000000000"), UniClipboard.GetText());
		// OK opens the support page
		var log = new System.IO.StringWriter();
		var console = System.Console.Out;
		System.Console.SetOut(log);
		try { contact.ButtonClicked(Press(EButtonID.Common_Window_Ok)); }
		finally { System.Console.SetOut(console); }
		// Single requires exactly one such line; Substring(9) drops the nine-character prefix
		// "OpenURL: ".
		string opened = log.ToString().Split('\n').Single(l => l.StartsWith("OpenURL: ")).Substring(9).Trim();
		Assert.Equal(200, Harness.Status(opened));

		var web = New<TitleWebViewWindow>();
		web.Anim = web.gameObject.AddComponent<Animator>();
		web.Title = New<TextMeshProUGUI>(web.gameObject);
		web.WebView = New<WebView>(web.gameObject);
		bool closed = false;
		web.ShowWindow();
		// The close callback given here must run when Back is pressed.
		web.SetData("https://legal.publisher.example/terms/nejp", "利用規約", () => closed = true);
		Assert.Equal("https://legal.publisher.example/terms/nejp", web.WebView.Url);
		web.ButtonClicked(Press(EButtonID.Common_Back));
		Assert.True(closed);
	}

	[Fact]
	public void TakeOverRestoresAccountWithTransferCode()
	{
		// a fresh install's title; the server holds another device's player with a published code
		Boot();
		GameServer.PlayerState state = Harness.Server.State;
		state.Registered = true;
		state.Uuid = "old-device";
		// The chained assignment stores the ID on the server and keeps it for typing into the
		// window.
		long publicId = state.PublicId = 123456789;
		state.TransferCode = "CODE1234";
		state.Player["player_name"] = "Restored";
		var dialog = New<CommonDialog>();
		dialog.gameObject.AddComponent<Canvas>();
		dialog.descText = New<TextMeshProUGUI>(dialog.gameObject);
		// The dialog has two button roots and six buttons, and stays inactive as a template for
		// shown dialogs.
		dialog.buttonRoot = new[] { Child(dialog.gameObject).transform, Child(dialog.gameObject).transform };
		dialog.button = Enumerable.Range(0, 6).Select(i => New<Button>(Child(dialog.gameObject))).ToArray();
		dialog.gameObject.SetActive(false);
		EngineSingleton<UIManager>.Instance.commonDialogPrefab = dialog.gameObject;

		var w = New<TakeOverDataWindow>();
		w.Anim = w.gameObject.AddComponent<Animator>();
		w.InputPage = Child(w.gameObject);
		w.ConfirmPage = Child(w.gameObject);
		w.IdInput = New<TMP_InputField>(w.InputPage);
		w.CodeInput = New<TMP_InputField>(w.InputPage);
		w.NameText = New<TextMeshProUGUI>(w.ConfirmPage);
		w.LevelText = New<TextMeshProUGUI>(w.ConfirmPage);
		w.DiaText = New<TextMeshProUGUI>(w.ConfirmPage);
		PlayerHost.Step();
		w.ShowWindow();
		var ok = Press(EButtonID.Common_Window_Ok);

		w.IdInput.text = publicId.ToString();
		// With only the ID filled in nothing is sent, so the server holds no transfer token.
		w.ButtonClicked(ok);	// no transfer code: nothing is sent
		PlayerHost.RunFrames(30);
		Assert.False(w.ConfirmPage.activeSelf);
		Assert.Null(Harness.Server.State.TransferToken);

		w.CodeInput.text = "WRONG";
		w.ButtonClicked(ok);	// a wrong code: the server's error in a dialog, the input page stays
		Harness.RunUntil(() => EngineSingleton<AppClient>.Instance.IsDialogActive);
		var shown = Object.FindObjectOfType<CommonDialog>();
		Assert.Equal("The ID or the transfer code is wrong.", shown.descText.text);
		// The third button closes the error dialog; afterwards the input page is still shown.
		shown.button[2].onClick.Invoke();
		Harness.RunUntil(() => !EngineSingleton<AppClient>.Instance.IsDialogActive);
		PlayerHost.RunFrames(2);
		Assert.False(w.ConfirmPage.activeSelf);

		w.CodeInput.text = "CODE1234";
		w.ButtonClicked(ok);
		Harness.RunUntil(() => w.ConfirmPage.activeSelf);
		Assert.Equal("Restored", w.NameText.text);
		w.ButtonClicked(ok);
		Harness.RunUntil(() => w.IsTransferred);
		// The extra OK while the restored player is being set up must not send a second transfer.
		w.ButtonClicked(ok);	// OK again while the restored player is being set up: no second transfer
		Harness.RunUntil(() => !w.gameObject.activeSelf, 30);
		Assert.Single(Harness.Server.Calls, c => c == "transfer/execute");
		Assert.True(w.IsTransferred);
		// After the transfer the server's record carries this device's Uuid.
		Assert.Equal(AppClient.AppOptions.Uuid, state.Uuid);
		Assert.Equal(publicId, AppClient.AppOptions.PublicId);
		// the restored player is set up for the download and the home
		Assert.True(ResourceManager.IsMasterDataReady && ResourceManager.IsPlayerDataReady && WebApiManager.IsAuthorized);
		Assert.Equal("Restored", ResourceManager.PlayerData.Name);
	}

	[Fact]
	public void PresentBoxListsReceivesAndShowsHistory()
	{
		SignIn();
		Home();
		int dia = ResourceManager.PlayerData.Diamonds;
		var w = New<PresentBoxWindow>();
		w.anim = w.gameObject.AddComponent<Animator>();
		w.bannerRoot = Child(w.gameObject).transform;
		w.bannerPrefab = Banner();
		w.textCenter = New<TextMeshProUGUI>(w.gameObject);
		w.buttons = Enumerable.Range(0, 3).Select(i => New<Button>(w.gameObject)).ToArray();
		// The server's present box holds one present, and the window builds one banner row for it.
		Harness.RunUntil(() => AppClient.PresentBox.Count == 1 && w.bannerRoot.childCount == 1);
		Assert.Same(w, PresentBoxWindow.Instance);

		// The second button receives everything; the present adds 10 diamonds and the empty text
		// appears.
		w.buttons[1].onClick.Invoke();
		Harness.RunUntil(() => AppClient.PresentBox.Count == 0);
		Assert.Equal(dia + 10, ResourceManager.PlayerData.Diamonds);
		Assert.Equal(0, WebApiManager.PresentBoxCount);
		Assert.True(w.textCenter.gameObject.activeSelf);

		// The third button shows history: one row, with the empty text hidden again.
		w.buttons[2].onClick.Invoke();
		Harness.RunUntil(() => w.bannerRoot.childCount == 1 && !w.textCenter.gameObject.activeSelf);
		Assert.Single(Harness.Server.State.Data["u_box_history"]);
	}

	[Fact]
	public void TreasureBoxOpensAndShowsContents()
	{
		SignIn();
		Home();
		var w = New<TreasureBoxOpenWindow>();
		w.anim = w.gameObject.AddComponent<Animator>();
		w.bannerRoot = Child(w.gameObject).transform;
		w.bannerPrefab = Banner();
		w.buttons = new Button[0];
		w.Open(TreasureBoxId.Iron, 1);
		// Opening one Iron box brings the player's count of that box down to zero.
		Harness.RunUntil(() => AppClient.GetPlayerTreasureBox(TreasureBoxId.Iron).treasure_box_num == 0);
		PlayerHost.RunFrames(2);
		// Animation event 0 is what lays out the contents row.
		w.OnAnimEvent(0);
		Assert.Equal(1, w.bannerRoot.childCount);
	}

	[Fact]
	public void RankingRowsShowScoreAttackRanking()
	{
		SignIn();
		var home = Home();
		home.OpenRanking(home.transform);
		Harness.RunUntil(() => home.Ranking != null);
		var row = New<RankingBanner>();
		row.rankText = New<TextMeshProUGUI>(row.gameObject);
		row.nameText = New<TextMeshProUGUI>(row.gameObject);
		row.levelText = New<TextMeshProUGUI>(row.gameObject);
		row.scoreText = New<TextMeshProUGUI>(row.gameObject);
		row.button = New<Button>(row.gameObject);
		// The profile prefab is opened as a child of the row when its button is pressed.
		row.friendProfilePrefab = Profile();
		PlayerHost.Step();
		// The row is filled from the first ranking entry, so it shows rank 1 and that entry's
		// name.
		Assert.Equal("1", row.rankText.text);
		Assert.Equal(home.Ranking.ranking_info.ranking_list[0].player_name, row.nameText.text);

		row.button.onClick.Invoke();
		PlayerHost.Step();
		Assert.Equal(row.nameText.text, row.GetComponentInChildren<FriendProfileWindow>().nameText.text);
	}

	[Fact]
	public void FriendSearchFindsPlayerById()
	{
		SignIn();
		Home();
		var list = New<FriendList>();
		list.friendProfilePrefab = Profile();
		var w = New<FriendSearch>(list.gameObject);
		w.anim = w.gameObject.AddComponent<Animator>();
		w.idInput = New<TMP_InputField>(w.gameObject);
		w.notFound = Child(w.gameObject);
		w.buttons = Enumerable.Range(0, 2).Select(i => New<Button>(w.gameObject)).ToArray();
		w.Open(list);
		PlayerHost.Step();

		w.idInput.text = "";
		// With an empty ID no search is made, so no profile window appears.
		w.buttons[0].onClick.Invoke();	// no ID: nothing is searched
		PlayerHost.RunFrames(30);
		Assert.Null(list.GetComponentInChildren<FriendProfileWindow>());

		w.idInput.text = "200000001";
		w.buttons[0].onClick.Invoke();
		Harness.RunUntil(() => list.GetComponentInChildren<FriendProfileWindow>() != null);
		PlayerHost.Step();
		Assert.Equal("ポルナレフ", list.GetComponentInChildren<FriendProfileWindow>().nameText.text);
	}

	[Fact]
	public void FriendRoomOpensProfileAndVisitsRoom()
	{
		SignIn();
		var home = Home();
		// HomeScene's visitPlayer gives the room the player to show in the profile.
		home.visitPlayer = new WebApiManager.VisitPlayer { public_id = 200000001, player_name = "ポルナレフ" };
		var room = New<FriendRoom>();
		room.button = New<Button>(room.gameObject);
		room.friendProfilePrefab = Profile();
		PlayerHost.Step();
		room.button.onClick.Invoke();
		var profile = room.GetComponentInChildren<FriendProfileWindow>();
		PlayerHost.Step();
		Assert.Equal("ポルナレフ", profile.nameText.text);

		// Button 0 of the profile visits the room; Bene then raises the server's bene count to 1.
		profile.OnClicked(0);
		Harness.RunUntil(() => home.visitPlayerRoom != null);
		home.Bene();
		Harness.RunUntil(() => (int)Harness.Server.State.Player["bene"] == 1);
	}

	[Fact]
	public void StoryCardRewardWindowShowsRewardUntilClosed()
	{
		SignIn();
		Home();
		var w = New<StoryCardRewardWindow>();
		w.titles = new[] { new GameObject("Mission"), new GameObject("Card") };
		w.icon = New<Image>(w.gameObject);
		w.nameText = New<TextMeshProUGUI>(w.gameObject);
		w.numText = New<TextMeshProUGUI>(w.gameObject);
		w.button = New<Button>(w.gameObject);
		w.anim = w.gameObject.AddComponent<Animator>();
		var reward = ResourceManager.RewardDatabase.GetReward(1);
		bool done = false;
		// Then sets done only after the Open coroutine has finished, which happens once the button
		// is pressed.
		w.StartCoroutine(Then(w.Open(1, reward), () => done = true));
		PlayerHost.RunFrames(10);
		// With type 1 the second title is shown and the first hidden.
		Assert.True(w.titles[1].activeSelf && !w.titles[0].activeSelf);
		Assert.EndsWith(reward.Num.ToString(), w.numText.text);
		Assert.False(done);
		w.button.onClick.Invoke();
		Harness.RunUntil(() => done);
	}

	[Fact]
	public void BingoRewardWindowListsLineRewards()
	{
		SignIn();
		Home();
		var w = New<BingoRewardWindow>();
		w.bannerRoot = Child(w.gameObject).transform;
		w.bannerPrefab = Banner();
		w.closeButton = New<Button>(w.gameObject);
		w.anim = w.gameObject.AddComponent<Animator>();
		// Only RewardId1 and RewardId5 are set, so two banner rows are expected.
		var card = new StoryCardInfo { BingCardId = 1, RewardId1 = 1, RewardId5 = 2 };
		w.StartCoroutine(w.Open(null, card));
		PlayerHost.Step();
		Assert.Equal(2, w.bannerRoot.childCount);
		w.closeButton.onClick.Invoke();
		// Unity's == treats a destroyed object as null, so this waits for the window to be
		// destroyed on close.
		Harness.RunUntil(() => w == null);
	}

	[Fact]
	public void BattleResultUnitCountsUpExp()
	{
		SignIn();
		Home();
		ulong unit = 10010000;
		// The exp range of level 1 is the gain given below, which is enough to show level 2 with
		// the level-up tag.
		ulong next = ResourceManager.CharacterDatabase.GetCharacterExpRange(1);
		ResourceManager.PlayerData.SetBattleResult(new BattleResultData {
			CharaIds = new[] { unit, 0ul }, CharaExpPrev = new ulong[2], CharaExpGain = new[] { next, 0ul } });
		var ones = Enumerable.Range(0, 2).Select(i => {
			var one = New<BattleResultUnitOne>();
			one.nameText = New<TextMeshProUGUI>(one.gameObject);
			one.levelText = New<TextMeshProUGUI>(one.gameObject);
			one.expText = New<TextMeshProUGUI>(one.gameObject);
			one.expGauge = New<Image>(one.gameObject);
			one.levelUpTag = new GameObject("LevelUp");
			one.Setup(null, i, null);
			return one;
		}).ToArray();
		Harness.RunUntil(() => ones.All(o => o.IsDone));
		Assert.Equal("2", ones[0].levelText.text);
		Assert.True(ones[0].levelUpTag.activeSelf);
		Assert.False(ones[1].gameObject.activeSelf);	// no unit in that slot
	}
}
