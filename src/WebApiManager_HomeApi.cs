/*
 * Builds the client requests for room, premium room, ranking, player profile, stamina, account
 * transfer, Twitter status, gasha, challenge and friend calls, each as a class nested in
 * WebApiManager. A request class holds its request fields and one endpoint path, or an array of
 * paths picked by a flag or enum. Its constructor stores a nested Response, which hides the base
 * Response, in the inherited response field, and ResponseData casts it back. Post chooses the path
 * and passes it to the inherited Post(string). When base.Setup returns OK, Response.Setup may copy
 * results into AppClient, ResourceManager or WebApiManager static state, then logs a summary
 * through reportResult.
 */
using UnityEngine;
using System;

public partial class WebApiManager : EngineSingleton<WebApiManager>
{
    public partial class ApiRoomRelease : ApiBase
    {
        /// <summary>
        /// Response for ApiRoomRelease. On an OK status the returned rooms go to AppClient, which
        /// loads them and then saves the rooms.
        /// </summary>
        [Serializable]
        public new class Response : ResponseBase
        {
            /// <summary>
            /// Room records read back in Setup. When this is null, Setup skips both the load and
            /// the save but still writes the report.
            /// </summary>
            public U_Room[] u_room;

			public Response()
			{}

            /// <summary>
            /// AppClient and the log are touched only when base.Setup returns OK. The method
            /// returns StatusCode rather than the value it compared, so callers see whatever status
            /// the base left in that property.
            /// </summary>
            public override WebApiStatus Setup(string json, string url)
            {
                if (base.Setup(json, url) == WebApiStatus.OK)
                {
                    if (u_room != null)
                    {
                        AppClient.LoadCharacterRoom(u_room);
                        AppClient.SaveCharacterRooms();
                    }
                    this.report();
                }
                return StatusCode;
            }

            private void report()
            {
                // Arrays do not override ToString, so the bracket shows the array type name, or
                // nothing when null. The count after it is the real data: three rooms give "u_room
                // : [U_Room[]], 3", and a null array gives a count of 0.
                reportResult("u_room : [" + u_room + "], " + (u_room != null ? u_room.Length : 0) + "\n");
            }
        }
    }

    [Serializable]
    public class ApiRoomUnit : ApiBase
    {
        /// <summary>
        /// Endpoint table. Index 0 is the normal unit placement and index 1 is the forced variant,
        /// chosen in Post by the force property.
        /// </summary>
        string[] url = new string[] {
            "api/room/unit.json",
            "api/room/unitforce.json"
        };
        /// <summary>
        /// Chooses between the two entries of url when Post runs. It is a property, not a field, so
        /// it is separate from the public room_unit_list fields.
        /// </summary>
        public bool force
        {
            get;
            set;
        }

        /// <summary>
        /// One entry for each room assignment in the request. Each entry pairs a room number with
        /// the unit placed there.
        /// </summary>
        public RoomUnitList[] room_unit_list;

        /// <summary>
        /// Serializable so that each element of room_unit_list can be written as a plain object
        /// with room_no and unit_id.
        /// </summary>
        [Serializable]
        public class RoomUnitList
        {
            public int room_no;
            public ulong unit_id;
        }

        [Serializable]
        public new class Response : ResponseBase
        {
            public U_Room[] u_room;

			public Response()
			{}

            /// <summary>
            /// Same flow as the room release response: on OK, non-null rooms are loaded into
            /// AppClient and saved, then reported.
            /// </summary>
            public override WebApiStatus Setup(string json, string url)
            {
                if (base.Setup(json, url) == WebApiStatus.OK)
                {
                    if (u_room != null)
                    {
                        AppClient.LoadCharacterRoom(u_room);
                        AppClient.SaveCharacterRooms();
                    }
                    this.report();
                }
                return StatusCode;
            }

            private void report()
            {
                reportResult("u_room : [" + u_room + "], " + (u_room != null ? u_room.Length : 0) + "\n");
            }
        }

		/// <summary>
		/// Assigning the nested Response here is what lets the ResponseData cast succeed. If
		/// response were replaced with another type, the cast would throw InvalidCastException.
		/// </summary>
		public ApiRoomUnit()
		{
			response = new Response();
		}

        public override void Post()
        {
            // force false posts "api/room/unit.json" (index 0). force true posts
            // "api/room/unitforce.json" (index 1).
            Post(url[force ? 1 : 0]);
        }

        /// <summary>
        /// Typed view of the inherited response field. It gives callers this class's u_room without
        /// casting themselves.
        /// </summary>
        public Response ResponseData { get { return (Response)response; } }
    }

    [Serializable]
    public class ApiRoomRoommate : ApiBase
    {
        /// <summary>
        /// Same two-path scheme as ApiRoomUnit: index 0 is the plain roommate call and index 1 is
        /// the forced call.
        /// </summary>
        string[] url = new string[] {
            "api/room/roommate.json",
            "api/room/roommateforce.json"
        };
        public bool force
        {
            get;
            set;
        }

        /// <summary>
        /// Room the roommate is assigned to. It is sent with roommate_unit_id.
        /// </summary>
        public int room_no;
        public ulong roommate_unit_id;

