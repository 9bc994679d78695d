/*
 * Runs the premium room page in two modes, picked in Start from the current home page ID. In room
 * mode it places up to six characters and the furniture sprites, plays an entry talk sequence, and
 * may finish with a server-side reward shown through the mansion UI. In shop mode it hides the
 * room and hosts a furniture shop. Static dictionaries keyed by room number cache the chosen
 * units, whether the room is reserved, and each character's chosen talk, so re-entering a room
 * reproduces the same cast and lines until ResetTalkPattern clears them. Update re-sorts depth and
 * drives a per-frame state machine once IsReady is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Home
{
    /// <summary>
    /// The page component. Start sets IsReady only after the async setup coroutines finish, and
    /// Update does nothing until then.
    /// </summary>
    public class PremiumRoom : PageBase
    {
        //セリフ表示まで何秒待つか[サイズ固定]
        [Header("入室時セリフ開始タイミング(秒)")]
        public float[] charaTalkWait = new float[]{0.0f, 1.0f, 2.0f, 3.0f, 3.3f, 3.6f};

        [Space(10)]
        public Transform root;
        /// <summary>
        /// Furniture slots. An item goes into the slot given by its PremiumCate. The parent
        /// transform of each image is what gets depth-sorted.
        /// </summary>
        public Image[] images;
        /// <summary>
        /// Anchor per character slot. A character at index i is spawned under charaRoot[i], so a
        /// room can show at most charaRoot.Length characters.
        /// </summary>
        public Transform[] charaRoot;
        public Transform balloonRoot;
        public GameObject balloonPrefab;
        public GameObject shopPrefab;

        // スクリーンショット
        public GameObject uiScreenshotObj;
        UIScreenshot uiScreenshot;

        /// <summary>
        /// One depth-sort entry. idx is the index into images, or images.Length plus a charaRoot
        /// index for characters, or -1 for an entry that is never moved. ty is the world Y used as
        /// the sort key, and pos is the localPosition written back with a new z.
        /// </summary>
        class SortInfo
        {
            public int idx;
            public float ty;
            public Vector3 pos;
        };
        /// <summary>
        /// Holds images.Length entries followed by charaRoot.Length entries. It stays null in shop
        /// mode, which keeps Update idle there.
        /// </summary>
        SortInfo[] sortInfo;

        /// <summary>
        /// ルームNo
        /// </summary>
        int prm_room_no;
        /// <summary>
        /// ユニット情報リスト
        /// </summary>
        UnitInfo[] unitInfo;
        /// <summary>
        /// アイテム情報リスト
        /// </summary>
        ItemInfo[] itemInfo;
        /// <summary>
        /// 入室時のアイテム情報リスト
        /// </summary>
        int[] orgItems;

        /// <summary>
        /// プレミアムルーム情報
        /// </summary>
        public PremiumRoomInfo prm_room_info { get; private set; }
        /// <summary>
        /// ステート
        /// </summary>
        State state = State.None;
        /// <summary>
        /// プレミアムルームステート
        /// </summary>
        public enum State
        {
            /// <summary>
            /// Start and Talk each last one frame. Talk waits for all characters and a tap,
            /// TalkClose runs once, TalkEnd waits for every balloon to hide, TalkExp waits for the
            /// reward coroutine, and Done is final.
            /// </summary>
            None,
            Start,
            Talk,
            TalkClose,
            TalkEnd,
            TalkExp,
            Done
        };
        /// <summary>
        /// 亜空間強化
        /// </summary>
        public bool IsMansionExp
        {
            // True only while the reward coroutine started from TalkEnd is running, until its
            // callback sets Done.
            get { return state == State.TalkExp; }
        }
        /// <summary>
        /// イベント
        /// </summary>
        bool isEvent = false;
        /// <summary>
        /// イベント計算
        /// </summary>
        public bool IsEventDone
        {
            // For an event room this stays false until the state machine reaches Done. For a
            // non-event room it is always true.
            get { return (!isEvent || state == State.Done); }
        }

        /// <summary>
        /// プレミアムキャラクタークラス
        /// </summary>
        PremiumCharacter[] chr;

        /// <summary>
        /// リザーブしているかのフラグ
        /// </summary>
        private static Dictionary<int, bool> isReservedDic;

        /// <summary>
        /// ユニット情報リストのキャッシュ
        /// </summary>
        private static Dictionary<int, UnitInfo[]> unitDic;

        /// <summary>
        /// 会話のパターンキャッシュ
        /// </summary>
        private static Dictionary<ulong, CharacterTalk> talkDic;

        /// <summary>
        /// ルームNOとユニットIDから作成したキー
        /// </summary>
        private ulong createKey = 0;

        /// <summary>
        /// 浮遊アイテム購入画面
        /// </summary>
        FurnitureShop furnitureShop;

        /// <summary>
        /// Computed in Start and reapplied in OnEnable, so the home scene button matches whenever
        /// the page becomes active again.
        /// </summary>
        private bool enableReservationButton = false;

        #region UnitDic
        /// <summary>
        /// プレミアムルームでのセリフ遷移のタイミングリセット
        /// </summary>
        public static void ResetTalkPattern()
        {
            // Creates or empties all three static caches. It must run before a room is set up,
            // because setupPremiumRoom and setupCharacters index these dictionaries without null
            // checks.
            if (talkDic == null)
            {
                talkDic = new Dictionary<ulong, CharacterTalk>();
            }
            else
            {
                talkDic.Clear();
            }

            if (unitDic == null)
            {
                unitDic = new Dictionary<int, UnitInfo[]>();
            }
            else
            {
                unitDic.Clear();
            }

            if (isReservedDic == null)
            {
                isReservedDic = new Dictionary<int, bool>();
            }
            else
            {
                isReservedDic.Clear();
            }
        }

        /// <summary>
        /// プレミアムルームでのセリフ遷移のタイミングリセット
        /// </summary>
        public static void ResetTalkPattern(int prm_room_no)
        {
            // Clears one room's cached units and the cached talks of those units. Talk keys are
            // found through the cached unit list, so they are removed before that list is dropped.
            if (unitDic != null)
            {
                if (talkDic != null)
                {
                    UnitInfo[] unitInfo;
                    unitDic.TryGetValue(prm_room_no, out unitInfo);
                    if (unitInfo != null)
                    {
                        for (int i = 0, max = unitInfo.Length; i < max; i++)
                        {
                            // Talk key is room number × 100000000 + unit ID. For example, room 3
                            // and unit 101 give 300000101. It matches the keys built in setupTalk.
                            ulong createKey = ((ulong)prm_room_no) * 100000000 + unitInfo[i].Id;
                            talkDic.Remove(createKey);
                        }
                    }
                }
                unitDic.Remove(prm_room_no);
            }
            // The reserved flag is reset to false but the entry is kept. The flag is only changed
            // when the room already has an entry.
            if (isReservedDic != null && isReservedDic.ContainsKey(prm_room_no))
            {
                isReservedDic[prm_room_no] = false;
            }
        }
        #endregion

        #region Creatable UnitDic
        /// <summary>
        /// 指定したルームナンバーで使用するキャラクター達をセットする。
        /// </summary>
        public static void SetUnitDic(int prm_room_no, ulong[] units)
        {
            // Does nothing if the caches were never created. Zero IDs and IDs unknown to the
            // character database are skipped.
            if (unitDic != null)
            {
                List<UnitInfo> list = new List<UnitInfo>();
                for (int i = 0; i < units.Length; i++)
                {
                    if (units[i] > 0)
                    {
                        UnitInfo u = ResourceManager.CharacterDatabase.GetUnitData(units[i]);
                        if (u != null)
                        {
                            list.Add(u);
                        }
                    }
                }
                if (list.Count > 0)
                {
                    // Dictionary.Add throws if the room already has an entry, so callers must
                    // clear the room first, for example with ResetTalkPattern(prm_room_no). An
                    // all-invalid list leaves no entry.
                    unitDic.Add(prm_room_no, list.ToArray());
                }
            }
        }
        #endregion

        // スクリーンショット活性
        public void ActivateScreenshotButton(bool active)
        {
            // The coroutine defers the call until the screenshot object is active. uiScreenshot
            // must already be assigned, which setupPremiumRoom does just before calling this.
            StartCoroutine(activateScreenshotButton(active));
        }
        // スクリーンショット活性コルーチン
        IEnumerator activateScreenshotButton(bool active)
        {
            // 生成待ち
            yield return new WaitUntil(() => uiScreenshot.gameObject.activeSelf);
            // Passes this page as the second argument to UIScreenshot.Activate.
            uiScreenshot.Activate(active, this);
        }

        void Awake()
        {
            DiscardCache = true;
        }

        IEnumerator Start()
        {
            // The current page ID picks the mode. In any other page, neither setup runs and only
            // the reservation button logic below executes.
            if (HomeScene.Instance.CurrentId == PageId.PremiumRoom)
            {
                yield return this.setupPremiumRoom();

                // Event rooms skip the entry animation here and set isEvent. That blocks input in
                // OnClicked until the talk and reward sequence reaches Done.
                if (prm_room_info != null && prm_room_info.prm_bonds_event_id > 0)
                {
                    isEvent = true;
                }
                else
                {
                    //入室アニメーション再生
                    HomeScene.Instance.PlayAnimIn("PremiumRoom", false);
                }
            }
            else if (HomeScene.Instance.CurrentId == PageId.PremiumShop)
            {
                yield return this.setupPremiumShop();
            }
            // 亜空間強化予約ボタン
            this.enableReservationButton = false;
            // The reservation button is enabled if at least one owned unit has SkillLevel 4 or
            // higher. Unknown unit IDs are skipped.
            ulong[] allUnit = AppClient.GetPlayerUnitAll();
            for (int i = 0 ; i < allUnit.Length ; ++i)
            {
                UnitInfo unitInfo = ResourceManager.CharacterDatabase.GetUnitData(allUnit[i]);
                if (unitInfo != null && unitInfo.variant.SkillLevel >= 4)
                {
                    this.enableReservationButton = true;
                    break;
                }
            }
            // The count update needs prm_room_info, which is set only in room mode, so shop mode
            // skips it.
            HomeScene.Instance.EnableEnterReservationButton(this.enableReservationButton);
            if (this.prm_room_info != null)
            {
                HomeScene.Instance.UpdateEnterReservationCount(this.prm_room_info.reserved);
            }
            IsReady = true;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // The first OnEnable can come before Start has finished, so the flag is reapplied only
            // once IsReady shows it has been computed.
            if (this.IsReady)
            {
                HomeScene.Instance.EnableEnterReservationButton(this.enableReservationButton);
            }
        }

        IEnumerator setupPremiumRoom()
        {
            // The room to display comes from the home scene, which sets it before this page
            // starts. The room number keys all static caches from here on.
            prm_room_info = HomeScene.Instance.currentPremiumRoomInfo;
            prm_room_no = prm_room_info.prm_room_no;

            // A new room starts unreserved. An existing flag is kept so re-entry follows the
            // earlier reservation state.
            if (!isReservedDic.ContainsKey(prm_room_no))
            {
                isReservedDic.Add(prm_room_no, false);
            }

            // For example, with 5 images and 6 character roots there are 11 entries, and character
            // slot 2 gets idx 7.
            sortInfo = new SortInfo[images.Length + charaRoot.Length];
            for (int i = 0; i < images.Length; i++)
            {
                sortInfo[i] = new SortInfo();
                // The first two images get idx -1, so they take part in sorting but their
                // positions are never written back.
                sortInfo[i].idx = (i < 2) ? -1 : i;
                sortInfo[i].ty = images[i].transform.parent.position.y;
                sortInfo[i].pos = images[i].transform.parent.localPosition;
            }
            // Character entries start with the anchors' setup Y. Once a character is loaded,
            // sortPosition replaces it with that character's live Y.
            for (int i = 0; i < charaRoot.Length; i++)
            {
                sortInfo[images.Length + i] = new SortInfo();
                sortInfo[images.Length + i].idx = images.Length + i;
                sortInfo[images.Length + i].ty = charaRoot[i].position.y;
                sortInfo[images.Length + i].pos = charaRoot[i].localPosition;
            }
            // Characters load before furniture, and orgItems is captured before the furniture
            // loads, so it holds the IDs the room was entered with.
            unitInfo = this.setupCharacters();
            yield return loadCharacters(unitInfo);

            itemInfo = this.setupFurnitures();
            int len = this.itemInfo.Length;
            // Snapshot used by IsFurnitureChanged, RestoreFurnitures and SaveFurnitures. Its slot
            // order is the same as itemInfo.
            this.orgItems = new int[len];
            for (int i = 0; i < len; i++)
            {
                this.orgItems[i] = this.itemInfo[i].Id;
            }
            yield return loadFurnitures(itemInfo);

            // The screenshot component is added at runtime on each room setup.
            // ActivateScreenshotButton relies on this assignment.
            uiScreenshot = uiScreenshotObj.AddComponent<UIScreenshot>();
            uiScreenshot.Setup(null);
            ActivateScreenshotButton(true);
        }
        IEnumerator setupPremiumShop()
        {
            // The screen is held black while the room root is hidden and the shop is built. After
            // the shop's Setup coroutine finishes, it fades in.
            UIManager.FadeController.StartState(FadeController.EState.Black, false, 1.0f);
            this.root.gameObject.SetActive(false);
            GameObject obj = Object.Instantiate(shopPrefab, this.transform, false);
            this.furnitureShop = obj.GetComponent<FurnitureShop>();
            yield return this.furnitureShop.Setup(this, ResourceManager.ItemDatabase.GetPrmItemAll());
            UIManager.FadeController.StartState(FadeController.EState.FadeIn, false, 2.0f);
        }

        //===================================================
        // キャラクターセットアップ
        //===================================================
        UnitInfo[] setupCharacters()
        {
            // Cached units from a previous entry, or from SetUnitDic, take priority, so the same
            // cast reappears until the cache is cleared.
            unitDic.TryGetValue(prm_room_no, out this.unitInfo);

            if (this.unitInfo == null || this.unitInfo.Length == 0)
            {
                // 抽出
                List<UnitInfo> list = new List<UnitInfo>();
                // A room with active units uses its six fixed unit slots. Zero or unknown IDs are
                // dropped.
                if (prm_room_info != null && prm_room_info.IsUnitActive) {
                    ulong[] units = new ulong[6] {prm_room_info.unit_id1, prm_room_info.unit_id2, prm_room_info.unit_id3,
                                                  prm_room_info.unit_id4, prm_room_info.unit_id5, prm_room_info.unit_id6};
                    for (int i = 0; i < units.Length; i++) {
                        if (units[i] > 0) {
                            UnitInfo u = ResourceManager.CharacterDatabase.GetUnitData(units[i]);
                            if (u != null) {
                                list.Add(u);
                            }
                        }
                    }
                }
                // ランダムに最大6人選出
                // 但し、予約してない場合
                else if (!isReservedDic[this.prm_room_no])
                {
                    // Random pick pool: every owned unit with SkillLevel 3 or higher. It is used
                    // only when the room is not reserved. A reserved room without active units
                    // gets an empty list here.
                    ulong[] units = AppClient.GetPlayerUnitAll();
                    List<UnitInfo> temp = new List<UnitInfo>();
                    for (int i = 0; i < units.Length; i++) {
                        UnitInfo u = ResourceManager.CharacterDatabase.GetUnitData(units[i]);
                        // This lookup is not checked for null, so every owned unit ID must be in
                        // the character database.
                        if (u.variant.SkillLevel >= 3) {
                            temp.Add(u);
                        }
                    }
                    int count = temp.Count;
                    if (count > 0) {
                        // Random.Range(1, 7) with ints gives 1 to 6 draws. A duplicate draw probes
                        // forward cyclically to the next unused unit. For example, with count 4,
                        // index 2 taken and 3 free, j=1 gives 3. When every unit is taken, nothing
                        // is added, so the result has min(draws, pool size) distinct units.
                        for (int maxCount = UnityEngine.Random.Range(1, 7), i = 0; i < maxCount; i++) {
                            int index = UnityEngine.Random.Range(0, count);
                            if (list.FindIndex((UnitInfo c) => (c.Id == temp[index].Id)) < 0) {
                                list.Add(temp[index]);
                            }
                            else {
                                for (int j = 1; j < count; j++) {
                                    int rand = (index + j) % count;
                                    if (list.FindIndex((UnitInfo c) => (c.Id == temp[rand].Id)) < 0) {
                                        list.Add(temp[rand]);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                // Only a non-empty result is cached, so an empty room picks again on its next
                // entry.
                this.unitInfo = list.ToArray();
                if (this.unitInfo.Length > 0)
                {
                    unitDic.Add(this.prm_room_no, this.unitInfo);
                }
            }

            return this.unitInfo;
        }

        //===================================================
        // キャラクターセットアップ
        //===================================================
        IEnumerator loadCharacters(UnitInfo[] units)
        {
            // Every load starts at once. Waiting on each coroutine in turn then finishes only
            // after all of them have completed. chr is sized to the unit count before the loads
            // fill it.
            int max = units.Length;
            chr = new PremiumCharacter[max];
            List<Coroutine> coLoad = new List<Coroutine>();
            for (int i = 0; i < max; i++)
            {
                // The unit index doubles as the charaRoot slot, so units must not outnumber
                // charaRoot.
                coLoad.Add(StartCoroutine(loadCharacterOne(i, units[i])));
            }
            int len = coLoad.Count;
            for (int i = 0; i < len; i++)
            {
                yield return coLoad[i];
            }
        }

        /// <summary>
        /// 予約したキャラクターに切り替える
        /// </summary>
        /// <returns></returns>
        public IEnumerator ChangeCharacters()
        {
            this.IsReady = false;
            // Clears this room's cached talks and units and resets its reserved flag. The flag is
            // then set to true right away, so the new characters are set up as reserved.
            ResetTalkPattern(this.prm_room_no); 
            isReservedDic[prm_room_no] = true;
            for(int i = 0;i < this.chr.Length;i++) 
            {
                if(this.chr[i] != null) {
                    Destroy(chr[i].gameObject);
                }
            }
            ulong[] unit_ids = prm_room_info.reserved;
            List<UnitInfo> list = new List<UnitInfo>();
            for (int i = 0; i < unit_ids.Length; i++) {
                if (unit_ids[i] > 0) {
                    UnitInfo u = ResourceManager.CharacterDatabase.GetUnitData(unit_ids[i]);
                    if (u != null) {
                        list.Add(u);
                    }
                }
            }
            // Replaces the cached cast with the reserved units so a later entry shows them. An
            // empty reservation leaves no cache entry.
            unitDic.Remove(this.prm_room_no);
            UnitInfo[] unitInfo = list.ToArray();
            if (unitInfo.Length > 0)
            {
                unitDic.Add(this.prm_room_no, unitInfo);
            }
            // The new cast loads into the same chr and charaRoot slots. Sorting and balloons use
            // whatever chr holds once IsReady is true again.
            yield return this.loadCharacters(unitInfo);
            // Jumping to Done skips the entry talk and reward sequence for the swapped-in cast.
            this.state = State.Done;
            this.IsReady = true;
        }

        // 個別セットアップ
        IEnumerator loadCharacterOne(int id, UnitInfo unit)
        {
            // The model asset is loaded by a name from the character database, and the coroutine
            // polls until loading completes.
            string modelName = ResourceManager.CharacterDatabase.GetCharaModelName(unit.Id);
            ResourceWrapper res = ResourceManager.LoadAssetAsync<GameObject>(modelName, false);
            yield return new WaitUntil(() => res.IsDone);

            GameObject obj = Object.Instantiate(res.GetAsset<GameObject>(), charaRoot[id], false);
            chr[id] = obj.AddComponent<PremiumCharacter>();
            // The last argument is true only when the room is not reserved.
            chr[id].Setup(this, id, unit.Id, this.charaRoot[id], !isReservedDic[this.prm_room_no]);
            // Units with a stand load a second asset after the model and attach it through
            // SetStand.
            if (unit.HasStand)
            {
                string standName = ResourceManager.CharacterDatabase.GetStandModelName(unit.Id);
                res = ResourceManager.LoadAssetAsync<GameObject>(standName, false);
                yield return new WaitUntil(() => res.IsDone);
                chr[id].SetStand(res.GetAsset<GameObject>());
            }
        }

        //===================================================
        // 家具セットアップ
        //===================================================
        ItemInfo[] setupFurnitures()
        {
            // 取得し直す
            ItemInfo[] list = new ItemInfo[10];
            // The array always has 10 slots. Only the first items.Length are filled, in the order
            // of prm_room_info.items.
            for (int i = 0; i < prm_room_info.items.Length; i++)
            {
                list[i] = ResourceManager.ItemDatabase.GetInfo(prm_room_info.items[i]);
            }
            return list;
        }
        IEnumerator loadFurnitures(ItemInfo[] items)
        {
            int max = items.Length;
            List<Coroutine> coLoad = new List<Coroutine>();
            for (int i = 0; i < max; i++)
            {
                coLoad.Add(StartCoroutine(loadFurnitureOne(items[i])));
            }
            int len = coLoad.Count;
            for (int i = 0; i < len; i++)
            {
                yield return coLoad[i];
            }
        }
        IEnumerator loadFurnitureOne(ItemInfo item)
        {
            // PremiumCate picks the image slot, so the target is set by the item, not by its
            // position in the list.
            int idx = item.PremiumCate;
            ResourceWrapper res = ResourceManager.LoadAssetAsync<Sprite>(item.File, false);
            yield return new WaitUntil(() => res.IsDone);

            Sprite spr = res.GetAsset<Sprite>();
            images[idx].sprite = spr;
        }

        /// <summary>
        /// 家具切り替え
        /// </summary>
        public IEnumerator ChangeFurniture(ItemInfo item)
        {
            // Selecting the item that is already placed swaps in item 200000 + idx + 1 for that
            // slot. For example, slot 2 gets item 200003.
            int idx = item.PremiumCate;
            if (this.prm_room_info.items[idx] == item.Id)
            {
                // The swapped-in item is then written into the room info, itemInfo and the sprite
                // like any other choice.
                item = ResourceManager.ItemDatabase.GetInfo(200000 + (idx + 1));
            }
            this.prm_room_info.items[idx] = item.Id;
            this.itemInfo[idx] = item;
            yield return loadFurnitureOne(item);
        }
        /// <summary>
        /// 家具が変更されたか
        /// </summary>
        public bool IsFurnitureChanged()
        {
            // Slots are compared by position against the snapshot taken on entry or on the last
            // save.
            for (int i = 0; i < this.itemInfo.Length; i++)
            {
                if(this.itemInfo[i].Id != this.orgItems[i])
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 家具の復元
        /// </summary>
        public IEnumerator RestoreFurnitures()
        {
            List<Coroutine> coLoad = new List<Coroutine>();
            for(int i = 0;i < this.itemInfo.Length;i++) 
            {
                // Room info, itemInfo and sprites are all rolled back to the snapshot, with the
                // sprite loads run in parallel.
                this.prm_room_info.items[i] = this.orgItems[i];
                this.itemInfo[i] = ResourceManager.ItemDatabase.GetInfo(this.orgItems[i]);
                coLoad.Add(StartCoroutine(loadFurnitureOne(this.itemInfo[i])));
            }
            int len = coLoad.Count;
            for (int i = 0; i < len; i++)
            {
                yield return coLoad[i];
            }
        }
        /// <summary>
        /// 家具の保存
        /// </summary>
        public void SaveFurnitures(FurnitureChange furnitureChange)
        {
            List<int> list = new List<int>();
            for (int i = 0; i < this.itemInfo.Length; i++)
            {
                // The current IDs become the new baseline for IsFurnitureChanged.
                int itemId = this.itemInfo[i].Id;
                if (itemId != this.orgItems[i])
                {
                    this.orgItems[i] = itemId;
                }
                // Only items the player owns, with a count above 0, are sent. Unowned slots are
                // left out of the saved list but still update the baseline.
                if (AppClient.GetPlayerPrmItem(itemId) > 0)
                {
                    list.Add(itemId);
                }
            }
            // The save call is handed to the FurnitureChange object, with the room number and the
            // owned item IDs.
            furnitureChange.SavePremiumFurnitures(prm_room_no, list.ToArray());
        }

        /// <summary>
        /// 家具画像取得
        /// </summary>
        public Sprite GetFurnitureSprite(int idx)
        {
            return this.images[idx].sprite;
        }

        void Update()
        {
            // sortInfo is set only in room mode, so a shop page never sorts or runs the talk
            // states.
            if (IsReady && sortInfo != null)
            {
                this.sortPosition();
                this.updateCharacters();
                this.updateBalloons();
            }
        }

        void sortPosition()
        {
            // Live character Y replaces the setup Y. Slots beyond the loaded characters keep their
            // anchor Y.
            for (int i = 0; i < sortInfo.Length; i++)
            {
                if (sortInfo[i].idx >= images.Length)
                {
                    int idx = sortInfo[i].idx - images.Length;
                    if (idx < chr.Length) {
                        sortInfo[i].ty = chr[idx].transform.position.y;
                    }
                }
            }
            // Entries are sorted by Y from highest to lowest.
            System.Array.Sort(sortInfo, (a, b) => ((a.ty < b.ty) ? 1 : (-1)));
            for (int i = 0; i < sortInfo.Length; i++)
            {
                // Depth from sorted order. The highest entry gets z = -20 and the fourth gets -80,
                // so lower objects get a more negative z.
                sortInfo[i].pos.z = -(i + 1) * 20;
            }
            for (int i = 0; i < sortInfo.Length; i++)
            {
                // Entries with idx -1 are still counted in the z spacing but are never moved.
                if (sortInfo[i].idx < 0)
                {
                    continue;
                }
                if (sortInfo[i].idx >= images.Length)
                {
                    // The anchor's x and y are reset to the values captured at setup, so only z
                    // changes. Character movement has to happen under the anchor.
                    charaRoot[sortInfo[i].idx - images.Length].localPosition = sortInfo[i].pos;
                }
                else
                {
                    images[sortInfo[i].idx].transform.parent.localPosition = sortInfo[i].pos;
                }
            }
        }

        void updateCharacters()
        {
            switch (state)
            {
                // A one-frame step before Start, so setupTalk runs on the next Update.
                case State.None:
                    state = State.Start;
                    break;
                // Gives every character its entry line.
                case State.Start:
                    state = State.Talk;
                    setupTalk();
                    break;
                // Leaves Talk only when every character is waiting, a touch has ended this frame,
                // the screenshot button was not the target and no dialog is open. With zero
                // characters, a tap alone is enough.
                case State.Talk:
                    int wait = 0;
                    for (int i = 0; i < chr.Length; i++)
                    {
                        if (chr[i].IsTalkWait)
                        {
                            wait++;
                        }
                    }
                    if (wait == chr.Length && this.isClickedAny() && !HomeScene.Instance.IsTouchedScreeshotButton && !EngineSingleton<AppClient>.Instance.IsDialogActive)
                    {
                        state = State.TalkClose;
                    }
                    break;
                // Runs once, then the next state polls the balloons.
                case State.TalkClose:
                    for (int i = 0; i < chr.Length; i++)
                    {
                        chr[i].SetTalkClose();
                    }
                    state = State.TalkEnd;
                    break;
                // Waits until no character's balloon is active, then ends the talk and starts the
                // reward coroutine. Its callback moves the state to Done.
                case State.TalkEnd:
                    int end = 0;
                    for (int i = 0; i < chr.Length; i++)
                    {
                        if (!chr[i].IsBalloonActive)
                        {
                            end++;
                        }
                    }
                    if (end == chr.Length)
                    {
                        state = State.TalkExp;
                        for (int i = 0; i < chr.Length; i++)
                        {
                            chr[i].SetTalkEnd();
                        }
                        //亜空間強化
                        SetMansionExp(() =>
                        {
                            state = State.Done;
                        });
                    }
                    break;
                case State.TalkExp:
                    break;
                case State.Done:
                    break;
            }
        }

        bool isClickedAny()
        {
            // Only touches whose phase is Ended count, so mouse clicks do not advance the talk.
            for (int i = 0; i < Input.touchCount; i++)
            {
                if (Input.touches[i].phase == TouchPhase.Ended)
                {
                    return true;
                }
            }
            return false;
        }

        void updateBalloons()
        {
            // Balloon offsets follow the depth order from sortPosition. The highest character gets
            // 0 and the next 1.
            int off = 0;
            for (int i = 0; i < sortInfo.Length; i++)
            {
                if (sortInfo[i].idx >= images.Length)
                {
                    int idx = sortInfo[i].idx - images.Length;
                    if (idx < chr.Length) {
                        // Character slots with no loaded character are skipped and do not use up
                        // an offset.
                        chr[idx].UpdateBalloon(off);
                        off++;
                    }
                }
            }
        }

        //
        // 亜空間強化を行う
        //
        void SetMansionExp(System.Action cb)
        {
            // Called from the TalkEnd state. The callback runs once the coroutine finishes, on
            // every path.
            StartCoroutine(setMansionExp(cb));
        }
        IEnumerator setMansionExp(System.Action cb)
        {
            int exp = 0;
            int coin = 0;

            // The reward API is called only for event rooms. A non-OK status leaves exp and coin
            // at 0.
            if (prm_room_info != null && prm_room_info.prm_bonds_event_id > 0)
            {
                WebApiManager.ApiPrmBondsEvent webApi = WebApiManager.StartApiPrmBondsEvent(prm_room_no);
                yield return new WaitUntil(() => webApi.IsDone);
                if (webApi.StatusCode == WebApiStatus.OK)
                {
                    WebApiManager.ApiPrmBondsEvent.Response res = webApi.ResponseData;
                    exp = res.mansion_exp;
                    coin = res.coin;
                }
            }

            // The reward animation plays only when there is something to show. Otherwise the
            // callback fires right away.
            if (exp > 0 || coin > 0)
            {
                HomeScene.Instance.MansionUI.gameObject.SetActive(true);
                HomeScene.Instance.PlayAnim("PremiumRoomExpIN");
                yield return HomeScene.Instance.MansionUI.SetMansionExp(exp, coin);
                HomeScene.Instance.MansionUI.KillParticleImmediate();
                HomeScene.Instance.MansionUI.gameObject.SetActive(false);
                HomeScene.Instance.PlayAnim("PremiumRoomExpOUT");
                // Waits one frame so the animator is in the new state before its normalizedTime is
                // checked. The room animation then plays after the exit animation reaches its end.
                yield return null;
                yield return new WaitUntil(() =>
                    HomeScene.Instance.frameAnim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f);
                HomeScene.Instance.PlayAnim("PremiumRoom");
                
            }
            cb();
        }

        void setupTalk()
        {
            CharacterDatabase db = ResourceManager.CharacterDatabase;
            int max = chr.Length;
            CharacterTalk[] talk = new CharacterTalk[max];
            if (max == 1)
            {
                //１人登場
                ulong createKey = ((ulong)prm_room_no) * 100000000 + unitInfo[0].Id;
                // A single character reuses its cached line. Otherwise one line is picked at
                // random from its category 33 talks and cached for this room and unit.
                talkDic.TryGetValue(createKey, out talk[0]);
                if (talk[0] == null)
                {
                    CharacterBondsTalk cbt0 = db.GetPremiumBondsTalkById(unitInfo[0].Id);
                    if (cbt0 != null)
                    {
                        CharacterTalk[] filterTalk = System.Array.FindAll(cbt0.Talk, ((c) => { return c.Category == 33; }));
                        if (filterTalk.Length > 0) {
                            int t0 = UnityEngine.Random.Range(0, filterTalk.Length);
                            talk[0] = filterTalk[t0];
                            talkDic.Add(createKey, talk[0]);
                        }
                    }
                }
            }
            else if (max > 1)
            {
                UnitInfo info1 = unitInfo[0];
                UnitInfo info2 = unitInfo[1];

                //２人登場

                //紐付けの確認
                for (int i = 0; i < max; i++)
                {
                    ulong createKey = ((ulong)prm_room_no) * 100000000 + unitInfo[i].Id;
                    talkDic.TryGetValue(createKey, out talk[i]);
                }
                CharacterTalk info1Talk = talk[0];
                CharacterTalk info2Talk = talk[1];
                if (info1Talk == null || info2Talk == null)
                {
                    //組み合わせパターンを取得(現在は1種類)
                    int index = 0;
                    // Pattern set 0 is the only one requested.
                    CharacterTalkPattern[] talkPattern = db.GetPremiumTalkPattern(index);
                    if (talkPattern != null && talkPattern.Length > 0)
                    {
                        int len = talkPattern.Length;
                        // Patterns are tried from a random start, wrapping around. For example,
                        // with len 3 and off 2, the order is 2, 0, 1. The first pattern that gives
                        // lines for both of the first two characters is used.
                        int off = UnityEngine.Random.Range(0, len);
                        for (int j = 0; j < len; j++)
                        {
                            int idx = (off + j) % len;
                            CharacterTalkPattern talk_ptn = talkPattern[idx];

                            CharacterBondsTalk cbt0 = db.GetPremiumBondsTalkById(info1.Id);
                            if (cbt0 != null)
                            {
                                CharacterTalk[] filterTalk;
                                // A pattern category of 1 means any of the character's talks.
                                // Other values filter to talks of that category.
                                if (talk_ptn.Category1 == 1)
                                {
                                    filterTalk = cbt0.Talk;
                                }
                                else
                                {
                                    filterTalk = System.Array.FindAll(cbt0.Talk, ((c) => { return c.Category == talk_ptn.Category1; }));
                                }
                                if (filterTalk.Length > 0) {
                                    int t0 = UnityEngine.Random.Range(0, filterTalk.Length);
                                    info1Talk = talk[0] = filterTalk[t0];
                                }
                            }

                            CharacterBondsTalk cbt1 = db.GetPremiumBondsTalkById(info2.Id);
                            if (cbt1 != null)
                            {
                                CharacterTalk[] filterTalk;
                                if (talk_ptn.Category2 == 1)
                                {
                                    filterTalk = cbt1.Talk;
                                }
                                else
                                {
                                    filterTalk = System.Array.FindAll(cbt1.Talk, ((c) => { return c.Category == talk_ptn.Category2; }));
                                }
                                if (filterTalk.Length > 0) {
                                    int t1 = UnityEngine.Random.Range(0, filterTalk.Length);
                                    info2Talk = talk[1] = filterTalk[t1];
                                }
                            }

                            // Both lines are cached, then any character from the third on that has
                            // no cached line is given one by Category3 and cached as well.
                            if (info1Talk != null && info2Talk != null)
                            {
                                //ディクショナリに登録しておく
                                ulong createKey1 = ((ulong)prm_room_no) * 100000000 + info1.Id;
                                ulong createKey2 = ((ulong)prm_room_no) * 100000000 + info2.Id;
                                talkDic.Add(createKey1, info1Talk);
                                talkDic.Add(createKey2, info2Talk);

                                //３人目以降の登場チェック
                                for (int k = 2; k < max; k++)
                                {
                                    if (talk[k] == null)
                                    {
                                        CharacterBondsTalk cbtn = db.GetPremiumBondsTalkById(unitInfo[k].Id);
                                        if (cbtn != null)
                                        {
                                            CharacterTalk[] filterTalk;
                                            if (talk_ptn.Category3 == 1)
                                            {
                                                filterTalk = cbtn.Talk;
                                            }
                                            else
                                            {
                                                filterTalk = System.Array.FindAll(cbtn.Talk, ((c) => { return c.Category == talk_ptn.Category3; }));
                                            }
                                            if (filterTalk.Length > 0) {
                                                int tn = UnityEngine.Random.Range(0, filterTalk.Length);
                                                talk[k] = filterTalk[tn];
                                                //ディクショナリに登録しておく
                                                ulong createKeyN = ((ulong)prm_room_no) * 100000000 + unitInfo[k].Id;
                                                talkDic.Add(createKeyN, talk[k]);
                                            }
                                        }
                                    }
                                }

                                break;
                            }
                            else
                            {
                                // If either line is missing, both are dropped and the next pattern
                                // is tried.
                                info1Talk = info2Talk = null;
                            }
                        }
                    }

                }
            }
            // Characters with no line, or a line with null text, share one idle talk built the
            // first time it is needed, using the common text "PremiumSubDialog".
            CharacterTalk waitTalk = null;
            for (int i = 0; i < max; i++)
            {
                if (talk[i] == null || talk[i].Text == null)
                {
                    if (waitTalk == null)
                    {
                        waitTalk = new CharacterTalk();
                        waitTalk.Anim = ECharaMotion.Wait;
                        waitTalk.Window = "Neutral";
                        waitTalk.Category = 0;
                        waitTalk.Text = ResourceManager.TextDatabase.GetCommonText("PremiumSubDialog");
                    }
                    chr[i].SetTalk(waitTalk);
                }
                else
                {
                    chr[i].SetTalk(talk[i]);
                }
            }
        }

        public override void OnClicked(HomeScene.ButtonId id)
        {
            // Input is ignored until setup finishes, and in an event room until the talk and
            // reward sequence is Done.
            if (!this.IsReady || (HomeScene.Instance.CurrentId == PageId.PremiumRoom && this.state != State.Done && this.isEvent))
            {
                return;
            }
            switch (id)
            {
                case HomeScene.ButtonId.Back:
                    // Back works only with no sub-window, no mansion UI, no list closing and no
                    // page already selected. It then targets the previous page and starts a fade
                    // out.
                    if (!HomeScene.Instance.IsSubWindow)
                    {
                        if (!HomeScene.Instance.MansionUI.gameObject.activeSelf && !HomeScene.Instance.IsClosingCharacterList && !HomeScene.Instance.IsClosingFurnitureList && this.Selected == PageId.None)
                        {
                            this.Selected = this.Previous;
                            UIManager.FadeController.StartState(FadeController.EState.FadeOut, true, 2.0f);
                        }
                    }
                    break;

                case HomeScene.ButtonId.Buy:
                    // furnitureShop exists only in shop mode, so Buy does nothing in the room.
                    if (this.furnitureShop != null)
                    {
                        StartCoroutine(this.furnitureShop.BuyPremiumFurniture());
                    }
                    break;

                // Makeover and EnterReservation need no handling in this page.
                case HomeScene.ButtonId.Makeover:
                    break;

                // 亜空間強化予約ボタン
                case HomeScene.ButtonId.EnterReservation:
                    break;
            }
        }

        /// <summary>
        /// プレミアムルームのアイテムリストを取得
        /// </summary>
        public ItemInfo[] GetFurnitureAll()
        {
            // Returns the live array, indexed by slot. Changes made through it show up in the
            // page's own state.
            return this.itemInfo;
        }
        /// <summary>
        /// プレミアムルームのアイテムリストを取得
        /// </summary>
        public ItemInfo FindFurniture(int item_id)
        {
            // Returns the first item with that ID, or null if none matches.
            return System.Array.Find<ItemInfo>(itemInfo, (ItemInfo c) => { return c.Id == item_id; });
        }
        /// <summary>
        /// プレミアムルームのアイテムリストを取得
        /// </summary>
        public ItemInfo FindFurnitureByIndex(int idx)
        {
            // Looks up by PremiumCate rather than array position, and returns null when no item is
            // in that slot.
            return System.Array.Find<ItemInfo>(itemInfo, (ItemInfo c) => { return c.PremiumCate == idx; });
        }
    }
}
