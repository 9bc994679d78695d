/*
 * Describes one playable unit: master fields loaded from data plus a private Variant holding the
 * player's level, experience and skill level. Name and icon getters forward this.Id to
 * ResourceManager.CharacterDatabase, while attack power and skill display values are computed from
 * the master fields and the Variant. SkillSet and LeaderSkill stay null until LoadSkillSet and
 * LoadLeaderSkillSet run, so the getters that read SkillSet need that call first.
 */
using UnityEngine;
using System;
using Debug = UnityEngine.Debug;

[System.Serializable]
public class UnitInfo : UnitBase
{
    public ulong OrderNo;
    public UnitRarityId Rarity;
	public string Name;
	public bool HasStand;
    public string StandName;
    public bool HasVoice;
    public bool RevIcon;
    public int[] AttrId;
    public bool CanJoinAsExtra;
    public EPanelColor UnitPanelColorType;

    public ulong AtkInc;
    public ulong AtkMin;
	public string SkillName;
	public string SkillRubyName;
	public string SkillDesc;
	public int SkillSetId;
	public int SkillLevelId;
	public string SkillParamText1;
	public ESkillParamType SkillParamType1;
	public int SkillParamMult1;
	public string SkillParamText2;
	public ESkillParamType SkillParamType2;
	public int SkillParamMult2;
	public SkillData[] SkillLvData;

	public string LeaderSkillDesc;
	public int LeaderSkillSetId;
	public int LeaderSkillParamA;
	public int LeaderSkillParamB;
	public int LeaderSkillParamC;
	public int LeaderSkillShape;

    public long StartTime;

    //アプリ内での可変データ用
    private Variant variantNormal;

    /// <summary>
    /// The only place variantNormal is created, so every getter that reads variant relies on this
    /// constructor having run.
    /// </summary>
    protected UnitInfo() { variantNormal = new Variant(); }

	//--Utility--------------------------------

    public string FilePrefix
    {
        get
        {
            return ResourceManager.CharacterDatabase.GetFileNamePrefix(this.Id);
        }
    }

    public string CharacterName
    {
        get
        {
            return ResourceManager.CharacterDatabase.GetCharacterName(this.Id);
        }
    }

    public string CharacterRubyName
    {
        get
        {
            return ResourceManager.CharacterDatabase.GetCharacterRubyName(this.Id);
        }
    }

    public string CharacterFullName
    {
        get
        {
            return ResourceManager.CharacterDatabase.GetCharacterFullName(this.Id);
        }
    }


    public string CharacterDesc
    {
        get
        {
            return ResourceManager.CharacterDatabase.GetCharacterDesc(this.Id);
        }
    }

    public string CharaIconName
    {
        get
        {
            // Passes false here, while CharaIconNameC passes true for the same id.
            return ResourceManager.CharacterDatabase.GetCharaIconName(this.Id,false);
        }
    }
    public string CharaIconNameC
    {
        get
        {
            return ResourceManager.CharacterDatabase.GetCharaIconName(this.Id, true);
        }
    }
	public string StandIconName
	{
		get
		{
            return ResourceManager.CharacterDatabase.GetStandIconName(this.Id);
		}
	}

    public string CutInIconName
    {
        get
        {
            return ResourceManager.CharacterDatabase.GetCutInIconName(this.Id);
        }
    }

    public ulong AttackPower
    {
        get
        {
            // Uses the player's current level from the Variant.
            return GetAttackPower(this.variant.Level);
        }
    }
    /// <summary>
    /// Grows linearly from AtkMin: with AtkMin 100 and AtkInc 5, level 1 gives 100 and level 10
    /// gives 100 + 5 * 9 = 145; level 0 or below also gives AtkMin.
    /// </summary>
    public ulong GetAttackPower(int level)
    {
        if (level <= 0)
        {
            return AtkMin;
        }
        else
        {
            return AtkMin + AtkInc * (ulong)(level - 1);
        }
    }

    /// <summary>
    /// SkillParamMult1 is a percentage: with ParamA selected, ParamA 250 and mult 200, the result
    /// is 2.5 * 2.0 = 5.0.
    /// </summary>
    public float GetSkillDisplayParam1(int level = 0)
    {
        return GetSkillDisplayParam(SkillParamType1, SkillParamMult1 / 100f, level);
    }
    public float GetSkillDisplayParam2(int level = 0)
    {
        return GetSkillDisplayParam(SkillParamType2, SkillParamMult2 / 100f, level);
    }