        [Serializable]
        public new class Response : ResponseBase
        {
            public U_Room[] u_room;

			public Response()
			{}

            /// <summary>
            /// Like the other room responses, it loads and saves the returned rooms only on OK and
            /// only when u_room is not null.
            /// </summary>
            public override WebApiStatus Setup(string json, string url)
            {
                if (base.Setup(json, url) == WebApiStatus.OK)
                {
                    if (u_room != null)
                    {
                        AppClient.LoadCharacterRoom(u_room);
                        AppClient.SaveCharacterRooms();
                    }
                    this.report();
                }
                return StatusCode;
            }

            private void report()
            {
                reportResult("u_room : [" + u_room + "], " + (u_room != null ? u_room.Length : 0) + "\n");
            }
        }

		public ApiRoomRoommate()
		{
			response = new Response();
		}

        public override void Post()
        {
            // force true selects "api/room/roommateforce.json". Otherwise "api/room/roommate.json"
            // is posted.
            Post(url[force ? 1 : 0]);
        }

        public Response ResponseData { get { return (Response)response; } }
    }

    [Serializable]
    public class ApiRoomItem : ApiBase
    {
        /// <summary>
        /// Single fixed endpoint, so Post needs no choice.
        /// </summary>
        string url = "api/room/item.json";

        public uint chara_id;
        /// <summary>
        /// Item ids sent together with chara_id for one character.
        /// </summary>
        public int[] item_id_list;

        [Serializable]
        public new class Response : ResponseBase
        {
            public U_CharaItem[] u_chara_item;

			public Response()
			{}

            /// <summary>
            /// Unlike the room responses, this only logs u_chara_item. Nothing is handed to
            /// AppClient here, so callers must read ResponseData to use the items.
            /// </summary>
            public override WebApiStatus Setup(string json, string url)
            {
                if (base.Setup(json, url) == WebApiStatus.OK)
                {
                    this.report();
                }
                return StatusCode;
            }

            private void report()
            {
                reportResult("u_chara_item : [" + u_chara_item + "], " + (u_chara_item != null ? u_chara_item.Length : 0) + "\n");
            }
        }

		public ApiRoomItem()
		{
			response = new Response();
		}

        public override void Post()
        {
            Post(url);
        }

        public Response ResponseData { get { return (Response)response; } }
    }

    [Serializable]
    public class ApiPrmRoomRelease : ApiBase
    {
        /// <summary>
        /// Single endpoint that releases the premium room named by prm_room_no.
        /// </summary>
        string url = "api/prmroom/release.json";
        public int prm_room_no;

        [Serializable]
        public new class Response : ResponseBase
        {
            public U_PrmRoom[] u_prm_room;

			public Response()
			{}

            /// <summary>
            /// On OK, non-null premium rooms are loaded through AppClient.LoadPremiumRoom and then
            /// saved. A null array skips both calls but still reports.
            /// </summary>
            public override WebApiStatus Setup(string json, string url)
            {
                if (base.Setup(json, url) == WebApiStatus.OK)
                {
                    if (u_prm_room != null)
                    {
                        AppClient.LoadPremiumRoom(u_prm_room);
                        AppClient.SavePremiumRooms();
                    }
                    this.report();
                }
                return StatusCode;
            }

            private void report()
            {
                reportResult("u_prm_room : [" + u_prm_room + "], " + (u_prm_room != null ? u_prm_room.Length : 0) + "\n");
            }
        }

		public ApiPrmRoomRelease()
		{
			response = new Response();
		}

        public override void Post()
        {
            Post(url);
        }

        public Response ResponseData { get { return (Response)response; } }
    }

    [Serializable]
    public class ApiPrmRoomItem : ApiBase
    {
        /// <summary>
        /// Endpoint for placing premium items. The room number and item id list below form the
        /// request.
        /// </summary>
        string url = "api/prmroom/item.json";
        public int prm_room_no;
        public int[] prm_item_id_list;

        [Serializable]
        public new class Response : ResponseBase
        {
            public U_PrmRoomItem[] u_prm_room_item;

			public Response()
			{}

            /// <summary>
            /// Only logs the returned premium room items. Nothing is stored in AppClient.
            /// </summary>
            public override WebApiStatus Setup(string json, string url)
            {
                if (base.Setup(json, url) == WebApiStatus.OK)
                {
                    this.report();
                }
                return StatusCode;
            }

            private void report()
            {
                reportResult("u_prm_room_item : [" + u_prm_room_item + "], " + (u_prm_room_item != null ? u_prm_room_item.Length : 0) + "\n");
            }
        }

		public ApiPrmRoomItem()
		{
			response = new Response();
		}

        public override void Post()
        {
            Post(url);
        }

        public Response ResponseData { get { return (Response)response; } }
    }

    [Serializable]
    public class ApiPrmRoomUnitReserve : ApiBase
    {
        /// <summary>
        /// Endpoint for reserving units into a premium room. It is sent with the room number and
        /// six unit id fields.
        /// </summary>
        string url = "api/prmroom/unitreserve.json";

