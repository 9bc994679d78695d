/*
 * Exercises the data layer against the local game server that Harness starts. Every test begins
 * with StartPlayer. It then either sends one API through Call, which runs frames until the request
 * is done and demands an OK status, or feeds hand-built master rows and progress straight into the
 * databases. Assertions set the client's PlayerData and databases against each other or against
 * the server's own record in Harness.Server.State.
 */
using System;
using System.Collections.Generic;
using Xunit;

/// <summary>
/// The data layer: master data and the player fill the databases, then each job's own call; then the rules of stamina,
/// missions and bingo lines.
/// </summary>
public class DataTests
{
	/// <summary>Boots, lets the master data fill the databases, registers and loads a player, as TitleScene does.</summary>
	static PlayerData StartPlayer()
	{
		Harness.Boot();
		// Master setup waits for IsReadyToSetupMaster. The flag is raised only once AppClient
		// exists and the text database is loaded, and master loading gets 20 seconds instead of
		// RunUntil's default 10.
		Harness.RunUntil(() => EngineSingleton<AppClient>.IsInstanced && ResourceManager.TextDatabase != null);
		ResourceManager.IsReadyToSetupMaster = true;
		Harness.RunUntil(() => ResourceManager.IsMasterDataReady, 20);
		// The name is saved and loaded into PlayerData before the registration call;
		// MasterAndPlayerFillTheDatabases expects it back in player.Name.
		AppClient.SavePlayerName("Tester");
		AppClient.LoadPlayerData(ResourceManager.PlayerData);
		Call(WebApiManager.StartApiRegist());
		// no background date sync racing the job's own call (the date job calls it itself)
		AppClient.ReqWebApiDate = AppClient.ReqWebApiDateState.Done;
		ResourceManager.Instance.StartCoroutine(ResourceManager.Instance.CoSetupPlayerData());
		Harness.RunUntil(() => ResourceManager.IsPlayerDataReady);
		return ResourceManager.PlayerData;
	}

	/// <summary>
	/// Returns the same request object with its concrete type, so a test can read its ResponseData;
	/// a status other than OK fails the test here.
	/// </summary>
	static T Call<T>(T api) where T : WebApiManager.ApiBase
	{
		Harness.RunUntil(() => api.IsDone);
		Assert.Equal(WebApiStatus.OK, api.StatusCode);
		return api;
	}

	[Fact]
	public void MasterAndPlayerFillTheDatabases()
	{
		PlayerData player = StartPlayer();

		Assert.Equal("Connection error.", ResourceManager.TextDatabase.GetBuiltInText("ConnectionError"));
		Assert.Equal("{0}/{1}", ResourceManager.TextDatabase.GetCommonText("MissionProgress"));
		Assert.Equal(3, ResourceManager.StoryCardDatabase.GetCardById(1).GetMissionCount());
		Assert.Equal(ResourceManager.TextDatabase.GetCommonText("RewardCoin"), ResourceManager.RewardDatabase.GetReward(1).Name);
		Assert.Equal(2, ResourceManager.RewardDatabase.GetTreasureBoxRewards(TreasureBoxId.Iron).Length);
		Assert.Equal("Tester", player.Name);
		Assert.Equal((int)Harness.Server.State.Player["coin"], player.Coins);
		Assert.Equal(new ulong[] { 10010000, 10050000 }, new[] { player.LeaderCharaID, player.SubCharaID });
	}

	[Fact]
	public void MansionExpGivesLevelAndProgress()
	{
		StartPlayer();

		// The asserted numbers fit a level 2 that runs from 200 (199 is still level 1) to 800:
		// (500 - 200) / (800 - 200) = 0.5.
		AppClient.SetMansionExp(500);

		Assert.Equal(2, AppClient.GetMansionLevel());
		Assert.Equal(800ul, ResourceManager.MansionDatabase.GetMansionNextByExp(500));
		Assert.Equal(0.5f, ResourceManager.MansionDatabase.GetMansionExpRate(500));
		Assert.Equal(1, ResourceManager.MansionDatabase.GetMansionLevelByExp(199));
	}

	[Fact]
	public void StaminaRefillIsPaidWithDiamonds()
	{
		PlayerData player = StartPlayer();
		int diamonds = player.TotalDiamonds;

		Call(WebApiManager.StartApiPlayerStamina());

		Assert.Equal(10, player.Stamina);
		Assert.Equal(diamonds - 5, player.TotalDiamonds);
	}