    /// <summary>
    /// Param cases divide by 100, shape cases use the shape's MaxProcessCount, and ActivateCount is
    /// used as it is; a missing shape or an unlisted type leaves 0, so the result is 0 whatever the
    /// multiplier. A level of 0 reads the current skill level.
    /// </summary>
    private float GetSkillDisplayParam(ESkillParamType type, float mult, int level = 0)
    {
        SkillData skillLv = GetSkillData(level);

        float ret = 0;

	    switch(type)
	    {
        case ESkillParamType.ParamA:
		    ret = skillLv.ParamA / 100.0f;
		    break;
        case ESkillParamType.ParamB:
		    ret = skillLv.ParamB / 100.0f;
		    break;
        case ESkillParamType.ParamC:
		    ret = skillLv.ParamC / 100.0f;
		    break;
        case ESkillParamType.ParamD:
		    ret = skillLv.ParamD / 100.0f;
		    break;
        case ESkillParamType.ParamE:
		    ret = skillLv.ParamE / 100.0f;
		    break;
        case ESkillParamType.ShapeACount:
		    Shape shapeA = ResourceManager.ShapeDatabase.GetShape( skillLv.ShapeIdA );
		    if( null != shapeA )
		    {
			    ret = shapeA.MaxProcessCount;
		    }
		    break;
        case ESkillParamType.ShapeBCount:
		    Shape shapeB = ResourceManager.ShapeDatabase.GetShape( skillLv.ShapeIdB );
		    if( null != shapeB )
		    {
			    ret = shapeB.MaxProcessCount;
		    }
		    break;
        case ESkillParamType.ShapeCCount:
		    Shape shapeC = ResourceManager.ShapeDatabase.GetShape( skillLv.ShapeIdC );
		    if( null != shapeC )
		    {
			    ret = shapeC.MaxProcessCount;
		    }
		    break;
        case ESkillParamType.ShapeDCount:
		    Shape shapeD = ResourceManager.ShapeDatabase.GetShape( skillLv.ShapeIdD );
		    if( null != shapeD )
		    {
			    ret = shapeD.MaxProcessCount;
		    }
		    break;
        case ESkillParamType.ShapeECount:
		    Shape shapeE = ResourceManager.ShapeDatabase.GetShape( skillLv.ShapeIdE );
		    if( null != shapeE )
		    {
			    ret = shapeE.MaxProcessCount;
		    }
		    break;
        case ESkillParamType.ActivateCount:
		    ret = skillLv.ActivateCount;
		    break;
	    }

        return ret * mult;
    }

	public SkillSet SkillSet { get; private set; }
    /// <summary>
    /// Must run before SkillTargetType, SkillRangeType or SkillEffectType, which all read through
    /// SkillSet.
    /// </summary>
    public void LoadSkillSet()
    {
        SkillSet = ResourceManager.CharacterDatabase.GetSkill(SkillSetId);
    }
    public ESkillTargetType SkillTargetType
    {
        get
        {
            return SkillSet.SkillTargetType;
        }
    }
    public ESkillRangeType SkillRangeType
    {
        get
        {
            return SkillSet.SkillRangeType;
        }
    }
    public ESkillType SkillEffectType
    {
        get
        {
            return SkillSet.SkillType;
        }
    }

    /// <summary>
    /// Levels are 1-based, so the highest level equals the number of entries in SkillLvData.
    /// </summary>
    public int MaxSkillLevel
    {
        get
        {
            return SkillLvData.Length;
        }
    }

	public int CurrentSkillLevel
	{
		get
		{
            return variant.SkillLevel;
		}
	}

	public SkillData CurrentSkill
	{
		get
		{
            // A skill level of 0 is read as level 1; level 3 reads SkillLvData[2].
            return variant.SkillLevel > 0 ? SkillLvData[variant.SkillLevel - 1] : SkillLvData[0];
		}
	}

    public SkillData GetSkillData(int level)
    {
        // Positive levels index one below the level and throw past MaxSkillLevel; 0 or below falls
        // back to CurrentSkill.
        return level > 0 ? SkillLvData[level - 1] : CurrentSkill;
    }

	public LeaderSkillSet LeaderSkill { get; private set; }
    public void LoadLeaderSkillSet()
    {
        // Must run before LeaderSkill is read; it stays null until then.
        LeaderSkill = ResourceManager.CharacterDatabase.GetLeaderSkill(LeaderSkillSetId);
    }

    public int UnitPanelColorIndex
    {
        get
        {
            // Maps the nine panel colours to 0 to 8 in this fixed order; any other value gives -1.
            switch (UnitPanelColorType)
            {
                case EPanelColor.Red: return 0;
                case EPanelColor.Orange: return 1;
                case EPanelColor.Yellow: return 2;
                case EPanelColor.Green: return 3;
                case EPanelColor.Blue: return 4;
                case EPanelColor.Purple: return 5;
                case EPanelColor.Pink: return 6;
                case EPanelColor.White: return 7;
                case EPanelColor.Black: return 8;
                default: return -1;
            }
        }
    }

    /// <summary>
    /// Returns the same instance on every call, so changes to its fields persist on this unit.
    /// </summary>
    public Variant variant
    {
        get
        {
            return this.variantNormal;
        }
    }

    /// <summary>
    /// Mutable per-player state kept apart from the master fields above.
    /// </summary>
    public class Variant
    {
        public int Level;
        public int MaxLevel;
        public ulong Exp;
        public int SkillExp;
        public int SkillLevel;
        public int SkillMaxLevel;
    }
}
