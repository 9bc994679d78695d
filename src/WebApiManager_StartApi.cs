/*
 * Wraps each server request in a static Start method on the WebApiManager singleton. Each Start
 * method creates its request object the first time it is needed and keeps it in a field of the
 * singleton instance. It then copies the call's arguments onto that object, calls Post and returns
 * the same object, which the caller keeps for checks such as IsBusy or ResponseData. Because each
 * Start method reuses one object, a second call overwrites the first call's parameters and returns
 * the same reference. The two friend-ID methods send only while a static flag is set, and the
 * updateResponse helpers merge newly received data into data already held.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.Networking;

//==============================================================================
// WEB APIインターフェース
//==============================================================================
public partial class WebApiManager : EngineSingleton<WebApiManager>
{
    //==============================================================================
    // ユーティリティ
    //==============================================================================
    // 配列の更新
    public static T[] updateResponse<T>(T[] dst, T[] src, Func<T, T, bool> predicate)
    {
        // Merges src into dst as an upsert, where predicate(existing, incoming) decides whether
        // two items are the same entry. With dst [A(id1), B(id2)], src [B'(id2), C(id3)] and an
        // id-matching predicate, the result is [A, B', C]. A null or empty src leaves dst
        // untouched.
        if (src != null && src.Length > 0)
        {
            // The list copies dst, so the caller's array is never modified. If src has items, dst
            // must not be null, because the List constructor throws on a null collection.
            var arry = new List<T>(dst);
            var size = src.Length;
            for (var i = 0; i < size; i++)
            {
                // FindIndex returns only the first match. If several dst entries match one
                // incoming item, only the first is replaced. Items appended earlier in this loop
                // are searched too, so a later duplicate in src replaces an earlier one instead of
                // being added twice.
                var idx = arry.FindIndex((T c) => predicate(c, src[i]));
                // A match replaces the item in place and keeps its position. No match appends the
                // item to the end, so new entries keep their order from src.
                if (idx >= 0)
                {
                    arry[idx] = src[i];
                }
                else
                {
                    arry.Add(src[i]);
                }
            }
            // A new array is returned whenever src had items, so callers must store the return
            // value, not rely on dst changing.
            return arry.ToArray();
        }
        // Returns the very same dst reference, which may be null, when there is nothing to merge.
        return dst;
    }
    // オブジェクトの更新
    public static T updateResponse<T>(T dst, T src)
    {
        // Keeps the old value only when src is null, so a response without that object does not
        // wipe earlier data. For value types src is never null, so src is always returned.
        return (src != null) ? src : dst;
    }

    //---------------------
    // API認証
    //---------------------
    public static ApiAuth StartApiAuth()
    {
        // The request object is created once and kept on the singleton. Later calls reuse it, so
        // every caller receives the same instance.
        if (EngineSingleton<WebApiManager>.Instance.apiAuth == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiAuth = new ApiAuth();
        }
        // Post is called on every call, even when the object already exists, so each call starts a
        // new request on the shared object.
        EngineSingleton<WebApiManager>.Instance.apiAuth.Post();
        return EngineSingleton<WebApiManager>.Instance.apiAuth;
    }
    /// <summary>
    /// Reports whether the shared authentication request is in progress.
    /// </summary>
    public static bool IsAuthBusy
    {
        get
        {
            // Returns false until StartApiAuth has created the object at least once, so "not busy"
            // can also mean "never started".
            return EngineSingleton<WebApiManager>.Instance.apiAuth != null && EngineSingleton<WebApiManager>.Instance.apiAuth.IsBusy;
        }
    }
    //---------------------
    // API認証登録
    //---------------------
    public static ApiRegist StartApiRegist()
    {
        // Same lazy-create, Post, return pattern as authentication. There are no parameters to
        // set.
        if (EngineSingleton<WebApiManager>.Instance.apiRegist == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiRegist = new ApiRegist();
        }
        EngineSingleton<WebApiManager>.Instance.apiRegist.Post();
        return EngineSingleton<WebApiManager>.Instance.apiRegist;
    }

    //---------------------
    // プレイヤー情報
    //---------------------
    public static ApiPlayer StartApiPlayer()
    {
        // Player information request. It takes no arguments, so each call re-posts the reused
        // object unchanged.
        if (EngineSingleton<WebApiManager>.Instance.apiPlayer == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiPlayer = new ApiPlayer();
        }
        EngineSingleton<WebApiManager>.Instance.apiPlayer.Post();
        return EngineSingleton<WebApiManager>.Instance.apiPlayer;
    }

    //---------------------
    // 日時取得
    //---------------------
    public static ApiDate StartApiDate()
    {
        // Date request, created once and re-posted on each call.
        if (EngineSingleton<WebApiManager>.Instance.apiDate == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiDate = new ApiDate();
        }
        EngineSingleton<WebApiManager>.Instance.apiDate.Post();
        return EngineSingleton<WebApiManager>.Instance.apiDate;
    }

    //---------------------
    // 間隔
    //---------------------
    public static ApiInterval StartApiInterval()
    {
        // Interval request. The returned object is the same instance on every call.
        if (EngineSingleton<WebApiManager>.Instance.apiInterval == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiInterval = new ApiInterval();
        }
        EngineSingleton<WebApiManager>.Instance.apiInterval.Post();
        return EngineSingleton<WebApiManager>.Instance.apiInterval;
    }

    //---------------------
    // ランキング結果
    //---------------------
    public static void TestRankingResult()
    {

    }

    //-------------------
    // 絆イベント情報
    //-------------------
    public static ApiBondsEvent StartApiBondsEvent(int room_no)
    {
        // The room number is written after creation and before Post, so each request carries the
        // argument of the current call.
        if (EngineSingleton<WebApiManager>.Instance.apiBondsEvent == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiBondsEvent = new ApiBondsEvent();
        }

        // Because the object is shared, calling again while a request is pending replaces room_no
        // on that same instance.
        EngineSingleton<WebApiManager>.Instance.apiBondsEvent.room_no = room_no;
        EngineSingleton<WebApiManager>.Instance.apiBondsEvent.Post();
        return EngineSingleton<WebApiManager>.Instance.apiBondsEvent;
    }

    //-----------------------
    // PRM絆イベント情報
    //-----------------------
    public static ApiPrmBondsEvent StartApiPrmBondsEvent(int prm_room_no)
    {
        // Same as the bonds event request, but the number is written to prm_room_no.
        if (EngineSingleton<WebApiManager>.Instance.apiPrmBondsEvent == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiPrmBondsEvent = new ApiPrmBondsEvent();
        }

        EngineSingleton<WebApiManager>.Instance.apiPrmBondsEvent.prm_room_no = prm_room_no;
        EngineSingleton<WebApiManager>.Instance.apiPrmBondsEvent.Post();
        return EngineSingleton<WebApiManager>.Instance.apiPrmBondsEvent;
    }

    //-------------------
    // ビジットイベント選択
    //-------------------
    public static ApiVisitEvent StartApiVisitEvent()
    {
        // Visit event request with no parameters. Lazy creation followed by Post on each call.
        if (EngineSingleton<WebApiManager>.Instance.apiVisitEvent == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiVisitEvent = new ApiVisitEvent();
        }
        EngineSingleton<WebApiManager>.Instance.apiVisitEvent.Post();
        return EngineSingleton<WebApiManager>.Instance.apiVisitEvent;
    }

    //---------------------
    // ボックス情報取得
    //---------------------
    public static ApiBoxList StartApiBoxList()
    {
        // Box list request. The cached instance is re-posted on each call.
        if (EngineSingleton<WebApiManager>.Instance.apiBoxList == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiBoxList = new ApiBoxList();
        }
        EngineSingleton<WebApiManager>.Instance.apiBoxList.Post();
        return EngineSingleton<WebApiManager>.Instance.apiBoxList;
    }

    //---------------------
    // ボックス受け取り
    //---------------------
    public static ApiBoxGet StartApiBoxGet(ulong[] box_list)
    {
        // Box receive request, created on first use.
        if (EngineSingleton<WebApiManager>.Instance.apiBoxGet == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiBoxGet = new ApiBoxGet();
        }
        // The field holds the caller's array reference, not a copy. Changing the array after this
        // call changes what the object holds.
        EngineSingleton<WebApiManager>.Instance.apiBoxGet.box_no_list = box_list;
        EngineSingleton<WebApiManager>.Instance.apiBoxGet.Post();
        return EngineSingleton<WebApiManager>.Instance.apiBoxGet;
    }

    //---------------------
    // ボックス履歴
    //---------------------
    public static ApiBoxHistory StartApiBoxHistory()
    {
        // Box history request with no arguments.
        if (EngineSingleton<WebApiManager>.Instance.apiBoxHistory == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiBoxHistory = new ApiBoxHistory();
        }
        EngineSingleton<WebApiManager>.Instance.apiBoxHistory.Post();
        return EngineSingleton<WebApiManager>.Instance.apiBoxHistory;
    }

    //---------------------
    // 宝箱開封
    //---------------------
    public static ApiTreasureBoxOpen StartApiTreasureBoxOpen(int treasure_box_id, int count)
    {
        // Treasure box open request, created on first use.
        if (EngineSingleton<WebApiManager>.Instance.apiTreasureBoxOpen == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiTreasureBoxOpen = new ApiTreasureBoxOpen();
        }
        EngineSingleton<WebApiManager>.Instance.apiTreasureBoxOpen.treasure_box_id = treasure_box_id;
        // Only a single-or-multiple flag is sent, not the count itself. count 1 gives false, any
        // value above 1 such as 10 gives true, and 0 or a negative value also gives false.
        EngineSingleton<WebApiManager>.Instance.apiTreasureBoxOpen.multi = count > 1;
        EngineSingleton<WebApiManager>.Instance.apiTreasureBoxOpen.Post();
        return EngineSingleton<WebApiManager>.Instance.apiTreasureBoxOpen;
    }

    //---------------------
    // ユニットの装備変更
    //---------------------
    public static ApiUnitSet StartApiUnitSet(ulong leader_id, ulong sub_id)
    {
        // Equipment change request, created on first use.
        if (EngineSingleton<WebApiManager>.Instance.apiUnitSet == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiUnitSet = new ApiUnitSet();
        }
        // Both leader and sub unit ids are set on every call, so no value from a previous call
        // remains.
        EngineSingleton<WebApiManager>.Instance.apiUnitSet.leader_unit_id = leader_id;
        EngineSingleton<WebApiManager>.Instance.apiUnitSet.sub_unit_id = sub_id;
        EngineSingleton<WebApiManager>.Instance.apiUnitSet.Post();
        return EngineSingleton<WebApiManager>.Instance.apiUnitSet;
    }

    //---------------------
    // ユニットのレベルアップ
    //---------------------
    public static ApiUnitLevel StartApiUnitLevel(ulong unit_id)
    {
        // Level-up request for one unit.
        if (EngineSingleton<WebApiManager>.Instance.apiUnitLevel == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiUnitLevel = new ApiUnitLevel();
        }
        // unit_id is overwritten on the shared object before each Post.
        EngineSingleton<WebApiManager>.Instance.apiUnitLevel.unit_id = unit_id;
        EngineSingleton<WebApiManager>.Instance.apiUnitLevel.Post();
        return EngineSingleton<WebApiManager>.Instance.apiUnitLevel;
    }

    //---------------------
    // お気に入り実行
    //---------------------
    public static ApiUnitFavorite StartApiUnitFavorite(ulong unit_id)
    {
        // Favorite toggle request for one unit, created on first use.
        if (EngineSingleton<WebApiManager>.Instance.apiUnitFavorite == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiUnitFavorite = new ApiUnitFavorite();
        }
        EngineSingleton<WebApiManager>.Instance.apiUnitFavorite.unit_id = unit_id;
        EngineSingleton<WebApiManager>.Instance.apiUnitFavorite.Post();
        return EngineSingleton<WebApiManager>.Instance.apiUnitFavorite;
    }

    //------------------------
    // スキルレベルアップ(チケット)
    //------------------------
    public static ApiUnitSkillTicket StartApiUnitSkillTicket(ulong unit_id, int use_num)
    {
        // Skill level-up by ticket. The unit id and use count are both written before Post.
        if (EngineSingleton<WebApiManager>.Instance.apiUnitSkillTicket == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiUnitSkillTicket = new ApiUnitSkillTicket();
        }
        // use_num is passed through as given. This method does not check its range.
        EngineSingleton<WebApiManager>.Instance.apiUnitSkillTicket.unit_id = unit_id;
        EngineSingleton<WebApiManager>.Instance.apiUnitSkillTicket.use_num = use_num;
        EngineSingleton<WebApiManager>.Instance.apiUnitSkillTicket.Post();
        return EngineSingleton<WebApiManager>.Instance.apiUnitSkillTicket;
    }

    //------------------------
    // ユニットレベルアップチケット
    //------------------------
    public static ApiUnitLevelTicket StartApiUnitLevelTicket(ulong unit_id, int use_num)
    {
        // Unit level-up by ticket, with the same parameter order as the skill ticket request.
        if (EngineSingleton<WebApiManager>.Instance.apiUnitLevelTicket == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiUnitLevelTicket = new ApiUnitLevelTicket();
        }
        EngineSingleton<WebApiManager>.Instance.apiUnitLevelTicket.unit_id = unit_id;
        EngineSingleton<WebApiManager>.Instance.apiUnitLevelTicket.use_num = use_num;
        EngineSingleton<WebApiManager>.Instance.apiUnitLevelTicket.Post();
        return EngineSingleton<WebApiManager>.Instance.apiUnitLevelTicket;
    }

    //-------------------
    // アイテム購入
    //-------------------
    public static ApiItemPurchase StartApiItemPurchase(int[] item_id_list)
    {
        // Item purchase request, created on first use.
        if (EngineSingleton<WebApiManager>.Instance.apiItemPurchase == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiItemPurchase = new ApiItemPurchase();
        }

        // The caller's id array is stored by reference.
        EngineSingleton<WebApiManager>.Instance.apiItemPurchase.item_id_list = item_id_list;
        EngineSingleton<WebApiManager>.Instance.apiItemPurchase.Post();
        return EngineSingleton<WebApiManager>.Instance.apiItemPurchase;
    }

    //-------------------
    // PRMアイテム購入
    //-------------------
    public static ApiPrmItemPurchase StartApiPrmItemPurchase(int[] prm_item_id_list)
    {
        // Same as item purchase, but for the prm item list field.
        if (EngineSingleton<WebApiManager>.Instance.apiPrmItemPurchase == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiPrmItemPurchase = new ApiPrmItemPurchase();
        }

        // The array reference is stored as given, with no copy.
        EngineSingleton<WebApiManager>.Instance.apiPrmItemPurchase.prm_item_id_list = prm_item_id_list;
        EngineSingleton<WebApiManager>.Instance.apiPrmItemPurchase.Post();
        return EngineSingleton<WebApiManager>.Instance.apiPrmItemPurchase;
    }

    //---------------------
    // 部屋開放実行(アイテム)
    //---------------------
    public static ApiRoomRelease StartApiRoomRelease(int room_no)
    {
        // Room release request. The room number is set before Post.
        if (EngineSingleton<WebApiManager>.Instance.apiRoomRelease == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiRoomRelease = new ApiRoomRelease();
        }
        EngineSingleton<WebApiManager>.Instance.apiRoomRelease.room_no = room_no;
        EngineSingleton<WebApiManager>.Instance.apiRoomRelease.Post();
        return EngineSingleton<WebApiManager>.Instance.apiRoomRelease;
    }

    //---------------------
    // 部屋ユニット情報
    //---------------------
    public static ApiRoomUnit StartApiRoomUnit(CharacterRoom[] chrRooms, bool force = false)
    {
        // Room unit assignment request, created on first use.
        if (EngineSingleton<WebApiManager>.Instance.apiRoomUnit == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiRoomUnit = new ApiRoomUnit();
        }

        // chrRooms must not be null, because reading Length throws before any request is sent. An
        // empty array produces an empty room_unit_list.
        var l = chrRooms.Length;
        // A new array is built on every call, so entries from an earlier, longer call never
        // remain.
        EngineSingleton<WebApiManager>.Instance.apiRoomUnit.room_unit_list = new ApiRoomUnit.RoomUnitList[l];
        for (int i = 0; i < l; i++)
        {
            EngineSingleton<WebApiManager>.Instance.apiRoomUnit.room_unit_list[i] = new ApiRoomUnit.RoomUnitList();
            // Each entry copies Room and Id from the matching CharacterRoom, keeping the input
            // order. Example: input [(Room 2, Id 7)] gives room_unit_list[0] with room_no 2 and
            // unit_id 7.
            EngineSingleton<WebApiManager>.Instance.apiRoomUnit.room_unit_list[i].room_no = chrRooms[i].Room;
            EngineSingleton<WebApiManager>.Instance.apiRoomUnit.room_unit_list[i].unit_id = chrRooms[i].Id;
        }
        // force defaults to false and is written on every call, so a forced earlier call does not
        // carry over.
        EngineSingleton<WebApiManager>.Instance.apiRoomUnit.force = force;
        EngineSingleton<WebApiManager>.Instance.apiRoomUnit.Post();
        return EngineSingleton<WebApiManager>.Instance.apiRoomUnit;
    }

    //---------------------
    // ルームメイト変更
    //---------------------
    public static ApiRoomRoommate StartApiRoomRoommate(int room_no, ulong roommate_unit_id, bool force = false)
    {
        // Roommate change request. All three fields, including force, are assigned on every call.
        if (EngineSingleton<WebApiManager>.Instance.apiRoomRoommate == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiRoomRoommate = new ApiRoomRoommate();
        }
        EngineSingleton<WebApiManager>.Instance.apiRoomRoommate.room_no = room_no;
        EngineSingleton<WebApiManager>.Instance.apiRoomRoommate.roommate_unit_id = roommate_unit_id;
        EngineSingleton<WebApiManager>.Instance.apiRoomRoommate.force = force;
        EngineSingleton<WebApiManager>.Instance.apiRoomRoommate.Post();
        return EngineSingleton<WebApiManager>.Instance.apiRoomRoommate;
    }

    //---------------------
    // 部屋アイテム変更
    //---------------------
    public static ApiRoomItem StartApiRoomItem(ulong unit_id, int[] item_id_list)
    {
        // Room item change request, created on first use.
        if (EngineSingleton<WebApiManager>.Instance.apiRoomItem == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiRoomItem = new ApiRoomItem();
        }
        // The unit id is reduced to chara_id by integer division by 10000, with the remainder
        // dropped, then cast to uint. Example: unit_id 1230005 gives 123.
        EngineSingleton<WebApiManager>.Instance.apiRoomItem.chara_id = (uint)(unit_id / 10000);
        EngineSingleton<WebApiManager>.Instance.apiRoomItem.item_id_list = item_id_list;
        EngineSingleton<WebApiManager>.Instance.apiRoomItem.Post();
        return EngineSingleton<WebApiManager>.Instance.apiRoomItem;
    }

    //---------------------
    // PRM部屋開放実行(アイテム)
    //---------------------
    public static ApiPrmRoomRelease StartApiPrmRoomRelease(int prm_room_no)
    {
        // Same as room release, but with prm_room_no.
        if (EngineSingleton<WebApiManager>.Instance.apiPrmRoomRelease == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiPrmRoomRelease = new ApiPrmRoomRelease();
        }
        EngineSingleton<WebApiManager>.Instance.apiPrmRoomRelease.prm_room_no = prm_room_no;
        EngineSingleton<WebApiManager>.Instance.apiPrmRoomRelease.Post();
        return EngineSingleton<WebApiManager>.Instance.apiPrmRoomRelease;
    }

    //---------------------
    // PRM部屋アイテム変更
    //---------------------
    public static ApiPrmRoomItem StartApiPrmRoomItem(int prm_room_no, int[] prm_item_id_list)
    {
        // Sets both the prm room number and the item id array reference before Post.
        if (EngineSingleton<WebApiManager>.Instance.apiPrmRoomItem == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiPrmRoomItem = new ApiPrmRoomItem();
        }
        EngineSingleton<WebApiManager>.Instance.apiPrmRoomItem.prm_room_no = prm_room_no;
        EngineSingleton<WebApiManager>.Instance.apiPrmRoomItem.prm_item_id_list = prm_item_id_list;
        EngineSingleton<WebApiManager>.Instance.apiPrmRoomItem.Post();
        return EngineSingleton<WebApiManager>.Instance.apiPrmRoomItem;
    }

    //---------------------
    // PRM部屋ユニット予約
    //---------------------
    public static ApiPrmRoomUnitReserve StartApiPrmRoomUnitReserve(int prm_room_no, ulong[] unit_ids)
    {
        // Unit reservation request for a prm room.
        if (EngineSingleton<WebApiManager>.Instance.apiPrmRoomUnitReserve == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiPrmRoomUnitReserve = new ApiPrmRoomUnitReserve();
        }
        EngineSingleton<WebApiManager>.Instance.apiPrmRoomUnitReserve.prm_room_no = prm_room_no;
        // A null array is treated as empty, so all six slots become 0 instead of throwing.
        var l = unit_ids != null ? unit_ids.Length : 0;
        // The array is spread over six fixed slots. Missing positions are filled with 0 and items
        // after the sixth are ignored. Example: [11, 22] gives unit_id1 11, unit_id2 22 and
        // unit_id3 through unit_id6 0.
        EngineSingleton<WebApiManager>.Instance.apiPrmRoomUnitReserve.unit_id1 = l > 0 ? unit_ids[0] : 0;
        EngineSingleton<WebApiManager>.Instance.apiPrmRoomUnitReserve.unit_id2 = l > 1 ? unit_ids[1] : 0;
        EngineSingleton<WebApiManager>.Instance.apiPrmRoomUnitReserve.unit_id3 = l > 2 ? unit_ids[2] : 0;
        EngineSingleton<WebApiManager>.Instance.apiPrmRoomUnitReserve.unit_id4 = l > 3 ? unit_ids[3] : 0;
        EngineSingleton<WebApiManager>.Instance.apiPrmRoomUnitReserve.unit_id5 = l > 4 ? unit_ids[4] : 0;
        EngineSingleton<WebApiManager>.Instance.apiPrmRoomUnitReserve.unit_id6 = l > 5 ? unit_ids[5] : 0;
        EngineSingleton<WebApiManager>.Instance.apiPrmRoomUnitReserve.Post();
        return EngineSingleton<WebApiManager>.Instance.apiPrmRoomUnitReserve;
    }

    //---------------------
    // スコアアタック順位情報
    //---------------------
    public static ApiScoreAttackRanking StartApiScoreAttackRanking()
    {
        // Score attack ranking request with no parameters.
        if (EngineSingleton<WebApiManager>.Instance.apiScoreAttackRanking == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiScoreAttackRanking = new ApiScoreAttackRanking();
        }
        EngineSingleton<WebApiManager>.Instance.apiScoreAttackRanking.Post();
        return EngineSingleton<WebApiManager>.Instance.apiScoreAttackRanking;
    }

    //---------------------
    // プレイヤー名登録
    //---------------------
    public static ApiPlayerName StartApiPlayerName(string player_name)
    {
        // Player name request. The string is passed as given, and this method does no length or
        // null check.
        if (EngineSingleton<WebApiManager>.Instance.apiPlayerName == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiPlayerName = new ApiPlayerName();
        }
        EngineSingleton<WebApiManager>.Instance.apiPlayerName.player_name = player_name;
        EngineSingleton<WebApiManager>.Instance.apiPlayerName.Post();
        return EngineSingleton<WebApiManager>.Instance.apiPlayerName;
    }

    //---------------------
    // プレイヤー挨拶
    //---------------------
    public static ApiPlayerGreetings StartApiPlayerGreetings(string greetings)
    {
        // Greeting text request. Same pattern, with the text set before Post.
        if (EngineSingleton<WebApiManager>.Instance.apiPlayerGreetings == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiPlayerGreetings = new ApiPlayerGreetings();
        }
        EngineSingleton<WebApiManager>.Instance.apiPlayerGreetings.greetings = greetings;
        EngineSingleton<WebApiManager>.Instance.apiPlayerGreetings.Post();
        return EngineSingleton<WebApiManager>.Instance.apiPlayerGreetings;
    }

    //---------------------
    // プレイヤー誕生日
    //---------------------
    public static ApiPlayerBirthday StartApiPlayerBirthday(string birthday)
    {
        // Birthday request. The string goes to the object unchanged, with no parsing here.
        if (EngineSingleton<WebApiManager>.Instance.apiPlayerBirthday == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiPlayerBirthday = new ApiPlayerBirthday();
        }
        EngineSingleton<WebApiManager>.Instance.apiPlayerBirthday.birthday = birthday;
        EngineSingleton<WebApiManager>.Instance.apiPlayerBirthday.Post();
        return EngineSingleton<WebApiManager>.Instance.apiPlayerBirthday;
    }

    //---------------------
    // プレイヤー結晶回復
    //---------------------
    public static ApiPlayerStamina StartApiPlayerStamina()
    {
        // Crystal recovery request with no arguments.
        if (EngineSingleton<WebApiManager>.Instance.apiPlayerStamina == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiPlayerStamina = new ApiPlayerStamina();
        }
        EngineSingleton<WebApiManager>.Instance.apiPlayerStamina.Post();
        return EngineSingleton<WebApiManager>.Instance.apiPlayerStamina;
    }

    //---------------------
    // 引越し発行
    //---------------------
    public static ApiTransferPublish StartApiTransferPublish()
    {
        // Transfer publish request. It takes no parameters and is re-posted on each call.
        if (EngineSingleton<WebApiManager>.Instance.apiTransferPublish == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiTransferPublish = new ApiTransferPublish();
        }
        EngineSingleton<WebApiManager>.Instance.apiTransferPublish.Post();
        return EngineSingleton<WebApiManager>.Instance.apiTransferPublish;
    }

    //---------------------
    // 引越し確認
    //---------------------
    public static ApiTransferConfirm StartApiTransferConfirm(long public_id, string transfer_code)
    {
        // Transfer confirm request, with the public id and code written before Post.
        if (EngineSingleton<WebApiManager>.Instance.apiTransferConfirm == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiTransferConfirm = new ApiTransferConfirm();
        }
        // The id and code from this call replace those from any earlier confirm call.
        EngineSingleton<WebApiManager>.Instance.apiTransferConfirm.public_id = public_id;
        EngineSingleton<WebApiManager>.Instance.apiTransferConfirm.transfer_code = transfer_code;
        EngineSingleton<WebApiManager>.Instance.apiTransferConfirm.Post();
        return EngineSingleton<WebApiManager>.Instance.apiTransferConfirm;
    }

    //---------------------
    // 引越し実行
    //---------------------
    public static ApiTransferExecute StartApiTransferExecute(long public_id, string transfer_code)
    {
        // Transfer execute request, created on first use.
        if (EngineSingleton<WebApiManager>.Instance.apiTransferExecute == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiTransferExecute = new ApiTransferExecute();
        }
        EngineSingleton<WebApiManager>.Instance.apiTransferExecute.public_id = public_id;
        EngineSingleton<WebApiManager>.Instance.apiTransferExecute.transfer_code = transfer_code;
        // The token is read from TransferToken at the moment of this call, so it must already hold
        // the wanted value before execute is started.
        EngineSingleton<WebApiManager>.Instance.apiTransferExecute.token = TransferToken;
        EngineSingleton<WebApiManager>.Instance.apiTransferExecute.Post();
        return EngineSingleton<WebApiManager>.Instance.apiTransferExecute;
    }

    //---------------------
    // Twitter 
    //---------------------
    public static ApiTwitterStatus StartApiTwitterStatus()
    {
        // Status request for the Twitter link, with no parameters.
        if (EngineSingleton<WebApiManager>.Instance.apiTwitterStatus == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiTwitterStatus = new ApiTwitterStatus();
        }
        EngineSingleton<WebApiManager>.Instance.apiTwitterStatus.Post();
        return EngineSingleton<WebApiManager>.Instance.apiTwitterStatus;
    }


    //---------------------
    // ガシャ一覧
    //---------------------
    public static ApiGashaList StartApiGashaList()
    {
        // Gacha list request. Its result is also exposed through GashaListResponse.
        if (EngineSingleton<WebApiManager>.Instance.apiGashaList == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiGashaList = new ApiGashaList();
        }
        EngineSingleton<WebApiManager>.Instance.apiGashaList.Post();
        return EngineSingleton<WebApiManager>.Instance.apiGashaList;
    }

    /// <summary>
    /// Shortcut to the data of the cached gacha list request.
    /// </summary>
    public static ApiGashaList.Response GashaListResponse
    {
        get
        {
            // Returns null until StartApiGashaList has run once. After that it returns whatever
            // ResponseData the shared object currently holds.
            return EngineSingleton<WebApiManager>.Instance.apiGashaList != null ? EngineSingleton<WebApiManager>.Instance.apiGashaList.ResponseData : null;
        }
    }

    //---------------------
    // ガシャ実行
    //---------------------
    public static ApiGasha StartApiGasha( GachaInfo info, GachaKindInfo kind )
    {
        // Gacha draw request. info and kind are read directly, so neither may be null.
        if (EngineSingleton<WebApiManager>.Instance.apiGasha == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiGasha = new ApiGasha();
        }
        // The gacha id and type come from info. The ticket id and kind come from kind.
        EngineSingleton<WebApiManager>.Instance.apiGasha.gasha_id = info.Id;
        EngineSingleton<WebApiManager>.Instance.apiGasha.gasha_ticket_id = kind.id;
        EngineSingleton<WebApiManager>.Instance.apiGasha.type = info.Type;
        EngineSingleton<WebApiManager>.Instance.apiGasha.kind = kind.kind;
        // Step data is sent only for step-up gachas that have user progress (u_gasha). For other
        // types, step and count are not assigned here, so the reused object keeps the values it
        // already holds.
        if (info.Type == GachaType.StepUp && info.u_gasha != null)
        {
            EngineSingleton<WebApiManager>.Instance.apiGasha.step = info.u_gasha.step;
            // count is the user's current count plus one. Example: u_gasha.count 2 sends 3.
            EngineSingleton<WebApiManager>.Instance.apiGasha.count = info.u_gasha.count + 1;
        }
        EngineSingleton<WebApiManager>.Instance.apiGasha.Post();
        return EngineSingleton<WebApiManager>.Instance.apiGasha;
    }

    //---------------------
    // チャレンジ一覧
    //---------------------
    public static ApiChallengeList StartApiChallengeList()
    {
        // Challenge list request with no arguments.
        if (EngineSingleton<WebApiManager>.Instance.apiChallengeList == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiChallengeList = new ApiChallengeList();
        }
        EngineSingleton<WebApiManager>.Instance.apiChallengeList.Post();
        return EngineSingleton<WebApiManager>.Instance.apiChallengeList;
    }

    //---------------------
    // チャレンジ受け取り
    //---------------------
    public static ApiChallengeGet StartApiChallengeGet(ChallengeInfo challenge)
    {
        // Challenge reward request, created on first use.
        if (EngineSingleton<WebApiManager>.Instance.apiChallengeGet == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiChallengeGet = new ApiChallengeGet();
        }
        // The whole ChallengeInfo object reference is stored, not an id.
        EngineSingleton<WebApiManager>.Instance.apiChallengeGet.challenge = challenge;
        EngineSingleton<WebApiManager>.Instance.apiChallengeGet.Post();
        return EngineSingleton<WebApiManager>.Instance.apiChallengeGet;
    }

    //---------------------
    // フーレンドフォロー
    //---------------------
    public static ApiFriendFollow StartApiFriendFollow(long public_id)
    {
        // Follow request for one player, identified by public id.
        if (EngineSingleton<WebApiManager>.Instance.apiFriendFollow == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiFriendFollow = new ApiFriendFollow();
        }
        EngineSingleton<WebApiManager>.Instance.apiFriendFollow.public_id = public_id;
        EngineSingleton<WebApiManager>.Instance.apiFriendFollow.Post();
        return EngineSingleton<WebApiManager>.Instance.apiFriendFollow;
    }

    //---------------------
    // フーレンドフォロー一覧
    //---------------------
    public static ApiFriendFollowIds StartApiFriendFollowIds()
    {
        // Follow id list request. Unlike the follower and friend id requests, it posts on every
        // call.
        if (EngineSingleton<WebApiManager>.Instance.apiFriendFollowIds == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiFriendFollowIds = new ApiFriendFollowIds();
        }
        EngineSingleton<WebApiManager>.Instance.apiFriendFollowIds.Post();
        return EngineSingleton<WebApiManager>.Instance.apiFriendFollowIds;
    }

    //---------------------
    // フーレンドフォロー詳細一覧
    //---------------------
    public static ApiFriendFollowList StartApiFriendFollowList(long[] follow_ids)
    {
        // Follow detail request for the given ids.
        if (EngineSingleton<WebApiManager>.Instance.apiFriendFollowList == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiFriendFollowList = new ApiFriendFollowList();
        }
        // The ids array is stored by reference.
        EngineSingleton<WebApiManager>.Instance.apiFriendFollowList.follow_ids = follow_ids;
        EngineSingleton<WebApiManager>.Instance.apiFriendFollowList.Post();
        return EngineSingleton<WebApiManager>.Instance.apiFriendFollowList;
    }

    //---------------------
    // フーレンドフォロワー一覧
    //---------------------
    public static ApiFriendFollowerIds StartApiFriendFollowerIds()
    {
        // Follower id list request, sent only while the EnableUpdateFriendFollowerIds flag is set.
        if(EngineSingleton<WebApiManager>.Instance.apiFriendFollowerIds == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiFriendFollowerIds = new ApiFriendFollowerIds();

            // Setting the flag on first creation ensures the very first call posts.
            EnableUpdateFriendFollowerIds = true;
        }
        // When the flag is false, no request is sent and the cached object, with its earlier
        // result, is returned as is.
        if (EnableUpdateFriendFollowerIds)
        {
            // The flag is cleared before Post, so later calls reuse the result until some other
            // code sets the flag to true again.
            EnableUpdateFriendFollowerIds = false;

            EngineSingleton<WebApiManager>.Instance.apiFriendFollowerIds.Post();
        }
        return EngineSingleton<WebApiManager>.Instance.apiFriendFollowerIds;
    }

    //---------------------
    // フーレンドフォロワー詳細一覧
    //---------------------
    public static ApiFriendFollowerList StartApiFriendFollowerList(long[] follower_ids)
    {
        // Follower detail request. Unlike the follower id request, it posts on every call.
        if (EngineSingleton<WebApiManager>.Instance.apiFriendFollowerList == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiFriendFollowerList = new ApiFriendFollowerList();
        }
        EngineSingleton<WebApiManager>.Instance.apiFriendFollowerList.follower_ids = follower_ids;
        EngineSingleton<WebApiManager>.Instance.apiFriendFollowerList.Post();
        return EngineSingleton<WebApiManager>.Instance.apiFriendFollowerList;
    }

    //---------------------
    // フレンドID一覧
    //---------------------
    public static ApiFriendIds StartApiFriendIds()
    {
        // Friend id list request, gated by EnableUpdateFriendIds in the same way as the follower
        // ids.
        if (EngineSingleton<WebApiManager>.Instance.apiFriendIds == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiFriendIds = new ApiFriendIds();

            // The first creation forces one Post by setting the flag.
            EnableUpdateFriendIds = true;
        }
        // Later calls post only after the flag has been set to true again. Otherwise they return
        // the cached object without a new request.
        if (EnableUpdateFriendIds)
        {
            EnableUpdateFriendIds = false;

            EngineSingleton<WebApiManager>.Instance.apiFriendIds.Post();
        }
        return EngineSingleton<WebApiManager>.Instance.apiFriendIds;
    }

    //---------------------
    // フレンド一覧
    //---------------------
    public static ApiFriendList StartApiFriendList(long[] follow_ids, long[] follower_ids)
    {
        // Friend list request, taking both the follow and the follower id arrays.
        if (EngineSingleton<WebApiManager>.Instance.apiFriendList == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiFriendList = new ApiFriendList();
        }
        // Both arrays are stored by reference and replaced on every call.
        EngineSingleton<WebApiManager>.Instance.apiFriendList.follow_ids = follow_ids;
        EngineSingleton<WebApiManager>.Instance.apiFriendList.follower_ids = follower_ids;
        EngineSingleton<WebApiManager>.Instance.apiFriendList.Post();
        return EngineSingleton<WebApiManager>.Instance.apiFriendList;
    }

    //---------------------
    // フレンド検索
    //---------------------
    public static ApiFriendSearch StartApiFriendSearch(long public_id)
    {
        // Friend search by public id.
        if (EngineSingleton<WebApiManager>.Instance.apiFriendSearch == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiFriendSearch = new ApiFriendSearch();
        }
        EngineSingleton<WebApiManager>.Instance.apiFriendSearch.public_id = public_id;
        EngineSingleton<WebApiManager>.Instance.apiFriendSearch.Post();
        return EngineSingleton<WebApiManager>.Instance.apiFriendSearch;
    }

    //---------------------
    // フレンド相棒
    //---------------------
    public static ApiFriendRoom StartApiFriendRoom(long public_id)
    {
        // Partner room request for one friend, identified by public id.
        if (EngineSingleton<WebApiManager>.Instance.apiFriendRoom == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiFriendRoom = new ApiFriendRoom();
        }
        EngineSingleton<WebApiManager>.Instance.apiFriendRoom.public_id = public_id;
        EngineSingleton<WebApiManager>.Instance.apiFriendRoom.Post();
        return EngineSingleton<WebApiManager>.Instance.apiFriendRoom;
    }

    //---------------------
    // フレンド相棒特典受品
    //---------------------
    public static ApiFriendBene StartApiFriendBene(long public_id)
    {
        // Partner benefit receive request for one friend.
        if (EngineSingleton<WebApiManager>.Instance.apiFriendBene == null)
        {
            EngineSingleton<WebApiManager>.Instance.apiFriendBene = new ApiFriendBene();
        }
        // The public id is overwritten on the shared object before each Post.
        EngineSingleton<WebApiManager>.Instance.apiFriendBene.public_id = public_id;
        EngineSingleton<WebApiManager>.Instance.apiFriendBene.Post();
        return EngineSingleton<WebApiManager>.Instance.apiFriendBene;
    }
}
