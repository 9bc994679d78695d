/*
 * Runs the puzzle board each frame and handles the player's touch. Presentation timers count down
 * by the engine's frame delta, and gameplay timers by GameTick. After setup, nothing else runs
 * until all pieces are stable. Then, only in the states that are still being played, touch,
 * combos, spawning, timers and gauges update in that order. Dragging a piece onto an adjacent
 * space swaps the two pieces at once, a tap on a tap-effect piece sets it off, and a tap near one
 * of the first two chara models tries that chara's skill.
 */
using System.Collections.Generic;
using UnityEngine;
using UI;

// PuzzleStage: the frame loop and the player's touch
public partial class PuzzleStage
{
	private void Update()
	{
		if (!isSetup)
			return;

		float dt = Engine.GameDeltaTime;
		// tick, not dt, drives autoAttackWait and all the Update steps below.
		float tick = GameTick;

		if (flyinTimer > 0)
		{
			flyinTimer -= dt;
			if (flyinTimer <= 0)
				IsFlyinDone = true;
		}
		if (playerCutinTimer > 0)
			playerCutinTimer -= dt;
		if (enemyCutinTimer > 0)
			enemyCutinTimer -= dt;
		if (shakeTimer > 0)
			shakeTimer -= dt;
		if (feverShowTimer > 0)
			feverShowTimer -= dt;
		if (autoAttackWait > 0)
			autoAttackWait -= tick;
		if (HexSpace.SoundBuffer > 0)
			HexSpace.SoundBuffer -= dt;

		if (IsSettingUpGame)
		{
			if (AllPiecesStable())
				IsSettingUpGame = false;
			return;
		}
		// None, ClearWait and LostWait freeze gameplay; any other state goes on.
		if (ClearState == EClearState.None || ClearState == EClearState.ClearWait || ClearState == EClearState.LostWait)
			return;

		UpdateTouch();
		UpdateCombos(tick);
		UpdateSpawn(tick);
		UpdateTimers(tick);
		UpdateGauges();
	}

	private void UpdateCombos(float tick)
	{
		// New matches are searched only while matching is not blocked and the auto-attack wait has
		// run out.
		if (!blockMatching && autoAttackWait <= 0)
			FindMatches();

		for (int i = 0; i < comboPool.Count; i++)
		{
			var combo = comboPool[i];
			if (!combo.InUse || combo.IsDone || !combo.IsPulsing)
				continue;
			// A pulsing combo with no blocks is finished at once.
			if (combo.BlockList.Count == 0)
			{
				combo.MarkDone();
				continue;
			}
			if (combo.PulseTimer > 0)
			{
				combo.Tick(tick);
				continue;
			}
			// one frame after the pulse ends, so a skill waiting on it can count its score first
			if (!erasePending.Contains(combo))
			{
				erasePending.Add(combo);
				continue;
			}
			// The second pass after PulseTimer reached zero: the combo leaves erasePending and is
			// erased.
			erasePending.Remove(combo);
			EraseCombo(combo);
		}

		if (comboTimer > 0)
		{
			comboTimer -= tick;
			// When the combo timer crosses zero, the whole chain ends.
			if (comboTimer <= 0)
				EndCombo();
		}
	}

	private List<ComboData> erasePending = new List<ComboData>();

	private void UpdateSpawn(float tick)
	{
		if (stopSpawnTimer > 0)
			stopSpawnTimer -= tick;
		// DropPieces runs in the same frame that spawnDelay runs out. For example, with 0.05 left
		// and a tick of 0.1, the delay becomes -0.05 and the pieces drop.
		if (spawnDelay > 0)
		{
			spawnDelay -= tick;
			if (spawnDelay > 0)
				return;
		}
		DropPieces();
	}

