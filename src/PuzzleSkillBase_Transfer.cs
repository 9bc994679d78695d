/*
 * Skill coroutines that convert board pieces to another character's piece type, picking hex areas
 * or single pieces through GetProcessList or GetBestShapeList, playing a space effect and passing
 * the chosen pieces to ReassignPiecesRoutine with a delay. Most routines follow one pattern. They
 * raise effectTimer, pick pieces, copy them out of the shared processList before it is refilled,
 * start the reassign without awaiting it and pause for LockOnInterval. At the end they wait for
 * subRoutineCounter to reach zero, clear the timers and set mainRoutineDone. Some add a second
 * stage: either a second conversion, or a combo blast around the converted pieces that fills a
 * ComboData and, for player skills, scores.
 */
using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;

public partial class PuzzleSkillBase : EngineBehaviour
{
    /// <summary>
    /// Runs ParamA rounds; each round picks one ShapeDataA area and reassigns its pieces to
    /// ChangePieceType for CharaInfo. The target character is resolved once before the loop, so
    /// every round converts to the same one.
    /// </summary>
    IEnumerator ProcessBecomeTargetPiece()
    {
        // The cast truncates, so a ParamA of 2.9 gives two rounds and any value below 1 gives
        // none, leaving only the final wait and reset.
        int count = (int)ParamA;
        PuzzleChara changeChara = puzzleStage.GetCharaPieceType(CharaInfo, ChangePieceType);

        // Held at 100 while the skill runs; the closing block lowers it to 0.1.
        effectTimer = 100.0f;

        for (int a = 0; a < count; a++)
        {
            // GetProcessList is awaited to completion and leaves its pick in the shared
            // processList field, which is read right after.
            yield return StartCoroutine(GetProcessList(ShapeDataA, FillVoids));

            // The copy matters because ReassignPiecesRoutine keeps running after this round ends,
            // while the next round's GetProcessList reuses processList.
            List<PieceBase> workList = new List<PieceBase>(processList);
            float effectTime = PlaySpaceEffectOnOrder(workList);
            // The delay given to the reassign is the effect time plus ClearLockInterval; for
            // example, an effect time of 0.6 with ClearLockInterval 0.4 passes 1.0.
            float comboTime = effectTime + ClearLockInterval;
            // 中央から順番に演出してから消す
            for (int i = 0; i < workList.Count; i++)
            {
                // Pulse length is 100 here, unlike the combo blasts further down, which pass
                // comboTime - 0.1.
                workList[i].ShowPulse(true, 100.0f);

                workList[i].SetDisabled(false);
                // ChangeEffect is set on every piece before its reassign coroutine starts.
                workList[i].SetSkillErasePrefab(ChangeEffect);
            }

            // Not yielded, so the next round starts after only LockOnInterval and conversions can
            // overlap in time.
            StartCoroutine(ReassignPiecesRoutine(comboTime, workList, changeChara, ChangePieceType));

            yield return new WaitForSeconds(LockOnInterval);
        }

        // The reassign coroutines started above run on their own; holding here until
        // subRoutineCounter is zero or less keeps mainRoutineDone from being set while they may
        // still run.
        yield return new WaitUntil(() =>
        {
            return subRoutineCounter <= 0;
        });

        // Closing block used by every routine here: effectTimer drops to 0.1, inputTimer and
        // IsSkillInputing are cleared, and mainRoutineDone is set last.
        effectTimer = 0.1f;
        inputTimer = 0.0f;
        IsSkillInputing = false;
        mainRoutineDone = true;

        yield return null;
    }

