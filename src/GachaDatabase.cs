/*
 * Builds and maintains in-memory gacha and prize tables from either JSON or gacha-list API
 * responses. Setup converts master rows into GachaInfo and PrizeInfo objects and resets their
 * remaining counts. UpdateGacha, UpdatePrize and UpdateStepUp then apply per-user state to those
 * same objects in place, so master setup has to run before them. Lookups scan the tables linearly
 * by gacha id. The active-gacha queries compare each entry's stored unix-second window with
 * AppClient's current time.
 */
using System;
using UnityEngine;

public class GachaDatabase
{
#pragma warning disable 0649
	/// <summary>
	/// The wrapper classes let JsonUtility read a bare JSON array placed under an info key.
	/// </summary>
	[Serializable]
	public class gacha
	{
		public GachaInfo[] info;
	}
#pragma warning restore 0649
	private GachaDatabase.gacha gachaTable;
	
#pragma warning disable 0649
	[Serializable]
	public class prize
	{
		public PrizeInfo[] info;
	}
#pragma warning restore 0649
	private GachaDatabase.prize prizeTable;

	// ガシャ情報を読み込む
	public void SetupGacha(string json)
	{
		this.gachaTable = JsonUtility.FromJson<GachaDatabase.gacha>("{ \"info\": " + json + "}");
		setupGacha();
	}

	// チュートリアルガシャ情報を読み込む
	public bool SetupGacha(WebApiManager.ApiTutorialGashaList.Response response)
	{
		// Only master rows are applied here; no user counts are read.
		return setupGacha(response.m_gasha);
	}

	// ガシャ情報を読み込む
	public bool SetupGacha(WebApiManager.ApiGashaList.Response response)
	{
		// User data is applied only when master rows loaded, so a failed load leaves the old
		// entries without fresh user counts.
		if(setupGacha(response.m_gasha))
		{
			UpdateGacha(response.u_gasha);
			return true;
		}
		return false;
	}

	// ガシャ情報を読み込む
	private bool setupGacha(WebApiManager.M_Gasha[] m_gasha_list)
	{
		if(m_gasha_list != null && m_gasha_list.Length > 0)
		{
			int len = m_gasha_list.Length;
			this.gachaTable = new GachaDatabase.gacha();
			this.gachaTable.info = new GachaInfo[len];
			for(int i = 0; i < len; i++)
			{
				WebApiManager.M_Gasha masterData = m_gasha_list[i];
				this.gachaTable.info[i] = new GachaInfo();
				this.gachaTable.info[i].Id = masterData.gasha_id;
				this.gachaTable.info[i].Name = masterData.gasha_name;
				this.gachaTable.info[i].Type = (GachaType)masterData.gasha_type;
				this.gachaTable.info[i].Coin = masterData.consume_coin;
				this.gachaTable.info[i].Coin10 = masterData.consume_coin_multi;
				this.gachaTable.info[i].Dia = masterData.consume_dia;
				this.gachaTable.info[i].Dia10 = masterData.consume_dia_multi;
				this.gachaTable.info[i].PaidDia = masterData.consume_purchase_dia;
				this.gachaTable.info[i].PaidDia10 = masterData.consume_purchase_dia_multi;
				this.gachaTable.info[i].Ticket1 = new GachaConsumeTicket();
				this.gachaTable.info[i].Ticket1.Id = masterData.gasha_ticket_id;
				this.gachaTable.info[i].Ticket1.Num = masterData.consume_ticket;
				this.gachaTable.info[i].Ticket1.Num10 = masterData.consume_ticket_multi;
				this.gachaTable.info[i].Ticket2 = new GachaConsumeTicket();
				this.gachaTable.info[i].Ticket2.Id = masterData.gasha_ticket_id_specific;
				this.gachaTable.info[i].Ticket2.Num = masterData.consume_ticket_specific;
				this.gachaTable.info[i].Ticket2.Num10 = masterData.consume_ticket_multi_specific;
				this.gachaTable.info[i].RewardIdBox = masterData.reward_management_id_box;
				this.gachaTable.info[i].RewardId10 = masterData.reward_management_id_multi;
				this.gachaTable.info[i].LimitCount = masterData.limit_count;
				this.gachaTable.info[i].LoopCount = masterData.loop_count;
				// op_date and ed_date are parsed with DateTime.Parse and stored as unix seconds
				// through AppClient. An unparsable date throws FormatException, which stops the
				// rest of the conversion.
				this.gachaTable.info[i].StartTime = AppClient.GetUnixSeconds(DateTime.Parse(masterData.op_date));
				this.gachaTable.info[i].EndTime = AppClient.GetUnixSeconds(DateTime.Parse(masterData.ed_date));
				this.gachaTable.info[i].NewsUrl = masterData.news_url;
				this.gachaTable.info[i].MovieUrl = masterData.url_scheme;
				this.gachaTable.info[i].BannerFile = masterData.banner_url;
			}
			setupGacha();
			return true;
		}
		// An empty or missing list keeps any existing table, or else creates an empty one, so
		// later lookups see a zero-length array instead of null.
		if(this.gachaTable == null)
		{
			this.gachaTable = new GachaDatabase.gacha();
			this.gachaTable.info = new GachaInfo[0];
		}
		return false;
	}