	[Fact]
	public void StaminaRecoversOverTimeUpToItsMax()
	{
		StartPlayer();
		// A player saved with 2 stamina and a timer 3700 s old. The asserts fit one point per 1800
		// s and a maximum of 5: 3700 = 2 × 1800 + 100 gives 4 points and about 1700 s to the next
		// point, which is also the time to full.
		AppSettings.Player saved = new AppSettings.Player { Stamina = 2, StaminaTimer = DateTime.Now.AddSeconds(-3700).ToBinary() };
		PlayerData player = new PlayerData();
		player.SetPlayerData(saved);

		player.TickStaminaTimer();
		Assert.Equal(4, player.Stamina);
		// The ranges leave up to ten seconds for the time between DateTime.Now above and the tick.
		Assert.InRange(player.StaminaNextRecoveryTime, 1690, 1700);
		Assert.InRange(player.StaminaMaxRecoveryTime, 1690, 1700);

		// Ten hours would give far more than the maximum; stamina stops at 5 and the time to full
		// is 0.
		saved.StaminaTimer = DateTime.Now.AddHours(-10).ToBinary();
		player.SetPlayerData(saved);
		player.TickStaminaTimer();
		Assert.Equal(5, player.Stamina);
		Assert.Equal(0.0, player.StaminaMaxRecoveryTime);

		// Lowering stamina below the maximum starts a whole interval again, about 1800 s.
		player.SetStamina(4);
		Assert.InRange(player.StaminaNextRecoveryTime, 1790, 1800);
	}

	[Fact]
	public void MissionClearsWhenTheBattleReachesItsCount()
	{
		PlayerData player = StartPlayer();
		StoryCardDatabase db = ResourceManager.StoryCardDatabase;
		StoryCardInfo card = db.GetCurrentCard();
		Assert.Equal(1, card.Id);
		Assert.Equal(1001, db.GetCurrentMission().Id);
		Assert.Equal(10350000ul, db.GetMissionIndex(card, card.progress.mission_idx).EnemyId);

		// The victory is set on the player before the card is updated. One 5000-point win then
		// clears mission 1001 and unlocks a second mission.
		player.SetBattleResult(new BattleResultData { IsVictory = true, Score = 5000 });
		db.UpdateCurrentMission(card);
		Assert.Equal(1, db.CheckCurrentMission(card));
		Assert.True(AppClient.GetMissionProgress(1, 1001).EnemyClear);
		Assert.Equal(1, card.progress.mission_clear_count);
		Assert.Equal(2, card.progress.mission_unlock_count);

		AppClient.SetCurrentStoryCard(1, 1002);
		ResourceManager.UpdateUserData();
		card = db.GetCurrentCard();
		Assert.Equal(1, card.progress.mission_idx);
		db.UpdateCurrentMission(card);
		Assert.Equal(0, db.CheckCurrentMission(card));
		player.SetBattleResult(new BattleResultData { IsVictory = true, Score = 12000 });
		db.UpdateCurrentMission(card);
		Assert.Equal(1, db.CheckCurrentMission(card));
		// The same clear checked twice in a row gives 1, then -1.
		Assert.Equal(-1, db.CheckCurrentMission(card));
	}

	[Fact]
	public void ScoreAttackCardCompletesAtItsLastThreshold()
	{
		StartPlayer();
		// A bare Response holding only two score-attack rows, both for mission 1001, with
		// thresholds 1000 and 5000; card 1 is made a score-attack card by hand.
		WebApiManager.ApiMaster.Response master = new WebApiManager.ApiMaster.Response();
		master.m_score_attack = new[] {
			new ScoreAttackInfo { ScoreAttackId = 1, MissionId = 1001, Param1 = 1000 },
			new ScoreAttackInfo { ScoreAttackId = 2, MissionId = 1001, Param1 = 5000 } };
		ResourceManager.StoryCardDatabase.SetupScoreAttack(master);
		StoryCardInfo card = ResourceManager.StoryCardDatabase.GetCardById(1);
		card.CardType = StoryCardType.ScoreAttack;

		AppClient.SetStoryCardScore(card, 3000);
		Assert.False(card.IsCompleted);
		AppClient.SetStoryCardScore(card, 5000);
		Assert.True(card.IsCompleted);
	}

