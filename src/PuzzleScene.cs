/*
 * Runs one puzzle battle as a seven-state machine registered in PostInit. Ready waits for app
 * data; Setup builds the enemy, team and UI windows and posts the start request; StageIntro walks
 * a stepped intro sequence; Main runs play until a clear, a loss or a quit. EndResult or Retire
 * then report to the server, and End fades out and loads the home scene. States change only
 * through sm.ReserveState, and the apiComplete flag set by the request coroutines gates the Setup,
 * EndResult and Retire ticks. CharaList holds the six team members from SetupUnits and feeds the
 * stage, the intro power window, the reward math and the result requests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;

/// <summary>
/// Members used here but not declared, such as stateMachine, PrevSceneName, GetUiPrefab,
/// InstantiateUiPrefab and LoadLevel, come from SceneBase.
/// </summary>
public class PuzzleScene : SceneBase
{
    private float waitTimer;
    /// <summary>
    /// Shared by the request coroutines and the tick methods: a coroutine clears it when it starts
    /// and sets it when done, and Setup_Tick, EndResult_Tick and Retire_Tick poll it before
    /// advancing.
    /// </summary>
    private bool apiComplete;
    /// <summary>
    /// True when the scene opened without ready app data or without a previous scene, and also set
    /// for the third tutorial. It makes setup pick the enemy from app options, repopulate the team
    /// and post the start request.
    /// </summary>
    private bool startFromBattle;

    /// <summary>
    /// Values double as state-machine indices, and PostInit reserves End + 1 slots, so End must
    /// stay the last value.
    /// </summary>
    public enum State
    {
        Ready,
        Setup,
        StageIntro,
        Main,
        EndResult,
        Retire,
        End
    }

    private MainCamera mainCamera;
    public PuzzleStage PuzzleStage;
    public BattleIntroPower BattleIntroPower;
    public BattleIntroInfo BattleIntroInfo;
    public BattleIntro BattleIntro;
    public BattleEndWindow BattleEndWindow;
    public PauseWindow PauseWindow;
    /// <summary>
    /// Six team slots in fixed order. Slot 0 gets the leader exp multiplier, slot 1 the sub
    /// multiplier, and slots 2 to 5 the other multiplier; slots 2 to 5 are also the ids shown by
    /// the intro power window.
    /// </summary>
    private PuzzleChara[] CharaList = new PuzzleChara[6];
    public StageInfo StageInfo;
    /// <summary>
    /// Score captured before the victory bonus is added in EndResult_Enter; the end window is shown
    /// with this value.
    /// </summary>
    private ulong baseScore;

    // Ready
    public void Ready_Enter(StateMachine sm)
    {
        // player wasn't on path or appdata wasn't ready
        // for some reason. apply appsettings to test the puzzle.

        // also check if the scene was launched with no pre-scene.
        if (!AppClient.IsDataReady || string.IsNullOrEmpty(PrevSceneName))
            startFromBattle = true;
    }

    /// <summary>
    /// Polls every frame until app data is ready, so nothing in Setup reads the databases before
    /// then.
    /// </summary>
    public void Ready_Tick(StateMachine sm)
    {
        if (AppClient.IsDataReady)
            sm.ReserveState((int)State.Setup);
    }
    public void Ready_Exit(StateMachine sm)
    {
        // Applies the configured frame rate before setup starts; End_Tick applies it again just
        // before leaving the scene.
        Application.targetFrameRate = AppClient.AppOptions.FrameRate;
    }

    // Setup
    public void Setup_Enter(StateMachine sm)
    {
        PlayerData playerData = ResourceManager.PlayerData;
        CharacterDatabase characterDatabase = ResourceManager.CharacterDatabase;
        // Clears any stored result from an earlier battle, so the result saved later comes only
        // from this one.
        playerData.SetBattleResult(null);

        // get main camera
        mainCamera = Engine.MainCamera;
        mainCamera.InterpRate = 0.1f;

        // Without a normal entry path, the enemy comes from app options; if the override id is not
        // found, a fixed fallback enemy id and level are used instead.
        if (startFromBattle)
        {
            EnemyData overrideEnemy = ResourceManager.CharacterDatabase.GetEnemyData(AppClient.AppOptions.EnemyOverrideID);
            if (overrideEnemy != null)
            {
                playerData.SetEnemyID(overrideEnemy.EnemyId);
                playerData.SetEnemyLevel(AppClient.AppOptions.EnemyOverrideLevel);
            }
            else
            {
                playerData.SetEnemyID(30350000);
                playerData.SetEnemyLevel(10);
            }
        }
        
        // StageInfo must exist before the windows below, since the end window and the boss info
        // read it.
        StageInfo = new StageInfo();
        ulong enemyId = playerData.EnemyID;
        EnemyData enemyData = characterDatabase.GetEnemyData(enemyId);
        StageInfo.Setup(enemyData, playerData.EnemyLevel);

        // sound
        List<string> cueSheets = new List<string>
        {
            "BuiltIn",
            "Common",
            "Battle"
        };

        // Matches the loaded cue sheets to this list of three sheets.
        CriAudioManager audioManager = CriAudioManager.Instance;
        audioManager.MatchCueSheets(cueSheets);

        // fade out
        UIManager.FadeController.StartState(FadeController.EState.Black, false, 1f);

        // unit list
        SetupUnits();

        // setup 
        GameObject prefab = GetUiPrefab("PuzzleStage") ?? PuzzleStage.BlankUiPrefab("PuzzleStage");
        GameObject uiInstance = null;
        // Every window except BattleIntroPower falls back to a blank prefab when none is found.
        // Later code dereferences PuzzleStage, PauseWindow, BattleIntroInfo, BattleIntro and
        // BattleEndWindow without null checks.
        if (prefab != null)
        {
            uiInstance = InstantiateUiPrefab(prefab, true);
            PuzzleStage = uiInstance.GetComponentInChildren<PuzzleStage>(true);
            // Needs CharaList already filled by SetupUnits, which is why SetupUnits runs first.
            PuzzleStage.Setup(CharaList, StageInfo.IsTutorial);
        }

        prefab = GetUiPrefab("PauseWindow") ?? PuzzleStage.BlankUiPrefab("PauseWindow");
        if (prefab != null)
        {
            uiInstance = InstantiateUiPrefab(prefab, true);
            PauseWindow = uiInstance.GetComponent<PauseWindow>();
            PauseWindow.gameObject.SetActive(false);
        }

        prefab = GetUiPrefab("BattleIntroInfo") ?? PuzzleStage.BlankUiPrefab("BattleIntroInfo");
        if (prefab != null)
        {
            uiInstance = InstantiateUiPrefab(prefab, true);
            BattleIntroInfo = uiInstance.GetComponent<BattleIntroInfo>();
            BattleIntroInfo.HideMenu();
        }

        prefab = GetUiPrefab("BattleIntro") ?? PuzzleStage.BlankUiPrefab("BattleIntro");
        if (prefab != null)
        {
            uiInstance = InstantiateUiPrefab(prefab, true);
            BattleIntro = uiInstance.GetComponentInChildren<BattleIntro>();
            BattleIntro.HideMenu();
        }

        prefab = GetUiPrefab("BattleEndWindow") ?? PuzzleStage.BlankUiPrefab("BattleEndWindow");
        if (prefab != null)
        {
            uiInstance = InstantiateUiPrefab(prefab, true);
            BattleEndWindow = uiInstance.GetComponent<BattleEndWindow>();
            BattleEndWindow.SetStageInfo(StageInfo);
            BattleEndWindow.HideWindow();
        }

        // There is no blank fallback here, and GetComponent may return null, so BattleIntroPower
        // can stay null. StageIntro_Tick then goes straight to the info window.
        prefab = GetUiPrefab("BattleIntroPower");
        if (prefab != null)
        {
            uiInstance = InstantiateUiPrefab(prefab, true);
            BattleIntroPower = uiInstance.GetComponent<BattleIntroPower>();

            if(BattleIntroPower != null)
            {
                // Passes the ids of slots 2 to 5 only, leaving out the two slots that get the
                // leader and sub multipliers.
                BattleIntroPower.Setup(new ulong[] { CharaList[2].Chara.Id,
                CharaList[3].Chara.Id,
                CharaList[4].Chara.Id,
                CharaList[5].Chara.Id });

                BattleIntroPower.gameObject.SetActive(false);
            }
        }

        mainCamera.Reset();
        // Boss info is set after the camera reset, once StageInfo and the stage both exist.
        PuzzleStage.SetBossInfo(StageInfo);

        // Set after SetupUnits has run, so for this tutorial it only makes StartBattleApi post the
        // start request; the team is not repopulated.
        if (PuzzleStage.IsTutorial &&
            PuzzleStage.Tutorial.TutorialType == PuzzleTutorial.ETutorialType.Tutorial3)
            startFromBattle = true;

        // Setup_Tick waits on apiComplete, which this coroutine sets.
        StartCoroutine(StartBattleApi());
    }

    /// <summary>
    /// Builds the six PuzzleChara entries from the player's chosen unit ids. A unit gets the
    /// secondary panel colour when an earlier unit still on its primary colour shares its colour
    /// type. Example: colour types A, B, A, A give slot 2 the secondary colour (it matches slot 0).
    /// Slot 3 also gets it, since slot 2 is skipped and slot 0 still matches.
    /// </summary>
    private void SetupUnits()
    {
        PlayerData playerData = ResourceManager.PlayerData;
        CharacterDatabase characterDatabase = ResourceManager.CharacterDatabase;

        // rewrite the playerdata's team names if we started from scene
        if (startFromBattle)
            playerData.PopulateOtherCharas();

        AppSettings.Option options = AppClient.AppOptions;

        for (int i = 0; i < CharaList.Length; i++)
        {
            // create chara
            CharaList[i] = new PuzzleChara();
            // UseCharaIDs must hold at least six ids, one per slot.
            ulong charaId = playerData.UseCharaIDs[i];
            UnitInfo unitData = characterDatabase.GetUnitData(charaId);
            // The second argument is true only for slots 0 and 1.
            CharaList[i].Setup(unitData, i <= 1);

            // Scans earlier slots from nearest to first; the first match still on the primary
            // colour switches this slot and stops the scan.
            for (int j = i - 1; j >= 0; --j)
            {
                // previous is already set
                if (CharaList[j].UseSecondaryColor)
                    continue;


                if (CharaList[i].Chara.UnitPanelColorType ==
                    CharaList[j].Chara.UnitPanelColorType)
                {
                    CharaList[i].SetSecondaryColor(true);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Posts the start request only when startFromBattle is set and waits for it. It sets
    /// apiComplete on every path, including a non-OK status, so Setup_Tick can advance either way.
    /// </summary>
    private IEnumerator StartBattleApi()
    {
        apiComplete = false;

        if (startFromBattle)
        {
            var webApi = WebApiManager.CreateApiPuzzleStart();
            var card = ResourceManager.StoryCardDatabase.GetCurrentCard();
            var playerData = ResourceManager.PlayerData;
            webApi.enemy_id = playerData.EnemyID;
            webApi.boost_type_1 = playerData.BoostStat1;
            webApi.boost_type_2 = playerData.BoostStat2;
            webApi.boost_type_3 = playerData.BoostStat3;
            webApi.boost_type_4 = playerData.BoostStat4;
            webApi.story_card_id = ResourceManager.StoryCardDatabase.GetCurrentCard().Id;
            webApi.mission_id = ResourceManager.StoryCardDatabase.GetCurrentMission().Id;
            // The unit list follows CharaList slot order.
            webApi.unit_id_list = new ulong[CharaList.Length];
            for (int i = 0; i < CharaList.Length; i++)
                webApi.unit_id_list[i] = CharaList[i].Chara.Id;

            webApi.Post();
            // Suspends the coroutine frame by frame until the request reports done.
            yield return new WaitUntil(() => webApi.IsDone);

            //response
            if (webApi.StatusCode != WebApiStatus.OK)
            {
                apiComplete = true;
                yield break;
            }

            var response = webApi.ResponseData;
        }
        
        apiComplete = true;
        yield break;
    }

    /// <summary>
    /// Moves to the intro once the start coroutine has finished.
    /// </summary>
    public void Setup_Tick(StateMachine sm)
    {
        if (apiComplete)
            sm.ReserveState((int)State.StageIntro);
    }

    public void Setup_Exit(StateMachine sm)
    {
    }

    // StageIntro
    public void StageIntro_Enter(StateMachine sm)
    {
        // Stops whatever music is playing so step 1 can start the battle music fresh.
        CriAudioManager.Instance.StopBGM();
    }

    public void StageIntro_Tick(StateMachine sm)
    {
        // Step is a per-state counter. Each case breaks early until its condition holds, then
        // advances. A tutorial steps through 3, 4 and 5 one tick each without showing windows, and
        // at step 6 it waits on the tutorial intro instead of BattleIntro.
        switch (sm.CurrentState.Step)
        {
            // wait for setup
            case 0:
                // do nothing until game is ready
                if (!PuzzleStage.IsGameReady())
                    break;

                // Fades in only once the stage reports the game ready, which covers the black
                // screen set in Setup.
                UIManager.FadeController.StartState(FadeController.EState.FadeIn, false, 1f);
                sm.CurrentState.Step++;
                break;
            // chara flyin and figure spawns
            case 1:
                // The loading window must close before the music and the fly-ins start.
                if (UIManager.LoadingWindow.IsActive)
                    break;

                if(PuzzleStage.BossPortrait.IsBoss)
                    CriAudioManager.Instance.PlayBGM(SoundId.BGM_09_BattleBoss);
                else
                    CriAudioManager.Instance.PlayBGM(SoundId.BGM_05_Battle);

                PuzzleStage.PlayCharaFlyin();
                sm.CurrentState.Step++;
                break;
            // do first block spawn but dont move the board
            case 2:
                // wait for arrival flyins to finish
                if (!PuzzleStage.IsFlyinDone)
                {
                    break;
                }

                // The board gets its first blocks here; play itself starts in Main_Enter.
                PuzzleStage.StartFirstSpawn();
                sm.CurrentState.Step++;
                break;

            case 3:
                // Once setup is done, a tutorial moves on without windows. With a power window, it
                // is shown and step 4 waits for it; without one, the info window is shown and the
                // counter jumps to 5.
                if (PuzzleStage.IsSettingUpGame)
                    break;

                if (PuzzleStage.IsTutorial)
                    sm.CurrentState.Step++;
                else if (BattleIntroPower != null)
                {
                    BattleIntroPower.Show();
                    sm.CurrentState.Step++;
                }
                else
                {
                    BattleIntroInfo.ShowMenu();
                    BattleIntroInfo.SetStageInfo(StageInfo, PuzzleStage);
                    sm.CurrentState.Step = 5;
                }
                break;

            case 4:
                if (PuzzleStage.IsTutorial)
                    sm.CurrentState.Step++;
                else if (BattleIntroPower == null || BattleIntroPower.IsComplete)
                {
                    // The power window is hidden before the info window appears, so the two are
                    // not shown together.
                    if (BattleIntroPower != null)
                        BattleIntroPower.gameObject.SetActive(false);

                    BattleIntroInfo.ShowMenu();
                    BattleIntroInfo.SetStageInfo(StageInfo, PuzzleStage);
                    sm.CurrentState.Step = 5;
                }
                break;
            // show stageinfo if not tutorial
            case 5:
                if (PuzzleStage.IsTutorial)
                    sm.CurrentState.Step++;
                else
                {
                    // Waits for the info window to finish, then swaps it for the BattleIntro
                    // window.
                    if (!BattleIntroInfo.IsDone)
                        break;

                    BattleIntroInfo.HideMenu();
                    BattleIntro.SetStageInfo(StageInfo);
                    BattleIntro.ShowMenu();

                    sm.CurrentState.Step++;
                }
                break;
            case 6:
                if (PuzzleStage.IsTutorial)
                {
                    // A tutorial waits for its own intro to finish instead of BattleIntro.
                    if (PuzzleStage.Tutorial.IsIntroDone)
                        sm.CurrentState.Step++;
                }
                else
                {
                    if (BattleIntro.IsDone)
                    {
                        BattleIntro.HideMenu();
                        sm.CurrentState.Step++;
                    }
                }
                break;
            // trigger next state!
            case 7:
                // The counter stays at 7, and Main is reserved on each tick until the state
                // changes.
                sm.ReserveState((int)State.Main);
                break;

        }
    }

    public void StageIntro_Exit(StateMachine sm)
    {
    }

    // BattleMain
    public void Main_Enter(StateMachine sm)
    {
        // Starts play on the board set up during the intro.
        PuzzleStage.StartGame();
    }

    public void Main_Tick(StateMachine sm)
    {
        // The quit request is checked first, so a retire takes precedence over a clear or a loss
        // on the same tick.
        if (PauseWindow.RequestQuit)
        {
            sm.ReserveState((int)State.Retire);
            return;
        }

        // In a tutorial, the result is held back until the tutorial allows it.
        if (PuzzleStage.IsTutorial && !PuzzleStage.Tutorial.ShowResult)
            return;

        // Only the wait clear states trigger the result screen.
        if (PuzzleStage.ClearState == PuzzleStage.EClearState.ClearWait || 
            PuzzleStage.ClearState == PuzzleStage.EClearState.LostWait)
            sm.ReserveState((int)State.EndResult);
    }

    public void Main_Exit(StateMachine sm)
    {
    }
    /// <summary>
    /// Returns rate percent of basecoin, rounded up. Examples: 123 at rate 10 gives 12.3, which
    /// rounds to 12, and since 12.3 &gt; 12 it returns 13. 125 at rate 10 gives 12.5, which rounds
    /// away to 13, and 13 is returned. 250 at rate 10 gives exactly 25.
    /// </summary>
    private int BonusRoundCoinUp(int basecoin, float rate)
    {
        double coin1 = basecoin / 100.0 * rate;
        int resultCoin = (int)Math.Round(coin1, 0, MidpointRounding.AwayFromZero);  //四捨五入
        if (coin1 > resultCoin) // 切り上げ
            resultCoin += 1;

        return resultCoin;
    }

    // 戦闘結果画面
    public void EndResult_Enter(StateMachine sm)
    {
        BattleResultData result = PuzzleStage.BattleResult;

        // Captured before the victory bonus below is added to result.Score.
        baseScore = result.Score;
        // Computed as 1 minus the boss's remaining life fraction. For example, Life 300 of MaxLife
        // 1000 gives 0.7. This value scales exp on a loss and is sent as reduce_hp.
        result.RemainingEnemyHPRate = (1.0f - ((float)PuzzleStage.BossPortrait.Life / (float)PuzzleStage.BossPortrait.MaxLife));
        var card = ResourceManager.StoryCardDatabase.GetCurrentCard();
        // missionIndex supplies the enemy coin and exp used below.
        var missionIndex = ResourceManager.StoryCardDatabase.GetMissionIndex(card, card.progress.mission_idx);

        // In a tutorial that doesn't process results, no rewards are given and no request is sent.
        // apiComplete keeps its true value from setup, so EndResult_Tick shows the window at once.
        if (PuzzleStage.IsTutorial && !PuzzleStage.Tutorial.ProcessBattleResult)
            return;

        GlobalSettings global = ResourceManager.GlobalDatabase.GetGlobalSettings();
        PlayerData playerData = ResourceManager.PlayerData;

        // gain points
        if (result.IsVictory)
        {
            // Truncated to an int. For example, BasePoints 10 with fPointBonus 1.5 gives 15, while
            // a loss gives the plain BasePoints.
            result.PointGain = (int)(global.BasePoints * global.fPointBonus);
            result.Score += StageInfo.EnemyData.BonusScore;
        }
        else
        {
            result.PointGain = global.BasePoints;
        }
        
        // gain coins
        if (result.IsVictory)
        {
            // Coin chain example: EnemyCoin 200 with mansion Coin 5 adds 10, giving 210. RushCoin
            // 30 brings it to 240. With the boost item and CoinBoost 150, CoinGain becomes 360;
            // without the item it is 240.
            int coin = missionIndex.EnemyCoin;

            //ミッションコイン増加
            int mansionLevel = AppClient.GetMansionLevel();
            MansionExp buffData = ResourceManager.MansionDatabase.GetMansionExpDataByLevel(mansionLevel);
            if (buffData != null)
            {
                var bonuscoin = BonusRoundCoinUp(coin, buffData.Coin);
                coin = coin + bonuscoin;
            }

            //ラッシュコイン
            coin += result.RushCoin;

            // 獲得コインアップ
            if (playerData.BoostItem2)
            {
                // CoinBoostRate is recorded from fCoinBoost, while the gain itself is CoinBoost
                // percent of the coin total.
                result.CoinBoostRate = global.fCoinBoost;
                result.CoinGain = BonusRoundCoinUp(coin, global.CoinBoost);
            }
            else
            {
                result.CoinBoostRate = 0.0f;
                result.CoinGain = coin;
            }
        }
        else
        {
            // A loss gives no coins, and CoinBoostRate is left as it was.
            result.CoinGain = 0;
        }

        // result
        PlayerData player = ResourceManager.PlayerData;
        // The totals before this battle's gains are kept in the result before they are added
        // below.
        result.CoinPrev = player.Coins;
        result.PointPrev = player.ShoppingPoint;

        player.AddCoins(result.CoinGain);
        player.AddShoppingPoint(result.PointGain);

        // player chara count
        result.CharaIds = new ulong[CharaList.Length];
        result.CharaExpPrev = new ulong[CharaList.Length];
        result.CharaExpGain = new ulong[CharaList.Length];
        result.CharaPopList = new int[CharaList.Length];

        GlobalSettings globalSettings = ResourceManager.GlobalDatabase.GetGlobalSettings();
        CharacterDatabase charaDatabase = ResourceManager.CharacterDatabase;

        // set chara ids
        float useExp = missionIndex.EnemyExp;
        for (int i = 0; i < CharaList.Length; ++i)
        {
            UnitInfo info = CharaList[i].Chara;
            result.CharaIds[i] = info.Id;
            result.CharaExpPrev[i] = info.variant.Exp;
            result.CharaPopList[i] = CharaList[i].PopCount;

            // skip if character isn't owned
            ulong ownedId = AppClient.GetPlayerUnit(CharaList[i].Chara.Id);
            // Units the player doesn't own get no exp.
            if (ownedId == 0)
                continue;

            // skip if already maxxed
            if (info.variant.Level >= info.variant.MaxLevel)
                continue;

            float myExp = useExp;

            // determine experience bonus
            if (i == 0)
                    myExp *= (globalSettings.LeaderCharaExpMultiplier / 100f);
            else if (i == 1)
                    myExp *= (globalSettings.SubCharaExpMultiplier / 100f);
            else
                    myExp *= (globalSettings.OtherCharaExpMultiplier / 100f);

            // determine loss bonus
            if (!result.IsVictory)
                myExp = myExp * result.RemainingEnemyHPRate * (globalSettings.LoseExpCoefficient / 100f);
            
            // Example: mission exp 100 with leader multiplier 150 gives 150. A loss at rate 0.7
            // with coefficient 50 gives 52.5, which CeilToInt raises to 53.
            result.CharaExpGain[i] = (ulong)Mathf.CeilToInt(myExp);
            // The new exp is written to the database immediately, before the result request is
            // sent.
            charaDatabase.SetUnitExp(info.Id, info.variant.Exp + result.CharaExpGain[i]);
        }

        // save result

        player.SetBattleResult(result);
        // The result is stored and settings are saved before the request coroutine starts.
        AppClient.SaveSettings();

        // send api battleResult
        StartCoroutine(EndBattleApi());
    }

    /// <summary>
    /// Picks the result request by the current story card type and waits for it. apiComplete is set
    /// after the nested coroutine ends, whatever the response status, so EndResult_Tick advances
    /// either way.
    /// </summary>
    IEnumerator EndBattleApi()
    {
        apiComplete = false;

        var card = ResourceManager.StoryCardDatabase.GetCurrentCard();
        var cardType = card.CardType;
        switch (cardType)
        {
            case StoryCardType.ScoreAttack:
                yield return StartCoroutine(EndScoreBattleApi());
                break;

            case StoryCardType.Bingo:
            case StoryCardType.EventBingo:
                yield return StartCoroutine(EndBingoBattleApi());
                break;

            default:
                yield return StartCoroutine(EndStandardBattleApi());
                break;
        }

        apiComplete = true;
        yield return null;
    }

    /// <summary>
    /// Fills the result request from PuzzleStage.BattleResult. The score-attack and bingo versions
    /// below fill the same fields and differ only in the request they create. On a non-OK status it
    /// returns without setting apiComplete, which the caller then sets.
    /// </summary>
    IEnumerator EndStandardBattleApi()
    {
        var webApi = WebApiManager.CreateApiPuzzleResult();
        BattleResultData result = PuzzleStage.BattleResult;
        var playerData = ResourceManager.PlayerData;

        webApi.win_flag = result.IsVictory ? 1 : 0;
        webApi.score = result.Score;
        webApi.leader_skill_count = result.MainSkillCount;
        webApi.sub_skill_count = result.SubSkillCount;
        webApi.fever_mode_count = result.FeverCount;
        webApi.delete_block = result.TotalPopCount;
        webApi.delete_bomb = result.BombPopCount;
        webApi.get_coin = result.CoinGain;
        // The HP rate is sent as a whole percent, truncated toward zero.
        webApi.reduce_hp = (int)(result.RemainingEnemyHPRate * 100.0f);
        webApi.rush_time = result.EnteredRush ? 1 : 0;

        webApi.combo = result.MaxCombo;
        webApi.delete_count = result.TotalCobmo;
        webApi.delete_piece_leader = result.MainPopCount;
        webApi.delete_piece_sub = result.SubPopCount;
        // Other pops are the chara total minus leader and sub. For example, 50 total, 20 leader
        // and 10 sub give 20.
        webApi.delete_piece_other = result.CharaPopCount - (result.MainPopCount + result.SubPopCount);
        webApi.chain_info = result.ChainInfo.ToArray();
        webApi.shape_bonus_info = result.ShapeInfo.ToArray();
        webApi.create_block_list = result.SizePopCount.ToArray();

        // Flattens the dictionary into one entry per key in its enumeration order; an empty
        // dictionary gives an empty array.
        var pieceList = new WebApiManager.DeletePieceTypeIdList[result.PiecePopList.Count];
        int index = 0;
        foreach (var key in result.PiecePopList.Keys)
        {
            pieceList[index] = new WebApiManager.DeletePieceTypeIdList();
            pieceList[index].piece_type_id = key;
            pieceList[index].count = result.PiecePopList[key];
            index++;
        }
        webApi.delete_piece_type_id_list = pieceList;

        var categoryList = new WebApiManager.DeletePieceCategoryList[result.PieceCategoryPopList.Count];
        index = 0;
        foreach (var key in result.PieceCategoryPopList.Keys)
        {
            categoryList[index] = new WebApiManager.DeletePieceCategoryList();
            categoryList[index].piece_category = key;
            categoryList[index].count = result.PieceCategoryPopList[key];
            index++;
        }
        webApi.delete_piece_category_list = categoryList;

        webApi.Post();
        yield return new WaitUntil(() => webApi.IsDone);

        //response
        if (webApi.StatusCode != WebApiStatus.OK)
            yield break;

        apiComplete = true;
    }

    /// <summary>
    /// Same fields as the standard result, posted through the score-attack request.
    /// </summary>
    IEnumerator EndScoreBattleApi()
    {
        var webApi = WebApiManager.CreateApiPuzzleResultScoreAttack();
        BattleResultData result = PuzzleStage.BattleResult;
        var playerData = ResourceManager.PlayerData;

        webApi.win_flag = result.IsVictory ? 1 : 0;
        webApi.score = result.Score;
        webApi.leader_skill_count = result.MainSkillCount;
        webApi.sub_skill_count = result.SubSkillCount;
        webApi.fever_mode_count = result.FeverCount;
        webApi.delete_block = result.TotalPopCount;
        webApi.delete_bomb = result.BombPopCount;
        webApi.get_coin = result.CoinGain;
        webApi.reduce_hp = (int)(result.RemainingEnemyHPRate * 100.0f);
        webApi.rush_time = result.EnteredRush ? 1 : 0;
        webApi.combo = result.MaxCombo;
        webApi.delete_count = result.TotalCobmo;
        webApi.delete_piece_leader = result.MainPopCount;
        webApi.delete_piece_sub = result.SubPopCount;
        webApi.delete_piece_other = result.CharaPopCount - (result.MainPopCount + result.SubPopCount);
        webApi.chain_info = result.ChainInfo.ToArray();
        webApi.shape_bonus_info = result.ShapeInfo.ToArray();
        webApi.create_block_list = result.SizePopCount.ToArray();

        var pieceList = new WebApiManager.DeletePieceTypeIdList[result.PiecePopList.Count];
        int index = 0;
        foreach (var key in result.PiecePopList.Keys)
        {
            pieceList[index] = new WebApiManager.DeletePieceTypeIdList();
            pieceList[index].piece_type_id = key;
            pieceList[index].count = result.PiecePopList[key];
            index++;
        }
        webApi.delete_piece_type_id_list = pieceList;

        var categoryList = new WebApiManager.DeletePieceCategoryList[result.PieceCategoryPopList.Count];
        index = 0;
        foreach (var key in result.PieceCategoryPopList.Keys)
        {
            categoryList[index] = new WebApiManager.DeletePieceCategoryList();
            categoryList[index].piece_category = key;
            categoryList[index].count = result.PieceCategoryPopList[key];
            index++;
        }
        webApi.delete_piece_category_list = categoryList;

        webApi.Post();
        yield return new WaitUntil(() => webApi.IsDone);

        //response
        if (webApi.StatusCode != WebApiStatus.OK)
            yield break;

        apiComplete = true;
    }

    /// <summary>
    /// Same fields as the standard result, posted through the bingo request, which serves both
    /// Bingo and EventBingo cards.
    /// </summary>
    IEnumerator EndBingoBattleApi()
    {
        var webApi = WebApiManager.CreateApiPuzzleResultBingo();
        BattleResultData result = PuzzleStage.BattleResult;
        var playerData = ResourceManager.PlayerData;

        webApi.win_flag = result.IsVictory ? 1 : 0;
        webApi.score = result.Score;
        webApi.leader_skill_count = result.MainSkillCount;
        webApi.sub_skill_count = result.SubSkillCount;
        webApi.fever_mode_count = result.FeverCount;
        webApi.delete_block = result.TotalPopCount;
        webApi.delete_bomb = result.BombPopCount;
        webApi.get_coin = result.CoinGain;
        webApi.reduce_hp = (int)(result.RemainingEnemyHPRate * 100.0f);
        webApi.rush_time = result.EnteredRush ? 1 : 0;
        webApi.combo = result.MaxCombo;
        webApi.delete_count = result.TotalCobmo;
        webApi.delete_piece_leader = result.MainPopCount;
        webApi.delete_piece_sub = result.SubPopCount;
        webApi.delete_piece_other = result.CharaPopCount - (result.MainPopCount + result.SubPopCount);
        webApi.chain_info = result.ChainInfo.ToArray();
        webApi.shape_bonus_info = result.ShapeInfo.ToArray();
        webApi.create_block_list = result.SizePopCount.ToArray();

        var pieceList = new WebApiManager.DeletePieceTypeIdList[result.PiecePopList.Count];
        int index = 0;
        foreach (var key in result.PiecePopList.Keys)
        {
            pieceList[index] = new WebApiManager.DeletePieceTypeIdList();
            pieceList[index].piece_type_id = key;
            pieceList[index].count = result.PiecePopList[key];
            index++;
        }
        webApi.delete_piece_type_id_list = pieceList;

        var categoryList = new WebApiManager.DeletePieceCategoryList[result.PieceCategoryPopList.Count];
        index = 0;
        foreach (var key in result.PieceCategoryPopList.Keys)
        {
            categoryList[index] = new WebApiManager.DeletePieceCategoryList();
            categoryList[index].piece_category = key;
            categoryList[index].count = result.PieceCategoryPopList[key];
            index++;
        }
        webApi.delete_piece_category_list = categoryList;

        webApi.Post();
        yield return new WaitUntil(() => webApi.IsDone);

        //response
        if (webApi.StatusCode != WebApiStatus.OK)
            yield break;

        apiComplete = true;
    }

    public void EndResult_Tick(StateMachine sm)
    {
        switch(sm.CurrentState.Step)
        {
            // Waits for the result request to finish, then shows the win window with the team
            // models, rush flag and chara info, or the loss window with the boss models.
            case 0:
                if(apiComplete)
                {
                    BattleResultData result = PuzzleStage.BattleResult;
                    if (result.IsVictory)
                    {
                        BattleEndWindow.ShowWinWindow(baseScore,PuzzleStage.Models[0], PuzzleStage.Models[1],PuzzleStage.IsRushTime,PuzzleStage.MainCharaInfo,PuzzleStage.SubCharaInfo);
                    }
                    else
                    {
                        BattleEndWindow.ShowLossWindow(baseScore, PuzzleStage.BossPortrait.Model1, PuzzleStage.BossPortrait.Model2);
                    }
                    sm.CurrentState.Step++;
                }
                break;

            case 1:
                // In a tutorial, the end window is not closed out until the tutorial finishes.
                if (PuzzleStage.IsTutorial && !PuzzleStage.Tutorial.IsDone)
                    break;

                if (BattleEndWindow.IsDone)
                {
                    if (PuzzleStage.BattleResult.IsVictory)
                    {
                        // The result music is only started if it isn't already the last one
                        // played, so a running track isn't restarted.
                        if(CriAudioManager.Instance.LastPlayedBGM != SoundId.BGM_04_Result)
                            CriAudioManager.Instance.PlayBGM(SoundId.BGM_04_Result);
                    }
                    else
                    {
                        if (CriAudioManager.Instance.LastPlayedBGM != SoundId.BGM_10_ResultLose)
                            CriAudioManager.Instance.PlayBGM(SoundId.BGM_10_ResultLose);
                    }

                    sm.ReserveState((int)State.End);
                }
                break;
        }
    }

    public void EndResult_Exit(StateMachine sm)
    {
    }

    // 戦闘中離脱
    public void Retire_Enter(StateMachine sm)
    {
        // set result
        BattleResultData result = PuzzleStage.BattleResult;
        // A retire is recorded as a loss with no rewards computed, and it is saved before the
        // retire request is sent.
        result.IsVictory = false;
        result.IsRetire = true;
        PlayerData player = ResourceManager.PlayerData;
        player.SetBattleResult(result);
        AppClient.SaveSettings();

        // stop audio
        CriAudioManager.Instance.StopBGM();
        // Stops looping sounds as well as the music, since play is cut off mid-battle.
        CriAudioManager.Instance.StopAllLoops();
        StartCoroutine(RetireBattleApi());
    }

    /// <summary>
    /// Picks the retire request by the current story card type, like EndBattleApi does, and sets
    /// apiComplete after it ends whatever the status.
    /// </summary>
    IEnumerator RetireBattleApi()
    {
        apiComplete = false;

        var card = ResourceManager.StoryCardDatabase.GetCurrentCard();
        var cardType = card.CardType;
        switch (cardType)
        {
            case StoryCardType.ScoreAttack:
                yield return StartCoroutine(RetireScoreBattleApi());
                break;

            case StoryCardType.Bingo:
            case StoryCardType.EventBingo:
                yield return StartCoroutine(RetireBingoBattleApi());
                break;

            default:
                yield return StartCoroutine(RetireStandardBattleApi());
                break;
        } 

        apiComplete = true;
    }

    IEnumerator RetireStandardBattleApi()
    {
        apiComplete = false;
        
        // The retire request is posted with no fields set here.
        var webApi = WebApiManager.CreateApiPuzzleRetire();

        webApi.Post();
        yield return new WaitUntil(() => webApi.IsDone);

        //response
        if (webApi.StatusCode != WebApiStatus.OK)
            yield break;

        apiComplete = true;
        
    }

    IEnumerator RetireScoreBattleApi()
    {
        apiComplete = false;

        // Score-attack version of the retire request, also posted with no fields set here.
        var webApi = WebApiManager.CreateApiPuzzleRetireScoreAttack();

        webApi.Post();
        yield return new WaitUntil(() => webApi.IsDone);

        //response
        if (webApi.StatusCode != WebApiStatus.OK)
            yield break;

        apiComplete = true;
    }

    IEnumerator RetireBingoBattleApi()
    {
        apiComplete = false;

        // Bingo version, used for both Bingo and EventBingo cards.
        var webApi = WebApiManager.CreateApiPuzzleRetireBingo();

        webApi.Post();
        yield return new WaitUntil(() => webApi.IsDone);

        //response
        if (webApi.StatusCode != WebApiStatus.OK)
            yield break;

        apiComplete = true;
    }

    public void Retire_Tick(StateMachine sm)
    {
        // Leaves for End once the retire request coroutine has finished.
        if (apiComplete)
            sm.ReserveState((int)State.End);
    }

    public void Retire_Exit(StateMachine sm)
    {
    }

    // End
    public void End_Enter(StateMachine sm)
    {
        // Starts the fade out; End_Tick waits for it to reach black.
        UIManager.FadeController.StartState(FadeController.EState.FadeOut, false, 1f);
    }

    public void End_Tick(StateMachine sm)
    {
        if (UIManager.FadeController.CurrentState == FadeController.EState.Black)
        {
            // Shared piece materials are cleared only once the screen is fully black, just before
            // the scene is left.
            PieceVisual.ClearMaterialList();

            Application.targetFrameRate = AppClient.AppOptions.FrameRate;
            // Loads the home scene once the screen is black.
            LoadLevel("HomeScene");
        }
    }

    public void End_Exit(StateMachine sm)
    {
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    protected override void PostInit()
    {
        // The state machine is added as a component at runtime; each State value is registered at
        // its own index with its Enter, Tick and Exit handlers.
        stateMachine = gameObject.AddComponent<StateMachine>();
        // Sizes the machine to one slot per State value, 7 in all.
        stateMachine.Reset((int)State.End + 1);

        stateMachine.RegisterState((int)(State.Ready),
            State.Ready.ToString(),
            Ready_Enter,
            Ready_Tick,
            Ready_Exit);

        stateMachine.RegisterState((int)(State.Setup),
            State.Setup.ToString(),
            Setup_Enter,
            Setup_Tick,
            Setup_Exit);

        stateMachine.RegisterState((int)(State.StageIntro),
            State.StageIntro.ToString(),
            StageIntro_Enter,
            StageIntro_Tick,
            StageIntro_Exit);

        stateMachine.RegisterState((int)(State.Main),
            State.Main.ToString(),
            Main_Enter,
            Main_Tick,
            Main_Exit);

        stateMachine.RegisterState((int)(State.EndResult),
            State.EndResult.ToString(),
            EndResult_Enter,
            EndResult_Tick,
            EndResult_Exit);

        stateMachine.RegisterState((int)(State.Retire),
            State.Retire.ToString(),
            Retire_Enter,
            Retire_Tick,
            Retire_Exit);

        stateMachine.RegisterState((int)(State.End),
            State.End.ToString(),
            End_Enter,
            End_Tick,
            End_Exit);
    }
}