	private void setupGacha()
	{
		// Every entry's RemainCount starts equal to its LimitCount; UpdateGacha later subtracts
		// the user's pulls.
		for( int i = 0; i < this.gachaTable.info.Length; ++i )
		{
			this.gachaTable.info[i].RemainCount = this.gachaTable.info[i].LimitCount;
		}
	}

	/// <summary>
	/// ガシャの情報を更新する。回数やステップやループ回数など。
	/// </summary>
	public void UpdateGacha(WebApiManager.U_Gasha[] u_gasha_list)
	{
		if(u_gasha_list != null)
		{
			for(int i = 0; i < u_gasha_list.Length; i++)
			{
				WebApiManager.U_Gasha userData = u_gasha_list[i];
				GachaInfo gachaInfo = GetGacha(userData.gasha_id);
				if(gachaInfo != null)
				{
					// Remaining pulls are the limit minus the user's count, clamped at zero, so a
					// limit of 10 with 12 pulls gives 0.
					gachaInfo.RemainCount = gachaInfo.LimitCount - userData.count;
					if(gachaInfo.RemainCount < 0) gachaInfo.RemainCount = 0;

					// The U_Gasha copy is created once per GachaInfo and overwritten field by
					// field on later updates. Ids absent from the table are ignored.
					if(gachaInfo.u_gasha == null)
					{
						gachaInfo.u_gasha = new WebApiManager.U_Gasha();
					}
					gachaInfo.u_gasha.gasha_id = userData.gasha_id;
					gachaInfo.u_gasha.count = userData.count;
					gachaInfo.u_gasha.step = userData.step;
					gachaInfo.u_gasha.remaining_loop_count = userData.remaining_loop_count;
				}
			}
		}
	}

	/// <summary>
	/// ガシャの情報をステップアップガシャ用に差し替える。
	/// </summary>
	public void UpdateStepUp(GachaInfo info)
	{
		if(info.Type == GachaType.StepUp)
		{
			WebApiManager.ApiGashaList.Response gashaResponse = WebApiManager.GashaListResponse;
			// Matches the step row for this gacha at the user's current step. It can only match
			// after UpdateGacha has set u_gasha. The step list comes from
			// WebApiManager.GashaListResponse.
			WebApiManager.M_GashaStep gachaStep = System.Array.Find(gashaResponse.m_gasha_step, (c) => { return c.gasha_id == info.Id && info.u_gasha != null && c.step == info.u_gasha.step; });
			if(gachaStep != null)
			{
				// Costs are overwritten in place: coin and the first ticket are cleared, and
				// diamonds and the second ticket take the step's values. The master costs are gone
				// from this object until the gacha table is set up again.
				info.Coin = 0;
				info.Coin10 = 0;
				info.Dia = gachaStep.consume_dia;
				info.Dia10 = gachaStep.consume_dia_multi;
				info.Ticket1.Id = 0;
				info.Ticket1.Num = 0;
				info.Ticket1.Num10 = 0;
				info.Ticket2.Id = gachaStep.gasha_ticket_id_specific;
				info.Ticket2.Num = gachaStep.consume_ticket_specific;
				info.Ticket2.Num10 = gachaStep.consume_ticket_multi_specific;
			}
		}
	}

	//
	// ガシャ
	// 
	public int GetGachaCount()
	{
		return this.gachaTable.info.Length;
	}

	public GachaInfo[] GetGachaAll()
	{
		return this.gachaTable.info;
	}

	public GachaInfo GetGacha(int gacha_id)
	{
		return Array.Find(this.gachaTable.info, (GachaInfo c) => c.Id == gacha_id);
	}

