/*
 * Uses level tickets on a unit and applies the reply. The caller sets unit_id and use_num, and
 * Post sends to the fixed level-ticket path. On WebApiStatus.OK the Response made in the
 * constructor loads the returned player and unit list through AppClient, follows with
 * LoadPlayerData, and logs.
 */
using System;

public partial class WebApiManager
{
    /// <summary>
    /// API通信インターフェース
    ///  - ユニットレベルチケット使用
    /// </summary>
    [Serializable]
    public class ApiUnitLevelTicket : ApiBase
    {
        public ulong unit_id;
        /// <summary>
        /// How many tickets to use in this request.
        /// </summary>
        public int use_num;

        /// <summary>url</summary>
        string url = "api/unit/levelticket.json";

        /// <summary>impliment ApiBase</summary>
        public ApiUnitLevelTicket()
        {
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
            /// <summary>Player相当</summary>
            public U_Player u_player;

            /// <summary>ユニット一覧</summary>
            public U_Unit[] u_unit;

            /// <summary>データを受け取るとき加工します</summary>
            public override WebApiStatus Setup(string json, string url)
            {
                // With any status other than OK, nothing below runs and StatusCode is returned
                // unchanged.
                if (base.Setup(json, url) == WebApiStatus.OK)
                {
                    AppClient.LoadPlayer(this.u_player);
                    AppClient.LoadPlayerUnits(this.u_unit);
                    AppClient.LoadPlayerData(ResourceManager.PlayerData);
                    report();
                }
                return StatusCode;
            }

            /// <summary>デバッグログ</summary>
            private void report()
            {
                // Logs the player in brackets and the unit array as its type name plus length, or
                // 0 when null.
                reportResult(
                    "u_player : " + "[" + u_player + "]" +
                    "\nu_unit : " + "[" + u_unit + "], " + (u_unit != null ? u_unit.Length : 0) +
                    "\n"
                );
            }
        }
    }
}
