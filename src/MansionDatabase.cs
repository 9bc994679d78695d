using System;
using UnityEngine;

/// <summary>
/// Mansion level table: the exp each level runs up to (Next), its bonuses and the room it unlocks
/// </summary>
public class MansionDatabase
{
	[Serializable]
	public class mansionexp
	{
		public MansionExp[] info;
	}

	private mansionexp expTable;

	public void SetupExp(string json)
	{
		expTable = JsonUtility.FromJson<mansionexp>("{ \"info\": " + json + "}");
	}

	public bool SetupExp(WebApiManager.ApiMaster.Response response)
	{
		if (response.m_mansion_level != null && response.m_mansion_level.Length > 0)
		{
			expTable = new mansionexp();
			expTable.info = response.m_mansion_level;
			return true;
		}
		return false;
	}

	public MansionExp[] GetMansionExpTable()
	{
		return expTable.info;
	}

	public MansionExp GetMansionExpDataByLevel(int level)
	{
		return Array.Find(expTable.info, c => c.Level == level);
	}

	public MansionExp GetMansionExpDataByRoomId(int room_no)
	{
		return Array.Find(expTable.info, c => c.RoomNo == room_no);
	}

	/// <summary>
	/// The level row the exp falls in: the first whose Next is above it, else the last
	/// </summary>
	private int getIndexByExp(ulong exp)
	{
		int index = Array.FindIndex(expTable.info, c => exp < c.Next);
		return (index >= 0) ? index : expTable.info.Length - 1;
	}

	public int GetMansionLevelByExp(ulong exp)
	{
		return expTable.info[getIndexByExp(exp)].Level;
	}

	public ulong GetMansionNextByExp(ulong exp)
	{
		return expTable.info[getIndexByExp(exp)].Next;
	}

	/// <summary>
	/// Progress (0..1) of the exp through its level
	/// </summary>
	public float GetMansionExpRate(ulong exp)
	{
		int index = getIndexByExp(exp);
		ulong prev = (index > 0) ? expTable.info[index - 1].Next : 0;
		ulong next = expTable.info[index].Next;
		if (exp >= next || next <= prev)
		{
			return 1f;
		}
		return (float)(exp - prev) / (next - prev);
	}
}