    /// <summary>
    /// Same conversion rounds as ProcessBecomeTargetPiece, but later rounds are steered away from
    /// spaces already converted by re-drawing the area when it overlaps them too much.
    /// </summary>
    IEnumerator ProcessTransferRepickArea()
    {
        int count = (int)ParamA;

        effectTimer = 100.0f;

        // Every HexSpace converted so far, listed once each, against which new candidate areas are
        // measured.
        List<HexSpace> changedList = new List<HexSpace>();
        // Highest overlap with changedList that a candidate may have and still be accepted at
        // once.
        int lastOverlapCount = 0;

        for (int a = 0; a < count; a++)
        {
            // Resolved inside the loop here, so each round looks up the target character again.
            PuzzleChara changeChara = puzzleStage.GetCharaPieceType(CharaInfo, ChangePieceType);

            List<HexSpace> spaceList = new List<HexSpace>();
            int overlap = 0;
            // Up to three draws. A draw whose overlap is at or below lastOverlapCount ends the
            // search. If none qualifies, the third draw is kept as it is, not the draw with the
            // least overlap.
            for (int i = 0; i < 1 + 2; i++)
            {
                yield return StartCoroutine(GetProcessList(ShapeDataA, FillVoids));

                spaceList.Clear();
                // The picked pieces are turned into their hex spaces so they can be compared with
                // changedList.
                puzzleStage.PieceToHexList(spaceList, processList);
                overlap = GetListOverlapCount(spaceList, changedList);

                if (overlap <= lastOverlapCount)
                {
                    break;
                }
            }

            // The next round's allowance is this round's overlap minus one, floored at zero.
            // Example: round 1 has an empty changedList, so overlap is 0 and the allowance 0. If
            // round 2 draws overlaps 3, 4 and 2, it keeps the third draw, the allowance becomes 1,
            // and round 3 accepts an area sharing at most one converted space.
            lastOverlapCount = overlap;
            if (lastOverlapCount > 0)
            {
                lastOverlapCount--;
            }

            List<PieceBase> workList = new List<PieceBase>(processList);
            float effectTime = PlaySpaceEffectOnOrder(workList);
            float comboTime = effectTime + ClearLockInterval;
            // 中央から順番に演出してから消す
            for (int i = 0; i < workList.Count; i++)
            {
                workList[i].ShowPulse(true, 100.0f);

                workList[i].SetDisabled(false);
                workList[i].SetSkillErasePrefab(ChangeEffect);

                // The Contains check keeps each space in changedList once, even when a space is
                // converted in several rounds.
                if (!changedList.Contains(workList[i].AssignedSpace))
                {
                    changedList.Add(workList[i].AssignedSpace);
                }
            }

            StartCoroutine(ReassignPiecesRoutine(comboTime, workList, changeChara, ChangePieceType));

            yield return new WaitForSeconds(LockOnInterval);
        }

        yield return new WaitUntil(() =>
        {
            return subRoutineCounter <= 0;
        });

        effectTimer = 0.1f;
        inputTimer = 0.0f;
        IsSkillInputing = false;
        mainRoutineDone = true;

        yield return null;
    }

    /// <summary>
    /// Two fixed stages with no repeat count: a ShapeDataA area becomes ChangePieceType, then a
    /// ShapeDataB area becomes EffectPieceType, each through its own reassign coroutine.
    /// </summary>
    IEnumerator ProcessTransferAreaATransferAreaB()
    {
        effectTimer = 100.0f;
        PuzzleChara changeChara = puzzleStage.GetCharaPieceType(CharaInfo, ChangePieceType);
        yield return StartCoroutine(GetProcessList(ShapeDataA, FillVoids));

        List<PieceBase> workList = new List<PieceBase>(processList);
        float effectTime = PlaySpaceEffectOnOrder(workList);
        float comboTime = effectTime + ClearLockInterval;
        // 中央から順番に演出してから消す
        for (int i = 0; i < workList.Count; i++)
        {
            workList[i].ShowPulse(true, 100.0f);

            workList[i].SetDisabled(false);
            workList[i].SetSkillErasePrefab(ChangeEffect);
        }

        StartCoroutine(ReassignPiecesRoutine(comboTime, workList, changeChara, ChangePieceType));

        // Only LockOnInterval passes before the second area is picked, so the first reassign may
        // still be running when ShapeDataB is chosen.
        yield return new WaitForSeconds(LockOnInterval);

        // changeChara is reused for the second stage and now refers to the EffectPieceType
        // character.
        changeChara = puzzleStage.GetCharaPieceType(CharaInfo, EffectPieceType);

        yield return StartCoroutine(GetProcessList(ShapeDataB, FillVoids));

        workList = new List<PieceBase>(processList);
        effectTime = PlaySpaceEffectOnOrder(workList);
        comboTime = effectTime + ClearLockInterval;
        // 中央から順番に演出してから消す
        for (int i = 0; i < workList.Count; i++)
        {
            workList[i].ShowPulse(true, 100.0f);

            workList[i].SetDisabled(false);
            workList[i].SetSkillErasePrefab(ChangeEffect);
        }

        StartCoroutine(ReassignPiecesRoutine(comboTime, workList, changeChara, EffectPieceType));

        yield return new WaitForSeconds(LockOnInterval);

        // Covers both reassign coroutines before the reset.
        yield return new WaitUntil(() =>
        {
            return subRoutineCounter <= 0;
        });

        effectTimer = 0.1f;
        inputTimer = 0.0f;
        IsSkillInputing = false;
        mainRoutineDone = true;

        yield return null;
    }

