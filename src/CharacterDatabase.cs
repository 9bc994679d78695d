/*
 * Holds the game's character and enemy master tables in memory and answers lookups against them.
 * Each table is loaded by a Setup method, either from a bare JSON array string or from an API
 * master response, and is stored in a private wrapper whose info array the getters search
 * linearly. A unit id packs a character id and a four-digit sub-id as character*10000+sub, and the
 * file, icon and model-name helpers all build on that split. Getters assume their table is already
 * loaded. SetCharacterData and SetUnitExp write player progress into the shared UnitInfo rows, so
 * they need the unit, exp and skill-exp tables in place first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;


/// <summary>
/// Serializable record of one enemy skill; the five Param and five ShapeId slots are plain integers
/// whose meaning is set by the code that reads them.
/// </summary>
[Serializable]
public class EnemySkillData
{
	public string SkillName;

	public int VisualUser;

	public int EnemySkillSetId;

	public int ParamA;
	public int ParamB;
	public int ParamC;
	public int ParamD;
	public int ParamE;

	public int ShapeIdA;
	public int ShapeIdB;
	public int ShapeIdC;
	public int ShapeIdD;
	public int ShapeIdE;
}


/// <summary>
/// One enemy master row. Its name helpers resolve ids through the CharacterDatabase on
/// ResourceManager, so that database needs its name table loaded before FilePrefix or
/// GetStandardSkillPrefabName is read.
/// </summary>
[Serializable]
public class EnemyData
{
	public ulong EnemyId;
	public string Name;
	public ulong OverrideHp;
	public int BackGroundId;
	public ulong VisualId1;
	public ulong VisualId2;
	public int TimeLimit;
	public EEnemyDifficulty EnemyDifficultyType;
	public string StageText;
	public int LevelMin;
	public int LevelMax;
	public ulong BonusScore;
	public EnemySkillData[] SkillData;

	public EEnemyAttackType InitialEnemyAttackType;

	public EnemyAttackPattern[] AttackPatterns;

	public int AttackPieceType;
	public int AttackPower;

	public int AttackPieceType2;
	public int AttackPower2;

	public EnemyAttackCondition[] AttackConditions;

	public long StartTime;


	/// <summary>
	/// 背景テクスチャ名
	/// </summary>
	public string BGTextureName
	{
		get
		{
			// BackGroundId 3 gives "enemy_bg_3".
			return $"enemy_bg_{BackGroundId}";
		}
	}

	public string FilePrefix
    {
		get
        {
			// VisualId1 is treated as a unit id, so 120003 yields the character's File followed by
			// "_0003".
			return ResourceManager.CharacterDatabase.GetFileNamePrefix(VisualId1);
		}
    }

	public string FilePrefix2
	{
		get
		{
			// A VisualId2 of zero means there is no second visual and gives an empty string
			// without touching the name table.
			return VisualId2 == 0 ? string.Empty : ResourceManager.CharacterDatabase.GetFileNamePrefix(VisualId2);
		}
	}



	public string GetSpecialSkillPrefabName(int index)
	{
		// Uses the full EnemyId, so EnemyId 5 and index 2 give "5_en2_skill".
		return $"{EnemyId}_en{index}_skill";
	}

	public string GetStandardSkillPrefabName(int index)
	{
		// Keeps only the part above the last four digits and pads it with "0000", so EnemyId
		// 120003 and index 1 give "120000_en1_skill".
		return $"{ResourceManager.CharacterDatabase.GetNameId(EnemyId)}0000_en{index}_skill";
	}
	
	public string GetGenericSkillPrefabName(int index)
    {
		return $"General_en{index}_skill";
	}

	/// <summary>
	/// 指定された範囲からランダムでレベルを取得
	/// </summary>
	public int GetRandomLevel()
	{
		// UnityEngine.Random.Range with ints excludes the upper bound, and the +1 makes LevelMax
		// reachable: LevelMin 3 and LevelMax 5 give 3, 4 or 5.
		return UnityEngine.Random.Range(LevelMin, LevelMax + 1);
	}

	
	
}
[Serializable]
public class EnemyAttackPattern
{
	public EEnemyAttackType EnemyAttackType;
	public int Delay;
	public int RepeatCount;

	public float fDelay
    {
		get
        {
			// Delay is stored in hundredths, so 150 becomes 1.5.
			return Delay / 100.0f;
		}
    }

}
[Serializable]
public class EnemyAttackCondition
{
	public EEnemyConditionType ConditionType;
	public EEnemyAttackType ActionId;
	public int ConditionParamA;
	public int ConditionParamB;
	public int ActionLimit;

	public float fConditionParamA
    {
		get
        {
			// Both condition params are stored in hundredths, so 25 reads as 0.25.
			return ConditionParamA / 100.0f;
		}
    }

	public float fConditionParamB
	{
		get
		{
			return ConditionParamB / 100.0f;
		}
	}
}

[Serializable]
public class EnemyLevelToHP
{
	/// <summary>
	/// 敵レベル
	/// </summary>
	public int EnemyLevel;

	/// <summary>
	/// 敵対戦力(HP)
	/// </summary>
	public ulong Hp;

}

public class CharacterDatabase
{
	/// <summary>
	/// JsonUtility cannot parse a top-level JSON array. Each wrapper exists so the string Setup
	/// methods can embed the array under an info key and map it onto one of these classes.
	/// </summary>
	[Serializable]
	public class units { public UnitInfo[] info; }
	[Serializable]
	public class names { public CharacterName[] info; }
	[Serializable]
	public class attrs { public CharacterAttr[] info; }
	[Serializable]
	public class exp { public CharacterExp[] info; }
	[Serializable]
	public class talkpattern { public CharacterTalkPattern[] info; }
	[Serializable]
	public class bondstalk { public CharacterBondsTalk[] info; }
	[Serializable]
	public class battletalk { public CharacterBattleTalk[] info; }
	[Serializable]
	public class enemytalk { public EnemyBattleTalk[] info; }
	[Serializable]
	public class enemy { public EnemyData[] info; }

	[Serializable]
	public class enemyHP { public EnemyLevelToHP[] info; }

	[Serializable]
	public class skills { public SkillSet[] info; }

	[Serializable]
	public class leaderSkills { public LeaderSkillSet[] info; }

	[Serializable]
	public class pieces { public PieceTypeData[] info; }

	[Serializable]
	public class skillExp { public SkillExpTable[] info; }

	private units unitTable;
	private names nameTable;
	private attrs attrTable;
	private exp expTable;
	private talkpattern talkPattern;
	private bondstalk bondsTalk;
	private talkpattern prmTalkPattern;
	private bondstalk prmBondsTalk;
	private battletalk battleTalk;
	private enemytalk enemyTalk;
	private enemy enemyTable;
	private enemyHP enemyHPTable;
	private skills skillTable;
	private leaderSkills leaderSkillTable;
	private pieces pieceTable;
	private skillExp skillExpTable;

	/// <summary>
	/// The battle talk types that GetCharacterWinTalkList collects, checked in this order.
	/// </summary>
	EBattleTalkType[] winList = new EBattleTalkType[2] { EBattleTalkType.Win, EBattleTalkType.Win2 };

	public CharacterDatabase()
	{

	}

	public void SetupUnit(string json)
	{
		unitTable = JsonUtility.FromJson<units>("{ \"info\": "+ json +"}");
		setupUnit();
	}
	public bool SetupUnit(WebApiManager.ApiMaster.Response response)
	{
		// An absent or empty m_unit keeps the previously loaded table and returns false. The other
		// response-based Setup methods follow the same rule for their own arrays.
		if (response.m_unit != null && response.m_unit.Length > 0)
        {
			unitTable = new units();
			unitTable.info = response.m_unit;
			setupUnit();
			return true;
		}
		return false;
	}

	void setupUnit()
	{
	}

	public UnitInfo[] GetUnitData()
	{
		return unitTable.info;
	}
	public UnitInfo GetUnitData(ulong unit_id)
	{
		// Returns null when no row has this id. Array.Find scans the whole table on each call.
		return Array.Find(unitTable.info, c => c.Id == unit_id);
	}
	public UnitInfo[] GetUnitDataByCharaId(ulong chara_id)
	{
		// Accepts either a character id or a full unit id. Any value of 10000 or more is reduced
		// to its character part, so 120003 and 12 both return every unit whose id lies in
		// 120000..129999.
		if (chara_id >= 10000)
		{
			chara_id /= 10000;
		}
		return Array.FindAll(unitTable.info, c => c.Id / 10000 == chara_id);
	}

	public string GetFileNamePrefix(ulong unit_id)
	{
		// A unit 120003 whose name row has File F gives "F_0003"; the format string pads the
		// sub-id to four digits.
		return getFileName(GetNameId(unit_id)) + "_" + (unit_id % 10000).ToString("0000");
	}

	public string GetUnitName(ulong unit_id)
	{
		return getFileName(GetNameId(unit_id));
	}

	public ulong GetUnitSubID(ulong unit_id)
    {
		return unit_id % 10000;
    }

	public ulong GetNameId(ulong unit_id)
	{
		return unit_id / 10000;
	}

	public string GetCharaModelName(ulong unit_id)
	{
		return GetCharaModelName(GetFileNamePrefix(unit_id));
	}

	public string GetCharaModelName(string prefix)
	{
		return prefix + "_root";
	}

	public string GetStandModelName(ulong unit_id)
	{
		return GetCharaModelName(GetFileNamePrefix(unit_id)) + "_stand";
	}

	public string GetCharaIconName(ulong unit_id, bool useCharaIcon = false)
	{
		// When useCharaIcon is set and the name row's HasIcon is true, the name drops the sub-id
		// ("F_chara_icon") and is shared by all of the character's units. Otherwise it is per unit
		// ("F_0003_chara_icon"). getFileName accepts the unit id because GetNameData reduces it.
		return useCharaIcon && HasCharacterIcon(unit_id) ? GetCharaIconName(getFileName(unit_id)) : GetCharaIconName(GetFileNamePrefix(unit_id));
	}

	public string GetCharaIconName(string prefix)
	{
		return prefix + "_chara_icon";
	}

	public string GetCutInIconName(ulong unit_id)
	{
		return GetCutInIconName(GetFileNamePrefix(unit_id));
	}

	public string GetCutInIconName(string prefix)
	{
		return prefix + "_cutin";
	}

	public string GetStandIconName(ulong unit_id)
	{
		return GetStandIconName(GetFileNamePrefix(unit_id));
	}

	public string GetStandIconName(string prefix)
	{
		return prefix + "_stand_icon";
	}

	public void SetUnitExp(ulong unit_id, ulong exp)
	{
		// Writes into the UnitInfo row held by the table, so every holder of that row sees the
		// change. An unknown unit_id makes unit null and the next line throws. Level is recomputed
		// from the exp table, which must already be loaded.
		UnitInfo unit = GetUnitData(unit_id);
		unit.variant.Exp = exp;
		unit.variant.Level = GetCharacterLevelByExp(exp);
	}


	public List<UnitInfo> GetBattleUnitList()
    {
		List<UnitInfo> list = new List<UnitInfo>();
		// Each player unit id is looked up in the master table; ids missing from it add null
		// entries to the list.
		var unitIds = AppClient.GetPlayerUnitAll();
		for (int i = 0; i < unitIds.Length; i++)
		{
			list.Add(GetUnitData(unitIds[i]));
		}
		return list;
	}

	public List<UnitInfo> GetJoinableUnitList()
    {
		List<UnitInfo> list = new List<UnitInfo>();

		for (int i = 0; i < unitTable.info.Length; i++)
        {
			if (unitTable.info[i].CanJoinAsExtra)
            {
				list.Add(unitTable.info[i]);
            }
        }
		return list;
	}

	public units GetUnitList()
    {
		return unitTable;
    }

	public void SetupName(string json)
	{
		nameTable = JsonUtility.FromJson<names>("{ \"info\": " + json + "}");
		setupName();
	}
	public bool SetupName(WebApiManager.ApiMaster.Response response)
	{
		if (response.m_chara != null && response.m_chara.Length > 0)
		{
			nameTable = new names();
			nameTable.info = response.m_chara;
			setupName();
			return true;
		}
		return false;
	}

	void setupName()
	{
	}

	public CharacterName GetNameData(ulong chara_id)
	{
		// Uses the same reduction as GetUnitDataByCharaId, so a unit id such as 120003 finds the
		// row of character 12.
		if (chara_id >= 10000)
		{
			chara_id /= 10000;
		}
		return Array.Find(nameTable.info, c => c.Id == chara_id);
	}

	public string GetCharacterName(ulong chara_id)
	{
		// The accessors below dereference GetNameData directly, so an id with no name row throws
		// NullReferenceException rather than returning null.
		return GetNameData(chara_id).Name;
	}

	public string GetCharacterRubyName(ulong chara_id)
	{
		return GetNameData(chara_id).RubyName;
	}

	public string GetCharacterFullName(ulong chara_id)
	{
		return GetNameData(chara_id).FullName;
	}

	public string GetCharacterDesc(ulong chara_id)
	{
		return GetNameData(chara_id).Desc;
	}

	public bool HasCharacterIcon(ulong chara_id)
	{
		return GetNameData(chara_id).HasIcon;
	}


	string getFileName(ulong chara_id)
	{
		return GetNameData(chara_id).File;
	}

	public void SetupAttr(string json)
	{
		attrTable = JsonUtility.FromJson<attrs>("{ \"info\": " + json + "}");
		setupAttr();
	}
	public bool SetupAttr(WebApiManager.ApiMaster.Response response)
	{
		if (response.m_chara_attr != null && response.m_chara_attr.Length > 0)
		{
			attrTable = new attrs();
			attrTable.info = response.m_chara_attr;
			setupAttr();
			return true;
		}
		return false;
	}

	void setupAttr()
	{
	}

	public CharacterAttr GetAttrData(int attr_id)
	{
		return Array.Find(attrTable.info, c => c.AttrId == attr_id);
	}

	public string GetCharacterAttrText(int attr_id)
	{
		return GetAttrData(attr_id).Text;
	}

	public void SetupExp(string json)
	{
		expTable = JsonUtility.FromJson<exp>("{ \"info\": " + json + "}");
		setupExp();
	}
	public bool SetupExp(WebApiManager.ApiMaster.Response response)
	{
		if (response.m_unit_level != null && response.m_unit_level.Length > 0)
		{
			expTable = new exp();
			expTable.info = response.m_unit_level;
			setupExp();
			return true;
		}
		return false;
	}

	void setupExp()
	{
		
	}

	public CharacterExp GetCharacterExpDataByLevel(int level)
	{
		return Array.Find(expTable.info, c => c.Level == level);
	}

	public CharacterExp GetCharacterExpDataByExp(ulong expval)
	{
		// Returns the first row, in table order, whose Next exceeds expval, so rows are expected
		// to ascend by Next. With Next 100 for level 1 and 250 for level 2, 120 exp gives level 2.
		// Exp at or past the last Next falls back to the final row.
		CharacterExp find = Array.Find(expTable.info, c => c.Next > expval);
		return find != null ? find : expTable.info[expTable.info.Length - 1];
	}

	public int GetCharacterFinalMaxLevel()
	{
		// The cap is the smaller of the exp table's last level and the global UnitLvMax setting.
		return Math.Min(expTable.info[expTable.info.Length - 1].Level, (int)ResourceManager.GlobalDatabase.GetGlobalSettings().UnitLvMax);
	}

	public int GetCharacterLevelByExp(ulong expval)
	{
		var find = GetCharacterExpDataByExp(expval);
		return find.Level;
	}

	public int GetCharacterNextMaxLevel(int currentMaxLevel)
	{
		// Scans upward from the next level for the first row with a non-zero Coin and returns that
		// row's level. If the rows run out first, currentMaxLevel comes back unchanged. Starting
		// from 0, with Coin first set on level 20, the result is 20.
		int checkLevel = currentMaxLevel + 1;
		while(true)
		{
			var find = GetCharacterExpDataByLevel(checkLevel);
			if (find == null)
			{
				break;
			}
			if (find.Coin != 0)
            {
				return find.Level;
            }
			checkLevel += 1;
		}
		return currentMaxLevel;
	}


	public float GetCharacterExpRate(ulong expval)
	{
		var find = GetCharacterExpDataByExp(expval);
		var nextval = find.Next;
		ulong prevval;
		int level = find.Level;
		// Gives the progress inside the current level. With Next 100 for level 1 and 250 for level
		// 2, 120 exp gives (120-100)/(250-100) ≈ 0.13. Level 1 counts from 0. The values are
		// ulong, so expval is expected not to be below the previous threshold.
		if (level > 1)
		{
			var prev = GetCharacterExpDataByLevel(level - 1);
			prevval = prev.Next;
		}
		else
		{
			prevval = 0;
		}
		return (float)(expval - prevval) / (float)(nextval - prevval);
	}

	public ulong GetCharacterExpRange(int level)
	{
		// Gives the width of a level's exp band: this level's Next minus the previous level's
		// Next, or minus 0 for level 1. The level row must exist, or find is null.
		var find = GetCharacterExpDataByLevel(level);
		var nextval = find.Next;
		ulong prevval;
		if (level > 1)
		{
			var prev = GetCharacterExpDataByLevel(level - 1);
			prevval = prev.Next;
		}
		else
		{
			prevval = 0;
		}
		return (nextval - prevval);
	}

	public void SetupTalkPattern(string json)
	{
		talkPattern = JsonUtility.FromJson<talkpattern>("{ \"info\": " + json + "}");
		setupTalkPattern();
	}

	void setupTalkPattern()
	{

	}

	/// <summary>
	/// Returns every talk pattern row at this level, or an empty array when none match.
	/// </summary>
	public CharacterTalkPattern[] GetTalkPattern(int level)
	{
		return Array.FindAll(talkPattern.info, c => c.Level == level);
	}

	public void SetupBondsTalk(string json)
	{
		bondsTalk = JsonUtility.FromJson<bondstalk>("{ \"info\": " + json + "}");
		setupBondsTalk();
	}

	void setupBondsTalk()
	{
	}

	public CharacterBondsTalk GetCharacterBondsTalkById(ulong unit_id)
	{
		return Array.Find(bondsTalk.info, c => c.Id == unit_id);
	}

	public int GetCharacterBondsTalkKindCount(ulong unit_id)
	{
		var find = GetCharacterBondsTalkById(unit_id);
		// An id with no row gives 0 kinds.
		return find != null ? find.Talk.Length : 0;
	}

	public CharacterTalk GetCharacterBondsTalk(ulong unit_id, int n)
	{
		CharacterBondsTalk find = GetCharacterBondsTalkById(unit_id);
		// n is used directly as an index, so it must be below GetCharacterBondsTalkKindCount.
		return find != null ? find.Talk[n] : null;
	}

	public CharacterTalk GetCharacterBondsTalk(ulong unit_id)
	{
		CharacterBondsTalk find = GetCharacterBondsTalkById(unit_id);
		// Picks one entry uniformly, since Random.Range with ints excludes Talk.Length. A missing
		// row or a missing Talk array gives null.
		return find != null && find.Talk != null ? find.Talk[UnityEngine.Random.Range(0, find.Talk.Length)] : null;
	}

	public void SetupPremiumTalkPattern(string json)
	{
		// The premium methods mirror the regular bonds talk methods, but they read the separately
		// loaded prmTalkPattern and prmBondsTalk tables.
		prmTalkPattern = JsonUtility.FromJson<talkpattern>("{ \"info\": " + json + "}");
		setupPremiumTalkPattern();
	}

	void setupPremiumTalkPattern()
	{

	}

	public CharacterTalkPattern[] GetPremiumTalkPattern(int level)
	{
		return Array.FindAll(prmTalkPattern.info, c => c.Level == level);
	}

	public void SetupPremiumBondsTalk(string json)
	{
		prmBondsTalk = JsonUtility.FromJson<bondstalk>("{ \"info\": " + json + "}");
		setupPremiumBondsTalk();
	}

	void setupPremiumBondsTalk()
	{
	}

	public CharacterBondsTalk GetPremiumBondsTalkById(ulong unit_id)
	{
		return Array.Find(prmBondsTalk.info, c => c.Id == unit_id);
	}

	public int GetPremiumBondsTalkKindCount(ulong unit_id)
	{
		var find = GetPremiumBondsTalkById(unit_id);
		return find != null ? find.Talk.Length : 0;
	}

	public CharacterTalk GetPremiumBondsTalk(ulong unit_id, int n)
	{
		CharacterBondsTalk find = GetPremiumBondsTalkById(unit_id);
		return find != null ? find.Talk[n] : null;
	}

	public CharacterTalk GetPremiumBondsTalk(ulong unit_id)
	{
		CharacterBondsTalk find = GetPremiumBondsTalkById(unit_id);
		return find != null && find.Talk != null ? find.Talk[UnityEngine.Random.Range(0, find.Talk.Length)] : null;
	}

	public void SetupBattleTalk(string json)
	{
		battleTalk = JsonUtility.FromJson<battletalk>("{ \"info\": " + json + "}");
	}

	public CharacterBattleTalk GetCharacterBattleTalkById(ulong unit_id)
	{
		return Array.Find(battleTalk.info, c => c.Id == unit_id);
	}

	public int GetCharacterBattleTalkKindCount(ulong unit_id)
	{
		var find = GetCharacterBattleTalkById(unit_id);
		return find != null ? find.Talk.Length : 0;
	}

	public CharacterTalk GetCharacterBattleTalk(ulong unit_id, EBattleTalkType type)
	{
		CharacterBattleTalk find = GetCharacterBattleTalkById(unit_id);
		if (find == null || find.Talk == null)
        {
			return null;
        }
		// The enum's integer value is the index into Talk, so a row stores one line per
		// EBattleTalkType in enum order. Types past the end of the array give null.
		int index = (int)type;
		if (index >= find.Talk.Length)
        {
			return null;
        }
		return find.Talk[(int)index];
	}

	public List<CharacterTalk> GetCharacterWinTalkList(ulong unit_id)
	{
		List<CharacterTalk> list = new List<CharacterTalk>();

		for (int i = 0; i < winList.Length; i++)
		{
			var talk = GetCharacterBattleTalk(unit_id, winList[i]);
			// Only entries with non-empty Text are kept, so the list holds 0, 1 or 2 talks.
			if (talk != null && !string.IsNullOrEmpty(talk.Text))
			{
				list.Add(talk);
			}
		}
		return list;
	}

	public void SetupEnemyBattleTalk(string json)
	{
		enemyTalk = JsonUtility.FromJson<enemytalk>("{ \"info\": " + json + "}");
	}

	public EnemyBattleTalk GetEnemyBattleTalkById(ulong unit_id)
	{
		return Array.Find(enemyTalk.info, c => c.EnemyId == unit_id);
	}

	public int GetEnemyBattleTalkKindCount(ulong unit_id)
	{
		var find = GetEnemyBattleTalkById(unit_id);
		return find != null ? find.Talk.Length : 0;
	}

	public CharacterTalk GetEnemyBattleTalk(ulong unit_id, EEnemyBattleTalkType type)
	{
		EnemyBattleTalk find = GetEnemyBattleTalkById(unit_id);
		if (find == null || find.Talk == null)
		{
			return null;
		}
		// Uses the same enum-as-index rule, here with EEnemyBattleTalkType.
		int index = (int)type;
		if (index >= find.Talk.Length)
		{
			return null;
		}
		return find.Talk[(int)index];
	}

	public void SetupEnemy(string json)
	{
		enemyTable = JsonUtility.FromJson<enemy>("{ \"info\": " + json + "}");
		setupEnemy();
	}
	public bool SetupEnemy(WebApiManager.ApiMaster.Response response)
	{
		if (response.m_enemy != null && response.m_enemy.Length > 0)
		{
			enemyTable = new enemy();
			enemyTable.info = response.m_enemy;
			setupEnemy();
			return true;
		}
		return false;
	}
	void setupEnemy()
	{
	}

	public EnemyData GetEnemyData(ulong unit_id)
	{
		return Array.Find(enemyTable.info, c => c.EnemyId == unit_id);
	}

	/// <summary>
	/// 該当レベルの敵リストを取得
	/// </summary>
	public EnemyData[] GetEnemyList(int level)
	{
		// level is matched against the integer value of EnemyDifficultyType. Enemies that the
		// global settings mark as tutorial enemies are left out, and the settings are fetched
		// again for every row.
		return Array.FindAll(enemyTable.info, c => (level == (int)c.EnemyDifficultyType) && !ResourceManager.GlobalDatabase.GetGlobalSettings().IsTutorialEnemy(c.EnemyId));
	}

	public EnemyData[] DebugGetEnemyList()
    {
		// Returns the stored array itself, not a filtered result.
		return enemyTable.info;
	}

	public void SetupEnemyHP(string json)
	{
		enemyHPTable = JsonUtility.FromJson<enemyHP>("{ \"info\": " + json + "}");
	}

	public bool SetupEnemyHP(WebApiManager.ApiMaster.Response response)
	{
		if (response.m_enemy_level != null && response.m_enemy_level.Length > 0)
		{
			enemyHPTable = new enemyHP();
			enemyHPTable.info = response.m_enemy_level;
			return true;
		}
		return false;
	}

	public ulong GetEnemyHPData(int level)
    {
		// Indexes the table by position rather than searching EnemyLevel, so level is a zero-based
		// position in the loaded array and must be below its length.
		return enemyHPTable.info[level].Hp;
	}

	public int GetMaxEnemyLevel()
    {
		// Reads the last row's EnemyLevel, so the rows are expected in ascending level order and
		// the table must not be empty.
		return enemyHPTable.info[enemyHPTable.info.Length - 1].EnemyLevel;
	}

	public void SetupSkills(string json)
	{
		skillTable = JsonUtility.FromJson<skills>("{ \"info\": " + json + "}");
	}
	public bool SetupSkills(WebApiManager.ApiMaster.Response response)
	{
		if (response.m_skill_set != null && response.m_skill_set.Length > 0)
		{
			skillTable = new skills();
			skillTable.info = response.m_skill_set;
			return true;
		}
		return false;
	}

	public SkillSet GetSkill(int skillId)
    {
		return Array.Find(skillTable.info, c => c.SkillSetId == skillId);
	}

	public void AssignSkills()
    {
		// Runs both loaders on every unit row, in table order; the unit table must already be set.
		for (int i = 0; i < unitTable.info.Length; i++)
		{
			unitTable.info[i].LoadSkillSet();
			unitTable.info[i].LoadLeaderSkillSet();
		}
    }

	public void SetupLeaderSkills(string json)
	{
		leaderSkillTable = JsonUtility.FromJson<leaderSkills>("{ \"info\": " + json + "}");
	}

	public bool SetupLeaderSkills(WebApiManager.ApiMaster.Response response)
	{
		if (response.m_leader_skill_set != null && response.m_leader_skill_set.Length > 0)
		{
			leaderSkillTable = new leaderSkills();
			leaderSkillTable.info = response.m_leader_skill_set;
			return true;
		}
		return false;
	}

	public LeaderSkillSet GetLeaderSkill(int skillId)
	{
		return Array.Find(leaderSkillTable.info, c => c.LeaderSkillSetId == skillId);
	}

	public void SetupPieces(string json)
	{
		pieceTable = JsonUtility.FromJson<pieces>("{ \"info\": " + json + "}");
	}

	public bool SetupPieces(WebApiManager.ApiMaster.Response response)
	{
		if (response.m_piece_type != null && response.m_piece_type.Length > 0)
		{
			pieceTable = new pieces();
			pieceTable.info = response.m_piece_type;
			return true;
		}
		return false;
	}

	public PieceTypeData GetPiece(int pieceId)
    {
		return Array.Find(pieceTable.info, c => c.PieceTypeId == pieceId);
	}

	public void SetupSkillExp(string json)
	{
		skillExpTable = JsonUtility.FromJson<skillExp>("{ \"info\": " + json + "}");
	}

	public bool SetupSkillExp(WebApiManager.ApiMaster.Response response)
	{
		if (response.m_skill_level != null && response.m_skill_level.Length > 0)
		{
			skillExpTable = new skillExp();
			skillExpTable.info = response.m_skill_level;
			return true;
		}
		return false;
	}

	public int GetSkillLevel(int tableId, int exp)
	{
		// ExpForNextLevel[i] is the total exp needed to leave level i+1. With [10, 30, 60], 25 exp
		// stops at i = 1 and gives level 2, while 60 or more passes every threshold and gives
		// MaxLevel. An unknown table id counts as level 1.
		SkillExpTable find = Array.Find(skillExpTable.info, c => c.SkillLevelId == tableId);
		if (find == null)
        {
			return 1;
        }
		for (int i = 0; i < find.ExpForNextLevel.Length; i++)
        {
			if (exp < find.ExpForNextLevel[i])
            {
				return i + 1;
            }
        }
		return find.MaxLevel;
	}

	public int GetSkillMaxLevel(int tableId)
	{
		SkillExpTable find = Array.Find(skillExpTable.info, c => c.SkillLevelId == tableId);
		return find == null ? 1 : find.MaxLevel;
	}

	public int GetSkillExpForLevel(int tableId, int level)
	{
		SkillExpTable find = Array.Find(skillExpTable.info, c => c.SkillLevelId == tableId);
		if (find == null)
        {
			return 0;
        }
		// Level 0, MaxLevel and anything above give 0. Callers therefore get a zero start for
		// level 1 and a zero end at the cap; any other level returns the threshold for leaving it.
		if (level <= 0 || level >= find.MaxLevel)
        {
			return 0;
        }
		return find.ExpForNextLevel[level - 1];
	}

	public float GetCharacterSkillExpRate(int tableId, int expval)
	{
		// With [10, 30, 60], MaxLevel 4 and 25 exp: level is 2, begin is 10, earned is 15, the
		// range is 30-10 = 20, and the rate is 0.75. At MaxLevel the end lookup returns 0, the
		// range is not positive, and the rate is 0.
		int level = GetSkillLevel(tableId, expval);
		int currentBeginExp = GetSkillExpForLevel(tableId, level - 1);
		int earnedExp = expval - currentBeginExp;
		int currentLevelExpRange = GetSkillExpForLevel(tableId, level) - currentBeginExp;

		return currentLevelExpRange > 0 ? (float)earnedExp / (float)currentLevelExpRange : 0;
	}
	
	public int GetSkillExpRange(int tableId, int level)
	{
		// Gives a level's band width: its leaving threshold minus the previous one, with level 1
		// starting at 0. With [10, 30, 60], level 2 gives 30-10 = 20.
		var prevval = GetSkillExpForLevel(tableId, level);
		int currentBeginExp;
		if (level > 1)
		{
			currentBeginExp = GetSkillExpForLevel(tableId, level - 1);
		}
		else
		{
			currentBeginExp = 0;
		}
		return (prevval - currentBeginExp);
	}

	public void SetCharacterData(AppSettings.Characters characters)
	{
		// Copies saved progress onto matching units and skips ids that are not in the unit table.
		// Exp is set before Level because Level is derived from it. A saved MaxLevel of 0 is
		// replaced by the first Coin-bearing level from GetCharacterNextMaxLevel(0). The exp and
		// skill-exp tables must already be loaded.
		for (int i = 0; i < characters.list.Length; i++)
        {
			var unit = GetUnitData(characters.list[i].Id);
			if (unit != null)
            {
				unit.variant.Exp = characters.list[i].Exp;
				unit.variant.Level = GetCharacterLevelByExp(unit.variant.Exp);
				unit.variant.MaxLevel = characters.list[i].MaxLevel;
				if (unit.variant.MaxLevel == 0)
                {
					unit.variant.MaxLevel = GetCharacterNextMaxLevel(unit.variant.MaxLevel);
                }
				unit.variant.SkillExp = characters.list[i].SkillExp;
				unit.variant.SkillLevel = GetSkillLevel(unit.SkillLevelId, unit.variant.SkillExp);
				unit.variant.SkillMaxLevel = GetSkillMaxLevel(unit.SkillLevelId);
            }
        }
    }
}
