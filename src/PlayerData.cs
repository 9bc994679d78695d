using System;
using System.Collections.Generic;

/// <summary>
/// The player's values while the game runs: wallet, tickets, stamina, team, boosts and the battle in hand.
/// Built from AppSettings.Player and written back to it by AppSettings.Player.SetData.
/// </summary>
public class PlayerData
{
	private const int StaminaMax = 5;
	private const int TeamSize = 6;

	public string Name { get; private set; }
	public string Greetings { get; private set; }
	public ulong Exp { get; private set; }
	public int Coins { get; private set; }
	public int Diamonds { get; private set; }			// free diamonds
	public int PaidDiamonds { get; private set; }
	public int TotalDiamonds { get { return Diamonds + PaidDiamonds; } }
	public int ShoppingPoint { get; private set; }
	public int GoldTicket { get; private set; }
	public int SilverTicket { get; private set; }
	public int SkillTicket { get; private set; }
	public int LevelTicket { get; private set; }
	public int BondsTicket { get; private set; }
	public int BoostTicket1 { get; private set; }
	public int BoostTicket2 { get; private set; }
	public int BoostTicket3 { get; private set; }
	public int BoostTicket4 { get; private set; }
	public int Bene { get; private set; }
	public ulong HighestScore { get; private set; }
	public int TutorialProgress { get; private set; }
	public bool TutorialGashadecideFlag { get; private set; }
	public ulong FavoriteCharaID { get; private set; }

	public int Stamina { get; private set; }
	public DateTime StaminaTimer { get; private set; }	// start of the recovery under way

	public ulong LeaderCharaID { get; private set; }
	public ulong SubCharaID { get; private set; }
	public ulong[] UseCharaIDs { get; private set; }	// leader, sub, then the other charas

	// boost item use per slot: 0 off, 1 coin, 2 ticket, 3 diamond (BattlePrepareItem.ConsumeStat)
	public int BoostStat1 { get; private set; }
	public int BoostStat2 { get; private set; }
	public int BoostStat3 { get; private set; }
	public int BoostStat4 { get; private set; }
	public bool BoostItem1 { get { return BoostStat1 > 0; } }
	public bool BoostItem2 { get { return BoostStat2 > 0; } }

	public ulong EnemyID { get; private set; }
	public int EnemyLevel { get; private set; }
	public BattleResultData LastBattleResult { get; private set; }

	public PlayerData()
	{
		UseCharaIDs = new ulong[TeamSize];
		StaminaTimer = DateTime.Now;
	}

	public void SetPlayerData(AppSettings.Player player)
	{
		Name = player.Name;
		Greetings = player.Greetings;
		Exp = player.Exp;
		Coins = player.Coins;
		Diamonds = player.Diamonds;
		PaidDiamonds = player.PaidDiamonds;
		ShoppingPoint = player.ShoppingPoint;
		GoldTicket = player.GoldTicket;
		SilverTicket = player.SilverTicket;
		SkillTicket = player.SkillTicket;
		LevelTicket = player.LevelTicket;
		BondsTicket = player.BondsTicket;
		BoostTicket1 = player.BoostTicket1;
		BoostTicket2 = player.BoostTicket2;
		BoostTicket3 = player.BoostTicket3;
		BoostTicket4 = player.BoostTicket4;
		Bene = player.Bene;
		HighestScore = player.HighestScore;
		TutorialProgress = player.TutorialProgress;
		TutorialGashadecideFlag = player.TutorialGashadecideFlag;
		FavoriteCharaID = player.FavoriteCharaID;
		Stamina = player.Stamina;
		StaminaTimer = (player.StaminaTimer != 0) ? DateTime.FromBinary(player.StaminaTimer) : DateTime.Now;
	}

	public void SetBattleData(AppSettings.Player player)
	{
		SetLeaderCharaID(player.LeaderCharaID);
		SetSubCharaID(player.SubCharaID);
		SetBoost(new int[4]);
	}

	#region wallet and tickets

	public void AddCoins(int num)
	{
		Coins += num;
	}

	/// <summary>
	/// Adds free diamonds; a negative amount spends free diamonds first, then paid ones
	/// </summary>
	public void AddDiamonds(int num)
	{
		if (num >= 0)
		{
			Diamonds += num;
			return;
		}
		int free = Math.Min(Diamonds, -num);
		Diamonds -= free;
		PaidDiamonds -= -num - free;
	}

	public void AddShoppingPoint(int num)
	{
		ShoppingPoint += num;
	}

	public void AddBoostTicket1(int num) { BoostTicket1 += num; }
	public void AddBoostTicket2(int num) { BoostTicket2 += num; }
	public void AddBoostTicket3(int num) { BoostTicket3 += num; }
	public void AddBoostTicket4(int num) { BoostTicket4 += num; }

	#endregion

	#region stamina

	private int StaminaRecoveryTime { get { return ResourceManager.GlobalDatabase.GetGlobalSettings().StaminaRecoveryTime; } }

	/// <summary>
	/// Seconds until the next point of stamina (0 when full)
	/// </summary>
	public double StaminaNextRecoveryTime
	{
		get
		{
			if (Stamina >= StaminaMax)
			{
				return 0;
			}
			return Math.Max(0, StaminaRecoveryTime - (DateTime.Now - StaminaTimer).TotalSeconds);
		}
	}

