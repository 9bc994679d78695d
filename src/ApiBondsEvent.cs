/*
 * Applies the server reply for the bonds event call by overriding the response hooks of ApiBase.
 * When the base parse reports OK, Setup copies the returned counters into PresentBoxCount and
 * ChallengeClearCount and passes each returned list to AppClient. It then writes a debug summary
 * through reportResult. The two room lists are loaded and saved only when present. OnError
 * swallows error replies by reporting WebApiReact.None and ending at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class WebApiManager
{
    /// <summary>
    /// API通信インターフェース
    ///  - 絆イベント
    /// </summary>
    public partial class ApiBondsEvent : ApiBase
    {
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

            /// <summary>御屋敷経験値</summary>
            public int mansion_exp;

            /// <summary>コイン数</summary>
            public int coin;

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

            /// <summary>屋敷部屋一覧</summary>
            public U_Room[] u_room;

            /// <summary>プレミアム屋敷部屋一覧</summary>
            public U_PrmRoom[] u_prm_room;

            /// <summary>宝箱一覧</summary>
            public U_TreasureBox[] u_treasure_box;

            /// <summary>データを受け取るとき加工します</summary>
            public override WebApiStatus Setup(string json, string url)
            {
                // The fields are only used after the base parse returns OK; on any other status
                // nothing is applied or logged, and StatusCode is returned as is.
                if (base.Setup(json, url) == WebApiStatus.OK)
                {
                    // The present count is taken only when a hash came back: a reply with an empty
                    // or missing box_hash and box_count 3 leaves PresentBoxCount at its previous
                    // value.
                    if (!string.IsNullOrEmpty(this.box_hash))
                    {
                        PresentBoxCount = this.box_count;
                    }
                    // Unlike the box count, the challenge count is overwritten on every OK reply,
                    // with no check.
                    ChallengeClearCount = this.challenge_count;
                    // The player is loaded with a second argument of false, unlike the
                    // one-argument call in the skill ticket reply.
                    AppClient.LoadPlayer(this.u_player, false);
                    AppClient.LoadPlayerUnits(this.u_unit);
                    AppClient.LoadPlayerUnitSkillTickets(this.u_unit_skill_ticket);
                    AppClient.LoadPlayerItems(this.u_item);
                    AppClient.LoadPlayerPrmItems(this.u_prm_item);
                    AppClient.LoadPlayerTickets(this.u_gasha_ticket);
                    AppClient.LoadPlayerTreasureBox(this.u_treasure_box);
                    AppClient.LoadPlayerData(ResourceManager.PlayerData);

                    // A null u_room skips both the load and the save, so the room data already
                    // held is left as it was.
                    if (this.u_room != null)
                    {
                        //一般屋敷部屋
                        AppClient.LoadCharacterRoom(this.u_room);
                        // Saving straight after loading stores the rooms just taken from this
                        // reply.
                        AppClient.SaveCharacterRooms();
                    }

                    if (this.u_prm_room != null)
                    {
                        //プレミアム屋敷部屋
                        AppClient.LoadPremiumRoom(this.u_prm_room);
                        AppClient.SavePremiumRooms();
                    }
                    // Logging runs last and only on success, after all state has been applied.
                    report();
                }
                return StatusCode;
            }

            /// <summary>エラーデータを受け取るとき回避させます</summary>
            public override IEnumerator OnError(Action<WebApiReact> react)
            {
                // Reporting WebApiReact.None and breaking out at once means this coroutine does no
                // further handling of an error reply for this call.
                react(WebApiReact.None);
                yield break;
            }

            /// <summary>デバッグログ</summary>
            private void report()
            {
                // Each array prints through ToString, which gives its type name, followed by its
                // length. A null array shows 0, so a missing list and an empty list look the same
                // here.
                reportResult(
                    "box_hash : " + this.box_hash +
                    "\nbox_count : " + box_count +
                    "\nchallenge_count : " + challenge_count +
                    "\nmansion_exp : " + mansion_exp +
                    "\ncoin : " + coin +
                    "\nu_player : " + "[" + u_player + "]" +
                    "\nu_unit : " + "[" + u_unit + "], " + (u_unit != null ? u_unit.Length : 0) +
                    "\nu_unit_skill_ticket : " + "[" + u_unit_skill_ticket + "], " + (u_unit_skill_ticket != null ? u_unit_skill_ticket.Length : 0) +
                    "\nu_item : " + "[" + u_item + "], " + (u_item != null ? u_item.Length : 0) +
                    "\nu_prm_item : " + "[" + u_prm_item + "], " + (u_prm_item != null ? u_prm_item.Length : 0) +
                    "\nu_gasha_ticket : " + "[" + u_gasha_ticket + "], " + (u_gasha_ticket != null ? u_gasha_ticket.Length : 0) +
                    "\nu_room : " + "[" + u_room + "], " + (u_room != null ? u_room.Length : 0) +
                    "\nu_prm_room : " + "[" + u_prm_room + "], " + (u_prm_room != null ? u_prm_room.Length : 0) +
                    "\nu_treasure_box : " + "[" + u_treasure_box + "], " + (u_treasure_box != null ? u_treasure_box.Length : 0) +
                    "\n"
                );
            }
        }
    }
}