	private void UpdateTimers(float tick)
	{
		for (int i = 0; i < leaderSkills.Count; i++)
			leaderSkills[i].TriggerEveryFrame();

		// fever
		if (FollowUpTimer > 0)
		{
			// The three fever branches are exclusive. When the timer runs out, the follow-up
			// attack fires. The following frames wait while any in-use, unfinished follow-up combo
			// remains, and only then can a charged fever start again, and never in a tutorial.
			FollowUpTimer -= tick;
			if (FollowUpTimer <= 0)
			{
				FollowUpTimer = 0;
				IsWaitFollowUpEnd = true;
				AttackAllFollowUp();
			}
		}
		else if (IsWaitFollowUpEnd)
		{
			bool any = false;
			for (int i = 0; i < comboPool.Count; i++)
				any |= comboPool[i].InUse && !comboPool[i].IsDone && comboPool[i].IsFollowUpCombo;
			IsWaitFollowUpEnd = any;
		}
		else if (IsFollowUpCharged && !IsTutorial)
			TryStartFollowUp();

		switch (ClearState)
		{
		case EClearState.Playing:
			if (BossPortrait.TickAttack(tick))
				EnemyAttack();
			RemainingTime -= tick;
			if (RemainingTime <= 0)
			{
				RemainingTime = 0;
				// Clamped to zero before the lost sequence starts.
				StartLost();
			}
			break;

		case EClearState.ClearPrepare:
			// While the rush runs, the clear check waits. Once the rush is over, the stage moves
			// on as soon as no combo or skill is active.
			if (rushTimer > 0)
			{
				rushTimer -= tick;
				if (rushTimer > 0)
					break;
				IsRushTime = false;
				if (RushTime != null)
					RushTime.Stop();
			}
			if (GetAllActiveCombos().Count == 0 && !IsAnySkillActive())
				ClearState = EClearState.ClearWait;
			break;

		case EClearState.LostPrepare:
			if (GetAllActiveCombos().Count == 0 && !IsAnySkillActive())
				ClearState = BossPortrait.Life == 0 ? EClearState.ClearWait : EClearState.LostWait;
			break;
		}
	}

	// -------- touch --------

	private Vector3 TouchWorldPos(int index)
	{
		return ScreenToBoard(InputManager.GetPosition(index));
	}

	private Vector3 ScreenToBoard(Vector3 pos)
	{
		var cam = Engine.UiCamera;
		if (cam != null)
			pos = cam.ScreenToWorldPoint(pos);
		// The z is forced to the board's plane so that touch distances are measured there.
		pos.z = BoardRoot.position.z;
		return pos;
	}

	private HexSpace FindSpaceAt(Vector3 worldPos)
	{
		HexSpace best = null;
		// Only spaces closer than 0.6 space sizes in world units count, and the nearest wins. For
		// example, SpaceSize 100 at board scale 0.01 gives a radius of 0.6. On equal distances the
		// earlier space is kept.
		float bestDist = SpaceSize * 0.6f * BoardRoot.lossyScale.x;
		for (int i = 0; i < HexList.Length; i++)
		{
			float dist = HexList[i].TouchDistance(worldPos);
			if (dist < bestDist)
			{
				bestDist = dist;
				best = HexList[i];
			}
		}
		return best;
	}

	public PieceBase FindTouchPiece(List<PieceBase> targets, int index)
	{
		var space = FindSpaceAt(TouchWorldPos(index));
		if (space == null || space.AssignedPiece == null)
			return null;
		return targets.Contains(space.AssignedPiece) ? space.AssignedPiece : null;
	}

	// the pieces in a straight line from the touched one, in the flick's direction
	public FlickData FindFlickList(List<PieceBase> targets, EDragDir dir)
	{
		if (!InputManager.IsInputEnded(0, true))
			return null;
		// The flick starts where the touch was one delta before its end.
		var start = FindSpaceAt(ScreenToBoard(InputManager.GetPosition(0) - InputManager.GetDeltaPosition(0)));
		if (start == null || start.AssignedPiece == null || !targets.Contains(start.AssignedPiece))
			return null;
		if (dir == EDragDir.None)
		{
			var delta = InputManager.GetDeltaPosition(0);
			if (delta.sqrMagnitude <= 0)
				return null;
			// The larger axis of the last delta wins, and ties go vertical. For example, a delta
			// of (3, -5) gives Down.
			if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
				dir = delta.x < 0 ? EDragDir.Left : EDragDir.Right;
			else
				dir = delta.y < 0 ? EDragDir.Down : EDragDir.Up;
		}
		// Up steps to negative grid y and Down to positive y, the reverse of the screen delta's
		// sign.
		var step = dir == EDragDir.Left ? new Vector3(-1, 0) : dir == EDragDir.Right ? new Vector3(1, 0) : dir == EDragDir.Up ? new Vector3(0, -1) : new Vector3(0, 1);
		var data = new FlickData { StartPiece = start.AssignedPiece, Dir = dir };
		var row = GetRowList(start, step);
		for (int i = 0; i < row.Count; i++)
		{
			if (row[i].AssignedPiece != null && targets.Contains(row[i].AssignedPiece))
				data.List.Add(row[i].AssignedPiece);
		}
		return data;
	}

