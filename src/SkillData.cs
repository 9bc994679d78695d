/*
 * Serializable skill records: SkillData holds one skill level's shape ids, parameters and
 * activation count, read by UnitInfo through SkillLvData, while SkillSet and LeaderSkillSet
 * describe a skill's targeting and type and are looked up by id via CharacterDatabase.
 */
using UnityEngine;

[System.Serializable]
public class SkillData
{
	public int ShapeIdA;
	public int ShapeIdB;
	public int ShapeIdC;
	public int ShapeIdD;
	public int ShapeIdE;

	public int ParamA;
	public int ParamB;
	public int ParamC;
	public int ParamD;
	public int ParamE;
	public int ActivateCount;
}

[System.Serializable]
public class SkillSet
{
	public int SkillSetId;
	public ESkillTargetType SkillTargetType;
	public int SkillTargetPieceType;
	public ESkillRangeType SkillRangeType;
	public int PieceType;
	public int EffectPieceType;
	public ESkillType SkillType;
	public bool IgnoreBlank;
	public ESkillRangeIcon SkillRangeIconId;
	public ESkillTypeIcon SkillTypeIconId;
	public ESkillStyleType SkillStyleId;
}

[System.Serializable]
public class LeaderSkillSet
{
	public int LeaderSkillSetId;
	public ELeaderSkillTrigger LSkillTrigger;
	public ELeaderSkillType LSkillType;
	public int PieceType;
}
