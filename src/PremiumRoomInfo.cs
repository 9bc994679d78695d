/*
 * Holds one premium room's server row: six reserved unit ids, the bonds event id, the release flag
 * and the furniture list. The U_PrmRoom constructor fills the ten furniture slots and then calls
 * Set, which copies the row and rebuilds reserved from the six ids.
 */
using System;

/// <summary>
/// Premium room of the player: reserved units and furniture
/// </summary>
[Serializable]
public class PremiumRoomInfo
{
	public int prm_room_no;
	public ulong unit_id1;
	public ulong unit_id2;
	public ulong unit_id3;
	public ulong unit_id4;
	public ulong unit_id5;
	public ulong unit_id6;
	public int prm_bonds_event_id;
	public bool is_release;
	public ulong[] reserved;		// unit_id1..6
	public int[] items;				// premium furniture per category (PremiumCate)

	public PremiumRoomInfo()
	{
	}

	public PremiumRoomInfo(WebApiManager.U_PrmRoom u_prm_room)
	{
		// Slot i gets ItemId.PREMIUM + i + 1, so slot 0 holds PREMIUM + 1 and slot 9 holds PREMIUM
		// + 10. Set leaves items alone.
		items = new int[10];
		for (int i = 0; i < items.Length; i++)
		{
			items[i] = ItemId.PREMIUM + (i + 1);
		}
		Set(u_prm_room);
	}

	public void Set(WebApiManager.U_PrmRoom u_prm_room)
	{
		prm_room_no = u_prm_room.prm_room_no;
		unit_id1 = u_prm_room.unit_id1;
		unit_id2 = u_prm_room.unit_id2;
		unit_id3 = u_prm_room.unit_id3;
		unit_id4 = u_prm_room.unit_id4;
		unit_id5 = u_prm_room.unit_id5;
		unit_id6 = u_prm_room.unit_id6;
		prm_bonds_event_id = u_prm_room.prm_bonds_event_id;
		is_release = u_prm_room.is_release;
		reserved = new ulong[] { unit_id1, unit_id2, unit_id3, unit_id4, unit_id5, unit_id6 };
	}

	public bool IsUnitActive
	{
		get
		{
			// Set must run first: after the parameterless constructor reserved is null, and
			// Array.Exists throws on a null array.
			return Array.Exists(reserved, c => c > 0);
		}
	}
}