	public void CancelDrag()
	{
		// Puts the dragged piece back onto the space it now holds, which after a swap is the new
		// space. Both fields are reset even when there is no piece.
		if (TouchPiece != null && TouchPiece.AssignedSpace != null)
		{
			var space = TouchPiece.AssignedSpace;
			var piece = TouchPiece;
			TouchPiece = null;
			space.SetPiece(null, false, false);
			space.SetPiece(piece, false, false);
		}
		TouchPiece = null;
		TouchState = ETouchState.None;
	}

	private bool CanTouch
	{
		get
		{
			if (ClearState != EClearState.Playing || IsGamePaused)
				return false;
			if (IsTutorial && Tutorial != null && Tutorial.BlockControl)
				return false;
			// A running skill of either of the first two charas blocks board input unless it
			// allows normal input.
			for (int i = 0; i < CharaList.Length && i < 2; i++)
			{
				var skill = CharaList[i].Skill;
				if (skill != null && !skill.IsSkillDone && !skill.AllowNormalInput)
					return false;
			}
			return true;
		}
	}

	private void UpdateTouch()
	{
		if (!CanTouch)
		{
			// Losing the right to touch in the middle of a drag snaps the piece back.
			if (TouchState != ETouchState.None)
				CancelDrag();
			return;
		}

		if (TouchState == ETouchState.None)
		{
			if (!InputManager.IsInputBegan(0))
				return;
			var pos = TouchWorldPos(0);
			// A tap on a chara model takes priority over the board.
			if (TouchSkill(pos))
				return;
			var space = FindSpaceAt(pos);
			// a tap on a bomb (or another piece with a tap effect) sets it off
			if (space != null && space.AssignedPiece != null && !IsInComboList(space) && space.AssignedPiece.PieceType.HasTapEffect())
			{
				if (!space.AssignedPiece.PieceType.IsPlayingEffect)
					space.AssignedPiece.PieceType.ProcTapEff();
				return;
			}
			if (!CanMoveSpace(space))
				return;
			TouchPiece = space.AssignedPiece;
			TouchState = ETouchState.Drag;
			space.HasPieceReached = true;
			HideHint(true);
			return;
		}

		if (TouchPiece == null || TouchPiece.AssignedSpace == null)
		{
			CancelDrag();
			return;
		}
		// Release ends the drag. The swaps have already happened in DragTo, so the piece only
		// settles on its current space.
		if (InputManager.IsInputEnded(0) || InputManager.IsInputCanceled(0) || InputManager.IsInputNone(0))
		{
			CancelDrag();
			return;
		}

		var touchPos = TouchWorldPos(0);
		TouchPiece.SetPosition(touchPos);
		var target = FindSpaceAt(touchPos);
		// Only spaces at grid distance 1 qualify. For example, (2,3) and (3,3) are neighbours, but
		// (3,4) is not a neighbour of (2,3).
		if (target != null && target != TouchPiece.AssignedSpace && IsNeighbour(target, TouchPiece.AssignedSpace))
			DragTo(target);
	}

	// the dragged piece swaps places with the piece of the space it is moved onto
	private void DragTo(HexSpace target)
	{
		if (target.AssignedPiece != null && !CanMoveSpace(target))
			return;
		var from = TouchPiece.AssignedSpace;
		var other = target.AssignedPiece;
		var piece = TouchPiece;
		// Both spaces are emptied before either is refilled. Only the dragged piece is set with
		// both flags true.
		from.SetPiece(null, false, false);
		target.SetPiece(null, false, false);
		if (other != null)
			from.SetPiece(other, false, false);
		target.SetPiece(piece, true, true);
	}

	private bool IsNeighbour(HexSpace a, HexSpace b)
	{
		var d = a.Position - b.Position;
		return Mathf.Abs(d.x) + Mathf.Abs(d.y) == 1;
	}

	// a tap on a chara's model fires its skill when the gauge is full
	private bool TouchSkill(Vector3 pos)
	{
		for (int i = 0; i < Models.Length && i < 2; i++)
		{
			if (Models[i] == null || (Models[i].transform.position - pos).magnitude > SpaceSize)
				continue;
			// The first model within SpaceSize decides, and its skill result is returned. A false
			// result lets the tap go on to the board.
			return TryActivateSkill(i);
		}
		return false;
	}
}
