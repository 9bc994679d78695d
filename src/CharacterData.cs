/*
 * Defines the serializable records for character master data and per-player character state, some
 * read from JSON tables and some built from WebApiManager records. Unit ids are turned into
 * character ids by integer division by CharacterId.CARRY, which drops the last four digits: unit
 * id 30010001 gives 3001. CharacterItem and CharacterRoom offer several Set overloads so the same
 * record can be refilled from plain ids, lists or API rows.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Mansion3d;

//キャラ名リスト　CharacterName.json
[Serializable]
public class CharacterName
{
    public ulong CharaId;
	public string Name;
	public string RubyName;
    public string FullName;
    public string Description;
	public string File;
    public bool HasIcon;
    public long StartTime;
	public ulong Id { get { return CharaId; } }
	public string Desc { get { return Description; } }
}

//キャラ属性リスト　CharacterAttr.json
[Serializable]
public class CharacterAttr
{
    public int AttrId;
    public string Text;
    public int Id { get { return AttrId; } }
}

//キャラレベルリスト　CharacterExp.json
[Serializable]
public class CharacterExp
{
	public int UnitLevel;
	public ulong Next;
    public ulong Coin;
    public int Level { get { return UnitLevel; } }
}

//キャラスキルテーブル　CharacterSkillSet.json
[Serializable]
public class SkillExpTable
{
	public int SkillLevelId;
	public int MaxLevel;
	public int SkillExp;
	public int[] ExpForNextLevel;
}

[Serializable]
public class CharacterBonds
{
    public ulong Cid0;
    public ulong Cid1;
    public ulong Exp;
    public int Level;

    /// <summary>
    /// Takes unit ids and reduces them to character ids, while the U_Bonds constructor below takes
    /// character ids as they are.
    /// </summary>
    public CharacterBonds(ulong unit_id0, ulong unit_id1, ulong exp, int level)
    {
        Cid0 = unit_id0 / CharacterId.CARRY;
        Cid1 = unit_id1 / CharacterId.CARRY;

        Exp = exp;
        Level = level;
    }
    public CharacterBonds(WebApiManager.U_Bonds u_bonds)
    {
        Cid0 = (ulong)u_bonds.chara_id_1;
        Cid1 = (ulong)u_bonds.chara_id_2;
        Exp = u_bonds.bonds_exp;
        Level = u_bonds.bonds_level;
    }
}

[Serializable]
public class CharacterItem
{
    public ulong Cid;
    public int[] Items;
    public CharacterItem(ulong id, List<int> list)
    {
        Cid = id;
        Set(list);
    }
    public CharacterItem(ulong id, int[] list)
    {
        Cid = id;
        Set(list);
    }
    public CharacterItem(ulong id, List<MansionRoom.ObjInfo> list)
    {
        Cid = id;
        Set(list);
    }
    public CharacterItem(ulong unit_id, WebApiManager.U_CharaItem[] u_chara_item)
    {
        // Keeps only the API rows whose chara_id equals this character id, in their original
        // order; no match yields an empty Items array.
        Cid = unit_id / CharacterId.CARRY;

        var list = Array.FindAll(u_chara_item, c => c.chara_id == (int)Cid); ;
        int m = list.Length;

        Items = new int[m];
        for (int i = 0; i < m; i++)
        {
            Items[i] = list[i].item_id;
        }

    }

    public void Set(List<int> list)
    {
        Items = list.ToArray();
    }
    /// <summary>
    /// Stores the given array itself, so later changes to it show in Items; the List&lt;int&gt;
    /// overload copies instead.
    /// </summary>
    public void Set(int[] list)
    {
        Items = list;
    }
    /// <summary>
    /// Sizes Items to the list count, reusing or resizing the current array, then writes each
    /// object's id in list order.
    /// </summary>
    public void Set(List<MansionRoom.ObjInfo> list)
    {
        int n = list.Count;
        if (Items == null) Items = new int[n];
        else System.Array.Resize(ref Items, n);

        for (int i = 0; i < n; i++)
        {
            Items[i] = list[i].id;
        }
    }
}

[Serializable]
public class CharacterRoom
{
    public int Room;
    public ulong Id;
    public ulong Guest;
    public int Event;
    public bool IsFixed;

    public CharacterRoom(int room, ulong id)
    {
        this.Room = room;
        Set(id);
    }
    public CharacterRoom(int room, ulong id, ulong guest_id)
    {
        this.Room = room;
        Set(id, guest_id);
    }

    public CharacterRoom(WebApiManager.U_Room u_room)
    {
        this.Room = u_room.room_no;
        Set(u_room);
    }

    public void Set(ulong id)
    {
        Id = id;
    }
    /// <summary>
    /// IsFixed is true only for a non-zero guest: SetGuest(0, true) clears it.
    /// </summary>
    public void SetGuest(ulong guest_id, bool is_fixed)
    {
        Guest = guest_id;
        IsFixed = is_fixed && Guest != 0;
    }

    /// <summary>
    /// Leaves IsFixed and Event untouched.
    /// </summary>
    public void Set(ulong id, ulong guest_id)
    {
        Id = id;
        Guest = guest_id;
    }

    public void Set(ulong id, ulong guest_id, int event_id)
    {
        Id = id;
        Guest = guest_id;
        Event = event_id;
    }

    /// <summary>
    /// A roommate id above zero overrides the visitor in Guest and marks it fixed; otherwise the
    /// visitor stays and IsFixed keeps its previous value.
    /// </summary>
    public void Set(WebApiManager.U_Room u_room)
    {
        Set(u_room.unit_id, u_room.visit_unit_id, u_room.bonds_event_id);

        if (u_room.roommate_unit_id > 0)
        {
            SetGuest(u_room.roommate_unit_id, true);
        }
    }

}

[Serializable]
public class CharacterTalkPattern
{
	public int Level;
	public int Category1;
	public int Category2;
	public int Category3;
}

[Serializable]
public class CharacterTalk
{
	public ECharaMotion Anim;
    public string Window;
    public int Category;
    public string Text;
}

/// <summary>
/// UnitBase supplies the UnitId the talk lines belong to.
/// </summary>
[Serializable]
public class CharacterBondsTalk : UnitBase
{
	public CharacterTalk[] Talk;
}

[Serializable]
public class CharacterBattleTalk : UnitBase
{
    public CharacterTalk[] Talk;
}

[Serializable]
public class EnemyBattleTalk
{
	/// <summary>
	/// Enemy talk is keyed by EnemyId rather than by a unit id.
	/// </summary>
	public ulong EnemyId;
    public CharacterTalk[] Talk;
}
