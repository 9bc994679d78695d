/*
 * Describes the JSON payloads exchanged with the game server, and sends the base requests that
 * start a session, load master data, authenticate, register, fetch player state, sync the date and
 * poll for updates. Each request class puts its typed response in place in its constructor, sends
 * its own relative path from Post, and exposes the result through ResponseData. When a reply
 * arrives, the response's Setup first lets the base class parse and classify it. Only on an OK
 * status does it copy selected fields into manager-wide properties, app options and client caches,
 * and then run its report step.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// WebAPI 通信管理クラス
/// </summary>
public partial class WebApiManager : EngineSingleton<WebApiManager>
{
    #region RankingList

    /// <summary>
    /// Follow-ranking row for score attack; it inherits every mission, parameter and reward field
    /// of ScoreAttackRankingBase and adds only its own row id.
    /// </summary>
    [Serializable]
    public class M_ScoreAttackFollowRanking : ScoreAttackRankingBase
    {
        /// <summary>
        /// Identifier of this follow-ranking row, separate from the inherited MissionId.
        /// </summary>
        public int ScoreAttackFollowRankingId;
    }

    #endregion

    #region ScoreAttackRanking
    /// <summary>
    /// Shared shape for score-attack ranking rows. JsonUtility fills public fields by matching JSON
    /// keys to these exact names and ignores keys it cannot match, so renaming a field loses its
    /// value without an error.
    /// </summary>
    [Serializable]
    public class ScoreAttackRankingBase
    {
        public int MissionId;
        public string Description;                      // 補足説明.
        /// <summary>
        /// Five numeric parameters held as 64-bit values, so server numbers beyond the int range
        /// still fit.
        /// </summary>
        public long Param1;
        public long Param2;
        public long Param3;
        public long Param4;
        public long Param5;
        public int RewardId1;                           // 報酬１.
        public int RewardId2;                           // 報酬２.
        public int RewardId3;                           // 報酬３.
    }
    #endregion ScoreAttackRanking

    #region m_treasure_box

    /// <summary>
    /// Master row for a treasure box, with display data, two date strings kept unparsed and the
    /// nested reward rows.
    /// </summary>
    [Serializable]
    public class M_TreasureBox
    {
        public int treasure_box_id;
        public string treasure_box_name;
        public int icon_id;
        public int sort_no;
        public string op_date;
        public string ed_date;
        /// <summary>
        /// Filled by JsonUtility from a JSON array whose objects have the shape of
        /// TreasureBoxReward.
        /// </summary>
        public TreasureBoxReward[] reward;
    }

    /// <summary>
    /// One reward row of a treasure box; treasure_box_id repeats the id of the box that holds it.
    /// </summary>
    [Serializable]
    public class TreasureBoxReward
    {
        public int treasure_box_reward_id;
        public int treasure_box_id;
        public int reward_management_id;
        public int sort_no;
    }

    #endregion

    #region m_unit_skill_ticket

    /// <summary>
    /// Unlike the snake_case player records, this field is PascalCase, so the master JSON must use
    /// the key UnitSkillTicketId exactly as written.
    /// </summary>
    [Serializable]
    public class M_UnitSkillTicket
    {
        public ulong UnitSkillTicketId;
    }
    #endregion

    #region m_unit_skill_ticket

    /// <summary>
    /// Player profile and currency snapshot. ApiDate hands it to AppClient.LoadPlayer, and
    /// ApiPlayer reads tutorial_progress and tutorial_spot from it.
    /// </summary>
    [Serializable]
    public class U_Player
    {
        public string player_name;
        public int mansion_level;
        public ulong mansion_exp;
        public int coin;
        public int free_dia;
        public int dia;
        public int shopping_point;
        public int stamina;
        public int stamina_next_recovery_time;
        public string stamina_recovery_date;
        public int stamina_over;
        public int gold_ticket;
        public int silver_ticket;
        public int skill_ticket;     // スキルチケット.
        public int level_ticket;     // レベルチケット.
        public int bonds_ticket;     // 絆チケット.
        public int boost_ticket_1;     // ブーストチケット.
        public int boost_ticket_2;      // プーストチケット２.
        public int boost_ticket_3;      // プーストチケット３.
        public int boost_ticket_4;      // プーストチケット４.
        public string greetings;
        public int bene; /*ベネ*/
        public ulong highest_score; /* ハイスコア */

        // チュートリアル.
        public int tutorial_progress;
        public bool tutorial_gashadecide_flag;
        /// <summary>
        /// Copied unchanged into AppClient.SpotTutorial.flags by ApiPlayer's Setup.
        /// </summary>
        public uint tutorial_spot;

        public string birthday;         //誕生日.
    }

    /// <summary>
    /// The leader and sub unit pair; RankingList carries the same two fields for other players.
    /// </summary>
    [Serializable]
    public class U_UnitSet
    {
        public ulong leader_unit_id;
        public ulong sub_unit_id;
    }

    [Serializable]
    public class U_UnitFavorite
    {
        public ulong unit_id;
    }

    /// <summary>
    /// Owned unit state; unit_id uses the same ulong width as the unit ids in rooms, visits and
    /// rankings.
    /// </summary>
    [Serializable]
    public class U_Unit
    {
        public ulong unit_id;
        public int max_release_level;   // リアライズ済みの上限.
        public int unit_level;
        public ulong unit_exp;
        public int skill_level;         // スキルは、5=Lv1、6,8,10...=Lv2、7,9,11...=Lv3。
        public int skill_exp;
        public int awake_level;
        public int overlap_num;         // 被りで消費された個数.
    }

    [Serializable]
    public class U_UnitSkillTicket
    {
        public ulong unit_skill_ticket_id;
        public int unit_skill_ticket_num;
    }

    /// <summary>
    /// Bond progress for a pair of characters, keyed by two chara ids rather than by unit ids.
    /// </summary>
    [Serializable]
    public class U_Bonds
    {
        public int chara_id_1;
        public int chara_id_2;
        public int bonds_level;
        public ulong bonds_exp;
    }

    /// <summary>
    /// Character room slot. ApiPlayer and ApiInterval both pass whole arrays of these to
    /// AppClient.LoadCharacterRoom and then persist them with SaveCharacterRooms.
    /// </summary>
    [Serializable]
    public class U_Room
    {
        public int room_no;
        public ulong unit_id;
        public ulong roommate_unit_id;
        public int bonds_event_id;
        public ulong visit_unit_id;
        public bool is_release;
    }

    /// <summary>
    /// Premium room with six unit slots and six matching selection flags; for IsUnitActive a slot
    /// value of 0 means the slot is empty.
    /// </summary>
    [Serializable]
    public class U_PrmRoom
    {
        public int prm_room_no;
        public ulong unit_id1;
        public ulong unit_id2;
        public ulong unit_id3;
        public ulong unit_id4;
        public ulong unit_id5;
        public ulong unit_id6;
        public bool selected_unit_flag1;
        public bool selected_unit_flag2;
        public bool selected_unit_flag3;
        public bool selected_unit_flag4;
        public bool selected_unit_flag5;
        public bool selected_unit_flag6;
        public int prm_bonds_event_id;
        public bool is_release;

        /// <summary>
        /// True when at least one of the six slots holds a nonzero id. Because the ids are ulong,
        /// &gt; 0 and != 0 test the same thing. Example: slots 0,0,0,0,0,42 give true, and six
        /// zeros give false.
        /// </summary>
        public bool IsUnitActive
        {
            get
            {
                return (unit_id1 > 0) || (unit_id2 > 0) || (unit_id3 > 0) || (unit_id4 > 0) || (unit_id5 > 0) || (unit_id6 != 0);
            }
        }
        /// <summary>
        /// True only for a positive event id, so 0 or any negative value counts as having no bonds
        /// event.
        /// </summary>
        public bool IsEventActive
        {
            get
            {
                return (prm_bonds_event_id > 0);
            }
        }
    }

    [Serializable]
    public class U_CharaItem
    {
        public int chara_id;
        public int item_id;
    }

    [Serializable]
    public class U_PrmRoomItem
    {
        public int prm_room_no;
        public int prm_item_id;
    }

    [Serializable]
    public class U_StoryCardSet
    {
        public int story_card_id;
        public int mission_id;
    }

    [Serializable]
    public class U_StoryCard
    {
        public int story_card_id;
        public int mission_id;
        public bool mission_clear_flag;
        public int progress;
        public bool clear_flag;
    }

    /// <summary>
    /// Best score per story card and mission. ApiPlayer passes these to AppClient only when the
    /// array is non-empty.
    /// </summary>
    [Serializable]
    public class U_StoryCardScore
    {
        public int story_card_id;
        public int mission_id;
        public ulong highest_score;
    }

    [Serializable]
    public class U_BingCard
    {
        public int bingcard_id;
        public int bing_mass_id;
        public bool mission_clear_flag;
        public int progress;
    }

    /// <summary>
    /// achieve_bing_count arrives as a string, so any arithmetic on it needs parsing first.
    /// </summary>
    [Serializable]
    public class U_BingCardClear
    {
        public int bingcard_id;
        public string achieve_bing_count;
    }

    [Serializable]
    public class U_Item
    {
        public int item_id;
    }

    [Serializable]
    public class U_PrmItem
    {
        public int prm_item_id;
    }

    [Serializable]
    public class U_GashaTicket
    {
        public int gasha_ticket_id;
        public int gasha_ticket_num;
    }

    [Serializable]
    public class U_TreasureBox
    {
        public int treasure_box_id;
        public int treasure_box_num;
    }

    /// <summary>
    /// Present box entry. expiry_date and updated_at stay raw strings, and reward_type is a plain
    /// int here, unlike the RewardTypeId enum in TreasureBoxGetInfo.
    /// </summary>
    [Serializable]
    public class U_Box
    {
        public ulong box_no;
        public string expiry_date;      // 受取期限.
        public string updated_at;
        public int reward_type;
        public ulong misc_id;
        public int num;
        public string description;
    }

    [Serializable]
    public class U_Login
    {
        public int login_cnt;
    }

    [Serializable]
    public class U_Gasha
    {
        public int gasha_id;
        public int count;
        public int step;
        public int remaining_loop_count;
    }

    [Serializable]
    public class U_GashaBox
    {
        public int gasha_id;
        public int gasha_box_id;
        public int unit_count;
    }

    /// <summary>
    /// ApiDate builds these from the M_LoginBonus rows that have pop_up_flag set, and keeps them in
    /// AppSettings.tempLoginBonus.
    /// </summary>
    [Serializable]
    public class U_LoginBonus
    {
        public int login_bonus_id;
        public int login_cnt;
        public bool pop_up_flag;
    }

    /// <summary>
    /// ApiInterval stores the one it receives in GuestPlayer, replacing the previous value on every
    /// OK reply.
    /// </summary>
    [Serializable]
    public class U_VisitPlayer
    {
        public long visit_public_id;
        public long visit_event_id;
        public ulong unit_id;
    }

    [Serializable]
    public class U_Product
    {
        public int product_id;
        public int purchase_num;
    }

    /// <summary>
    /// Public profile of another player; public_id is a long, the same type ApiAuth stores as the
    /// local PublicId.
    /// </summary>
    [Serializable]
    public class VisitPlayer
    {
        public long public_id;           // 会員ID
        public string player_name;       // プレイヤーネーム
        public int mansion_level;        // マンションレベル
        public string greetings;         // 挨拶
        public int bene;                 // ベネ
        public ulong highest_score;      // ハイスコア
        public bool is_follow;              //フォロー/フォロワー対象者がフォローしているか.
        public bool is_follower;            //フォロー/フォロワー対象者がフォロワーかどうか.
        public ulong unit_id;               // ユニットID
    }

    [Serializable]
    public class VisitPlayerRoom
    {
        public ulong unit_id;              // ユニットID
        public int[] item_id_list;         // アイテムIDリスト
    }

    /// <summary>
    /// The before and after skill values let a caller show how a unit grant changed that unit's
    /// skill.
    /// </summary>
    [Serializable]
    public class UnitGetInfo
    {
        public ulong unit_id;              // ユニットID.
        public int before_skill_level;     // スキル前レベル.
        public int before_skill_exp;       // スキル前経験値.
        public int after_skill_level;      // スキル後レベル.
        public int after_skill_exp;        // スキル後経験値.
        public bool is_first_time;         // 初取得.
        public bool is_level_max;          // スキルレベル最大.
    }

    /// <summary>
    /// Row of a player ranking; FollowRankingList extends it with entry_flag.
    /// </summary>
    [Serializable]
    public class RankingList
    {
        public long public_id;              // 会員ID.
        public string player_name;          // プレイヤーネーム.
        public int mansion_level;           // マンションレベル.
        public ulong unit_id;               // ユニットID.
        public ulong leader_unit_id;               // リーダーユニットID
        public ulong sub_unit_id;                 // サブユニットID
        public ulong highest_score;         // ハイスコア.
        public int ranking;// 順位.
        public int bene; /*ベネ*/
    }

    [Serializable]
    public class FollowRankingList : RankingList
    {
        public bool entry_flag;        //参加状況.
    }

    /// <summary>
    /// Score-attack ranking result, with the story card it refers to nested as a JSON object.
    /// ApiInterval stores the whole array in ScoreAttackRankingPopup.
    /// </summary>
    [Serializable]
    public class ScoreAttackRankingInfo
    {
        [Serializable]
        public class StoryCardInfo
        {
            public int StoryCardId;
            public string Text;
            public int BannerNameId;
            public int BackgroundNameId;
        }

        public int ranking;
        public StoryCardInfo story_card_info;
    }

    /// <summary>
    /// Item granted from a treasure box. reward_type is an enum, which JsonUtility reads from an
    /// integer value in the JSON.
    /// </summary>
    [Serializable]
    public class TreasureBoxGetInfo
    {
        public RewardTypeId reward_type;        // 報酬種別.
        public ulong misc_id;               // 報酬種別に対応したID.
        public int num;                 // 報酬種別に対応した数.
        public bool is_box;             // boxをもらったか.
    }
    #endregion

    /// <summary>
    /// 開始 API.
    /// </summary>
    [Serializable]
    public class ApiStart : ApiBase
    {
        /// <summary>
        /// Relative endpoint path handed to ApiBase.Post. Unlike the other request classes, it is
        /// public and static, so it can be read without an instance.
        /// </summary>
        public static string url = "api/base/start.json";

        /// <summary>
        /// Hides the inherited Response name, so ResponseData can return this concrete type.
        /// </summary>
        [Serializable]
        public new class Response : ResponseBase
        {
            /// <summary>
            /// Runs base parsing first, and only an OK status leads to the report step. StatusCode
            /// is returned in every case, so callers see failures too.
            /// </summary>
            public override WebApiStatus Setup(string json, string url)
            {
                if (base.Setup(json, url) == WebApiStatus.OK)
                {
                    report();
                }
                return StatusCode;
            }

            /// <summary>
            /// This endpoint has nothing to log.
            /// </summary>
            void report()
            {
            }
        }

        /// <summary>
        /// Puts the typed response in place before any Post, so the cast in ResponseData succeeds.
        /// </summary>
        public ApiStart()
        {
            response = new Response();
        }

        public override void Post()
        {
            Post(url);
        }

        /// <summary>
        /// Casts the base response field back to this class's Response; the constructor guarantees
        /// that type.
        /// </summary>
        public new Response ResponseData
        {
            get { return ((Response)response); }
        }

    }

    /// <summary>
    /// マスタ API.
    /// </summary>
    [Serializable]
    public class ApiMaster : ApiBase
    {
        private string url = "api/base/master.json";

        [Serializable]
        public new class Response : ResponseBase
        {
            /// <summary>
            /// These two strings are copied into manager properties after every OK reply.
            /// asset_bundle_version must be integer text, because Setup parses it with Int64.Parse.
            /// </summary>
            public string master_last_updated;
            public string master_op_date;
            public string base_url_assetbundle;
            public string asset_bundle_version;
            public bool is_reboot;
            public string title_prefab_dn;
            public string bg_prefab_dn;
            public string url_review;
            public string url_support;
            public bool is_shop_open;

            /// <summary>
            /// Each field name is the JSON key of its master table.
            /// </summary>
            public M_ProductLimit[] m_product_limit;
            public M_Product[] m_product;
            public GlobalSettings m_global_setting;
            public UnitInfo[] m_unit;
            public M_UnitSkillTicket[] m_unit_skill_ticket;
            public CharacterName[] m_chara;
            public CharacterAttr[] m_chara_attr;
            public EnemyData[] m_enemy;
            public SkillSet[] m_skill_set;
            public SkillExpTable[] m_skill_level;    // スキルレベルテーブルデータ.
            public LeaderSkillSet[] m_leader_skill_set;
            public PieceTypeData[] m_piece_type;
            public ScoreConfig m_score_config;
            public ScoreConfig m_score_match_bonus;
            public ScoreConfig m_score_size_bonus;
            public ScoreConfig m_score_samesize_bonus;
            public ScoreConfig m_combo_bonus;
            public ScoreConfig m_over_kill_time;
            public ScoreConfig m_coin_chain;
            public ScoreConfig m_coin_shape_bonus;
            public Shape[] m_shape;
            public MansionExp[] m_mansion_level;
            public CharacterExp[] m_unit_level;
            public EnemyLevelToHP[] m_enemy_level;
            public StoryCardInfo[] m_story_card;
            public StoryCardInfo[] m_bingcard;
            public MissionInfo[] m_mission;
            public ScoreAttackInfo[] m_score_attack;
            public BonusUnitInfo[] m_bonus_group;       // ボーナスユニットテーブルデータ.
            public ItemInfo[] m_item;
            public ItemInfo[] m_prm_item;
            public RewardInfo[] m_reward;
            public RewardInfo[] m_reward_management; // 料金表駆動型報酬.
            public M_GashaTicket[] m_gasha_ticket; // ガチャ抽選回数アイテム・マスタデータ.
            public M_TreasureBox[] m_treasure_box;

            /// <summary>
            /// A first load and a later load are handled differently. While MasterLastUpdated still
            /// equals DefaultMasterLastUpdated, the whole json is parsed again into a fresh
            /// Response, which becomes MasterResponse. Otherwise this reply is passed to
            /// UpdateMasterResponse to be merged into the stored one. The timestamps are recorded
            /// only after that choice, because the comparison must see the value from before this
            /// reply.
            /// </summary>
            public override WebApiStatus Setup(string json, string url)
            {
                if (base.Setup(json, url) == WebApiStatus.OK)
                {
                    if (MasterLastUpdated == DefaultMasterLastUpdated)
                    {
                        MasterResponse = JsonUtility.FromJson<Response>(json);
                    }
                    else
                    {
                        UpdateMasterResponse(this);
                    }
                    MasterLastUpdated = master_last_updated;
                    MasterOpDate = master_op_date;
                    // Int64.Parse throws on a null or non-numeric string. That stops Setup after
                    // the timestamps are already updated but before IsShopOpen and the report run.
                    AssetBundleVersion = System.Int64.Parse(asset_bundle_version);
                    IsShopOpen = is_shop_open;
                    report();
                }
                return StatusCode;
            }

            /// <summary>
            /// Builds one multi-line log text listing each master table with its element count. For
            /// the ScoreConfig entries it reports the array held inside each config rather than the
            /// config object.
            /// </summary>
            void report()
            {
                reportResult(
                    "master_last_updated : [" + master_last_updated + "]\n" +
                    "master_op_date : [" + master_op_date + "]\n" +
                    "m_product_limit : [" + m_product_limit + "], " + (m_product_limit != null ? m_product_limit.Length : 0) + "\n" +
                    "m_product : [" + m_product + "], " + (m_product != null ? m_product.Length : 0) + "\n" +
                    "m_global_settings : [" + m_global_setting + "]\n" +
                    "m_unit : [" + m_unit + "], " + m_unit.Length + "\n" +
                    "m_unit_skill_ticket : [" + m_unit_skill_ticket + "], " + (m_unit_skill_ticket != null ? m_unit_skill_ticket.Length : 0) + "\n" +
                    "m_chara : [" + m_chara + "], " + m_chara.Length + "\n" +
                    "m_chara_attr : [" + m_chara_attr + "], " + m_chara_attr.Length + "\n" +
                    "m_enemy : [" + m_enemy + "], " + m_enemy.Length + "\n" +
                    "m_skill_set : [" + m_skill_set + "], " + m_skill_set.Length + "\n" +
                    "m_skill_level : [" + m_skill_level + "], " + m_skill_level.Length + "\n" +
                    "m_leader_skill_set : [" + m_leader_skill_set + "], " + m_leader_skill_set.Length + "\n" +
                    "m_piece_type : [" + m_piece_type + "], " + m_piece_type.Length + "\n" +
                    "m_score_config : [" + m_score_config + "]\n" +
                    "m_score_match_bonus : [" + m_score_match_bonus.MatchPieceNumMultiplier + "], " + (m_score_match_bonus.MatchPieceNumMultiplier != null ? m_score_match_bonus.MatchPieceNumMultiplier.Length : 0) + "\n" +
                    "m_score_size_bonus : [" + m_score_size_bonus.SizeScoreTable + "], " + (m_score_size_bonus.SizeScoreTable != null ? m_score_size_bonus.SizeScoreTable.Length : 0) + "\n" +
                    "m_score_samesize_bonus : [" + m_score_samesize_bonus.SameSizeMultiplier + "], " + (m_score_samesize_bonus.SameSizeMultiplier != null ? m_score_samesize_bonus.SameSizeMultiplier.Length : 0) + "\n" +
                    "m_combo_bonus : [" + m_combo_bonus.ComboBonusTable + "], " + (m_combo_bonus.ComboBonusTable != null ? m_combo_bonus.ComboBonusTable.Length : 0) + "\n" +
                    "m_over_kill_time : [" + m_over_kill_time.OverKillTime + "], " + (m_over_kill_time.OverKillTime != null ? m_over_kill_time.OverKillTime.Length : 0) + "\n" +
                    "m_coin_chain : [" + m_coin_chain.ChainCoin + "], " + (m_coin_chain.ChainCoin != null ? m_coin_chain.ChainCoin.Length : 0) + "\n" +
                    "m_coin_shape_bonus : [" + m_coin_shape_bonus.ShapeCoinBonus + "], " + (m_coin_shape_bonus.ShapeCoinBonus != null ? m_coin_shape_bonus.ShapeCoinBonus.Length : 0) + "\n" +
                    "m_shape : [" + m_shape + "], " + (m_shape != null ? m_shape.Length : 0) + "\n" +
                    "m_mansion_level : [" + m_mansion_level + "], " + (m_mansion_level != null ? m_mansion_level.Length : 0) + "\n" +
                    "m_unit_level : [" + m_unit_level + "], " + (m_unit_level != null ? m_unit_level.Length : 0) + "\n" +
                    "m_enemy_level : [" + m_enemy_level + "], " + (m_enemy_level != null ? m_enemy_level.Length : 0) + "\n" +
                    "m_story_card : [" + m_story_card + "], " + (m_story_card != null ? m_story_card.Length : 0) + "\n" +
                    "m_bingcard : [" + m_bingcard + "], " + (m_bingcard != null ? m_bingcard.Length : 0) + "\n" +
                    "m_mission : [" + m_mission + "], " + (m_mission != null ? m_mission.Length : 0) + "\n" +
                    "m_score_attack : [" + m_score_attack + "], " + (m_score_attack != null ? m_score_attack.Length : 0) + "\n" +
                    "m_item : [" + m_item + "], " + (m_item != null ? m_item.Length : 0) + "\n" +
                    "m_prm_item : [" + m_prm_item + "], " + (m_prm_item != null ? m_prm_item.Length : 0) + "\n" +
                    "m_reward : [" + m_reward + "], " + (m_reward != null ? m_reward.Length : 0) + "\n" +
                    "m_reward_management : [" + m_reward_management + "], " + (m_reward_management != null ? m_reward_management.Length : 0) + "\n" +
                    "m_gasha_ticket : [" + m_gasha_ticket + "], " + (m_gasha_ticket != null ? m_gasha_ticket.Length : 0) + "\n" +
                    "m_treasure_box : [" + m_treasure_box + "], " + (m_treasure_box != null ? m_treasure_box.Length : 0) + "\n" +
                    ""
                    );
            }
        } // class Response

        /// <summary>
        /// Gives the base parser a fresh Response; callers read the stored master through
        /// ResponseData, not through this object.
        /// </summary>
        public ApiMaster()
        {
            response = new Response();
        }

        public override void Post()
        {
            Post(url);
        }

        /// <summary>
        /// Returns the shared MasterResponse, not this request's own response. After an incremental
        /// update it therefore shows the merged master, not only the rows of the latest reply.
        /// </summary>
        public new Response ResponseData
        {
            get { return (MasterResponse); }
        }
    } // class MasterApi

    /// <summary>
    /// 認証 API.
    /// </summary>
    [Serializable]
    public class ApiAuth : ApiBase
    {
        /// <summary>
        /// Reset to 0 by every Post before the request goes out.
        /// </summary>
        public int hkey;
        private string url = "api/base/auth.json";

        [Serializable]
        public new class Response : ResponseBase
        {
            public long public_id;

            public override WebApiStatus Setup(string json, string url)
            {
                if (base.Setup(json, url) == WebApiStatus.OK)
                {
                    PublicId = public_id;
                    // Also mirrored into AppClient.AppOptions.PublicId, so both places hold the
                    // same id after a successful auth.
                    AppClient.AppOptions.PublicId = PublicId;
                    report();
                }
                return StatusCode;
            }

            /// <summary>
            /// Picks the reaction to a failed auth. For PlayerException, code 1 shows nothing on
            /// the title scene and a dialog elsewhere, and code 3 uses the default reaction. Code
            /// 36 and all other codes show a dialog, and so does any other status. react is called
            /// once before yield break, so the enumerator finishes on its first step.
            /// </summary>
            public override IEnumerator OnError(Action<WebApiReact> react)
            {
                WebApiStatus wms = StatusCode;
                if (wms == WebApiStatus.PlayerException)
                {
                    switch (ErrorCode)
                    {
                        case 1:
                            {
                                // The active scene is compared by name, so renaming the title
                                // scene changes which branch runs.
                                if (SceneManager.GetActiveScene().name == "TitleScene")
                                {
                                    react(WebApiReact.None);
                                }
                                else
                                {
                                    react(WebApiReact.PopupDialog);
                                }
                            }
                            break;
                        case 36:
                            {                                
                                react(WebApiReact.PopupDialog);
                            }
                            break;                        
                        case 3:
                            {
                                react(WebApiReact.Default);
                            }
                            break;
                        default:
                            {
                                react(WebApiReact.PopupDialog);
                            }
                            break;
                    }
                }
                else
                {
                    react(WebApiReact.PopupDialog);
                }
                yield break;
            }

            void report()
            {
                reportResult(
                    "public_id : " + public_id + "\n"
                    );
            }
        }

        public ApiAuth()
        {
            response = new Response();
        }

        public override void Post()
        {
            hkey = 0;   // hkeyは、メンテ画面からの復帰ボタン対応用に固定にしてみた。
            Post(url);
        }

        public new Response ResponseData
        {
            get { return ((Response)response); }
        }
    } // class AuthApi

    /// <summary>
    /// プレイヤー登録 API.
    /// </summary>
    [Serializable]
    public class ApiRegist : ApiBase
    {
        /// <summary>
        /// Overwritten inside Post from ResourceManager.PlayerData.Name, so any value set
        /// beforehand is replaced.
        /// </summary>
        public string player_name;
        private string url = "api/base/regist.json";

        [Serializable]
        public new class Response : ResponseBase
        {
            /// <summary>
            /// After a successful registration, the local tutorial step is lowered to 1 if it is
            /// further along. Example: TutorialStep 5 becomes 1, while 0 or 1 stay as they are.
            /// </summary>
            public override WebApiStatus Setup(string json, string url)
            {
                if (base.Setup(json, url) == WebApiStatus.OK)
                {
                    if (AppClient.AppOptions.TutorialStep > 1)
                    {
                        AppClient.AppOptions.TutorialStep = 1;
                    }
                    report();
                }
                return StatusCode;
            }

            void report()
            {
            }
        }

        public ApiRegist()
        {
            response = new Response();
        }

        /// <summary>
        /// Sends nothing when the name is null or empty, and in that case the response is never
        /// filled.
        /// </summary>
        public override void Post()
        {
            player_name = ResourceManager.PlayerData.Name;
            if (!string.IsNullOrEmpty(player_name))
            {
                Post(url);
            }
        }

        public new Response ResponseData
        {
            get { return ((Response)response); }
        }

    } // class RegistApi

    /// <summary>
    /// プレイヤー情報登録 API.
    /// </summary>
    [Serializable]
    public class ApiPlayer : ApiBase
    {
        private string url = "api/base/player.json";

        [Serializable]
        public new class Response : ResponseBase
        {
            public string transfer_code;		    // 引き継ぎコード.
            public uint this_month_charge;         // 今月課金額.
            public int challenge_count;        // 事前報告報酬回数.
            public U_Player u_player;
            public U_UnitSet u_unit_set;
            public U_UnitFavorite u_unit_favorite;
            public U_StoryCardSet u_story_card_set;
            public U_Unit[] u_unit;
            public U_UnitSkillTicket[] u_unit_skill_ticket;
            public U_Room[] u_room;
            public U_PrmRoom[] u_prm_room;
            public U_PrmRoomItem[] u_prm_room_item;
            public U_CharaItem[] u_chara_item;
            public U_StoryCard[] u_story_card;
            public U_StoryCardScore[] u_story_card_highest_score;
            public U_BingCard[] u_bingcard;
            public U_BingCardClear[] u_bingcard_clear;
            public U_Item[] u_item;
            public U_PrmItem[] u_prm_item;
            public U_GashaTicket[] u_gasha_ticket;  // ガチャ抽選回数アイテム.
            public U_Product[] u_product;       // 商品.
            public U_TreasureBox[] u_treasure_box;    // お宝箱.

            /// <summary>
            /// Records the transfer code and challenge count, then reconciles the tutorial step. If
            /// the server's tutorial_progress is 0, the local step is kept (a local 0 becomes 9999)
            /// and passed to StartApiTutorialProgress; any other value overwrites the local step.
            /// Example: server 0 with local 0 sends 9999, server 0 with local 4 sends 4, and server
            /// 7 sets local 7.
            /// </summary>
            public override WebApiStatus Setup(string json, string url)
            {
                if (base.Setup(json, url) == WebApiStatus.OK)
                {
                    TransferCode = transfer_code;
                    ChallengeClearCount = challenge_count;
                    if (u_player.tutorial_progress == 0)
                    {
                        if (AppClient.AppOptions.TutorialStep == 0)
                        {
                            AppClient.AppOptions.TutorialStep = 9999;
                        }
                        StartApiTutorialProgress(AppClient.AppOptions.TutorialStep); 
                    }
                    else
                    {
                        AppClient.AppOptions.TutorialStep = u_player.tutorial_progress; // チュートリアルの進捗は、tutorial_progressで渡す事になった模様.
                    }
                    AppClient.SpotTutorial.flags = u_player.tutorial_spot;
                    // Each room array is loaded into AppClient and saved only when present, so a
                    // reply without rooms leaves the cached rooms as they were.
                    if (u_room != null)
                    {
                        AppClient.LoadCharacterRoom(u_room);
                        AppClient.SaveCharacterRooms();
                    }
                    if (u_prm_room != null)
                    {
                        AppClient.LoadPremiumRoom(u_prm_room);
                        AppClient.SavePremiumRooms();
                    }
                    // Premium room items are loaded here but not saved, unlike the two room arrays
                    // above.
                    if (u_prm_room_item != null)
                    {
                        AppClient.LoadPremiumRoomItem(u_prm_room_item);
                    }
                    // An empty score array never reaches LoadStoryCardScore, so it cannot replace
                    // the cached scores.
                    if (u_story_card_highest_score != null && u_story_card_highest_score.Length > 0)
                    {
                        AppClient.LoadStoryCardScore(u_story_card_highest_score);
                        AppClient.SaveStoryCardScore();
                    }
                    if (u_bingcard != null)
                    {
                    }
                    if (u_bingcard_clear != null)
                    {
                    }
                    report();
                }
                return StatusCode;
            }

            void report()
            {
                reportResult(
                    "transfer_code : " + transfer_code + "\n" +
                    "this_month_charge : " + this_month_charge + "\n" +
                    "u_player : [" + u_player + "]\n" +
                    "u_unit_set : [" + u_unit_set + "]\n" +
                    "u_story_card_set : [" + u_story_card_set + "]\n" +
                    "u_unit : [" + u_unit + "], " + (u_unit != null ? u_unit.Length : 0) + "\n" +
                    "u_unit_skill_ticket : [" + u_unit_skill_ticket + "], " + (u_unit_skill_ticket != null ? u_unit_skill_ticket.Length : 0) + "\n" +
                    "u_room : [" + u_room + "], " + (u_room != null ? u_room.Length : 0) + "\n" +
                    "u_prm_room : [" + u_prm_room + "], " + (u_prm_room != null ? u_prm_room.Length : 0) + "\n" +
                    "u_prm_room_item : [" + u_prm_room_item + "], " + (u_prm_room_item != null ? u_prm_room_item.Length : 0) + "\n" +
                    "u_chara_item : [" + u_chara_item + "], " + (u_chara_item != null ? u_chara_item.Length : 0) + "\n" +
                    "u_story_card : [" + u_story_card + "], " + (u_story_card != null ? u_story_card.Length : 0) + "\n" +
                    "u_story_card_highest_score : [" + u_story_card_highest_score + "], " + (u_story_card_highest_score != null ? u_story_card_highest_score.Length : 0) + "\n" +
                    "u_bingcard : [" + u_bingcard + "], " + (u_bingcard != null ? u_bingcard.Length : 0) + "\n" +
                    "u_bingcard_clear : [" + u_bingcard_clear + "], " + (u_bingcard_clear != null ? u_bingcard_clear.Length : 0) + "\n" +
                    "u_item : [" + u_item + "], " + (u_item != null ? u_item.Length : 0) + "\n" +
                    "u_prm_item : [" + u_prm_item + "], " + (u_prm_item != null ? u_prm_item.Length : 0) + "\n" +
                    "u_gasha_ticket : [" + u_gasha_ticket + "], " + (u_gasha_ticket != null ? u_gasha_ticket.Length : 0) + "\n" +
                    "u_product : [" + u_product + "], " + (u_product != null ? u_product.Length : 0) + "\n" +
                    "u_treasure_box : [" + u_treasure_box + "], " + (u_treasure_box != null ? u_treasure_box.Length : 0) + "\n" +
                    ""
                    );
            }
        }

        public ApiPlayer()
        {
            response = new Response();
        }

        public override void Post()
        {
            Post(url);
        }

        public new Response ResponseData
        {
            get { return ((Response)response); }
        }
    } // class PlayerApi

    /// <summary>
    /// 日付取得 API.
    /// </summary>
    [Serializable]
    public class ApiDate : ApiBase
    {
        private string url = "api/base/date.json";

        [Serializable]
        public new class Response : ResponseBase
        {
            public int this_month_charge;
            public string box_hash;
            public int box_count;
            public int challenge_count;
            public int bene; /*ベネ*/
            public U_Player u_player;
            public U_Login u_login;
            public M_LoginBonus[] m_login_bonus;

            /// <summary>
            /// Updates manager-wide counters from the daily reply. The present box count changes
            /// only when box_hash is non-empty; otherwise the earlier count stays. The login bonus
            /// state is then rebuilt, LoginBonusCount and BeneCount are set, and the player data is
            /// passed to AppClient.
            /// </summary>
            public override WebApiStatus Setup(string json, string url)
            {
                if (base.Setup(json, url) == WebApiStatus.OK)
                {
                    if (!string.IsNullOrEmpty(box_hash))
                    {
                        PresentBoxCount = box_count;
                    }
                    ChallengeClearCount = challenge_count;
                    LoginDaysCount = u_login.login_cnt;
                    // LoginBonusTable keeps every row, while LoginBonusState below keeps only the
                    // rows due to pop up.
                    LoginBonusTable = m_login_bonus;
                    if (m_login_bonus != null)
                    {
                        // Copies each row with pop_up_flag set into a new U_LoginBonus. Example:
                        // three rows flagged true, false, true give two entries and a
                        // LoginBonusCount of 2.
                        List<U_LoginBonus> u_loginbonus = new List<U_LoginBonus>();
                        int length = m_login_bonus.Length;
                        for (int cnt = 0; cnt < length; ++cnt)
                        {
                            if (m_login_bonus[cnt].pop_up_flag) // If the user is to receive their login bonus
                            {
                                U_LoginBonus temp_login_bonus = new U_LoginBonus();
                                temp_login_bonus.login_bonus_id = m_login_bonus[cnt].login_bonus_id;
                                temp_login_bonus.login_cnt = m_login_bonus[cnt].login_cnt;
                                temp_login_bonus.pop_up_flag = m_login_bonus[cnt].pop_up_flag;
                                u_loginbonus.Add(temp_login_bonus);
                            }
                        }
                        LoginBonusState = u_loginbonus.ToArray();
                        // When no row is due, the state saved earlier is reused, so an empty reply
                        // does not clear it.
                        if (LoginBonusState.Length == 0)
                        {
                            LoginBonusState = AppSettings.tempLoginBonus.LoginBonusState;
                        }
                        AppSettings.tempLoginBonus.LoginBonusState = LoginBonusState; // Save the login for the duration of the login duration (Used for login bonuses)
                        AppSettings.tempLoginBonus.Save();
                    }
                    else // I don't need to update my login bonus claim state since the user needs to reload the app for a new day
                    {
                        // Without a table, the saved state is used as it is and nothing is written
                        // back.
                        LoginBonusState = AppSettings.tempLoginBonus.LoginBonusState;
                    }
                    LoginBonusCount = LoginBonusState.Length;
                    BeneCount = bene;
                    // Loads the server player record into AppClient first, then passes
                    // ResourceManager.PlayerData to LoadPlayerData.
                    AppClient.LoadPlayer(u_player, true);
                    AppClient.LoadPlayerData(ResourceManager.PlayerData);
                    report();
                }
                return StatusCode;
            }

            /// <summary>
            /// Every error reacts with None, so a failed date request shows no dialog.
            /// </summary>
            public override IEnumerator OnError(Action<WebApiReact> react)
            {
                react(WebApiReact.None);
                yield break;
            }

            void report()
            {
                reportResult(
                    "this_month_charge : " + this_month_charge + "\n" +
                    "box_hash : " + box_hash + "\n" +
                    "box_count : " + box_count + "\n" +
                    "challenge_count : " + challenge_count + "\n" +
                    "u_player : [" + u_player + "]\n" +
                    "m_login_bonus : [" + m_login_bonus + "], " + (m_login_bonus != null ? m_login_bonus.Length : 0) + "\n" +
                    ""
                    );
            }
        }

        public ApiDate()
        {
            response = new Response();
        }

        public override void Post()
        {
            Post(url);
        }

        public new Response ResponseData
        {
            get { return ((Response)response); }
        }
    } // class DateApi

    /// <summary>
    /// 定期更新 API.
    /// </summary>
    [Serializable]
    public class ApiInterval : ApiBase
    {
        private string url = "api/base/interval.json";

        [Serializable]
        public new class Response : ResponseBase
        {
            public string box_hash;
            public int box_count;
            public U_Room[] u_room;
            public U_PrmRoom[] u_prm_room;
            public U_VisitPlayer u_visit_player;
            public M_Banner[] m_banner;
            public ScoreAttackRankingInfo[] score_attack_ranking_info;

            /// <summary>
            /// Refreshes the present count (only when box_hash is set), the guest player, banners
            /// split by type, the room caches and the ranking popup data, all from one polling
            /// reply.
            /// </summary>
            public override WebApiStatus Setup(string json, string url)
            {
                if (base.Setup(json, url) == WebApiStatus.OK)
                {
                    if (!string.IsNullOrEmpty(box_hash))
                    {
                        PresentBoxCount = box_count;
                    }
                    GuestPlayer = u_visit_player;
                    // Banner type decides placement: type 1 goes to both lists, 2 only to home, 3
                    // only to shop, and any other type to neither. Example: types 1,2,3,4 give
                    // HomeBanners with the type 1 and 2 banners and ShopBanners with the type 1
                    // and 3 banners.
                    int length = (m_banner != null) ? m_banner.Length : 0;
                    List<M_Banner> banner_list = new List<M_Banner>();
                    for (int i = 0; i < length; ++i)
                    {
                        if (m_banner[i].banner_type == 2 || m_banner[i].banner_type == 1)
                        {
                            banner_list.Add(m_banner[i]);
                        }
                    }
                    HomeBanners = banner_list.ToArray();
                    // ToArray has already copied the list, so clearing it for reuse leaves
                    // HomeBanners intact.
                    banner_list.Clear();
                    for (int i = 0; i < length; ++i)
                    {
                        if (m_banner[i].banner_type == 3 || m_banner[i].banner_type == 1)
                        {
                            banner_list.Add(m_banner[i]);
                        }
                    }
                    ShopBanners = banner_list.ToArray();
                    // Rooms are loaded and saved the same way as in ApiPlayer, and only when
                    // present.
                    if (u_room != null)
                    {
                        AppClient.LoadCharacterRoom(u_room);
                        AppClient.SaveCharacterRooms();
                    }
                    if (u_prm_room != null)
                    {
                        AppClient.LoadPremiumRoom(u_prm_room);
                        AppClient.SavePremiumRooms();
                    }
                    // Assigned on every OK reply, replacing the previous popup data even when this
                    // reply carries no ranking info.
                    ScoreAttackRankingPopup = score_attack_ranking_info;
                    report();
                }
                return StatusCode;
            }

            /// <summary>
            /// Polling errors react with None, so a failed interval request shows no dialog.
            /// </summary>
            public override IEnumerator OnError(Action<WebApiReact> react)
            {
                react(WebApiReact.None);
                yield break;
            }

            void report()
            {
                reportResult(
                    "box_hash : " + box_hash + "\n" +
                    "box_count : " + box_count + "\n" +
                    "u_room : [" + u_room + "], " + (u_room != null ? u_room.Length : 0) + "\n" +
                    "u_prm_room : [" + u_prm_room + "], " + (u_prm_room != null ? u_prm_room.Length : 0) + "\n" +
                    "u_visiti_player : [" + u_visit_player + "]\n" +
                    "m_banner : [" + m_banner + "], " + (m_banner != null ? m_banner.Length : 0) + "\n" +
                    "score_attack_ranking_info : [" + score_attack_ranking_info + "], " + (score_attack_ranking_info != null ? score_attack_ranking_info.Length : 0) + "\n" +
                    "");
            }
        }

        public ApiInterval()
        {
            response = new Response();
        }

        public override void Post()
        {
            Post(url);
        }

        public new Response ResponseData
        {
            get { return ((Response)response); }
        }
    } // class IntervalApi

    [Serializable]
    public partial class ApiBondsEvent : ApiBase
    {
        /// <summary>
        /// Room number for the bonds event request; it stays 0 unless the caller sets it before
        /// Post.
        /// </summary>
        public int room_no = 0;

        private string url = "api/bonds/event.json";

        /// <summary>
        /// Puts this class's typed response in place before posting, as every request class here
        /// does.
        /// </summary>
        public ApiBondsEvent()
        {
            response = new Response();
        }

        public override void Post()
        {
            Post(url);
        }

        /// <summary>
        /// Casts the stored response, which the constructor set to this class's Response.
        /// </summary>
        public new Response ResponseData
        {
            get { return ((Response)response); }
        }
    } // class BondsEventApi
}