    /// <summary>
    /// Uses the same area picking and overlap steering as ProcessTransferRepickArea, but each
    /// chosen area is reassigned twice: first to ChangePieceType, then to EffectPieceType. Both
    /// target characters are resolved once before the loop.
    /// </summary>
    IEnumerator ProcessTransferAreaPanelTwice()
    {
        int count = (int)ParamA;

        effectTimer = 100.0f;

        PuzzleChara changeChara1 = puzzleStage.GetCharaPieceType(CharaInfo, ChangePieceType);
        PuzzleChara changeChara2 = puzzleStage.GetCharaPieceType(CharaInfo, EffectPieceType);

        effectTimer = 100.0f;

        List<HexSpace> changedList = new List<HexSpace>();
        int lastOverlapCount = 0;

        for (int a = 0; a < count; a++)
        {
            List<HexSpace> spaceList = new List<HexSpace>();
            int overlap = 0;
            for (int i = 0; i < 1 + 2; i++)
            {
                yield return StartCoroutine(GetProcessList(ShapeDataA, FillVoids));

                spaceList.Clear();
                puzzleStage.PieceToHexList(spaceList, processList);
                overlap = GetListOverlapCount(spaceList, changedList);

                if (overlap <= lastOverlapCount)
                {
                    break;
                }
            }

            lastOverlapCount = overlap;
            if (lastOverlapCount > 0)
            {
                lastOverlapCount--;
            }

            List<PieceBase> workList = new List<PieceBase>(processList);
            float effectTime = PlaySpaceEffectOnOrder(workList);
            float comboTime = effectTime + ClearLockInterval;
            // 中央から順番に演出してから消す
            for (int i = 0; i < workList.Count; i++)
            {
                workList[i].ShowPulse(true, 100.0f);

                workList[i].SetDisabled(false);
                workList[i].SetSkillErasePrefab(ChangeEffect);

                if (!changedList.Contains(workList[i].AssignedSpace))
                {
                    changedList.Add(workList[i].AssignedSpace);
                }
            }

            // Both coroutines receive the same workList; the ChangePieceType pass gets comboTime -
            // 0.1 and the EffectPieceType pass gets comboTime, so the two are timed 0.1 apart.
            StartCoroutine(ReassignPiecesRoutine(comboTime - 0.1f, workList, changeChara1, ChangePieceType));
            StartCoroutine(ReassignPiecesRoutine(comboTime, workList, changeChara2, EffectPieceType));

            yield return new WaitForSeconds(LockOnInterval);
        }

        yield return new WaitUntil(() =>
        {
            return subRoutineCounter <= 0;
        });

        effectTimer = 0.1f;
        inputTimer = 0.0f;
        IsSkillInputing = false;
        mainRoutineDone = true;

        yield return null;
    }

