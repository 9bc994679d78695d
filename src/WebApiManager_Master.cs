/*
 * Defines the master data record shapes that are read from server JSON, along with the static
 * state that tracks the master data version. Each record is [Serializable] with public fields
 * whose names must match the JSON keys exactly, since JsonUtility maps fields by name.
 * RequestHeader.SetHeader copies MasterLastUpdated and MasterOpDate into the X-Master-Last-Updated
 * and X-Master-Op-Date headers on every Build. A new value assigned to either one therefore goes
 * out with the next request.
 */
using System;

public partial class WebApiManager : EngineSingleton<WebApiManager>
{
	/// <summary>
	/// This is also the starting value of MasterOpDate, so both master headers carry the same text
	/// until one of them is reassigned.
	/// </summary>
	private static string DefaultMasterLastUpdated = "2000-01-01 00:00:00";
	/// <summary>
	/// RequestHeader.SetHeader reads this each time a request is built, so there is nothing to
	/// refresh after changing it.
	/// </summary>
	private static string MasterLastUpdated = DefaultMasterLastUpdated;
	private static long AssetBundleVersion = 0;
	/// <summary>
	/// This is sent as X-Master-Op-Date. It takes the last-updated default as its start value and
	/// has no default of its own.
	/// </summary>
	private static string MasterOpDate = DefaultMasterLastUpdated;

	[Serializable]
	public class M_ProductLimit
	{
		public int id;
		public int start_age;
		public int end_age;
		public int limit_price;
	}
	[Serializable]
	public class M_Product
	{
		public int product_id;
		public int platform;
		public string product_name;
		public string product_description;
		public string product_key;
		public int num;
		public int free_num;
		public int price;
		public string tier;
		public int sort_no;
		/// <summary>
		/// The reward ids are ulong here, while M_LoginBonusReward and M_Challenge declare theirs
		/// as int, so only this class can hold ids beyond the int range.
		/// </summary>
		public ulong reward_management_id1;
		public ulong reward_management_id2;
		public ulong reward_management_id3;
		public int purchase_limit_num;
		public string op_date;
		public string ed_date;
		/// <summary>
		/// JsonUtility does not serialize auto-properties. StartTime and EndTime keep their
		/// DateTime default after parsing unless they are assigned from op_date and ed_date
		/// afterwards.
		/// </summary>
		public DateTime StartTime { get;set; }
		public DateTime EndTime { get;set; }
	}
	[Serializable]
	public class M_Gasha
	{
		public int gasha_id;
		public string gasha_name;
		public int gasha_type;
		public string news_url;
		public int consume_coin;
		public int consume_coin_multi;
		public int consume_dia;
		public int consume_dia_multi;
		public int consume_purchase_dia;
		public int consume_purchase_dia_multi;
		public int gasha_ticket_id;
		public int consume_ticket;
		public int consume_ticket_multi;
		public int gasha_ticket_id_specific;
		public int consume_ticket_specific;
		public int consume_ticket_multi_specific;
		public int reward_management_id_box;
		public int reward_management_id_multi;
		public int limit_count;
		public int gasha_sort_no;
		public string url_scheme;
		public int loop_count;
		public string op_date;
		public string ed_date;
		public string banner_url;
	}
	[Serializable]
	public class M_GashaCategory
	{
		public int gasha_category_id;
		public int gasha_id;
		public string category_name;
		public int weight;
		public bool pickup_flag;
		public int sort_no;
	}
	[Serializable]
	public class M_GashaLottery
	{
		public int gasha_lottery_id;
		public int gasha_id;
		public int gasha_category_id;
		public ulong unit_id;
	}
	[Serializable]
	public class M_GashaStep
	{
		public int gasha_step_id;
		public int gasha_id;
		public int step;
		public int count;
		public int fixed_num;
		public int consume_dia;
		public int consume_dia_multi;
		public int gasha_ticket_id_specific;
		public int consume_ticket_specific;
		public int consume_ticket_multi_specific;
		public int reward_management_id_multi;
	}
	[Serializable]
	public class M_GashaStepCategory
	{
		public int gasha_step_category_id;
		public int gasha_id;
		public int gasha_step_id;
		public string category_name;
		public int weight;
		public float category_rate;
		public bool pickup_flag;
		public int sort_no;
		public bool fixed_flag;
	}
	[Serializable]
	public class M_GashaStepLottery
	{
		public int gasha_step_lottery_id;
		public int gasha_id;
		public int gasha_step_category_id;
		public ulong unit_id;
		public int lottery_rate;
	}
	[Serializable]
	public class M_GashaBox
	{
		public int gasha_box_id;
		public int gasha_id;
		public ulong unit_id;
		public int unit_count;
		public bool pickup_flag;
	}
	[Serializable]
	public class M_GashaTicket
	{
		public int gasha_ticket_id;
		public string gasha_ticket_name;
		public int icon_id;
		public string op_date;
		public string ed_date;
	}

	[Serializable]
	public class M_LoginBonus
	{
		public int login_bonus_id;
		public int login_bonus_type;
		public string login_bonus_name;
		public bool loop_flag;
		public bool highlight_flag;
		public string base_date;
		public int banner_name_id;
		public string op_date;
		public string ed_date;
		public int login_cnt;
		public bool pop_up_flag;
		/// <summary>
		/// This nested array is parsed in the same pass as its parent, which works because
		/// M_LoginBonusReward is itself [Serializable].
		/// </summary>
		public M_LoginBonusReward[] reward;
	}

	[Serializable]
	public class M_LoginBonusReward
	{
		public int login_bonus_reward_id;
		public int login_bonus_id;
		public int days_no;
		public int reward_management_id1;
		public int reward_management_id2;
		public int reward_management_id3;
	}

	[Serializable]
	public class M_Challenge
	{
		public int challenge_id;
		public int challenge_period;
		public int prev_challenge_id;
		public string description;
		public int day_of_week;
		public int challenge_range;
		public int challenge_type;
		public int param1;
		public int param2;
		public int param3;
		public int param4;
		public int param5;
		public int reward_management_id1;
		public int reward_management_id2;
		public int reward_management_id3;
		public string op_date;
		public string ed_date;
		public bool clear_flag;
		public bool get_flag;
		//クリア条件の進捗
		public int progress;
	}

	/// <summary>
	/// This mirrors M_Challenge but has no challenge_period or day_of_week, and adds
	/// challenge_event_type_id.
	/// </summary>
	[Serializable]
	public class M_ChallengeEvent
	{
		public int challenge_event_type_id;
		public int challenge_event_id;
		public int prev_challenge_event_id;
		public string description;
		public int challenge_range;
		public int challenge_type;
		public int param1;
		public int param2;
		public int param3;
		public int param4;
		public int param5;
		public int reward_management_id1;
		public int reward_management_id2;
		public int reward_management_id3;
		public string op_date;
		public string ed_date;
		public bool clear_flag;
		public bool get_flag;
		//クリア条件の進捗
		public int progress;
	}

	[Serializable]
	public class M_Banner
	{
		public int banner_id;
		public int banner_type;
		public string banner_url;
		public string url_scheme;
		public string op_date;
		public string ed_date;
	}

	/// <summary>
	/// ScoreAttackRankingId is PascalCase, unlike the other records, so the JSON key must use
	/// exactly that casing to be filled.
	/// </summary>
	[Serializable]
	public class M_ScoreAttackRanking : ScoreAttackRankingBase
	{
		public int ScoreAttackRankingId;
	}
}
