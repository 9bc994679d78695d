/*
 * Opens treasure boxes, either one at a time or several at once, and applies the reply. The caller
 * sets treasure_box_id and multi, and Post then picks one of two fixed paths. On WebApiStatus.OK
 * the Response made in the constructor updates PresentBoxCount when a box hash came back and sets
 * ChallengeClearCount. It then loads player, ticket and treasure-box data before logging.
 */
using System;
using UnityEngine;

public partial class WebApiManager
{
    /// <summary>
    /// API通信インターフェース 宝箱開封
    /// </summary>
    [Serializable]
    public class ApiTreasureBoxOpen : ApiBase
    {
        /// <summary>宝箱の種類</summary>
        public int treasure_box_id;

        /// <summary>url</summary>
        string[] url = new string[] { "api/treasurebox/open.json", "api/treasurebox/openmulti.json" };

        /// <summary>impliment ApiBase</summary>
        public ApiTreasureBoxOpen()
        {
            // ResponseData casts this object back, so it must stay the nested Response type.
            response = new Response();
        }

        /// <summary>複数 true and 単発 false</summary>
        public bool multi { get; set; }

        /// <summary>url void</summary>
        public override void Post()
        {
            // multi chooses the path: true gives url[1], 'api/treasurebox/openmulti.json', and
            // false gives url[0], 'api/treasurebox/open.json'. Because multi is an auto-property,
            // it is false when unset, so the single-open path is used. Reordering the url array
            // would swap the two.
            Post(url[(multi) ? 1 : 0]);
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
            /// <summary>ハッシュ</summary>
            public string box_hash;

            /// <summary>プレゼントボックス個数</summary>
            public int box_count;

            /// <summary>チャレンジ実行回数</summary>
            public int challenge_count;

            /// <summary>Player相当</summary>
            public U_Player u_player;

            /// <summary>ガチャチケット一覧</summary>
            public U_GashaTicket[] u_gasha_ticket;

            /// <summary>宝箱一覧</summary>
            public U_TreasureBox[] u_treasure_box;

            /// <summary>宝箱の中身</summary>
            public TreasureBoxGetInfo[] treasure_box_get_info;

            /// <summary>データを受け取るとき加工します</summary>
            public override WebApiStatus Setup(string json, string url)
            {
                if (base.Setup(json, url) == WebApiStatus.OK)
                {
                    // The present count changes only with a non-empty box_hash.
                    if (!string.IsNullOrEmpty(this.box_hash))
                    {
                        PresentBoxCount = this.box_count;
                    }
                    ChallengeClearCount = this.challenge_count;
                    AppClient.LoadPlayer(this.u_player);
                    AppClient.LoadPlayerTickets(this.u_gasha_ticket);
                    AppClient.LoadPlayerTreasureBox(this.u_treasure_box);
                    // Follows the player, ticket and treasure-box loads; this reply loads no unit,
                    // item or room data.
                    AppClient.LoadPlayerData(ResourceManager.PlayerData);
                    report();
                }
                return StatusCode;
            }


            /// <summary>デバッグログ</summary>
            private void report()
            {
                // treasure_box_get_info, the opened contents, is only logged here; callers read it
                // through ResponseData, and a null array logs as '[], 0'.
                reportResult(
                    "box_hash : " + this.box_hash +
                    "\nbox_count : " + box_count +
                    "\nchallenge_count : " + challenge_count +
                    "\nu_player : " + "[" + u_player + "]" +
                    "\nu_gasha_ticket : " + "[" + u_gasha_ticket + "], " + (u_gasha_ticket != null ? u_gasha_ticket.Length : 0) +
                    "\nu_treasure_box : " + "[" + u_treasure_box + "], " + (u_treasure_box != null ? u_treasure_box.Length : 0) +
                    "\ntreasure_box_get_info : " + "[" + treasure_box_get_info + "], " + (treasure_box_get_info != null ? treasure_box_get_info.Length : 0) +
                    "\n"
                );
            }
        }
    }
}