    /// <summary>
    /// Two stages. First, ParamA random single pieces from one ShapeDataA pick become
    /// ChangePieceType. Then each ChangePieceType piece serves as the centre of a ShapeDataA blast,
    /// run as a skill combo with its enemy effect at the boss portrait.
    /// </summary>
    IEnumerator ProcessTransferToPieceExplodePiece()
    {
        int count = (int)ParamA;
        // Used only as the skill multiplier on player combos.
        float mult = ParamB;

        PuzzleChara changeChara1 = puzzleStage.GetCharaPieceType(CharaInfo, ChangePieceType);

        // 爆発になる
        targetList = GetTargetList(ESkillTargetType.Piece_All, TargetPieceType);

        // One pick serves every round; rounds remove pieces from it.
        yield return StartCoroutine(GetProcessList(ShapeDataA, FillVoids));

        effectTimer = 100.0f;

        for (int a = 0; a < count; a++)
        {
            // Once the pick is used up, the remaining rounds skip without waiting; a pick of 2
            // pieces with ParamA 5 converts two and moves straight on.
            if (processList.Count <= 0)
            {
                continue;
            }

            // The integer Random.Range excludes its upper bound, so the index is within the
            // non-empty list; RemoveAt keeps a piece from being chosen twice.
            int random = UnityEngine.Random.Range(0, processList.Count);
            PieceBase targetPiece = processList[random];
            processList.RemoveAt(random);

            List<PieceBase> workList = new List<PieceBase>();
            workList.Add(targetPiece);

            // This routine uses PlaySpaceOnlyEffectOnOrder rather than PlaySpaceEffectOnOrder.
            float effectTime = PlaySpaceOnlyEffectOnOrder(workList);
            float comboTime = effectTime + ClearLockInterval;
            // 中央から順番に演出してから消す
            for (int i = 0; i < workList.Count; i++)
            {
                workList[i].ShowPulse(true, 100.0f);

                workList[i].SetDisabled(false);
                workList[i].SetSkillErasePrefab(ChangeEffect);
            }

            StartCoroutine(ReassignPiecesRoutine(comboTime - 0.1f, workList, changeChara1, ChangePieceType));

            yield return new WaitForSeconds(LockOnInterval);

        }

        yield return new WaitUntil(() =>
        {
            return subRoutineCounter <= 0;
        });

        // An extra pause of twice ClearLockInterval after the conversions finish, before the
        // converted type is searched for again.
        yield return new WaitForSeconds(ClearLockInterval * 2);

        List<PieceBase> centerPieces = GetTargetList(ESkillTargetType.None, ChangePieceType);
        // targetListAll is emptied here; it is the list the membership filter below checks
        // against.
        targetListAll.Clear();
        targetList = GetTargetList(TargetType, TargetPieceType);

        for (int a = 0; a < centerPieces.Count; a++)
        {
            // A centre is skipped when it has no space or its space already belongs to a combo,
            // such as one begun by an earlier centre in this loop.
            if (centerPieces[a].AssignedSpace == null || puzzleStage.GetAssignedCombo(centerPieces[a].AssignedSpace) != null)
            {
                continue;
            }

            processList.Clear();
            puzzleStage.HexToPieceList(processList,
                puzzleStage.GetBestShapeList(centerPieces[a].AssignedSpace, ShapeDataA, true));

            // 消えるのはTargetListにある和集合
            for (int i = processList.Count - 1; i >= 0; i--)
            {
                // The loop walks backwards so RemoveAt never skips an element. A piece stays only
                // if it is in targetListAll and is not another centre. The current centre may
                // stay, so with centres X and Y side by side, X's blast leaves Y for its own
                // round.
                if (!targetListAll.Contains(processList[i]))
                {
                    processList.RemoveAt(i);
                }
                else if (processList[i] != centerPieces[a] && centerPieces.Contains(processList[i]))
                {
                    // 中央にあるコマは除外
                    processList.RemoveAt(i);
                }
            }

            if (processList.Count <= 0)
            {
                continue;
            }

            RemoveComboedPieces(processList);

            // A ComboData from the stage is reset and marked as a skill combo for this character,
            // and as an enemy combo when the skill is not the player's.
            ComboData comboData = puzzleStage.GetAvailableComboData();
            comboData.Reset();
            comboData.SetSkillCombo(true);
            comboData.SetSkillChara(CharaInfo);
            comboData.SetEnemyCombo(!IsPlayerSkill);

            float effectTime = PlaySpaceEffectOnOrder(processList);
            float comboTime = effectTime + ClearLockInterval;
            // Each piece's space joins the combo's block list, the piece folds to its own space,
            // and it pulses for comboTime - 0.1, just under the combo's own pulse of comboTime +
            // basePulseAdd.
            for (int i = 0; i < processList.Count; i++)
            {
                comboData.AddToBlockList(processList[i].AssignedSpace);
                processList[i].SetFoldToPos(processList[i].AssignedSpace);
                processList[i].ShowPulse(true, comboTime - 0.1f);
                processList[i].SetDisabled(false);
            }

            Vector3 hitPos = puzzleStage.BossPortrait.GetDisplayPos();
            // Started by method name, with one STimePlace argument carrying effectTime and the
            // boss portrait position.
            StartCoroutine("PlayEnemyEffect", new STimePlace() { time = effectTime, place = hitPos });

            comboData.SetAllPieceDeleteEffect(DeleteEffect);
            comboData.SetPulseTimer(comboTime + basePulseAdd);
            comboData.SetPulsing(true);
            // パネルなしだと0にしない
            if (IsPlayerSkill)
            {
                // Only player skills get the multiplier and the score and coin coroutine; other
                // skills blast without these.
                comboData.SetSkillMultiplier(mult);
                Vector3 pos = puzzleStage.BossPortrait.GetDisplayPos();
                StartCoroutine(ProcessScoreAndCoins(comboTime, comboData, pos));
            }

            // Centres fire half a LockOnInterval apart.
            yield return new WaitForSeconds(LockOnInterval / 2.0f);
        }

        yield return new WaitUntil(() =>
        {
            return subRoutineCounter <= 0;
        });

        effectTimer = 0.1f;
        inputTimer = 0.0f;
        IsSkillInputing = false;
        mainRoutineDone = true;

        yield return null;
    }

