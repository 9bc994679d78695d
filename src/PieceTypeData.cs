/*
 * Serializable record describing one board piece type: its category, prefab, help key, and three
 * effect groups triggered constantly, on match and on tap, each with an effect type, two
 * parameters and a shape id, plus flags for matching, gravity, dragging and scoring.
 */
using UnityEngine;

[System.Serializable]
public class PieceTypeData
{
	public int PieceTypeId;

	public EPieceCategory PieceCategory;

	public string VisualPrefab;
	public string HelpTextKey;

	public EPieceEffectType ConstantEffectId;
	public int ConstantParamA;
	public int ConstantParamB;
	public int ConstantShapeId;

	public EPieceEffectType MatchEffectId;
	public int MatchParamA;
	public int MatchParamB;
	public int MatchShapeId;

	public EPieceEffectType TapEffectId;
	public int TapParamA;
	public int TapParamB;
	public int TapShapeId;

	public int MatchablePieceId;
	public bool HasColor;
	public bool CanDrag;
	public bool HasGravity;
	public bool BlocksGravity;
	public bool MatchesWithSelf;
	public bool CanMatchNormal;
	public bool CanOverride;
	public bool DeletableByBomb;
	public bool ScoreOnNormalErase;
	public bool ScoreOnSkillErase;
	public bool LeaveAtRush;

	public string HelpImageName { get { return HelpTextKey; } }
	/// <summary>
	/// Builds a per-type key, e.g. type 12 gives "PieceHelp_12".
	/// </summary>
	public string HelpSaveKey { get { return "PieceHelp_" + PieceTypeId; } }
}
