/*
 * Loads bingo cards, score-attack thresholds and bonus units, either from a raw JSON array or from
 * an API master response, and tracks the player's progress through each card's missions.
 * setupProgress gives every card from GetCardAll and every mission it lists a fresh progress
 * object, then restores saved values from AppClient and derives the card counts. After a battle,
 * UpdateCurrentMission adds that battle's value to the current mission. CheckCurrentMission then
 * clears the mission once its target is met, and UpdateMission writes it back to the saved record
 * and recounts the card. The mission objects are shared with missionTable and the cards with
 * cardTable and bingoTable, so all progress lives on those table rows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Story cards: bingo cards, score attack, bonus units, and the player's progress through the missions
/// </summary>
public partial class StoryCardDatabase
{
    /// <summary>
    /// Wrapper with an info field, because JsonUtility cannot parse a top-level JSON array; the
    /// string overloads wrap the array as {"info": ...} to match it.
    /// </summary>
    [Serializable]
    public class scoreattack
    {
        public ScoreAttackInfo[] info;
    }

    /// <summary>
    /// Score attack thresholds
    /// </summary>
    private scoreattack scoreAttackTable;

    /// <summary>
    /// Coins a score attack is expected to give, per np_type
    /// </summary>
    private ScoreAttackEstimateCoinList scoreAttackEstimateCoinTable;

    /// <summary>
    /// Bingo cards (kept apart from cardTable: both tables load at the same time)
    /// </summary>
    private storycards bingoTable;

    //----------------------------------------
    // Bingo cards
    //----------------------------------------

    public void SetupBingoCard(string json)
    {
        bingoTable = JsonUtility.FromJson<storycards>("{ \"info\": " + json + "}");
    }

    public bool SetupBingoCard(WebApiManager.ApiMaster.Response response)
    {
        // With no rows in the response, the existing bingoTable is left untouched and false tells
        // the caller nothing was loaded.
        if (response.m_bingcard != null && response.m_bingcard.Length > 0)
        {
            bingoTable = new storycards();
            bingoTable.info = response.m_bingcard;
            for (int n = 0; n < bingoTable.info.Length; n++)
            {
                // Only the response path converts rows here; the string overload leaves StartTime,
                // EndTime and MissionIds unset.
                convertBingoCard(bingoTable.info[n]);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// A bingo master row: its dates, and one mission per square
    /// </summary>
    private static void convertBingoCard(StoryCardInfo card)
    {
        // date8 is split by decimal digits: 12345678 gives 1234, 56 and 78 as the year, month and
        // day parts passed to Utility.MakeTimestamp.
        card.StartTime = makeTimestamp(card.StartDate8, card.StartTime6);
        card.EndTime = makeTimestamp(card.EndDate8, card.EndTime6);
        card.BingIds = card.Bing;
        card.BingMassIds = card.BingMass;
        // A null BingMass yields an empty MissionIds array rather than null, so setupProgress
        // still builds an (empty) bingo mission list for the card.
        card.MissionIds = Array.ConvertAll(card.BingMassIds ?? new BingMassIds[0], c => new MissionIndex { MissionId = c.MissionId, BingNos = c.BingNos });
    }

    private static long makeTimestamp(int date8, int time6)
    {
        return Utility.MakeTimestamp(date8 / 10000, date8 / 100 % 100, date8 % 100, time6);
    }

    //----------------------------------------
    // Score attack
    //----------------------------------------

    public void SetupScoreAttack(string json)
    {
        // The raw JSON is wrapped into an object so it fits the scoreattack wrapper, then each row
        // is converted as in the response path.
        scoreAttackTable = JsonUtility.FromJson<scoreattack>("{ \"info\": " + json + "}");
        setupScoreAttack();
    }

    public bool SetupScoreAttack(WebApiManager.ApiMaster.Response response)
    {
        if (response.m_score_attack != null && response.m_score_attack.Length > 0)
        {
            scoreAttackTable = new scoreattack();
            scoreAttackTable.info = response.m_score_attack;
            setupScoreAttack();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Precondition: scoreAttackTable must already be set; both Setup overloads assign it just
    /// before calling this.
    /// </summary>
    private void setupScoreAttack()
    {
        for (int n = 0; n < scoreAttackTable.info.Length; n++)
        {
            scoreAttackTable.info[n].ConvertParam();
            scoreAttackTable.info[n].ConvertRewardId();
        }
    }

    //----------------------------------------
    // Bonus units
    //----------------------------------------

    public void SetupBonusUnit(string json)
    {
        // Bonus rows from JSON are converted here in place.
        bonusunitTable = JsonUtility.FromJson<bonusunit>("{ \"info\": " + json + "}");
        for (int n = 0; n < bonusunitTable.info.Length; n++)
        {
            bonusunitTable.info[n].ConvertUnitId();
            bonusunitTable.info[n].ConvertParam();
        }
    }

    public bool SetupBonusUnit(WebApiManager.ApiMaster.Response response)
    {
        // Success is judged only by bonusunitTable being non-null afterwards, so a table loaded
        // earlier also counts as success.
        SetupBonus(response);
        return bonusunitTable != null;
    }

    //----------------------------------------
    // Cards
    //----------------------------------------

    /// <summary>
    /// Story cards and bingo cards
    /// </summary>
    public StoryCardInfo[] GetCardAll()
    {
        // Story cards come first, then bingo cards; the array is new on each call, but its
        // elements are the table rows themselves.
        List<StoryCardInfo> list = new List<StoryCardInfo>(cardTable.info);
        if (bingoTable != null)
        {
            list.AddRange(bingoTable.info);
        }
        return list.ToArray();
    }

    public StoryCardInfo GetCardById(int id)
    {
        StoryCardInfo card = GetCard(id);
        if (card == null && bingoTable != null)
        {
            // Bingo cards are searched only when GetCard finds no story card with that id.
            card = Array.Find(bingoTable.info, c => c.Id == id);
        }
        return card;
    }

    /// <summary>
    /// The card being played (AppOptions.CurrentStorycard), null if none
    /// </summary>
    public StoryCardInfo GetCurrentCard()
    {
        // May return null; the GetCurrentMission overloads dereference the card, so callers must
        // check it first.
        return GetCardById(AppClient.GetCurrentStoryCardId());
    }

    public MissionInfo GetCurrentMission()
    {
        return GetCurrentMission(GetCurrentCard());
    }

    public MissionInfo GetCurrentMission(StoryCardInfo card)
    {
        return GetMission(card.CurrentMissionId);
    }

    public MissionInfo GetLastMission(StoryCardInfo card)
    {
        return GetMission(card.LastMissionId);
    }

    public MissionIndex GetMissionIndex(StoryCardInfo card, int mission_idx)
    {
        // No bounds check: mission_idx must be within 0 and MissionIds.Length - 1.
        return card.MissionIds[mission_idx];
    }

    /// <summary>
    /// Whether the current enemy is the card's last one (its boss)
    /// </summary>
    public bool IsCurrentEnemyBoss()
    {
        StoryCardInfo card = GetCurrentCard();
        // With 5 missions, the boss is at mission_idx 4; bingo and score-attack cards never report
        // a boss.
        return card != null && !card.IsBingoCard && !card.IsScoreAttack && card.progress.mission_idx == card.GetMissionCount() - 1;
    }

    //----------------------------------------
    // Mission progress
    //----------------------------------------

    /// <summary>
    /// Builds each card's and mission's progress from the saved mission progress and the current card
    /// </summary>
    public void SetupMissions()
    {
        // Saved progress is applied here; ResetMissionProgress runs the same setup without it.
        setupProgress(true);
    }

    /// <summary>
    /// Back to no progress (and the saved progress forgotten too, when asked)
    /// </summary>
    public void ResetMissionProgress(bool resetSaved)
    {
        if (resetSaved)
        {
            AppClient.ResetMissionProgress();
        }
        // Tables not loaded yet means there is nothing to reset in memory.
        if (cardTable == null || missionTable == null)
        {
            return;
        }
        setupProgress(false);
    }

    private void setupProgress(bool useSaved)
    {
        // Mission rows are converted again on each setup, not once at load.
        for (int i = 0; i < missionTable.info.Length; i++)
        {
            missionTable.info[i].ConvertParam();
            missionTable.info[i].ConvertRewardId();
        }
        foreach (StoryCardInfo card in GetCardAll())
        {
            card.ConvertRewardId();
            // A fresh Progress object drops any state from an earlier setup; cards without
            // MissionIds keep just this empty progress.
            card.progress = new StoryCardInfo.Progress();
            if (card.MissionIds == null)
            {
                continue;
            }
            List<MissionInfo> missions = new List<MissionInfo>();
            foreach (MissionIndex index in card.MissionIds)
            {
                // Unknown mission ids are skipped, so the built list can be shorter than
                // MissionIds.
                MissionInfo mission = GetMission(index.Id);
                if (mission == null)
                {
                    continue;
                }
                // If two cards list the same mission, the card that comes later in GetCardAll ends
                // up as its storyCard.
                mission.storyCard = card;
                mission.progress = new MissionInfo.Progress();
                mission.progress.param = new long[mission.Param.Length];
                MissionProgress saved = useSaved ? AppClient.GetMissionProgress(card.Id, mission.Id) : null;
                if (saved != null)
                {
                    mission.progress.mission_clear = saved.MissionClear;
                    mission.progress.enemy_clear = saved.EnemyClear;
                    // Copies only the shorter length: extra saved values are dropped and missing
                    // ones stay zero.
                    Array.Copy(saved.Param, mission.progress.param, Math.Min(saved.Param.Length, mission.progress.param.Length));
                }
                missions.Add(mission);
            }
            if (card.IsBingoCard)
            {
                card.BingoMissions = missions.ToArray();
                card.BingoCleared = new bool[12];
                // Bingo progress is recomputed only when at least 25 missions were resolved.
                if (card.BingoMissions.Length >= 25)
                {
                    card.UpdateBingoProgress();
                }
                continue;
            }
            updateCardProgress(card);
            // The saved current mission only applies to the card being played; GetMissionMass is
            // treated as returning a negative value when it does not find the mission.
            int current = (card.Id == AppClient.GetCurrentStoryCardId()) ? card.GetMissionMass(AppClient.GetCurrentStoryCardMissionId()) : -1;
            // Otherwise the newest open mission is selected: 3 unlocked missions give index 2.
            card.progress.mission_idx = (current >= 0) ? current : card.progress.mission_unlock_count - 1;
        }
    }

    /// <summary>
    /// Counts a card's cleared missions and the missions open to play (up to the first enemy not yet beaten)
    /// </summary>
    private void updateCardProgress(StoryCardInfo card)
    {
        int count = card.GetMissionCount();
        int clear = 0;
        int unlock = 0;
        for (int i = 0; i < count; i++)
        {
            MissionInfo mission = GetMission(card.MissionIds[i].Id);
            if (mission == null)
            {
                continue;
            }
            if (mission.progress.mission_clear)
            {
                clear++;
            }
            // Unlocking only advances over an unbroken run from the start: enemy_clear of true,
            // true, false, true gives unlock 2. A missing mission also breaks the run, since
            // unlock can no longer equal i.
            if (unlock == i && mission.progress.enemy_clear)
            {
                unlock++;
            }
        }
        card.progress.mission_clear_count = clear;
        // unlock + 1 is clamped to 1..count: unlock 2 of 4 gives 3 open missions, all 4 beaten
        // gives 4, and a card with no missions still reports 1.
        card.progress.mission_unlock_count = Math.Max(1, Math.Min(count, unlock + 1));
        card.progress.card_clear = count > 0 && unlock >= count;
    }

    /// <summary>
    /// Adds the last battle to the current mission's progress
    /// </summary>
    public void UpdateCurrentMission(StoryCardInfo card)
    {
        BattleResultData result = ResourceManager.PlayerData.LastBattleResult;
        if (card == null || result == null)
        {
            return;
        }
        MissionInfo mission = GetCurrentMission(card);
        // A cleared mission no longer accumulates, so its saved values stay as they were at clear
        // time.
        if (mission.progress.mission_clear)
        {
            return;
        }
        long value = getMissionValue(mission, result);
        // OneShot keeps the best single battle; the other ranges add each battle to a running
        // total.
        if (mission.Range == MissionRangeId.OneShot)
        {
            mission.progress.param[0] = Math.Max(mission.progress.param[0], value);
        }
        else
        {
            mission.progress.param[0] += value;
        }
        // Progress is capped at the target: target 1000, 800 so far plus 500 gives 1000.
        mission.progress.param[0] = Math.Min(mission.progress.param[0], mission.Param[0]);
    }

    /// <summary>
    /// Clears the current mission when its count is reached (and its enemy beaten, when it asks for that)
    /// </summary>
    /// <returns>1 cleared now, 0 not yet, -1 cleared before</returns>
    public int CheckCurrentMission(StoryCardInfo card)
    {
        MissionInfo mission = GetCurrentMission(card);
        if (mission.progress.mission_clear)
        {
            return -1;
        }
        BattleResultData result = ResourceManager.PlayerData.LastBattleResult;
        bool victory = result != null && result.IsVictory;
        // The count must reach Param[0], and missions with NeedVictory also need the last battle
        // won.
        if (mission.progress.param[0] < mission.Param[0] || (mission.NeedVictory && !victory))
        {
            return 0;
        }
        mission.progress.mission_clear = true;
        // Saves only when the mission clears now; progress added by UpdateCurrentMission without a
        // clear is not saved here.
        UpdateMission(card, victory);
        return 1;
    }

    /// <summary>
    /// Saves the current mission's progress and recounts the card's
    /// </summary>
    public void UpdateMission(StoryCardInfo card, bool isVictory)
    {
        MissionInfo mission = GetCurrentMission(card);
        // enemy_clear is only ever set here, never reset, so a later loss does not undo an earlier
        // win.
        if (isVictory)
        {
            mission.progress.enemy_clear = true;
        }
        MissionProgress saved = AppClient.GetMissionProgress(card.Id, mission.Id);
        if (saved == null)
        {
            // The first save for a mission creates and registers its record before filling it.
            saved = new MissionProgress(mission);
            AppClient.SetMissionProgress(saved);
        }
        saved.MissionClear = mission.progress.mission_clear;
        saved.EnemyClear = mission.progress.enemy_clear;
        // Cloned so later battles changing mission.progress.param do not change the saved record
        // until the next save.
        saved.Param = (long[])mission.progress.param.Clone();
        AppClient.SaveMissionProgress();
        // Bingo cards skip the recount; their progress is handled by UpdateBingoProgress.
        if (!card.IsBingoCard)
        {
            updateCardProgress(card);
        }
    }

    /// <summary>
    /// What one battle adds to a mission of its type
    /// </summary>
    private static long getMissionValue(MissionInfo mission, BattleResultData result)
    {
        ulong leader = ResourceManager.PlayerData.LeaderCharaID;
        ulong sub = ResourceManager.PlayerData.SubCharaID;
        switch (mission.Type)
        {
            // Types handled in this first switch return at once and never reach the attribute
            // filter at the end.
            case MissionTypeId.PlayCount: return 1;
            case MissionTypeId.PlayCountChar: return mission.IsEqualChara(leader, sub) ? 1 : 0;
            case MissionTypeId.PlayCountAttr: return mission.CheckAttr(leader, sub) ? 1 : 0;
            case MissionTypeId.Score: return (long)result.Score;
            case MissionTypeId.ScoreChar: return mission.IsEqualChara(leader, sub) ? (long)result.Score : 0;
            case MissionTypeId.ScoreAttr: return mission.CheckAttr(leader, sub) ? (long)result.Score : 0;
            case MissionTypeId.PlayCountTeamChara: return teamCount(result, c => mission.IsEqualChara(c)) > 0 ? 1 : 0;
            case MissionTypeId.PlayCountTeamUnit: return teamCount(result, c => mission.IsEqualUnit(c)) > 0 ? 1 : 0;
            case MissionTypeId.PlayCountTeamAttr: return teamCount(result, c => mission.CheckAttr(c)) > 0 ? 1 : 0;
            case MissionTypeId.DeleteChar: return teamPop(result, c => mission.IsEqualChara(c));
            case MissionTypeId.DeleteAttr: return teamPop(result, c => mission.CheckAttr(c));
        }
        long value = 0;
        switch (mission.Type)
        {
            case MissionTypeId.DeleteBlock:
            case MissionTypeId.DeleteCount:
            case MissionTypeId.DeleteCountAttr: value = result.TotalPopCount; break;
            case MissionTypeId.DeleteBomb:
            case MissionTypeId.DeleteBombAttr: value = result.BombPopCount; break;
            case MissionTypeId.UsedSkillCount:
            case MissionTypeId.UsedSkillCountAttr: value = result.MainSkillCount + result.SubSkillCount; break;
            case MissionTypeId.FeverMode:
            case MissionTypeId.FeverModeAttr: value = result.FeverCount; break;
            case MissionTypeId.CreateBlock:
            // Counts the battle's pops whose size is at least Param[2], not the total pieces in
            // them.
            case MissionTypeId.CreateBlockAttr: value = result.SizePopCount.FindAll(c => c.size >= mission.Param[2]).Count; break;
            case MissionTypeId.RushTime:
            case MissionTypeId.RushTimeAttr: value = result.EnteredRush ? 1 : 0; break;
            case MissionTypeId.Combo:
            case MissionTypeId.ComboAttr: value = result.MaxCombo; break;
            case MissionTypeId.DeletePieceType:
            case MissionTypeId.DeletePieceTypeAttr: value = popCount(result.PiecePopList, (int)mission.Param[2]); break;
            case MissionTypeId.DeletePieceCategory:
            case MissionTypeId.DeletePieceCategoryAttr: value = popCount(result.PieceCategoryPopList, (int)mission.Param[2]); break;
            case MissionTypeId.GetRushCoin:
            case MissionTypeId.GetRushCoinAttr: value = result.RushCoin; break;
            case MissionTypeId.DeleteCharaPiece:
            case MissionTypeId.DeleteCharaPieceAttr: value = result.CharaPopCount; break;
        }
        // the *Attr types count only with a leader or sub of the attribute in Param4
        if (mission.Type >= MissionTypeId.DeleteBombAttr && !mission.CheckAttr(leader, sub, 3))
        {
            value = 0;
        }
        return value;
    }

    private static int teamCount(BattleResultData result, Predicate<ulong> match)
    {
        // A battle without CharaIds counts as no team members matching.
        return (result.CharaIds != null) ? Array.FindAll(result.CharaIds, match).Length : 0;
    }

    private static long teamPop(BattleResultData result, Predicate<ulong> match)
    {
        long count = 0;
        // CharaPopList is read by the same index as CharaIds, so it must be at least as long.
        for (int i = 0; result.CharaIds != null && i < result.CharaIds.Length; i++)
        {
            if (match(result.CharaIds[i]))
            {
                count += result.CharaPopList[i];
            }
        }
        return count;
    }

    private static long popCount(Dictionary<int, int> list, int key)
    {
        int count;
        // A piece type or category that never popped adds 0.
        return list.TryGetValue(key, out count) ? count : 0;
    }
}