        public int prm_room_no;
        /// <summary>
        /// Six fixed unit slots rather than an array. Unused slots keep the ulong default of 0
        /// unless the caller sets them.
        /// </summary>
        public ulong unit_id1;
        public ulong unit_id2;
        public ulong unit_id3;
        public ulong unit_id4;
        public ulong unit_id5;
        public ulong unit_id6;

        [Serializable]
        public new class Response : ResponseBase
        {
            public U_PrmRoom[] u_prm_room;

			public Response()
			{}

            /// <summary>
            /// Same handling as the premium room release: non-null u_prm_room is loaded and saved
            /// on OK.
            /// </summary>
            public override WebApiStatus Setup(string json, string url)
            {
                if (base.Setup(json, url) == WebApiStatus.OK)
                {
                    if (u_prm_room != null)
                    {
                        AppClient.LoadPremiumRoom(u_prm_room);
                        AppClient.SavePremiumRooms();
                    }
                    this.report();
                }
                return StatusCode;
            }

            private void report()
            {
                reportResult("u_prm_room : [" + u_prm_room + "], " + (u_prm_room != null ? u_prm_room.Length : 0) + "\n");
            }
        }

		public ApiPrmRoomUnitReserve()
		{
			response = new Response();
		}

        public override void Post()
        {
            Post(url);
        }

        public Response ResponseData { get { return (Response)response; } }
    }

    [Serializable]
    public class ApiScoreAttackRanking : ApiBase
    {
        /// <summary>
        /// The ranking request has no fields of its own, so the request carries only what the base
        /// class adds.
        /// </summary>
        string url = "api/scoreattack/ranking.json";

        [Serializable]
        public new class Response : ResponseBase
        {
            public RankingInfo ranking_info;
            /// <summary>
            /// Ranking for the previous period, returned with the current ranking_info.
            /// </summary>
            public RankingInfo prev_ranking_info;
			public Response()
			{}

            public override WebApiStatus Setup(string json, string url)
            {
                if (base.Setup(json, url) == WebApiStatus.OK)
                {
                    this.report();
                }
                return StatusCode;
            }

            private void report()
            {
                // Both RankingInfo values are joined through their ToString. A null value adds
                // nothing between the brackets.
                reportResult("ranking_info : [" + ranking_info + "]\nprev_ranking_info : [" + prev_ranking_info + "]\n");
            }
        }

		public ApiScoreAttackRanking()
		{
			response = new Response();
		}

        public override void Post()
        {
            Post(url);
        }

        public Response ResponseData { get { return (Response)response; } }
    }

    [Serializable]
    public class ApiPlayerName : ApiBase
    {
        /// <summary>
        /// Endpoint for renaming the player. It is only called when player_name is non-empty.
        /// </summary>
        string url = "api/player/name.json";
        public string player_name;

        [Serializable]
        public new class Response : ResponseBase
        {
			public Response()
			{}

            /// <summary>
            /// Nothing to store on success. Setup just reports and passes the status through.
            /// </summary>
            public override WebApiStatus Setup(string json, string url)
            {
                if (base.Setup(json, url) == WebApiStatus.OK)
                {
                    this.report();
                }
                return StatusCode;
            }

            private void report()
            {
            }
        }

		public ApiPlayerName()
		{
			response = new Response();
		}

        public override void Post()
        {
            // A null or empty name sends no request at all. Response.Setup then never runs, and
            // callers get no status from this call.
            if (!String.IsNullOrEmpty(player_name))
            {
                Post(url);
            }
        }

        public Response ResponseData { get { return (Response)response; } }
    }

    [Serializable]
    public class ApiPlayerGreetings : ApiBase
    {
        /// <summary>
        /// Endpoint for the player's greeting text. It is posted only when greetings is non-empty.
        /// </summary>
        string url = "api/player/greetings.json";
        public string greetings;

        [Serializable]
        public new class Response : ResponseBase
        {
			public Response()
			{}

            public override WebApiStatus Setup(string json, string url)
            {
                if (base.Setup(json, url) == WebApiStatus.OK)
                {
                    this.report();
                }
                return StatusCode;
            }

            private void report()
            {
            }
        }

		public ApiPlayerGreetings()
		{
			response = new Response();
		}

        public override void Post()
        {
            // Same guard as ApiPlayerName: an empty or null greeting posts nothing.
            if (!String.IsNullOrEmpty(greetings))
            {
                Post(url);
            }
        }

        public Response ResponseData { get { return (Response)response; } }
    }

    [Serializable]
    public class ApiPlayerBirthday : ApiBase
    {
        /// <summary>
        /// Endpoint for setting the birthday. The birthday string is sent as is, with no format
        /// check here.
        /// </summary>
        string url = "api/player/birthday.json";
        public string birthday;

        [Serializable]
        public new class Response : ResponseBase
        {
			public Response()
			{}

            public override WebApiStatus Setup(string json, string url)
            {
                if (base.Setup(json, url) == WebApiStatus.OK)
                {
                    this.report();
                }
                return StatusCode;
            }

            private void report()
            {
            }
        }

		public ApiPlayerBirthday()
		{
			response = new Response();
		}

