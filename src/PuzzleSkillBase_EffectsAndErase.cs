/*
 * Runs PuzzleSkillBase's erase-type skill routines and the timed effect, scoring, reassignment and
 * refill coroutines they start. Each Process coroutine fetches target pieces into processList
 * through GetProcessList and registers their spaces in a ComboData. It then starts space, area and
 * enemy effects and piece pulses, and for player skills a delayed scoring coroutine. Each delayed
 * helper coroutine raises subRoutineCounter when it starts and lowers it when it ends, and most
 * main routines wait for the counter to reach zero before finishing. Finishing clears
 * IsSkillInputing, sets mainRoutineDone and leaves effectTimer small instead of the 100 each
 * routine sets at start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;
using System.Linq;

/// <summary>
/// 名前：スキル
/// 
/// データを読んで実行する
/// </summary>
public partial class PuzzleSkillBase : EngineBehaviour
{
    /// <summary>成功するまでリスポーンを繰り返す</summary>
    private IEnumerator ResapwnCoroutine()
    {
        // Calls RePopulateBlocks once per frame until a main routine sets mainRoutineDone. This
        // coroutine is not counted in subRoutineCounter, so main routines never wait for it.
        while (!mainRoutineDone)
        { 
            puzzleStage.RePopulateBlocks();
            yield return null;
        }
    }

    /// <summary>指定秒後にリスポーンを行うか</summary>
    /// <param name="sec">秒</param>
    private void ResapwnAfterSec(float sec)
    {
        // Started by name, so the string must match RespawnSecCoroutine exactly; a rename still
        // compiles but the call then finds no coroutine. The float travels as the single object
        // argument the string overload allows.
        StartCoroutine("RespawnSecCoroutine", sec);
    }

    /// <summary>指定秒後にリスポーンを行うか</summary>
    /// <param name="sec">秒</param>
    /// <returns>セクションコルーチン</returns>
    private IEnumerator RespawnSecCoroutine(float sec)
    {
        // Counted before the wait so that a main routine waiting on subRoutineCounter also waits
        // for this delayed refill. Example: sec 0.8 keeps the counter raised for 0.8 s, then
        // RePopulateBlocks runs and the count drops.
        subRoutineCounter++;
        yield return new WaitForSeconds(sec);
        puzzleStage.RePopulateBlocks();
        subRoutineCounter--;
    }



    /// <summary>指定秒数後（分割）に、それぞれの対象マスにスペースエフェクトを表示する。範囲エフェクトもあり</summary>
    /// <param name="list">スペースリスト</param>
    /// <returns>演出にかかる時間</returns>
    private float PlaySpaceEffectOnOrder(List<PieceBase> list)
    {
        // スペースエフェクトあり
        if (SpaceEffect != null)
        {
            // A space effect takes priority: when SpaceEffect is set, AreaEffect is ignored even
            // if it is also assigned. Callers use the returned time as effectTime, the delay of
            // the enemy hit and the base of comboTime.
            return PlaySpaceOnlyEffectOnOrder(list);
        }
        // おおあたりエフェクトあり
        else if (AreaEffect != null)
        {
            return PlayAreaOnlyEffectOnOrder(list);
        }
        // With neither prefab set, nothing plays and callers get effectTime 0, so their comboTime
        // is just ClearLockInterval.
        return 0f;
    }

    /// <summary>指定秒数後（分割）に、それぞれの対象マスにスペースエフェクトを表示する</summary>
    /// <param name="list">スペースリスト</param>
    /// <returns>演出にかかる時間</returns>
    private float PlaySpaceOnlyEffectOnOrder(List<PieceBase> list)
    {
        float interval = this.ShapeOrderInterval;
        // すべてのブロックに演出
        float time = 0;
        if (SpaceEffect != null)
        {
            for (int i = 0; i < list.Count; i++)
            {
                // Each piece's delay is its ShapeOrder times the interval, so the effects ripple
                // across the shape. Example: interval 0.1 and ShapeOrder 0, 3 and 5 give delays 0,
                // 0.3 and 0.5.
                STimePlace data = new STimePlace() { place = list[i].transform.position, time = interval * list[i].ShapeOrder };
                // Keeps the largest delay, which is returned as the duration (0.5 in the example
                // above). An empty list returns 0.
                if (data.time > time)
                {
                    time = data.time;
                }
                // Started by name, so the string must match PlaySpaceEffect. Each call raises
                // subRoutineCounter before StartCoroutine returns, because Unity runs a new
                // coroutine up to its first yield at once.
                StartCoroutine("PlaySpaceEffect", data);
            }
        }
        
        return time;
    }

    /// <summary>指定秒数後（分割）に、おおあたりエフェクトを表示する</summary>
    /// <param name="list">スペースリスト</param>
    /// <returns>演出にかかる時間</returns>
    private float PlayAreaOnlyEffectOnOrder(List<PieceBase> list)
    {
        float interval = this.ShapeOrderInterval;
        // すべてのブロックに演出
        float lockOnTime = 0;
        // Guards the division below: a null or empty list returns 0 and plays nothing.
        if (list == null || list.Count <= 0) return lockOnTime;
        if (AreaEffect != null)
        {
            // 平均位置出す
            Vector3 pos = Vector3.zero;
            for (int i = 0; i < list.Count; i++)
            {
                // One area effect is placed at the mean of all piece positions. Example: pieces at
                // (0,0), (2,0) and (4,3) give (2,1).
                pos += list[i].transform.position;                
            }
            if (list.Count > 0)
            {
                pos /= list.Count;
            }
            // The area effect waits a single interval regardless of ShapeOrder, and that interval
            // is returned as the duration.
            STimePlace data = new STimePlace() { place = pos, time = interval };
            StartCoroutine("PlayAreaEffect", data);

            lockOnTime = interval;
        }
        return lockOnTime;
    }

    /// <summary>スペースエフェクト指定秒後表示</summary>
    /// <param name="data">秒数と対象位置</param>
    /// <returns>セクションコルーチン</returns>
    protected IEnumerator PlaySpaceEffect(STimePlace data)
    {
        // The null check comes before the increment, so a missing prefab leaves subRoutineCounter
        // unchanged.
        if (SpaceEffect == null) yield break;
        subRoutineCounter++;
        yield return new WaitForSeconds(data.time);
        // 停止してるエフェクトを探す
        GameObject effect = null;
        // Effect objects are pooled: the first inactive one is reused, so an object becomes
        // reusable only once it has been set inactive. If none is inactive, a new one is created
        // and added, so the pool only grows.
        for (int i = 0; i < spaceEffects.Count; i++)
        {
            if (spaceEffects[i].activeSelf == false)
            {
                effect = spaceEffects[i];
                break;
            }
        }

        // 見つからなかったら作る
        if (effect == null)
        {
            // Created with InstantiatePrefab, passing this gameObject, and kept in spaceEffects so
            // that later calls can reuse it.
            effect = InstantiatePrefab(SpaceEffect, gameObject);
            spaceEffects.Add(effect);
        }

        // 位置指定
        effect.transform.position = new Vector3(data.place.x, data.place.y, effect.transform.position.z);
        // アクティブオン
        effect.SetActive(true);

        // 共通のサウンド再生
        if (PlayGenericSounds)
        {
            // PlayGenericSounds gates the shared hit sound. Space effects use the multi-hit sound
            // id, while area and screen effects use the single-hit one.
            CriAudioManager.Instance.PlaySound(SoundId.SE_0842_SkillHitMulti);
        }

        // Lowered right after activation, not when the effect ends, so waiting on the counter
        // covers only the delay.
        subRoutineCounter--;
    }

    /// <summary>スペースエフェクト指定秒後表示</summary>
    /// <param name="data">秒数と対象位置</param>
    /// <returns>セクションコルーチン</returns>
    protected IEnumerator PlayAreaEffect(STimePlace data)
    {
        // Follows the same null check, counting and pooling pattern as PlaySpaceEffect, using
        // areaEffects.
        if (AreaEffect == null) yield break;
        subRoutineCounter++;
        yield return new WaitForSeconds(data.time);
        // 停止してるエフェクトを探す
        GameObject effect = null;
        for (int i = 0; i < areaEffects.Count; i++)
        {
            if (areaEffects[i].activeSelf == false)
            {
                effect = areaEffects[i];
                break;
            }
        }

        // 見つからなかったら作る
        if (effect == null)
        {
            effect = InstantiatePrefab(AreaEffect, gameObject);
            areaEffects.Add(effect);
        }

        // 位置指定
        int level = Mathf.Clamp(CharaInfo.Chara.CurrentSkillLevel - 1, 0, AreaOffset.Length - 1);
        // The level index is CurrentSkillLevel minus one, clamped to AreaOffset's range, and it
        // picks both the offset and the uniform scale. Example: with three offsets, level 1 uses
        // index 0 and level 5 is clamped to index 2.
        effect.transform.position = new Vector3(data.place.x, data.place.y, effect.transform.position.z) + AreaOffset[level];
        // AreaScale is read with the index clamped to AreaOffset, so it needs at least as many
        // entries as AreaOffset.
        effect.transform.localScale = new Vector3(AreaScale[level], AreaScale[level], AreaScale[level]);
        // アクティブオン
        effect.SetActive(true);

        // 共通のサウンド再生
        if (PlayGenericSounds)
        {
            CriAudioManager.Instance.PlaySound(SoundId.SE_0843_SkillHitSingle);
        }

        subRoutineCounter--;
    }

    /// <summary>画面エフェクト</summary>
    /// <param name="data">秒数と対象位置</param>
    /// <returns>セクションコルーチン</returns>
    protected IEnumerator PlayScreenEffect(STimePlace data)
    {
        // Delayed and pooled like the space effect; the screen effect keeps its own z and takes
        // only x and y from the given place.
        if (ScreenEffect == null) yield break;

        subRoutineCounter++;
        yield return new WaitForSeconds(data.time);
        // 停止してるエフェクトを探す
        GameObject effect = null;
        for (int i = 0; i < screenEffects.Count; i++)
        {
            if (screenEffects[i].activeSelf == false)
            {
                effect = screenEffects[i];
                break;
            }
        }

        // 見つからなかったら作る
        if (effect == null)
        {
            effect = InstantiatePrefab(ScreenEffect, gameObject);
            screenEffects.Add(effect);
        }

        // 位置指定
        effect.transform.position = new Vector3(data.place.x, data.place.y, effect.transform.position.z);
        // アクティブオン
        effect.SetActive(true);

        // 共通のサウンド再生
        if (PlayGenericSounds)
        {
            CriAudioManager.Instance.PlaySound(SoundId.SE_0843_SkillHitSingle);
        }
        subRoutineCounter--;
    }

    /// <summary>プレイヤーエフェクト</summary>
    /// <param name="data">秒数と対象位置</param>
    /// <returns>セクションコルーチン</returns>
    protected IEnumerator PlayPlayerEffect(STimePlace data)
    {
        // Pooled and delayed like the others, but plays no sound.
        if (PlayerEffect == null) yield break;
        subRoutineCounter++;
        yield return new WaitForSeconds(data.time);
        // 停止してるエフェクトを探す
        GameObject effect = null;
        for (int i = 0; i < playerEffects.Count; i++)
        {
            if (playerEffects[i].activeSelf == false)
            {
                effect = playerEffects[i];
                break;
            }
        }

        // 見つからなかったら作る
        if (effect == null)
        {
            effect = InstantiatePrefab(PlayerEffect, gameObject);
            playerEffects.Add(effect);
        }

        // 位置指定
        effect.transform.position = new Vector3(data.place.x, data.place.y, effect.transform.position.z);
        // アクティブオン
        effect.SetActive(true);
        subRoutineCounter--;
    }

    /// <summary>敵エフェクト</summary>
    /// <param name="data">秒数と対象位置</param>
    /// <returns>セクションコルーチン</returns>
    protected IEnumerator PlayEnemyEffect(STimePlace data)
    {
        // Unlike the other effects, the enemy effect takes the full place including z, so callers
        // pass the boss portrait display position directly. It plays no sound.
        if (EnemyEffect == null) yield break;

        subRoutineCounter++;
        yield return new WaitForSeconds(data.time);
        // 停止してるエフェクトを探す
        GameObject effect = null;
        for (int i = 0; i < enemyEffects.Count; i++)
        {
            if (enemyEffects[i].activeSelf == false)
            {
                effect = enemyEffects[i];
                break;
            }
        }

        // 見つからなかったら作る
        if (effect == null)
        {
            effect = InstantiatePrefab(EnemyEffect, gameObject);
            enemyEffects.Add(effect);
        }

        // 位置指定
        effect.transform.position = data.place;
        // アクティブオン
        effect.SetActive(true);
        subRoutineCounter--;
    }

    /// <summary>スコアの処理を行う</summary>
    protected IEnumerator ProcessScoreAndCoins(float delay, ComboData data, Vector3 position, float scale = 1)
    {
        // Counted for the whole wait, including the pulse wait, so main routines that wait on
        // subRoutineCounter also wait for scoring.
        subRoutineCounter++;
        yield return new WaitForSeconds(delay);
        // After the fixed delay it also waits until every piece in the combo has finished pulsing,
        // so the delay is only a minimum.
        yield return new WaitUntil(() => data.IsAllPulsingDone);

        // A combo already marked done is skipped. Otherwise one is added to the stage combo count
        // at the combo's centre, and score and coins are awarded with the given scale at the given
        // position.
        if (!data.IsDone)
        {
            puzzleStage.AddComboCount(1, data.GetCenterPos());
            data.ProcessScoreAndCoins(scale, position);
        }
        subRoutineCounter--;
        yield return null;
    }

	/// <summary>
	/// Reassigns a list of pieces after a delay; the delay and the reassignment are both counted in
	/// subRoutineCounter.
	/// </summary>
	private IEnumerator ReassignPiecesRoutine(float delay, List<PieceBase> list, PuzzleChara chara, PieceTypeData type, bool noEffect = false)
	{
		subRoutineCounter++;
		yield return new WaitForSeconds(delay);
		puzzleStage.ReAssignPieceChara(list, chara, type, noEffect);

		// プレイヤースキル以外の時は揺れる
		if (!IsPlayerSkill)
		{
			// Non-player skills shake the models at indices 0 and 1, so Models must hold at least
			// two entries.
			puzzleStage.Models[0].PlayShake();
			puzzleStage.Models[1].PlayShake();
		}

		subRoutineCounter--;
	}

	/// <summary>
	/// Single-piece form of ReassignPiecesRoutine, with the same delay, counting and shake.
	/// </summary>
	private IEnumerator ReassignPieceRoutine(float delay, PieceBase piece, PuzzleChara chara, PieceTypeData type, bool noEffect = false)
	{
		subRoutineCounter++;
		yield return new WaitForSeconds(delay);
		puzzleStage.ReAssignPieceChara(piece, chara, type, noEffect);

		// プレイヤースキル以外の時は揺れる
		if (!IsPlayerSkill)
		{
			puzzleStage.Models[0].PlayShake();
			puzzleStage.Models[1].PlayShake();
		}

		subRoutineCounter--;
	}

    /// <summary>ランダム取得</summary>
    /// <param name="min">最小値</param>
    /// <param name="max">最大値</param>
    /// <returns>最小値～最大値のうち一つ</returns>
    protected float Random(float min, float max)
    {
        // The float overload of UnityEngine.Random.Range can return min or max itself. The full
        // name is needed because this method is itself called Random.
        return UnityEngine.Random.Range(min, max);
    }

    /// <summary>指定リストから通常コンボに含まれるピースを除外する</summary>
    /// <param name="list">指定リスト</param>
    protected void RemoveComboedPieces(List<PieceBase> list)
    {
        // Walks backwards so that RemoveAt does not shift entries not yet visited. Pieces already
        // in a normal combo are dropped; for each kept piece whose space has a follow-up combo,
        // that combo is reset.
        for (int i = list.Count - 1; i >= 0; i--)
        {
            if (puzzleStage.IsInNormalComboList(list[i]))
            {
                list.RemoveAt(i);
            }
            else
            {
                var combodat = puzzleStage.GetAssignedFollowUpCombo(list[i].AssignedSpace);
                if (combodat != null)
                {
                    puzzleStage.ResetFollowUpCombo(combodat);
                }
            }
        }
    }

    /// <summary>指定リストから通常コンボに含まれるピースを除外する（マス用）</summary>
    /// <param name="list">指定リスト</param>
    protected void RemoveComboedPieces(List<HexSpace> list)
    {
        // Same as the piece version, but looks up the follow-up combo by space directly.
        for (int i = list.Count - 1; i >= 0; i--)
        {
            if (puzzleStage.IsInNormalComboList(list[i]))
            {
                list.RemoveAt(i);
            }
            else
            {
                var combodat = puzzleStage.GetAssignedFollowUpCombo(list[i]);
                if (combodat != null) puzzleStage.ResetFollowUpCombo(combodat);
            }
        }
    }

    /// <summary>リストの中で設定値と入っているリストが被っている数を調べる</summary>
    /// <param name="list1">指定リスト1</param>
    /// <param name="list2">指定リスト2</param>
    /// <returns>リストの被り数</returns>
    protected int GetListOverlapCount(List<HexSpace> list1, List<HexSpace> list2)
    {
        // Counts matching pairs with ==, so duplicates count more than once. Example: list1 [A, A]
        // and list2 [A, B] give 2. The cost is list1.Count times list2.Count comparisons.
        int count = 0;
        for (int i = 0; i < list1.Count; i++)
        {
            for (int j = 0; j < list2.Count; j++)
            {
                if (list1[i] == list2[j])
                {
                    count++;
                }
            }
        }
        return count;
    }

    /// <summary>ProcessErase処理用</summary>
    private IEnumerator ProcessErase()
    {
        // ParamA is the number of rounds, truncated (3.7 gives 3); ParamB is the score multiplier
        // for player skills.
        var count = (int)ParamA;
        var mult = ParamB;
        // effectTimer 100 and the matching stop-spawn timer hold refills off while the rounds run;
        // both are cut to 0.2 at the end.
        this.effectTimer = 100;
        puzzleStage.SetStopSpawnTimer(effectTimer);

        // Each iteration is one lock-on round. A round with an empty processList is skipped
        // without the LockOnInterval wait but still uses up one of count.
        for (int i = 0; i < count; i++)
        {
            // 処理リストを取る
            yield return StartCoroutine(GetProcessList(ShapeDataA));

            // リスト空なら飛ばす
            if (processList.Count == 0) continue;

            // 処理するリストの個数が決まる、ブロックリストを登録する
            var comboData = puzzleStage.GetAvailableComboData();
            // Each round takes a fresh combo from the stage and resets it before marking it as a
            // skill combo for this character. It is also flagged as an enemy combo when this is
            // not a player skill.
            comboData.Reset();
            // スキルコンボ起動
            comboData.SetSkillCombo(true);
            comboData.SetSkillChara(CharaInfo);
            comboData.SetEnemyCombo(!IsPlayerSkill);
            
            // ゴーストエフェクト
            float effectTime = PlaySpaceEffectOnOrder(processList);
            // comboTime is when the pieces vanish. Example: effectTime 0.5 and ClearLockInterval
            // 0.3 give 0.8, so pieces pulse for 0.7 and the combo pulse timer is 0.8 plus
            // basePulseAdd.
            float comboTime = effectTime + ClearLockInterval;

            // 時間制限を付けてパルスを付ける
            for (int j = 0; j < processList.Count; j++)
            {
                comboData.AddToBlockList(processList[j].AssignedSpace);
                processList[j].SetFoldToPos(processList[j].AssignedSpace);
                // Piece pulses end 0.1 s before comboTime, ahead of the combo's own pulse timer.
                processList[j].ShowPulse(true, comboTime - 0.1f, false, false);
                processList[j].SetDisabled(false);
            }
            
            // ダメージなのでダメージエフェクトを出す
            Vector3 hitPos = puzzleStage.BossPortrait.GetDisplayPos();
            // The enemy hit is timed to effectTime, when the last space effect appears.
            StartCoroutine("PlayEnemyEffect", new STimePlace() { time = effectTime, place = hitPos });
            comboData.SetAllPieceDeleteEffect(DeleteEffect);

            // パルスと処理
            comboData.SetPulseTimer(comboTime + basePulseAdd);
            // Starts the combo's pulse; the scoring coroutine below waits for its pieces to finish
            // pulsing.
            comboData.SetPulsing(true);

            // スキル乗算設定
            if (IsPlayerSkill)
            {
                comboData.SetSkillMultiplier(mult);

                // プレイヤースキルならスコア、コインの取得を行う
                Vector3 pos = puzzleStage.BossPortrait.GetDisplayPos();
                // Only player skills score: the coroutine waits comboTime and then the pulses, and
                // the multiplier set just above applies.
                StartCoroutine(ProcessScoreAndCoins(comboTime, comboData, pos));
            }

            // つぎのロックまで待つ時間
            yield return new WaitForSeconds(LockOnInterval);
        }

        // Waits for every counted effect, refill, reassignment and scoring coroutine started above
        // before input is released.
        yield return new WaitUntil(() => this.subRoutineCounter <= 0);
        this.effectTimer = 0.2f;

		// プレイヤースキルなら最後の表示をクリアしておまけする
		DisplayTimeMax = effectTimer;
		IsSkillInputing = false;
        // mainRoutineDone also ends ResapwnCoroutine if it is running. The final stop-spawn time
        // is the 0.2 effectTimer plus the stage's PostSkillSpawnPause.
        mainRoutineDone = true;
        puzzleStage.SetStopSpawnTimer(effectTimer + puzzleStage.PostSkillSpawnPause);
        yield return null;
    }


    /// <summary>ProcessEraseWithDrop処理用</summary>
    private IEnumerator ProcessEraseWithDrop()
    {
        var count = (int)ParamA;
        var mult = ParamB;
        // Unlike ProcessErase, no stop-spawn timer is set at the start. Instead, each round
        // schedules RePopulateBlocks at comboTime plus MidSkillDropDelay through
        // RespawnSecCoroutine.
        this.effectTimer = 100;

        // Collects every combo used, so their special-use flag can be cleared after the last
        // round.
        var comboList = new List<ComboData>();

        for (int i = 0; i < count; i++)
        {
            // 処理リストを取る
            yield return StartCoroutine(GetProcessList(ShapeDataA));

            // リスト空なら飛ばす
            if (processList.Count == 0) continue;

            // 処理するリストの個数が決まる、ブロックリストを登録する
            var comboData = puzzleStage.GetAvailableComboData();
            comboData.Reset();
            // スキルコンボ起動
            comboData.SetSkillCombo(true);
            comboData.SetSkillChara(CharaInfo);
            comboData.SetEnemyCombo(!IsPlayerSkill);
            // Stays flagged while later rounds start, and is cleared in the loop after all rounds.
            comboData.SetSpecialUse(true);
            comboList.Add(comboData);

            // ゴーストエフェクト
            float effectTime = PlaySpaceEffectOnOrder(processList);
            float comboTime = effectTime + ClearLockInterval;

            // 時間制限を付けてパルスを付ける
            for (int j = 0; j < processList.Count; j++)
            {
                comboData.AddToBlockList(processList[j].AssignedSpace);
                processList[j].SetFoldToPos(processList[j].AssignedSpace);
                processList[j].ShowPulse(true, comboTime - 0.1f, false, false);
                processList[j].SetDisabled(false);
            }

            // ダメージなのでダメージエフェクトを出す
            Vector3 hitPos = puzzleStage.BossPortrait.GetDisplayPos();
            StartCoroutine("PlayEnemyEffect", new STimePlace() { time = effectTime, place = hitPos });
            comboData.SetAllPieceDeleteEffect(DeleteEffect);

            // パルスと処理
            comboData.SetPulseTimer(comboTime + basePulseAdd);
            comboData.SetPulsing(true);

            if (IsPlayerSkill)
            {
                comboData.SetSkillMultiplier(mult);

                // プレイヤースキルならスコア、コインの取得を行う
                Vector3 pos = puzzleStage.BossPortrait.GetDisplayPos();
                StartCoroutine(ProcessScoreAndCoins(comboTime, comboData, pos));
            }

            //リスポーンを指定
            ResapwnAfterSec(comboTime + puzzleStage.MidSkillDropDelay);

            // つぎのロックまで待つ時間
            yield return new WaitForSeconds(LockOnInterval);
        }

        // 処理が終わったフラグ立てる
        for (int i = 0; i < comboList.Count; i++)
        {
            // Cleared once every round has started, which can be before those combos finish
            // pulsing.
            comboList[i].SetSpecialUse(false);
        }



        // Also waits for the scheduled refills, because RespawnSecCoroutine is counted.
        yield return new WaitUntil(() => subRoutineCounter <= 0);
        this.effectTimer = 0.2f;

        // プレイヤースキルなら最後の表示をクリアしておまけする
        DisplayTimeMax = effectTimer;
        IsSkillInputing = false;
        mainRoutineDone = true;
        // Unlike ProcessErase, no PostSkillSpawnPause is added here.
        puzzleStage.SetStopSpawnTimer(effectTimer);
        yield return null;
    }

    /// <summary>ProcessEraseAndBlankLeft処理用</summary>
    private IEnumerator ProcessEraseAndBlankLeft()
    {
        // Single round: ParamA is the number of seconds later given to each replaced panel's
        // timer, and ParamB is the multiplier.
        float seconds = this.ParamA;
        float mult = ParamB;
        this.effectTimer = 100;
        puzzleStage.SetStopSpawnTimer(effectTimer);

        // 処理リストを取る
        yield return StartCoroutine(GetProcessList(ShapeDataA));
        
        // 処理するリストの個数が決まる、ブロックリストを登録する
        var comboData = puzzleStage.GetAvailableComboData();
        comboData.Reset();
        // スキルコンボ起動
        comboData.SetSkillCombo(true);
        comboData.SetSkillChara(CharaInfo);
        comboData.SetEnemyCombo(!IsPlayerSkill);

        // ゴーストエフェクト
        float effectTime = PlaySpaceEffectOnOrder(processList);
        float comboTime = effectTime + ClearLockInterval;

        // 時間制限を付けてパルスを付ける
        for (int j = 0; j < processList.Count; j++)
        {
            comboData.AddToBlockList(processList[j].AssignedSpace);
            processList[j].SetFoldToPos(processList[j].AssignedSpace);
            processList[j].ShowPulse(true, comboTime - 0.1f, false, false);
            processList[j].SetDisabled(false);
        }

        // ダメージなのでダメージエフェクトを出す
        Vector3 hitPos = puzzleStage.BossPortrait.GetDisplayPos();
        // Here the enemy hit waits the full comboTime rather than effectTime.
        StartCoroutine("PlayEnemyEffect", new STimePlace() { time = comboTime, place = hitPos });
        comboData.SetAllPieceDeleteEffect(DeleteEffect);

		// パルスと処理
		comboData.SetPulseTimer(comboTime + basePulseAdd);
        comboData.SetPulsing(true);

        // スキル乗算設定
        if (IsPlayerSkill)
        {
            comboData.SetSkillMultiplier(mult);

            // プレイヤースキルならスコア、コインの取得を行う
            Vector3 pos = puzzleStage.BossPortrait.GetDisplayPos();
            // Scoring uses scale 2.
            StartCoroutine(ProcessScoreAndCoins(comboTime, comboData, pos, 2));
        }

        // 時間が続いたら解除する
        yield return new WaitForSeconds(comboTime + 0.01f);
        // After comboTime plus 0.01 s every target piece starts hiding; 0.7 s later each gets the
        // ChangePieceType panel for this character.
        for (int i = 0; i < processList.Count; i++)
        {
            processList[i].StartHide();
        }

        // ぱねるがおろちといれかわる時間
        yield return new WaitForSeconds(0.7f);

        // おろちと入れ替わる
        var changeChara = puzzleStage.GetCharaPieceType(CharaInfo, ChangePieceType);
        // The panel type is looked up once for CharaInfo and ChangePieceType and then applied to
        // every target piece.
        for (int i = 0; i < processList.Count; i++)
        {
            processList[i].SetPanel(changeChara, ChangePieceType, true);
        }
        // おろちを詰めていく
        bool moving = true;
        // Repeats passes 0.01 s apart until a pass makes no swap. In each pass, every target piece
        // swaps with the piece on the space at x + 1 unless that space is missing or holds another
        // target piece, so target pieces shift toward larger x until they are blocked.
        while (moving)
        {
            moving = false;
            for (int i = 0; i < processList.Count; i++)
            {
                Vector2 newPos = processList[i].AssignedSpace.Position + new Vector2(1, 0); // (1,0) is the direction of the left move
                HexSpace newSpace = puzzleStage.GetSpaceAt(newPos);
                // Without the membership check, two adjacent target pieces would swap with each
                // other on every pass and the loop would never stop.
                if(newSpace == null || processList.Contains(newSpace.AssignedPiece))
                {
                    continue;
                }
                moving = true;
                // unsign space and move prefab
                HexSpace oldSpace = processList[i].AssignedSpace;
                PieceBase oldPiece = newSpace.AssignedPiece;
                // Both spaces are cleared before being reassigned, so each ends up holding the
                // other's piece. Example: target at (2,0) and another piece at (3,0) leave the
                // target on (3,0) and the other piece on (2,0).
                oldSpace.SetPiece(null);
                newSpace.SetPiece(null);
                oldSpace.SetPiece(oldPiece);
                newSpace.SetPiece(processList[i]);
            }
            yield return new WaitForSeconds(0.01f);
        }

        // ぱねる表示
        for (int i = 0; i < processList.Count; i++)
        {
            // Shown again with the panel timer set to ParamA seconds and drawn six canvas levels
            // above their base priority.
            processList[i].StartShow();
            processList[i].SetPanelTimer(seconds);
            processList[i].SetCanvasPriority(processList[i].BaseCanvasPriority + 6);
        }

        yield return new WaitUntil(() => this.subRoutineCounter <= 0);

        // プレイヤースキルなら最後の表示をクリアしておまけする
        IsSkillInputing = false;
        // Ends with effectTimer 0.01 and, unlike the other routines, leaves DisplayTimeMax
        // unchanged.
        this.effectTimer = 0.01f;
        mainRoutineDone = true;
        puzzleStage.SetStopSpawnTimer(effectTimer);
        yield return null;
    }

    /// <summary>ProcessEraseRepeat処理用</summary>
    private IEnumerator ProcessEraseRepeat()
    {
        // ParamA is the number of times the same shape is erased; the targets are fetched only
        // once, before the loop.
        var count = (int)ParamA;
        float mult = ParamB;
        this.effectTimer = 100;
        puzzleStage.SetStopSpawnTimer(effectTimer);

        // 処理リストを取る
        yield return StartCoroutine(GetProcessList(ShapeDataA));

        // Targets are kept as spaces because the pieces on them change between rounds.
        List<HexSpace> hexList = new List<HexSpace>();
        puzzleStage.PieceToHexList(hexList, processList);

        // Remembers each space's ShapeOrder from the first fetch, with 0 for empty spaces. In
        // later rounds these orders are copied onto whatever piece sits there, so the effect
        // ripple repeats.
        int[] shapeOrder = new int[hexList.Count];
        for (int j = 0; j < hexList.Count; j++)
        {
            if (hexList[j].AssignedPiece != null)
            {
                shapeOrder[j] = hexList[j].AssignedPiece.ShapeOrder;
            }
        }

        for (int i = 0; i < count; i++)
        {
            // 処理するリストの個数が決まる、ブロックリストを登録する
            var comboData = puzzleStage.GetAvailableComboData();
            comboData.Reset();
            // スキルコンボ起動
            comboData.SetSkillCombo(true);
            comboData.SetSkillChara(CharaInfo);
            comboData.SetEnemyCombo(!IsPlayerSkill);

            // 消去に必要なキャラはもとに戻す
            for (int j = 0; j < hexList.Count; j++)
            {
                if (hexList[j].AssignedPiece != null)
                {
                    hexList[j].AssignedPiece.SetShapeOrder(shapeOrder[j]);
                }
            }

            // 時間制限を付けてパルスを付ける
            this.puzzleStage.HexToPieceList(this.processList, hexList);
            float effectTime = PlaySpaceEffectOnOrder(processList);
            float comboTime = effectTime + ClearLockInterval;
            for (int j = 0; j < hexList.Count; j++)
            {
                // Every space joins the block list even when empty; only spaces holding a piece
                // get fold and pulse.
                comboData.AddToBlockList(hexList[j]);

                if (hexList[j].AssignedPiece != null)
                {
                    hexList[j].AssignedPiece.SetFoldToPos(hexList[j]);
                    hexList[j].AssignedPiece.ShowPulse(true, comboTime - 0.1f, false, false);
                }
            }

            // ダメージなのでダメージエフェクトを出す
            Vector3 hitPos = puzzleStage.BossPortrait.GetDisplayPos();
            // The enemy hit waits the full comboTime here.
            StartCoroutine("PlayEnemyEffect", new STimePlace() { time = comboTime, place = hitPos });
            comboData.SetAllPieceDeleteEffect(DeleteEffect);

            // パルスと処理
            comboData.SetPulseTimer(comboTime + basePulseAdd);
            comboData.SetPulsing(true);

            if (IsPlayerSkill)
            {
                comboData.SetSkillMultiplier(mult);

                // プレイヤースキルならスコア、コインの取得を行う
                Vector3 pos = puzzleStage.BossPortrait.GetDisplayPos();
                StartCoroutine(ProcessScoreAndCoins(comboTime, comboData, pos));
            }

            // 処理が終わるまで余裕を作る
            yield return new WaitForSeconds(comboTime + 0.01f);

            // 最後の連環はキャラ処理をいれない
            if (i < count - 1)
            {
                // キャラを変更する
                for (int j = 0; j < hexList.Count; j++)
                {
                    // Runs after the comboTime plus 0.01 s wait and before LockOnInterval, on
                    // every round except the last.
                    puzzleStage.ReAssignPieceChara(hexList[j].AssignedPiece, null, null, false);
                }
            }

            // つぎのロックまで待つ時間
            yield return new WaitForSeconds(LockOnInterval);
        }

        // 処理が終わったフラグ立てる
        yield return new WaitUntil(() => this.subRoutineCounter <= 0);
        this.effectTimer = 0.2f;

        // プレイヤースキルなら最後の表示をクリアしておまけする
        DisplayTimeMax = effectTimer;
        IsSkillInputing = false;
        mainRoutineDone = true;
        puzzleStage.SetStopSpawnTimer(effectTimer);
        yield return null;
    }

    /// <summary>ProcessEraseRepeat用、特別に重複ピース排除処理</summary>
    private IEnumerator ProcessEraseRepeatSingularOverlap()
    {
        // All rounds share one combo; pieces pulse for 100 s while they are gathered and are then
        // erased together at the end.
        var count = (int)ParamA;
        float mult = ParamB;
        var comboData = puzzleStage.GetAvailableComboData();
        comboData.Reset();
        // スキルコンボ起動
        comboData.SetSkillCombo(true);
        comboData.SetSkillChara(CharaInfo);
        comboData.SetEnemyCombo(!IsPlayerSkill);
        this.effectTimer = 100;
        puzzleStage.SetStopSpawnTimer(effectTimer);

        for (int i = 0; i < count; i++)
        {
            // 処理リストを取る
            yield return StartCoroutine(GetProcessList(ShapeDataA));

            // リスト空なら飛ばす
            if (processList.Count == 0) continue;

            // リストにあるピースが一致したならスキップ
            int overalpCount = comboData.BlockMatchCount(processList);
            // If every fetched piece is already in the combo, i is stepped back so the round is
            // retried without being counted and without the LockOnInterval wait.
            if (overalpCount == processList.Count)
            {
                i--;
                continue;
            }
            else
            {
                // 処理リストぶん入れる
                for (int j = 0; j < processList.Count; j++)
                {
                    comboData.AddToBlockList(processList[j].AssignedSpace);
                    processList[j].SetFoldToPos(processList[j].AssignedSpace);
                    processList[j].ShowPulse(true, 100, false, false);
                    processList[j].SetDisabled(false);
                }

                // ゴーストエフェクト
                float effectTime = PlaySpaceEffectOnOrder(processList);

                // ダメージなのでダメージエフェクトを出す
                Vector3 hitPos = puzzleStage.BossPortrait.GetDisplayPos();
                StartCoroutine("PlayEnemyEffect", new STimePlace() { time = effectTime, place = hitPos });

                // つぎのロックまで待つ時間
                yield return new WaitForSeconds(LockOnInterval);
            }
        }

        // 全部入ったのでインターバル後消える
        yield return new WaitForSeconds(ClearLockInterval);

        // This wait comes before the combo is pulsed, so the scoring coroutine started below is
        // not awaited by this routine.
        yield return new WaitUntil(() => this.subRoutineCounter <= 0);
        this.effectTimer = 0.2f;

        // 時間制限を0.1にしてパルスを付ける
        float pulseTime = 0.1f;
        // 消えるエフェクトを設置しておく
        comboData.SetAllPieceDeleteEffect(DeleteEffect);
        // Piece pulses are cut from 100 s to 0.1 s so all gathered pieces clear together; scoring
        // waits 0.2 s, then the pulses, with scale 2.
        comboData.SetAllPiecePulseTime(pulseTime);

        // パルスと処理
        comboData.SetPulseTimer(0.1f + basePulseAdd);
        comboData.SetPulsing(true);

        if (IsPlayerSkill)
        {
            comboData.SetSkillMultiplier(mult);

            // プレイヤースキルならスコア、コインの取得を行う
            Vector3 pos = puzzleStage.BossPortrait.GetDisplayPos();
            StartCoroutine(ProcessScoreAndCoins(pulseTime + 0.1f, comboData, pos, 2));
        }

        IsSkillInputing = false;
        mainRoutineDone = true;
        puzzleStage.SetStopSpawnTimer(effectTimer + puzzleStage.PostSkillSpawnPause);
        yield return null;
    }

    // 組み分
    private IEnumerator ProcessEraseRestore()
    {
        // As in the previous routine, all rounds fill one combo, but there is no overlap check.
        // Each fetched piece's panel, character and piece type are saved before it is erased.
        var count = (int)ParamA;
        var comboData = puzzleStage.GetAvailableComboData();
        comboData.Reset();
        // スキルコンボ起動
        comboData.SetSkillCombo(true);
        comboData.SetSkillChara(CharaInfo);
        comboData.SetEnemyCombo(!IsPlayerSkill);
        this.effectTimer = 100;
        puzzleStage.SetStopSpawnTimer(effectTimer);

        List<SPanelInfo> panels = new List<SPanelInfo>();

        for (int i = 0; i < count; i++)
        {
            // 処理リストを取る
            yield return StartCoroutine(GetProcessList(ShapeDataA));
            

            // 処理リストぶん入れる
            for (int j = 0; j < processList.Count; j++)
            {
                // A piece fetched in several rounds is saved once per round.
                var piece = new SPanelInfo() { panel = processList[j], chara = processList[j].CharaInfo, type = processList[j].PieceType.PieceData };
                panels.Add(piece);

                comboData.AddToBlockList(processList[j].AssignedSpace);
                processList[j].SetFoldToPos(processList[j].AssignedSpace);
                processList[j].ShowPulse(true, 100, false, false);
                processList[j].SetDisabled(false);
            }

            // ゴーストエフェクト
            float effectTime = PlaySpaceEffectOnOrder(processList);

            // ダメージなのでダメージエフェクトを出す
            Vector3 hitPos = puzzleStage.BossPortrait.GetDisplayPos();
            StartCoroutine("PlayEnemyEffect", new STimePlace() { time = effectTime, place = hitPos });

            // つぎのロックまで待つ時間
            yield return new WaitForSeconds(LockOnInterval);
        }

        // 全部入ったのでインターバル後消える
        yield return new WaitForSeconds(ClearLockInterval);

       
        // 時間制限を0.1にしてパルスを付ける
        float pulseTime = 0.1f;
        // 消えるエフェクトを設置しておく
        comboData.SetAllPieceDeleteEffect(DeleteEffect);
        comboData.SetAllPiecePulseTime(pulseTime);

        // パルスと処理
        comboData.SetPulseTimer(0.1f + basePulseAdd);
        comboData.SetPulsing(true);


        if (IsPlayerSkill)
        {
            // Player skills score with a fixed multiplier of 1; ParamB is not read.
            comboData.SetSkillMultiplier(1);
            // プレイヤースキルならスコア、コインの取得を行う
            Vector3 pos = puzzleStage.BossPortrait.GetDisplayPos();
            StartCoroutine(ProcessScoreAndCoins(pulseTime + 0.1f, comboData, pos, 2));
        }

        // 不安定な挙動をなくすために消えた後少し待つ
        yield return new WaitForSeconds(0.5f);
        // 元ある場所に全部戻す
        for (int i = 0; i < panels.Count; i++)
        {
            // After the 0.5 s wait, each saved panel gets ChangeEffect as its erase prefab and is
            // reassigned its saved character and type, in saved order.
            var piece = panels[i];
            // 変化エフェクトをセットする
            piece.panel.SetSkillErasePrefab(ChangeEffect);
            puzzleStage.ReAssignPieceChara(panels[i].panel, panels[i].chara, panels[i].type);
        }

        yield return new WaitUntil(() => this.subRoutineCounter <= 0);

        IsSkillInputing = false;
        this.effectTimer = 0.2f;
        puzzleStage.SetStopSpawnTimer(effectTimer);
        // mainRoutineDone is set only after this extra effectTimer wait of 0.2 s.
        yield return new WaitForSeconds(effectTimer);     
        mainRoutineDone = true;
    }

    // 魔眼スキル
    private IEnumerator ProcessEraseStopSpawn()
    {
        // ParamA is how long, in game time, the ChangePieceType type stays banned from spawning.
        float seconds = this.ParamA;
        float mult = ParamB;
        var comboData = puzzleStage.GetAvailableComboData();
        comboData.Reset();
        // スキルコンボ起動
        comboData.SetSkillCombo(true);
        comboData.SetSkillChara(CharaInfo);
        comboData.SetEnemyCombo(!IsPlayerSkill);
        this.effectTimer = 100;
        // DisplayTime and DisplayTimeMax are set together here and again when the ban wait starts,
        // so the display restarts from its full value.
        DisplayTimeMax = DisplayTime = effectTimer;
        puzzleStage.SetStopSpawnTimer(effectTimer);

        // おろちぱねるをだす
        var targetType = puzzleStage.GetCharaPieceType(CharaInfo, ChangePieceType);
        // The ban starts before targets are fetched and is lifted only after the wait below.
        puzzleStage.BanCharaSpawn(targetType);

        // おろちぱねるを取りに行く
        yield return StartCoroutine(GetProcessList(ShapeDataA));

        // Sorts by row-major index y * GridWidth + x, with pieces lacking a space at 0. Example:
        // with GridWidth 7, (5,0) at index 5 comes before (3,1) at index 10.
        processList.Sort((PieceBase a, PieceBase b) =>
        {
            float aOrder = a.AssignedSpace == null ? 0 : (a.AssignedSpace.Position.y * puzzleStage.GridWidth + a.AssignedSpace.Position.x);
            float bOrder = b.AssignedSpace == null ? 0 : (b.AssignedSpace.Position.y * puzzleStage.GridWidth + b.AssignedSpace.Position.x);
			return (int)(aOrder - bOrder);
        });

        for (int i = 0; i < processList.Count; i++)
        {
            // ShapeOrder is replaced by the sorted index, so space effects play one interval apart
            // in that order.
            processList[i].SetShapeOrder(i);
        }

        // ゴーストエフェクト+待機時間
        float effectTime = PlaySpaceEffectOnOrder(processList);
        float comboTime = effectTime + ClearLockInterval;

        // 時間制限を付けてパルスを付ける
        for (int j = 0; j < processList.Count; j++)
        {
            comboData.AddToBlockList(processList[j].AssignedSpace);
            processList[j].SetFoldToPos(processList[j].AssignedSpace);
            processList[j].ShowPulse(true, comboTime - 0.1f, false, false);
            processList[j].SetDisabled(false);
        }

        // ダメージなのでダメージエフェクトを出す
        Vector3 hitPos = puzzleStage.BossPortrait.GetDisplayPos();
        StartCoroutine("PlayEnemyEffect", new STimePlace() { time = effectTime, place = hitPos });
        comboData.SetAllPieceDeleteEffect(DeleteEffect);

        // パルスと処理
        comboData.SetPulseTimer(comboTime + basePulseAdd);
        comboData.SetPulsing(true);

        if (IsPlayerSkill)
        {
            comboData.SetSkillMultiplier(mult);

            // プレイヤースキルならスコア、コインの取得を行う
            Vector3 pos = puzzleStage.BossPortrait.GetDisplayPos();
            StartCoroutine(ProcessScoreAndCoins(comboTime, comboData, pos, 2));
        }

        // コンボが始まったりつぎのスポーンまで待つ段間
        puzzleStage.SetStopSpawnTimer(comboTime + puzzleStage.PostSkillSpawnPause);
        // Input is released after comboTime while the ban continues, and normal input is allowed
        // during the wait.
        yield return new WaitForSeconds(comboTime);
        IsSkillInputing = false;
        AllowNormalInput = true;


        // 待機時間を待つ
        effectTimer = seconds;
        DisplayTimeMax = DisplayTime = effectTimer;
        // Waits ParamA seconds of game time through the stage; this routine never waits on
        // subRoutineCounter.
        yield return StartCoroutine(puzzleStage.WaitForGameTime(seconds, this, true));

        // おろちぱねるを解除する
        puzzleStage.UnBanCharaSpawn(targetType);

        // ルーチン完了した
        effectTimer = 0.1f;
        // Ends with effectTimer 0.1 and no final SetStopSpawnTimer call.
        mainRoutineDone = true; 
        yield return null;
    }

}