    /// <summary>
    /// Runs ParamA conversion rounds to ChangePieceType, after narrowing targetList to the pieces
    /// of targetListAll that match TargetPieceType for the target character.
    /// </summary>
    IEnumerator ProcessTransferToPieceTargetPieceArea()
    {
        int count = (int)ParamA;
        float mult = ParamB;

        PuzzleChara changeChara = puzzleStage.GetCharaPieceType(CharaInfo, ChangePieceType);
        PuzzleChara targetChara = puzzleStage.GetCharaPieceType(CharaInfo, TargetPieceType);

        targetList.Clear();
        for (int i = 0; i < targetListAll.Count; i++)
        {
            // A piece counts only if IsSameAs matches both the target character and
            // TargetPieceType.
            if (targetListAll[i].PieceType.IsSameAs(targetChara, TargetPieceType))
            {
                targetList.Add(targetListAll[i]);
            }
        }

        effectTimer = 100.0f;

        for (int a = 0; a < count; a++)
        {
            yield return StartCoroutine(GetProcessList(ShapeDataA, FillVoids));

            // An empty pick skips the round without any waiting.
            if (processList.Count <= 0)
            {
                continue;
            }

            float effectTime = PlaySpaceEffectOnOrder(processList);
            float comboTime = effectTime + ClearLockInterval;
            // 中央から順番に演出してから消す
            for (int i = 0; i < processList.Count; i++)
            {
                processList[i].ShowPulse(true, 100.0f);

                processList[i].SetDisabled(false);
                processList[i].SetSkillErasePrefab(ChangeEffect);
            }

            // processList itself is passed here, not a copy.
            StartCoroutine(ReassignPiecesRoutine(comboTime - 0.1f, processList, changeChara, ChangePieceType));

            // Unlike the other loops, each round waits for its reassign before the next
            // GetProcessList refills processList, the list that coroutine was handed.
            yield return new WaitUntil(() =>
            {
                return subRoutineCounter <= 0;
            });

            yield return new WaitForSeconds(LockOnInterval);
        }

        yield return new WaitUntil(() =>
        {
            return subRoutineCounter <= 0;
        });

        effectTimer = 0.1f;
        inputTimer = 0.0f;
        IsSkillInputing = false;
        mainRoutineDone = true;

        yield return null;
    }

    /// <summary>
    /// Its first stage is the random single-piece conversion used by
    /// ProcessTransferToPieceExplodePiece. Its second stage converts an EffectPieceType area around
    /// each converted piece instead of blasting it, and builds no ComboData.
    /// </summary>
    IEnumerator ProcessTransferToPieceChangePieceArea()
    {
        int count = (int)ParamA;

        PuzzleChara changeChara1 = puzzleStage.GetCharaPieceType(CharaInfo, ChangePieceType);

        yield return StartCoroutine(GetProcessList(ShapeDataA, FillVoids));

        effectTimer = 100.0f;

        for (int a = 0; a < count; a++)
        {
            if (processList.Count <= 0)
            {
                continue;
            }


            int random = UnityEngine.Random.Range(0, processList.Count);
            PieceBase targetPiece = processList[random];
            processList.RemoveAt(random);

            List<PieceBase> workList = new List<PieceBase>();
            workList.Add(targetPiece);

            float effectTime = PlaySpaceEffectOnOrder(workList);
            float comboTime = effectTime + ClearLockInterval;
            // 中央から順番に演出してから消す
            for (int i = 0; i < workList.Count; i++)
            {
                workList[i].ShowPulse(true, 100.0f);

                workList[i].SetDisabled(false);
                workList[i].SetSkillErasePrefab(ChangeEffect);
            }

            StartCoroutine(ReassignPiecesRoutine(comboTime - 0.1f, workList, changeChara1, ChangePieceType));

            yield return new WaitForSeconds(LockOnInterval);
        }

        yield return new WaitUntil(() =>
        {
            return subRoutineCounter <= 0;
        });

        // A single ClearLockInterval pause here, compared with twice that in the blast routines.
        yield return new WaitForSeconds(ClearLockInterval);

        List<PieceBase> centerPieces = GetTargetList(ESkillTargetType.None, ChangePieceType);
        PuzzleChara changeChara2 = puzzleStage.GetCharaPieceType(CharaInfo, EffectPieceType);
        // Centres are taken out of targetList, walking backwards for RemoveAt, so no centre is
        // converted by any area in the second stage.
        for (int i = targetList.Count - 1; i >= 0; i--)
        {
            if (centerPieces.Contains(targetList[i]))
            {
                targetList.RemoveAt(i);
            }
        }

        for (int a = 0; a < centerPieces.Count; a++)
        {
            if (centerPieces[a].AssignedSpace == null || puzzleStage.GetAssignedCombo(centerPieces[a].AssignedSpace) != null)
            {
                continue;
            }

            processList.Clear();
            // Here GetBestShapeList also receives FillVoids and the EffectPieceType target, unlike
            // the blast routines.
            puzzleStage.HexToPieceList(processList,
                puzzleStage.GetBestShapeList(
                    centerPieces[a].AssignedSpace, ShapeDataA, true, FillVoids, changeChara2, EffectPieceType));

            // 消えるのはTargetListにある和集合
            for (int i = processList.Count - 1; i >= 0; i--)
            {
                // Only pieces still in targetList survive. That list already excludes every
                // centre, including the current one.
                if (!targetList.Contains(processList[i]))
                {
                    processList.RemoveAt(i);
                }
            }

            if (processList.Count <= 0)
            {
                continue;
            }

            RemoveComboedPieces(processList);

            // Copied because the next centre clears and refills processList.
            List<PieceBase> workList = new List<PieceBase>();
            workList.AddRange(processList);

            float effectTime = PlaySpaceEffectOnOrder(workList);
            float comboTime = effectTime + ClearLockInterval;
            // 中央から順番に演出してから消す
            for (int i = 0; i < workList.Count; i++)
            {
                workList[i].ShowPulse(true, 100.0f);

                workList[i].SetDisabled(false);
                workList[i].SetSkillErasePrefab(ChangeEffect);
            }

            StartCoroutine(ReassignPiecesRoutine(comboTime - 0.1f, workList, changeChara2, EffectPieceType));

            yield return new WaitForSeconds(LockOnInterval);
        }

        yield return new WaitUntil(() =>
        {
            return subRoutineCounter <= 0;
        });

        effectTimer = 0.1f;
        inputTimer = 0.0f;
        IsSkillInputing = false;
        mainRoutineDone = true;

        yield return null;
    }