        public override void Post()
        {
            // No request is made when birthday is null or empty.
            if (!String.IsNullOrEmpty(birthday))
            {
                Post(url);
            }
        }

        public Response ResponseData { get { return (Response)response; } }
    }

    [Serializable]
    public class ApiPlayerStamina : ApiBase
    {
        /// <summary>
        /// Stamina request with no request fields. The response carries the updated player record.
        /// </summary>
        string url = "api/player/stamina.json";

        [Serializable]
        public new class Response : ResponseBase
        {
            public U_Player u_player;

			public Response()
			{}

            public override WebApiStatus Setup(string json, string url)
            {
                // On OK the player is loaded and then the derived player data is refreshed from
                // ResourceManager.PlayerData. u_player is passed without a null check, unlike the
                // array fields in the room responses.
                if (base.Setup(json, url) == WebApiStatus.OK)
                {
                    AppClient.LoadPlayer(u_player, true);
                    AppClient.LoadPlayerData(ResourceManager.PlayerData);

                    this.report();
                }
                return StatusCode;
            }

            private void report()
            {
                reportResult("u_player : [" + u_player + "]\n");
            }
        }

		public ApiPlayerStamina()
		{
			response = new Response();
		}

        public override void Post()
        {
            Post(url);
        }

        public Response ResponseData { get { return (Response)response; } }
    }

    [Serializable]
    public class ApiTransferPublish : ApiBase
    {
        /// <summary>
        /// Endpoint that issues a transfer code for moving the account.
        /// </summary>
        string url = "api/transfer/publish.json";

        [Serializable]
        public new class Response : ResponseBase
        {
            public string transfer_code;
			public Response()
			{}

            public override WebApiStatus Setup(string json, string url)
            {
                if (base.Setup(json, url) == WebApiStatus.OK)
                {
                    // The code is kept in WebApiManager.TransferCode for later use. Only an OK
                    // response writes it.
                    WebApiManager.TransferCode = transfer_code;
                    this.report();
                }
                return StatusCode;
            }

            private void report()
            {
                // A non-empty code is logged as "****". Only a null or empty code is printed as
                // is.
                reportResult("transfer_code : " + (String.IsNullOrEmpty(transfer_code) ? transfer_code : "****") + "\n");
            }
        }

		public ApiTransferPublish()
		{
			response = new Response();
		}

        public override void Post()
        {
            Post(url);
        }

        public Response ResponseData { get { return (Response)response; } }
    }

    [Serializable]
    public class ApiTransferConfirm : ApiBase
    {
        /// <summary>
        /// Endpoint that checks a public id and transfer code pair before the transfer runs.
        /// </summary>
        string url = "api/transfer/confirm.json";

        public long public_id;
        /// <summary>
        /// Sent with public_id. Both come from the caller, not from WebApiManager.TransferCode.
        /// </summary>
        public string transfer_code;

        [Serializable]
        public new class Response : ResponseBase
        {
            /// <summary>
            /// Token returned on success. It is stored in WebApiManager.TransferToken for the
            /// execute step.
            /// </summary>
            public string token;
            public string player_name;
            public int mansion_level;
            public int free_dia;
            public int dia;
			public Response()
			{}

            public override WebApiStatus Setup(string json, string url)
            {
                if (base.Setup(json, url) == WebApiStatus.OK)
                {
                    // The token is saved only on OK. After a failed confirm, TransferToken keeps
                    // its previous value.
                    WebApiManager.TransferToken = token;
                    this.report();
                }
                return StatusCode;
            }

            private void report()
            {
                // The token is masked like the transfer code. The account summary fields are
                // logged in plain form.
                reportResult("token : " + (String.IsNullOrEmpty(token) ? token : "****") +
                    "\nplayer_name : " + player_name +
                    "\nmansion_level : " + mansion_level +
                    "\nfree_dia : " + free_dia +
                    "\ndia : " + dia + "\n");
            }
        }

		public ApiTransferConfirm()
		{
			response = new Response();
		}

        public override void Post()
        {
            Post(url);
        }

        public Response ResponseData { get { return (Response)response; } }
    }

    [Serializable]
    public class ApiTransferExecute : ApiBase
    {
        /// <summary>
        /// Final transfer step. It is sent with the public id, transfer code and token from the
        /// confirm step.
        /// </summary>
        string url = "api/transfer/execute.json";

        public long public_id;
        public string transfer_code;
        public string token;

        [Serializable]
        public new class Response : ResponseBase
        {
			public Response()
			{}

            public override WebApiStatus Setup(string json, string url)
            {
                if (base.Setup(json, url) == WebApiStatus.OK)
                {
                    this.report();
                }
                return StatusCode;
            }

            private void report()
            {
            }
        }

		public ApiTransferExecute()
		{
			response = new Response();
		}

        public override void Post()
        {
            // The public id is written to WebApiManager and to AppClient.AppOptions before the
            // request is sent. These writes happen even if the request later fails.
            WebApiManager.PublicId = public_id;
            AppClient.AppOptions.PublicId = WebApiManager.PublicId;

            Post(url);
        }