	public GachaInfo[] GetActiveGachaByType(GachaType gacha_type)
	{
		return Array.FindAll(this.gachaTable.info, (GachaInfo c) => {
			if(c.Type == gacha_type)
			{
				// Stored seconds are turned back into a DateTime from AppClient.BaseUnixTime, and
				// both ends of the window count as active.
				DateTime st = AppClient.BaseUnixTime + TimeSpan.FromSeconds(c.StartTime);
				DateTime et = AppClient.BaseUnixTime + TimeSpan.FromSeconds(c.EndTime);
				DateTime nt = AppClient.CurrentDateTime;
				return (st <= nt && et >= nt);
			}
			else
				return false;
		});
	}

	public GachaInfo[] GetActiveGachaAll()
	{
		return Array.FindAll(this.gachaTable.info, (GachaInfo c) => {
			DateTime st = AppClient.BaseUnixTime + TimeSpan.FromSeconds(c.StartTime);
			DateTime et = AppClient.BaseUnixTime + TimeSpan.FromSeconds(c.EndTime);
			DateTime nt = AppClient.CurrentDateTime;
			return (st <= nt && et >= nt);
		});
	}

	public string GetGachaName(int gacha_id)
	{
		GachaInfo gacha = GetGacha(gacha_id);
		// If no entry has this id, gacha is null and this line throws.
		return gacha.Name;
	}

	//
	// プライズ
	// 
	public void SetupPrize(string json)
	{
		this.prizeTable = JsonUtility.FromJson<GachaDatabase.prize>("{ \"info\": " + json + "}");
		// JSON prizes start with their full Num in stock.
		for(int i = 0; i < this.prizeTable.info.Length; i++)
		{
			PrizeInfo prizeInfo = this.prizeTable.info[i];
			prizeInfo.Remain = prizeInfo.Num;
		}
		setupPrize();
	}
	public bool SetupPrize(WebApiManager.ApiGashaList.Response response)
	{
		// 各IDのアイテムをPrizeInfo型に組み直す。
		int num_1 = response.m_gasha_lottery != null ? response.m_gasha_lottery.Length : 0;
		int num_2 = response.m_gasha_box != null ? response.m_gasha_box.Length : 0;
		int num_3 = response.m_gasha_step_lottery != null ? response.m_gasha_step_lottery.Length : 0;
		// The three source arrays are packed into one table in the order lottery, box, step
		// lottery, with offset marking where each block starts. For example, 3, 2 and 4 rows fill
		// slots 0-2, 3-4 and 5-8.
		int num_all = num_1 + num_2 + num_3;
		if(num_all > 0)
		{
			WebApiManager.M_GashaCategory[] m_gasha_category = response.m_gasha_category;

			this.prizeTable = new GachaDatabase.prize();
			this.prizeTable.info = new PrizeInfo[num_all];
			
			int offset = 0;
			{
				// m_gasha_lottery の変換
				if(num_1 > 0)
				{
					for(int i = 0; i < num_1; i++)
					{
						WebApiManager.M_GashaLottery m_gasha_lottery = response.m_gasha_lottery[i];

						this.prizeTable.info[offset + i] = new PrizeInfo();
						this.prizeTable.info[offset + i].Id = m_gasha_lottery.gasha_id;
						this.prizeTable.info[offset + i].Group	= (PrizeGroup)m_gasha_lottery.gasha_category_id;
						this.prizeTable.info[offset + i].UnitId = m_gasha_lottery.unit_id;
						// Lottery prizes are single items, so Num and Remain are both 1.
						// PickupFlag is copied only when a category with the same id exists.
						this.prizeTable.info[offset + i].Num	= this.prizeTable.info[offset + i].Remain = 1;
						WebApiManager.M_GashaCategory gasha_category = System.Array.Find(m_gasha_category, (c) => { return c.gasha_category_id == m_gasha_lottery.gasha_category_id; });
						if( gasha_category != null )
						{
							this.prizeTable.info[offset + i].PickupFlag = gasha_category.pickup_flag;
						}
					}
					offset += num_1;
				}
			}

			{
				// m_gasha_box の変換
				if(num_2 > 0)
				{
					for(int i = 0; i < num_2; i++)
					{
						WebApiManager.M_GashaBox m_gasha_box = response.m_gasha_box[i];

						this.prizeTable.info[offset + i] = new PrizeInfo();
						this.prizeTable.info[offset + i].Id = m_gasha_box.gasha_id;
						this.prizeTable.info[offset + i].UnitId = m_gasha_box.unit_id;
						this.prizeTable.info[offset + i].BoxId = m_gasha_box.gasha_box_id;
						this.prizeTable.info[offset + i].Num	= this.prizeTable.info[offset + i].Remain = m_gasha_box.unit_count;
						// Box stock starts at unit_count and drops by what the user has already
						// drawn from that box, when a user record for the box exists.
						WebApiManager.U_GashaBox u_gasha_box = response.u_gasha_box != null ? System.Array.Find(response.u_gasha_box, (c) => { return c.gasha_box_id == m_gasha_box.gasha_box_id; }) : null;
						if(u_gasha_box != null)
						{
							this.prizeTable.info[offset + i].Remain -= u_gasha_box.unit_count;
						}
					}
					offset += num_2;
				}
			}

			{
				// m_gasha_step_lottery の変換
				if(num_3 > 0)
				{
					for( int i = 0; i < num_3; i++ )
					{
						WebApiManager.M_GashaStepLottery m_gasha_step_lottery = response.m_gasha_step_lottery[i];

						this.prizeTable.info[offset + i] = new PrizeInfo();
						this.prizeTable.info[offset + i].Id = m_gasha_step_lottery.gasha_id;
						this.prizeTable.info[offset + i].Group	= (PrizeGroup)m_gasha_step_lottery.gasha_step_category_id;
						this.prizeTable.info[offset + i].UnitId	= m_gasha_step_lottery.unit_id;
						// Each step lottery row needs a matching step category, which supplies
						// StepId and IsFixed.
						WebApiManager.M_GashaStepCategory m_gasha_step_category = Array.Find( response.m_gasha_step_category, c=>c.gasha_step_category_id == m_gasha_step_lottery.gasha_step_category_id);
						this.prizeTable.info[offset + i].StepId		= m_gasha_step_category.gasha_step_id;
						this.prizeTable.info[offset + i].IsFixed	= m_gasha_step_category.fixed_flag;
						this.prizeTable.info[offset + i].Num = this.prizeTable.info[offset + i].Remain = 1;
					}
					offset += num_3;
				}
			}

			setupPrize();
			return true;
		}
		// With all three arrays empty, the previous prize table is kept.
		return false;
	}
	
