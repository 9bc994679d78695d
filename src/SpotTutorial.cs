/*
 * Records which help dialogs have been shown, as one bit per Id in a serializable 32-bit mask.
 * Check reads a bit and Set ORs one in. OpenDialog always shows the help dialog for the Id; only
 * the first time for that Id does it set the bit and send the whole mask through WebApiManager.
 * The named Check/Open pairs only forward to these with a fixed Id, and two of the Open calls pass
 * false for use_image.
 */
using System;
using UnityEngine;
using UI.Home;

[Serializable]
public class SpotTutorial
{
	/// <summary>
	/// Each value is used as a bit index into flags, so reordering the members would change what
	/// saved masks mean. A uint holds 32 bits, and C# masks a uint shift count to its low five
	/// bits, so an Id of 32 would reuse bit 0.
	/// </summary>
	public enum Id
	{
		CharacterDetail,
		MansionRoom,
		RoomDeco,
		RoomCharaSellect,
		Shop,
		Challenge,
		MissionSelect,
		MissionCardSellect,
		BattlePreparation,
		FollowList,
		StrongEnemy,
		ScoreAttack,
		PremiumRoom,
		PremiumShop,
		PremiumRoomDeco,
		BingoCard,
	}

	/// <summary>
	/// Bit n is set once the dialog for Id n has been opened. For example, CharacterDetail is bit 0
	/// (value 1) and Shop is bit 4 (value 16).
	/// </summary>
	public uint flags;

	public bool Check(Id id)
	{
		// Worked example: Check(Id.Shop) tests 1U << 4 = 16 against flags.
		return (flags & (1U << (int)id)) != 0;
	}

	public void Set(Id id)
	{
		flags |= (1U << (int)id);
	}

	public void OpenDialog(Id id, Transform parent, bool use_image = true)
	{
		// The dialog key is "SpotTutorial" plus the enum member name, e.g. "SpotTutorialShop". It
		// opens whether or not the bit is already set.
		HomeScene.Instance.OpenHelpDialog("SpotTutorial" + id, parent, use_image);
		// Later opens of the same Id skip the flag update and the API call.
		if (!Check(id))
		{
			Set(id);
			// The full mask is sent, not just the bit that was added.
			WebApiManager.StartApiTutorialSpot(flags);
		}
	}

	public bool CheckCharacterDetail()
	{
		return Check(Id.CharacterDetail);
	}

	public void OpenCharacterDetail(Transform parent)
	{
		OpenDialog(Id.CharacterDetail, parent);
	}

	public bool CheckMansionRoom()
	{
		return Check(Id.MansionRoom);
	}

	public void OpenMansionRoom(Transform parent)
	{
		OpenDialog(Id.MansionRoom, parent);
	}

	public bool CheckRoomDeco()
	{
		return Check(Id.RoomDeco);
	}

	public void OpenRoomDeco(Transform parent)
	{
		OpenDialog(Id.RoomDeco, parent);
	}

	public bool CheckRoomCharaSellect()
	{
		return Check(Id.RoomCharaSellect);
	}

	public void OpenRoomCharaSellect(Transform parent)
	{
		// This one and OpenChallenge pass use_image = false.
		OpenDialog(Id.RoomCharaSellect, parent, false);
	}

	public bool CheckShop()
	{
		return Check(Id.Shop);
	}

	public void OpenShop(Transform parent)
	{
		OpenDialog(Id.Shop, parent);
	}

	public bool CheckChallenge()
	{
		return Check(Id.Challenge);
	}

	public void OpenChallenge(Transform parent)
	{
		OpenDialog(Id.Challenge, parent, false);
	}

	public bool CheckMissionSelect()
	{
		return Check(Id.MissionSelect);
	}

	public void OpenMissionSelect(Transform parent)
	{
		OpenDialog(Id.MissionSelect, parent);
	}

	public bool CheckMissionCardSellect()
	{
		return Check(Id.MissionCardSellect);
	}

	public void OpenMissionCardSellect(Transform parent)
	{
		OpenDialog(Id.MissionCardSellect, parent);
	}

	public bool CheckBattlePreparation()
	{
		return Check(Id.BattlePreparation);
	}

	public void OpenBattlePreparation(Transform parent)
	{
		OpenDialog(Id.BattlePreparation, parent);
	}

	public bool CheckFollowList()
	{
		return Check(Id.FollowList);
	}

	public void OpenFollowList(Transform parent)
	{
		OpenDialog(Id.FollowList, parent);
	}

	public bool CheckStrongEnemy()
	{
		return Check(Id.StrongEnemy);
	}

	public void OpenStrongEnemy(Transform parent)
	{
		OpenDialog(Id.StrongEnemy, parent);
	}

	public bool CheckScoreAttack()
	{
		return Check(Id.ScoreAttack);
	}

	public void OpenScoreAttack(Transform parent)
	{
		OpenDialog(Id.ScoreAttack, parent);
	}

	public bool CheckPremiumRoom()
	{
		return Check(Id.PremiumRoom);
	}

	public void OpenPremiumRoom(Transform parent)
	{
		OpenDialog(Id.PremiumRoom, parent);
	}

	public bool CheckPremiumShop()
	{
		return Check(Id.PremiumShop);
	}

	public void OpenPremiumShop(Transform parent)
	{
		OpenDialog(Id.PremiumShop, parent);
	}

	public bool CheckPremiumRoomDeco()
	{
		return Check(Id.PremiumRoomDeco);
	}

	public void OpenPremiumRoomDeco(Transform parent)
	{
		OpenDialog(Id.PremiumRoomDeco, parent);
	}

	public bool CheckBingoCard()
	{
		return Check(Id.BingoCard);
	}

	public void OpenBingoCard(Transform parent)
	{
		OpenDialog(Id.BingoCard, parent);
	}
}
