/*
 * One matched group of board spaces, taken from a pool kept by PuzzleStage. Pieces are added to
 * it, SetPulsing(true) marks it in use, Tick counts PulseTimer down, and the stage erases the
 * pieces once IsAllPulsingDone holds. MarkDone then releases the combo, while CancelCombo removes
 * the pulse from its pieces and clears it. Its flags decide CanCreateBomb, and the stage reads
 * them when scoring.
 */
using System.Collections.Generic;
using UnityEngine;
using UI;

/// <summary>
/// One combo: a group of matched spaces that pulse together and are erased when the pulse ends
/// </summary>
public class ComboData
{
	/// <summary>
	/// Supplies BombMatchCount and the combo scoring.
	/// </summary>
	private PuzzleStage stage;

	public List<HexSpace> BlockList { get; private set; }

	// taken from the stage's pool
	public bool InUse { get; set; }
	public bool IsPulsing { get; private set; }
	public float PulseTimer { get; private set; }
	public bool IsDone { get; private set; }
	public bool IsSkillCombo { get; private set; }
	public bool IsEnemyCombo { get; private set; }
	public bool IsFollowUpCombo { get; private set; }
	public bool IsSpecialUse { get; private set; }
	public bool IsCheckMatching { get; private set; }
	public bool IsBombDisabled { get; private set; }
	public PuzzleChara SkillChara { get; private set; }
	public float SkillMultiplier { get; private set; }
	public int BonusScoreCount { get; private set; }
	public GameObject DeleteEffect { get; private set; }

	/// <summary>
	/// Also true for a combo that never started pulsing.
	/// </summary>
	public bool IsAllPulsingDone { get { return !IsPulsing || PulseTimer <= 0; } }

	/// <summary>
	/// Floor of the square root of the block count; 10 blocks give 3.
	/// </summary>
	public float MaxStandSize { get { return Mathf.FloorToInt(Mathf.Sqrt(BlockList.Count)); } }

	public ComboData(PuzzleStage stage)
	{
		this.stage = stage;
		BlockList = new List<HexSpace>();
		Reset();
	}

	public void Reset()
	{
		// InUse is not cleared here; CancelCombo and MarkDone clear it.
		BlockList.Clear();
		IsPulsing = false;
		PulseTimer = 0;
		IsDone = false;
		IsSkillCombo = false;
		IsEnemyCombo = false;
		IsFollowUpCombo = false;
		IsSpecialUse = false;
		IsCheckMatching = false;
		IsBombDisabled = false;
		SkillChara = null;
		SkillMultiplier = 1f;
		BonusScoreCount = 0;
		DeleteEffect = null;
	}

	public void AddToBlockList(HexSpace space)
	{
		// Null and duplicate spaces are ignored, so each space appears once.
		if (space == null || BlockList.Contains(space))
			return;
		BlockList.Add(space);
		// Only pieces added after SetFollowUpCombo(true) are marked here; StartFollowUpPulse marks
		// every piece already in the list.
		if (IsFollowUpCombo && space.AssignedPiece != null)
			space.AssignedPiece.SetToFollowUpCombo(true);
	}

	public void AddToBlockList(List<HexSpace> list)
	{
		for (int i = 0; i < list.Count; i++)
			AddToBlockList(list[i]);
	}

	public bool ContainsBlock(HexSpace space)
	{
		return BlockList.Contains(space);
	}

	public void SetSkillCombo(bool set) { IsSkillCombo = set; }
	public void SetEnemyCombo(bool set) { IsEnemyCombo = set; }
	public void SetSkillChara(PuzzleChara chara) { SkillChara = chara; }
	public void SetSkillMultiplier(float mult) { SkillMultiplier = mult; }
	public void SetSpecialUse(bool set = true) { IsSpecialUse = set; }
	public void SetCheckMatching(bool set) { IsCheckMatching = set; }
	public void SetFollowUpCombo(bool set) { IsFollowUpCombo = set; }
	public void DisableBomb() { IsBombDisabled = true; }
	public void AddBonusScoreCount(int count) { BonusScoreCount += count; }
	public void SetPulseTimer(float time) { PulseTimer = time; }

