/*
 * Runs the individual skill effects of PuzzleSkillBase as coroutines: board rearrangements, timed
 * attack multipliers, enemy heal and attack delay, widened or reverted erasures, a bullet that
 * walks the grid, skill gauge additions, screen shake and panel timers. Most Process routines set
 * effectTimer and DisplayTimeMax first, do their work, and set mainRoutineDone once finished.
 * Timed buffs add a value, wait in game time, then remove the same value. Some skills only raise
 * PoolComboData or PoolSkillActivation for a window, and the matching ComboProcess or SkillProcess
 * method then acts on each ComboData or skill handed to it. The shared processList, targetList and
 * subRoutineCounter link a routine to the sub-coroutines it starts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UI;

/// <summary>
/// パズルスキルの共通部分のひな形
/// </summary>
public partial class PuzzleSkillBase : EngineBehaviour
{
    /// <summary>
    /// Trims targetList to at most ParamA pieces and pulses them. It then slides each one left past
    /// movable spaces until a full pass moves nothing, and finally changes them all to
    /// ChangePieceType.
    /// </summary>
    private IEnumerator ProcessTransferLeftThenChange()
    {
        int count = (int)ParamA;

        // Keeps the effect open far longer than the routine needs; the closing block replaces it
        // with 0.2f.
        effectTimer = 100;

        RemoveComboedPieces(new List<HexSpace>(puzzleStage.HexList));
        RemoveComboedPieces(targetList);

        var targetChara = puzzleStage.GetCharaPieceType(CharaInfo, TargetPieceType);
        var changeChara = puzzleStage.GetCharaPieceType(CharaInfo, ChangePieceType);

        // Example: 7 targets and ParamA 4 give diff 3, so three random removals leave 4. If there
        // are 4 or fewer targets, all of them are kept.
        int diff = targetList.Count - count;
        if (diff > 0)
        {
            for (int i = 0; i < diff; i++)
            {
                // The int overload of Random.Range excludes its maximum, so the index stays valid
                // as the list shrinks.
                int index = UnityEngine.Random.Range(0, targetList.Count);
                targetList.RemoveAt(index);
            }
        }

        // processList is shared state, so it is cleared and refilled with the survivors; the
        // sliding loop, the reassignment and the pulse reset then all act on the same pieces.
        processList.Clear();
        processList.AddRange(targetList);

        for (int t = 0; t < processList.Count; t++)
        {
            processList[t].ShowPulse(true, 100, false);
            processList[t].SetDisabled(false);
            processList[t].SetSkillErasePrefab(ChangeEffect);
        }

        yield return new WaitForSeconds(ClearLockInterval);

        bool moving = true;

        // Each pass moves each piece by at most one swap. The loop repeats until a whole pass
        // makes no swap, so pieces travel left step by step, 0.01s per pass.
        while (moving)
        {
            moving = false;
            for (int i = 0; i < processList.Count; i++)
            {
                var space = processList[i].AssignedSpace;
                var pos = space.Position;

                // Column 0 has nothing to its left.
                if (pos.x == 0) continue;

                // The swap below treats rowList[0] as the space that holds the moving piece and
                // later entries as candidates in the -x direction.
                var rowList = puzzleStage.GetRowList(space, new Vector3(-1, 0));

                for (int s = 1; s < rowList.Count; s++)
                {
                    // Only spaces at or left of the piece's own column are candidates.
                    if (rowList[s].X > space.X) continue;
                    var piece = rowList[s].AssignedPiece;

                    // Spaces that cannot move are passed over without ending the scan, so a piece
                    // can hop across them.
                    if (puzzleStage.CanMoveSpace(rowList[s]))
                    {
                        // An empty space or a non-target piece is swapped with; a piece of the
                        // target type is skipped, so targets do not trade places among themselves.
                        if (piece == null || piece.PieceType.IsSameAs(targetChara, TargetPieceType) == false)
                        {
                            // Both spaces are emptied first and the two pieces are then written
                            // crosswise, which swaps them.
                            rowList[0].SetPiece(null);
                            rowList[s].SetPiece(null);
                            rowList[0].SetPiece(piece);
                            rowList[s].SetPiece(processList[i]);
                            moving = true;
                            break;
                        }
                        else
                        {
                            continue;
                        }
                    }
                }
            }

            yield return new WaitForSeconds(0.01f);
        }

        yield return new WaitForSeconds(ClearLockInterval);

        // Started without yielding, so it runs alongside this routine; the WaitUntil on
        // subRoutineCounter below is what holds this routine until it is done.
        StartCoroutine(ReassignPiecesRoutine(0, processList, changeChara, ChangePieceType, false));

        yield return new WaitUntil(() => subRoutineCounter <= 0);

        // Pulses are stopped only after reassignment, so pieces stay highlighted through the
        // change.
        for (int i = 0; i < processList.Count; i++)
        {
            processList[i].OverridePulseTime(0);
            processList[i].ShowPulse(false, 0);
        }

        // Common closing: resets input, leaves a short 0.2s display, ends skill input and marks
        // the routine finished.
        inputTimer = 0;
        effectTimer = 0.2f;
        DisplayTimeMax = effectTimer;
        IsSkillInputing = false;
        mainRoutineDone = true;

        yield return null;
    }

    /// <summary>
    /// Changes up to ParamA random targets to ChangePieceType. It then repeatedly swaps every
    /// movable piece of that type toward y 0, one space per pass, until nothing moves.
    /// </summary>
    private IEnumerator ProcessChangeThenRaise()
    {
        int count = (int)ParamA;

        effectTimer = 100;

        RemoveComboedPieces(new List<HexSpace>(puzzleStage.HexList));
        RemoveComboedPieces(targetList);

        var changeChara = puzzleStage.GetCharaPieceType(CharaInfo, ChangePieceType);

        int diff = targetList.Count - count;
        if (diff > 0)
        {
            for (int i = 0; i < diff; i++)
            {
                int index = UnityEngine.Random.Range(0, targetList.Count);
                targetList.RemoveAt(index);
            }
        }

        // Runs alongside this routine; the 0.5s wait gives the change time to show before pieces
        // start sliding.
        StartCoroutine(ReassignPiecesRoutine(0, targetList, changeChara, ChangePieceType, false));

        yield return new WaitForSeconds(0.5f);
        StartCoroutine(PlayScreenEffect(new STimePlace()));

        bool moving = true;

        var allList = new List<PieceBase>();
        // The piece list is taken once before the loop and is not refreshed between passes.
        puzzleStage.GetPieceList(allList);

        while (moving)
        {
            moving = false;
            for (int p = 0; p < allList.Count; p++)
            {
                if (!puzzleStage.CanMoveSpace(allList[p].AssignedSpace)) continue;

                // Only pieces that already match the changed type slide; this depends on the
                // reassignment having finished for them.
                if (allList[p].PieceType.IsSameAs(changeChara, ChangePieceType) == false)
                    continue;

                var space = allList[p].AssignedSpace;
                var pos = space.Position;

                // Row 0 has no space further in the -y direction.
                if (pos.y == 0) continue;

                var rowList = puzzleStage.GetRowList(space, new Vector3(0, -1));

                for (int i = 1; i < rowList.Count; i++)
                {
                    // Only spaces at or below the piece's own row are candidates.
                    if (rowList[i].Y > space.Y) continue;
                    var piece = rowList[i].AssignedPiece;

                    if (puzzleStage.CanMoveSpace(rowList[i]))
                    {
                        // A piece of the changed type is skipped, so those pieces pass over each
                        // other rather than swapping.
                        if (piece == null || piece.PieceType.IsSameAs(changeChara, ChangePieceType) == false)
                        {
                            rowList[0].SetPiece(null);
                            rowList[i].SetPiece(null);
                            rowList[0].SetPiece(piece);
                            rowList[i].SetPiece(allList[p]);
                            moving = true;
                            break;
                        }
                        else
                        {
                            continue;
                        }
                    }
                }
            }

            yield return new WaitForSeconds(0.01f);
        }

        // Waits for the reassignment coroutine started above, in case it outlasts the sliding.
        yield return new WaitUntil(() => subRoutineCounter <= 0);

        inputTimer = 0;
        effectTimer = 0.2f;
        DisplayTimeMax = effectTimer;
        IsSkillInputing = false;
        mainRoutineDone = true;

        yield return null;
    }

    /// <summary>
    /// パーティーの攻撃力増加
    /// </summary>
    /// <returns></returns>
    private IEnumerator ProcessAtkUp()
    {
        // ParamA is the buff length in game-time seconds and ParamB the multiplier added to, then
        // removed from, each character.
        float duration = ParamA;
        float boost = ParamB;

        AllowNormalInput = true;

        // An enemy-side use closes its display almost at once; a player use shows the full
        // duration.
        if (!IsPlayerSkill)
        {
            effectTimer = 0.01f;
        }
        else
        {
            DisplayTimeMax = DisplayTime = effectTimer = duration;
        }

        for (int i = 0; i < puzzleStage.CharaList.Length; i++)
        {
            puzzleStage.CharaList[i].AddAttackMultiplier(boost);

            // Only indices 0 and 1 get a visual effect at their model; every character in
            // CharaList still gets the boost.
            if (i < 2)
            {
                StartCoroutine("PlayPlayerEffect", new STimePlace()
                {
                    place = puzzleStage.Models[i].transform.position,
                });
            }
        }

        // The same boost value is removed after the wait, so the add and the remove must stay
        // paired for the multiplier to return to its prior state.
        yield return StartCoroutine(puzzleStage.WaitForGameTime(duration, this));

        for (int i = 0; i < puzzleStage.CharaList.Length; i++)
        {
            puzzleStage.CharaList[i].RemoveAttackMultiplier(boost);
        }

        mainRoutineDone = true;
    }

    /// <summary>
    /// リーダーの攻撃力増加
    /// </summary>
    /// <returns></returns>
    private IEnumerator ProcessAtkUpLeader()
    {
        float duration = ParamA;
        float boost = ParamB;

        AllowNormalInput = true;

        if (!IsPlayerSkill)
        {
            effectTimer = 0.01f;
        }
        else
        {
            DisplayTimeMax = DisplayTime = effectTimer = duration;
        }

        // Same pattern as ProcessAtkUp, limited to MainCharaInfo, with the effect at the Main
        // model.
        puzzleStage.MainCharaInfo.AddAttackMultiplier(boost);
        StartCoroutine("PlayPlayerEffect", new STimePlace()
        {
            place = puzzleStage.Models[(int)ECharaRank.Main].transform.position
        });

        yield return StartCoroutine(puzzleStage.WaitForGameTime(duration, this));

        puzzleStage.MainCharaInfo.RemoveAttackMultiplier(boost);
        mainRoutineDone = true;
    }

    /// <summary>
    /// サブリーダーの攻撃力増加
    /// </summary>
    /// <returns></returns>
    private IEnumerator ProcessAtkUpSub()
    {
        float duration = ParamA;
        float boost = ParamB;

        AllowNormalInput = true;

        if (!IsPlayerSkill)
        {
            effectTimer = 0.01f;
        }
        else
        {
            DisplayTimeMax = DisplayTime = effectTimer = duration;
        }

        // Same pattern, limited to SubCharaInfo, with the effect at the Sub model.
        puzzleStage.SubCharaInfo.AddAttackMultiplier(boost);
        StartCoroutine("PlayPlayerEffect", new STimePlace()
        {
            place = puzzleStage.Models[(int)ECharaRank.Sub].transform.position
        });

        yield return StartCoroutine(puzzleStage.WaitForGameTime(duration, this));

        puzzleStage.SubCharaInfo.RemoveAttackMultiplier(boost);
        mainRoutineDone = true;
    }

    /// <summary>
    /// リーダー以外攻撃力増加
    /// </summary>
    /// <returns></returns>
    private IEnumerator ProcessAtkUpOther()
    {
        float duration = ParamA;
        float boost = ParamB;

        AllowNormalInput = true;

        if (!IsPlayerSkill)
        {
            effectTimer = 0.01f;
        }
        else
        {
            DisplayTimeMax = DisplayTime = effectTimer = duration;
        }

        for (int i = 0; i < puzzleStage.CharaList.Length; i++)
        {
            // Characters for which IsOtherChara is false are skipped both when adding and when
            // removing, so the two loops must use the same test.
            if (!puzzleStage.IsOtherChara(puzzleStage.CharaList[i])) continue;

            puzzleStage.CharaList[i].AddAttackMultiplier(boost);
        }

        // One effect is played at model 0, whichever characters were boosted.
        StartCoroutine("PlayPlayerEffect", new STimePlace()
        {
            place = puzzleStage.Models[0].transform.position
        });

        yield return StartCoroutine(puzzleStage.WaitForGameTime(duration, this));

        for (int i = 0; i < puzzleStage.CharaList.Length; i++)
        {
            if (!puzzleStage.IsOtherChara(puzzleStage.CharaList[i])) continue;

            puzzleStage.CharaList[i].RemoveAttackMultiplier(boost);
        }

        mainRoutineDone = true;
    }

    /// <summary>
    /// 敵の体力回復
    /// </summary>
    /// <returns></returns>
    private IEnumerator ProcessHealEnemy()
    {
        float healRate = ParamB;

        effectTimer = 0.1f;

        // Heal is a fraction of max life: rate 0.25 on MaxLife 10000 gives 2500. The float result
        // is truncated by the ulong cast.
        ulong heal = (ulong)(healRate * (float)puzzleStage.BossPortrait.MaxLife);
        puzzleStage.HealBoss(heal);

        // The effect sits at the portrait, offset -100 on z.
        StartCoroutine("PlayEnemyEffect", new STimePlace()
        {
            place = puzzleStage.BossPortrait.transform.position + new Vector3(0, 0, -100)
        });
        mainRoutineDone = true;

        yield return null;
    }

    private IEnumerator ProcessParalyzeToEnemy()
    {
        // ParamA is passed straight to DelayAttack as seconds.
        float seconds = ParamA;

        puzzleStage.BossPortrait.DelayAttack(seconds);

        StartCoroutine("PlayEnemyEffect", new STimePlace()
        {
            place = puzzleStage.BossPortrait.transform.position + new Vector3(0, 0, -100)
        });

        inputTimer = 0;
        effectTimer = 0.2f;
        DisplayTimeMax = effectTimer;
        IsSkillInputing = false;
        mainRoutineDone = true;

        yield return null;
    }

    /// <summary>
    /// 選択範囲の周囲に配置されているコマから属性版の回転に使用されているマスに存在するコマを消去する
    /// </summary>
    /// <returns></returns>
    private IEnumerator ProcessDestroyAdjacentPieces()
    {
        // For ParamA game-time seconds, combo data is pooled while normal input stays allowed;
        // effectTimer adds 0.2s beyond the window.
        float seconds = ParamA;

        effectTimer = seconds + 0.2f;
        DisplayTimeMax = effectTimer;

        PoolComboData = true;

        AllowNormalInput = true;

        // The flags are cleared only after the wait, so the pooling window lasts the whole
        // duration.
        yield return StartCoroutine(puzzleStage.WaitForGameTime(seconds, this));

        PoolComboData = false;

        AllowNormalInput = false;

        inputTimer = 0;
        IsSkillInputing = false;
        mainRoutineDone = true;

        yield return null;
    }

    /// <summary>
    /// Widens a combo: every visible piece orthogonally next to any combo block is added to the
    /// combo and erased with DeleteEffect. Example: one block at (2,3) checks (1,3), (2,2), (3,3)
    /// and (2,4).
    /// </summary>
    private IEnumerator ComboProcessDestroyAdjacentPieces(ComboData data)
    {
        Vector2[] adjacentList = new Vector2[4]
        {
            new Vector2(-1, 0),
            new Vector2(0, -1),
            new Vector2(1, 0),
            new Vector2(0, 1),
        };

        data.SetSkillChara(CharaInfo);
        data.SetSkillCombo(true);
        // The combo is tagged as a skill combo of this character, and as an enemy combo when the
        // skill is not the player's.
        data.SetEnemyCombo(!IsPlayerSkill);

        var addList = new List<HexSpace>();
        var blocks = data.BlockList;

        for (int i = 0; i < blocks.Count; i++)
        {
            for (int j = 0; j < adjacentList.Length; j++)
            {
                var space = puzzleStage.GetSpaceAt(blocks[i].Position + adjacentList[j]);

                if (space == null || space.AssignedPiece == null || space.AssignedPiece.IsVisible == false)
                    continue;

                // Pieces already in a follow-up combo are not taken.
                if (space.AssignedPiece.IsInFollowUpCombo)
                    continue;

                // Two blocks can share a neighbour; the Contains check adds such a space only
                // once.
                if (addList.Contains(space) == false)
                {
                    space.AssignedPiece.SetSkillErasePrefab(DeleteEffect);
                    addList.Add(space);
                }
            }
        }

        // Runs before the Count check, so the check sees addList after RemoveComboedPieces has
        // acted on it.
        RemoveComboedPieces(addList);

        if (addList.Count > 0)
        {
            data.AddToBlockList(addList);
        }

        var pieceList = new List<PieceBase>();
        // The ordered effect covers the original blocks and the added ones together.
        puzzleStage.HexToPieceList(pieceList, data.BlockList);
        PlaySpaceEffectOnOrder(pieceList);
        yield return null;

    }

    /// <summary>
    /// 選択範囲の消去
    /// </summary>
    /// <returns></returns>
    private IEnumerator ProcessDestroyReturnPieces()
    {
        // Same pooling window as ProcessDestroyAdjacentPieces, lasting ParamA seconds.
        float seconds = ParamA;

        effectTimer = seconds + 0.2f;
        DisplayTimeMax = effectTimer;

        PoolComboData = true;

        AllowNormalInput = true;

        yield return StartCoroutine(puzzleStage.WaitForGameTime(seconds, this));

        PoolComboData = false;

        AllowNormalInput = false;

        inputTimer = 0;
        IsSkillInputing = false;
        mainRoutineDone = true;

        yield return null;
    }

    /// <summary>
    /// Lets a combo erase its pieces, then turns the same piece objects back into the character and
    /// type they had before.
    /// </summary>
    private IEnumerator ComboProcessDestroyReturnPieces(ComboData data)
    {
        var pieceList = new List<PieceBase>();
        var pieceTypeList = new List<SPanelInfo>();

        puzzleStage.HexToPieceList(pieceList, data.BlockList);
        data.SetEnemyCombo(!IsPlayerSkill);

        for (int i = 0; i < pieceList.Count; i++)
        {
            // Entry i of pieceTypeList records piece i; the restore loop relies on this matching
            // order.
            pieceTypeList.Add(new SPanelInfo()
            {
                panel = pieceList[i],
                chara = pieceList[i].CharaInfo,
                type = pieceList[i].PieceType.PieceData,
            });
        }

        // Waits until the combo reports done and then until spawning is back in its Wait state
        // before the pieces are reassigned.
        yield return new WaitWhile(() => { return data.IsDone == false; });
        yield return new WaitUntil(() => puzzleStage.SpawnState == PuzzleStage.ESpawnState.Wait);

        for (int i = 0; i < pieceList.Count; i++)
        {
            pieceList[i].SetSkillErasePrefab(ChangeEffect);
            puzzleStage.ReAssignPieceChara(pieceList[i], pieceTypeList[i].chara, pieceTypeList[i].type);
        }

        yield return null;
    }

    /// <summary>
    /// 射撃スキル
    /// </summary>
    /// <returns></returns>
    private IEnumerator ProcessShootBullet()
    {
        // Fires ParamA bullets. Each shot picks the first selected piece in the top row (Y =
        // GridHeight - 1); a shot with no such piece is skipped.
        int shootCount = (int)ParamA;

        effectTimer = 100;

        var startList = new List<HexSpace>();

        for (int i = 0; i < shootCount; i++)
        {
            yield return StartCoroutine(GetProcessList(ShapeDataA));

            if (processList.Count == 0) continue;

            bool added = false;
            for (int p = 0; p < processList.Count; p++)
            {
                if (processList[p].AssignedSpace.Y == puzzleStage.GridHeight - 1)
                {
                    // The space is appended just before ShootBullet starts, because ShootBullet
                    // reads the last entry of startList as its start.
                    startList.Add(processList[p].AssignedSpace);
                    added = true;
                    break;
                }
            }

            if (!added)
                continue;

            StartCoroutine("ShootBullet", startList);

            // Staggers shots by 0.05s when the skill needs input; otherwise they start together.
            if (RequiresInput)
            {
                yield return new WaitForSeconds(0.05f);
            }
        }

        // Each ShootBullet removes its start space when it ends, so this waits until every fired
        // bullet has finished.
        yield return new WaitWhile(() => { return startList.Count > 0; });
        yield return new WaitUntil(() => subRoutineCounter <= 0);

        inputTimer = 0;
        effectTimer = 0.2f;
        DisplayTimeMax = effectTimer;
        IsSkillInputing = false;
        mainRoutineDone = true;

        yield return null;
    }

    /// <summary>
    /// Moves a bullet one space per LockOnInterval, starting in the -y direction and adding each
    /// space it passes to a fresh skill combo. At a grid edge or an elemental piece it may turn up
    /// to ParamC times; otherwise it stops.
    /// </summary>
    private IEnumerator ShootBullet(List<HexSpace> startList)
    {
        int redirectCount = (int)ParamC;
        float mult = ParamB;

        var spaceList = new List<HexSpace>();

        //スタート位置を指定する
        HexSpace startSpace = startList[startList.Count - 1];
        HexSpace currentSpace = startSpace;

        Vector2 direction = new Vector2(0f, -1f);

        // Each bullet builds its own combo, reset and tagged with this skill's character and side.
        ComboData comboData = puzzleStage.GetAvailableComboData();
        comboData.Reset();
        comboData.SetSkillCombo(true);
        comboData.SetSkillChara(CharaInfo);
        comboData.SetEnemyCombo(!IsPlayerSkill);

        float moveTime = LockOnInterval;

        currentSpace.AssignedPiece.ShowPulse(true, 50);
        currentSpace.AssignedPiece.SetDisabled(false);
        spaceList.Add(currentSpace);
        comboData.AddToBlockList(currentSpace);

        yield return new WaitForSeconds(moveTime);

        while (true)
        {
            var nextSpace = puzzleStage.GetSpaceAt(currentSpace.Position + direction);

            //壁にぶつかったとき
            if (nextSpace == null || (nextSpace.AssignedPiece != null && nextSpace.AssignedPiece.IsElementalType))
            {
                // A turn uses up one redirect even if both side directions prove blocked and the
                // bullet stops.
                if (redirectCount > 0)
                {
                    redirectCount--;

                    //50%の確率で左右に曲がる
                    bool isLeft = Random(0f, 100f) < 50f;

                    //現在の方向と進める先に壁が無い場合は方向転換を行う。
                    //新しい方向
                    float n_dirX = direction.x != 0 ? 0 : isLeft ? -1 : 1;
                    float n_dirY = direction.y != 0 ? 0 : isLeft ? -1 : 1;
                    Vector2 n_direction = new Vector2(n_dirX, n_dirY);

                    nextSpace = puzzleStage.GetSpaceAt(currentSpace.Position + n_direction);

                    //壁が有るか、零系な場合は逆方向の壁を調べる
                    if (nextSpace == null || (nextSpace.AssignedPiece != null && nextSpace.AssignedPiece.IsElementalType))
                    {
                        //方向を逆側にする,
                        isLeft = !isLeft;

                        n_dirX = direction.x != 0 ? 0 : isLeft ? -1 : 1;
                        n_dirY = direction.y != 0 ? 0 : isLeft ? -1 : 1;
                        n_direction.Set(n_dirX, n_dirY);

                        nextSpace = puzzleStage.GetSpaceAt(currentSpace.Position + n_direction);
                        if (nextSpace == null || (nextSpace.AssignedPiece != null && nextSpace.AssignedPiece.IsElementalType))
                        {
                            //新しい位置も壁の場合は停止
                            break;
                        }
                    }
                    direction = n_direction;
                }
                else
                {
                    break;
                }
            }
            else
            {
                currentSpace = nextSpace;

                // Pieces already in another combo are passed through but not added; the bullet
                // still advances onto their space.
                if (puzzleStage.IsInComboList(currentSpace.AssignedPiece) == false)
                {
                    if (currentSpace.AssignedPiece != null)
                    {
                        currentSpace.AssignedPiece.SetFoldToPos(currentSpace);
                        currentSpace.AssignedPiece.ShowPulse(true, 50);
                        currentSpace.AssignedPiece.SetDisabled(false);
                    }
                    // Empty spaces are also added to the space list and the combo.
                    spaceList.Add(currentSpace);
                    comboData.AddToBlockList(currentSpace);
                }
            }
            yield return new WaitForSeconds(moveTime);
        }

        //射撃終了演出を待つ
        float clearTime = ClearLockInterval;
        // Piece pulses end 0.1s before clearTime, while the combo pulse timer runs clearTime plus
        // basePulseAdd.
        comboData.SetAllPiecePulseTime(clearTime - 0.1f);
        comboData.SetAllPieceDeleteEffect(DeleteEffect);
        comboData.SetPulseTimer(clearTime + basePulseAdd);
        comboData.SetPulsing(true);

        Vector3 hitPos = puzzleStage.BossPortrait.GetDisplayPos();

        StartCoroutine("PlayEnemyEffect", new STimePlace()
        {
            time = clearTime,
            place = hitPos,
        });

        // Only a player's bullet gets the ParamB multiplier and awards score and coins.
        if (IsPlayerSkill)
        {
            comboData.SetSkillMultiplier(mult);

            StartCoroutine(ProcessScoreAndCoins(clearTime, comboData, puzzleStage.BossPortrait.GetDisplayPos()));
        }

        //スキルが終了したら一定時間後に開始する
        puzzleStage.SetStopSpawnTimer(clearTime + puzzleStage.PostSkillSpawnPause);

        yield return new WaitForSeconds(clearTime + 0.1f);

        // After the clear, any piece still sitting on a visited space is disabled again.
        for (int i = 0; i < spaceList.Count; i++)
        {
            if (spaceList[i].AssignedPiece != null)
            {
                spaceList[i].AssignedPiece.SetDisabled(true);
            }
        }

        // Signals ProcessShootBullet that this bullet is finished.
        startList.Remove(startSpace);
        yield return null;
    }

    /// <summary>
    /// リーダースキルの効果を打ち消す
    /// </summary>
    /// <returns></returns>
    private IEnumerator ProcessLeaderSkillBan()
    {
        // Bans leader skills for ParamA game-time seconds and lifts the ban afterwards.
        float duration = ParamA;

        AllowNormalInput = true;

        DisplayTimeMax = DisplayTime = effectTimer = duration;


        puzzleStage.SetLeaderSkillBan(true);

        StartCoroutine("PlayPlayerEffect", new STimePlace()
        {
            place = puzzleStage.Models[(int)ECharaRank.Main].transform.position
        });

        yield return StartCoroutine(puzzleStage.WaitForGameTime(duration, this));

        puzzleStage.SetLeaderSkillBan(false);

        mainRoutineDone = true;

        yield return null;
    }

    /// <summary>
    /// プレイヤーが生成したスキル(ステージで常時生成される自軍スキル以外)が発動できなくする
    /// </summary>
    /// <returns></returns>
    private IEnumerator ProcessCancelPlayerSkill()
    {
        // Pools skill activations for ParamA game-time seconds; activations pooled in that window
        // go to SkillProcessCancelPlayerSkill.
        float duration = ParamA;

        AllowNormalInput = true;
        effectTimer = 0.01f;

        PoolSkillActivation = true;
        yield return StartCoroutine(puzzleStage.WaitForGameTime(duration, this));
        PoolSkillActivation = false;

        mainRoutineDone = true;

        yield return null;
    }

    /// <summary>
    /// Cancels a player skill and plays an effect at the main or sub model. It then pauses pooling
    /// for ParamC seconds, so for example ParamC 3 lets other skills through for 3s after each
    /// cancel.
    /// </summary>
    private IEnumerator SkillProcessCancelPlayerSkill(PuzzleSkillBase skill)
    {
        float cooldown = ParamC;

        //プレイヤースキル以外の場合は中止
        if (!skill.IsPlayerSkill)
        {
            // Non-player skills pass through untouched.
            yield break;
        }

        skill.CancelSkill();

        Vector3 pos = Vector3.zero;
        if (puzzleStage.IsMainChara(skill.CharaInfo))
        {
            pos = puzzleStage.Models[(int)ECharaRank.Main].transform.position;
        }
        else
        {
            pos = puzzleStage.Models[(int)ECharaRank.Sub].transform.position;
        }

        StartCoroutine("PlayPlayerEffect", new STimePlace()
        {
            place = pos
        });

        PoolSkillActivation = false;            //スキルの中止フラグ

        yield return new WaitForSeconds(cooldown);
        // Pooling resumes only while this skill's window is still open; once the main routine has
        // finished, the flag stays off.
        if (!mainRoutineDone)
        {
            PoolSkillActivation = true;
        }

        yield return null;

    }

    /// <summary>
    /// 生成中、既存のプレイヤースキル(リーダー・サブとステージ[自]スキル)のバフ効果を消去する
    /// </summary>
    private IEnumerator ProcessRemovePositiveBuff()
    {
        // Clears positive multipliers on every character; the visual effect plays only at models 0
        // and 1.
        effectTimer = 0.01f;

        for (int i = 0; i < puzzleStage.CharaList.Length; i++)
        {
            puzzleStage.CharaList[i].ClearPositiveMultiplier();

            if (i < 2)
            {
                Vector3 pos = puzzleStage.Models[i].transform.position;
                StartCoroutine("PlayPlayerEffect", new STimePlace()
                {
                    place = pos
                });
            }
        }

        mainRoutineDone = true;
        yield return null;
    }

    /// <summary>
    /// 画面を振動させる
    /// </summary>
    /// <returns></returns>
    private IEnumerator ProcessShakeScreen()
    {
        // ParamA is the shake length; ParamB picks weak (0), normal (1) or strong (2) shake. Any
        // other value shakes nothing but still waits out the duration.
        float duration = ParamA;
        int type = (int)ParamB;

        AllowNormalInput = true;

        effectTimer = duration;

        switch (type)
        {
            case 0:
                puzzleStage.PlayShakeWeak();
                break;
            case 1:
                puzzleStage.PlayShake();
                break;
            case 2:
                puzzleStage.PlayShakeStrong();
                break;
            default:
                break;
        }

        // Counts down in game time and restarts the same shake whenever the previous one
        // completes, so shaking lasts the whole duration.
        while (duration > 0)
        {
            duration -= Engine.GameDeltaTime;

            if (puzzleStage.IsShakeComplete())
            {
                switch (type)
                {
                    case 0:
                        puzzleStage.PlayShakeWeak();
                        break;
                    case 1:
                        puzzleStage.PlayShake();
                        break;
                    case 2:
                        puzzleStage.PlayShakeStrong();
                        break;
                    default:
                        break;
                }
            }

            yield return null;
        }

        mainRoutineDone = true;
    }

    private IEnumerator ProcessSkillGaugeChange()
    {
        // Each gauge grows by its character's SkillActivateCount times ParamB; a count of 20 at
        // rate 0.5 adds 10.
        float rate = ParamB;

        // The loop is bounded by SkillCount but indexes CharaList and Models and casts i to
        // ECharaRank, so these must line up index for index.
        for (int i = 0; i < puzzleStage.SkillCount.Length; i++)
        {
            float addition = puzzleStage.CharaList[i].Skill.SkillActivateCount * rate;

            puzzleStage.AddSkillGauge((ECharaRank)i, addition);
            Vector3 pos = puzzleStage.Models[i].transform.position;

            StartCoroutine("PlayPlayerEffect", new STimePlace()
            {
                place = pos
            });


        }

        effectTimer = 0.01f;

        mainRoutineDone = true;

        yield return null;
    }

    private IEnumerator ProcessSkillGaugeChangeLeader()
    {
        float rate = ParamB;
        // Same calculation as ProcessSkillGaugeChange, for the Main rank only.
        ECharaRank rank = ECharaRank.Main;

        float addition = puzzleStage.CharaList[(int)rank].Skill.SkillActivateCount * rate;

        puzzleStage.AddSkillGauge(rank, addition);

        Vector3 pos = puzzleStage.Models[(int)rank].transform.position;

        StartCoroutine("PlayPlayerEffect", new STimePlace()
        {
            place = pos
        });

        effectTimer = 0.01f;

        mainRoutineDone = true;

        yield return null;
    }

    private IEnumerator ProcessSkillGaugeChangeSub()
    {
        float rate = ParamB;
        // Same calculation, for the Sub rank only.
        ECharaRank rank = ECharaRank.Sub;

        float addition = puzzleStage.CharaList[(int)rank].Skill.SkillActivateCount * rate;

        puzzleStage.AddSkillGauge(rank, addition);

        Vector3 pos = puzzleStage.Models[(int)rank].transform.position;

        StartCoroutine("PlayPlayerEffect", new STimePlace()
        {
            place = pos
        });

        effectTimer = 0.01f;

        mainRoutineDone = true;

        yield return null;
    }

    /// <summary>
    /// 行のマスの対象のマスを移動させる
    /// </summary>
    /// <returns></returns>
    private IEnumerator ProcessMoveSpaces()
    {
        //パラメータ
        int dir = ParamA > 0 ? 1 : -1;  //回転方向
        // dir is 1 when ParamA is positive and -1 otherwise, including zero.
        int moveSpaces = (int)ParamB;   //移動ﾏｽ数
        int count = (int)ParamC;        //回転回数

        effectTimer = 100;
        for (int l = 0; l < count; l++)
        {
            //回転するマスの配列取得
            yield return StartCoroutine(GetProcessList(ShapeDataA));

            // At least two pieces are needed, because the axis comes from the offset between the
            // first two.
            if (processList.Count <= 1) continue;

            Vector2 diff = processList[0].AssignedSpace.Position - processList[1].AssignedSpace.Position;
            // If the first two positions are equal, direction stays Vector3.up and ignores dir.
            Vector3 direction = Vector3.up;

            if (diff.x != 0)
            {
                direction.Set(dir, 0, 0);
            }
            else if (diff.y != 0)
            {
                direction.Set(0, dir, 0);
            }

            var rowList = puzzleStage.GetRowList(processList[0].AssignedSpace, direction);
            var pieceList = new List<PieceBase>();
            puzzleStage.HexToPieceList(pieceList, rowList);
            // Pieces in the moved row are dropped from targetList.
            for (int i = 0; i < rowList.Count; i++)
            {
                if (targetList.Contains(rowList[i].AssignedPiece))
                {
                    targetList.Remove(rowList[i].AssignedPiece);
                }
            }
            float effectTime = PlaySpaceEffectOnOrder(pieceList);
            yield return new WaitForSeconds(effectTime);

            // Each step empties the row and places pieceList[c] at (c + moveIndex + 1) mod n,
            // always from the original order. With n 4: step 0 sends piece 0 to 1 and 3 to 0; step
            // 1 sends piece 0 to 2.
            int moveIndex = 0;

            while (moveIndex < moveSpaces)
            {
                for (int c = 0; c < rowList.Count; c++)
                {
                    rowList[c].SetPiece(null);
                }

                for (int c = 0; c < rowList.Count; c++)
                {
                    int index = (c + moveIndex + 1) % rowList.Count;
                    rowList[index].SetPiece(pieceList[c]);
                }

                yield return new WaitForSeconds(LockOnInterval);
                moveIndex++;
            }

            yield return new WaitForSeconds(ClearLockInterval);
        }

        yield return new WaitUntil(() => subRoutineCounter <= 0);

        IsSkillInputing = false;
        AllowNormalInput = false;
        effectTimer = 0.01f;
        mainRoutineDone = true;

        yield return null;
    }

    /// <summary>
    /// Pools combo data until the next follow-up phase has started and ended, or the skill is
    /// cancelled. During that time ComboProcessBoostStand boosts follow-up combos.
    /// </summary>
    private IEnumerator ProcessBoostStand()
    {
        effectTimer = 0.1f;

        PoolComboData = true;

        /*　キャラの位置を指定　*/
        Vector3 pos = puzzleStage.Models[0].transform.position;

        StartCoroutine("PlayPlayerEffect", new STimePlace()
        {
            place = pos
        });

        //追撃が起きるまで待つ
        while (!puzzleStage.IsFollowUpTime && !IsCancelSkill)
        {
            yield return null;
        }

        // One extra frame passes before checking for the end of the follow-up phase.
        yield return null;

        /*　
        追撃の途中でスキルを発動した場合はそのまま継続させる
        　*/

        while (puzzleStage.IsFollowUpTime && !IsCancelSkill)
        {
            yield return null;
        }

        yield return new WaitForSeconds(0.2f);

        PoolComboData = false;

        mainRoutineDone = true;
    }

    /// <summary>
    /// Only follow-up combos get the ParamB multiplier; other combos pass unchanged.
    /// </summary>
    private IEnumerator ComboProcessBoostStand(ComboData data)
    {
        if (data.IsFollowUpCombo)
        {
            data.SetSkillMultiplier(ParamB);
        }
        yield return null;
    }

    private IEnumerator ProcessCoverWithTexture()
    {
        // Covers ParamA selections. Each selected piece gets an erase effect, or its change effect
        // when ChangeEffect is null, and a panel timer of ParamC.
        int count = (int)ParamA;
        float time = ParamC;//消去なし状態を維持する時間
        effectTimer = 0.1f;

        for (int c = 0; c < count; c++)
        {
            yield return StartCoroutine(GetProcessList(ShapeDataA));

            if (processList.Count <= 0) continue;

            float effectTime = PlaySpaceEffectOnOrder(processList);
            yield return new WaitForSeconds(effectTime);

            for (int p = 0; p < processList.Count; p++)
            {
                if (ChangeEffect != null)
                {
                    processList[p].SetSkillErasePrefab(ChangeEffect);
                    processList[p].PlaySkillEraseEffect();
                }
                else
                {
                    processList[p].PlayChangeEffect();
                }

                processList[p].SetPanelTimer(time);
            }

            yield return new WaitForSeconds(LockOnInterval);
        }

        mainRoutineDone = true;
        yield return null;
    }
}