        public Response ResponseData { get { return (Response)response; } }
    }

    [Serializable]
    public class ApiTwitterStatus : ApiBase
    {
        /// <summary>
        /// Endpoint that reports whether the Twitter login is active.
        /// </summary>
        string url = "api/twitter/status.json";

        [Serializable]
        public new class Response : ResponseBase
        {
            public bool is_login;

			public Response()
			{}

            /// <summary>
            /// Only reports is_login. Callers read it from ResponseData.
            /// </summary>
            public override WebApiStatus Setup(string json, string url)
            {
                if (base.Setup(json, url) == WebApiStatus.OK)
                {
                    this.report();
                }
                return StatusCode;
            }

            private void report()
            {
                reportResult("is_login : " + is_login + "\n");
            }
        }

		public ApiTwitterStatus()
		{
			response = new Response();
		}

        public override void Post()
        {
            Post(url);
        }

        public Response ResponseData { get { return (Response)response; } }
    }

    [Serializable]
    public class ApiGashaList : ApiBase
    {
        /// <summary>
        /// Endpoint that returns the gasha master tables and the player's gasha state.
        /// </summary>
        string url = "api/gasha/list.json";

        [Serializable]
        public new class Response : ResponseBase
        {
            public M_Gasha[] m_gasha;
            public M_GashaCategory[] m_gasha_category;
            public M_GashaLottery[] m_gasha_lottery;
            public M_GashaStep[] m_gasha_step;
            public M_GashaStepCategory[] m_gasha_step_category;
            public M_GashaStepLottery[] m_gasha_step_lottery;
            public M_GashaBox[] m_gasha_box;
            public U_Gasha[] u_gasha;
            public U_GashaBox[] u_gasha_box;

			public Response()
			{}

            /// <summary>
            /// All nine arrays are only logged here. None of them are passed to AppClient or
            /// ResourceManager, so callers must take them from ResponseData.
            /// </summary>
            public override WebApiStatus Setup(string json, string url)
            {
                if (base.Setup(json, url) == WebApiStatus.OK)
                {
                    this.report();
                }
                return StatusCode;
            }

            private void report()
            {
                reportResult("m_gasha : [" + m_gasha + "], " + (m_gasha != null ? m_gasha.Length : 0) + "\nm_gasha_category : [" + m_gasha_category + "], " + (m_gasha_category != null ? m_gasha_category.Length : 0) + "\nm_gasha_lottery : [" + m_gasha_lottery + "], " + (m_gasha_lottery != null ? m_gasha_lottery.Length : 0) + "\nm_gasha_step : [" + m_gasha_step + "], " + (m_gasha_step != null ? m_gasha_step.Length : 0) + "\nm_gasha_step_category : [" + m_gasha_step_category + "], " + (m_gasha_step_category != null ? m_gasha_step_category.Length : 0) + "\nm_gasha_step_lottery : [" + m_gasha_step_lottery + "], " + (m_gasha_step_lottery != null ? m_gasha_step_lottery.Length : 0) + "\nm_gasha_box : [" + m_gasha_box + "], " + (m_gasha_box != null ? m_gasha_box.Length : 0) + "\nu_gash : [" + u_gasha + "], " + (u_gasha != null ? u_gasha.Length : 0) + "\nu_gasha_box : [" + u_gasha_box + "], " + (u_gasha_box != null ? u_gasha_box.Length : 0) + "\n");
            }
        }

		public ApiGashaList()
		{
			response = new Response();
		}

        public override void Post()
        {
            Post(url);
        }

        public Response ResponseData { get { return (Response)response; } }
    }

    [Serializable]
    public class ApiGasha : ApiBase
    {
        /// <summary>
        /// Path table indexed by type base plus kind offset. Normal starts at 0, Premium at 6, Box
        /// at 12 and StepUp at 18, with offsets 0 to 5 for Coin, Dia, Ticket and their multi forms.
        /// Slots 15 to 21 hold String.Empty, and only StepUp with Dia10 (22) or Ticket10 (23)
        /// reaches a step path.
        /// </summary>
        string[] url = new string[] {
            "api/gasha/normalcoin.json",        
            "api/gasha/normaldia.json",
            "api/gasha/normalticket.json",
            "api/gasha/normalcoinmulti.json",
            "api/gasha/normaldiamulti.json",
            "api/gasha/normalticketmulti.json",
            "api/gasha/premiumcoin.json",
            "api/gasha/premiumdia.json",
            "api/gasha/premiumticket.json",
            "api/gasha/premiumcoinmulti.json",
            "api/gasha/premiumdiamulti.json",
            "api/gasha/premiumticketmulti.json",
            "api/gasha/boxcoin.json",
            "api/gasha/boxdia.json",
            "api/gasha/boxticket.json",
            String.Empty,
            String.Empty,
            String.Empty,
            String.Empty,
            String.Empty,
            String.Empty,
            String.Empty,
            "api/gasha/stepdiamulti.json",
            "api/gasha/stepticketmulti.json"
        };

        /// <summary>
        /// Request fields sent with the draw. Post does not set them; only type and kind affect
        /// which path is chosen.
        /// </summary>
        public int gasha_id;
        public int gasha_ticket_id;
        public int step;
        public int count;