	[Fact]
	public void BingoLinesComeFromTheClearedSquares()
	{
		StartPlayer();
		WebApiManager.ApiMaster.Response master = new WebApiManager.ApiMaster.Response();
		// Starts from the served missions and adds 25 play-count missions, 9000 to 9024, one per
		// square; square i + 1 has mission 9000 + i and bingo number i + 1.
		List<MissionInfo> missions = new List<MissionInfo>(WebApiManager.MasterResponse.m_mission);
		BingMassIds[] squares = new BingMassIds[25];
		for (int i = 0; i < 25; i++)
		{
			missions.Add(new MissionInfo { MissionId = 9000 + i, MissionType = MissionTypeId.PlayCount, Param1 = 1 });
			squares[i] = new BingMassIds { BingMassId = i + 1, MissionId = 9000 + i, BingNos = i + 1 };
		}
		master.m_mission = missions.ToArray();
		master.m_bingcard = new[] { new StoryCardInfo { BingCardId = 100, CardType = StoryCardType.Bingo, StartDate8 = 20190101, EndDate8 = 20991231, BingMass = squares } };
		StoryCardDatabase db = ResourceManager.StoryCardDatabase;
		db.SetupMission(master);
		db.SetupBingoCard(master);

		// the first row and the diagonal from its first square
		int[] cleared = { 1, 2, 3, 4, 5, 7, 13, 19, 25 };
		AppClient.LoadMissionProgress(Array.ConvertAll(cleared, n => new WebApiManager.U_BingCard { bingcard_id = 100, bing_mass_id = n, mission_clear_flag = true, progress = 1 }), true);
		db.SetupMissions();

		StoryCardInfo card = db.GetCardById(100);
		// Numbered row by row on a 5 by 5 card, squares 1 to 5 are one line and 1, 7, 13, 19, 25
		// another, so two lines are complete; the test expects them at entries 0 and 10 of
		// BingoCleared.
		Assert.Equal(2, card.BingoProgress);
		Assert.True(card.BingoCleared[0]);
		Assert.True(card.BingoCleared[10]);
	}

	[Fact]
	public void RankingListsThePlayer()
	{
		StartPlayer();

		WebApiManager.ApiScoreAttackRanking api = Call(WebApiManager.StartApiScoreAttackRanking());

		Assert.Contains(api.ResponseData.ranking_info.ranking_list, r => r.player_name == "Tester");
	}

	[Fact]
	public void OwnedItemsAndTicketsShow()
	{
		PlayerData player = StartPlayer();

		AppSettings.TicketList.Ticket ticket = AppClient.GetPlayerTicketAll()[0];
		Assert.NotNull(ResourceManager.ItemDatabase.GetTicket(ticket.id).Name);
		Assert.Equal(1, ticket.num);
		Assert.Equal(1, player.BoostTicket1);
		Assert.Equal(1, player.SkillTicket);
	}

	[Fact]
	public void ClearedChallengeGivesItsReward()
	{
		PlayerData player = StartPlayer();
		// One win is recorded on the server before the list call; the first permanent challenge is
		// then expected to pay 500 coins.
		Harness.Server.State.BattleWins = 1;
		int coins = player.Coins;

		Call(WebApiManager.StartApiChallengeList());
		ChallengeInfo challenge = ResourceManager.ChallengeDatabase.GetPermanentChallenges()[0];
		Call(WebApiManager.StartApiChallengeGet(challenge));

		Assert.Equal(coins + 500, player.Coins);
	}

	[Fact]
	public void LoginBonusCountsTheDay()
	{
		StartPlayer();

		Call(WebApiManager.StartApiDate());

		Assert.Equal(1, WebApiManager.GetLoginBonusState(1).login_cnt);
		WebApiManager.M_LoginBonusReward day = WebApiManager.GetLoginBonusTable(1).reward[0];
		Assert.Equal(100, ResourceManager.RewardDatabase.GetManagementReward(day.reward_management_id1).Num);
	}

	[Fact]
	public void FavouriteCharacterIsSaved()
	{
		PlayerData player = StartPlayer();

		Call(WebApiManager.StartApiUnitFavorite(10050000));

		Assert.Equal(10050000ul, player.FavoriteCharaID);
	}

	[Fact]
	public void PresentBoxGivesItsPresent()
	{
		PlayerData player = StartPlayer();
		int diamonds = player.TotalDiamonds;

		WebApiManager.ApiBoxList list = Call(WebApiManager.StartApiBoxList());
		// The first present in the list is taken by its box number; it adds 10 diamonds and leaves
		// one history entry.
		Call(WebApiManager.StartApiBoxGet(new[] { list.ResponseData.u_box[0].box_no }));
		WebApiManager.ApiBoxHistory history = Call(WebApiManager.StartApiBoxHistory());

		Assert.Equal(diamonds + 10, player.TotalDiamonds);
		Assert.Single(history.ResponseData.u_box_history);
	}

	[Fact]
	public void TreasureBoxOpens()
	{
		StartPlayer();

		// Opens one iron box; the count of 0 afterwards shows the new player held exactly one.
		Call(WebApiManager.StartApiTreasureBoxOpen((int)TreasureBoxId.Iron, 1));

		Assert.Equal(0, AppClient.GetPlayerTreasureBox(TreasureBoxId.Iron).treasure_box_num);
	}
}