	public void SetPulsing(bool set)
	{
		// Setting false leaves InUse as it is; only MarkDone and CancelCombo release the combo.
		IsPulsing = set;
		if (set)
			InUse = true;
	}

	public void SetAllPiecePulseTime(float time)
	{
		for (int i = 0; i < BlockList.Count; i++)
		{
			if (BlockList[i].AssignedPiece != null)
				BlockList[i].AssignedPiece.OverridePulseTime(time);
		}
	}

	public void SetAllPieceDeleteEffect(GameObject prefab)
	{
		DeleteEffect = prefab;
		for (int i = 0; i < BlockList.Count; i++)
		{
			if (BlockList[i].AssignedPiece != null)
				BlockList[i].AssignedPiece.SetSkillErasePrefab(prefab);
		}
	}

	public void Tick(float tick)
	{
		if (IsPulsing && PulseTimer > 0)
			PulseTimer = Mathf.Max(0, PulseTimer - tick);
	}

	// ends the pulse now; the stage erases the pieces
	public void ClearCombo()
	{
		PulseTimer = 0;
		SetAllPiecePulseTime(0);
	}

	// drops the combo without erasing its pieces
	public void CancelCombo()
	{
		for (int i = 0; i < BlockList.Count; i++)
		{
			var piece = BlockList[i].AssignedPiece;
			if (piece == null)
				continue;
			piece.ShowPulse(false);
			if (piece.IsInFollowUpCombo)
				piece.SetToFollowUpCombo(false);
		}
		Reset();
		InUse = false;
	}

	public void MarkDone()
	{
		IsDone = true;
		// BlockList is kept, so the spaces can still be read until Reset.
		IsPulsing = false;
		InUse = false;
	}

	public void RemovePieceFromCombo(PieceBase piece)
	{
		if (piece == null || piece.AssignedSpace == null)
			return;
		// Removed by its space, so a piece with no space is ignored.
		BlockList.Remove(piece.AssignedSpace);
		piece.ShowPulse(false);
	}

	// how many of the pieces sit in this combo
	public int BlockMatchCount(List<PieceBase> pieces)
	{
		int count = 0;
		for (int i = 0; i < pieces.Count; i++)
		{
			if (pieces[i].AssignedSpace != null && BlockList.Contains(pieces[i].AssignedSpace))
				count++;
		}
		return count;
	}

	public bool CanCreateBomb()
	{
		// With BombMatchCount 5, a plain combo needs at least 5 spaces; skill, follow-up or
		// disabled combos never make a bomb.
		return !IsBombDisabled && !IsSkillCombo && !IsFollowUpCombo && BlockList.Count >= stage.BombMatchCount;
	}

	public Vector3 GetCenterPos()
	{
		// An empty list returns zero to avoid dividing by zero.
		if (BlockList.Count == 0)
			return Vector3.zero;
		Vector3 pos = Vector3.zero;
		for (int i = 0; i < BlockList.Count; i++)
			pos += BlockList[i].transform.position;
		return pos / BlockList.Count;
	}

	public void StartFollowUpPulse()
	{
		IsFollowUpCombo = true;
		for (int i = 0; i < BlockList.Count; i++)
		{
			var piece = BlockList[i].AssignedPiece;
			if (piece == null)
				continue;
			piece.SetToFollowUpCombo(true);
			// Pieces pulse for the current PulseTimer, so the timer must be set before this call.
			piece.ShowPulse(true, PulseTimer);
		}
		SetPulsing(true);
	}

	// the stand pieces of a follow-up combo grow with the combo
	public void MergeVisualPieces()
	{
		// Only the first block's piece gets the merged size; with 9 blocks it gets 3, and 0 to 3
		// blocks give 1.
		float size = Mathf.Max(1f, MaxStandSize);
		for (int i = 0; i < BlockList.Count; i++)
		{
			var piece = BlockList[i].AssignedPiece;
			if (piece != null)
				piece.PieceType.SetPanelSize(i == 0 ? size : 1f);
		}
	}

	public void ProcessScoreAndCoins(float scale, Vector3 position)
	{
		stage.ProcessComboScore(this, scale, position);
	}
}