	/// <summary>
	/// Seconds until stamina is full (0 when full)
	/// </summary>
	public double StaminaMaxRecoveryTime
	{
		get
		{
			if (Stamina >= StaminaMax)
			{
				return 0;
			}
			return StaminaNextRecoveryTime + (double)(StaminaMax - Stamina - 1) * StaminaRecoveryTime;
		}
	}

	/// <summary>
	/// Recovers the stamina the time passed has earned, up to the maximum
	/// </summary>
	public void TickStaminaTimer()
	{
		if (Stamina >= StaminaMax)
		{
			return;
		}
		int recovery = StaminaRecoveryTime;
		int count = (int)((DateTime.Now - StaminaTimer).TotalSeconds / recovery);
		if (count > 0)
		{
			Stamina = Math.Min(StaminaMax, Stamina + count);
			StaminaTimer = StaminaTimer.AddSeconds((double)count * recovery);
		}
	}

	/// <summary>
	/// Sets stamina; dropping below the maximum starts the recovery timer
	/// </summary>
	public void SetStamina(int stamina)
	{
		if (Stamina >= StaminaMax && stamina < StaminaMax)
		{
			StaminaTimer = DateTime.Now;
		}
		Stamina = stamina;
	}

	public void AddStamina(int num)
	{
		SetStamina(Stamina + num);
	}

	#endregion

	#region team and battle

	public void SetLeaderCharaID(ulong unit_id)
	{
		LeaderCharaID = unit_id;
		UseCharaIDs[0] = unit_id;
	}

	public void SetSubCharaID(ulong unit_id)
	{
		SubCharaID = unit_id;
		UseCharaIDs[1] = unit_id;
	}

	/// <summary>
	/// Fills the team's other slots with joinable units of characters other than the leader's and the sub's
	/// </summary>
	public void PopulateOtherCharas()
	{
		List<ulong> candidates = new List<ulong>();
		foreach (UnitInfo unit in ResourceManager.CharacterDatabase.GetJoinableUnitList())
		{
			ulong chara = unit.Id / 10000;
			if (chara != LeaderCharaID / 10000 && chara != SubCharaID / 10000 && !candidates.Exists(c => c / 10000 == chara))
			{
				candidates.Add(unit.Id);
			}
		}
		for (int i = 2; i < UseCharaIDs.Length; i++)
		{
			if (candidates.Count > 0)
			{
				int index = UnityEngine.Random.Range(0, candidates.Count);
				UseCharaIDs[i] = candidates[index];
				candidates.RemoveAt(index);
			}
			else
			{
				UseCharaIDs[i] = UseCharaIDs[i % 2];
			}
		}
	}

	public void SetBoost(int[] stats)
	{
		BoostStat1 = stats[0];
		BoostStat2 = stats[1];
		BoostStat3 = stats[2];
		BoostStat4 = stats[3];
	}

	public void SetEnemyID(ulong enemy_id)
	{
		EnemyID = enemy_id;
	}

	public void SetEnemyLevel(int level)
	{
		EnemyLevel = level;
	}

	public void SetBattleResult(BattleResultData result)
	{
		LastBattleResult = result;
	}

	#endregion

	#region attack power

	private BonusUnitInfo CurrentBonusUnit
	{
		get
		{
			StoryCardInfo card = ResourceManager.StoryCardDatabase.GetCurrentCard();
			return (card != null) ? ResourceManager.StoryCardDatabase.GetBonusUnit(card.Id) : null;
		}
	}

	public bool IsBonusChara(ulong unit_id)
	{
		BonusUnitInfo bonus = CurrentBonusUnit;
		return bonus != null && Array.IndexOf(bonus.UnitId, unit_id) >= 0;
	}

	/// <summary>
	/// Attack power of a unit with the current story card's bonus (percent) on it
	/// </summary>
	public ulong GetOtherCharaPowerForUI(ulong unit_id)
	{
		ulong power = ResourceManager.CharacterDatabase.GetUnitData(unit_id).AttackPower;
		BonusUnitInfo bonus = CurrentBonusUnit;
		if (bonus != null)
		{
			power += power * (ulong)Math.Max(0, bonus.GetUnitBonus(unit_id)) / 100;
		}
		return power;
	}

	/// <summary>
	/// The mansion level's attack bonus in percent
	/// </summary>
	public int GetMansionBuffPercent()
	{
		MansionExp exp = ResourceManager.MansionDatabase.GetMansionExpDataByLevel(AppClient.GetMansionLevel());
		return (exp != null) ? exp.PowerBonus : 0;
	}

	/// <summary>
	/// Attack power of the leader and the sub (and of the others), with the card's bonus (and the mansion's)
	/// </summary>
	public ulong CalculateCharaAtkPower(bool withOtherCharas, bool withMansionBuff)
	{
		int count = withOtherCharas ? UseCharaIDs.Length : 2;
		ulong power = 0;
		for (int i = 0; i < count; i++)
		{
			if (UseCharaIDs[i] != 0)
			{
				power += GetOtherCharaPowerForUI(UseCharaIDs[i]);
			}
		}
		if (withMansionBuff)
		{
			power += power * (ulong)Math.Max(0, GetMansionBuffPercent()) / 100;
		}
		return power;
	}

	#endregion
}
