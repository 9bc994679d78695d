// Stand-in server's answers, one small function per api/<group>/<name>.json the client posts.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		// Calls that need no session (ssid cookie).
		static readonly HashSet<string> Open = new HashSet<string> { "base/start", "base/master", "base/auth", "base/regist",
			"transfer/confirm", "transfer/execute" };

		// The full player state, sent on every call that changes it (the client replaces its lists with these).
		static readonly string[] PlayerFields = { "u_player", "u_unit_set", "u_unit_favorite", "u_story_card_set", "u_unit",
			"u_unit_skill_ticket", "u_room", "u_prm_room", "u_prm_room_item", "u_chara_item", "u_story_card",
			"u_story_card_highest_score", "u_bingcard", "u_bingcard_clear", "u_item", "u_prm_item", "u_gasha_ticket",
			"u_product", "u_treasure_box" };

		// Reward types as the server numbers them (RewardDatabase.cs).
		const int RewardCoin = 1, RewardDia = 2, RewardStamina = 4, RewardGoldTicket = 11, RewardSilverTicket = 12,
			RewardSkillTicket = 21, RewardLevelTicket = 31, RewardBondsTicket = 41, RewardBoost1 = 51,
			RewardUnit = 101, RewardItem = 301, RewardGashaTicket = 401, RewardTreasureBox = 501;
		const int StaminaMax = 5;

		Dictionary<string, Func<Call, JObject>> handlers;
		Dictionary<string, Func<Call, JObject>> Handlers { get { return handlers ?? (handlers = NewHandlers()); } }

		Dictionary<string, Func<Call, JObject>> NewHandlers()
		{
			var h = new Dictionary<string, Func<Call, JObject>> {
				["base/start"] = c => null,
				["base/master"] = c => MasterResponse(),
				["base/auth"] = Auth,
				["base/regist"] = Regist,
				["base/player"] = c => { TickStamina(); return Full(new JObject { ["transfer_code"] = State.TransferCode ?? "", ["this_month_charge"] = State.ThisMonthCharge }); },
				["base/date"] = Date,
				["base/interval"] = Interval,
				["bonds/event"] = c => Bonds(c, "u_room", "room_no", "bonds_event_id", "TalkExp", "TalkCoin"),
				["prmbonds/event"] = c => Bonds(c, "u_prm_room", "prm_room_no", "prm_bonds_event_id", "PRMTalkExp", "PRMTalkCoin"),
				["visit/event"] = Visit,
				["box/list"] = c => new JObject { ["u_box"] = A("u_box") },
				["box/get"] = BoxGet,
				["box/history"] = c => new JObject { ["u_box_history"] = A("u_box_history") },
				["treasurebox/open"] = c => TreasureBox(c, false),
				["treasurebox/openmulti"] = c => TreasureBox(c, true),
				["unit/set"] = UnitSet,
				["unit/favorite"] = c => { Unit((ulong)c.Req["unit_id"]); D["u_unit_favorite"] = new JObject { ["unit_id"] = c.Req["unit_id"] }; return Full(); },
				["unit/level"] = UnitLevel,
				["unit/skillticket"] = c => UseTicket(c, "skill_ticket", "skill_exp", "SkillTicketExp"),
				["unit/levelticket"] = c => UseTicket(c, "level_ticket", "unit_exp", "LevelTicketExp"),
				["item/purchase"] = c => Purchase(c, "item_id_list", "m_item", "ItemId", "u_item", "item_id"),
				["prmitem/purchase"] = c => Purchase(c, "prm_item_id_list", "m_prm_item", "PrmItemId", "u_prm_item", "prm_item_id"),
				["room/release"] = c => { Room(c, "u_room", "room_no")["is_release"] = true; return new JObject { ["u_room"] = A("u_room") }; },
				["room/unit"] = RoomUnit,
				["room/unitforce"] = RoomUnit,
				["room/roommate"] = RoomRoommate,
				["room/roommateforce"] = RoomRoommate,
				["room/item"] = RoomItem,
				["prmroom/release"] = c => { Room(c, "u_prm_room", "prm_room_no")["is_release"] = true; return new JObject { ["u_prm_room"] = A("u_prm_room") }; },
				["prmroom/item"] = PrmRoomItem,
				["prmroom/unitreserve"] = PrmRoomUnitReserve,
				["scoreattack/ranking"] = c => new JObject { ["ranking_info"] = Ranking(), ["prev_ranking_info"] = Ranking() },
				["player/name"] = c => SetPlayer(c, "player_name", 10),
				["player/greetings"] = c => SetPlayer(c, "greetings", 40),
				["player/birthday"] = c => SetPlayer(c, "birthday", 10),
				["player/stamina"] = Stamina,
				["transfer/publish"] = TransferPublish,
				["transfer/confirm"] = TransferConfirm,
				["transfer/execute"] = TransferExecute,
				["twitter/status"] = c => new JObject { ["is_login"] = false },
				["gasha/list"] = c => GashaList(),
				["challenge/list"] = c => ChallengeList(),
				["challenge/get"] = ChallengeGet,
				["challenge/weeklyget"] = ChallengeGet,
				["challenge/dailyget"] = ChallengeGet,
				["challenge/eventget"] = ChallengeGet,
				["friend/follow"] = c => { OtherPlayer((long)c.Req["public_id"]); if (!State.Follows.Contains((long)c.Req["public_id"])) State.Follows.Add((long)c.Req["public_id"]); return null; },
				["friend/unfollow"] = c => { State.Follows.Remove((long)c.Req["public_id"]); return null; },
				["friend/unfollower"] = c => { State.Followers.Remove((long)c.Req["public_id"]); return null; },
				["friend/followids"] = c => new JObject { ["follow_count"] = State.Follows.Count, ["follow_ids"] = new JArray(State.Follows) },
				["friend/followerids"] = c => new JObject { ["follower_count"] = State.Followers.Count, ["follower_ids"] = new JArray(State.Followers) },
				["friend/ids"] = c => new JObject { ["follow_count"] = State.Follows.Count, ["follow_ids"] = new JArray(State.Follows),
					["follower_count"] = State.Followers.Count, ["follower_ids"] = new JArray(State.Followers) },
				["friend/followlist"] = c => new JObject { ["u_follow"] = Players(c.Req["follow_ids"]) },
				["friend/followerlist"] = c => new JObject { ["u_follower"] = Players(c.Req["follower_ids"]) },
				["friend/list"] = c => new JObject { ["u_follow"] = Players(c.Req["follow_ids"]), ["u_follower"] = Players(c.Req["follower_ids"]) },
				["friend/search"] = c => new JObject { ["search_player"] = VisitPlayer(OtherPlayer((long)c.Req["public_id"])) },
				["friend/room"] = c => new JObject { ["player_room"] = OtherPlayer((long)c.Req["public_id"])["room"] },
				["friend/bene"] = FriendBene,
				["shop/androidcheck"] = c => new JObject { ["token"] = State.PublicId.ToString() },
				["shop/androidverify"] = c => { throw new ApiError(434, 2, "The purchase could not be verified."); },
				["shop/errorlog"] = c => null,
				["puzzle/start"] = PuzzleStart,
				["puzzle/scoreattackstart"] = PuzzleStart,
				["puzzle/bingstart"] = PuzzleStart,
				["puzzle/result"] = c => PuzzleResult(c, null),
				["puzzle/scoreattackresult"] = c => PuzzleResult(c, "scoreattack"),
				["puzzle/bingresult"] = c => PuzzleResult(c, "bing"),
				["puzzle/retire"] = c => { State.Battle = null; return null; },
				["puzzle/scoreattackretire"] = c => { State.Battle = null; return null; },
				["puzzle/bingretire"] = c => { State.Battle = null; return null; },
				["tutorial/progress"] = c => { P["tutorial_progress"] = (int)c.Req["tutorial_progress"]; return null; },
				["tutorial/spot"] = c => { P["tutorial_spot"] = (uint)c.Req["tutorial_spot"]; return null; },
				["tutorial/gashalist"] = TutorialGashaList,
				["tutorial/gashaboxticket"] = TutorialGashaBoxTicket,
				["tutorial/gashadecide"] = TutorialGashaDecide,
			};
			foreach (string type in new[] { "normal", "premium", "box" })
			{
				foreach (string kind in new[] { "coin", "dia", "ticket" })
				{
					h["gasha/" + type + kind] = c => Gasha(c, kind, 1);
					h["gasha/" + type + kind + "multi"] = c => Gasha(c, kind, 10);
				}
			}
			h["gasha/stepdiamulti"] = c => Gasha(c, "dia", 10);
			h["gasha/stepticketmulti"] = c => Gasha(c, "ticket", 10);
			return h;
		}

		// ---- state helpers ----
		JObject D { get { return State.Data; } }
		JObject P { get { return State.Player; } }
		JArray A(string field) { return (JArray)D[field]; }
		long Get(string field) { return (long)P[field]; }
		void Add(string field, long n) { P[field] = (long)P[field] + n; }
		static readonly Random random = new Random();

		void Pay(string field, long cost, int status)
		{
			if (Get(field) < cost)
			{
				throw new ApiError(status, 2, "Not enough " + field + ".");
			}
			Add(field, -cost);
		}

		// Diamonds: free ones first, then paid ones.
		void PayDia(long cost, int status)
		{
			if (Get("free_dia") + Get("dia") < cost)
			{
				throw new ApiError(status, 2, "Not enough diamonds.");
			}
			long free = Math.Min(cost, Get("free_dia"));
			Add("free_dia", -free);
			Add("dia", -(cost - free));
		}

		JObject Full(JObject extra = null)
		{
			var res = new JObject();
			foreach (string f in PlayerFields)
			{
				res[f] = D[f].DeepClone();
			}
			int boxes = A("u_box").Count;
			res["box_count"] = boxes;
			res["box_hash"] = string.Join(",", A("u_box").Select(b => (string)b["box_no"])).GetHashCode().ToString("x8");
			res["challenge_count"] = ChallengeRows().Count(r => (bool)r["clear_flag"] && !(bool)r["get_flag"]);
			if (extra != null)
			{
				res.Merge(extra);
			}
			return res;
		}

		JObject Unit(ulong unitId)
		{
			var unit = (JObject)A("u_unit").FirstOrDefault(u => (ulong)u["unit_id"] == unitId);
			if (unit == null)
			{
				throw new ApiError(452, 1, "No such unit.");
			}
			return unit;
		}

		JObject Row(string table, string key, long id, int status = 431)
		{
			var row = (JObject)((JArray)MasterData[table]).FirstOrDefault(r => (long)r[key] == id);
			if (row == null)
			{
				throw new ApiError(status, 1, table + " " + id + " not found.");
			}
			return row;
		}

		JToken Global(string name) { return MasterData["m_global_setting"][name]; }

		// ---- master data: data/master.json (settings) + data/master/<field>.json (one table each) ----
		JObject masterData;
		JObject MasterData
		{
			get
			{
				if (masterData == null)
				{
					var m = (JObject)ReadJson("master.json");
					foreach (string file in System.IO.Directory.GetFiles(System.IO.Path.Combine(DataDir, "master"), "*.json"))
					{
						m[System.IO.Path.GetFileNameWithoutExtension(file)] = JToken.Parse(System.IO.File.ReadAllText(file));
					}
					masterData = m;
				}
				return masterData;
			}
		}

		JObject MasterResponse()
		{
			var res = (JObject)MasterData.DeepClone();
			res["base_url_assetbundle"] = BaseUrl + "ab/";
			res["url_support"] = BaseUrl + "webview/support.html";
			res["asset_bundle_version"] = AssetBundleVersion;
			return res;
		}

		// ---- base ----
		JObject Auth(Call c)
		{
			if (!State.Registered || c.Uuid != State.Uuid)
			{
				throw new ApiError(432, 1, "Player not found.");
			}
			State.Ssid = Guid.NewGuid().ToString("N");
			c.SetCookie = "ssid=" + State.Ssid;
			return new JObject { ["public_id"] = State.PublicId };
		}

		JObject Regist(Call c)
		{
			string name = (string)c.Req["player_name"];
			if (string.IsNullOrWhiteSpace(name) || name.Length > 10)
			{
				throw new ApiError(432, 2, "This name cannot be used.");
			}
			var fresh = PlayerState.New(ReadJson("player.json"));
			fresh.Registered = true;
			fresh.Uuid = c.Uuid;
			fresh.PublicId = 100000000 + random.Next(1, 99999999);
			fresh.Player["player_name"] = name;
			fresh.Player["stamina_recovery_date"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
			State = fresh;
			return null;
		}

		JObject Date(Call c)
		{
			TickStamina();
			var bonuses = (JArray)ReadJson("login_bonus.json");
			bool firstToday = State.LoginDay != Today;
			if (firstToday)
			{
				State.LoginDay = Today;
				State.LoginCount++;
				// a day's bonds event in each room with an owner: another of the player's units visits
				foreach (var room in A("u_room").Where(r => (bool)r["is_release"] && (ulong)r["unit_id"] > 0))
				{
					var guest = A("u_unit").FirstOrDefault(u => (ulong)u["unit_id"] != (ulong)room["unit_id"]);
					if (guest != null)
					{
						room["visit_unit_id"] = guest["unit_id"];
						room["bonds_event_id"] = 1;
					}
				}
				// and in each premium room with a reserved unit
				foreach (var room in A("u_prm_room").Where(r => (bool)r["is_release"] && Enumerable.Range(1, 6).Any(i => (ulong)r["unit_id" + i] > 0)))
				{
					room["prm_bonds_event_id"] = 1;
				}
			}
			foreach (JObject bonus in bonuses)
			{
				int loop = ((JArray)bonus["reward"]).Count;
				int day = (bool)bonus["loop_flag"] ? (State.LoginCount - 1) % loop + 1 : Math.Min(State.LoginCount, loop);
				bonus["login_cnt"] = day;
				bonus["pop_up_flag"] = firstToday;
				if (firstToday)
				{
					var reward = (JObject)((JArray)bonus["reward"]).FirstOrDefault(r => (int)r["days_no"] == day);
					if (reward != null)
					{
						GrantManagement((int)reward["reward_management_id1"]);
					}
				}
			}
			var res = Full(new JObject { ["this_month_charge"] = State.ThisMonthCharge, ["bene"] = P["bene"],
				["u_login"] = new JObject { ["login_cnt"] = State.LoginCount }, ["m_login_bonus"] = bonuses });
			return res;
		}

		JObject Interval(Call c)
		{
			var banners = (JArray)ReadJson("banner.json");
			foreach (JObject b in banners)
			{
				b["banner_url"] = BaseUrl + (string)b["banner_url"];
			}
			var guest = State.PendingVisit == 0 ? null : OtherPlayer(State.PendingVisit);
			var res = Full(new JObject { ["m_banner"] = banners, ["score_attack_ranking_info"] = new JArray(),
				["u_visit_player"] = new JObject { ["visit_public_id"] = State.PendingVisit, ["visit_event_id"] = guest == null ? 0 : 1,
					["unit_id"] = guest == null ? 0 : guest["unit_id"] } });
			return res;
		}

		// ---- mansion ----
		void TickStamina()
		{
			DateTime since;
			int step = (int)Global("StaminaRecoveryTime");
			if (!DateTime.TryParse((string)P["stamina_recovery_date"], out since) || Get("stamina") >= StaminaMax)
			{
				since = DateTime.Now;
			}
			int hearts = (int)((DateTime.Now - since).TotalSeconds / step);
			if (hearts > 0)
			{
				P["stamina"] = Math.Min(StaminaMax, Get("stamina") + hearts);
				since = since.AddSeconds(hearts * step);
			}
			P["stamina_recovery_date"] = since.ToString("yyyy-MM-dd HH:mm:ss");
			P["stamina_next_recovery_time"] = Get("stamina") >= StaminaMax ? 0 : step - (int)(DateTime.Now - since).TotalSeconds;
		}

		void GainMansionExp(long exp)
		{
			Add("mansion_exp", exp);
			while (true)
			{
				var level = ((JArray)MasterData["m_mansion_level"]).FirstOrDefault(r => (int)r["MansionLevel"] == (int)Get("mansion_level"));
				var next = ((JArray)MasterData["m_mansion_level"]).FirstOrDefault(r => (int)r["MansionLevel"] == (int)Get("mansion_level") + 1);
				if (level == null || next == null || (ulong)P["mansion_exp"] < (ulong)level["Next"])
				{
					return;
				}
				Add("mansion_level", 1);
				Add("coin", (int)next["Coin"]);
				// the level's room is unlocked: the player releases it (room/release)
				if (!A("u_room").Any(r => (int)r["room_no"] == (int)next["RoomNo"]))
				{
					A("u_room").Add(new JObject { ["room_no"] = next["RoomNo"], ["unit_id"] = 0, ["roommate_unit_id"] = 0, ["bonds_event_id"] = 0,
						["visit_unit_id"] = 0, ["is_release"] = false });
				}
				// and its premium room likewise (prmroom/release)
				if ((int)next["PRMRoomNo"] > 0 && !A("u_prm_room").Any(r => (int)r["prm_room_no"] == (int)next["PRMRoomNo"]))
				{
					var prm = new JObject { ["prm_room_no"] = next["PRMRoomNo"], ["prm_bonds_event_id"] = 0, ["is_release"] = false };
					for (int i = 1; i <= 6; i++)
					{
						prm["unit_id" + i] = 0;
						prm["selected_unit_flag" + i] = false;
					}
					A("u_prm_room").Add(prm);
				}
			}
		}

		JObject Room(Call c, string list, string key)
		{
			var room = (JObject)A(list).FirstOrDefault(r => (int)r[key] == (int)c.Req[key]);
			if (room == null)
			{
				throw new ApiError(list == "u_room" ? 456 : 465, 1, "No such room.");
			}
			return room;
		}

		JObject Bonds(Call c, string list, string key, string eventField, string expField, string coinField)
		{
			var room = Room(c, list, key);
			if (!(bool)room["is_release"])
			{
				throw new ApiError(list == "u_room" ? 457 : 466, 1, "The room is closed.");
			}
			if ((int)room[eventField] == 0)
			{
				throw new ApiError(list == "u_room" ? 457 : 466, 2, "No bonds event in this room.");
			}
			if (list == "u_room")
			{
				room["visit_unit_id"] = 0;
			}
			var level = Row("m_mansion_level", "MansionLevel", Get("mansion_level"));
			long exp = (long)level[expField], coin = (long)level[coinField];
			GainMansionExp(exp);
			Add("coin", coin);
			room[eventField] = 0;
			return Full(new JObject { ["mansion_exp"] = exp, ["coin"] = coin });
		}

		JObject Visit(Call c)
		{
			if (State.PendingVisit == 0)
			{
				throw new ApiError(461, 1, "No visit to collect.");
			}
			var guest = OtherPlayer(State.PendingVisit);
			State.PendingVisit = 0;
			Add("bene", 1);
			return Full(new JObject { ["reward_management_id"] = 0, ["visit_player"] = VisitPlayer(guest), ["visit_player_room"] = guest["room"],
				["u_visit_player"] = new JObject { ["visit_public_id"] = 0, ["visit_event_id"] = 0, ["unit_id"] = 0 } });
		}

		JObject RoomUnit(Call c)
		{
			foreach (var ru in (JArray)c.Req["room_unit_list"])
			{
				var room = Room(new Call { Req = (JObject)ru }, "u_room", "room_no");
				if ((ulong)ru["unit_id"] != 0)
				{
					Unit((ulong)ru["unit_id"]);
				}
				room["unit_id"] = ru["unit_id"];
			}
			return new JObject { ["u_room"] = A("u_room") };
		}

		JObject RoomRoommate(Call c)
		{
			var room = Room(c, "u_room", "room_no");
			if ((ulong)c.Req["roommate_unit_id"] != 0)
			{
				Unit((ulong)c.Req["roommate_unit_id"]);
			}
			room["roommate_unit_id"] = c.Req["roommate_unit_id"];
			return new JObject { ["u_room"] = A("u_room") };
		}

		JObject RoomItem(Call c)
		{
			int chara = (int)c.Req["chara_id"];
			var items = A("u_chara_item");
			foreach (var old in items.Where(i => (int)i["chara_id"] == chara).ToList())
			{
				old.Remove();
			}
			foreach (var id in (JArray)c.Req["item_id_list"])
			{
				items.Add(new JObject { ["chara_id"] = chara, ["item_id"] = id });
			}
			return new JObject { ["u_chara_item"] = items };
		}

		JObject PrmRoomItem(Call c)
		{
			int no = (int)Room(c, "u_prm_room", "prm_room_no")["prm_room_no"];
			var items = A("u_prm_room_item");
			foreach (var old in items.Where(i => (int)i["prm_room_no"] == no).ToList())
			{
				old.Remove();
			}
			foreach (var id in (JArray)c.Req["prm_item_id_list"])
			{
				items.Add(new JObject { ["prm_room_no"] = no, ["prm_item_id"] = id });
			}
			return new JObject { ["u_prm_room_item"] = items };
		}

		JObject PrmRoomUnitReserve(Call c)
		{
			var room = Room(c, "u_prm_room", "prm_room_no");
			for (int i = 1; i <= 6; i++)
			{
				room["unit_id" + i] = c.Req["unit_id" + i];
			}
			return new JObject { ["u_prm_room"] = A("u_prm_room") };
		}

		// Paid as FurnitureShop.buy prices the list: gold tickets (Price3) if any, else silver tickets (Price2), else points (Price1).
		JObject Purchase(Call c, string listField, string table, string key, string owned, string ownedKey)
		{
			long gold = 0, silver = 0, point = 0, exp = 0;
			foreach (var id in (JArray)c.Req[listField])
			{
				var item = Row(table, key, (long)id, 455);
				if (A(owned).Any(i => (int)i[ownedKey] == (int)id))
				{
					throw new ApiError(table == "m_item" ? 455 : 464, 1, "Already owned.");
				}
				gold += (long)item["Price3"];
				silver += (long)item["Price2"];
				point += (long)item["Price1"];
				exp += (long)item["MansionExp"];
			}
			Pay(gold > 0 ? "gold_ticket" : silver > 0 ? "silver_ticket" : "shopping_point", gold > 0 ? gold : silver > 0 ? silver : point, table == "m_item" ? 455 : 464);
			foreach (var id in (JArray)c.Req[listField])
			{
				A(owned).Add(new JObject { [ownedKey] = id });
			}
			GainMansionExp(exp);
			return Full(new JObject { ["mansion_exp"] = exp });
		}

		// ---- units ----
		JObject UnitSet(Call c)
		{
			Unit((ulong)c.Req["leader_unit_id"]);
			Unit((ulong)c.Req["sub_unit_id"]);
			D["u_unit_set"] = new JObject { ["leader_unit_id"] = c.Req["leader_unit_id"], ["sub_unit_id"] = c.Req["sub_unit_id"] };
			return new JObject { ["u_unit_set"] = D["u_unit_set"] };
		}

		JObject UnitLevel(Call c)
		{
			var unit = Unit((ulong)c.Req["unit_id"]);
			int max = (int)unit["max_release_level"];
			if (max >= (int)Global("UnitLvMax"))
			{
				throw new ApiError(452, 2, "The level cap is already at its highest.");
			}
			Pay("coin", (long)Row("m_unit_level", "UnitLevel", max)["Coin"], 452);
			// the next m_unit_level row with a price (CharacterDatabase.GetCharacterNextMaxLevel)
			unit["max_release_level"] = ((JArray)MasterData["m_unit_level"]).Where(r => (int)r["UnitLevel"] > max && (ulong)r["Coin"] != 0)
				.Select(r => (int)r["UnitLevel"]).DefaultIfEmpty(max).Min();
			return Full();
		}

		// Units level by exp along m_unit_level ("Next" = exp needed to reach the next level), up to their release cap.
		void GainUnitExp(JObject unit, long exp)
		{
			unit["unit_exp"] = (ulong)unit["unit_exp"] + (ulong)exp;
			foreach (var row in ((JArray)MasterData["m_unit_level"]).OrderBy(r => (int)r["UnitLevel"]))
			{
				if ((int)row["UnitLevel"] >= (int)unit["unit_level"] && (int)row["UnitLevel"] < (int)unit["max_release_level"]
					&& (ulong)unit["unit_exp"] >= (ulong)row["Next"])
				{
					unit["unit_level"] = (int)row["UnitLevel"] + 1;
				}
			}
		}

		JObject UseTicket(Call c, string ticket, string expField, string perTicket)
		{
			var unit = Unit((ulong)c.Req["unit_id"]);
			int n = (int)c.Req["use_num"];
			if (n <= 0)
			{
				throw new ApiError(468, 1, "Nothing to use.");
			}
			Pay(ticket, n, 452);
			long exp = (long)Global(perTicket) * n;
			if (expField == "unit_exp")
			{
				GainUnitExp(unit, exp);
			}
			else
			{
				unit["skill_exp"] = (int)unit["skill_exp"] + exp;
				SkillLevel(unit);
			}
			return Full();
		}

		// Sets the skill level from skill_exp along the unit's m_skill_level row (CharacterDatabase.GetSkillLevel); true at its top.
		bool SkillLevel(JObject unit)
		{
			var row = Row("m_skill_level", "SkillLevelId", (long)Row("m_unit", "UnitId", (long)unit["unit_id"])["SkillLevelId"]);
			var next = (JArray)row["ExpForNextLevel"];
			int passed = next.Count(e => (int)unit["skill_exp"] >= (int)e);
			unit["skill_level"] = passed == next.Count ? (int)row["MaxLevel"] : passed + 1;
			return (int)unit["skill_level"] >= (int)row["MaxLevel"];
		}

		// Adds a unit (a duplicate raises its skill instead), and tells what changed as a UnitGetInfo.
		JObject AddUnit(ulong unitId)
		{
			Row("m_unit", "UnitId", (long)unitId, 452);
			var unit = (JObject)A("u_unit").FirstOrDefault(u => (ulong)u["unit_id"] == unitId);
			var info = new JObject { ["unit_id"] = unitId, ["is_first_time"] = unit == null };
			if (unit == null)
			{
				unit = new JObject { ["unit_id"] = unitId, ["max_release_level"] = 10, ["unit_level"] = 1, ["unit_exp"] = 0,
					["skill_level"] = 1, ["skill_exp"] = 0, ["awake_level"] = 0, ["overlap_num"] = 0 };
				A("u_unit").Add(unit);
			}
			info["before_skill_level"] = unit["skill_level"];
			info["before_skill_exp"] = unit["skill_exp"];
			if (!(bool)info["is_first_time"])
			{
				unit["overlap_num"] = (int)unit["overlap_num"] + 1;
				unit["skill_exp"] = (int)unit["skill_exp"] + (int)Global("SkillExp");
			}
			info["is_level_max"] = SkillLevel(unit);
			info["after_skill_level"] = unit["skill_level"];
			info["after_skill_exp"] = unit["skill_exp"];
			return info;
		}

		// ---- rewards ----
		JObject Grant(int type, ulong misc, int num)
		{
			string[] tickets = { "gold_ticket", "silver_ticket", "skill_ticket", "level_ticket", "bonds_ticket" };
			int[] ticketTypes = { RewardGoldTicket, RewardSilverTicket, RewardSkillTicket, RewardLevelTicket, RewardBondsTicket };
			if (type == RewardCoin) Add("coin", num);
			else if (type == RewardDia) Add("free_dia", num);
			else if (type == RewardStamina) P["stamina"] = Get("stamina") + num;
			else if (Array.IndexOf(ticketTypes, type) >= 0) Add(tickets[Array.IndexOf(ticketTypes, type)], num);
			else if (type >= RewardBoost1 && type < RewardBoost1 + 4) Add("boost_ticket_" + (type - RewardBoost1 + 1), num);
			else if (type == RewardUnit) AddUnit(misc);
			else if (type == RewardItem)
			{
				if (!A("u_item").Any(i => (ulong)i["item_id"] == misc)) A("u_item").Add(new JObject { ["item_id"] = misc });
			}
			else if (type == RewardGashaTicket) AddCount("u_gasha_ticket", "gasha_ticket_id", "gasha_ticket_num", misc, num);
			else if (type == RewardTreasureBox) AddCount("u_treasure_box", "treasure_box_id", "treasure_box_num", misc, num);
			return new JObject { ["reward_type"] = type, ["misc_id"] = misc, ["num"] = num, ["is_box"] = false };
		}

		// The row of a list whose keys hold fresh's values; fresh, added to the list, when there is none.
		JToken Keep(string list, JObject fresh, params string[] keys)
		{
			var row = A(list).FirstOrDefault(r => keys.All(k => JToken.DeepEquals(r[k], fresh[k])));
			if (row == null)
			{
				A(list).Add(row = fresh);
			}
			return row;
		}

		void AddCount(string list, string key, string count, ulong id, int num)
		{
			var row = Keep(list, new JObject { [key] = id, [count] = 0 }, key);
			row[count] = (int)row[count] + num;
		}

		JObject GrantReward(string table, string key, int id)
		{
			var r = ((JArray)MasterData[table]).FirstOrDefault(x => (int)x[key] == id);
			return r == null ? null : Grant((int)r["RewardType"], (ulong)r["MiscId"], (int)r["Num"]);
		}
		JObject GrantManagement(int id) { return GrantReward("m_reward_management", "RewardManagementId", id); }

		JObject BoxGet(Call c)
		{
			var got = new JArray();
			foreach (var no in (JArray)c.Req["box_no_list"])
			{
				var box = A("u_box").FirstOrDefault(b => (ulong)b["box_no"] == (ulong)no);
				if (box == null)
				{
					throw new ApiError(450, 1, "That present is gone.");
				}
				Grant((int)box["reward_type"], (ulong)box["misc_id"], (int)box["num"]);
				box.Remove();
				box["updated_at"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
				A("u_box_history").Add(box);
				got.Add(no);
			}
			return Full(new JObject { ["get_box_no_list"] = got, ["mansion_exp"] = P["mansion_exp"] });
		}

		JObject TreasureBox(Call c, bool multi)
		{
			int id = (int)c.Req["treasure_box_id"];
			var owned = A("u_treasure_box").FirstOrDefault(t => (int)t["treasure_box_id"] == id);
			if (owned == null || (int)owned["treasure_box_num"] <= 0)
			{
				throw new ApiError(463, 1, "No treasure box to open.");
			}
			var box = Row("m_treasure_box", "treasure_box_id", id, 463);
			int times = multi ? (int)owned["treasure_box_num"] : 1;
			owned["treasure_box_num"] = (int)owned["treasure_box_num"] - times;
			var infos = new JArray();
			var rewards = (JArray)box["reward"];
			for (int i = 0; i < times; i++)
			{
				var pick = rewards[random.Next(rewards.Count)];
				var info = GrantManagement((int)pick["reward_management_id"]);
				if (info != null) infos.Add(info);
			}
			return Full(new JObject { ["treasure_box_get_info"] = infos });
		}

		// ---- player ----
		JObject SetPlayer(Call c, string field, int maxLength)
		{
			string value = (string)c.Req[field];
			if (string.IsNullOrEmpty(value) || value.Length > maxLength)
			{
				throw new ApiError(432, 2, "This " + field + " cannot be used.");
			}
			P[field] = value;
			return null;
		}

		JObject Stamina(Call c)
		{
			TickStamina();
			PayDia((int)Global("StaminaRecoveryPrice"), 432);
			P["stamina"] = Get("stamina") + (int)Global("StaminaRecoveryAmount");
			return new JObject { ["u_player"] = P.DeepClone() };
		}

		JObject TransferPublish(Call c)
		{
			State.TransferCode = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();
			return new JObject { ["transfer_code"] = State.TransferCode };
		}

		JObject TransferConfirm(Call c)
		{
			if ((long)c.Req["public_id"] != State.PublicId || State.TransferCode == null || (string)c.Req["transfer_code"] != State.TransferCode)
			{
				throw new ApiError(433, 1, "The ID or the transfer code is wrong.");
			}
			State.TransferToken = Guid.NewGuid().ToString("N");
			return new JObject { ["token"] = State.TransferToken, ["player_name"] = P["player_name"], ["mansion_level"] = P["mansion_level"],
				["free_dia"] = P["free_dia"], ["dia"] = P["dia"] };
		}

		JObject TransferExecute(Call c)
		{
			if (State.TransferToken == null || (string)c.Req["token"] != State.TransferToken)
			{
				throw new ApiError(433, 2, "The transfer has expired.");
			}
			State.Uuid = c.Uuid;
			State.TransferCode = State.TransferToken = null;
			return null;
		}

		// ---- friends (the other players are data/players.json) ----
		JObject OtherPlayer(long publicId)
		{
			var p = (JObject)((JArray)ReadJson("players.json")).FirstOrDefault(x => (long)x["public_id"] == publicId);
			if (p == null)
			{
				throw new ApiError(460, 1, "No such player.");
			}
			return p;
		}

		JObject VisitPlayer(JToken p)
		{
			long id = (long)p["public_id"];
			return new JObject { ["public_id"] = id, ["player_name"] = p["player_name"], ["mansion_level"] = p["mansion_level"],
				["greetings"] = p["greetings"], ["bene"] = p["bene"], ["highest_score"] = p["highest_score"],
				["is_follow"] = State.Follows.Contains(id), ["is_follower"] = State.Followers.Contains(id), ["unit_id"] = p["unit_id"] };
		}

		JArray Players(JToken ids)
		{
			return new JArray(((JArray)ids ?? new JArray()).Select(id => VisitPlayer(OtherPlayer((long)id))));
		}

		JObject FriendBene(Call c)
		{
			OtherPlayer((long)c.Req["public_id"]);
			Add("bene", 1);
			return new JObject { ["challenge_count"] = Full()["challenge_count"] };
		}

		// RankingInfo: the score attack card the player is on, everyone by highest score, and the same among follows.
		JObject Ranking()
		{
			var all = ((JArray)ReadJson("players.json")).Select(p => (JObject)p).ToList();
			all.Add(new JObject { ["public_id"] = State.PublicId, ["player_name"] = P["player_name"], ["mansion_level"] = P["mansion_level"],
				["unit_id"] = D["u_unit_set"]["leader_unit_id"], ["highest_score"] = P["highest_score"], ["bene"] = P["bene"] });
			all = all.OrderByDescending(p => (ulong)p["highest_score"]).ToList();
			Func<IEnumerable<JObject>, JArray> rows = players =>
			{
				int rank = 0;
				return new JArray(players.Select(p => new JObject {
					["public_id"] = p["public_id"], ["player_name"] = p["player_name"], ["mansion_level"] = p["mansion_level"],
					["unit_id"] = p["unit_id"], ["leader_unit_id"] = p["unit_id"], ["sub_unit_id"] = 0, ["highest_score"] = p["highest_score"],
					["ranking"] = ++rank, ["bene"] = p["bene"], ["entry_flag"] = true }));
			};
			return new JObject { ["story_card_id"] = D["u_story_card_set"]["story_card_id"], ["mission_id"] = D["u_story_card_set"]["mission_id"],
				["ranking_list"] = rows(all),
				["follow_ranking_list"] = rows(all.Where(p => (long)p["public_id"] == State.PublicId || State.Follows.Contains((long)p["public_id"]))) };
		}

		// ---- gasha (data/gasha.json) ----
		JObject GashaList()
		{
			var res = (JObject)ReadJson("gasha.json");
			foreach (JObject g in res["m_gasha"])
			{
				g["banner_url"] = BaseUrl + (string)g["banner_url"];
			}
			res["m_gasha"] = new JArray(res["m_gasha"].Where(g => (int)g["gasha_type"] != 4));
			foreach (var g in res["m_gasha"].Where(g => (int)g["gasha_type"] == 5))
			{
				UserGasha(g);
			}
			res["u_gasha"] = A("u_gasha");
			res["u_gasha_box"] = A("u_gasha_box");
			return res;
		}

		// The player's u_gasha row of a gasha (a step-up one starts at step 1).
		JToken UserGasha(JToken g)
		{
			return Keep("u_gasha", new JObject { ["gasha_id"] = g["gasha_id"], ["count"] = 0, ["step"] = 1, ["remaining_loop_count"] = g["loop_count"] }, "gasha_id");
		}

		// A category by weight, then one of its units (key: the category id field).
		ulong Draw(List<JToken> categories, JToken lottery, string key)
		{
			int roll = random.Next(Math.Max(1, categories.Sum(x => (int)x["weight"])));
			foreach (var cat in categories)
			{
				roll -= (int)cat["weight"];
				if (roll < 0)
				{
					var units = lottery.Where(x => (int)x[key] == (int)cat[key]).ToList();
					return (ulong)units[random.Next(units.Count)]["unit_id"];
				}
			}
			throw new ApiError(451, 1, "This gasha has no prizes.");
		}

		JObject Gasha(Call c, string kind, int times)
		{
			var data = (JObject)ReadJson("gasha.json");
			int id = (int)c.Req["gasha_id"];
			var g = data["m_gasha"].FirstOrDefault(x => (int)x["gasha_id"] == id);
			if (g == null)
			{
				throw new ApiError(451, 1, "No such gasha.");
			}
			var ug = UserGasha(g);
			int type = (int)g["gasha_type"];
			// a step-up gasha is priced and drawn by its current step's rows
			var step = data["m_gasha_step"].FirstOrDefault(x => (int)x["gasha_id"] == id && (int)x["step"] == (int)ug["step"]);
			var price = type == 5 ? step : g;
			// a box gasha draws from what is left in it
			var left = data["m_gasha_box"].Where(b => (int)b["gasha_id"] == id).SelectMany(b => Enumerable.Repeat(b, (int)b["unit_count"]
				- A("u_gasha_box").Where(u => (int)u["gasha_box_id"] == (int)b["gasha_box_id"]).Sum(u => (int)u["unit_count"]))).ToList();
			if (type == 3 && left.Count < times)
			{
				throw new ApiError(451, 3, "The box is empty.");
			}
			string multi = times > 1 ? "_multi" : "";
			if (kind == "coin") Pay("coin", (int)price["consume_coin" + multi], 451);
			else if (kind == "dia") PayDia((int)price["consume_dia" + multi], 451);
			else
			{
				var t = A("u_gasha_ticket").FirstOrDefault(x => (int)x["gasha_ticket_id"] == (int)c.Req["gasha_ticket_id"]);
				string specific = (int)c.Req["gasha_ticket_id"] == (int)price["gasha_ticket_id_specific"] ? "_specific" : "";
				int cost = (int)price["consume_ticket" + multi + specific];
				if (t == null || (int)t["gasha_ticket_num"] < cost)
				{
					throw new ApiError(451, 2, "Not enough tickets.");
				}
				t["gasha_ticket_num"] = (int)t["gasha_ticket_num"] - cost;
			}
			var infos = new JArray();
			var boxDrawn = new JArray();	// u_gasha_box rows of this draw: the client takes one off per row (GachaDatabase.UpdatePrize)
			for (int i = 0; i < times; i++)
			{
				if (type == 3)
				{
					var b = left[random.Next(left.Count)];
					left.Remove(b);
					var taken = Keep("u_gasha_box", new JObject { ["gasha_id"] = id, ["gasha_box_id"] = b["gasha_box_id"], ["unit_count"] = 0 }, "gasha_box_id");
					taken["unit_count"] = (int)taken["unit_count"] + 1;
					boxDrawn.Add(new JObject { ["gasha_id"] = id, ["gasha_box_id"] = b["gasha_box_id"], ["unit_count"] = 1 });
					infos.Add(AddUnit((ulong)b["unit_id"]));
				}
				else if (type == 5)
				{
					infos.Add(AddUnit(Draw(data["m_gasha_step_category"].Where(x => (int)x["gasha_step_id"] == (int)step["gasha_step_id"]
						&& (bool)x["fixed_flag"] == i < (int)step["fixed_num"]).ToList(), data["m_gasha_step_lottery"], "gasha_step_category_id")));
				}
				else
				{
					infos.Add(AddUnit(Draw(data["m_gasha_category"].Where(x => (int)x["gasha_id"] == id).ToList(), data["m_gasha_lottery"], "gasha_category_id")));
				}
			}
			ug["count"] = (int)ug["count"] + 1;
			if (type == 5)
			{
				// the next step, after the last one the first again
				ug["step"] = data["m_gasha_step"].Any(x => (int)x["gasha_id"] == id && (int)x["step"] == (int)ug["step"] + 1) ? (int)ug["step"] + 1 : 1;
			}
			return Full(new JObject { ["unit_get_info"] = infos, ["u_gasha"] = A("u_gasha"), ["u_gasha_box"] = boxDrawn });
		}

		JObject TutorialGashaList(Call c)
		{
			var data = (JObject)ReadJson("gasha.json");
			var tutorial = new JArray(data["m_gasha"].Where(g => (int)g["gasha_type"] == 4));
			foreach (JObject g in tutorial)
			{
				g["banner_url"] = BaseUrl + (string)g["banner_url"];
			}
			return new JObject { ["m_gasha"] = tutorial, ["m_gasha_box"] = data["m_gasha_box"] };
		}

		JObject TutorialGashaBoxTicket(Call c)
		{
			var data = (JObject)ReadJson("gasha.json");
			var box = data["m_gasha_box"].Where(b => (int)b["gasha_id"] == (int)c.Req["gasha_id"]).ToList();
			if (box.Count == 0)
			{
				throw new ApiError(459, 1, "No tutorial gasha.");
			}
			State.TutorialGashaUnit = (ulong)box[random.Next(box.Count)]["unit_id"];
			return new JObject { ["unit_id"] = State.TutorialGashaUnit };
		}

		JObject TutorialGashaDecide(Call c)
		{
			if (State.TutorialGashaUnit == 0 || (bool)P["tutorial_gashadecide_flag"])
			{
				throw new ApiError(459, 2, "Nothing to decide.");
			}
			AddUnit(State.TutorialGashaUnit);
			D["u_unit_favorite"] = new JObject { ["unit_id"] = State.TutorialGashaUnit };	// the client makes it the favourite
			P["tutorial_gashadecide_flag"] = true;
			return null;
		}

		// ---- challenges (data/challenge.json); progress counts battles won ----
		IEnumerable<JObject> ChallengeRows()
		{
			var rows = (JArray)ReadJson("challenge.json");
			int wins = State.BattleWins;
			foreach (JObject r in rows)
			{
				r["progress"] = Math.Min(wins, (int)r["param1"]);
				r["clear_flag"] = wins >= (int)r["param1"];
				r["get_flag"] = State.ChallengesTaken.Contains((int)r["challenge_id"]);
				yield return r;
			}
		}

		JObject ChallengeList()
		{
			return new JObject { ["m_challenge"] = new JArray(ChallengeRows()), ["m_challenge_event"] = new JArray() };
		}

		JObject ChallengeGet(Call c)
		{
			var row = ChallengeRows().FirstOrDefault(r => (int)r["challenge_id"] == (int)c.Req["challenge_id"]);
			if (row == null || !(bool)row["clear_flag"] || (bool)row["get_flag"])
			{
				throw new ApiError(458, 1, "This challenge cannot be received.");
			}
			State.ChallengesTaken.Add((int)row["challenge_id"]);
			for (int i = 1; i <= 3; i++)
			{
				GrantManagement((int)row["reward_management_id" + i]);
			}
			return Full(ChallengeList());
		}

		// ---- puzzle ----
		JObject PuzzleStart(Call c)
		{
			TickStamina();
			Row("m_enemy", "EnemyId", (long)c.Req["enemy_id"], 453);
			if (Get("stamina") < 1)
			{
				throw new ApiError(432, 6, "Not enough stamina.");
			}
			for (int i = 1; i <= 4; i++)
			{
				int type = (int)(c.Req["boost_type_" + i] ?? 0);
				if (type > 0)
				{
					if (Get("boost_ticket_" + i) > 0) Add("boost_ticket_" + i, -1);
					else if (type == 3) PayDia((int)Global("Boost" + i + "PriceDia"), 453);
					else Pay("coin", (int)Global("Boost" + i + "Price"), 453);
				}
			}
			if (Get("stamina") >= StaminaMax)
			{
				P["stamina_recovery_date"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
			}
			Add("stamina", -1);
			TickStamina();
			State.Battle = c.Req;
			if ((int)(c.Req["story_card_id"] ?? 0) > 0)
			{
				D["u_story_card_set"] = new JObject { ["story_card_id"] = c.Req["story_card_id"], ["mission_id"] = c.Req["mission_id"] };
			}
			return new JObject { ["challenge_count"] = Full()["challenge_count"], ["u_player"] = P.DeepClone(), ["u_story_card_set"] = D["u_story_card_set"] };
		}

		JObject PuzzleResult(Call c, string mode)
		{
			if (State.Battle == null)
			{
				throw new ApiError(453, 1, "No battle in progress.");
			}
			var battle = State.Battle;
			State.Battle = null;
			bool win = (int)c.Req["win_flag"] == 1;
			ulong score = (ulong)c.Req["score"];
			var extra = new JObject();
			Add("coin", (int)c.Req["get_coin"]);
			// shopping points as PuzzleScene.EndResult_Enter gives them: the base, times the bonus on a win
			Add("shopping_point", win ? (int)((int)Global("BasePoints") * ((int)Global("PointBonus") / 100f)) : (int)Global("BasePoints"));
			if ((ulong)P["highest_score"] < score)
			{
				P["highest_score"] = score;
			}
			if (win)
			{
				State.BattleWins++;
			}
			var team = (JArray)battle["unit_id_list"] ?? new JArray();
			int cardId = (int)(battle["story_card_id"] ?? 0), missionId = (int)(battle["mission_id"] ?? 0);
			var card = ((JArray)MasterData["m_story_card"]).FirstOrDefault(r => (int)r["StoryCardId"] == cardId);
			var missions = card == null ? new List<JToken>() : card["MissionIds"].ToList();
			int index = missions.FindIndex(m => (int)m["MissionId"] == missionId);
			// each unit's share of the mission's exp, as PuzzleScene.EndResult_Enter works it out
			string[] multipliers = { "LeaderCharaExpMultiplier", "SubCharaExpMultiplier", "OtherCharaExpMultiplier" };
			for (int i = 0; i < team.Count; i++)
			{
				var unit = (JObject)A("u_unit").FirstOrDefault(u => (ulong)u["unit_id"] == (ulong)team[i]);
				if (unit == null || index < 0 || (int)unit["unit_level"] >= (int)unit["max_release_level"])
				{
					continue;
				}
				float exp = (int)missions[index]["EnemyExp"];
				exp *= (int)Global(multipliers[Math.Min(i, 2)]) / 100f;
				if (!win)
				{
					exp = exp * ((int)c.Req["reduce_hp"] / 100f) * ((int)Global("LoseExpCoefficient") / 100f);
				}
				GainUnitExp(unit, (long)Math.Ceiling(exp));
			}
			if (mode == null && index >= 0)
			{
				var row = Keep("u_story_card", new JObject { ["story_card_id"] = cardId, ["mission_id"] = missionId, ["mission_clear_flag"] = false, ["progress"] = 0,
					["clear_flag"] = false }, "story_card_id", "mission_id");
				var mission = Row("m_mission", "MissionId", missionId);
				if (MissionProgress(row, mission, c.Req, team, win))
				{
					GrantRewards(mission, 3);
				}
				// clear_flag: the mission's enemy is beaten; the first win opens the next mission (the next card's after the last)
				if (win && !(bool)row["clear_flag"])
				{
					row["clear_flag"] = true;
					var next = index + 1 < missions.Count ? card : ((JArray)MasterData["m_story_card"]).FirstOrDefault(r => (int)r["PrevId"] == cardId);
					if (next != card)
					{
						GrantRewards(card, 3);
					}
					D["u_story_card_set"] = new JObject { ["story_card_id"] = next == null ? 0 : (int)next["StoryCardId"],
						["mission_id"] = next == null ? 0 : (int)next["MissionIds"][next == card ? index + 1 : 0]["MissionId"] };
				}
			}
			if (mode == "scoreattack")
			{
				var best = Keep("u_story_card_highest_score", new JObject { ["story_card_id"] = cardId, ["mission_id"] = missionId, ["highest_score"] = 0 },
					"story_card_id", "mission_id");
				ulong prev = (ulong)best["highest_score"];
				best["highest_score"] = Math.Max(prev, score);
				// the thresholds this score passes for the first time give their rewards
				var passed = ((JArray)MasterData["m_score_attack"]).Where(r => (int)r["MissionId"] == missionId && (ulong)r["Param1"] > prev && (ulong)r["Param1"] <= score).ToList();
				passed.ForEach(r => GrantRewards(r, 3));
				extra["is_over"] = passed.Count > 0;
			}
			else if (mode == "bing")
			{
				int bingId = (int)battle["bingcard_id"];
				var bing = Row("m_bingcard", "BingCardId", bingId, 467);
				var mass = bing["BingMass"].ToList();
				var squares = mass.Select(m => Keep("u_bingcard", new JObject { ["bingcard_id"] = bingId, ["bing_mass_id"] = m["BingMassId"], ["mission_clear_flag"] = false,
					["progress"] = 0 }, "bingcard_id", "bing_mass_id")).ToList();
				bool[] before = BingoLines(squares);
				for (int i = 0; i < mass.Count; i++)
				{
					MissionProgress(squares[i], Row("m_mission", "MissionId", (int)mass[i]["MissionId"]), c.Req, team, win);
				}
				bool[] lines = BingoLines(squares);
				for (int i = 0; i < lines.Length; i++)
				{
					if (lines[i] && !before[i])
					{
						GrantReward("m_reward", "RewardId", (int)(bing["RewardId" + (i + 1)] ?? 0));
					}
				}
				var clear = Keep("u_bingcard_clear", new JObject { ["bingcard_id"] = bingId }, "bingcard_id");
				clear["achieve_bing_count"] = lines.Count(l => l).ToString();
				extra["u_bingcard_clear"] = clear.DeepClone();
			}
			return Full(extra);
		}

		void GrantRewards(JToken row, int count)
		{
			for (int i = 1; i <= count; i++)
			{
				GrantReward("m_reward", "RewardId", (int)row["RewardId" + i]);
			}
		}

		// One battle's progress on a mission, as StoryCardDatabase.UpdateCurrentMission and CheckCurrentMission count it;
		// true when the mission clears now.
		bool MissionProgress(JToken row, JToken mission, JObject req, JArray team, bool win)
		{
			if ((bool)row["mission_clear_flag"])
			{
				return false;
			}
			long value = MissionValue(mission, req, team), progress = (long)row["progress"], need = (long)mission["Param1"];
			progress = Math.Min((int)mission["MissionRange"] == 1 ? Math.Max(progress, value) : progress + value, need);
			row["progress"] = progress;
			row["mission_clear_flag"] = progress >= need && ((long)mission["Param2"] == 0 || win);
			return (bool)row["mission_clear_flag"];
		}

		// What one battle adds to a mission of its type (StoryCardDatabase.getMissionValue), from the result's numbers.
		long MissionValue(JToken mission, JObject req, JArray team)
		{
			Func<string, long> n = f => (long)(req[f] ?? 0);
			long param3 = (long)mission["Param3"];
			bool leadChara = team.Take(2).Any(u => (long)u / 10000 == param3);
			switch ((int)mission["MissionType"])
			{
				case 1: return 1;
				case 2: return leadChara ? 1 : 0;
				case 4: return n("score");
				case 5: return leadChara ? n("score") : 0;
				case 7: case 19: return n("delete_block");
				case 10: return n("delete_bomb");
				case 11: return n("leader_skill_count") + n("sub_skill_count");
				case 12: return n("fever_mode_count");
				case 14: return n("rush_time");
				case 15: return n("combo");
				case 20: return team.Any(u => (long)u / 10000 == param3) ? 1 : 0;
				case 21: return team.Any(u => (long)u == param3) ? 1 : 0;
				case 23: return n("delete_piece_leader") + n("delete_piece_sub") + n("delete_piece_other");
			}
			return 0;
		}

		// The bingo lines (5 rows, 5 columns, 2 diagonals) of the cleared squares, as StoryCardInfo.UpdateBingoProgress counts them.
		static bool[] BingoLines(List<JToken> squares)
		{
			Func<int, bool> on = i => i < squares.Count && (bool)squares[i]["mission_clear_flag"];
			var lines = new bool[12];
			for (int k = 0; k < 5; k++)
			{
				lines[k] = Enumerable.Range(0, 5).All(x => on(k * 5 + x));
				lines[5 + k] = Enumerable.Range(0, 5).All(y => on(y * 5 + k));
			}
			lines[10] = Enumerable.Range(0, 5).All(i => on(i * 6));
			lines[11] = Enumerable.Range(0, 5).All(i => on(i * 4 + 4));
			return lines;
		}
	}
}
