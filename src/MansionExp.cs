/*
 * Holds one mansion level's data fields for serialization, with Level as a read-only alias for
 * MansionLevel.
 */
using System;
using UnityEngine;

[Serializable]
public class MansionExp
{
	public int MansionLevel;
	public ulong Next;

	public int Coin;
	public int PowerBonus;
	public int RoomNo;
	public int PRMRoomNo;
	public int Reward1;
	public int Reward2;
	public int Reward3;
	public int TalkCoin;
	public ulong TalkExp;
	public int PRMTalkCoin;
	public ulong PRMTalkExp;
	public int EventCount;
	public int EventCountMax;

	public int Level{
		get	{return MansionLevel;}
	}
}
