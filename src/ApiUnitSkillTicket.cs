/*
 * Sends the unit skill ticket request to api/unit/skillticket.json and applies the reply. The
 * constructor installs a Response instance so that ResponseData can cast it back. Post sends the
 * request to that fixed relative path. When the base parse succeeds, Response.Setup stores the
 * challenge count, passes the player, unit and ticket lists to AppClient, then logs a summary.
 */
using System;

public partial class WebApiManager
{
    /// <summary>
    /// API通信インターフェース
    ///  - ユニットスキルチケット使用
    /// </summary>
    [Serializable]
    public class ApiUnitSkillTicket : ApiBase
    {
        /// <summary>
        /// Public request fields; neither count is range-checked in this class.
        /// </summary>
        public ulong unit_id;
        public int use_num;
        public int use_unit_skill_ticket_num;

        /// <summary>url</summary>
        string url = "api/unit/skillticket.json";

        /// <summary>impliment ApiBase</summary>
        public ApiUnitSkillTicket()
        {
            // This must be set here, because ResponseData casts response to this nested Response
            // type and would throw InvalidCastException for any other type.
            response = new Response();
        }

        /// <summary>url void</summary>
        public override void Post()
        {
            Post(url);
        }

        /// <summary>response の型変換</summary>
        public Response ResponseData
        {
            get { return (Response)response; }
        }

        /// <summary>
        /// API返却データクラス
        /// </summary>
        [Serializable]
        public class Response : ResponseBase
        {
            /// <summary>チャレンジ実行回数</summary>
            public int challenge_count;

            /// <summary>Player相当</summary>
            public U_Player u_player;

            /// <summary>ユニット一覧</summary>
            public U_Unit[] u_unit;

            /// <summary>ユニットスキルチケット一覧</summary>
            public U_UnitSkillTicket[] u_unit_skill_ticket;

            /// <summary>データを受け取るとき加工します</summary>
            public override WebApiStatus Setup(string json, string url)
            {
                if (base.Setup(json, url) == WebApiStatus.OK)
                {
                    // These run on every OK reply. Unlike the bonds event reply, LoadPlayer gets
                    // no second argument, and no items, rooms or present count are applied.
                    ChallengeClearCount = this.challenge_count;
                    AppClient.LoadPlayer(this.u_player);
                    AppClient.LoadPlayerUnits(this.u_unit);
                    AppClient.LoadPlayerUnitSkillTickets(this.u_unit_skill_ticket);
                    AppClient.LoadPlayerData(ResourceManager.PlayerData);
                    report();
                }
                return StatusCode;
            }

            /// <summary>デバッグログ</summary>
            private void report()
            {
                // A null array prints a length of 0 rather than failing, so the log can be built
                // from any reply that parsed OK.
                reportResult(
                    "challenge_count : " + this.challenge_count +
                    "\nu_player : " + "[" + u_player + "]" +
                    "\nu_unit : " + "[" + u_unit + "], " + (u_unit != null ? u_unit.Length : 0) +
                    "\nu_unit_skill_ticket : " + "[" + u_unit_skill_ticket + "], " + (u_unit_skill_ticket != null ? u_unit_skill_ticket.Length : 0) +
                    "\n"
                );
            }
        }
    }
}
