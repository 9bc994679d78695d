/*
 * Implements time-stop skills for the puzzle stage, plus one panel-copy skill. Each
 * ProcessStopTime* coroutine runs the same sequence. It freezes game time, the other character's
 * animation and the boss models, and brings the caster's model forward to z -300. It then counts
 * down ParamA seconds of Engine.GameDeltaTime while normal input stays allowed, plays the ending
 * effect, restores the models, waits for subRoutineCounter to reach zero, resumes time, tries to
 * start a follow-up and, after 0.5 s, unblocks matching and sets mainRoutineDone. The matching
 * MatchProcess* coroutines take a ComboData. The DIO variants fold its blocks into the shared
 * dioComboData, which is resolved as one combo after the stop. The ActiveMatch variants tag it as
 * a skill combo using ParamB and clear it after 0.2 s. ProcessCopyPanelsAtoB copies the character
 * and piece type from shape A pieces onto shape B pieces with the same ShapeOrder.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UI;

public partial class PuzzleSkillBase : EngineBehaviour
{
    /// <summary>
    /// Time stop that collects every match made during the stop into one persistent dioComboData,
    /// then resolves it as a single combo, with a possible bomb, once time resumes.
    /// </summary>
    IEnumerator ProcessStopTimeDIO()
    {
        // Stop length in seconds of game time; it is overwritten with 0.5 if the skill is
        // cancelled or the boss dies.
        var dura = ParamA;

        // Stays true from the start of the stop until the ending effect has finished.
        PoolMatchData = true;

        AllowNormalInput = true;

        // effectTimer is kept 0.1 above the remaining stop time and updated every frame of the
        // countdown, e.g. ParamA 5 gives 5.1 at the start. DisplayTimeMax keeps that starting
        // value.
        effectTimer = dura + 0.1f;
        DisplayTimeMax = effectTimer;

        // 停止専用で消えないComboDataを使う
        dioComboData = puzzleStage.GetAvailableComboData();
        // Reset runs before any flag is set, so nothing left on the obtained ComboData from
        // earlier use carries into this skill.
        dioComboData.Reset();
        dioComboData.SetSkillCombo(true);
        dioComboData.SetSkillChara(this.CharaInfo);
        dioComboData.SetSpecialUse(true);
        dioComboData.SetCheckMatching(true);

        // The collected combo counts as an enemy combo when the skill does not belong to the
        // player.
        dioComboData.SetEnemyCombo(!IsPlayerSkill);
        
        // During follow-up time the collecting combo becomes a follow-up combo. Its pulse timer is
        // dura + 50, e.g. 55 for a 5 s stop, so the pulse lasts well past the stop.
        if(puzzleStage.IsFollowUpTime)
        {
            dioComboData.SetFollowUpCombo(true);
            dioComboData.SetPulseTimer(dura + 50.0f);
            dioComboData.StartFollowUpPulse();
        }

        // ジャンプ攻撃のパルスタイムをセットする
        if(puzzleStage.IsFollowUpTime)
        {
            // Every follow-up combo already active is folded into dioComboData at once, with
            // countCombo false so no combo count is added. Other active combos are skipped by the
            // continue.
            var list = puzzleStage.GetAllActiveCombos();
            for(var i = 0; i < list.Count; i++)
            {
                // ジャンプ攻撃を残す
                if(!list[i].IsFollowUpCombo)
                    continue;

                StartCoroutine(MatchProcessStopTimeDIO(list[i], false));
            }
        }

        // キャラ移動
        var baseZ = 0.0f;
        // If the caster is the main character, Models[0] moves to z -300 and Models[1] freezes;
        // otherwise the roles swap. baseZ keeps the original z so the same branch can restore it
        // after the stop.
        if(puzzleStage.IsMainChara(CharaInfo))
        {
            puzzleStage.Models[1].SetCharaAnimSpeed(0.0f);
            var pos = puzzleStage.Models[0].transform.localPosition;
            baseZ = pos.z;
            pos.z = -300.0f;
            puzzleStage.Models[0].transform.localPosition = pos;
        }
        else
        {
            puzzleStage.Models[0].SetCharaAnimSpeed(0.0f);
            var pos = puzzleStage.Models[1].transform.localPosition;
            baseZ = pos.z;
            pos.z = -300.0f;
            puzzleStage.Models[1].transform.localPosition = pos;
        }
        // Model2 is optional and null-checked; Model1 is used without a check.
        puzzleStage.BossPortrait.Model1.SetCharaAnimSpeed(0.0f);
        if(puzzleStage.BossPortrait.Model2 != null)
            puzzleStage.BossPortrait.Model2.SetCharaAnimSpeed(0.0f);

        // 時を停める
        puzzleStage.SetGameTimePause(true);
        puzzleStage.SetBlockOtherSkills(true);

        // An already cancelled skill still runs a 0.5 s countdown, so the ending sequence below
        // always plays.
        if(IsCancelSkill)
        {
            dura = 0.5f;
        }

        while(dura > 0.0f)
        {
            // When the boss life reaches zero, the remaining time drops to 0.5 s unless the skill
            // is already cancelled, and CancelSkill is called. This check runs on every frame that
            // life stays at or below zero.
            if(puzzleStage.BossPortrait.Life <= 0)
            {
                if(!IsCancelSkill)
                {
                    dura = 0.5f;
                }
                CancelSkill();
            }
            // The loop ends on the first frame where dura is no longer positive. For example, 0.5
            // s at a steady 0.1 s delta lasts five frames.
            dura -= Engine.GameDeltaTime;
            effectTimer = dura + 0.1f;
            yield return null;
        }

        // Normal input ends as soon as the countdown ends, before the ending effect starts.
        AllowNormalInput = false;

        // InputTimerの減りを止める
        effectTimer = 50.0f;

        // アイコン演出を終える
        if(DuringObj != null)
        {
            DuringObj.gameObject.SetActive(false);
        }

        // 光の連鎖で演出を終える
        ShowEndingEffect();

        // Execution waits here for the ending effect; ClearEndingEffect and releasing
        // PoolMatchData happen only after it reports done.
        yield return new WaitUntil(() => IsEndingEffectDone());

        ClearEndingEffect();

        // Matching is blocked from here until the final 0.5 s wait is over, so the board stays
        // still while the collected combo is resolved.
        PoolMatchData = false;

        // マッチング再開
        puzzleStage.SetBlockMatching(true);

        // Releasing these two flags on dioComboData lets it be handled as an ordinary combo from
        // here on.
        dioComboData.SetSpecialUse(false);
        dioComboData.SetCheckMatching(false);

        // キャラ移動
        if(puzzleStage.IsMainChara(CharaInfo))
        {
            puzzleStage.Models[1].SetCharaAnimSpeed(1.0f);
            var pos = puzzleStage.Models[0].transform.localPosition;
            pos.z = baseZ;
            puzzleStage.Models[0].transform.localPosition = pos;
        }
        else
        {
            puzzleStage.Models[0].SetCharaAnimSpeed(1.0f);
            var pos = puzzleStage.Models[1].transform.localPosition;
            pos.z = baseZ;
            puzzleStage.Models[1].transform.localPosition = pos;
        }
        puzzleStage.BossPortrait.Model1.SetCharaAnimSpeed(1.0f);
        if(puzzleStage.BossPortrait.Model2 != null)
            puzzleStage.BossPortrait.Model2.SetCharaAnimSpeed(1.0f);
        
        // Every collected piece loses its pulse override and any bomb reservation. Then, if the
        // combo is not a follow-up combo and CanCreateBomb allows it, the piece on the first
        // collected block reserves the bomb.
        for(var i = 0; i < dioComboData.BlockList.Count; i++)
        {
            if(dioComboData.BlockList[i].AssignedPiece != null)
            {
                dioComboData.BlockList[i].AssignedPiece.OverridePulseTime(0.0f);
                dioComboData.BlockList[i].AssignedPiece.SetBombReserve(false);
            }
        }
        if(!dioComboData.IsFollowUpCombo)
        {
            if(dioComboData.CanCreateBomb())
            {
                dioComboData.BlockList[0].AssignedPiece.SetBombReserve(true);
            }
        }

        // コンボカウントを増やす
        if(puzzleStage.IsFollowUpTime)
        {
            // In follow-up time the skill flag is cleared and all follow-up combos attack
            // together. Otherwise one combo count is added at the combo's center, but only if at
            // least one block was collected.
            dioComboData.SetSkillCombo(false);
            puzzleStage.AttackAllFollowUp();
        }
        else
        {
            if(dioComboData.BlockList.Count > 0)
                puzzleStage.AddComboCount(1, dioComboData.GetCenterPos());
        }

        // Waits until subRoutineCounter drops to zero or below before time is resumed.
        yield return new WaitUntil(() => subRoutineCounter <= 0);

        // 時を動かす
        puzzleStage.SetGameTimePause(false);
        // Other skills are unblocked in the same step as game time is unpaused.
        puzzleStage.SetBlockOtherSkills(false);

        // 連撃フラグをオンにする
        effectTimer = 0.5f;
        // After the follow-up attempt, effectTimer is set to 0.5 and the coroutine waits exactly
        // that long before matching is unblocked.
        puzzleStage.TryStartFollowUp();

        yield return new WaitForSeconds(effectTimer);

        puzzleStage.SetBlockMatching(false);

        // Set last, after matching is unblocked.
        mainRoutineDone = true;

        yield return null;
    }

    /// <summary>
    /// Moves one combo's blocks into dioComboData and repaints pulses on the board. The
    /// dioComboData itself is ignored, so it never merges into itself.
    /// </summary>
    IEnumerator MatchProcessStopTimeDIO(ComboData data, bool countCombo)
    {
        if(data == dioComboData)
            yield break;

        // SetStopSpawnTimer is given 0.01 before the blocks change owner.
        puzzleStage.SetStopSpawnTimer(0.01f);

        // The blocks are copied first because ClearCombo and Reset run on data before its blocks
        // are read back.
        var tmpList = new List<HexSpace>(data.BlockList);

        data.ClearCombo();

        data.Reset();

        var addCombo = false;
        // Blocks already in dioComboData are skipped, so duplicates are never added. addCombo
        // turns true only if at least one new block went in.
        for(var i = 0; i < tmpList.Count; i++)
        {
            if(dioComboData.ContainsBlock(tmpList[i]))
                continue;
            
            dioComboData.AddToBlockList(tmpList[i]);
            addCombo = true;
        }

        // コンボをやめてパルス対象にする
        var pieceList = new List<UI.PieceBase>();
        // Pieces whose space is in dioComboData pulse at 100, and all others have their pulse
        // switched off. This way the board shows only the collected combo.
        puzzleStage.GetPieceList(pieceList, false);
        for(var i = 0; i < pieceList.Count; i++)
        {
            if(dioComboData.ContainsBlock(pieceList[i].AssignedSpace))
            {
                pieceList[i].ShowPulse(true, 100.0f);
            }
            else
            {
                pieceList[i].ShowPulse(false, 0.0f);
            }
        }

        // Only a follow-up dioComboData merges its visual pieces. It adds one combo count only if
        // new blocks arrived and countCombo is true; the call from ProcessStopTimeDIO passes
        // false.
        if(dioComboData.IsFollowUpCombo)
        {
            dioComboData.MergeVisualPieces();
            if(addCombo && countCombo)
                puzzleStage.AddComboCount(1, dioComboData.GetCenterPos());
        }

        yield return null;
    }

    /// <summary>
    /// Same time stop as ProcessStopTimeDIO, but dioComboData also carries the ParamB multiplier,
    /// and it is set up only when the stop starts outside follow-up time.
    /// </summary>
    IEnumerator ProcessStopTimeDIO2()
    {
        var dura = ParamA;
        var mult = ParamB;

        // Read once at the start, so the setup branch and the resolve branch always agree, even if
        // follow-up time changes during the stop.
        var isFollowUp = puzzleStage.IsFollowUpTime;

        PoolMatchData = true;

        AllowNormalInput = true;

        effectTimer = dura + 0.1f;
        DisplayTimeMax = effectTimer;

        // In follow-up time no combo data is obtained or reset here, and dioComboData is left as
        // it already stands.
        if(!isFollowUp)
        {
            // 停止専用で消えないComboDataを使う
            // 3WAYで共用を考慮するために発動時に取得する
            dioComboData = puzzleStage.GetAvailableComboData();
            dioComboData.Reset();
            dioComboData.SetSkillCombo(true);
            dioComboData.SetSkillChara(this.CharaInfo);
            dioComboData.SetSkillMultiplier(mult);
            dioComboData.SetSpecialUse(true);
            dioComboData.SetCheckMatching(true);
            dioComboData.SetEnemyCombo(!IsPlayerSkill);
        }

        // キャラ移動
        var baseZ = 0.0f;
        if(puzzleStage.IsMainChara(CharaInfo))
        {
            puzzleStage.Models[1].SetCharaAnimSpeed(0.0f);
            var pos = puzzleStage.Models[0].transform.localPosition;
            baseZ = pos.z;
            pos.z = -300.0f;
            puzzleStage.Models[0].transform.localPosition = pos;
        }
        else
        {
            puzzleStage.Models[0].SetCharaAnimSpeed(0.0f);
            var pos = puzzleStage.Models[1].transform.localPosition;
            baseZ = pos.z;
            pos.z = -300.0f;
            puzzleStage.Models[1].transform.localPosition = pos;
        }
        puzzleStage.BossPortrait.Model1.SetCharaAnimSpeed(0.0f);
        if(puzzleStage.BossPortrait.Model2 != null)
            puzzleStage.BossPortrait.Model2.SetCharaAnimSpeed(0.0f);

        // 時を停める
        puzzleStage.SetGameTimePause(true);
        puzzleStage.SetBlockOtherSkills(true);

        if(IsCancelSkill)
        {
            dura = 0.5f;
        }

        while(dura > 0.0f)
        {
            if(puzzleStage.BossPortrait.Life <= 0)
            {
                if(!IsCancelSkill)
                {
                    dura = 0.5f;
                }
                CancelSkill();
            }
            dura -= Engine.GameDeltaTime;
            effectTimer = dura + 0.1f;
            yield return null;
        }

        AllowNormalInput = false;

        // InputTimerの減りを止める
        effectTimer = 50.0f;

        // アイコン演出を終える
        if(DuringObj != null)
        {
            DuringObj.gameObject.SetActive(false);
        }

        // 光の連鎖で演出を終える
        ShowEndingEffect();

        yield return new WaitUntil(() => IsEndingEffectDone());

        ClearEndingEffect();

        PoolMatchData = false;

        // マッチング再開
        puzzleStage.SetBlockMatching(true);

        // キャラ移動
        if(puzzleStage.IsMainChara(CharaInfo))
        {
            puzzleStage.Models[1].SetCharaAnimSpeed(1.0f);
            var pos = puzzleStage.Models[0].transform.localPosition;
            pos.z = baseZ;
            puzzleStage.Models[0].transform.localPosition = pos;
        }
        else
        {
            puzzleStage.Models[0].SetCharaAnimSpeed(1.0f);
            var pos = puzzleStage.Models[1].transform.localPosition;
            pos.z = baseZ;
            puzzleStage.Models[1].transform.localPosition = pos;
        }
        puzzleStage.BossPortrait.Model1.SetCharaAnimSpeed(1.0f);
        if(puzzleStage.BossPortrait.Model2 != null)
            puzzleStage.BossPortrait.Model2.SetCharaAnimSpeed(1.0f);

        // Pulse clearing, bomb reservation and the combo count run only for a stop that began
        // outside follow-up time. The count is added only if blocks were collected.
        if(!isFollowUp)
        {
            dioComboData.SetSpecialUse(false);
            dioComboData.SetCheckMatching(false);

            for(var i = 0; i < dioComboData.BlockList.Count; i++)
            {
                if(dioComboData.BlockList[i].AssignedPiece != null)
                {
                    dioComboData.BlockList[i].AssignedPiece.OverridePulseTime(0.0f);
                    dioComboData.BlockList[i].AssignedPiece.SetBombReserve(false);
                }
            }
            if(!dioComboData.IsFollowUpCombo)
            {
                if(dioComboData.CanCreateBomb())
                {
                    dioComboData.BlockList[0].AssignedPiece.SetBombReserve(true);
                }
            }

            // The skill flag is set again just before the combo count is added.
            dioComboData.SetSkillCombo(true);
            if(dioComboData.BlockList.Count > 0)
                puzzleStage.AddComboCount(1, dioComboData.GetCenterPos());
        }

        yield return new WaitUntil(() => subRoutineCounter <= 0);

        // 時を動かす
        puzzleStage.SetGameTimePause(false);
        puzzleStage.SetBlockOtherSkills(false);

        // 連撃フラグをオンにする
        effectTimer = 0.5f;
        puzzleStage.TryStartFollowUp();

        yield return new WaitForSeconds(effectTimer);

        puzzleStage.SetBlockMatching(false);

        mainRoutineDone = true;

        yield return null;
    }


    /// <summary>
    /// Handler for matches during ProcessStopTimeDIO2. A special-use combo waits 0.2 s and is
    /// cleared. A follow-up combo is left untouched. Any other combo has its blocks merged into
    /// dioComboData, with no combo counting.
    /// </summary>
    IEnumerator MatchProcessStopTimeDIO2(ComboData data, bool countCombo)
    {
        // This branch takes effect before the follow-up and self checks.
        if(data.IsSpecialUse)
        {
            // タイマーで代用する
            float timer = 0.2f;
            yield return new WaitForSeconds(timer);
            data.ClearCombo();
            yield break;
        }

        // 連撃だけ別扱いにする
        if(data.IsFollowUpCombo)
            yield break;

        // Reached only by combos that are neither special-use nor follow-up.
        if(data == dioComboData)
            yield break;

        // このデータのブロックをディオコンボに移動する
        puzzleStage.SetStopSpawnTimer(0.01f);

        // The copy keeps the block list readable after data is cleared and reset below.
        var tmpList = new List<HexSpace>(data.BlockList);

        data.ClearCombo();

        data.Reset();

        // Blocks already present are skipped, so each block enters dioComboData at most once.
        for(var i = 0; i < tmpList.Count; i++)
        {
            if(dioComboData.ContainsBlock(tmpList[i]))
                continue;
            
            dioComboData.AddToBlockList(tmpList[i]);
        }

        // コンボをやめてパルス対象にする
        var pieceList = new List<UI.PieceBase>();
        // The board's pulse display is rebuilt so that only blocks now in dioComboData pulse.
        puzzleStage.GetPieceList(pieceList, false);
        for(var i = 0; i < pieceList.Count; i++)
        {
            if(dioComboData.ContainsBlock(pieceList[i].AssignedSpace))
            {
                pieceList[i].ShowPulse(true, 100.0f);
            }
            else
            {
                pieceList[i].ShowPulse(false, 0.0f);
            }
        }

        yield return null;
    }

    /// <summary>
    /// Time stop without a collecting combo. Matches made during the stop are handled one by one by
    /// MatchProcessStopTimeActiveMatch, and nothing is resolved here after the countdown.
    /// </summary>
    IEnumerator ProcessStopTimeActiveMatch()
    {
        var dura = ParamA;

        var isFollowUp = puzzleStage.IsFollowUpTime;

        PoolMatchData = true;

        AllowNormalInput = true;

        // effectTimer follows the remaining time plus 0.1 during the countdown, then becomes 50
        // while the ending effect plays.
        effectTimer = dura + 0.1f;
        DisplayTimeMax = effectTimer;

        // キャラ移動
        var baseZ = 0.0f;
        if(puzzleStage.IsMainChara(CharaInfo))
        {
            puzzleStage.Models[1].SetCharaAnimSpeed(0.0f);
            var pos = puzzleStage.Models[0].transform.localPosition;
            baseZ = pos.z;
            pos.z = -300.0f;
            puzzleStage.Models[0].transform.localPosition = pos;
        }
        else
        {
            puzzleStage.Models[0].SetCharaAnimSpeed(0.0f);
            var pos = puzzleStage.Models[1].transform.localPosition;
            baseZ = pos.z;
            pos.z = -300.0f;
            puzzleStage.Models[1].transform.localPosition = pos;
        }
        puzzleStage.BossPortrait.Model1.SetCharaAnimSpeed(0.0f);
        if(puzzleStage.BossPortrait.Model2 != null)
            puzzleStage.BossPortrait.Model2.SetCharaAnimSpeed(0.0f);
        
        // 時を停める
        puzzleStage.SetGameTimePause(true);
        puzzleStage.SetBlockOtherSkills(true);

        if(IsCancelSkill)
        {
            dura = 0.5f;
        }

        // Boss defeat cuts the remaining stop to 0.5 s unless the skill is already cancelled.
        while(dura > 0.0f)
        {
            if(puzzleStage.BossPortrait.Life <= 0)
            {
                if(!IsCancelSkill)
                {
                    dura = 0.5f;
                }
                CancelSkill();
            }
            dura -= Engine.GameDeltaTime;
            effectTimer = dura + 0.1f;
            yield return null;
        }

        AllowNormalInput = false;

        // InputTimerの減りを止める
        effectTimer = 50.0f;

        // アイコン演出を終える
        if(DuringObj != null)
        {
            DuringObj.gameObject.SetActive(false);
        }

        // 光の連鎖で演出を終える
        ShowEndingEffect();

        yield return new WaitUntil(() => IsEndingEffectDone());

        ClearEndingEffect();

        PoolMatchData = false;

        // マッチング再開
        puzzleStage.SetBlockMatching(true);

        // キャラ移動
        if(puzzleStage.IsMainChara(CharaInfo))
        {
            puzzleStage.Models[1].SetCharaAnimSpeed(1.0f);
            var pos = puzzleStage.Models[0].transform.localPosition;
            pos.z = baseZ;
            puzzleStage.Models[0].transform.localPosition = pos;
        }
        else
        {
            puzzleStage.Models[0].SetCharaAnimSpeed(1.0f);
            var pos = puzzleStage.Models[1].transform.localPosition;
            pos.z = baseZ;
            puzzleStage.Models[1].transform.localPosition = pos;
        }
        puzzleStage.BossPortrait.Model1.SetCharaAnimSpeed(1.0f);
        if(puzzleStage.BossPortrait.Model2 != null)
            puzzleStage.BossPortrait.Model2.SetCharaAnimSpeed(1.0f);
        
        // Characters are restored before this wait, and game time stays paused until
        // subRoutineCounter reaches zero.
        yield return new WaitUntil(() => subRoutineCounter <= 0);

        // 時を動かす
        puzzleStage.SetGameTimePause(false);
        puzzleStage.SetBlockOtherSkills(false);

        // 連撃フラグをオンにする
        puzzleStage.TryStartFollowUp();
        // Here TryStartFollowUp runs before effectTimer is set; the wait that follows is still 0.5
        // s.
        effectTimer = 0.5f;

        yield return new WaitForSeconds(effectTimer);

        puzzleStage.SetBlockMatching(false);

        mainRoutineDone = true;

        yield return null;
    }

    /// <summary>
    /// Tags a combo made during ProcessStopTimeActiveMatch as this character's skill combo with
    /// bombs disabled and multiplier ParamB, then clears it after 0.2 s.
    /// </summary>
    IEnumerator MatchProcessStopTimeActiveMatch(ComboData data, bool countCombo)
    {
        var mult = ParamB;
        float timer = 0.2f;

        // Special-use combos are only delayed 0.2 s and cleared, without being tagged.
        if(data.IsSpecialUse)
        {
            yield return new WaitForSeconds(timer);
            data.ClearCombo();
            yield break;
        }

        // 連撃だけ別扱いにする
        if(data.IsFollowUpCombo)
            yield break;
        
        if(!data.IsSpecialUse)
        {
            // Tags are set before the 0.2 s wait, so they are already on data for that whole wait.
            data.SetSkillCombo(true);
            data.SetSkillChara(this.CharaInfo);
            data.SetEnemyCombo(!IsPlayerSkill);
            data.DisableBomb();
            data.SetSkillMultiplier(mult);
        }

        yield return new WaitForSeconds(timer);

        // Clearing after the wait gives the tagged combo 0.2 s to exist before it is removed.
        data.ClearCombo();
    }

    
    /// <summary>
    /// 単純にデータをコピーするだけ
    /// </summary>
    IEnumerator ProcessCopyPanelsAtoB()
    {
        // effectTimer stays at 100 for the whole copy and drops to 0.1 only at the end.
        effectTimer = 100.0f;

        // GetProcessList leaves its result in processList, and each call replaces it, so the list
        // for shape A is copied before shape B is looked up.
        yield return StartCoroutine(GetProcessList(ShapeDataA, false));
        var listA = new List<UI.PieceBase>(processList);

        // targetList is refilled before the shape B lookup, which passes FillVoids where the A
        // lookup passed false.
        targetList.Clear();
        puzzleStage.GetPieceList(targetList, true);

        yield return StartCoroutine(GetProcessList(ShapeDataB, FillVoids));
        var listB = new List<UI.PieceBase>(processList);

        // 同じ形のものだけ選ぶ
        for(var i = listA.Count - 1; i >= 0; i--)
        {
            // Keeps only A pieces whose ShapeOrder also appears in B. The loop runs backwards so
            // RemoveAt never skips an element. For example, A orders {0,1,2} and B orders {1,2,3}
            // leave A as {1,2}.
            var found = false;
            for(var s = 0; s < listB.Count; s++)
            {
                if(listA[i].ShapeOrder == listB[s].ShapeOrder)
                {
                    found = true;
                    break;
                }
            }
            if(!found)
            {
                listA.RemoveAt(i);
            }
        }

        for(var i = listB.Count - 1; i >= 0; i--)
        {
            // The same filter in the other direction, so B keeps only orders present in the
            // filtered A; the example leaves B as {1,2}.
            var found = false;
            for(var s = 0; s < listA.Count; s++)
            {
                if(listB[i].ShapeOrder == listA[s].ShapeOrder)
                {
                    found = true;
                    break;
                }
            }
            if(!found)
            {
                listB.RemoveAt(i);
            }
        }

        // 順番に表示する
        var effectTime = PlaySpaceEffectOnOrder(listA);

        // comboTime ends as the largest interval × ShapeOrder over both lists, e.g. interval 0.1
        // and highest order 3 give 0.3 s. The first wait lasts that long plus LockOnInterval.
        var comboTime = 0.0f;
        var interval = ShapeOrderInterval;
        for(var i = 0; i < listA.Count; i++)
        {
            // 同じオーダーの場合は、同時にパルスを再生する
            // Aのパルス再生
            {
                // Each A piece is re-enabled and starts a pulse delayed by interval × its order,
                // so pieces with the same order pulse together.
                var t = interval * listA[i].ShapeOrder;
                if(t > comboTime)
                    comboTime = t;
                listA[i].ShowPulsePrepare(interval * listA[i].ShapeOrder, true, 100.0f);
                listA[i].SetDisabled(false);
            }

            // A and B are paired by index here, so A pieces beyond listB.Count get a pulse but
            // leave comboTime and B untouched.
            if(listB.Count <= i)
                continue;


            // Bのパルス再生
            {
                var t = interval * listB[i].ShapeOrder;
                if(t > comboTime)
                    comboTime = t;
                // The paired B piece is given ChangeEffect as its erase prefab before it is
                // reassigned.
                listB[i].SetSkillErasePrefab(ChangeEffect);
            }
        }

        // 画面エフェクトを開始させる
        StartCoroutine(PlayScreenEffect(default(STimePlace)));

        // 攻撃を待つ
        yield return new WaitForSeconds(comboTime + LockOnInterval);


        // The second wait, ClearLockInterval, adds to the lock-on wait before any piece is
        // reassigned.
        yield return new WaitForSeconds(ClearLockInterval);
        

        // For each A piece with an index below listB.Count, every B piece with the same ShapeOrder
        // is reassigned with zero delay to that A piece's character and piece type.
        for(var i = 0; i < listA.Count; i++)
        {
            if(listB.Count <= i)
                continue;
            for(var s = 0; s < listB.Count; s++)
            {
                if(listB[s].ShapeOrder == listA[i].ShapeOrder)
                {
                    StartCoroutine(ReassignPieceRoutine(0.0f, listB[s], listA[i].CharaInfo, listA[i].PieceTypeData, false));
                }
            }
        }

        // Waits until subRoutineCounter drops to zero or below before the A pulses are switched
        // off.
        yield return new WaitUntil(() => subRoutineCounter <= 0);

        for(var i = 0; i < listA.Count; i++)
        {
            // The pulse override is cleared before the pulse is hidden, for each remaining A
            // piece.
            listA[i].OverridePulseTime(0.0f);
            listA[i].ShowPulse(false, 0.0f);
        }

        // Input state is reset before mainRoutineDone is set.
        effectTimer = 0.1f;
        inputTimer = 0.0f;
        IsSkillInputing = false;

        mainRoutineDone = true;

        yield return null;
    }


    /// <summary>
    /// 停止する処理
    /// </summary>
    IEnumerator ProcessStopTimeActiveMatchNoSkill()
    {
        // Same sequence as ProcessStopTimeActiveMatch, with skill charge blocked from the start
        // until the final 0.5 s wait ends.
        var dura = ParamA;

        var isFollowUp = puzzleStage.IsFollowUpTime;

        // The block is set before the stop begins and is lifted just before matching is unblocked.
        puzzleStage.SetBlockSkillCharge(true);

        PoolMatchData = true;

        AllowNormalInput = true;

        effectTimer = dura + 0.1f;
        DisplayTimeMax = effectTimer;

        // キャラ移動
        var baseZ = 0.0f;
        if(puzzleStage.IsMainChara(CharaInfo))
        {
            puzzleStage.Models[1].SetCharaAnimSpeed(0.0f);
            var pos = puzzleStage.Models[0].transform.localPosition;
            baseZ = pos.z;
            pos.z = -300.0f;
            puzzleStage.Models[0].transform.localPosition = pos;
        }
        else
        {
            puzzleStage.Models[0].SetCharaAnimSpeed(0.0f);
            var pos = puzzleStage.Models[1].transform.localPosition;
            baseZ = pos.z;
            pos.z = -300.0f;
            puzzleStage.Models[1].transform.localPosition = pos;
        }
        puzzleStage.BossPortrait.Model1.SetCharaAnimSpeed(0.0f);
        if(puzzleStage.BossPortrait.Model2 != null)
            puzzleStage.BossPortrait.Model2.SetCharaAnimSpeed(0.0f);

        // 時を停める
        puzzleStage.SetGameTimePause(true);
        puzzleStage.SetBlockOtherSkills(true);

        if(IsCancelSkill)
        {
            dura = 0.5f;
        }

        while(dura > 0.0f)
        {
            if(puzzleStage.BossPortrait.Life <= 0)
            {
                if(!IsCancelSkill)
                {
                    dura = 0.5f;
                }
                CancelSkill();
            }
            dura -= Engine.GameDeltaTime;
            effectTimer = dura + 0.1f;
            yield return null;
        }

        AllowNormalInput = false;

        // InputTimerの減りを止める
        effectTimer = 50.0f;

        // アイコン演出を終える
        if(DuringObj != null)
        {
            DuringObj.gameObject.SetActive(false);
        }

        // 光の連鎖で演出を終える
        ShowEndingEffect();

        yield return new WaitUntil(() => IsEndingEffectDone());

        ClearEndingEffect();

        PoolMatchData = false;

        // マッチング再開
        puzzleStage.SetBlockMatching(true);

        // キャラ移動
        if(puzzleStage.IsMainChara(CharaInfo))
        {
            puzzleStage.Models[1].SetCharaAnimSpeed(1.0f);
            var pos = puzzleStage.Models[0].transform.localPosition;
            pos.z = baseZ;
            puzzleStage.Models[0].transform.localPosition = pos;
        }
        else
        {
            puzzleStage.Models[0].SetCharaAnimSpeed(1.0f);
            var pos = puzzleStage.Models[1].transform.localPosition;
            pos.z = baseZ;
            puzzleStage.Models[1].transform.localPosition = pos;
        }
        puzzleStage.BossPortrait.Model1.SetCharaAnimSpeed(1.0f);
        if(puzzleStage.BossPortrait.Model2 != null)
            puzzleStage.BossPortrait.Model2.SetCharaAnimSpeed(1.0f);
        
        yield return new WaitUntil(() => subRoutineCounter <= 0);

        // 時を動かす
        puzzleStage.SetGameTimePause(false);
        puzzleStage.SetBlockOtherSkills(false);

        // 連撃フラグをオンにする
        puzzleStage.TryStartFollowUp();
        effectTimer = 0.5f;

        yield return new WaitForSeconds(effectTimer);

        // Skill charge is unblocked after the 0.5 s wait and before matching.
        puzzleStage.SetBlockSkillCharge(false);

        puzzleStage.SetBlockMatching(false);

        mainRoutineDone = true;

        yield return null;
    }

    /// <summary>
    /// Handles matches exactly as MatchProcessStopTimeActiveMatch does. Special-use combos are
    /// cleared after 0.2 s, follow-up combos are left alone, and any other combo is tagged with
    /// ParamB and no bomb, then cleared after 0.2 s.
    /// </summary>
    IEnumerator MatchProcessStopTimeActiveMatchNoSkill(ComboData data, bool countCombo)
    {
        var mult = ParamB;
        float timer = 0.2f;

        if(data.IsSpecialUse)
        {
            // タイマーで代用する
            yield return new WaitForSeconds(timer);
            data.ClearCombo();
            yield break;
        }

        // 連撃だけ別扱いにする
        if(data.IsFollowUpCombo)
            yield break;
        
        // Tags are applied before the wait, so the combo carries them for its full 0.2 s.
        if(!data.IsSpecialUse)
        {
            data.SetSkillCombo(true);
            data.SetSkillChara(this.CharaInfo);
            data.SetEnemyCombo(!IsPlayerSkill);
            data.DisableBomb();
            data.SetSkillMultiplier(mult);
        }

        yield return new WaitForSeconds(timer);

        data.ClearCombo();
    }

    /// <summary>
    /// 停止する処理
    /// </summary>
    IEnumerator ProcessStopTimeActiveMatchNoStand()
    {
        // Same sequence as ProcessStopTimeActiveMatch, with the stand gauge blocked from before
        // the stop until after the final 0.5 s wait.
        var dura = ParamA;

        var isFollowUp = puzzleStage.IsFollowUpTime;

        // Lifted again right before SetBlockMatching(false), at the end of the coroutine.
        puzzleStage.SetBlockStandGauge(true);

        PoolMatchData = true;

        AllowNormalInput = true;

        effectTimer = dura + 0.1f;
        DisplayTimeMax = effectTimer;

        // キャラ移動
        var baseZ = 0.0f;
        if(puzzleStage.IsMainChara(CharaInfo))
        {
            puzzleStage.Models[1].SetCharaAnimSpeed(0.0f);
            var pos = puzzleStage.Models[0].transform.localPosition;
            baseZ = pos.z;
            pos.z = -300.0f;
            puzzleStage.Models[0].transform.localPosition = pos;
        }
        else
        {
            puzzleStage.Models[0].SetCharaAnimSpeed(0.0f);
            var pos = puzzleStage.Models[1].transform.localPosition;
            baseZ = pos.z;
            pos.z = -300.0f;
            puzzleStage.Models[1].transform.localPosition = pos;
        }
        puzzleStage.BossPortrait.Model1.SetCharaAnimSpeed(0.0f);
        if(puzzleStage.BossPortrait.Model2 != null)
            puzzleStage.BossPortrait.Model2.SetCharaAnimSpeed(0.0f);

        // 時を停める
        puzzleStage.SetGameTimePause(true);
        puzzleStage.SetBlockOtherSkills(true);

        if(IsCancelSkill)
        {
            dura = 0.5f;
        }

        while(dura > 0.0f)
        {
            if(puzzleStage.BossPortrait.Life <= 0)
            {
                if(!IsCancelSkill)
                {
                    dura = 0.5f;
                }
                CancelSkill();
            }
            dura -= Engine.GameDeltaTime;
            effectTimer = dura + 0.1f;
            yield return null;
        }

        AllowNormalInput = false;

        // InputTimerの減りを止める
        effectTimer = 50.0f;

        // アイコン演出を終える
        if(DuringObj != null)
        {
            DuringObj.gameObject.SetActive(false);
        }

        // 光の連鎖で演出を終える
        ShowEndingEffect();

        yield return new WaitUntil(() => IsEndingEffectDone());

        ClearEndingEffect();

        PoolMatchData = false;

        // マッチング再開
        puzzleStage.SetBlockMatching(true);

        // キャラ移動
        if(puzzleStage.IsMainChara(CharaInfo))
        {
            puzzleStage.Models[1].SetCharaAnimSpeed(1.0f);
            var pos = puzzleStage.Models[0].transform.localPosition;
            pos.z = baseZ;
            puzzleStage.Models[0].transform.localPosition = pos;
        }
        else
        {
            puzzleStage.Models[0].SetCharaAnimSpeed(1.0f);
            var pos = puzzleStage.Models[1].transform.localPosition;
            pos.z = baseZ;
            puzzleStage.Models[1].transform.localPosition = pos;
        }
        puzzleStage.BossPortrait.Model1.SetCharaAnimSpeed(1.0f);
        if(puzzleStage.BossPortrait.Model2 != null)
            puzzleStage.BossPortrait.Model2.SetCharaAnimSpeed(1.0f);
        
        yield return new WaitUntil(() => subRoutineCounter <= 0);

        // 時を動かす
        puzzleStage.SetGameTimePause(false);
        puzzleStage.SetBlockOtherSkills(false);

        // 連撃フラグをオンにする
        puzzleStage.TryStartFollowUp();
        effectTimer = 0.5f;

        yield return new WaitForSeconds(effectTimer);

        // Lifted after the 0.5 s wait, and before matching is unblocked.
        puzzleStage.SetBlockStandGauge(false);

        puzzleStage.SetBlockMatching(false);

        mainRoutineDone = true;

        yield return null;
    }

    /// <summary>
    /// Handles matches exactly as MatchProcessStopTimeActiveMatch does: follow-up combos are
    /// untouched, and special-use and ordinary combos are cleared after 0.2 s, with only the
    /// ordinary ones tagged.
    /// </summary>
    IEnumerator MatchProcessStopTimeActiveMatchNoStand(ComboData data, bool countCombo)
    {
        var mult = ParamB;
        float timer = 0.2f;

        if(data.IsSpecialUse)
        {
            yield return new WaitForSeconds(timer);
            data.ClearCombo();
            yield break;
        }

        // 連撃だけ別扱いにする
        if(data.IsFollowUpCombo)
            yield break;
        
        if(!data.IsSpecialUse)
        {
            // Each ordinary combo becomes this character's skill combo, enemy-side when the skill
            // is not the player's, with bombs disabled and ParamB as its multiplier.
            data.SetSkillCombo(true);
            data.SetSkillChara(this.CharaInfo);
            data.SetEnemyCombo(!IsPlayerSkill);
            data.DisableBomb();
            data.SetSkillMultiplier(mult);
        }

        yield return new WaitForSeconds(timer);

        // Runs 0.2 s after tagging, so the combo is always removed by this handler.
        data.ClearCombo();
    }
}
