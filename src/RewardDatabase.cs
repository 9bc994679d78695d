/*
 * Keeps the reward master data in two tables, one searched by reward id and one by management id,
 * plus a treasure-box table. It also turns a reward type and id into display text. Each table is
 * filled either from a JSON array or from a master API response. The JSON array is wrapped as
 * {"info": ...} so Unity's JsonUtility can parse a top-level array. A setup call must come before
 * any getter, because the getters read the tables directly. Lookups are linear Array.Find scans,
 * and name lookups reach other databases through ResourceManager.
 */
using System;

//----------------------------------------------------------------------------

[Serializable]
public enum RewardTypeId
{
    /// <summary>
    /// These numeric codes arrive in reward data. GetRewardName gives each member its own text and
    /// falls back to the number for any other value.
    /// </summary>
    Coin = 1,					//コイン
	Dia = 2,					//ジェム
	Point = 3,					//ポイント
	Stamina = 4,				//スタミナ
    GoldTicket = 11,				//金チケット
    SilverTicket = 12,				//銀チケット
    SkillTicket = 21,				//スキルガチャ金チケット
    LevelTicket = 31,				//レベル上げチケット
	BondsTicket = 41,				//絆ライズチケット
    BoostTicket1 = 51,				//ブーストアイテム1
    BoostTicket2 = 52,				//ブーストアイテム2
    BoostTicket3 = 53,				//ブーストアイテム3
    BoostTicket4 = 54,				//ブーストアイテム4

    Unit = 101,				//ユニット/キャラ
	Item = 301,				//アイテム
    GachaTicket = 401,				//ガチャチケット
    TreasureBox = 501,             //箱ガチャ
}

//----------------------------------------------------------------------------

/// <summary>
/// 報酬データベースクラス
/// </summary>
public class RewardDatabase
{
    //----------------------------------------

    /// <summary>
    /// 報酬構造体
    /// </summary>
    [Serializable]
    public class reward
    {
        /// <summary>
        /// Named info so that the {"info": ...} wrapper built by the JSON setup methods maps the
        /// array onto it.
        /// </summary>
        public RewardInfo[] info;
    }

    //----------------------------------------

    /// <summary>
    /// 宝箱構造体
    /// </summary>
    [Serializable]
    public class treasurebox
    {
        public TreasureBoxInfo[] info;
    }

    //----------------------------------------

	/// <summary>
	/// 報酬ハッシュテーブル
	/// </summary>
	private reward rewardTable;

	/// <summary>
	/// 管理報酬ハッシュテーブル
	/// </summary>
	private reward rewardTable2;

	/// <summary>
	/// 宝箱ハッシュテーブル
	/// </summary>
	private treasurebox treasureboxTable;

	//----------------------------------------
	// 報酬情報
	//----------------------------------------
	/// <summary>
	/// データベース情報設定
	/// </summary>
	/// <param name="json">データベース情報JSON文字列</param>
	public void SetupReward(string json)
    {
		// テーブルにインポート.
		rewardTable = UnityEngine.JsonUtility.FromJson<reward>("{ \"info\": " + json + "}");
		// Both tables are parsed from the same JSON string into separate arrays. GetRewards and
		// GetManagementRewards therefore see the same rows, but edits to one array do not show in
		// the other.
		rewardTable2 = UnityEngine.JsonUtility.FromJson<reward>("{ \"info\": " + json + "}");

        setupReward();
	}

    /// <summary>
    /// マスターデータベース情報設定
    /// </summary>
    /// <param name="response">マスターデータベース情報</param>
    public bool SetupReward(WebApiManager.ApiMaster.Response response)
    {
        // A missing or empty reward list returns false and leaves both tables as they were. The
        // management table is taken from m_reward_management without a check of its own.
        if (response.m_reward != null && response.m_reward.Length > 0)
        {
            this.rewardTable = new reward();
            rewardTable.info = response.m_reward;
            this.rewardTable2 = new reward();
            rewardTable2.info = response.m_reward_management;

            setupReward();

            return true;
        }
        return false;
    }

    //----------------------------------------

    /// <summary>
    /// データベース情報設定
    /// </summary>
    private void setupReward()
    {
    }

    //----------------------------------------
    // 報酬情報
    //----------------------------------------
    /// <summary>
    /// 報酬一覧取得
    /// </summary>
    public RewardInfo[] GetRewards()
	{
		// Returns the stored array itself, so changes the caller makes affect later lookups.
		return rewardTable.info;
	}

