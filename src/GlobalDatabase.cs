/*
 * Holds game-wide settings that GlobalDatabase loads either from a JSON array or from an API
 * master response, normalizes and hands out as the first entry. Timing, boost and charge values
 * are stored as integers in hundredths and exposed as float properties divided by 100. Both
 * SetupList overloads replace the stored settings and then run the shared normalization pass, so
 * GetGlobalSettings is only usable after one of them has succeeded.
 */
using System;
using UnityEngine;

[Serializable]
public class GlobalSettings
{
	public uint MansionLvMax;
	public uint UnitLvMax;
	public int StaminaRecoveryTime;

	public int GuestResetTime;

	public int Expand2FLevel;
	public int Expand3FLevel;

	public int BattleTime;
	public int BattleBoostTime;
	public int BattleOverKillCutOffTime;
	public int Boost1Price;
	public int Boost2Price;
	public int Boost3Price;
	public int Boost4Price;
	public int Boost1PriceDia;
	public int Boost2PriceDia;
	public int Boost3PriceDia;
	public int Boost4PriceDia;

	public int[] Price;

	/// <summary>
	/// Values are stored in hundredths: a BattleTime of 6000 yields 60.0f, and the other f-prefixed
	/// properties use the same scaling.
	/// </summary>
	public float fBattleTime {get{return this.BattleTime/100.0f;}}
	public float fBattleBoostTime { get { return this.BattleBoostTime / 100.0f; } }
	public float fBattleOverKillCutOffTime {get{return this.BattleOverKillCutOffTime/100.0f;}}

	/// <summary>
	/// Packs the eight boost prices into Price, the four plain prices at indexes 0 to 3 and the
	/// four Dia prices at 4 to 7; an existing Price array is left as is, so repeat calls do
	/// nothing.
	/// </summary>
	public void ConvertPrice()
	{
		if(this.Price == null)
		{
			this.Price = new int[8];
			this.Price[0] = this.Boost1Price;
			this.Price[1] = this.Boost2Price;
			this.Price[2] = this.Boost3Price;
			this.Price[3] = this.Boost4Price;
			this.Price[4] = this.Boost1PriceDia;
			this.Price[5] = this.Boost2PriceDia;
			this.Price[6] = this.Boost3PriceDia;
			this.Price[7] = this.Boost4PriceDia;
		}
	}

	public int ScoreBoost;
	public int CoinBoost;

	public int BasePoints;
	public int PointBonus;

	public int LevelTicketExp;
	public int SkillExp;

	public int SkillTicketExp;
	public int LimitedSkillTicketExp;

	public int StaminaRecoveryPrice;
	public int StaminaRecoveryAmount;

	public int StandardBombPieceId;

	public ulong TutorialEnemy1Id;
	public ulong TutorialEnemy2Id;
	public ulong TutorialEnemy3Id;

	public int SkillChargeMain;
	public int SkillChargeOther;

	public float fScoreBoost {get{return this.ScoreBoost/100.0f;}}
	public float fCoinBoost {get{return this.CoinBoost/100.0f;}}
	public float fPointBonus {get{return this.PointBonus/100.0f;}}

	public bool IsTutorialEnemy( ulong id )
	{
		return ( id == TutorialEnemy1Id )
			|| ( id == TutorialEnemy2Id )
			|| ( id == TutorialEnemy3Id );
	}

	public float fSkillChargeMain { get { return this.SkillChargeMain / 100.0f; } }
	public float fSkillChargeOther { get { return this.SkillChargeOther / 100.0f; } }

	public int FollowCountMax;
	public int FollowerCountMax;
	public int GashaSkillMaxRewardId;
	public int LoseExpCoefficient;
	public int LeaderCharaExpMultiplier;
	public int SubCharaExpMultiplier;
	public int OtherCharaExpMultiplier;
}

public class GlobalDatabase
{
#pragma warning disable 0649
	[Serializable]
	public class settings
	{
		public GlobalSettings[] info;
	}
#pragma warning restore 0649
	private GlobalDatabase.settings settingsData;

	public void SetupList(string json)
	{
		// JsonUtility cannot parse a top-level array, so the raw array is wrapped as the info
		// field of an object.
		this.settingsData = JsonUtility.FromJson<GlobalDatabase.settings>("{ \"info\": " + json + "}");
		setupList();
	}

	public bool SetupList(WebApiManager.ApiMaster.Response response)
	{
		// When the response carries no settings, the method returns false and keeps whatever was
		// loaded before.
		if(response.m_global_setting != null)
		{
			this.settingsData = new GlobalDatabase.settings();
			this.settingsData.info = new GlobalSettings[1];
			this.settingsData.info[0] = response.m_global_setting;
			
			setupList();
			return true;
		}
		return false;
	}

	public bool SetupExp(WebApiManager.ApiMaster.Response response)
	{
		return false;
	}
	
	private void setupList()
	{
		for( int i = 0; i < this.settingsData.info.Length; ++i )
		{
			this.settingsData.info[ i ].ConvertPrice();
			// Zero is treated as unset: the price falls back to 1 and the recovery amount to 5.
			if( this.settingsData.info[ i ].StaminaRecoveryPrice == 0 )	this.settingsData.info[ i ].StaminaRecoveryPrice = 1;
			if( this.settingsData.info[ i ].StaminaRecoveryAmount == 0 ) this.settingsData.info[ i ].StaminaRecoveryAmount = 5;
		}
	}

	public GlobalSettings GetGlobalSettings()
	{
		// １個しかないので無条件に返します。
		return this.settingsData.info[0];
	}
}
