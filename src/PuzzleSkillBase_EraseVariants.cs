/*
 * Erase-type skill coroutines for PuzzleSkillBase. Each variant works out from its Param values,
 * the board and the use count how many erase rounds to run, which shape to use and what score
 * multiplier to apply. Each round fills the shared processList through GetProcessList, takes a
 * ComboData from puzzleStage, plays the space effect, pulses and re-enables the chosen pieces,
 * fires the boss hit effect and, for player skills only, starts ProcessScoreAndCoins. The routines
 * share processList, targetList, targetListAll, skillCounter and effectTimer with the rest of the
 * class, and they wait for subRoutineCounter to reach zero before lowering effectTimer and setting
 * mainRoutineDone.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using UI;

public partial class PuzzleSkillBase : EngineBehaviour 
{  
    /// <summary>
    /// Erases ParamA single pieces one round at a time. Pieces from the first candidate list are
    /// drawn before any from the second, and each kind of pick has its own multiplier (ParamC or
    /// ParamB).
    /// </summary>
    IEnumerator ProcessErasePriorityPiece()
    {
        int count = (int)ParamA;
        float mult = 1;

        // effectTimer stays at 100 while the rounds run, and spawning is held for that long. The
        // tail of the routine replaces both with short values.
        effectTimer = 100;
        puzzleStage.SetStopSpawnTimer(effectTimer);

        // The first GetProcessList call uses whatever targetList holds on entry. A copy is taken
        // because the second call overwrites the shared processList.
        yield return StartCoroutine(GetProcessList(ShapeDataA, false));
        List<PieceBase> priorityList = new List<PieceBase>(processList);

        // The candidate pool is widened to every piece of TargetPieceType before the second pass.
        // The second pass builds the fallback list.
        targetList = GetTargetList(ESkillTargetType.Piece_All, TargetPieceType);
        yield return StartCoroutine(GetProcessList(ShapeDataA, false));
        List<PieceBase> secondaryList = new List<PieceBase>(processList);

        // Each pick is drawn at random and removed from its list, so no piece is drawn twice from
        // the same list. mult and isPriority are set again for every pick.
        for (int g = 0; g < count; g++)
        {
            PieceBase targetPiece = null;
            bool isPriority = false;

            if (priorityList.Count > 0)
            {
                int pos = UnityEngine.Random.Range(0, priorityList.Count);
                targetPiece = priorityList[pos];
                priorityList.RemoveAt(pos);
                mult = ParamC;
                isPriority = true;
            }
            else if (secondaryList.Count > 0)
            {
                int pos = UnityEngine.Random.Range(0, secondaryList.Count);
                targetPiece = secondaryList[pos];
                secondaryList.RemoveAt(pos);
                mult = ParamB;
            }

            // Both lists are empty, so this round and every later round is skipped without
            // creating a combo.
            if(targetPiece == null)
            {
                continue;
            }

            // processList is rebuilt to hold only the chosen piece, so the effect and block-list
            // code below handle one piece per round.
            processList.Clear();
            processList.Add(targetPiece);

            ComboData comboData = puzzleStage.GetAvailableComboData();
            comboData.Reset();
            comboData.SetSkillCombo(true);
            comboData.SetSkillChara(CharaInfo);
            comboData.SetEnemyCombo(!IsPlayerSkill);

            float effectTime = 0;

            // Priority picks play the area-only effect, and fallback picks play the space-only
            // effect. Both calls return the effect duration used for timing.
            if(isPriority)
            {
                effectTime = PlayAreaOnlyEffectOnOrder(processList);
            }
            else
            {
                effectTime = PlaySpaceOnlyEffectOnOrder(processList);
            }

            // Example: an effectTime of 0.5 with a ClearLockInterval of 0.3 gives a comboTime of
            // 0.8. The piece then pulses for 0.7 and the combo pulse timer runs for 0.8 plus
            // basePulseAdd.
            float comboTime = effectTime + ClearLockInterval;

            for (int i = 0; i < processList.Count; i++)
            {
                comboData.AddToBlockList(processList[i].AssignedSpace);
                processList[i].SetFoldToPos(processList[i].AssignedSpace);
                processList[i].ShowPulse(true, comboTime - 0.1f, false, false);
                processList[i].SetDisabled(false);
            }

            Vector3 hitPos = puzzleStage.BossPortrait.GetDisplayPos();

            // PlayEnemyEffect is started by name and gets one STimePlace. That value carries the
            // effect delay and the boss portrait position where the hit shows.
            StartCoroutine("PlayEnemyEffect", new STimePlace { time = effectTime, place = hitPos });

            comboData.SetAllPieceDeleteEffect(DeleteEffect);
            comboData.SetPulseTimer(comboTime + basePulseAdd);
            comboData.SetPulsing(true);

            // Only player skills get a multiplier and a score/coin coroutine. For enemy skills the
            // combo is flagged as an enemy combo instead.
            if (IsPlayerSkill)
            {
                comboData.SetSkillMultiplier(mult);

                Vector3 score = puzzleStage.BossPortrait.GetDisplayPos();
                StartCoroutine(ProcessScoreAndCoins(comboTime, comboData, score));
            }

            // Rounds are spaced LockOnInterval apart, so the pieces lock on one after another
            // rather than all at once.
            yield return new WaitForSeconds(LockOnInterval);
        }

        // Completion waits until subRoutineCounter is zero or below, so mainRoutineDone is not
        // raised while counted sub-routines are still running.
        yield return new WaitUntil(() => (subRoutineCounter <= 0));

        effectTimer = 0.2f;
        DisplayTimeMax = effectTimer;
        IsSkillInputing = false;

        mainRoutineDone = true;

        // Spawning resumes after the short effectTimer plus the stage's PostSkillSpawnPause.
        puzzleStage.SetStopSpawnTimer(effectTimer + puzzleStage.PostSkillSpawnPause);

        yield return null;
        yield break;
    }

    /// <summary>
    /// Runs in two phases. The first erases the ShapeDataA pieces as one combo scored with ParamB.
    /// The second picks ShapeDataB pieces and turns them into ChangePieceType pieces of this
    /// character.
    /// </summary>
    IEnumerator ProcessEraseAndPopulate()
    {
        float mult = ParamB;

        effectTimer = 100;
        puzzleStage.SetStopSpawnTimer(effectTimer);

        yield return StartCoroutine(GetProcessList(ShapeDataA, false));
        List<PieceBase> eraseList = new List<PieceBase>(processList);

        ComboData comboData = puzzleStage.GetAvailableComboData();
        comboData.Reset();
        comboData.SetSkillCombo(true);
        comboData.SetSkillChara(CharaInfo);
        comboData.SetEnemyCombo(!IsPlayerSkill);

        // All erased pieces share one combo, so their pulse and delete timing come from a single
        // effectTime.
        float effectTime = PlaySpaceEffectOnOrder(eraseList);

        float comboTime = effectTime + ClearLockInterval;

        for (int i = 0; i < eraseList.Count; i++)
        {
            comboData.AddToBlockList(eraseList[i].AssignedSpace);
            eraseList[i].SetFoldToPos(eraseList[i].AssignedSpace);
            eraseList[i].ShowPulse(true, comboTime - 0.1f, false, false);
            eraseList[i].SetDisabled(false);
        }

        Vector3 hitPos = puzzleStage.BossPortrait.GetDisplayPos();

        StartCoroutine("PlayEnemyEffect", new STimePlace { time = effectTime, place = hitPos });

        comboData.SetAllPieceDeleteEffect(DeleteEffect);
        comboData.SetPulseTimer(comboTime + basePulseAdd);
        comboData.SetPulsing(true);

        if (IsPlayerSkill)
        {
            comboData.SetSkillMultiplier(mult);

            Vector3 score = puzzleStage.BossPortrait.GetDisplayPos();
            // The extra argument 2 is passed only by this routine and ProcessEraseAndBlankUp.
            StartCoroutine(ProcessScoreAndCoins(comboTime, comboData, score, 2));
        }

        yield return new WaitUntil(() => (subRoutineCounter <= 0));

        // The populate phase waits for both the sub-routines and the combo's IsDone flag, so the
        // new pieces are picked only after the erase has resolved.
        yield return new WaitUntil(() => (comboData.IsDone));

        yield return new WaitForSeconds(LockOnInterval);

        // This pass uses ShapeDataB and FillVoids, unlike the erase pass, which used ShapeDataA
        // without filling.
        yield return StartCoroutine(GetProcessList(ShapeDataB, FillVoids));
        List<PieceBase> populateList = new List<PieceBase>(processList);

        for(int i=0;i<populateList.Count;i++)
        {
            populateList[i].SetSkillErasePrefab(ChangeEffect);
            populateList[i].SetDisabled(false);
            // The pulse length of 100 keeps the pieces pulsing until the loop after the
            // reassignment turns it off.
            populateList[i].ShowPulse(true, 100, false, false);
        }

        PuzzleChara changeChara = puzzleStage.GetCharaPieceType(CharaInfo, ChangePieceType);

        // ReassignPiecesRoutine runs detached. The wait on subRoutineCounter that follows is what
        // holds this routine until the reassignment is done.
        StartCoroutine(ReassignPiecesRoutine(ClearLockInterval, populateList, changeChara, ChangePieceType));

        yield return new WaitUntil(() => (subRoutineCounter <= 0));
        yield return new WaitForSeconds(LockOnInterval);

        // Returns the repopulated pieces to their disabled, non-pulsing state once the change is
        // over.
        for (int i = 0; i < populateList.Count; i++)
        {
            populateList[i].SetDisabled(true);
            populateList[i].OverridePulseTime(0);
            populateList[i].ShowPulse(false, 0);
        }

        effectTimer = 0.2f;
        DisplayTimeMax = effectTimer;
        IsSkillInputing = false;

        mainRoutineDone = true;

        puzzleStage.SetStopSpawnTimer(effectTimer + puzzleStage.PostSkillSpawnPause);

        yield return null;
        yield break;
    }

    /// <summary>
    /// Bans spawning of up to ParamC other characters for ParamA seconds of game time. It first
    /// erases, one combo per banned character, that character's pieces found in the ShapeDataA
    /// selection, scored with ParamB.
    /// </summary>
    IEnumerator ProcessEraseStopSpawnAllOthers()
    {
        float seconds = ParamA;
        float mult = ParamB;
        int banNum = (int)ParamC;

        effectTimer = 100;
        // DisplayTime and DisplayTimeMax share effectTimer's value, so the displayed timer also
        // starts at 100.
        DisplayTime = DisplayTimeMax = effectTimer;
        puzzleStage.SetStopSpawnTimer(effectTimer);

        List<PuzzleChara> banCharas = new List<PuzzleChara>();

        // Builds banCharas sorted by ascending piece count through insertion. A character is
        // inserted before the first entry with a strictly higher count, so ties keep CharaList
        // order.
        for (int i = 0; i < puzzleStage.CharaList.Length; i++)
        {
            if (!puzzleStage.IsOtherChara(puzzleStage.CharaList[i]))
                continue;

            PuzzleChara targetChara = puzzleStage.CharaList[i];

            if (banCharas.Count == 0)
            {
                banCharas.Add(targetChara);
            }
            else
            {
                int targetCount = puzzleStage.GetCharaPieceCount(targetChara);

                for (int j = 0; j < banCharas.Count; j++)
                {
                    int charaCount = puzzleStage.GetCharaPieceCount(banCharas[j]);

                    if (targetCount < charaCount)
                    {
                        banCharas.Insert(j, targetChara);
                        break;
                    }
                }
                // The character did not go before any entry, so it has the highest count so far
                // and is appended.
                if (!banCharas.Contains(targetChara))
                    banCharas.Add(targetChara);
            }
        }
        // Dropping from the front keeps the banNum characters with the most pieces. Example:
        // counts A=3, C=5, B=7 give [A, C, B]. A banNum of 2 removes A and leaves C and B.
        while (banCharas.Count > banNum)
        {
            banCharas.RemoveAt(0);
        }

        for (int i = 0; i < banCharas.Count; i++)
        {
            puzzleStage.BanCharaSpawn(banCharas[i]);
        }

        // Candidates are the opponents' pieces. The shape selection is repeated for every banned
        // character because the filter below trims processList in place.
        targetList = GetTargetList(ESkillTargetType.Piece_Them, null);

        for (int s = 0; s < banCharas.Count; s++)
        {
            yield return StartCoroutine(GetProcessList(ShapeDataA, false));
            // The loop walks backwards so that RemoveAt does not shift entries that are still to
            // be checked.
            for (int i = processList.Count - 1; i >= 0; i--)
            {
                if (processList[i].CharaInfo != banCharas[s])
                    processList.RemoveAt(i);
            }

            // A banned character with no pieces in the selection gets no combo or effect.
            if (processList.Count <= 0)
                continue;

            ComboData comboData = puzzleStage.GetAvailableComboData();
            comboData.Reset();
            comboData.SetSkillCombo(true);
            comboData.SetSkillChara(CharaInfo);
            comboData.SetEnemyCombo(!IsPlayerSkill);

            float effectTime = PlaySpaceEffectOnOrder(processList);

            float comboTime = effectTime + ClearLockInterval;

            for (int i = 0; i < processList.Count; i++)
            {
                comboData.AddToBlockList(processList[i].AssignedSpace);
                processList[i].SetFoldToPos(processList[i].AssignedSpace);
                processList[i].ShowPulse(true, comboTime - 0.1f, false, false);
                processList[i].SetDisabled(false);
            }

            Vector3 hitPos = puzzleStage.BossPortrait.GetDisplayPos();

            StartCoroutine("PlayEnemyEffect", new STimePlace { time = effectTime, place = hitPos });

            comboData.SetAllPieceDeleteEffect(DeleteEffect);
            comboData.SetPulseTimer(comboTime + basePulseAdd);
            comboData.SetPulsing(true);

            if (IsPlayerSkill)
            {
                comboData.SetSkillMultiplier(mult);

                Vector3 score = puzzleStage.BossPortrait.GetDisplayPos();
                StartCoroutine(ProcessScoreAndCoins(comboTime, comboData, score));
            }

            yield return new WaitForSeconds(LockOnInterval);
        }

        yield return new WaitUntil(() => (subRoutineCounter <= 0));

        // After the erase, spawning and normal input return while the ban stays in force. The
        // skill runs on in the background as a timer.
        puzzleStage.SetStopSpawnTimer(puzzleStage.PostSkillSpawnPause);
        IsSkillInputing = false;
        AllowNormalInput = true;

        // The countdown shown through DisplayTime now covers the ban duration in game time.
        DisplayTime = DisplayTimeMax = effectTimer = seconds;
        yield return StartCoroutine(puzzleStage.WaitForGameTime(seconds, this, true));

        // Spawning of the banned characters is lifted only after the full ban period has run out.
        for (int i = 0; i < banCharas.Count; i++)
        {
            puzzleStage.UnBanCharaSpawn(banCharas[i]);
        }

        DisplayTime = DisplayTimeMax = effectTimer = 0.1f;
        mainRoutineDone = true;

        yield return null;
        yield break;
    }

    /// <summary>
    /// First opens a 5-second game-time window with normal input allowed and PoolNewPieceData set.
    /// During it, skillCounter is expected to grow through PieceProcessPoolEnemyPieceErase. The
    /// erase round count then scales with that total.
    /// </summary>
    IEnumerator ProcessPoolEnemyPieceErase()
    {
        float seconds = 5;
        int baseCount = (int)ParamA;
        float multCount = ParamB;
        float mult = ParamC;

        IsSkillInputing = false;
        AllowNormalInput = true;
        PoolNewPieceData = true;
        DisplayTime = DisplayTimeMax = effectTimer = seconds;

        // skillCounter is reset here so that only pieces counted during this window affect the
        // round count.
        skillCounter = 0;

        yield return StartCoroutine(puzzleStage.WaitForGameTime(seconds, this, true));
        AllowNormalInput = false;
        PoolNewPieceData = true;

        // Example: a baseCount of 3, a skillCounter of 5 and a multCount of 0.5 give 3 + ceil(2.5)
        // = 6 rounds.
        int count = baseCount + Mathf.CeilToInt(skillCounter * multCount);

        effectTimer = 100;

        PuzzleChara changeChara = puzzleStage.GetCharaPieceType(CharaInfo, ChangePieceType);

        // Both target lists are cleared before targetList is rebuilt from TargetType and
        // TargetPieceType for the rounds below.
        targetListAll.Clear();
        targetList.Clear();
        targetList = GetTargetList(TargetType, TargetPieceType);

        for (int g = 0; g < count; g++)
        {
            // Every round runs a new shape selection over the current board. A round whose
            // selection is empty is skipped but still counts toward the total.
            yield return StartCoroutine(GetProcessList(ShapeDataA, FillVoids));
            if (processList.Count <= 0)
            {
                continue;
            }

            ComboData comboData = puzzleStage.GetAvailableComboData();
            comboData.Reset();
            comboData.SetSkillCombo(true);
            comboData.SetSkillChara(CharaInfo);
            comboData.SetEnemyCombo(!IsPlayerSkill);

            float effectTime = PlaySpaceEffectOnOrder(processList);

            float comboTime = effectTime + ClearLockInterval;

            for (int i = 0; i < processList.Count; i++)
            {
                comboData.AddToBlockList(processList[i].AssignedSpace);
                processList[i].SetFoldToPos(processList[i].AssignedSpace);
                processList[i].ShowPulse(true, comboTime - 0.1f);
                processList[i].SetDisabled(false);
            }

            Vector3 hitPos = puzzleStage.BossPortrait.GetDisplayPos();

            StartCoroutine("PlayEnemyEffect", new STimePlace { time = effectTime, place = hitPos });

            comboData.SetAllPieceDeleteEffect(DeleteEffect);
            comboData.SetPulseTimer(comboTime + basePulseAdd);
            comboData.SetPulsing(true);

            if (IsPlayerSkill)
            {
                comboData.SetSkillMultiplier(mult);

                Vector3 score = puzzleStage.BossPortrait.GetDisplayPos();
                StartCoroutine(ProcessScoreAndCoins(comboTime, comboData, score));
            }

            yield return new WaitForSeconds(LockOnInterval);
        }

        yield return new WaitUntil(() => (subRoutineCounter <= 0));

        // An extra ClearLockInterval pause follows the sub-routines before completion is flagged.
        yield return new WaitForSeconds(ClearLockInterval);

        effectTimer = 0.1f;
        mainRoutineDone = true;

        yield return null;
        yield break;
    }

    /// <summary>
    /// Adds one to skillCounter when the given piece is among the Enemy_And_Blank targets. It does
    /// nothing else and finishes after one frame.
    /// </summary>
    IEnumerator PieceProcessPoolEnemyPieceErase(PieceBase piece)
    {
        List<PieceBase> enemyList = GetTargetList(ESkillTargetType.Enemy_And_Blank, null);

        if (enemyList.Contains(piece))
        {
            skillCounter++;
        }

        yield return null;
        yield break;
    }

    /// <summary>
    /// The round count grows with the number of enemy and blank pieces on the board, up to a cap of
    /// ParamC. The first ParamA rounds use ChangeEffect instead of DeleteEffect.
    /// </summary>
    IEnumerator ProcessAddEnemyPieceErase()
    {
        int maxCount = (int)ParamC;
        int baseCount = (int)ParamA;
        float multCount = 0.5f;
        float mult = ParamB;

        effectTimer = 100;

        List<PieceBase> enemyList = GetTargetList(ESkillTargetType.Enemy_And_Blank, null);

        // Example: 7 enemy or blank pieces give ceil(3.5) = 4. With a baseCount of 3 the total is
        // 7, and a ParamC of 6 caps it at 6.
        skillCounter = Mathf.CeilToInt(enemyList.Count * multCount);

        int totalCount = baseCount + skillCounter;

        if (totalCount >= maxCount)
            totalCount = maxCount;

        targetListAll.Clear();
        targetList.Clear();
        targetList = GetTargetList(TargetType, TargetPieceType);

        for (int g = 0; g < totalCount; g++)
        {
            yield return StartCoroutine(GetProcessList(ShapeDataA, FillVoids));
            if (processList.Count <= 0)
            {
                continue;
            }

            ComboData comboData = puzzleStage.GetAvailableComboData();
            comboData.Reset();
            comboData.SetSkillCombo(true);
            comboData.SetSkillChara(CharaInfo);
            comboData.SetEnemyCombo(!IsPlayerSkill);

            float effectTime = PlaySpaceEffectOnOrder(processList);

            float comboTime = effectTime + ClearLockInterval;

            for (int i = 0; i < processList.Count; i++)
            {
                comboData.AddToBlockList(processList[i].AssignedSpace);
                processList[i].SetFoldToPos(processList[i].AssignedSpace);
                processList[i].ShowPulse(true, comboTime - 0.1f, false, false);
                processList[i].SetDisabled(false);
            }

            Vector3 hitPos = puzzleStage.BossPortrait.GetDisplayPos();

            StartCoroutine("PlayEnemyEffect", new STimePlace { time = effectTime, place = hitPos });

            // Rounds with an index below baseCount delete with ChangeEffect, and the rounds after
            // that delete with DeleteEffect.
            if (g < baseCount)
                comboData.SetAllPieceDeleteEffect(ChangeEffect);
            else
                comboData.SetAllPieceDeleteEffect(DeleteEffect);

            comboData.SetPulseTimer(comboTime + basePulseAdd);
            comboData.SetPulsing(true);

            if (IsPlayerSkill)
            {
                comboData.SetSkillMultiplier(mult);

                Vector3 score = puzzleStage.BossPortrait.GetDisplayPos();
                StartCoroutine(ProcessScoreAndCoins(comboTime, comboData, score));
            }

            yield return new WaitForSeconds(LockOnInterval);
            // After the last base round the gap is LockOnInterval plus four more, five intervals
            // in all, before the added rounds start. With a baseCount of 0 this never triggers.
            if(g == baseCount -1)
                yield return new WaitForSeconds(LockOnInterval*4);
        }

        yield return new WaitUntil(() => (subRoutineCounter <= 0));

        yield return new WaitForSeconds(ClearLockInterval);

        effectTimer = 0.1f;
        mainRoutineDone = true;

        yield return null;
        yield break;
    }

    /// <summary>
    /// Runs one erase round whose multiplier grows with the elapsed battle time.
    /// </summary>
    IEnumerator ProcessEraseTimeIncrement()
    {
        float mult = ParamB;
        float incMult = ParamC;
        // Example: a MaxBattleTime of 120 and a ParamA of 0.25 give steps of 30. With 50
        // remaining, 70 have passed, so addMult is floor(2.33) = 2. A ParamB of 1.5 and a ParamC
        // of 1.2 then give 1.5 × 1.2² = 2.16.
        float timeInc = puzzleStage.MaxBattleTime * ParamA;
        float timePassed = puzzleStage.MaxBattleTime - puzzleStage.RemainingTime;
        int addMult = Mathf.FloorToInt(timePassed / timeInc);
        mult *= Mathf.Pow(incMult, addMult);
        
        int count = 1;

        effectTimer = 100;

        for (int g = 0; g < count; g++)
        {
            yield return StartCoroutine(GetProcessList(ShapeDataA, FillVoids));
            if (processList.Count <= 0)
            {
                continue;
            }

            ComboData comboData = puzzleStage.GetAvailableComboData();
            comboData.Reset();
            comboData.SetSkillCombo(true);
            comboData.SetSkillChara(CharaInfo);
            comboData.SetEnemyCombo(!IsPlayerSkill);

            float effectTime = PlaySpaceEffectOnOrder(processList);

            float comboTime = effectTime + ClearLockInterval;

            for (int i = 0; i < processList.Count; i++)
            {
                comboData.AddToBlockList(processList[i].AssignedSpace);
                processList[i].SetFoldToPos(processList[i].AssignedSpace);
                processList[i].ShowPulse(true, comboTime - 0.1f);
                processList[i].SetDisabled(false);
            }

            Vector3 hitPos = puzzleStage.BossPortrait.GetDisplayPos();

            StartCoroutine("PlayEnemyEffect", new STimePlace { time = effectTime, place = hitPos});

            comboData.SetAllPieceDeleteEffect(DeleteEffect);
            comboData.SetPulseTimer(comboTime + basePulseAdd);
            comboData.SetPulsing(true);

            if (IsPlayerSkill)
            {
                comboData.SetSkillMultiplier(mult);

                Vector3 score = puzzleStage.BossPortrait.GetDisplayPos();
                StartCoroutine(ProcessScoreAndCoins(comboTime, comboData, score));
            }

            yield return new WaitForSeconds(LockOnInterval);
        }

        yield return new WaitUntil(() => (subRoutineCounter <= 0));

        effectTimer = 0.1f;
        // Unlike the ban and pool routines, this one also resets inputTimer when it finishes.
        inputTimer = 0;
        IsSkillInputing = false;

        mainRoutineDone = true;

        yield return null;
        yield break;
    }

    /// <summary>
    /// Adds ParamC extra rounds for each use after the first, counting at most four extra uses.
    /// </summary>
    IEnumerator ProcessEraseCountIncrement()
    {
        int count = (int)ParamA;
        float mult = ParamB;
        
        // useCount is SkillUseCount minus one, clamped to the range 0 to 4, so the first use adds
        // nothing.
        int useCount = Mathf.Min(SkillUseCount - 1, 4);
        if (useCount < 0)
            useCount = 0;
        // ParamC is cast to int before the multiplication, so a fractional part is dropped.
        // Example: a ParamA of 2, a ParamC of 1.7 and a SkillUseCount of 3 give 2 + 1 × 2 = 4
        // rounds.
        int addCount = (int)ParamC * useCount;

        count += addCount;

        effectTimer = 100;

        for (int g = 0; g < count; g++)
        {
            yield return StartCoroutine(GetProcessList(ShapeDataA, FillVoids));
            if (processList.Count <= 0)
            {
                continue;
            }

            ComboData comboData = puzzleStage.GetAvailableComboData();
            comboData.Reset();
            comboData.SetSkillCombo(true);
            comboData.SetSkillChara(CharaInfo);
            comboData.SetEnemyCombo(!IsPlayerSkill);

            float effectTime = PlaySpaceEffectOnOrder(processList);

            float comboTime = effectTime + ClearLockInterval;

            for (int i = 0; i < processList.Count; i++)
            {
                comboData.AddToBlockList(processList[i].AssignedSpace);
                processList[i].SetFoldToPos(processList[i].AssignedSpace);
                processList[i].ShowPulse(true, comboTime - 0.1f);
                processList[i].SetDisabled(false);
            }

            Vector3 hitPos = puzzleStage.BossPortrait.GetDisplayPos();

            StartCoroutine("PlayEnemyEffect", new STimePlace { time = effectTime, place = hitPos});

            comboData.SetAllPieceDeleteEffect(DeleteEffect);
            comboData.SetPulseTimer(comboTime + basePulseAdd);
            comboData.SetPulsing(true);

            if (IsPlayerSkill)
            {
                comboData.SetSkillMultiplier(mult);

                Vector3 score = puzzleStage.BossPortrait.GetDisplayPos();
                StartCoroutine(ProcessScoreAndCoins(comboTime, comboData, score));
            }

            yield return new WaitForSeconds(LockOnInterval);
        }

        yield return new WaitUntil(() => (subRoutineCounter <= 0));

        effectTimer = 0.1f;
        inputTimer = 0;
        IsSkillInputing = false;

        mainRoutineDone = true;

        yield return null;
        yield break;
    }

    /// <summary>
    /// Runs one erase round whose shape grows with repeated use, moving through ShapeDataA to
    /// ShapeDataE.
    /// </summary>
    IEnumerator ProcessEraseAreaIncrement()
    {
        int count = 1;
        float mult = ParamB;

        effectTimer = 100;

        // The step is capped at ParamC minus one. Example: a ParamC of 3 with a SkillUseCount of 5
        // gives min(4, 2) = 2, which selects ShapeDataC.
        int useCount = Mathf.Min(SkillUseCount - 1, (int)ParamC - 1);

        Shape useshape = ShapeDataA;

        switch (useCount)
        {
            case 0:
                useshape = ShapeDataA;
                break;
            case 1:
                useshape = ShapeDataB;
                break;
            case 2:
                useshape = ShapeDataC;
                break;
            case 3:
                useshape = ShapeDataD;
                break;
            case 4:
                useshape = ShapeDataE;
                break;
            // Any step outside 0 to 4, including a negative step when SkillUseCount or ParamC is
            // zero, falls back to ShapeDataA.
            default:
                useshape = ShapeDataA;
                break;
        }

        for (int g = 0; g < count; g++)
        {
            yield return StartCoroutine(GetProcessList(useshape, FillVoids));
            if (processList.Count <= 0)
            {
                continue;
            }

            ComboData comboData = puzzleStage.GetAvailableComboData();
            comboData.Reset();
            comboData.SetSkillCombo(true);
            comboData.SetSkillChara(CharaInfo);
            comboData.SetEnemyCombo(!IsPlayerSkill);

            float effectTime = PlaySpaceEffectOnOrder(processList);

            float comboTime = effectTime + ClearLockInterval;

            for (int i = 0; i < processList.Count; i++)
            {
                comboData.AddToBlockList(processList[i].AssignedSpace);
                processList[i].SetFoldToPos(processList[i].AssignedSpace);
                processList[i].ShowPulse(true, comboTime - 0.1f, false, false);
                processList[i].SetDisabled(false);
            }

            Vector3 hitPos = puzzleStage.BossPortrait.GetDisplayPos();

            StartCoroutine("PlayEnemyEffect", new STimePlace { time = effectTime, place = hitPos});

            comboData.SetAllPieceDeleteEffect(DeleteEffect);
            comboData.SetPulseTimer(comboTime + basePulseAdd);
            comboData.SetPulsing(true);

            if (IsPlayerSkill)
            {
                comboData.SetSkillMultiplier(mult);

                Vector3 score = puzzleStage.BossPortrait.GetDisplayPos();
                StartCoroutine(ProcessScoreAndCoins(comboTime, comboData, score));
            }

            yield return new WaitForSeconds(LockOnInterval);
        }

        yield return new WaitUntil(() => (subRoutineCounter <= 0));

        effectTimer = 0.1f;
        inputTimer = 0;
        IsSkillInputing = false;

        mainRoutineDone = true;

        yield return null;
        yield break;
    }

    /// <summary>
    /// The round count is worked out from how much of the board is not other characters' pieces.
    /// The first ParamA rounds use ChangeEffect, as in ProcessAddEnemyPieceErase.
    /// </summary>
    IEnumerator ProcessEraseAddFromOtherPieces()
    {
        int baseCount = (int)ParamA;
        int maxAdd = (int)ParamC;
        float redRate = ParamD;
        float mult = ParamB;
        int maxCount = (int)ParamE;

        effectTimer = 100;

        List<PieceBase> otherList = GetTargetList(ESkillTargetType.Piece_Excluding_Me, null);
        List<PieceBase> enemyList = GetTargetList(ESkillTargetType.Enemy_And_Blank, null);

        // Evaluates as (HexList.Length minus otherList.Count) plus enemyList.Count.
        int remain = puzzleStage.HexList.Length - otherList.Count + enemyList.Count;

        // count stays at ParamE only when remain is zero or below and ParamE is not zero.
        int count = maxCount;

        if (remain > 0 || count == 0)
        {
            // Each multiple of the redRate step halves the added rounds. Example: a remain of 14
            // with a redRate of 0.2 gives next = ceil(2.8) = 3. A maxAdd of 16 then gives
            // floor(16/8) = 2, so with a baseCount of 3 the count is 5.
            int next = Mathf.CeilToInt(remain * redRate);

            int check = Mathf.FloorToInt(maxAdd / Mathf.Pow(2, next));

            count = check + baseCount;
        }

        targetListAll.Clear();
        targetList.Clear();
        targetList = GetTargetList(TargetType, TargetPieceType);

        for (int g = 0; g < count; g++)
        {
            yield return StartCoroutine(GetProcessList(ShapeDataA, FillVoids));
            if (processList.Count <= 0)
            {
                continue;
            }

            ComboData comboData = puzzleStage.GetAvailableComboData();
            comboData.Reset();
            comboData.SetSkillCombo(true);
            comboData.SetSkillChara(CharaInfo);
            comboData.SetEnemyCombo(!IsPlayerSkill);

            float effectTime = PlaySpaceEffectOnOrder(processList);

            float comboTime = effectTime + ClearLockInterval;

            for (int i = 0; i < processList.Count; i++)
            {
                comboData.AddToBlockList(processList[i].AssignedSpace);
                processList[i].SetFoldToPos(processList[i].AssignedSpace);
                processList[i].ShowPulse(true, comboTime - 0.1f, false, false);
                processList[i].SetDisabled(false);
            }

            Vector3 hitPos = puzzleStage.BossPortrait.GetDisplayPos();

            StartCoroutine("PlayEnemyEffect", new STimePlace { time = effectTime, place = hitPos});

            if (g < baseCount)
                comboData.SetAllPieceDeleteEffect(ChangeEffect);
            else
                comboData.SetAllPieceDeleteEffect(DeleteEffect);

            comboData.SetPulseTimer(comboTime + basePulseAdd);
            comboData.SetPulsing(true);

            if (IsPlayerSkill)
            {
                comboData.SetSkillMultiplier(mult);

                Vector3 score = puzzleStage.BossPortrait.GetDisplayPos();
                StartCoroutine(ProcessScoreAndCoins(comboTime, comboData, score));
            }

            yield return new WaitForSeconds(LockOnInterval);
            // After the last base round the gap is five LockOnIntervals in all before the
            // remaining rounds start.
            if (g == baseCount - 1)
                yield return new WaitForSeconds(LockOnInterval * 4);
        }

        yield return new WaitUntil(() => (subRoutineCounter <= 0));

        yield return new WaitForSeconds(ClearLockInterval);

        effectTimer = 0.1f;
        mainRoutineDone = true;

        yield return null;
        yield break;
    }

    /// <summary>
    /// Erases the ShapeDataA pieces as one combo, then reuses the same piece objects as
    /// ChangePieceType panels of this character. Those panels are moved along +y on the grid and
    /// then shown with a ParamA-second panel timer.
    /// </summary>
    IEnumerator ProcessEraseAndBlankUp()
    {
        float seconds = ParamA;
        float mult = ParamB;

        effectTimer = 100;
        puzzleStage.SetStopSpawnTimer(effectTimer);

        yield return StartCoroutine(GetProcessList(ShapeDataA, false));

        ComboData comboData = puzzleStage.GetAvailableComboData();
        comboData.Reset();
        comboData.SetSkillCombo(true);
        comboData.SetSkillChara(CharaInfo);
        comboData.SetEnemyCombo(!IsPlayerSkill);

        float effectTime = PlaySpaceEffectOnOrder(processList);

        float comboTime = effectTime + ClearLockInterval;

        for (int i = 0; i < processList.Count; i++)
        {
            comboData.AddToBlockList(processList[i].AssignedSpace);
            processList[i].SetFoldToPos(processList[i].AssignedSpace);
            processList[i].ShowPulse(true, comboTime - 0.1f, false, false);
            processList[i].SetDisabled(false);
        }

        Vector3 hitPos = puzzleStage.BossPortrait.GetDisplayPos();

        // Here the hit effect is delayed by comboTime rather than effectTime.
        StartCoroutine("PlayEnemyEffect", new STimePlace { time = comboTime, place = hitPos});

        comboData.SetAllPieceDeleteEffect(DeleteEffect);
        comboData.SetPulseTimer(comboTime + basePulseAdd);
        comboData.SetPulsing(true);

        if (IsPlayerSkill)
        {
            comboData.SetSkillMultiplier(mult);

            Vector3 score = puzzleStage.BossPortrait.GetDisplayPos();
            StartCoroutine(ProcessScoreAndCoins(comboTime, comboData, score, 2));
        }

        // The 0.01 margin lets the combo's pulse finish before the pieces start hiding.
        yield return new WaitForSeconds(comboTime + 0.01f);

        for (int i = 0; i < processList.Count; i++)
        {
            processList[i].StartHide();
        }

        // The 0.7-second wait gives StartHide time before the pieces are turned into the new panel
        // type.
        yield return new WaitForSeconds(0.7f);

        PuzzleChara changeChara = puzzleStage.GetCharaPieceType(CharaInfo, ChangePieceType);

        for (int i = 0; i < processList.Count; i++)
        {
            processList[i].SetPanel(changeChara, ChangePieceType, true);
        }

        bool moving = true;

        // Repeated passes swap each converted piece with the piece one step along +y, until no
        // converted piece has a neighbour there that is outside the converted set. Each pass waits
        // 0.01 seconds.
        while(moving)
        {
            moving = false;
            for (int i = 0; i < processList.Count; i++)
            {
                HexSpace space = puzzleStage.GetSpaceAt(processList[i].AssignedSpace.Position + new Vector2(0, 1), false);

                // A missing space stops the piece at the board edge, and a converted neighbour
                // stops it behind that neighbour, which ends the loop.
                if (space == null || processList.Contains(space.AssignedPiece))
                    continue;

                moving = true;

                HexSpace original = processList[i].AssignedSpace;
                PieceBase movedPiece = space.AssignedPiece;

                // Both spaces are emptied before either is refilled, so neither SetPiece call runs
                // while its space still holds the other piece.
                original.SetPiece(null,false,false);
                space.SetPiece(null, false, false);

                original.SetPiece(movedPiece,false,false);
                space.SetPiece(processList[i], false, false);
            }

            yield return new WaitForSeconds(0.01f);
        }

        for (int i = 0; i < processList.Count; i++)
        {
            processList[i].StartShow();
            processList[i].SetPanelTimer(seconds);
            // The six added steps above BaseCanvasPriority draw the converted panels over their
            // neighbours.
            processList[i].SetCanvasPriority(processList[i].BaseCanvasPriority + 6);
        }

        yield return new WaitUntil(() => (subRoutineCounter <= 0));

        IsSkillInputing = false;

        effectTimer = 0.01f;
        mainRoutineDone = true;

        // Spawning resumes after only effectTimer (0.01). Unlike the other routines, no
        // PostSkillSpawnPause is added.
        puzzleStage.SetStopSpawnTimer(effectTimer);

        yield return null;
        yield break;
    }

}