	public bool SetupPrize(WebApiManager.ApiTutorialGashaList.Response response)
	{
		// 各IDのアイテムをPrizeInfo型に組み直す。
		int num_2 = response.m_gasha_box != null ? response.m_gasha_box.Length : 0;
		// Tutorial prizes come only from box rows, with full stock and no user deductions.
		int num_all = num_2;
		if(num_all > 0)
		{
			this.prizeTable = new GachaDatabase.prize();
			this.prizeTable.info = new PrizeInfo[num_all];
			
			int offset = 0;
			
			{
				// m_gasha_box の変換
				if(num_2 > 0)
				{
					for(int i = 0; i < num_2; i++)
					{
						WebApiManager.M_GashaBox m_gasha_box = response.m_gasha_box[i];

						this.prizeTable.info[offset + i] = new PrizeInfo();
						this.prizeTable.info[offset + i].Id		= m_gasha_box.gasha_id;
						this.prizeTable.info[offset + i].UnitId = m_gasha_box.unit_id;
						this.prizeTable.info[offset + i].BoxId	= m_gasha_box.gasha_box_id;
						this.prizeTable.info[offset + i].Num	= this.prizeTable.info[offset + i].Remain = m_gasha_box.unit_count;
					}
					offset += num_2;
				}
			}

			
			setupPrize();
			return true;
		}
		return false;
	}
	
	private void setupPrize()
	{
	}
	
	/// <summary>
	/// プライズの情報を更新する。残数を減らす。
	/// </summary>
	public void UpdatePrize(WebApiManager.U_GashaBox[] u_gasha_box)
	{
		// Each user box record removes one unit from the first prize with that BoxId, and records
		// with no matching prize are skipped. The argument must not be null.
		for(int i = 0; i < u_gasha_box.Length; i++)
		{
			PrizeInfo prizeInfo = System.Array.Find(this.prizeTable.info, (c) => { return c.BoxId == u_gasha_box[i].gasha_box_id; } );
			if(prizeInfo != null)
			{
				prizeInfo.Remain--;
			}
		}
	}

	public PrizeInfo GetPrize(int gacha_id)
	{
		// Returns only the first prize of a gacha; GetPrizeAll returns all of them in table order.
		return Array.Find(this.prizeTable.info, (c) => { return c.Id == gacha_id; } );
	}

	public PrizeInfo[] GetPrizeAll(int gacha_id)
	{
		return Array.FindAll(this.prizeTable.info, (c) => { return c.Id == gacha_id; } );
	}
}
