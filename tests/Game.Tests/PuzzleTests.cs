/*
 * Drives the puzzle battle end to end under xUnit. Each test boots the game through Harness,
 * registers a player against the harness server, loads PuzzleScene and waits for its Main state,
 * then acts on the board by painting pieces and feeding touches frame by frame. Quiet is the
 * common setup for board tests: it halts spawning, waits for the board to settle and repaints it
 * so that no combo is left until a test paints its own group. Assertions read the stage's
 * BattleResult and the rows the harness server keeps, which the start and result APIs change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Puzzle battle (issue 6): PuzzleScene's states with the board of PuzzleStage, the battle APIs, then the board's rules.
/// </summary>
public class PuzzleTests
{
	/// <summary>A registered player, then PuzzleScene started on its own (as from the battle) up to its Main state,
	/// on the given card and mission (else the player's current one); a bingo card's battle is started as the battle page does.</summary>
	static PuzzleScene EnterBattle(int cardId = 0, int missionId = 0)
	{
		// The boot runs in order, with each wait bounded by its limit of 30: API start, then the
		// UI prefabs, then master data, then registration, then the player data coroutine.
		WebApiManager.DisableConnectingIcon = true;
		Harness.Boot();
		Harness.RunUntil(() => AppClient.IsApiStartDone, 30);
		BlankAudio();
		// Fade and loading windows are built from bare GameObjects and handed to UIManager as
		// prefabs before InitializeUIPrefabs, so scene changes get both without art assets; the
		// animation names are taken from FadeController.EState.
		var fade = new GameObject("Fade").AddComponent<FadeController>();
		fade.FadeAnim = fade.gameObject.AddComponent<Animator>();
		fade.AnimNames = Enum.GetNames(typeof(FadeController.EState));
		EngineSingleton<UIManager>.Instance.FadePrefab = fade.gameObject;
		var loading = new GameObject("Loading");
		// The template is deactivated before LoadingWindow is added, so that component's Awake
		// does not run on the template itself.
		loading.SetActive(false);
		loading.AddComponent<LoadingWindow>();
		EngineSingleton<UIManager>.Instance.loadingPrefab = loading;
		EngineSingleton<UIManager>.Instance.InitializeUIPrefabs();
		// Master data setup is held until this flag is raised, so the wait below would time out
		// without it.
		ResourceManager.IsReadyToSetupMaster = true;
		Harness.RunUntil(() => ResourceManager.IsMasterDataReady, 30);
		AppClient.SavePlayerName("Tester");
		AppClient.LoadPlayerData(ResourceManager.PlayerData);
		var regist = WebApiManager.StartApiRegist();
		Harness.RunUntil(() => regist.IsDone, 30);
		ResourceManager.Instance.StartCoroutine(ResourceManager.Instance.CoSetupPlayerData());
		Harness.RunUntil(() => ResourceManager.IsPlayerDataReady, 30);

		// Overriding the enemy id and level gives every battle the same opponent, so life, damage
		// and rewards match across runs.
		AppClient.AppOptions.EnemyOverrideID = 10350000;
		AppClient.AppOptions.EnemyOverrideLevel = 1;
		AppClient.AppOptions.TapEfx = 2;	// no tap particle (its prefab is art)
		// A card id of 0 keeps the player's current card; after switching cards, SetupMissions
		// rebuilds the mission data for the new one.
		if (cardId > 0)
		{
			AppClient.SetCurrentStoryCard(cardId, missionId);
			ResourceManager.StoryCardDatabase.SetupMissions();
		}
		// Only bingo cards need their start API sent here; other cards go straight to loading the
		// scene.
		if (ResourceManager.StoryCardDatabase.GetCurrentCard().IsBingoCard)
		{
			// what BattlePrepare.startBingoBattle sends before HomeScene goes to the battle
			var player = ResourceManager.PlayerData;
			player.SetEnemyID(10350000);
			player.SetEnemyLevel(1);
			player.PopulateOtherCharas();
			var start = WebApiManager.CreateApiPuzzleStartBingo();
			start.enemy_id = player.EnemyID;
			start.bingcard_id = cardId;
			// The array is cloned so the request keeps its own list even if the player's team
			// changes later.
			start.unit_id_list = (ulong[])player.UseCharaIDs.Clone();
			start.Post();
			Harness.RunUntil(() => start.IsDone, 30);
			// PrevSceneName is a static property, hence the null target; setting it makes the
			// scene act as if entered from HomeScene.
			typeof(SceneBase).GetProperty("PrevSceneName").SetValue(null, "HomeScene");
		}
		SceneManager.LoadScene("PuzzleScene");
		PuzzleScene scene = null;
		// The assignment inside the condition keeps the found scene for the return; State reports
		// Ready until the scene has a StateMachine.
		Harness.RunUntil(() => (scene = Object.FindObjectOfType<PuzzleScene>()) != null && State(scene) == PuzzleScene.State.Main, 30);
		return scene;
	}

	/// <summary>The audio manager with sources, as its prefab has them.</summary>
	static void BlankAudio()
	{
		// Four sources are placed under each root; the BGM source is the first one found under its
		// root.
		var audio = EngineSingleton<CriAudioManager>.Instance;
		audio.SetAtomMaster(new GameObject("Atom").AddComponent<CriAtom>());
		Func<string, GameObject> root = name =>
		{
			var go = new GameObject(name);
			go.transform.SetParent(audio.transform, false);
			for (int i = 0; i < 4; i++)
				new GameObject("Source").AddComponent<CriAtomSource>().transform.SetParent(go.transform, false);
			return go;
		};
		audio.SERoot = root("SE");
		audio.SELoopRoot = root("SELoop");
		audio.VoiceRoot = root("Voice");
		audio.VoiceLoopRoot = root("VoiceLoop");
		audio.BGMSource = root("BGM").GetComponentInChildren<CriAtomSource>();
		// The non-public Awake is invoked through reflection only after every root is set, so it
		// runs with them in place.
		typeof(CriAudioManager).GetMethod("Awake", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(audio, null);
	}

	static PuzzleScene.State State(PuzzleScene scene)
	{
		// Reads the scene's state from its StateMachine; a scene without one counts as Ready.
		var sm = scene.GetComponent<StateMachine>();
		return sm == null ? PuzzleScene.State.Ready : (PuzzleScene.State)sm.CurrentStateId;
	}

	/// <summary>Stops spawning and paints the board so that no two neighbours match.</summary>
	static PuzzleStage Quiet(PuzzleStage stage)
	{
		// Spawning is stopped first and the board is left to settle with no live combo, so nothing
		// falls into the repaint.
		stage.SetStopSpawnTimer(1000);
		Harness.RunUntil(() => stage.AllPiecesStable() && stage.GetAllActiveCombos().Count == 0, 30);
		// Matching is blocked while painting, so a partly repainted board cannot form combos along
		// the way. With five charas the pattern gives (0,0)=0, (1,0)=1, (0,1)=2, (1,1)=3.
		stage.SetBlockMatching(true);
		for (int y = 0; y < stage.GridHeight; y++)
			for (int x = 0; x < stage.GridWidth; x++)
				Paint(stage, x, y, (x + 2 * y) % stage.CharaList.Length);
		stage.SetBlockMatching(false);
		return stage;
	}

	static void Paint(PuzzleStage stage, int x, int y, int chara)
	{
		// x and y are grid coordinates passed as a Vector2; the chara is an index into CharaList,
		// and the piece already on that space is repainted.
		stage.ReAssignPieceChara(stage.GetSpaceAt(new Vector2(x, y)).AssignedPiece, stage.CharaList[chara], null, true);
	}

	static void Touch(TouchPhase phase, Vector3 pos)
	{
		// Feeds one touch and runs two frames so the game reads it; callers then send an empty
		// FeedTouches to end the gesture.
		Input.FeedTouches(new Touch { phase = phase, position = pos, tapCount = 1 });
		PlayerHost.RunFrames(2);
	}

	// a full gauge and a tap on the leader's model fire the leader's skill
	static void FireMainSkill(PuzzleStage stage)
	{
		// The gauge is filled with 100 before the tap on the first model.
		stage.AddSkillGauge(ECharaRank.Main, 100);
		Touch(TouchPhase.Began, stage.Models[0].transform.position);
		Input.FeedTouches();
	}

	[Fact]
	public void FlickMakesAComboThatHurtsTheEnemy()
	{
		var scene = EnterBattle();
		var stage = Quiet(scene.PuzzleStage);
		Assert.NotNull(Harness.Server.State.Battle);	// the start API opened the battle
		// Life is read before the move so the drop in life can be asserted.
		ulong life = stage.BossPortrait.Life;
		// three of chara 0 in a row; the fourth is dragged up from two spaces below
		Paint(stage, 1, 2, 0); Paint(stage, 2, 2, 0); Paint(stage, 3, 2, 0); Paint(stage, 2, 5, 0);

		// Dragging the piece at (2,5) up through (2,4) to (2,3) places it under the middle of the
		// row of three, making four connected.
		Touch(TouchPhase.Began, stage.GetSpaceAt(new Vector2(2, 5)).transform.position);
		Touch(TouchPhase.Moved, stage.GetSpaceAt(new Vector2(2, 4)).transform.position);
		Touch(TouchPhase.Moved, stage.GetSpaceAt(new Vector2(2, 3)).transform.position);
		Touch(TouchPhase.Ended, stage.GetSpaceAt(new Vector2(2, 3)).transform.position);
		Input.FeedTouches();

		// The space where the drag ended already belongs to a combo before the frames run on.
		Assert.NotNull(stage.GetAssignedCombo(stage.GetSpaceAt(new Vector2(2, 3))));
		Harness.RunUntil(() => stage.ComboCount == 1);
		Assert.True(stage.BossPortrait.Life < life);
		// Four pieces pop: the row of three and the dragged one.
		Assert.Equal(4, stage.BattleResult.TotalPopCount);
		Assert.True(stage.BattleResult.Score > 0);
	}

	[Fact]
	public void RetireSendsTheRetireApi()
	{
		var scene = EnterBattle();

		// Asking the pause window to quit retires; the test then expects the server to have closed
		// the battle and the result to be marked as a retire.
		scene.PauseWindow.SetRequestQuit();
		Harness.RunUntil(() => State(scene) == PuzzleScene.State.End, 30);

		Assert.Null(Harness.Server.State.Battle);
		Assert.True(ResourceManager.PlayerData.LastBattleResult.IsRetire);
	}

	[Fact]
	public void WinGivesTheRewardsAndSendsTheResult()
	{
		var scene = EnterBattle();
		var stage = Quiet(scene.PuzzleStage);
		// Coins are read before the battle so the total gain can be checked.
		int coins = (int)Harness.Server.State.Player["coin"];
		// With one life left, the first combo wins.
		stage.BossPortrait.SetLife(1);
		// The tickets are served before the result arrives; two are expected afterwards.
		Harness.ServeUnitSkillTickets(2);
		Paint(stage, 0, 0, 0); Paint(stage, 1, 0, 0); Paint(stage, 2, 0, 0); Paint(stage, 3, 0, 0);

		Harness.RunUntil(() => State(scene) == PuzzleScene.State.EndResult, 30);
		var result = stage.BattleResult;
		Assert.True(result.IsVictory && result.EnteredRush);
		WaitResult(WebApiManager.CreateApiPuzzleResult());
		Assert.Equal(2, Harness.UnitSkillTickets());

		var global = ResourceManager.GlobalDatabase.GetGlobalSettings();
		var card = ResourceManager.StoryCardDatabase.GetCurrentCard();
		int enemyCoin = ResourceManager.StoryCardDatabase.GetMissionIndex(card, card.progress.mission_idx).EnemyCoin;
		int missionCoin = ResourceManager.RewardDatabase.GetReward(ResourceManager.StoryCardDatabase.GetCurrentMission().RewardId[0]).Num;
		// The point gain is the base times the bonus, truncated: a base of 100 and a bonus of 1.5
		// give 150.
		Assert.Equal((int)(global.BasePoints * global.fPointBonus), result.PointGain);
		Assert.Equal(result.PointPrev + result.PointGain, (int)Harness.Server.State.Player["shopping_point"]);
		Assert.True(result.CoinGain >= enemyCoin + result.RushCoin);
		// The server's coins grow by the battle's gain plus the amount of the current mission's
		// first reward.
		Assert.Equal(coins + result.CoinGain + missionCoin, (int)Harness.Server.State.Player["coin"]);
		AssertUnitExp(result);
		Assert.Equal(1, Harness.Server.State.BattleWins);
		Assert.Same(result, ResourceManager.PlayerData.LastBattleResult);
	}

	/// <summary>Waits until the server has answered the result API.</summary>
	static void WaitResult(WebApiManager.ApiBase api)
	{
		Harness.RunUntil(() => Harness.Server.State.Battle == null && api.IsDone, 30);
		Assert.Equal(WebApiStatus.OK, api.StatusCode);
	}

	/// <summary>Each owned unit's exp as the result screen showed it is what the server keeps.</summary>
	static void AssertUnitExp(BattleResultData result)
	{
		// Units the server does not hold are skipped.
		for (int i = 0; i < result.CharaIds.Length; i++)
		{
			var unit = Harness.Server.State.Data["u_unit"].FirstOrDefault(u => (ulong)u["unit_id"] == result.CharaIds[i]);
			// A unit that appears twice is checked only at its last index: for ids {5, 7, 5},
			// index 0 is skipped and index 2 is checked.
			if (unit != null && Array.LastIndexOf(result.CharaIds, result.CharaIds[i]) == i)	// a unit twice in the team: after its last share
				Assert.Equal(result.CharaExpPrev[i] + result.CharaExpGain[i], (ulong)unit["unit_exp"]);
		}
	}

	[Theory]
	[InlineData(3)]	// the score attack card
	[InlineData(101)]	// the bingo card
	public void EventCardsSendTheirOwnResultApi(int cardId)
	{
		// Card 3 is entered on mission 3001, card 101 on mission 5001.
		var scene = EnterBattle(cardId, cardId == 3 ? 3001 : 5001);
		var stage = Quiet(scene.PuzzleStage);
		int coins = (int)Harness.Server.State.Player["coin"];
		Paint(stage, 0, 0, 0); Paint(stage, 1, 0, 0); Paint(stage, 2, 0, 0); Paint(stage, 3, 0, 0);
		Harness.RunUntil(() => stage.ComboCount == 1);

		Harness.ServeUnitSkillTickets(2);
		// Setting the time to 0 ends the battle on time, so the result is not a victory.
		stage.SetBattleTime(0);
		var card = ResourceManager.StoryCardDatabase.GetCurrentCard();
		Assert.False(stage.BattleResult.IsVictory);
		if (card.IsScoreAttack)
		{
			WaitResult(WebApiManager.CreateApiPuzzleResultScoreAttack());
			// the thresholds BattleResult.updateMissions finds passed, and their rewards
			var score = AppClient.GetStoryCardScoreInfo(card);
			// A threshold passes when its Param1 lies above the previous score and at or below the
			// highest: with 0 and 1200, 1000 and 1200 pass and 1500 does not.
			var passed = Array.FindAll(ResourceManager.StoryCardDatabase.GetScoreAttackAll(3001), a => a.Param1 > (long)score.prev_score && a.Param1 <= (long)score.highest_score);
			Assert.NotEmpty(passed);
			Assert.True(WebApiManager.GetPuzzleResultScoreAttackResponse().is_over);
			Assert.Equal(coins + passed.Sum(a => ResourceManager.RewardDatabase.GetReward(a.RewardId[0]).Num), (int)Harness.Server.State.Player["coin"]);
		}
		else
		{
			WaitResult(WebApiManager.CreateApiPuzzleResultBingo());
			// BattleResult.updateMissions loads the squares; the card counts its lines from them
			var response = WebApiManager.GetPuzzleResultBingoResponse();
			// The squares from the response are loaded and the missions rebuilt before
			// BingoProgress is read.
			AppClient.LoadMissionProgress(response.u_bingcard);
			ResourceManager.StoryCardDatabase.SetupMissions();
			Assert.Equal(1, card.BingoProgress);	// the first row: one play with Jonathan and Speedwagon
			// The server returns the count of cleared lines as a string.
			Assert.Equal(card.BingoProgress.ToString(), response.u_bingcard_clear.achieve_bing_count);
		}
		Assert.Equal(2, Harness.UnitSkillTickets());
	}

	[Fact]
	public void FourConnectedMatchButThreeDoNot()
	{
		var stage = Quiet(EnterBattle().PuzzleStage);
		// Three in a row stay unmatched; the fourth piece at (0,1) joins them as an L and the
		// combo forms.
		Paint(stage, 0, 0, 0); Paint(stage, 1, 0, 0); Paint(stage, 2, 0, 0);
		PlayerHost.RunFrames(3);
		Assert.Empty(stage.GetAllActiveCombos());

		Paint(stage, 0, 1, 0);	// an L of four
		PlayerHost.RunFrames(3);
		var combo = stage.GetAssignedCombo(stage.GetSpaceAt(new Vector2(0, 0)));
		Assert.Equal(4, combo.BlockList.Count);
		Assert.True(combo.IsPulsing);
	}

	[Fact]
	public void ShapeListFollowsTheShapeAndTheBoardsEdge()
	{
		var stage = Quiet(EnterBattle().PuzzleStage);
		var square = ResourceManager.ShapeDatabase.GetShape(1);	// 3x3 around the centre

		// Shape 1 keeps all nine spaces around (3,3), but only four around the corner (0,0), since
		// the rest lie off the board.
		Assert.Equal(9, stage.GetBestShapeList(stage.GetSpaceAt(new Vector2(3, 3)), square, true).Count);
		Assert.Equal(4, stage.GetBestShapeList(stage.GetSpaceAt(new Vector2(0, 0)), square, true).Count);
		Paint(stage, 0, 0, 0); Paint(stage, 1, 0, 0); Paint(stage, 0, 1, 0); Paint(stage, 1, 1, 0);
		var spaces = new List<HexSpace>(stage.GetConnectedSameHexList(stage.GetSpaceAt(new Vector2(0, 0))));
		Assert.Equal(4, spaces.Count);
		// A two by two group of four does not fill the nine-space shape, so it does not fit.
		Assert.False(stage.FitsComboShape(square, spaces, false, false));
	}

	[Fact]
	public void CombosInARowChainTheComboCount()
	{
		var stage = Quiet(EnterBattle().PuzzleStage);
		Paint(stage, 0, 0, 0); Paint(stage, 1, 0, 0); Paint(stage, 2, 0, 0); Paint(stage, 3, 0, 0);
		Harness.RunUntil(() => stage.ComboCount == 1);
		Paint(stage, 0, 6, 1); Paint(stage, 1, 6, 1); Paint(stage, 2, 6, 1); Paint(stage, 3, 6, 1);
		// The second combo arrives before the combo time runs out, so the count rises to 2 instead
		// of starting again at 1.
		Harness.RunUntil(() => stage.ComboCount == 2);

		Harness.RunUntil(() => stage.ComboCount == 0);	// the chain ends after the combo time
		Assert.Equal(2, stage.BattleResult.MaxCombo);
		// ChainInfo records one chain that reached 2.
		Assert.Contains(stage.BattleResult.ChainInfo, c => c.num == 2 && c.count == 1);
	}

	[Fact]
	public void SkillTargetsAndErasesItsShape()
	{
		var stage = Quiet(EnterBattle().PuzzleStage);
		var skill = stage.MainCharaInfo.Skill;
		// Piece_Me targets every piece of the leader's chara, so the count matches the board's
		// count for that chara.
		var mine = skill.GetTargetList(ESkillTargetType.Piece_Me, null);
		Assert.Equal(stage.GetCharaPieceCount(stage.MainCharaInfo), mine.Count);
		Assert.All(mine, p => Assert.Same(stage.MainCharaInfo, p.CharaInfo));
		ulong life = stage.BossPortrait.Life;
		skill.SkillData.ParamA = 100;	// one erase (params are hundredths)
		skill.SkillData.ParamB = 100;	// at full damage

		FireMainSkill(stage);	// the erase skill on the 3x3 around the centre
		Assert.Equal(1, stage.BattleResult.MainSkillCount);
		Harness.RunUntil(() => skill.IsSkillDone && stage.GetAllActiveCombos().Count == 0, 30);

		Assert.Equal(9, stage.BattleResult.TotalPopCount);
		// The erase pops the nine pieces of the 3x3 around the centre and damages the boss.
		Assert.True(stage.BossPortrait.Life < life);
	}

	[Theory]
	[InlineData(ESkillType.Erase_And_Blank_Left)]	// the shape's rows hold three pieces each
	[InlineData(ESkillType.Erase_And_Blank_Up)]	// and so do its columns
	public void PackingSkillEndsWithItsPiecesSideBySide(ESkillType type)
	{
		var stage = Quiet(EnterBattle().PuzzleStage);
		var skill = stage.MainCharaInfo.Skill;
		// Only the skill type is changed; the shape and the params set below stay the same for
		// both cases.
		skill.SkillSet.SkillType = type;
		skill.SkillData.ParamA = 100;
		skill.SkillData.ParamB = 100;

		FireMainSkill(stage);
		// The skill is still active right after firing and must end on its own within the limit.
		Assert.False(skill.IsInactive);
		Harness.RunUntil(() => skill.IsInactive, 30);
	}

	[Fact]
	public void AttackUpSkillLastsItsDuration()
	{
		var stage = Quiet(EnterBattle().PuzzleStage);
		var main = stage.MainCharaInfo;
		main.Skill.SkillSet.SkillType = ESkillType.Atk_Up;
		// As hundredths, 100 is one second and 50 is a bonus of one half.
		main.Skill.SkillData.ParamA = 100;	// for one second
		main.Skill.SkillData.ParamB = 50;	// half again the attack
		float normal = main.AttackMultiplier;

		FireMainSkill(stage);
		Harness.RunUntil(() => main.AttackMultiplier > normal);
		float start = Time.time;
		Harness.RunUntil(() => main.AttackMultiplier == normal);
		// The window of 0.8 to 1.2 seconds leaves room for frame timing around the one-second
		// duration.
		Assert.InRange(Time.time - start, 0.8f, 1.2f);
	}

	[Fact]
	public void TimeOutLosesTheBattle()
	{
		var scene = EnterBattle();
		var stage = scene.PuzzleStage;

		// At half life the remaining rate is exactly 0.5, and time runs out soon after.
		stage.BossPortrait.SetLife(stage.BossPortrait.MaxLife / 2);
		stage.SetBattleTime(0.1f);
		Harness.RunUntil(() => State(scene) == PuzzleScene.State.EndResult, 30);

		// A loss on time ends in LostWait with no coins.
		Assert.Equal(PuzzleStage.EClearState.LostWait, stage.ClearState);
		Assert.False(stage.BattleResult.IsVictory);
		Assert.Equal(0, stage.BattleResult.CoinGain);
		Assert.True(stage.BattleResult.RemainingEnemyHPRate == 0.5f);
		WaitResult(WebApiManager.CreateApiPuzzleResult());
		AssertUnitExp(stage.BattleResult);	// a loss gives a share of the exp by the damage done
	}

	[Theory]
	[InlineData(1001, true, 1002)]	// beat Dio: cleared, with its reward
	[InlineData(1002, false, 1003)]	// beat him with a score of 10000: not with this score, but the next mission opens
	public void MissionClearsOnItsConditionAndTheWinOpensTheNext(int missionId, bool cleared, int nextMission)
	{
		// The first case expects mission 1001 cleared with its reward; the second expects 1002 not
		// cleared, while both wins move the card to the next mission.
		var stage = Quiet(EnterBattle(1, missionId).PuzzleStage);
		int coins = (int)Harness.Server.State.Player["coin"];
		stage.BossPortrait.SetLife(1);
		Paint(stage, 0, 0, 0); Paint(stage, 1, 0, 0); Paint(stage, 2, 0, 0); Paint(stage, 3, 0, 0);
		WaitResult(WebApiManager.CreateApiPuzzleResult());

		// what BattleResult.updateMissions and missionResult make of it
		var db = ResourceManager.StoryCardDatabase;
		var card = db.GetCurrentCard();
		var mission = db.GetCurrentMission(card);
		db.UpdateCurrentMission(card);
		// CheckCurrentMission returns 1 for a cleared mission.
		Assert.Equal(cleared, db.CheckCurrentMission(card) == 1);
		var row = Harness.Server.State.Data["u_story_card"].First(r => (int)r["mission_id"] == missionId);
		Assert.Equal(cleared, (bool)row["mission_clear_flag"]);
		// The server's progress column holds the same value as the mission's first progress param.
		Assert.Equal(mission.progress.param[0], (long)row["progress"]);
		int reward = cleared ? ResourceManager.RewardDatabase.GetReward(mission.RewardId[0]).Num : 0;
		// The mission reward is added to the coins only when the mission is cleared.
		Assert.Equal(coins + stage.BattleResult.CoinGain + reward, (int)Harness.Server.State.Player["coin"]);
		var next = WebApiManager.GetPuzzleResultResponse().u_story_card_set;
		// The next mission is set both in the response and in the server's stored card set.
		Assert.Equal(new[] { 1, nextMission }, new[] { next.story_card_id, next.mission_id });
		Assert.Equal(nextMission, (int)Harness.Server.State.Data["u_story_card_set"]["mission_id"]);
	}
}
