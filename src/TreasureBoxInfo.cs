/*
 * Copies one treasure box master row into a serializable record and casts the numeric id to
 * TreasureBoxId. The reward array is shared with the source row, not copied.
 */
using System;

/// <summary>
/// Treasure box master row
/// </summary>
[Serializable]
public class TreasureBoxInfo
{
	public TreasureBoxId Id;
	public string Name;
	public int sort_no;
	public WebApiManager.TreasureBoxReward[] reward;

	public TreasureBoxInfo(WebApiManager.M_TreasureBox m_treasure_box)
	{
		this.Id = (TreasureBoxId)m_treasure_box.treasure_box_id;
		this.Name = m_treasure_box.treasure_box_name;
		this.sort_no = m_treasure_box.sort_no;
		this.reward = m_treasure_box.reward;
	}
}
