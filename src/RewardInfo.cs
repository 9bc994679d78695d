using System;

/// <summary>
/// Reward master row (m_reward / m_reward_management)
/// </summary>
[Serializable]
public class RewardInfo
{
	public int RewardId;				// reward id (m_reward)
	public int RewardManagementId;		// reward management id (m_reward_management)
	public RewardTypeId RewardType;		// kind of reward
	public ulong MiscId;				// unit/item/ticket/box id for the kind
	public int Num;						// amount

	public int Id { get { return RewardId; } }
	public int ManagementId { get { return RewardManagementId; } }
	public string Name { get { return ResourceManager.RewardDatabase.GetRewardName(RewardType, MiscId); } }
}