        /// <summary>
        /// Mirrors the index layout of url. Several names share a value (Normal and NormalCoin are
        /// 0, Premium and PremiumCoin are 6, Box and BoxCoin are 12) because a type's base equals
        /// its Coin slot.
        /// </summary>
        private enum GashaApiId
        {
            Normal = 0,
            NormalCoin = 0,
            NormalDia = 1,
            NormalTicket = 2,
            NormalCoin10 = 3,
            NormalDia10 = 4,
            NormalTicket10 = 5,
            Premium = 6,
            PremiumCoin = 6,
            PremiumDia = 7,
            PremiumTicket = 8,
            PremiumCoin10 = 9,
            PremiumDia10 = 10,
            PremiumTicket10 = 11,
            Box = 12,
            BoxCoin = 12,
            BoxDia = 13,
            BoxTicket = 14,
            StepUp = 18,
            StepUpDia10 = 22,
            StepUpTicket10 = 23
        }

        /// <summary>
        /// Selects the base index in Post. A value outside Normal, Premium, Box and StepUp leaves
        /// the index at -1, so nothing is posted.
        /// </summary>
        public GachaType type
        {
            get;
            set;
        }
        /// <summary>
        /// Selects the offset added to the base index. A kind outside the six listed leaves the
        /// offset at 0, which gives the Coin path.
        /// </summary>
        public GachaKind kind
        {
            get;
            set;
        }

        [Serializable]
        public new class Response : ResponseBase
        {
            public string box_hash;
            public int box_count;
            public int challenge_count;
            public U_Player u_player;
            public U_Unit[] u_unit;
            public U_UnitSkillTicket[] u_unit_skill_ticket;
            public U_Item[] u_item;
            public U_PrmItem[] u_prm_item;
            public U_GashaTicket[] u_gasha_ticket;
            public U_Gasha[] u_gasha;
            public U_GashaBox[] u_gasha_box;
            public UnitGetInfo[] unit_get_info;
            public U_TreasureBox[] u_treasure_box;

            /// <summary>
            /// Index of the url used for the draw. Post sets it on ResponseData before sending, so
            /// Setup can tell which draw produced this response.
            /// </summary>
            public int typeIndex
            {
                get;
                set;
            }
			public Response()
			{}

            public override WebApiStatus Setup(string json, string url)
            {
                if (base.Setup(json, url) == WebApiStatus.OK)
                {
                    // The present box count is updated only when box_hash is non-empty. Otherwise
                    // PresentBoxCount keeps its previous value.
                    if (!String.IsNullOrEmpty(box_hash))
                    {
                        PresentBoxCount = box_count;
                    }
                    var response = UnityEngine.JsonUtility.FromJson<ApiGasha.Response>(json);
                    response.report();
                    // The challenge clear count is always overwritten from the response on OK,
                    // whatever the draw type.
                    ChallengeClearCount = challenge_count;
                    // Single ticket draws on normal (2) and premium (8) skip the player load.
                    // Every other index, including the multi ticket draws 5 and 11 and box ticket
                    // 14, loads u_player.
                    switch ((GashaApiId)typeIndex)
                    {
                        case GashaApiId.NormalTicket:
                        case GashaApiId.PremiumTicket:
                            break;
                        default:
                            AppClient.LoadPlayer(u_player, true);
                            break;
                    }

                    // Each returned collection is loaded with the same true flag. The player data
                    // is rebuilt from ResourceManager.PlayerData only after all of them, so it
                    // sees every update.
                    AppClient.LoadPlayerUnits(u_unit, true);
                    AppClient.LoadPlayerUnitSkillTickets(u_unit_skill_ticket, true);
                    AppClient.LoadPlayerItems(u_item, true);
                    AppClient.LoadPlayerPrmItems(u_prm_item, true);
                    AppClient.LoadPlayerTickets(u_gasha_ticket, true);
                    AppClient.LoadPlayerTreasureBox(u_treasure_box, true);
                    AppClient.LoadPlayerData(ResourceManager.PlayerData);

                    this.report();
                }
                return StatusCode;
            }

            public void report()
            {
                reportResult("box_hash : " + box_hash +
                    "\nbox_count : " + box_count +
                    "\nchallenge_count : " + challenge_count +
                    "\nu_player : [" + u_player +
                    "]\nu_unit : [" + u_unit + "], " + (u_unit != null ? u_unit.Length : 0) +
                    "\nu_unit_skill_ticket : [" + u_unit_skill_ticket + "], " + (u_unit_skill_ticket != null ? u_unit_skill_ticket.Length : 0) +
                    "\nu_item : [" + u_item + "], " + (u_item != null ? u_item.Length : 0) +
                    "\nu_prm_item : [" + u_prm_item + "], " + (u_prm_item != null ? u_prm_item.Length : 0) +
                    "\nu_gasha_ticket : [" + u_gasha_ticket + "], " + (u_gasha_ticket != null ? u_gasha_ticket.Length : 0) +
                    "\nu_gasha : [" + u_gasha + "], " + (u_gasha != null ? u_gasha.Length : 0) +
                    "\nu_gasha_box : [" + u_gasha_box + "], " + (u_gasha_box != null ? u_gasha_box.Length : 0) +
                    "\nunit_get_info : [" + unit_get_info + "], " + (unit_get_info != null ? unit_get_info.Length : 0) +
                    "\nu_treasure_box : [" + u_treasure_box + "], " + (u_treasure_box != null ? u_treasure_box.Length : 0) + "\n");
            }
        }

