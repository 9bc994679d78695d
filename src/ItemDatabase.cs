/*
 * Defines furniture and decoration item records, gasha ticket records, and ItemDatabase, which
 * loads both kinds from a JSON array or an API master response. After loading, setupItems derives
 * each item's placement bits and its price and parameter arrays, and swaps in the premium id for
 * premium items. It also caches wallpaper, furniture and special subsets for random picks. Lookups
 * search the whole table linearly by id and expect that id to exist. Text helpers turn category,
 * placement and series values into localized strings through the common text database.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ItemId
{
	// 分かりやすいように群別に定義してある
	public const int MIN						= 100000;	// ブランクコース Room 1
	public const int BLANK_ROOM_WALLPAPER		= 100000;	// ブランクコース Room 1
	public const int PREMIUM					= 200000;
}

[Serializable]
public class ItemInfo : ItemBase
{
	public ItemCategory CategoryType;	// 家具カテゴリ ///
	public int GroupId;			// 家具シリーズ ///
	public string File;			// ファイル名
	public string Name;			// 家具名 //
	public string Description;	// 家具 //
	public string Bits;			// ビット ///
	public int Price1, Price2, Price3;	// 価格情報 // [0]コイン [1]パール [2]ガシャはずれ //

	//
	public int ActType;		// レアリティ //
	public int ActParam1;	// 出現確率 //
	public int ActParam2;	// 分類ID // [1] Myroom left [2] Myroom left special [3] Myroom righ [4] Myroom right special [5] Selector
	public int ActParam3;	// (Unused)
	public int ActParam4;	// (Unused)

	public ItemCategory Cate { get { return this.CategoryType; } }
	/// <summary>
	/// One less than the category's underlying integer, so a category value of 1 gives 0.
	/// </summary>
	public int PremiumCate { get { return (int)this.CategoryType-1; } }
	public string Desc { get { return Description; } }
	
	public uint Place { get; private set; }		// 配置可能場所 // Bit演算 1つ目: Left、 2つめ:Right、 3つめ: Center //
	public void ConvertPlace()
	{
		// Bits is a binary digit string parsed in base 2, so "100010" gives 34, which IsLeft
		// matches; null or empty gives 0, and then no side matches.
		this.Place = (uint)( string.IsNullOrEmpty( this.Bits ) ? 0 : System.Convert.ToInt32( this.Bits, 2 ) );
	}

	public int[] Price;		// 配列化 [0]コイン [1]パール [2]ガシャはずれ //
	public void ConvertPrice()
	{
		// Fills the array only when Price is null, so an array already set on the object is kept
		// and repeat calls are harmless.
		if( this.Price == null )
		{
			this.Price = new int[3];
			this.Price[0] = this.Price1;
			this.Price[1] = this.Price2;
			this.Price[2] = this.Price3;
		}
	}
	
	public int[] ActParam;	// 配列化 //
	public void ConvertActParam()
	{
		if( this.ActParam == null )
		{
			this.ActParam = new int[4];
			this.ActParam[0] = this.ActParam1;
			this.ActParam[1] = this.ActParam2;
			this.ActParam[2] = this.ActParam3;
			this.ActParam[3] = this.ActParam4;
		}
	}

	public bool IsWallpaper		{ get { return ( this.Cate == ItemCategory.Wallpaper ); } }
	public bool IsCeiling		{ get { return ( this.Cate == ItemCategory.Ceiling   ); } }
	public bool IsWall			{ get { return ( this.Cate == ItemCategory.Wall      ); } }
	public bool IsFloorL		{ get { return ( this.Cate == ItemCategory.FloorL    ); } }
	public bool IsFloorS		{ get { return ( this.Cate == ItemCategory.FloorS    ); } }
	public bool IsFloor			{ get { return ( this.IsFloorL || this.IsFloorS      ); } }
	public bool IsFurniture		{ get { return ( this.IsCeiling || this.IsWall || this.IsFloorL || this.IsFloorS ); } }
	public bool IsSpecial		{ get { return ( this.Cate == ItemCategory.Special   ); } }
	/// <summary>
	/// A Place of 5 (binary 101) sets bits 1 and 4, so IsRight and IsCenter are both true while
	/// IsLeft is false.
	/// </summary>
	public bool IsLeft			{ get { return ( ( (int)(this.Place & 34))  != 0 ); } }	//   2 ( 0010 ) + 32 ( 0100000 ) // Left
	public bool IsRight			{ get { return ( ( (int)(this.Place & 9))   != 0 ); } }	//   1 ( 0001 ) +  8 ( 0001000 ) // Right
	public bool IsCenter		{ get { return ( ( (int)(this.Place & 20))  != 0 ); } }	//   4 ( 0100 ) + 16 ( 0010000 ) // Center

	public string IconName		{ get { return this.File + "_icon"; } }
	public string ThumbnailName { get { return this.File + "_thumbnail"; } }
	public string CategoryText	{ get { return GetCategoryText( (int)this.Cate, IsPremium ); } }
	public string PlaceSideText	{ get { return GetPlaceSideText( this.Place ); } }
	public string SeriesText	{ get { return this.IsPremium ? this.Description : GetSeriesText( this.GroupId ); } }

	public static string GetCategoryText( int category, bool is_premium = false  )
	{
		//在庫用カテゴリは、ListType.csにならっています
		if( is_premium )
		{
			// Premium labels are built from the number, so category 2 reads "PrmDecoCategory2";
			// other items index ItemCategoryTextLabel, so their category must be 0 to 6.
			return ResourceManager.TextDatabase.GetCommonText( "PrmDecoCategory" + category );
		}
		return ResourceManager.TextDatabase.GetCommonText( ItemCategoryTextLabel[ category ] );
	}
	public static string GetPlaceSideText( uint place )
	{
		int index;
		// The checks run Left, Right, Center in that order, so an item placeable on several sides
		// reports only the first match; a Place of 0 falls through to Blank.
		if( (int)(place & 34) != 0 )		index = 0; // Left
		else if( (int)(place & 9 ) != 0 )	index = 1; // Right
		else if( (int)(place & 20) != 0 )	index = 2; // Center
		else								index = 3; // Blank
		
		return ResourceManager.TextDatabase.GetCommonText( ItemPlaceSideTextLabel[ index ] );
	}
	public static string GetSeriesText( int group_id )
	{
		try
		{
			// The id is zero-padded to three digits, so group 7 looks up "FurnitureSeriesText007";
			// any exception is turned into its message, which is returned as the text.
			return ResourceManager.TextDatabase.TryGetCommonText( "FurnitureSeriesText" + group_id.ToString( "000" ) );
		}
		catch(System.Exception e)
		{
			return e.Message;
		}
	}

	/// <summary>
	/// Premium status rests only on a positive PrmItemId, which also selects Description as
	/// SeriesText and the premium category labels.
	/// </summary>
	public bool IsPremium { get { return this.PrmItemId > 0; } }

	private static string[] ItemCategoryTextLabel =
	{
		"DecoListWallpaper",
		"DecoListCeiling",
		"DecoListWall",
		"DecoListFloorL",
		"DecoListFloorS",
		"DecoListItem",
		"DecoListAll",
	};
	private static string[] ItemPlaceSideTextLabel =
	{
		"DecoListLeft",
		"DecoListRight",
		"DecoListCenter",
		"DecoListBlank",
	};
	public int MansionExp;
	public long StartTime;
	public int PrmItemId;
	public int OpenLv;
}

[Serializable]
public class TicketBase
{
	public int TicketId;
	protected TicketBase(){}
	public TicketBase(int id)
	{
		this.TicketId = id;
	}
	
	public int Id { get { return TicketId; } }
}

[Serializable]
public class TicketInfo : TicketBase
{
	public string Name;
	public int IconId;
	public DateTime StartTime;
	public DateTime EndTime;
}

public class ItemDatabase
{
#pragma warning disable 0649
	[Serializable]
	public class item
	{
		public ItemInfo[] info;
	}
#pragma warning restore 0649
	private item itemTable;

	private ItemInfo[] wallpapers;
	private ItemInfo[] furnitures;
	private ItemInfo[] specials;

#pragma warning disable 0649
	[Serializable]
	public class ticket
	{
		public TicketInfo[] info;
	}
#pragma warning restore 0649
	private ticket ticketTable;

	/// <summary>
	/// Becomes true once either SetupItems overload assigns the table; the response overload leaves
	/// it unchanged when no items arrive.
	/// </summary>
	public bool IsItemReady { get { return ( this.itemTable != null ); } }

	public void SetupItems(string json)
	{
		this.itemTable = JsonUtility.FromJson<item>("{ \"info\": " + json + "}");
		setupItems();
	}
	public bool SetupItems(WebApiManager.ApiMaster.Response response)
	{
		// At least one regular item is required; premium items alone are ignored, and false is
		// returned with the old table kept.
		if(response.m_item != null && response.m_item.Length > 0)
		{
			this.itemTable = new ItemDatabase.item();
			// The table takes the response array itself, not a copy, until premium items force a
			// resize.
			this.itemTable.info = response.m_item;
			if(response.m_prm_item != null && response.m_prm_item.Length > 0)
			{
				// Premium items are appended after the regular ones, so 10 regular and 3 premium
				// items grow the table to 13 and fill indexes 10 to 12.
				Array.Resize(ref this.itemTable.info,this.itemTable.info.Length + response.m_prm_item.Length);
				response.m_prm_item.CopyTo(this.itemTable.info,this.itemTable.info.Length - response.m_prm_item.Length);
			}
			
			setupItems();
			return true;
		}
		return false;
	}

	private void setupItems()
	{
		for( int i = 0; i < this.itemTable.info.Length; ++i )
		{
			ItemInfo item = this.itemTable.info[ i ];
			item.ConvertPlace();
			item.ConvertPrice();
			item.ConvertActParam();
			// For premium entries, ItemId is overwritten with PrmItemId before the subsets are
			// built.
			if( item.PrmItemId > 0 )
			{
				item.ItemId = item.PrmItemId;
			}
		}
		// The subsets are rebuilt on every setup; IsFurniture covers ceiling, wall and both floor
		// types, so wallpapers and specials fall outside it.
		this.wallpapers = System.Array.FindAll( this.itemTable.info, c => c.IsWallpaper );
		this.furnitures = System.Array.FindAll( this.itemTable.info, c => c.IsFurniture );
		this.specials = System.Array.FindAll( this.itemTable.info, c => c.IsSpecial );
	}

	public int GetCount()
	{
		return this.itemTable.info.Length;
	}

	public ItemInfo GetInfo(int id)
	{
		// Linear search that returns null when no item matches; the Get helpers below dereference
		// the result, so they need an existing id.
		return Array.Find(this.itemTable.info, (c) => { return (c.Id == id); } );
	}

	public ItemInfo[] GetItemAll()
	{
		return Array.FindAll(this.itemTable.info, (c) => { return !c.IsPremium; } );
	}

	public ItemInfo[] GetPrmItemAll()
	{
		return Array.FindAll(this.itemTable.info, (c) => { return c.IsPremium; } );
	}

	public string GetFileName( int id )
	{
		ItemInfo info = this.GetInfo( id );
		
		// Wallpapers load from Room_Materials/ and every other category from Room_Furnishings/,
		// with File appended.
		string folderName = info.IsWallpaper ? "Room_Materials/" : "Room_Furnishings/";
		
		return folderName + info.File;
	}

	public string GetName( int id )
	{
		return this.GetInfo( id ).Name;
	}

	public ItemCategory GetCategory( int id )
	{
		return this.GetInfo( id ).Cate;
	}

	public uint GetPlace( int id )
	{
		return this.GetInfo( id ).Place;
	}

	/// <summary>
	/// file nameを返す
	/// </summary>
	public string GetIconName( int id )
	{
		ItemInfo info = this.GetInfo( id );
		
		return info.IconName;
	}
	public string GetThumbnailName( int id )
	{
		ItemInfo info = this.GetInfo( id );
		
		return info.ThumbnailName;
	}

	public int GetRandomWallpaper()
	{
		// Random.Range with int arguments excludes the upper bound, so the index covers the whole
		// subset; an empty subset makes the array access throw.
		int index = UnityEngine.Random.Range( 0, this.wallpapers.Length );
		return this.wallpapers[index].Id;
	}
	
	public int GetRandomFurniture()
	{
		int index = UnityEngine.Random.Range( 0, this.furnitures.Length );
		return this.furnitures[index].Id;
	}
	
	public void SetupTicket(string json)
	{
		this.ticketTable = JsonUtility.FromJson<ItemDatabase.ticket>("{ \"info\": " + json + "}");
		setupTicket();
	}

	public bool SetupTicket(WebApiManager.ApiMaster.Response response)
	{
		if(response.m_gasha_ticket != null && response.m_gasha_ticket.Length > 0)
		{
			this.ticketTable = new ItemDatabase.ticket();
			int len = response.m_gasha_ticket.Length;
			this.ticketTable.info = new TicketInfo[len];
			for(int i = 0; i < len; i++)
			{
				this.ticketTable.info[i] = new TicketInfo();
				this.ticketTable.info[i].TicketId = response.m_gasha_ticket[i].gasha_ticket_id;
				this.ticketTable.info[i].Name = response.m_gasha_ticket[i].gasha_ticket_name;
				this.ticketTable.info[i].IconId = response.m_gasha_ticket[i].icon_id;
				// DateTime.Parse throws on a date string it cannot read.
				this.ticketTable.info[i].StartTime = DateTime.Parse(response.m_gasha_ticket[i].op_date);
				this.ticketTable.info[i].EndTime = DateTime.Parse(response.m_gasha_ticket[i].ed_date);
			}
			
			setupTicket();
			return true;
		}
		return false;
	}

	private void setupTicket()
	{
	}

	public TicketInfo GetTicket(int ticket_id)
	{
		// Returns null for an unknown ticket id.
		return Array.Find(this.ticketTable.info, (c) => { return c.Id == ticket_id; } );
	}

	public TicketInfo[] GetTicketAll()
	{
		// Returns the stored array itself, so changes made by callers alter the table.
		return this.ticketTable.info;
	}
}
