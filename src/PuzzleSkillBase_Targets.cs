/*
 * Picks the pieces a skill acts on. GetTargetList filters the board's pieces through IsTarget, or
 * by piece type, and also adds them to targetListAll. GetProcessList is a coroutine that narrows
 * targetList into processList according to RangeType, and may wait several frames for a tap.
 * AdjustTargetListToShape drops the targets around which ShapeDataA would not fit whole.
 */
using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;

// PuzzleSkillBase: the skill's state and how it picks its targets on the board
public partial class PuzzleSkillBase
{
	public enum ESkillState
	{
		None,
		Cutin,
		Intro,
		Active,
	}

	/// <summary>
	/// The board's pieces of a target kind, plus the pieces of the given piece type.
	/// They are also added to targetListAll.
	/// </summary>
	public List<PieceBase> GetTargetList(ESkillTargetType target, PieceTypeData type)
	{
		var all = new List<PieceBase>();
		// The second argument is false only for Everything_And_Blank and Enemy_And_Blank; every
		// other kind passes true.
		puzzleStage.GetPieceList(all, target != ESkillTargetType.Everything_And_Blank && target != ESkillTargetType.Enemy_And_Blank);

		var list = new List<PieceBase>();
		for (int i = 0; i < all.Count; i++)
		{
			var piece = all[i];
			// A null type means only the target kind decides. targetListAll keeps growing across
			// calls, and Contains stops a piece from entering it twice.
			if (IsTarget(target, piece) || (type != null && piece.PieceType.PieceData == type))
			{
				list.Add(piece);
				if (!targetListAll.Contains(piece))
					targetListAll.Add(piece);
			}
		}
		return list;
	}

	private bool IsTarget(ESkillTargetType target, PieceBase piece)
	{
		var pt = piece.PieceType;
		var chara = piece.CharaInfo;
		bool standard = pt.IsStandardType;
		bool stand = piece.IsInFollowUpCombo;
		var me = CharaInfo;
		var him = HimChara;
		// Only a bomb whose piece type id equals the global StandardBombPieceId counts as normal.
		// Bomb_Special takes every other bomb.
		bool normalBomb = pt.IsBombType && pt.PieceData.PieceTypeId == ResourceManager.GlobalDatabase.GetGlobalSettings().StandardBombPieceId;

		switch (target)
		{
		case ESkillTargetType.Everything:
		case ESkillTargetType.Everything_And_Blank:
			return true;
		case ESkillTargetType.Object_All:
			return !standard && !pt.IsVoid;
		case ESkillTargetType.Piece_All:
		case ESkillTargetType.Enemy_Use_Pieces:
			return standard;
		case ESkillTargetType.Piece_Me:
			return standard && chara == me;
		case ESkillTargetType.Piece_Him:
			return standard && chara == him;
		case ESkillTargetType.Piece_Party:
			return standard && (chara == puzzleStage.MainCharaInfo || chara == puzzleStage.SubCharaInfo);
		case ESkillTargetType.Piece_Excluding_Me:
			return standard && chara != me;
		case ESkillTargetType.Piece_Excluding_Him:
			return standard && chara != him;
		case ESkillTargetType.Piece_Them:
			return standard && puzzleStage.IsOtherChara(chara);
		case ESkillTargetType.Piece_Jammer:
			return pt.IsDeBuffType;
		case ESkillTargetType.Piece_Enemy:
			return pt.IsEnemyType;
		case ESkillTargetType.Bomb_All:
			return pt.IsBombType;
		case ESkillTargetType.Bomb_Normal:
			return normalBomb;
		case ESkillTargetType.Bomb_Special:
			return pt.IsBombType && !normalBomb;
		case ESkillTargetType.Stand_All:
			return stand;
		case ESkillTargetType.Stand_Me:
			return stand && chara == me;
		case ESkillTargetType.Stand_Him:
			return stand && chara == him;
		case ESkillTargetType.Piece_Leader:
			return standard && chara == puzzleStage.MainCharaInfo;
		case ESkillTargetType.Piece_Sub:
			return standard && chara == puzzleStage.SubCharaInfo;
		case ESkillTargetType.Standard_Pieces_Stand:
			return standard || stand;
		case ESkillTargetType.Normal_Bomb:
			return standard || pt.IsBombType;
		case ESkillTargetType.Normal_Enemy_DeBuff:
			return standard || pt.IsEnemyType || pt.IsDeBuffType;
		case ESkillTargetType.Normal_Bomb_Elem_DeBuff:
			return standard || pt.IsBombType || pt.IsElementalType || pt.IsDeBuffType;
		case ESkillTargetType.Normal_Buff_DeBuff:
			return standard || pt.IsBuffType || pt.IsDeBuffType;
		case ESkillTargetType.Standard_Erase:
			return standard && !puzzleStage.IsInComboList(piece);
		case ESkillTargetType.Piece_Me_ExcludeBomb:
			return standard && chara == me && !pt.IsBombType;
		case ESkillTargetType.Except_Bomb:
			return !pt.IsBombType && !pt.IsVoid;
		case ESkillTargetType.Enemy_And_Blank:
			return pt.IsEnemyType || pt.IsBlankType || pt.IsVoid;
		case ESkillTargetType.Piece_Excluding_Him_Bomb:
			return (standard || pt.IsBombType) && chara != him;
		case ESkillTargetType.Piece_Him_Excluding_Bomb:
			return standard && chara == him && !pt.IsBombType;
		}
		// Any target kind not listed above matches nothing.
		return false;
	}