	/// <summary>
	/// 報酬情報取得
	/// </summary>
	/// <param name="reward_id">報酬ID</param>
	public RewardInfo GetReward( int reward_id )
	{
		// Matches on Id, not ManagementId. The first matching row wins, and no match gives the
		// element type's default value.
		return Array.Find( rewardTable.info, (RewardInfo c) => { return c.Id == reward_id; } );
	}
    /// <summary>
    /// 報酬表記取得
    /// </summary>
    public string GetRewardName(RewardTypeId type, ulong misc_id)
    {
        TextDatabase textDatabase = ResourceManager.TextDatabase;
		switch (type) {
		case RewardTypeId.Coin:
			return textDatabase.GetCommonText("RewardCoin");
		case RewardTypeId.Dia:
			return textDatabase.GetCommonText("RewardDiamond");
		case RewardTypeId.Stamina:
			return textDatabase.GetCommonText("RewardStamina");
		case RewardTypeId.Point:
			return textDatabase.GetCommonText("RewardPoint");
		case RewardTypeId.GoldTicket:
			return textDatabase.GetCommonText("RewardGoldTicket");
		case RewardTypeId.SilverTicket:
			return textDatabase.GetCommonText("RewardSilverTicket");
		case RewardTypeId.SkillTicket:
			return textDatabase.GetCommonText("RewardSkillTicket");
		case RewardTypeId.LevelTicket:
			return textDatabase.GetCommonText("RewardLevelTicket");
		case RewardTypeId.BondsTicket:
			return textDatabase.GetCommonText("RewardBondsTicket");
		case RewardTypeId.BoostTicket1:
			return textDatabase.GetCommonText("RewardBoostTicket1");
		case RewardTypeId.BoostTicket2:
			return textDatabase.GetCommonText("RewardBoostTicket2");
		case RewardTypeId.BoostTicket3:
			return textDatabase.GetCommonText("RewardBoostTicket3");
		case RewardTypeId.BoostTicket4:
			return textDatabase.GetCommonText("RewardBoostTicket4");

		case RewardTypeId.Unit:
            UnitInfo unitInfo = ResourceManager.CharacterDatabase.GetUnitData(misc_id);
            // Falls back to the raw id as text: misc_id 1234 with no unit data gives "1234". The
            // item, ticket and treasure-box cases use the same fallback.
            return unitInfo != null ? unitInfo.CharacterName : misc_id.ToString("0");
		case RewardTypeId.Item:
            ItemInfo itemInfo = ResourceManager.ItemDatabase.GetInfo((int)misc_id);
            return itemInfo != null ? itemInfo.Name : misc_id.ToString("0");
		case RewardTypeId.GachaTicket:
            TicketInfo ticketInfo = ResourceManager.ItemDatabase.GetTicket((int)misc_id);
            return ticketInfo != null ? ticketInfo.Name : misc_id.ToString("0");
		case RewardTypeId.TreasureBox:
			// Goes through the shared ResourceManager.RewardDatabase instance rather than this
			// object, and casts misc_id through int to TreasureBoxId.
			TreasureBoxInfo treasureBoxInfo = ResourceManager.RewardDatabase.GetTreasureBox((TreasureBoxId)(int)misc_id);
			return treasureBoxInfo != null ? treasureBoxInfo.Name : misc_id.ToString("0");
		default:
            // Reached only for numeric values that are not members of the enum. ToString then
            // gives the number, so 99 becomes "99".
            return type.ToString();
        }
    }

	/// <summary>
	/// 報酬一覧取得
	/// </summary>
	public RewardInfo[] GetManagementRewards()
	{
		return rewardTable2.info;
	}

	/// <summary>
	/// 報酬情報取得
	/// </summary>
	/// <param name="reward_management_id">報酬管理ID</param>
	public RewardInfo GetManagementReward( int reward_management_id )
	{
		// Searches the second table by ManagementId.
		return Array.Find( rewardTable2.info, (RewardInfo c) => { return c.ManagementId == reward_management_id; } );
	}

	//----------------------------------------
	// 宝箱情報
	//----------------------------------------
	/// <summary>
	/// データベース情報設定
	/// </summary>
	/// <param name="json">データベース情報JSON文字列</param>
	public void SetupTreasureBox(string json)
	{
		// テーブルにインポート.
		treasureboxTable = UnityEngine.JsonUtility.FromJson<treasurebox>("{ \"info\": " + json + "}");

		setupTreasureBox();
	}

	/// <summary>
	/// マスターデータベース情報設定
	/// </summary>
	/// <param name="response">マスターデータベース情報</param>
	public bool SetupTreasureBox(WebApiManager.ApiMaster.Response response)
	{
		// An empty or missing list returns false and keeps the old table. Otherwise each raw row
		// is wrapped in a new TreasureBoxInfo through its constructor, before the sort runs.
		if (response.m_treasure_box != null && response.m_treasure_box.Length > 0)
		{
			this.treasureboxTable = new treasurebox();
			int length = response.m_treasure_box.Length;
			treasureboxTable.info = new TreasureBoxInfo[ length ];
			for (int n = 0; n < length; n ++)
			{
				treasureboxTable.info[n] = new TreasureBoxInfo(response.m_treasure_box[n]);
			}

			setupTreasureBox();

			return true;
		}
		return false;
	}

	//----------------------------------------

	/// <summary>
	/// データベース情報設定
	/// </summary>
	private void setupTreasureBox()
	{
		// Sorts the table in place by ascending sort_no, so GetTreasureBox() returns boxes in that
		// order. Both setup paths run this after loading.
		Array.Sort( treasureboxTable.info, (TreasureBoxInfo a, TreasureBoxInfo b) => { return (a.sort_no >= b.sort_no) ? 1 : -1; });
	}

	/// <summary>
	/// 宝箱一覧取得
	/// </summary>
	public TreasureBoxInfo[] GetTreasureBox()
	{
		return treasureboxTable.info;
	}

	/// <summary>
	/// 宝箱情報取得
	/// </summary>
	/// <param name="treasure_box_id">宝箱ID</param>
	public TreasureBoxInfo GetTreasureBox( TreasureBoxId treasure_box_id )
	{
		return Array.Find( treasureboxTable.info, (TreasureBoxInfo c) => { return c.Id == treasure_box_id; } );
	}

	/// <summary>
	/// 宝箱報酬情報取得
	/// </summary>
	public WebApiManager.TreasureBoxReward[] GetTreasureBoxRewards( TreasureBoxId treasure_box_id )
	{
		TreasureBoxInfo treasureboxInfo = GetTreasureBox(treasure_box_id);
		// The id must exist in the table, because the lookup result is dereferenced directly to
		// read its reward list.
		return treasureboxInfo.reward;
	}
}
