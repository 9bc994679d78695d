/*
 * Runs a visit event and applies its reply. Post sends to the fixed visit path with no request
 * fields of its own. On WebApiStatus.OK the Response made in the constructor updates
 * PresentBoxCount when a box hash came back and stores the visited player in GuestPlayer. It then
 * loads the player with isUpdateCoin set and passes each list to its AppClient loader with _add
 * set, before LoadPlayerData and the log. OnError answers errors with WebApiReact.None at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class WebApiManager
{
    /// <summary>
    /// API通信インターフェース
    ///  - 訪問イベント
    /// </summary>
    [Serializable]
    public class ApiVisitEvent : ApiBase
    {
        /// <summary>url</summary>
        string url = "api/visit/event.json";

        /// <summary>impliment ApiBase</summary>
        public ApiVisitEvent()
        {
            // The Response created here is what ResponseData casts back to.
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
            /// <summary>イベント対象のlog管理id</summary>
            public int reward_management_id;

            /// <summary>ハッシュ</summary>
            public string box_hash;

            /// <summary>プレゼントボックス個数</summary>
            public int box_count;

            /// <summary>訪問先プレイヤー</summary>
            public VisitPlayer visit_player;

            /// <summary>訪問先プレイヤーの部屋</summary>
            public VisitPlayerRoom visit_player_room;

            /// <summary>訪問先プレイヤー情報</summary>
            public U_VisitPlayer u_visit_player;

            /// <summary>Player相当</summary>
            public U_Player u_player;

            /// <summary>ユニット一覧</summary>
            public U_Unit[] u_unit;

            /// <summary>ユニットスキルチケット一覧</summary>
            public U_UnitSkillTicket[] u_unit_skill_ticket;

            /// <summary>アイテム一覧</summary>
            public U_Item[] u_item;

            /// <summary>プレミアムアイテム一覧</summary>
            public U_PrmItem[] u_prm_item;

            /// <summary>ガチャチケット一覧</summary>
            public U_GashaTicket[] u_gasha_ticket;

            /// <summary>宝箱一覧</summary>
            public U_TreasureBox[] u_treasure_box;

            /// <summary>データを受け取るとき加工します</summary>
            public override WebApiStatus Setup(string json, string url)
            {
                if (base.Setup(json, url) == WebApiStatus.OK)
                {
                    // A null or empty box_hash keeps the previous PresentBoxCount.
                    if (!string.IsNullOrEmpty(box_hash))
                    {
                        PresentBoxCount = box_count;
                    }

                    // GuestPlayer is assigned before any loader runs; visit_player and
                    // visit_player_room are not applied here and reach callers only through
                    // ResponseData.
                    GuestPlayer = u_visit_player;
                    // Sets isUpdateCoin to true by name.
                    AppClient.LoadPlayer(u_player, isUpdateCoin: true);

                    // Every list loader here receives _add: true, which no other reply in these
                    // requests passes; keep the flag on any loader added to this chain.
                    AppClient.LoadPlayerUnits(this.u_unit, _add: true);
                    AppClient.LoadPlayerUnitSkillTickets(this.u_unit_skill_ticket, _add: true);
                    AppClient.LoadPlayerItems(this.u_item, _add: true);
                    AppClient.LoadPlayerPrmItems(this.u_prm_item, _add: true);
                    AppClient.LoadPlayerTickets(this.u_gasha_ticket, _add: true);
                    AppClient.LoadPlayerTreasureBox(this.u_treasure_box, _add: true);
                    // Runs after all the _add loads above.
                    AppClient.LoadPlayerData(ResourceManager.PlayerData);
                    report();
                }
                // This reply makes no ChallengeClearCount or room update.
                return StatusCode;
            }

            /// <summary>エラーデータを受け取るとき回避させます</summary>
            public override IEnumerator OnError(Action<WebApiReact> react)
            {
                // react receives WebApiReact.None during the first MoveNext, which then returns
                // false, so no further step follows.
                react(WebApiReact.None);
                yield break;
            }

            /// <summary>デバッグログ</summary>
            private void report()
            {
                // Each object prints in brackets and each array as its type name plus length, or 0
                // when null; a four-item u_item gives 'u_item : [' + type name + '], 4'.
                reportResult(
                    "reward_management_id : " + this.reward_management_id +
                    "\nbox_hash : " + this.box_hash +
                    "\nbox_count : " + this.box_count +
                    "\nvisiti_player : " + "[" + this.visit_player + "]" +
                    "\nvisiti_player_room : " + "[" + this.visit_player_room + "]" +
                    "\nu_visiti_player : " + "[" + this.u_visit_player + "]" +
                    "\nu_player : " + "[" + this.u_player + "]" +
                    "\nu_unit : " + "[" + this.u_unit + "], " + (this.u_unit != null ? this.u_unit.Length : 0) +
                    "\nu_unit_skill_ticket : " + "[" + this.u_unit_skill_ticket + "], " + (this.u_unit_skill_ticket != null ? this.u_unit_skill_ticket.Length : 0) +
                    "\nu_item : " + "[" + this.u_item + "], " + (this.u_item != null ? this.u_item.Length : 0) +
                    "\nu_prm_item : " + "[" + this.u_prm_item + "], " + (this.u_prm_item != null ? this.u_prm_item.Length : 0) +
                    "\nu_gasha_ticket : " + "[" + this.u_gasha_ticket + "], " + (this.u_gasha_ticket != null ? this.u_gasha_ticket.Length : 0) +
                    "\nu_treasure_box : " + "[" + this.u_treasure_box + "], " + (this.u_treasure_box != null ? this.u_treasure_box.Length : 0) +
                    "\n"
                );
            }
        }
    }
}