    /// <summary>
    /// Runs ParamA conversions to ChangePieceType. Each area is centred on a piece drawn first from
    /// an area of the original target list, then from standard pieces, with stage spawning held off
    /// for the duration.
    /// </summary>
    IEnumerator ProcessTransferToPiecePriorityArea()
    {
        int count = (int)ParamA;

        effectTimer = 100.0f;

        // Spawn stop follows effectTimer: 100 now, 0.1 in the closing block.
        puzzleStage.SetStopSpawnTimer(effectTimer);

        PuzzleChara changeChara1 = puzzleStage.GetCharaPieceType(CharaInfo, ChangePieceType);

        // targetList becomes a copy of targetListAll for the priority pick.
        targetList.Clear();
        targetList.AddRange(targetListAll);
        yield return StartCoroutine(GetProcessList(ShapeDataA, FillVoids));

        // Copied before the second GetProcessList refills processList.
        List<PieceBase> priorityList = new List<PieceBase>(processList);

        // targetListAll is cleared; targetList is rebuilt from Standard_Pieces_Stand and passed
        // through AdjustTargetListToShape for the secondary pick.
        targetListAll.Clear();
        targetList = GetTargetList(ESkillTargetType.Standard_Pieces_Stand, null);
        AdjustTargetListToShape(targetList);

        yield return StartCoroutine(GetProcessList(ShapeDataA, FillVoids));

        List<PieceBase> secondaryList = new List<PieceBase>(processList);

        // Every piece already in priorityList is removed, so no piece can be drawn from both
        // lists.
        for (int i = 0; i < priorityList.Count; i++)
        {
            if (secondaryList.Contains(priorityList[i]))
            {
                secondaryList.Remove(priorityList[i]);
            }
        }

        for (int a = 0; a < count; a++)
        {
            PieceBase targetPiece = null;

            // Draws come from priorityList until it is empty, then from secondaryList. With 2
            // priority pieces and ParamA 4, rounds 1 and 2 draw from priority and rounds 3 and 4
            // from secondary if it has pieces.
            if (priorityList.Count > 0)
            {
                int random = UnityEngine.Random.Range(0, priorityList.Count);
                targetPiece = priorityList[random];
                priorityList.RemoveAt(random);
            }
            else if (secondaryList.Count > 0)
            {
                int random = UnityEngine.Random.Range(0, secondaryList.Count);
                targetPiece = secondaryList[random];
                secondaryList.RemoveAt(random);
            }

            // With both lists empty the round skips without waiting.
            if (targetPiece == null)
            {
                continue;
            }

            processList.Clear();
            puzzleStage.HexToPieceList(processList,
                puzzleStage.GetBestShapeList(
                    targetPiece.AssignedSpace, ShapeDataA, true, FillVoids, changeChara1, ChangePieceType));

            // 消えるのはTargetListにある和集合
            for (int i = processList.Count - 1; i >= 0; i--)
            {
                // Walking backwards, anything outside targetListAll is removed from the area.
                if (!targetListAll.Contains(processList[i]))
                {
                    processList.RemoveAt(i);
                }
            }

            if (processList.Count <= 0)
            {
                continue;
            }

            RemoveComboedPieces(processList);

            // Copied because the next round clears and refills processList.
            List<PieceBase> workList = new List<PieceBase>();
            workList.AddRange(processList);

            float effectTime = PlaySpaceEffectOnOrder(workList);
            float comboTime = effectTime + ClearLockInterval;
            // 中央から順番に演出してから消す
            for (int i = 0; i < workList.Count; i++)
            {
                workList[i].ShowPulse(true, 100.0f);

                workList[i].SetDisabled(false);
                workList[i].SetSkillErasePrefab(ChangeEffect);
            }

            StartCoroutine(ReassignPiecesRoutine(comboTime - 0.1f, workList, changeChara1, ChangePieceType));

            yield return new WaitForSeconds(LockOnInterval);
        }

        yield return new WaitUntil(() =>
        {
            return subRoutineCounter <= 0;
        });

        effectTimer = 0.1f;
        inputTimer = 0.0f;
        IsSkillInputing = false;
        mainRoutineDone = true;

        // Lifts the spawn stop set at the start.
        puzzleStage.SetStopSpawnTimer(effectTimer);

        yield return null;
    }