		public ApiGasha()
		{
			response = new Response();
		}

        public override void Post()
        {
            // Starting at -1 marks "no valid type" so the guard below can skip posting.
            int index = -1;

            switch (type)
            {
                case GachaType.Normal:
                    index = 0;
                    break;
                case GachaType.Premium:
                    index = 6;
                    break;
                case GachaType.Box:
                    index = 12;
                    break;
                case GachaType.StepUp:
                    index = 18;
                    break;
            }

            // Example: type Premium (6) with kind Dia10 (+4) gives index 10 and posts
            // "api/gasha/premiumdiamulti.json". StepUp (18) with Ticket10 (+5) gives 23.
            if (index >= 0)
            {
                switch (kind)
                {
                    case GachaKind.Coin:
                        index += 0;
                        break;
                    case GachaKind.Dia:
                        index += 1;
                        break;
                    case GachaKind.Ticket:
                        index += 2;
                        break;
                    case GachaKind.Coin10:
                        index += 3;
                        break;
                    case GachaKind.Dia10:
                        index += 4;
                        break;
                    case GachaKind.Ticket10:
                        index += 5;
                        break;
                }
                // Set before Post so Setup can read the draw type when the reply comes back.
                ResponseData.typeIndex = index;
                Post(url[index]);
            }
        }

        public Response ResponseData { get { return (Response)response; } }
    }

    [Serializable]
    public class ApiChallengeList : ApiBase
    {
        /// <summary>
        /// Endpoint for the challenge master lists.
        /// </summary>
        string url = "api/challenge/list.json";

        [Serializable]
        public new class Response : ResponseBase
        {
            public M_Challenge[] m_challenge;
            public M_ChallengeEvent[] m_challenge_event;

			public Response()
			{}

            /// <summary>
            /// On OK both challenge arrays go into ResourceManager.ChallengeDatabase before
            /// reporting, so the database holds the new lists once the log is written.
            /// </summary>
            public override WebApiStatus Setup(string json, string url)
            {
                if (base.Setup(json, url) == WebApiStatus.OK)
                {
                    ResourceManager.ChallengeDatabase.SetupChallenge(m_challenge);
                    ResourceManager.ChallengeDatabase.SetupEvent(m_challenge_event);
                    this.report();
                }
                return StatusCode;
            }

            private void report()
            {
                reportResult("m_challenge : [" + m_challenge + "], " + (m_challenge != null ? m_challenge.Length : 0) + "\nm_challenge_event : [" + m_challenge_event + "], " + (m_challenge_event != null ? m_challenge_event.Length : 0) + "\n");
            }
        }

		public ApiChallengeList()
		{
			response = new Response();
		}

        public override void Post()
        {
            Post(url);
        }

        public Response ResponseData { get { return (Response)response; } }
    }

    [Serializable]
    public class ApiChallengeGet : ApiBase
    {
        /// <summary>
        /// Index 0 is permanent challenges, 1 weekly, 2 daily and 3 event. The index is chosen from
        /// the challenge's category and period in Post.
        /// </summary>
        string[] url = new string[] {
            "api/challenge/get.json",
            "api/challenge/weeklyget.json",
			"api/challenge/dailyget.json",
			"api/challenge/eventget.json"
        };

        /// <summary>
        /// Challenge to claim. Post copies its ids into the serialized fields below.
        /// </summary>
        public ChallengeInfo challenge
        {
            get;
            set;
        }


        /// <summary>
        /// Filled from challenge in Post just before sending. Values set by hand are overwritten.
        /// </summary>
        public int challenge_id;
        public int challenge_event_type_id;

