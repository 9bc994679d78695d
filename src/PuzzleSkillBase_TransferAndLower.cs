/*
 * Skill coroutines that turn board pieces into the ChangePieceType piece for the owning character.
 * Some variants then erase a shaped area around each converted piece, and others push converted
 * pieces down their columns. Each one sets effectTimer to 100 while it runs and picks pieces
 * through GetProcessList (reading the shared processList afterwards) or from targetList. It starts
 * ReassignPiecesRoutine as a separate coroutine for the conversion and waits for subRoutineCounter
 * to reach zero before it lowers effectTimer and sets mainRoutineDone. Most passes copy
 * processList into a new workList, so a conversion that is still running holds a list apart from
 * the shared field that the next pass reuses.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class PuzzleSkillBase : EngineBehaviour
{
    //================================================//
    //      策略スキル群                              //
    //================================================//
    IEnumerator ProcessTransferToPieceEraseArea()
    {
        //1.落書き
        //2.指名したタイルに対しての消去リストを判定
        //3.消去
        int count = (int)ParamA; // 飛ばす数
        // Used only as the score multiplier for the erase combos of a player skill.
        float mult = ParamB;

        var changeChara1 = puzzleStage.GetCharaPieceType(CharaInfo, ChangePieceType);

        // The centres are chosen from the pieces matching TargetPieceType. The skill's own
        // TargetType list is built only later, for the erase phase.
        targetList = GetTargetList(ESkillTargetType.Piece_All, TargetPieceType);
        // Kept high for the whole skill and cut to 0.1 at the end.
        effectTimer = 100f;

        List<UI.PieceBase> centerPieces = new List<UI.PieceBase>();

        //とりあえず先に落書き全部
        for (int i = 0; i < count; i++){
            // Each pass keeps only the first piece of the ShapeDataA result. An empty result skips
            // the pass without waiting, so fewer than count centres can come out.
            yield return StartCoroutine(GetProcessList(ShapeDataA, FillVoids));
            if (processList.Count <= 0)
                continue;


            UI.PieceBase targetPiece = processList[0];

            // The piece objects are kept, not their spaces, so the erase phase can find where each
            // one sits after the board has moved.
            centerPieces.Add(targetPiece);

            List<UI.PieceBase> workList = new List<UI.PieceBase>();
            workList.Add(targetPiece);

            //エフェクトと待機
            float effectTime = PlaySpaceOnlyEffectOnOrder(workList);
            // Example: an effect time of 0.6 and a ClearLockInterval of 0.3 give a comboTime of
            // 0.9, so the conversion below runs at 0.8.
            float comboTime = effectTime + ClearLockInterval;

            //パネル変化(非同期)。エフェクトを上書きで適用
            for (int a = 0; a < workList.Count; a++){
                // A 100 second pulse keeps the piece highlighted until the conversion takes over.
                workList[a].ShowPulse(true, 100f);
                workList[a].SetDisabled(false);
                workList[a].SetSkillErasePrefab(ChangeEffect);
            }
            // This is not yielded, so conversions overlap with the next passes; the WaitUntil
            // after the loop collects them all.
            StartCoroutine(ReassignPiecesRoutine(comboTime - 0.1f, workList, changeChara1, ChangePieceType));

            yield return new WaitForSeconds(LockOnInterval);
        }

        //変化終了を待つ
        yield return new WaitUntil(() => subRoutineCounter <= 0);

        // An extra pause of two ClearLockIntervals comes before the centres' spaces are read.
        yield return new WaitForSeconds(ClearLockInterval * 2);

        // targetListAll is emptied here and then serves as the filter for every erase area below.
        targetListAll.Clear();
        targetList = GetTargetList(TargetType, TargetPieceType);

        //落書きしたマスを中心に消去
        for (int i = 0; i < centerPieces.Count; i++)
        {
            //マスから落ちてたらおしまい
            if (centerPieces[i].AssignedSpace == null || puzzleStage.GetAssignedCombo(centerPieces[i].AssignedSpace) != null)
                continue;

            processList.Clear();
            // The best ShapeDataB placement around the centre's current space is turned into
            // pieces in processList.
            puzzleStage.HexToPieceList(processList, puzzleStage.GetBestShapeList(centerPieces[i].AssignedSpace, ShapeDataB, true, false));

            // The loop walks backwards, so RemoveAt does not skip the next element.
            for (int y = processList.Count - 1; y >= 0; y--)
            {
                if (!targetListAll.Contains(processList[y]))
                {
                    processList.RemoveAt(y);
                }
            }

            if (processList.Count <= 0)
                continue;

            RemoveComboedPieces(processList);

            // Each area becomes its own skill combo. It is flagged as an enemy combo when the
            // skill is not the player's.
            ComboData comboData = puzzleStage.GetAvailableComboData();
            comboData.Reset();
            comboData.SetSkillCombo(true);
            comboData.SetSkillChara(CharaInfo);
            comboData.SetEnemyCombo(!IsPlayerSkill);

            float effectTime = PlaySpaceEffectOnOrder(processList);
            float comboTime = effectTime + ClearLockInterval;

            for (int a = 0; a < processList.Count; a++){
                // Each space joins the combo's block list, and each pulse ends 0.1 before
                // comboTime.
                comboData.AddToBlockList(processList[a].AssignedSpace);
                processList[a].SetFoldToPos(processList[a].AssignedSpace);
                processList[a].ShowPulse(true, comboTime - 0.1f);
                processList[a].SetDisabled(false);
            }

            Vector3 hitPos = puzzleStage.BossPortrait.GetDisplayPos();

            // Started by name, because that form of StartCoroutine passes one object argument,
            // here the effect time and the boss portrait position.
            StartCoroutine("PlayEnemyEffect", new STimePlace() { time = effectTime, place = hitPos});

            comboData.SetAllPieceDeleteEffect(DeleteEffect);
            comboData.SetPulseTimer(comboTime + basePulseAdd);
            comboData.SetPulsing(true);

            // Only player skills score, with ParamB as the multiplier.
            if (IsPlayerSkill){
                comboData.SetSkillMultiplier(mult);

                Vector3 hit = puzzleStage.BossPortrait.GetDisplayPos();

                StartCoroutine(ProcessScoreAndCoins(comboTime, comboData, hit));
            }

            // Areas are spaced half as far apart as the conversions were.
            yield return new WaitForSeconds(LockOnInterval/2);
        }

        yield return new WaitUntil(() => subRoutineCounter <= 0);

        // The finishing state is the same in every method here: a short effectTimer, input
        // released and mainRoutineDone set.
        effectTimer = 0.1f;
        inputTimer = 0.0f;
        IsSkillInputing = false;
        mainRoutineDone = true;

        yield return null;
    }


    //================================================//
    //      通常スキル群                              //
    //================================================//
    IEnumerator ProcessPoolEnemyPieceTransfer()
    {
        //{時間}の間プール消去 + その間の消去パネル数×{倍率}
        float seconds = ParamC;
        // ParamA is the base conversion count, ParamB the factor on pieces counted in the pool
        // phase, and ParamC the length of that phase.
        int baseCount = (int)ParamA;
        float multCount = ParamB;

        IsSkillInputing = false;
        // Normal play continues during the pool phase.
        AllowNormalInput = true;
        PoolNewPieceData = true;

        // The countdown display starts full at the pool duration.
        effectTimer = seconds;
        DisplayTime = effectTimer;
        DisplayTimeMax = effectTimer;

        // skillCounter counts during the wait; PieceProcessPoolEnemyPieceTransfer is the code that
        // raises it.
        skillCounter = 0;

        //時間まで待機。pool中に消去した数を数える
        yield return StartCoroutine(puzzleStage.WaitForGameTime(seconds, this, true));

        // Input is closed once the pooled time is over.
        AllowNormalInput = false;
        PoolNewPieceData = true;

        // Example: ParamA 3, 7 counted pieces and ParamB 0.5 give ceil(3.5) = 4, so 7 passes run.
        baseCount += Mathf.CeilToInt(skillCounter * multCount);

        var changeChara = puzzleStage.GetCharaPieceType(CharaInfo, ChangePieceType);

        effectTimer = 100f;

        // Both lists are emptied before targetList is rebuilt for the skill's TargetType.
        targetListAll.Clear();
        targetList.Clear();

        targetList = GetTargetList(TargetType, TargetPieceType);

        //回数分、形状データに従ってパネルを変換する
        for (int i = 0; i < baseCount; i++ ){
            yield return StartCoroutine(GetProcessList(ShapeDataA, FillVoids));

            if (processList.Count <= 0)
                continue;

            List<UI.PieceBase> workList = new List<UI.PieceBase>();
            // Unlike the erase-area skills, every piece of the shape is converted here, not just
            // the first.
            workList.AddRange(processList);
            
            float effectTime = PlaySpaceOnlyEffectOnOrder(workList);


            float comboTime = effectTime + ClearLockInterval;

            for (int a = 0; a < workList.Count; a++){
                workList[a].ShowPulse(true, 100f);
                workList[a].SetDisabled(false);
                workList[a].SetSkillErasePrefab(ChangeEffect);
            }

            // The conversion is started 0.1 before comboTime and runs while the next pass is set
            // up.
            StartCoroutine(ReassignPiecesRoutine(comboTime - 0.1f, workList, changeChara, ChangePieceType));

            yield return new WaitForSeconds(LockOnInterval);
        }

        yield return new WaitUntil(() => subRoutineCounter <= 0);

        // One ClearLockInterval passes after all conversions are done, before effectTimer is cut.
        yield return new WaitForSeconds(ClearLockInterval);

        effectTimer = 0.1f;
       
        mainRoutineDone = true;
        yield return null;
    }

    /// <summary>
    /// Adds one to skillCounter when the given piece is in the Enemy_And_Blank list. The list is
    /// rebuilt on every call.
    /// </summary>
    IEnumerator PieceProcessPoolEnemyPieceTransfer(UI.PieceBase piece)
    {
        var enemyList = GetTargetList(ESkillTargetType.Enemy_And_Blank, null);

        if (enemyList.Contains(piece))
            skillCounter++;

        yield return null;
    }

    IEnumerator ProcessAddEnemyPieceTransfer()
    {
        //指定した数 + 敵パネル数から割り出した数分を変換する
        //敵パネル数から割り出した分は、消去エフェクトにする
        //合計数は最大{最大数}に制限する
        int maxCount = (int)ParamC;
        // The total is ParamA plus ceil(enemy and blank piece count × ParamB), capped at ParamC.
        int baseCount = (int)ParamA;
        int totalCount;
        float multCount = ParamB;

        effectTimer = 100f;

        var enemyList = GetTargetList(ESkillTargetType.Enemy_And_Blank, null);

        //敵パネルの数に応じて変換数が上がる
        skillCounter = Mathf.CeilToInt(enemyList.Count * multCount);
        // Example: ParamA 2, 10 enemy pieces and ParamB 0.3 give 2 + 3 = 5. A ParamC of 4 then
        // caps this at 4.
        totalCount = baseCount + skillCounter;

        if (totalCount > maxCount)
            totalCount = maxCount;

        var changeChara = puzzleStage.GetCharaPieceType(CharaInfo, ChangePieceType);

        targetListAll.Clear();
        targetList.Clear();

        targetList = GetTargetList(TargetType, TargetPieceType);

        //回数分、形状データに従ってパネルを変換する
        for (int i = 0; i < totalCount; i++){
            yield return StartCoroutine(GetProcessList(ShapeDataA, FillVoids));

            if (processList.Count <= 0)
                continue;

            List<UI.PieceBase> workList = new List<UI.PieceBase>();
            workList.AddRange(processList);

            float effectTime = PlaySpaceOnlyEffectOnOrder(workList);
            float comboTime = effectTime + ClearLockInterval;

            for (int a = 0; a < workList.Count; a++){
                workList[a].ShowPulse(true, 100f);
                workList[a].SetDisabled(false);
                // The first baseCount passes show ChangeEffect and the extra passes show
                // DeleteEffect, but every pass converts to ChangePieceType.
                if (i < baseCount)
                    workList[a].SetSkillErasePrefab(ChangeEffect);
                else
                    workList[a].SetSkillErasePrefab(DeleteEffect);
            }

            StartCoroutine(ReassignPiecesRoutine(comboTime - 0.1f, workList, changeChara, ChangePieceType));

            yield return new WaitForSeconds(LockOnInterval);

            // After the last base pass, four more LockOnIntervals separate the two groups. With a
            // baseCount of 0 this never fires.
            if (i == baseCount - 1){
                yield return new WaitForSeconds(LockOnInterval * 4);
            }
        }

        //変化終了を待つ
        yield return new WaitUntil(() => subRoutineCounter <= 0);

        yield return new WaitForSeconds(ClearLockInterval);

        effectTimer = 0.1f;

        mainRoutineDone = true;
        yield return null;
    }


    //================================================//
    //      通常スキル群                              //
    //================================================//
    IEnumerator ProcessTransferCountIncrement()
    {
        //{回数} + {追加数 * (スキル使用回数 - 1)} の分変換する
        int count = (int)ParamA;
        // Skill uses past the first are counted, up to ParamC - 1, and the count is floored at 0.
        // Example: ParamA 2, ParamB 1, ParamC 3 and a fifth use give min(4, 2) = 2, so 4 passes
        // run.
        int useCount = Mathf.Min(SkillUseCount - 1, (int)ParamC - 1);

        if (useCount < 0)
            useCount = 0;

        int addCount = (int)ParamB * useCount;

        count += addCount;

        var changeChara = puzzleStage.GetCharaPieceType(CharaInfo, ChangePieceType);

        effectTimer = 100f;

        for (int i = 0; i < count; i++){
            yield return StartCoroutine(GetProcessList(ShapeDataA, FillVoids));

            // There is no empty check. An empty result still starts a conversion on an empty list.
            List<UI.PieceBase> workList = new List<UI.PieceBase>(processList);

            float effectTime = PlaySpaceEffectOnOrder(workList);
            float comboTime = effectTime + ClearLockInterval;

            for (int a = 0; a < workList.Count; a++){
                workList[a].ShowPulse(true, 100f);
                workList[a].SetDisabled(false);
                workList[a].SetSkillErasePrefab(ChangeEffect);
            }

            // Unlike the other skills, the conversion is timed at comboTime itself.
            StartCoroutine(ReassignPiecesRoutine(comboTime, workList, changeChara, ChangePieceType));

            yield return new WaitForSeconds(LockOnInterval);
        }

        //変化終了を待つ
        yield return new WaitUntil(() => subRoutineCounter <= 0);

        effectTimer = 0.1f;
        inputTimer = 0.0f;
        IsSkillInputing = false;
        mainRoutineDone = true;

        yield return null;
    }
    IEnumerator ProcessTransferAreaIncrement()
    {
        //消去範囲に入ったパネルを変更する
        //スキル使用回数に応じて範囲の形状が変わる
        int count = 1;

        var changeChara = puzzleStage.GetCharaPieceType(CharaInfo, ChangePieceType);

        effectTimer = 100f;

        // The same capped use count, without the floor. Values 0 to 4 pick ShapeDataA to E, and
        // anything else falls back to A. Example: a third use with ParamC 5 gives 2, so
        // ShapeDataC.
        var useCount = Mathf.Min(SkillUseCount - 1, (int)ParamC - 1);

        Shape useshape = ShapeDataA;

        switch(useCount){
            case 0: useshape = ShapeDataA; break;
            case 1: useshape = ShapeDataB; break;
            case 2: useshape = ShapeDataC; break;
            case 3: useshape = ShapeDataD; break;
            case 4: useshape = ShapeDataE; break;
            default: useshape = ShapeDataA; break;
        }

        for (int i = 0; i < count; i++){
            yield return StartCoroutine(GetProcessList(useshape, FillVoids));
            List<UI.PieceBase> workList = new List<UI.PieceBase>(processList);

            float effectTime = PlaySpaceEffectOnOrder(workList);
            float comboTime = effectTime + ClearLockInterval;

            for (int a = 0; a < workList.Count; a++){
                workList[a].ShowPulse(true, 100f);
                workList[a].SetDisabled(false);
                workList[a].SetSkillErasePrefab(ChangeEffect);
            }

            StartCoroutine(ReassignPiecesRoutine(comboTime, workList, changeChara, ChangePieceType));

            yield return new WaitForSeconds(LockOnInterval);
        }

        //変化終了を待つ
        yield return new WaitUntil(() => subRoutineCounter <= 0);

        effectTimer = 0.1f;
        inputTimer = 0.0f;
        IsSkillInputing = false;
        mainRoutineDone = true;

        yield return null;
    }

    IEnumerator ProcessTransferToPieceEraseAreaNum()
    {
        //1.ランダムに落書き
        //2.指名したタイルに対しての消去リストを判定
        //3.消去
        int count = (int)ParamA; // 飛ばす数
        // ParamC caps the number of erase areas.
        int eraseCount = (int)ParamC;
        float mult = ParamB;

        var changeChara1 = puzzleStage.GetCharaPieceType(CharaInfo, ChangePieceType);

        targetList = GetTargetList(ESkillTargetType.Piece_All, TargetPieceType);
        // One shape search is done up front, and the loop draws centres from it at random.
        yield return StartCoroutine(GetProcessList(ShapeDataA, FillVoids));
        effectTimer = 100f;

        // The list starts with what GetTargetList returns for ChangePieceType. Converted pieces
        // are added after those entries, so they are erased last.
        List<UI.PieceBase> centerPieces = GetTargetList(ESkillTargetType.None, ChangePieceType);

        //とりあえず先に落書き全部
        for (int i = 0; i < count; i++){
            if (processList.Count <= 0)
                continue;

            int random = UnityEngine.Random.Range(0, processList.Count);

            UI.PieceBase targetPiece = processList[random];

            // The drawn piece is removed, so no piece is drawn twice. Once the list is empty, the
            // remaining passes do nothing.
            processList.RemoveAt(random);
            centerPieces.Add(targetPiece);

            List<UI.PieceBase> workList = new List<UI.PieceBase>();
            workList.Add(targetPiece);

            //エフェクトと待機
            float effectTime = PlaySpaceOnlyEffectOnOrder(workList);
            float comboTime = effectTime + ClearLockInterval;

            //パネル変化(非同期)。エフェクトを上書きで適用
            for (int a = 0; a < workList.Count; a++){
                workList[a].ShowPulse(true, 100f);
                workList[a].SetDisabled(false);
                workList[a].SetSkillErasePrefab(ChangeEffect);
            }
            StartCoroutine(ReassignPiecesRoutine(comboTime - 0.1f, workList, changeChara1, ChangePieceType));

            yield return new WaitForSeconds(LockOnInterval);
        }

        //変化終了を待つ
        yield return new WaitUntil(() => subRoutineCounter <= 0);

        yield return new WaitForSeconds(ClearLockInterval * 2);

        targetListAll.Clear();
        targetList = GetTargetList(TargetType, TargetPieceType);
        
        //落書きしたマスを中心に消去
        for (int i = 0; i < eraseCount; i++)
        {
            if (centerPieces.Count <= 0)
                break;

            //マスから落ちてたらおしまい
            if (centerPieces[0].AssignedSpace == null || puzzleStage.GetAssignedCombo(centerPieces[0].AssignedSpace) != null){
                centerPieces.RemoveAt(0);
                continue;
            }

            processList.Clear();
            // The area here uses ShapeDataA, the same shape that supplied the centres.
            puzzleStage.HexToPieceList(processList, puzzleStage.GetBestShapeList(centerPieces[0].AssignedSpace, ShapeDataA, true, false));

            // Pieces outside targetListAll are dropped, and so are other pending centres, which
            // stay on the board to be the centre of their own area later.
            for (int a = processList.Count - 1; a >= 0; a--)
            {
                if (!targetListAll.Contains(processList[a]))
                {
                    processList.RemoveAt(a);
                }
                else if (processList[a] != centerPieces[0] && centerPieces.Contains(processList[a]))
                {
                    processList.RemoveAt(a);
                }
            }

            if (processList.Count <= 0){
                centerPieces.RemoveAt(0);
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

            for (int a = 0; a < processList.Count; a++){
                comboData.AddToBlockList(processList[a].AssignedSpace);
                processList[a].SetFoldToPos(processList[a].AssignedSpace);
                processList[a].ShowPulse(true, comboTime - 0.1f);
                processList[a].SetDisabled(false);
            }

            Vector3 hitPos = puzzleStage.BossPortrait.GetDisplayPos();

            StartCoroutine("PlayEnemyEffect", new STimePlace() { time = effectTime, place = hitPos});

            comboData.SetAllPieceDeleteEffect(DeleteEffect);
            comboData.SetPulseTimer(comboTime + basePulseAdd);
            comboData.SetPulsing(true);

            if (IsPlayerSkill){
                comboData.SetSkillMultiplier(mult);

                Vector3 hit = puzzleStage.BossPortrait.GetDisplayPos();

                StartCoroutine(ProcessScoreAndCoins(comboTime, comboData, hit));
            }

            // The centre is consumed only after its area has been set up.
            centerPieces.RemoveAt(0);
            yield return new WaitForSeconds(LockOnInterval);
        }

        yield return new WaitUntil(() => subRoutineCounter <= 0);

        effectTimer = 0.1f;
        inputTimer = 0.0f;
        IsSkillInputing = false;
        mainRoutineDone = true;

        yield return null;
    }

    IEnumerator ProcessTransferCountIncrementPriority()
    {
        //{回数} + {追加数 * (スキル使用回数 - 1)} の分変換する
        //優先対象が尽きたら通常パネルを対象にする
        int count = (int)ParamA;
        int useCount = Mathf.Min(SkillUseCount - 1, (int)ParamC - 1);

        if (useCount < 0)
            useCount = 0;

        int addCount = (int)ParamB * useCount;

        count += addCount;

        var changeChara = puzzleStage.GetCharaPieceType(CharaInfo, ChangePieceType);
        // Snapshot of the priority targets taken before targetList is replaced.
        var prioList = new List<UI.PieceBase>(targetList);

        bool prioDone = false;
        effectTimer = 100f;

        for (int i = 0; i < count; i++){
            yield return StartCoroutine(GetProcessList(ShapeDataA, FillVoids));

            // The first time the priority targets give no result, the targets switch to standard
            // pieces minus the priority ones, and the search reruns in the same pass. The switch
            // happens only once.
            if (processList.Count <= 0 && !prioDone){
                targetList.Clear();
                targetListAll.Clear();

                targetList = GetTargetList(ESkillTargetType.Standard_Pieces_Stand, null);
                targetList.RemoveAll(c => prioList.Contains(c));
                targetListAll.RemoveAll(c => prioList.Contains(c));

                prioDone = true;
                yield return StartCoroutine(GetProcessList(ShapeDataA, FillVoids));
            }

            if (processList.Count <= 0)
                continue;

            List<UI.PieceBase> workList = new List<UI.PieceBase>(processList);

            float effectTime = PlaySpaceEffectOnOrder(workList);
            float comboTime = effectTime + ClearLockInterval;

            for (int a = 0; a < workList.Count; a++){
                workList[a].ShowPulse(true, 100f);
                workList[a].SetDisabled(false);
                workList[a].SetSkillErasePrefab(ChangeEffect);
            }

            // Timed at comboTime, as in the count increment skill.
            StartCoroutine(ReassignPiecesRoutine(comboTime, workList, changeChara, ChangePieceType));

            yield return new WaitForSeconds(LockOnInterval);
        }

        //変化終了を待つ
        yield return new WaitUntil(() => subRoutineCounter <= 0);

        effectTimer = 0.1f;
        inputTimer = 0.0f;
        IsSkillInputing = false;
        mainRoutineDone = true;

        yield return null;
    }

    IEnumerator ProcessArrangeLowerChange()
    {
        // ParamA is the number of conversion passes after the lowering.
        int count = (int)ParamA;

        effectTimer = 100f;

        //指定対象マスを止めて変化させる
        var effectChara = puzzleStage.GetCharaPieceType(CharaInfo, EffectPieceType);
        // Every target piece is turned into the EffectPieceType panel before it sinks.
        for (int a = 0; a < targetList.Count; a++){
            targetList[a].SetDisabled(false);
            targetList[a].SetPanel(effectChara, EffectPieceType);
        }

        // A half-second pause comes before the screen effect and the sinking.
        yield return new WaitForSeconds(0.5f);

        StartCoroutine(PlayScreenEffect(new STimePlace()));

        //対象パネルを下に降らせる
        bool moving = true;
        // In each round, each target swaps with the piece directly below it, and rounds repeat
        // every 0.01 s until none moves. Example: with a GridHeight of 5, a target at y 2 moves to
        // 3, then to 4, and stops at the bottom row.
        while (moving){
            moving = false;
            for (int a = 0; a < targetList.Count; a++)
            {
                var hexSpace = targetList[a].AssignedSpace;

                //最下段なら何もしない
                if (hexSpace.Position.y == puzzleStage.GridHeight - 1)
                    continue;

                // rowList[0] is the target's own space and rowList[1] the space below it.
                var rowList = puzzleStage.GetRowList(hexSpace, new Vector3(0, 1));
                var piece = rowList[1].AssignedPiece;

                // A target stops on an empty space or on another effect piece, so the effect
                // pieces stack at the bottom.
                if (piece == null || piece.PieceType.PieceData == EffectPieceType)
                    continue;
                   
                // Both spaces are emptied before either is refilled, so each SetPiece below lands
                // on an empty space.
                rowList[0].SetPiece(null);
                rowList[1].SetPiece(null);

                rowList[0].SetPiece(piece);
                rowList[1].SetPiece(targetList[a]);

                moving = true;
            }

            yield return new WaitForSeconds(0.01f);
        }

        yield return new WaitForSeconds(0.1f);

        //ここから最初と同じ流れ
        PuzzleChara changeChara = puzzleStage.GetCharaPieceType(CharaInfo, ChangePieceType);

        // Conversion passes like those of the count-based skills.
        for (int i = 0; i < count; i++){
            yield return StartCoroutine(GetProcessList(ShapeDataA, FillVoids));

            List<UI.PieceBase> workList = new List<UI.PieceBase>(processList);

            float effectTime = PlaySpaceEffectOnOrder(workList);
            float comboTime = effectTime + ClearLockInterval;

            for (int a = 0; a < workList.Count; a++){
                workList[a].ShowPulse(true, 100f);
                workList[a].SetDisabled(false);
                workList[a].SetSkillErasePrefab(ChangeEffect);
            }

            StartCoroutine(ReassignPiecesRoutine(comboTime, workList, changeChara, ChangePieceType));

            yield return new WaitForSeconds(LockOnInterval);
        }

        //変化終了を待つ
        yield return new WaitUntil(() => subRoutineCounter <= 0);

        inputTimer = 0.0f;
        // DisplayTimeMax is set to match the shortened effectTimer.
        effectTimer = 0.2f;
        DisplayTimeMax = effectTimer;

        IsSkillInputing = false;
        mainRoutineDone = true;

        yield return null;
    }

    IEnumerator ProcessChangeThenLower()
    {
        int count = (int)ParamA;

        effectTimer = 100f;

        //場に検索対象じゃないのがあっても置き換わるのでとりあえず全体から
        RemoveComboedPieces(new List<UI.HexSpace>(puzzleStage.HexList));
        // targetList also goes through RemoveComboedPieces after the whole board.
        RemoveComboedPieces(targetList);

        PuzzleChara changeChara = puzzleStage.GetCharaPieceType(CharaInfo, ChangePieceType);

        // Random removal keeps count targets at most. Example: 7 targets and a count of 4 lose 3
        // at random; fewer targets than count are all kept.
        int diff = targetList.Count - count;
        if (diff > 0){
            for (int a = 0; a < diff; a++){
                int random = UnityEngine.Random.Range(0, targetList.Count);
                targetList.RemoveAt(random);
            }
        }

        // With a delay of 0, the conversion starts at once.
        StartCoroutine(ReassignPiecesRoutine(0, targetList, changeChara, ChangePieceType));

        yield return new WaitForSeconds(0.5f);

        StartCoroutine(PlayScreenEffect(new STimePlace()));

        //変化したパネルを下に降らせていく
        bool moving = true;
        // All pieces on the board are scanned each round, but only those now matching the changed
        // type are moved.
        var targetmasu = new List<UI.PieceBase>();
        puzzleStage.GetPieceList(targetmasu, false);

        while (moving){
            moving = false;
            for (int i = 0; i < targetmasu.Count; i++)
            {
                var hexSpace = targetmasu[i].AssignedSpace;
                //消去経過中は何もしない
                if (!puzzleStage.CanMoveSpace(hexSpace, false))
                    continue;

                //変化対象じゃなければ何もしない
                if (!targetmasu[i].PieceType.IsSameAs(changeChara, ChangePieceType))
                    continue;

                //最下段なら何もしない
                if (hexSpace.Position.y == puzzleStage.GridHeight - 1)
                    continue;

                //行
                var rowList = puzzleStage.GetRowList(hexSpace, new Vector3(0, 1));

                // Walks the row from the space after the piece and skips any space above it. The
                // piece swaps with the first movable space holding nothing or a different type, so
                // it can pass over movable pieces of its own type below it.
                for (int j = 1; j < rowList.Count; j++)
                {
                    //自分より上のマスは対象外
                    if (rowList[j].Y < hexSpace.Y)
                        continue;

                    var piece = rowList[j].AssignedPiece;

                    if (puzzleStage.CanMoveSpace(rowList[j], false))
                    {
                        //消去後など
                        if (piece == null || !piece.PieceType.IsSameAs(changeChara, ChangePieceType))
                        {
                            rowList[0].SetPiece(null);
                            rowList[j].SetPiece(null);

                            rowList[0].SetPiece(piece);
                        
                            rowList[j].SetPiece(targetmasu[i]);

                            moving = true;
                            break;
                        }
                    }
                }
            }

            // Rounds repeat every 0.01 s until no converted piece moves.
            yield return new WaitForSeconds(0.01f);
        }


        //変化終了を待つ
        yield return new WaitUntil(() => subRoutineCounter <= 0);

        inputTimer = 0.0f;
        effectTimer = 0.2f;
        DisplayTimeMax = effectTimer;

        IsSkillInputing = false;
        mainRoutineDone = true;

        yield return null;
    }

    IEnumerator ProcessTransferThenOrderToLower()
    {
        int count = (int)ParamA;

        //やりすぎるとmatch3のボードにならない
        count = Mathf.Min(count, puzzleStage.CharaList.Length);

        effectTimer = 100f;

        //場に検索対象じゃないのがあっても置き換わるのでとりあえず全体から
        RemoveComboedPieces(new List<UI.HexSpace>(puzzleStage.HexList));
        RemoveComboedPieces(targetList);

        PuzzleChara changeChara = puzzleStage.GetCharaPieceType(CharaInfo, ChangePieceType);

        // Group order: the skill's own character (or the main one when none is set), then
        // CharaList[2] to [5], then the sub character if the own one is main or none, otherwise
        // the main character. That makes six entries.
        List<PuzzleChara> charaList = new List<PuzzleChara>();

        if (CharaInfo == null)
            charaList.Add(puzzleStage.MainCharaInfo);
        else
            charaList.Add(CharaInfo);

        for (int a = 0; a < 4; a++)
            charaList.Add(puzzleStage.CharaList[a + 2]);

        if (CharaInfo == null || puzzleStage.IsMainChara(CharaInfo))
            charaList.Add(puzzleStage.SubCharaInfo);
        else
            charaList.Add(puzzleStage.MainCharaInfo);

        // Pass i collects the targets belonging to charaList[i]. Once targetList is empty, the
        // remaining passes are skipped.
        for (int i = 0; i < count; i++){

            if (targetList.Count <= 0)
                continue;

            processList.Clear();

            //キャラ順に対象パネルを集める
            for (int x = targetList.Count - 1; x >= 0; x--){
                if (targetList[x].CharaInfo == charaList[i]){
                    processList.Add(targetList[x]);

                    targetList[x].SetDisabled(false);
                    targetList[x].ShowPulse(true, 100f);

                    targetList.RemoveAt(x);
                }
            }

            yield return new WaitForSeconds(LockOnInterval);

            //初回だけ変化を行う
            if(i == 0){
                float effectTime = PlaySpaceEffectOnOrder(processList);
                float comboTime = effectTime + ClearLockInterval;

                StartCoroutine(ReassignPiecesRoutine(comboTime - 0.1f, processList, changeChara, ChangePieceType));

                yield return new WaitUntil(() => subRoutineCounter <= 0);

                yield return new WaitForSeconds(0.1f);
            }

            //対象パネルを下に降らせていく
            bool moving = true;
            // Each piece in the group sinks past pieces it cannot match with, swapping with the
            // first movable space below that is empty or holds such a piece, and rounds repeat
            // until nothing moves.
            while (moving)
            {
                moving = false;
                for (int a = 0; a < processList.Count; a++)
                {
                    var hexSpace = processList[a].AssignedSpace;

                    //最下段なら何もしない
                    if (hexSpace.Position.y == puzzleStage.GridHeight - 1)
                        continue;

                    var rowList = puzzleStage.GetRowList(hexSpace, new Vector3(0, 1));

                    for (int j = 1; j < rowList.Count; j++)
                    {
                        //自分より上のマスは対象外
                        if (rowList[j].Y < hexSpace.Y)
                            continue;

                        var piece = rowList[j].AssignedPiece;

                        if (puzzleStage.CanMoveSpace(rowList[j], false))
                        {
                            //消去後など
                            if (piece == null || !piece.PieceType.CanMatchWith(processList[a].PieceType))
                            {
                                rowList[0].SetPiece(null);
                                rowList[j].SetPiece(null);

                                rowList[0].SetPiece(piece);                        
                                rowList[j].SetPiece(processList[a]);

                                moving = true;
                                break;
                            }
                        }
                    }
                }

                yield return new WaitForSeconds(0.01f);
            }

            // Once settled, the group's pulse is stopped at once and the pieces are disabled
            // again.
            for (int a = 0; a < processList.Count; a++){
                processList[a].OverridePulseTime(0);
                processList[a].ShowPulse(false);
                processList[a].SetDisabled(true);
            }

            // One ClearLockInterval passes before the next character's group.
            yield return new WaitForSeconds(ClearLockInterval);
        }
        //変化終了を待つ
        yield return new WaitUntil(() => subRoutineCounter <= 0);

        inputTimer = 0.0f;
        effectTimer = 0.2f;
        DisplayTimeMax = effectTimer;

        IsSkillInputing = false;
        mainRoutineDone = true;

        yield return null;
    }
}