    /// <summary>
    /// Runs the same two stages as ProcessTransferToPieceExplodePiece, with two differences: the
    /// centres are passed through RemoveComboedPieces first, and puzzleStage bans this character's
    /// spawning and skill before the blasts.
    /// </summary>
    IEnumerator ProcessTransferToPieceEraseSingleUse()
    {
        int count = (int)ParamA;
        float mult = ParamB;

        PuzzleChara changeChara1 = puzzleStage.GetCharaPieceType(CharaInfo, ChangePieceType);

        // 爆発になる
        targetList = GetTargetList(ESkillTargetType.Piece_All, TargetPieceType);

        yield return StartCoroutine(GetProcessList(ShapeDataA, FillVoids));

        effectTimer = 100.0f;

        for (int a = 0; a < count; a++)
        {
            if (processList.Count <= 0)
            {
                continue;
            }

            int random = UnityEngine.Random.Range(0, processList.Count);
            PieceBase targetPiece = processList[random];
            processList.RemoveAt(random);

            List<PieceBase> workList = new List<PieceBase>();
            workList.Add(targetPiece);

            float effectTime = PlaySpaceOnlyEffectOnOrder(workList);
            float comboTime = effectTime + ClearLockInterval;
            // 中央から順番に演出してから消す
            for (int i = 0; i < workList.Count; i++)
            {
                workList[i].ShowPulse(true, 100.0f);

                workList[i].SetDisabled(false);
                workList[i].SetSkillErasePrefab(ChangeEffect);
            }

            StartCoroutine(ReassignPiecesRoutine(comboTime - 0.1f, workList, changeChara1, ChangePieceType));

            yield return new WaitForSeconds(LockOnInterval);
        }

        yield return new WaitUntil(() =>
        {
            return subRoutineCounter <= 0;
        });

        yield return new WaitForSeconds(ClearLockInterval * 2);

        List<PieceBase> centerPieces = GetTargetList(ESkillTargetType.None, ChangePieceType);
        RemoveComboedPieces(centerPieces);
        targetListAll.Clear();
        targetList = GetTargetList(TargetType, TargetPieceType);

        // The bans come after the conversions and before any blast; nothing in this routine lifts
        // them.
        puzzleStage.BanCharaSpawn(CharaInfo);
        puzzleStage.BanSkill(CharaInfo, true);

        for (int a = 0; a < centerPieces.Count; a++)
        {
            if (centerPieces[a].AssignedSpace == null || puzzleStage.GetAssignedCombo(centerPieces[a].AssignedSpace) != null)
            {
                continue;
            }

            processList.Clear();
            puzzleStage.HexToPieceList(processList,
                puzzleStage.GetBestShapeList(centerPieces[a].AssignedSpace, ShapeDataA, true));

            // 消えるのはTargetListにある和集合
            for (int i = processList.Count - 1; i >= 0; i--)
            {
                // Same backward filter as the explode routine: keep targetListAll pieces, and drop
                // centres other than the current one.
                if (!targetListAll.Contains(processList[i]))
                {
                    processList.RemoveAt(i);
                }
                else if (processList[i] != centerPieces[a] && centerPieces.Contains(processList[i]))
                {
                    // 中央にあるコマは除外
                    processList.RemoveAt(i);
                }
            }

            if (processList.Count <= 0)
            {
                continue;
            }

            RemoveComboedPieces(processList);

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
            StartCoroutine("PlayEnemyEffect", new STimePlace() { time = effectTime, place = hitPos });

            comboData.SetAllPieceDeleteEffect(DeleteEffect);
            comboData.SetPulseTimer(comboTime + basePulseAdd);
            comboData.SetPulsing(true);
            // パネルなしだと0にしない
            if (IsPlayerSkill)
            {
                comboData.SetSkillMultiplier(mult);
                Vector3 pos = puzzleStage.BossPortrait.GetDisplayPos();
                StartCoroutine(ProcessScoreAndCoins(comboTime, comboData, pos));
            }

            yield return new WaitForSeconds(LockOnInterval / 2.0f);
        }

        yield return new WaitUntil(() =>
        {
            return subRoutineCounter <= 0;
        });

        effectTimer = 0.1f;
        inputTimer = 0.0f;
        IsSkillInputing = false;
        mainRoutineDone = true;

        yield return null;
    }