        [Serializable]
        public new class Response : ResponseBase
        {
            public string box_hash;
            public int box_count;
            public int challenge_count;
            public U_Player u_player;
            public U_Unit[] u_unit;
            public U_UnitSkillTicket[] u_unit_skill_ticket;
            public U_Item[] u_item;
            public U_PrmItem[] u_prm_item;
            public U_GashaTicket[] u_gasha_ticket;
            public U_TreasureBox[] u_treasure_box;
            public M_Challenge[] m_challenge;
            public M_ChallengeEvent[] m_challenge_event;

			public Response()
			{}

            /// <summary>
            /// Box count and clear count follow the gasha rules. The challenge tables are then
            /// applied by category, and all player collections are loaded before the player data is
            /// rebuilt.
            /// </summary>
            public override WebApiStatus Setup(string json, string url)
            {
                if (base.Setup(json, url) == WebApiStatus.OK)
                {
                    if (!String.IsNullOrEmpty(box_hash))
                    {
                        PresentBoxCount = box_count;
                    }
                    ChallengeClearCount = challenge_count;
                    // Category is read from the apiChallengeGet held by the WebApiManager
                    // singleton, not from this response's owner. Non-permanent categories refresh
                    // m_challenge for that category.
                    if (m_challenge != null && EngineSingleton<WebApiManager>.Instance.apiChallengeGet.challenge.Category != ChallengeCategory.Permanent)
                    {
                        ResourceManager.ChallengeDatabase.SetupChallenge(m_challenge, EngineSingleton<WebApiManager>.Instance.apiChallengeGet.challenge.Category);
                    }
                    // Event data is applied only when that singleton challenge is Permanent.
                    if (m_challenge_event != null && EngineSingleton<WebApiManager>.Instance.apiChallengeGet.challenge.Category == ChallengeCategory.Permanent)
                    {
                        ResourceManager.ChallengeDatabase.SetupEvent(m_challenge_event);
                    }
                    AppClient.LoadPlayer(u_player, true);
                    AppClient.LoadPlayerUnits(u_unit, true);
                    AppClient.LoadPlayerUnitSkillTickets(u_unit_skill_ticket, true);
                    AppClient.LoadPlayerItems(u_item, true);
                    AppClient.LoadPlayerPrmItems(u_prm_item, true);
                    AppClient.LoadPlayerTickets(u_gasha_ticket, true);
                    AppClient.LoadPlayerTreasureBox(u_treasure_box, true);
                    AppClient.LoadPlayerData(ResourceManager.PlayerData);

                    this.report();
                }
                return StatusCode;
            }

            private void report()
            {
                reportResult("box_hash : " + box_hash +
                    "\nbox_count : " + box_count +
                    "\nchallenge_count : " + challenge_count +
                    "\nu_player : [" + u_player + "]\nu_unit : [" + u_unit + "], " + (u_unit != null ? u_unit.Length : 0) +
                    "\nu_unit_skill_ticket : [" + u_unit_skill_ticket + "], " + (u_unit_skill_ticket != null ? u_unit_skill_ticket.Length : 0) +
                    "\nu_item : [" + u_item + "], " + (u_item != null ? u_item.Length : 0) +
                    "\nu_prm_item : [" + u_prm_item + "], " + (u_prm_item != null ? u_prm_item.Length : 0) +
                    "\nu_gasha_ticket : [" + u_gasha_ticket + "], " + (u_gasha_ticket != null ? u_gasha_ticket.Length : 0) +
                    "\nu_treasure_box : [" + u_treasure_box + "], " + (u_treasure_box != null ? u_treasure_box.Length : 0) +
                    "\nm_challenge : [" + m_challenge + "], " + (m_challenge != null ? m_challenge.Length : 0) +
                    "\nm_challenge_event : [" + m_challenge_event + "], " + (m_challenge_event != null ? m_challenge_event.Length : 0) + "\n");
            }
        }

		public ApiChallengeGet()
		{
			response = new Response();
		}

        /// <summary>
        /// Example: a Daily challenge with challenge_period Weekly uses index 1 (weeklyget). Any
        /// other Daily period uses 2 (dailyget). A category outside the three listed posts nothing.
        /// </summary>
        public override void Post()
        {
            int index;
            switch (challenge.Category)
            {
                case ChallengeCategory.Permanent:
                    index = 0;
                    break;
                case ChallengeCategory.Daily:
                    index = (challenge.challenge_period == ChallengePeriod.Weekly) ? 1 : 2;
                    break;
                case ChallengeCategory.Event:
                    index = 3;
                    break;
                default:
                    index = -1;
                    break;
            }
            // The ids are copied only when a path was found, so a skipped post leaves the previous
            // ids in place.
            if (index >= 0)
            {
                challenge_id = challenge.challenge_id;
                challenge_event_type_id = challenge.challenge_event_type_id;
                Post(url[index]);
            }
        }

        public Response ResponseData { get { return (Response)response; } }
    }

    [Serializable]
    public class ApiFriendFollow : ApiBase
    {
        /// <summary>
        /// Endpoint for following another player, chosen by public_id.
        /// </summary>
        string url = "api/friend/follow.json";
        public long public_id;

        [Serializable]
        public new class Response : ResponseBase
        {
			public Response()
			{}

            /// <summary>
            /// Nothing is stored on success. Only the status is returned.
            /// </summary>
            public override WebApiStatus Setup(string json, string url)
            {
                if (base.Setup(json, url) == WebApiStatus.OK)
                {
                    this.report();
                }
                return StatusCode;
            }

            private void report()
            {
            }
        }

		public ApiFriendFollow()
		{
			response = new Response();
		}

        public override void Post()
        {
            Post(url);
        }

        public Response ResponseData { get { return (Response)response; } }
    }

    [Serializable]
    public partial class ApiFriendFollowIds : ApiBase
    {
        /// <summary>
        /// Endpoint listing followed player ids.
        /// </summary>
        string url = "api/friend/followids.json";

		/// <summary>
		/// Stores a new Response in the inherited response field, as the other request constructors
		/// do.
		/// </summary>
		public ApiFriendFollowIds()
		{
			response = new Response();
		}
    }
}