	// the partner of the skill's chara: the sub chara for the main one and the other way round
	private PuzzleChara HimChara
	{
		get
		{
			// With no chara, the partner falls back to the main chara.
			if (CharaInfo == null)
				return puzzleStage.MainCharaInfo;
			return puzzleStage.IsMainChara(CharaInfo) ? puzzleStage.SubCharaInfo : puzzleStage.MainCharaInfo;
		}
	}

	/// <summary>
	/// Fills processList from targetList with the skill's range: around a tapped piece, the board's
	/// centre or a random target, shaped by the given shape
	/// </summary>
	private IEnumerator GetProcessList(Shape shape, bool fillVoids = false)
	{
		// processList is cleared first, so an empty targetList leaves it empty.
		processList.Clear();
		if (targetList.Count == 0)
			yield break;

		PieceBase center = null;
		switch (RangeType)
		{
		case ESkillRangeType.None:
			// No range means every target is processed and the shape is ignored.
			processList.AddRange(targetList);
			yield break;

		case ESkillRangeType.Anywhere:
			{
				var pool = new List<PieceBase>(targetList);
				// Draws without repeats. For example, with 5 targets and MaxProcessCount 3, three
				// distinct random pieces are drawn; with MaxProcessCount 0 or a null shape, all 5
				// are taken in random order.
				int count = shape != null && shape.MaxProcessCount > 0 ? shape.MaxProcessCount : pool.Count;
				for (int i = 0; i < count && pool.Count > 0; i++)
				{
					int index = UnityEngine.Random.Range(0, pool.Count);
					processList.Add(pool[index]);
					pool.RemoveAt(index);
				}
			}
			yield break;

		case ESkillRangeType.Range_Static:
			{
				var space = puzzleStage.GetSpaceAt(new Vector2(puzzleStage.GridWidth / 2, puzzleStage.GridHeight / 2));
				// The centre stays null when that space is missing or empty, which leads to the
				// random fallback below.
				center = space != null ? space.AssignedPiece : null;
			}
			break;

		case ESkillRangeType.Range_Tap:
		case ESkillRangeType.Exclude_Point_Tap:
		case ESkillRangeType.Line1_Flick:
			{
				// Polls GatherTap once per frame until a piece is tapped, inputTime seconds run
				// out or the skill is cancelled. IsSkillInputing stays true only for this wait.
				IsSkillInputing = true;
				float wait = inputTime;
				while (center == null && wait > 0 && !IsCancelSkill)
				{
					center = GatherTap();
					wait -= Engine.GameDeltaTime;
					if (center == null)
						yield return null;
				}
				IsSkillInputing = false;
			}
			break;
		}

		// A timed-out or cancelled tap, or a centre not on a space, falls back to a random target.
		if (center == null || center.AssignedSpace == null)
			center = targetList[UnityEngine.Random.Range(0, targetList.Count)];

		var shapeList = new List<PieceBase>();
		puzzleStage.HexToPieceList(shapeList, puzzleStage.GetBestShapeList(center.AssignedSpace, shape, true, fillVoids));

		// Exclude_Point_Tap inverts the shape: it processes the targets outside it.
		if (RangeType == ESkillRangeType.Exclude_Point_Tap)
		{
			for (int i = 0; i < targetList.Count; i++)
			{
				if (!shapeList.Contains(targetList[i]))
					processList.Add(targetList[i]);
			}
			yield break;
		}

		for (int i = 0; i < shapeList.Count; i++)
		{
			var piece = shapeList[i];
			// With fillVoids, void pieces inside the shape are processed even when they are not
			// targets.
			if (targetList.Contains(piece) || (fillVoids && piece.PieceType.IsVoid))
				processList.Add(piece);
		}
	}

	/// <summary>
	/// Keeps the targets around which the skill's shape fits whole on the board
	/// </summary>
	private void AdjustTargetListToShape(List<PieceBase> list)
	{
		var shape = ShapeDataA;
		if (shape == null || shape.List == null)
			return;
		// Walks backwards so that RemoveAt does not skip the next element. A target is dropped
		// when GetBestShapeList (with voids filled) returns fewer pieces than the shape defines.
		for (int i = list.Count - 1; i >= 0; i--)
		{
			var space = list[i].AssignedSpace;
			if (space == null || puzzleStage.GetBestShapeList(space, shape, true, true).Count < shape.List.Length)
				list.RemoveAt(i);
		}
	}
}
