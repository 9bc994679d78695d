/*
 * Manages one page of furniture item icons for either the furniture change screen or the furniture
 * shop, in either a regular MansionRoom or a PremiumRoom. A Setup overload stores the owner, the
 * item ids, the room and the page size. OnEnable then runs loadIcons, which places one icon per id
 * under the slot transforms, starts all their loads, waits for every one, sets the placed or
 * purchased tags, and then raises IsReady. OnDisable stops loading and destroys the icons, so each
 * enable rebuilds the page from the stored items. SetSelected and SetPremiumItemFrame show
 * selection frames over the icons.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using Mansion3d;
using TMPro;

namespace UI.Home
{
    
    public class ItemListPanel : MonoBehaviour
    {
        private FurnitureChange furnitureChange;
		private FurnitureShop	furnitureShop;
        private MansionRoom room;
        private PremiumRoom prm_room;
        /// <summary>
        /// Page size: a value of 10 uses trs slots 0 to 9, and any other value uses the slots from
        /// index 10 onward.
        /// </summary>
        private int max_items;

        public bool			IsReady { get; private set; }
        public Image		bgImage;
        /// <summary>
        /// Icon slots: the first 10 form the ten-item layout and the remaining slots the five-item
        /// layout, as Setup and loadIcons index them.
        /// </summary>
        public Transform[]	trs;

        private List<ItemIcon>	listIcons;
        public TextMeshProUGUI[] cateText;
        public GameObject		frameObj;
        /// <summary>
        /// Shop frames keyed by their icon's index in listIcons; SetSelected creates and removes
        /// them.
        /// </summary>
        private Dictionary<int, GameObject>	frameObjs;
        public TextMeshProUGUI  lessLevelText;
        private int[]           items;
        /// <summary>
        /// Set at the end of Start, because OnEnable runs before Start and loadIcons must wait for
        /// listIcons and frameObjs to exist.
        /// </summary>
        private bool            ready;

        private void Start(){
            if(bgImage != null){
                bgImage.color = Color.clear;
            }
            if(frameObj != null){
                frameObj.SetActive(false);
                // The frame's image ignores raycasts, so clicks pass through to the icon beneath
                // it.
                var img = frameObj.GetComponentInChildren<Image>();
                if(img != null){
                    img.raycastTarget = false;
                }
            }

            listIcons = new List<ItemIcon>();
            for(var i = 0; i < cateText.Length; i++){
                cateText[i].text = ItemInfo.GetCategoryText(i);
            }

            frameObjs = new Dictionary<int, GameObject>();
            ready = true;
        }

        /// <summary>
        /// Calls SetActive only when activeSelf differs. Enabling runs OnEnable and so reloads the
        /// icons, and disabling destroys them.
        /// </summary>
        public void SetActive(bool active){
            if(active){
                if(!gameObject.activeSelf){
                    gameObject.SetActive(true);
                }
            }else{
                if(gameObject.activeSelf){
                    gameObject.SetActive(false);
                }
            }
        }

        private void OnEnable(){
            StartCoroutine(loadIcons());
        }

        /// <summary>
        /// Stops any loading in progress, destroys every icon and forgets the shop frames, so the
        /// next enable starts again from items.
        /// </summary>
        private void OnDisable(){
            StopAllCoroutines();
            if(listIcons != null){
                var n = listIcons.Count;
                for(var i = 0; i < n; i++){
                    if(listIcons[i] != null){
                        Destroy(listIcons[i].gameObject);
                    }
                }
                listIcons.Clear();
            }
            if(frameObjs != null){
                frameObjs.Clear();
            }
        }

        /// <summary>
        /// Switches between the two slot layouts: max_items 10 shows slots 0 to 9, max_items 5
        /// shows slots 10 onward, and any other value hides both. trs needs at least 10 entries.
        /// </summary>
        public void Setup(FurnitureChange _furnitureChange, int[] items, MansionRoom room, int max_items){
            furnitureChange = _furnitureChange;
            this.items = items;
            this.room = room;
            this.max_items = max_items;

            // 10 itemはすでに設定済み。振り分けを再設定
            for(var i = 0; i < 10; i++){
                trs[i].gameObject.SetActive(max_items == 10);
            }
            for(var i = 10; i < trs.Length; i++){
                trs[i].gameObject.SetActive(max_items == 5);
            }
        }

		/// <summary>
		/// The shop in a regular room always uses the five-item layout, starting at slot 10.
		/// </summary>
		public void Setup(FurnitureShop _furnitureShop, int[] items, MansionRoom room){
			furnitureShop = _furnitureShop;
			this.items = items;
			this.room = room;
			this.max_items = 5;

            // 10 itemはすでに設定済み。振り分けを再設定
            for(var i = 0; i < 10; i++){
                trs[i].gameObject.SetActive(false);
            }
            for(var i = 10; i < trs.Length; i++){
                trs[i].gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// The premium overloads leave the visibility of the trs slots as it is.
        /// </summary>
        public void Setup(FurnitureChange _furnitureChange, int[] items, PremiumRoom prm_room, int max_items){
            furnitureChange = _furnitureChange;
            this.items = items;
            this.prm_room = prm_room;
            this.max_items = max_items;
        }

        /// <summary>
        /// A shop in a premium room uses the ten-item layout. It also shows the level requirement
        /// label when the player's mansion level is below the first item's OpenLv.
        /// </summary>
        public void Setup(FurnitureShop _furnitureShop, int[] items, PremiumRoom prm_room){
            furnitureShop = _furnitureShop;
            this.items = items;
            this.prm_room = prm_room;
            this.max_items = 10;
            if(lessLevelText != null && items.Length > 0){
                var info = ResourceManager.ItemDatabase.GetInfo(items[0]);
                var obj = lessLevelText.transform.parent.gameObject;
                obj.SetActive(AppClient.GetMansionLevel() < info.OpenLv);
                if(obj.activeSelf){
                    lessLevelText.text = string.Format(ResourceManager.TextDatabase.GetCommonText("PremiumShopLessLevel"), info.OpenLv);
                }
            }
        }

        private IEnumerator loadIcons(){
            // Nothing is built until a Setup call has supplied items.
            if(items == null){
                yield break;
            }
            yield return new WaitUntil(()=>ready);

            if(frameObj != null){
                frameObj.SetActive(false);
            }

            // The icon prefab name depends on the owner and the room kind: shop or change, and
            // regular when room is set, premium otherwise.
            string iconName;
            if(furnitureShop != null){
                if(room != null)	iconName = "FurnitureShopIcon";
                else				iconName = "PremiumRoomShopIcon";
            }else{
                if(room != null)	iconName = "FurnitureIcon";
                else				iconName = "PremiumRoomFurnitureIcon";
            }

			var iconObj = HomeScene.Instance.GetCharacterIconObj(iconName);
			var len = items.Length;
			// With max_items 10, item i goes to trs[i]; otherwise it goes to trs[10+i]. For
			// example, five shop items fill trs[10] through trs[14].
			var ofs = (max_items == 10 ? 0 : 10);
			for(var i = 0; i < len; i++){
				var obj = Instantiate (iconObj, trs[ofs+i], false);
				listIcons.Add(obj.GetComponent<ItemIcon>());

                // Shop icons in the five-item layout hide their slot's Category child.
                if(furnitureShop != null && ofs == 10){
					var cate = trs[ofs+i].Find("Category");
					if(cate != null){
						cate.gameObject.SetActive(false);
					}
				}
			}

            // Ids of 0 or less mark empty slots: their icon is destroyed and its list entry set to
            // null, and later loops skip those nulls.
            len = listIcons.Count;
            var coLoad = new List<Coroutine>();
            // アイコン読み込み
            for(var i = 0; i < len; i++){
                if(furnitureChange != null){
                    if(items[i] > 0){
                        bool placed;
                        if(room != null){
                            placed = room.furnitureList.FindIndex(c=>c.id==listIcons[i].Id) >= 0;
                        }else{
                            placed = prm_room.FindFurniture(listIcons[i].Id) != null;
                        }
                        coLoad.Add(StartCoroutine(listIcons[i].Setup(furnitureChange, items[i], placed)));
                    }else{
                        Destroy(listIcons[i].gameObject);
                        listIcons[i] = null;
                    }
                }else if(furnitureShop != null){
                    if(items[i] > 0){
                        coLoad.Add(StartCoroutine(listIcons[i].Setup(furnitureShop, items[i], (n)=>postProc(n))));
                    }else{
                        Destroy(listIcons[i].gameObject);
                        listIcons[i] = null;
                    }
                }
			}
            // All the icon loads run at once; yielding on each in turn waits until every one of
            // them has finished.
            len = coLoad.Count;
            for(var i = 0; i < len; i++){
                yield return coLoad[i];
            }

            // Tags are refreshed here, after every icon's Id has been assigned by its load.
            if(furnitureChange != null){
                UpdatePlaceTag();
            }

			if(furnitureShop != null){
				UpdatePurchasedTag();
			}

            IsReady = true;
        }

		private void postProc(int item_id){
			
		}

        /// <summary>
        /// Marks an icon as placed when its Id is in the regular room's furnitureList. When no
        /// regular room is set, it uses the premium room's FindFurniture instead.
        /// </summary>
        public void UpdatePlaceTag(){
            var n = listIcons.Count;
            for(var i = 0; i < n; i++){
                if(listIcons[i] != null){
                    bool placed;
                    if(room != null){
                        placed = room.furnitureList.FindIndex(c=>c.id==listIcons[i].Id) >= 0;
                    }else{
                        placed = prm_room.FindFurniture(listIcons[i].Id) != null;
                    }
                    listIcons[i].ActivatePlaceTag(placed);
                }
            }
        }

        /// <summary>
        /// An item counts as purchased when the player holds at least one as either a regular or a
        /// premium item. Icons that are not purchased keep their tags, because ActivatePurchasedTag
        /// ignores false.
        /// </summary>
        public void UpdatePurchasedTag(){
            var n = listIcons.Count;
            for(var i = 0; i < n; i++){
                if(listIcons[i] != null){
                    var purchased = (AppClient.GetPlayerItem(listIcons[i].Id) > 0
                                  || AppClient.GetPlayerPrmItem(listIcons[i].Id) > 0);
                    listIcons[i].ActivatePurchasedTag(purchased);
                }
            }
        }

        /// <summary>
        /// Finds the icon that shows item_id; the nulls left by empty slots are skipped.
        /// </summary>
        public void SetSelected(int item_id){
            var Selected = listIcons.FindIndex(c=>c != null && c.Id==item_id);
            if(Selected >= 0 && Selected < listIcons.Count){
                if(frameObj != null){
                    // In the shop, the selected icon's frame is first toggled, then every icon's
                    // frame is matched against room.furnitureList. The end result: placed items
                    // other than the selected one have a frame, a placed selected item toggles its
                    // frame on each click, and unplaced items, the selected one included, have
                    // none.
                    if(furnitureShop != null){
                        GameObject obj;
                        // 特殊処理(クリックしたものをカスタムボード内にあるかをみる。ある場合すべてフレーム表示）
                        if(frameObjs.TryGetValue(Selected, out obj)){
                            Destroy(obj, 0f);
                            frameObjs.Remove(Selected);
                        }else{
                            var item = Instantiate(frameObj, listIcons[Selected].frameRoot, false);
                            item.transform.localPosition = Vector3.zero;
                            item.SetActive(true);
                            frameObjs.Add(Selected, item);
                        }

                        var n = listIcons.Count;
                        for(var i = 0; i < n; i++){
                            if(listIcons[i] == null){
                                continue;
                            }
                            var placed = room.furnitureList.FindIndex(c=>c.id==listIcons[i].Id) >= 0;
                            if(placed){
                                if(!frameObjs.TryGetValue(i, out obj)){
                                    if(i != Selected){
                                        var item = Instantiate(frameObj, listIcons[i].frameRoot, false);
                                        item.transform.localPosition = Vector3.zero;
                                        item.SetActive(true);
                                        frameObjs.Add(i, item);
                                    }
                                }
                            }else{
                                if(frameObjs.TryGetValue(i, out obj)){
                                    Destroy(obj, 0f);
                                    frameObjs.Remove(i);
                                }
                            }
                        }
                    }else{
                        // On the change screen, one shared frame moves onto the selected icon and
                        // is shown only if that item is not yet placed.
                        bool placed;
                        if(room != null){
                            placed = room.furnitureList.FindIndex(c=>c.id==listIcons[Selected].Id) >= 0;
                        }else{
                            placed = prm_room.FindFurniture(listIcons[Selected].Id) != null;
                        }
                        frameObj.SetActive(!placed);
                        frameObj.transform.position = listIcons[Selected].transform.position;
                    }
                }else if(furnitureShop != null && prm_room != null){
                    furnitureShop.SetSelected(item_id);
                }
            }else{
                // When no icon matches, the shop view rebuilds frames for the placed items only,
                // and the change view hides its shared frame.
                if(frameObj != null){
                    if(furnitureShop != null){
                        GameObject obj;
                        var n = listIcons.Count;
                        for(var i = 0; i < n; i++){
                            if(listIcons[i] == null){
                                continue;
                            }
                            var placed = room.furnitureList.FindIndex(c=>c.id==listIcons[i].Id) >= 0;
                            if(placed){
                                if(!frameObjs.TryGetValue(i, out obj)){
                                    var item = Instantiate(frameObj, listIcons[i].frameRoot, false);
                                    item.transform.localPosition = Vector3.zero;
                                    item.SetActive(true);
                                    frameObjs.Add(i, item);
                                }
                            }else{
                                if(frameObjs.TryGetValue(i, out obj)){
                                    Destroy(obj, 0f);
                                    frameObjs.Remove(i);
                                }
                            }
                        }
                    }else{
                        if(frameObj.activeSelf){
                            frameObj.SetActive(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies to premium rooms only. A negative id hides the frame; otherwise the frame is
        /// shown at the slot with the matching icon's index, so icon 2 puts it on trs[2], which
        /// fits the ten-item layout.
        /// </summary>
        public void SetPremiumItemFrame(int item_id){
			if(prm_room != null){
				if(item_id >= 0){
					var Selected = listIcons.FindIndex((c)=>{return c != null && c.Id == item_id;});
					frameObj.SetActive(Selected >= 0);
					if(Selected >= 0) frameObj.transform.position = trs[Selected].position;
				}else{
					frameObj.SetActive(false);
				}
			}
		}

        /// <summary>
        /// Returns the first item id, or -1 when the page is empty.
        /// </summary>
        public int GetTop(){
            return items.Length > 0 ? items[0] : -1;
        }

        public int[] GetItems(){
            return items;
        }

        /// <summary>
        /// Returns the series text of the first id that the database knows, or an empty string when
        /// none is found.
        /// </summary>
        public string GetSeriesText(){
            var n = items.Length;
            for(var i = 0; i < n; i++){
                var info = ResourceManager.ItemDatabase.GetInfo(items[i]);
                if(info != null){
                    return info.SeriesText;
                }
            }
            return string.Empty;
        }
    }
}