    /// <summary>
    /// Handles two areas. The first is drawn from own non-bomb pieces plus enemy TargetPieceType
    /// pieces; it is reassigned to CharaInfo and then to EffectPieceType. The second is drawn from
    /// TargetType, excludes the first area's pieces and becomes ChangePieceType.
    /// </summary>
    IEnumerator ProcessTransferAreaJammerAndSelfOtherToSelf()
    {
        PuzzleChara selfChange = CharaInfo;
        PuzzleChara changeChara1 = puzzleStage.GetCharaPieceType(CharaInfo, EffectPieceType);
        targetList = GetTargetList(ESkillTargetType.Piece_Me_ExcludeBomb, null);
        List<PieceBase> addList = GetTargetList(ESkillTargetType.Piece_Enemy, TargetPieceType);
        // Enemy pieces are merged in without duplicates.
        for (int i = 0; i < addList.Count; i++)
        {
            if (!targetList.Contains(addList[i]))
            {
                targetList.Add(addList[i]);
            }
        }

        // FillVoids is forced off for this first pick.
        yield return StartCoroutine(GetProcessList(ShapeDataA, false));

        // Remembers the first area so the second pick can exclude it.
        List<PieceBase> changedList = new List<PieceBase>(processList);

        effectTimer = 100.0f;

        float effectTime = PlaySpaceOnlyEffectOnOrder(processList);
        float comboTime = effectTime + ClearLockInterval;
        for (int i = 0; i < processList.Count; i++)
        {
            processList[i].ShowPulse(true, 100.0f);

            processList[i].SetDisabled(false);
            // The first area uses DeleteEffect as its erase prefab; the second uses ChangeEffect.
            processList[i].SetSkillErasePrefab(DeleteEffect);
        }

        // Copied because the second GetProcessList refills processList while these reassigns may
        // still run.
        List<PieceBase> buffList = new List<PieceBase>(processList);

        // Two passes over the same list, 0.2 apart: CharaInfo itself with no piece type at
        // comboTime - 0.3, then EffectPieceType at comboTime - 0.1 with the extra true argument.
        StartCoroutine(ReassignPiecesRoutine(comboTime - 0.3f, buffList, selfChange, null));
        StartCoroutine(ReassignPiecesRoutine(comboTime - 0.1f, buffList, changeChara1, EffectPieceType, true));

        PuzzleChara changeChara2 = puzzleStage.GetCharaPieceType(CharaInfo, ChangePieceType);
        targetList = GetTargetList(TargetType, null);

        // The second pick starts at once, with no LockOnInterval pause after the first reassigns.
        yield return StartCoroutine(GetProcessList(ShapeDataA, FillVoids));

        for (int i = 0; i < changedList.Count; i++)
        {
            // No piece of the first area is converted again.
            if (processList.Contains(changedList[i]))
            {
                processList.Remove(changedList[i]);
            }
        }

        effectTime = PlaySpaceOnlyEffectOnOrder(processList);
        comboTime = effectTime + ClearLockInterval;
        for (int i = 0; i < processList.Count; i++)
        {
            processList[i].ShowPulse(true, 100.0f);

            processList[i].SetDisabled(false);
            processList[i].SetSkillErasePrefab(ChangeEffect);
        }

        // processList is passed directly; no later GetProcessList in this routine refills it.
        StartCoroutine(ReassignPiecesRoutine(comboTime - 0.1f, processList, changeChara2, ChangePieceType));

        yield return new WaitForSeconds(LockOnInterval);

        yield return new WaitUntil(() =>
        {
            return subRoutineCounter <= 0;
        });

        // After the reassigns finish, twice ClearLockInterval passes before the reset.
        yield return new WaitForSeconds(ClearLockInterval * 2);

        effectTimer = 0.1f;
        inputTimer = 0.0f;
        IsSkillInputing = false;
        mainRoutineDone = true;

        yield return null;
    }
}
