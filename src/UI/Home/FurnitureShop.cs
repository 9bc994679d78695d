/*
 * Runs a furniture shop for either a mansion room or a premium room. It sorts the offered items by
 * currency, lays them out on flickable pages per tab, previews the current page's furniture in the
 * room, and runs the purchase flow. Start wires the buttons and creates listPages one frame later.
 * Setup fills orgItems, and gather builds curItems and the pages for the chosen tab. Update and
 * the arrow buttons change page, and every page change restarts changeFurnitures. Selecting an
 * item buys it at once in a mansion room; a premium room first marks a selection, which
 * BuyPremiumFurniture later buys through the same confirm and web API path.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using TMPro;

namespace UI.Home
{
	public class FurnitureShop : PageBase
	{
		public Transform listRoot;
		public Transform tabRoot;
		public Button[] shopButton;
		public Animator[] tabAnim;
		public TextMeshProUGUI groupText;
		public ButtonEx[] arrowButton;
		public Scrollbar scrollBar;

		public GameObject listAreaPrefab;
		public GameObject layoutPrefab;

		List<ItemListPanel> listPages;
		FlickCtl flickCtl;
		int page;
		int maxpages;
		/// <summary>
		/// The tab value also indexes tabAnim.
		/// </summary>
		ShopType shopType; enum ShopType { Point=0, Silver=1, Gold=2 };
		int[] pageType;

		/// <summary>
		/// Set by setup: 5 for a mansion room, 10 for a premium room. Both the page size and the
		/// zero padding in adjustList use it.
		/// </summary>
		int ITEMS_PER_PAGE = 5;

		public Mansion3d.MansionRoom Room { get { return room; } }
		/// <summary>
		/// Every branch below checks room first and falls back to prm_room.
		/// </summary>
		Mansion3d.MansionRoom room;
        PremiumRoom prm_room;
        public Image[] premiunFurnitureImage;
        public GameObject[] premiumFurnitureFrame;
        /// <summary>
        /// Item id of the premium item currently framed, or -1 when there is none. Checks use
        /// selected &gt; 0.
        /// </summary>
        int selected;
        /// <summary>
        /// orgItems holds every sellable id, ordered point-only, then silver, then gold. curItems
        /// is the filtered, group-sorted and zero-padded list for the current tab.
        /// </summary>
        int[] orgItems;
        int[] curItems;

        /// <summary>
        /// True while buy runs its cost and confirm dialogs; while it is set, SetSelected ignores
        /// taps.
        /// </summary>
        public bool IsOpenDialog { get; private set; }

        IEnumerator Start ()
		{
			shopButton[0].onClick.AddListener (() => onClickedTab (ShopType.Point));
			shopButton[1].onClick.AddListener (() => onClickedTab (ShopType.Silver));
			arrowButton [0].onLongPress.AddListener (() => onClickedArrow (0) );
			arrowButton [1].onLongPress.AddListener (() => onClickedArrow (1) );

			for (int i = 0; i < tabAnim.Length; ++i)
				tabAnim[i].Play ("OFF");

			// listPages is created only after this frame. setup waits until it exists, so a Setup
			// started earlier holds off until then.
			yield return null;
			listPages = new List<ItemListPanel> ();
		}

		public IEnumerator Setup (Mansion3d.MansionRoom room, ItemInfo[] _items)
		{
			this.room = room;
            yield return setup(_items, 5);
		}

        public IEnumerator Setup(PremiumRoom prm_room, ItemInfo[] _items)
        {
            this.prm_room = prm_room;
            yield return setup(_items, 10);

            if(!AppClient.SpotTutorial.CheckPremiumShop())
            {
                // The tutorial opens only after the frame animation has switched to
                // PremiumRoomShop and played to its end. The extra frame lets the animator report
                // the new state before normalizedTime is read.
                yield return new WaitUntil(() => HomeScene.Instance.LastFrameAnimName == "PremiumRoomShop");
                yield return null;
                yield return new WaitUntil(() => HomeScene.Instance.frameAnim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f);
                AppClient.SpotTutorial.OpenPremiumShop(this.transform);
            }
        }

        IEnumerator setup(ItemInfo[] _items, int items_per_page)
        {
            yield return new WaitUntil(() => listPages != null);

            ITEMS_PER_PAGE = items_per_page;

            var tmp = new List<int>();
			for (int i = 0; i < _items.Length; ++i)
				tmp.Add (_items [i].Id);
			// tmp is cleared and reused below as the point-only list.
			int[] items = tmp.ToArray ();
			tmp.Clear ();

			var silver = new List<int> ();
			var gold = new List<int> ();
			for (int i = 0; i < items.Length; ++i) {
				var itemInfo = ResourceManager.ItemDatabase.GetInfo (items [i]);
				if (itemInfo.Price != null) {
					// Price[0], Price[1] and Price[2] are point, silver and gold. Any gold price
					// puts an item in gold; otherwise a silver price puts it in silver; otherwise
					// a point price puts it in the point list. For example, prices {100,0,0} go to
					// the point list and {100,5,0} go to silver.
					if ( itemInfo.Price[2] == 0 && itemInfo.Price[1] == 0 && itemInfo.Price[0] == 0) {
						//期間限定品で期間外は表示しない
					} else	if ( itemInfo.Price[2] == 0 && itemInfo.Price[1] == 0) {
						tmp.Add (items [i]);
					} else if ( itemInfo.Price[2] == 0 && itemInfo.Price[1] != 0) {
						silver.Add (items [i]);
					} else if ( itemInfo.Price[2] != 0) {
						gold.Add (items [i]);
					}
				}
			}
			tmp.AddRange ( silver );
			tmp.AddRange ( gold );
			silver = null;
			gold = null;
			// Point-only ids come first, then silver, then gold.
			orgItems = tmp.ToArray ();

			shopType = ShopType.Point;
			tabAnim [(int)shopType].Play ("ON");
			// Every Setup starts on the Point tab.
			yield return gather (orgItems, shopType);
		}

		IEnumerator gather (int[] items, ShopType type)
		{
			// Clearing flickCtl first stops Update from moving listRoot while the pages are
			// rebuilt.
			flickCtl = null;
			listRoot.localPosition = Vector3.zero;

			var temp0 = new List<int> ();
			var temp1 = new List<int> ();
			var temp2 = new List<int> ();
			for (int i = 0; i < items.Length; ++i) {
				var itemInfo = ResourceManager.ItemDatabase.GetInfo (items [i]);
                var id = items[i];
                if (itemInfo.Price == null)
                    continue;
				// The Point tab takes items priced in points but not in silver. The Silver tab
				// takes any item with a silver price. Items with a null Price are skipped.
				if (type == ShopType.Point && itemInfo.Price[0] > 0 && itemInfo.Price[1] == 0) {
					temp0.Add (id);
				} else if (type == ShopType.Silver && itemInfo.Price[1] > 0) {
					temp1.Add (id);
				}
			}
			var temp = new List<int> ();
			temp.AddRange (adjustList (temp0));
			temp.AddRange (adjustList (temp1));
			temp.AddRange (adjustList (temp2));
			curItems = temp.ToArray ();

			// The first page object is kept and reused. The rest are destroyed, so the page count
			// can shrink.
			int prevListCnt = listPages.Count;
			if (prevListCnt > 0) {
				for (int i = 1; i < prevListCnt; ++i) {
					Destroy (listPages [i].gameObject, 0.0f);
				}
				listPages.RemoveRange (1, prevListCnt - 1);
				listPages [0].SetActive (true);
			}

			// Ceiling division: for example, 10 ids at 5 per page give 2 pages. Because adjustList
			// pads every group it keeps to whole pages, each page holds ids from one group only.
			int listCnt = curItems.Length / ITEMS_PER_PAGE + ((curItems.Length % ITEMS_PER_PAGE) > 0 ? 1 : 0);
			for (int i = listPages.Count; i < listCnt; ++i) {
				var obj = Instantiate ( listAreaPrefab, listRoot, false);
				// New pages are laid side by side, with page i at i * PAGE_WIDTH.
				obj.transform.localPosition = new Vector3 (i * PAGE_WIDTH, 0.0f, 0.0f);
				var listObj = obj.GetComponent< ItemListPanel>();
				listPages.Add ( listObj );
			}

			maxpages = listPages.Count;
			for (int i = 0; i < maxpages; ++i) {
				// Page i gets the slice of curItems starting at i * ITEMS_PER_PAGE. The last page
				// is shortened if the list runs out, and a kept first page gets an empty array
				// when curItems is empty.
				int sidx = i * ITEMS_PER_PAGE;
				int itemCnt = ITEMS_PER_PAGE;
				if ((sidx + itemCnt) > curItems.Length)
					itemCnt = curItems.Length - sidx;
				var listItems = new int[itemCnt];
				System.Array.Copy (curItems, sidx, listItems, 0, itemCnt);

                if (room != null)
                    listPages[i].Setup(this, listItems, room);
                else if (prm_room != null)
                    listPages[i].Setup(this, listItems, prm_room);
			}

			// Flicking is enabled only with two or more pages. Otherwise flickCtl stays null and
			// Update does nothing.
			if (maxpages > 1) {
				flickCtl = new FlickCtl (Engine.UiCamera, maxpages, listPages, PAGE_WIDTH);
			} else {
				flickCtl = null;
			}

			scrollBar.value = 0;
			// The thumb size is one page's share, for example 0.25 with 4 pages. With no pages it
			// fills the bar.
			scrollBar.size = maxpages > 0 ? 1.0f / maxpages : 1.0f;

			page = 0;
			// Hides every page, shows page 0 and previews its furniture.
			if ( page >= 0 && maxpages > 0 ) {
				for (int i = 0; i < maxpages; ++i)
					listPages[i].SetActive (false);
				listPages[page].SetActive (true);
				groupText.text = listPages [page].GetSeriesText ();
				StartCoroutine ( changeFurnitures () );
			}

			// Overrides the series text when the tab has nothing to show.
			if (curItems.Length == 0) {
				groupText.text = ResourceManager.TextDatabase.GetCommonText ("DecoNoItem");
			}

			selected = -1;
			setArrowButton ();
			yield break;
		}

		List<int> adjustList (List<int> list)
		{
			// Sorts by GroupId, then by ItemId within a group, so groups come out in ascending
			// order.
			list.Sort ((a, b) => {
				var ai = ResourceManager.ItemDatabase.GetInfo (a);
				var bi = ResourceManager.ItemDatabase.GetInfo (b);
				int ag = ai.GroupId;
				int bg = bi.GroupId;
				if ( ag == bg)
					return ai.ItemId - bi.ItemId;
				return ag - bg;
			});

			var cur = new List<int>();
			int count = list.Count;
			if (count > 0) {
				var infos = new ItemInfo[count];
				var groupList = new List<int> ();
				for (int i = 0; i < count; ++i) {
					infos [i] = ResourceManager.ItemDatabase.GetInfo (list [i]);
					if (!groupList.Contains (infos [i].GroupId))
						groupList.Add (infos [i].GroupId);
				}

				// Each kept group is copied into cur and padded with 0 ids to a full page. For
				// example, at 5 per page a 7-item group becomes 7 ids plus 3 zeros, filling two
				// pages.
				int gcnt = groupList.Count;
				var itemList = new List<int>[gcnt];
				for (int gi = 0; gi < gcnt; ++gi) {
					var temp = System.Array.FindAll (infos, c => c.GroupId == groupList [gi]);
					int t = temp.Length;
					int pcnt = 0;
					// A group of exactly one page size is dropped when the player owns all of its
					// items. pcnt counts owned items up to the first unowned one, so it reaches
					// ITEMS_PER_PAGE only when all are owned. Groups of any other size are always
					// kept.
					if (t == ITEMS_PER_PAGE) {
						for (int i = 0; i < t; ++i) {
							if (AppClient.GetPlayerItem (temp [i].Id) > 0)
								++pcnt;
							else
								break;
						}
					}
					if (pcnt < ITEMS_PER_PAGE) {
						for (int i = 0; i < t; ++i) {
							cur.Add (temp [i].Id);
						}
						t = t % ITEMS_PER_PAGE;
						if (t > 0) {
							for (int i = t; i < ITEMS_PER_PAGE; ++i) {
								cur.Add (0);
							}
						}
					}
				}
			}
			return cur;
		}

		void setArrowButton ()
		{
			// The prev arrow shows only after the first page, and the next arrow only before the
			// last. With one page or none, both arrows are hidden.
			arrowButton [0].gameObject.SetActive (page > 0);
			arrowButton [1].gameObject.SetActive (page < (maxpages - 1));
		}

		void Update ()
		{
			// Flick input and page changes are frozen while an app dialog is open.
			if (EngineSingleton<AppClient>.Instance.IsDialogActive)
				return;

			if (flickCtl != null) {
				// Update returns true when the offset has moved. The bar value runs from 0 at page
				// 0 to 1 at the last page; for example, with 3 pages an offset of -PAGE_WIDTH
				// gives 0.5.
				if (flickCtl.Update ()) {
					listRoot.localPosition = flickCtl.Offset;
					if (maxpages > 1) {
						scrollBar.value = -flickCtl.Offset.x / ((maxpages - 1) * PAGE_WIDTH);
					}

					// On a page change, the new page is shown and previewed. Pages left behind are
					// hidden by the other branch on a later moving update.
					if( page != flickCtl.CurrentPage && listPages[page] != null ) {
						page = flickCtl.CurrentPage;
						listPages[page].SetActive( true );
						groupText.text = listPages [page].GetSeriesText ();
						StartCoroutine ( changeFurnitures () );
						setArrowButton ();
						HomeScene.PlaySound (SoundId.SE_0090_SlideUI);
					} else {
						// 範囲外のページを非表示
						int cnt = listPages.Count;
						// Besides the current page, only the neighbour being dragged into stays
						// active: the previous page when CurrentXOdd is positive, the next page
						// when it is negative.
						for (int i = 0; i < cnt; ++i) {
							bool active;
							if ( i == page ) {
								active = true;
							} else if( i == page - 1 && flickCtl.CurrentXOdd > 0.0f) {
								active = true;
							} else if(i == page + 1 && flickCtl.CurrentXOdd < 0.0f) {
								active = true;
							} else {
								active = false;
							}
							if (active)
								listPages[i].SetActive( true );
							else
								listPages[i].SetActive( false );
						}
					}
				}
			}
		}

		public void OnPointerDown (BaseEventData eventData)
		{
			if (flickCtl != null)
				flickCtl.OnPointerDown (eventData);
		}

        public void SetSelected(int item_id)
        {
            // Taps are ignored during a drag, while any dialog is open, and for items the player
            // already owns.
            if ((flickCtl != null && flickCtl.IsMoved) || EngineSingleton<AppClient>.Instance.IsDialogActive || IsOpenDialog)
                return;

            if (AppClient.GetPlayerItem(item_id) > 0)
                return;

            HomeScene.PlaySound(SoundId.SE_0010_OK);
            // A mansion room buys at once. A premium room only moves the selection frame, chosen
            // by PremiumCate, and BuyPremiumFurniture buys the item later.
            if (room != null)
            {
                StartCoroutine(buy(new int[] { item_id }));
            }
            else if(prm_room != null)
            {
                // The previous selection's frame is hidden before the new one is shown.
                if (selected > 0)
                {
                    var preItemInfo = ResourceManager.ItemDatabase.GetInfo(selected);
                    if(preItemInfo != null)
                    {
                        premiumFurnitureFrame[preItemInfo.PremiumCate].SetActive(false);
                        selected = -1;
                        listPages[page].SetPremiumItemFrame(selected);
                    }
                }

                var itemInfo = ResourceManager.ItemDatabase.GetInfo(item_id);
                if (itemInfo != null)
                {
                    premiumFurnitureFrame[itemInfo.PremiumCate].SetActive(true);
                    selected = item_id;
                    listPages[page].SetPremiumItemFrame(selected);
                }
            }
        }

        /// <summary>
        /// Starts one load for each id on the current page at the same time, then waits for all of
        /// them. An empty tab resets the room's furniture instead.
        /// </summary>
        IEnumerator changeFurnitures()
        {
            var coLoad = new List<Coroutine>();

            if (curItems.Length == 0)
            {
                if (room != null)
                    coLoad.Add(StartCoroutine(room.ResetFurnitures()));
                else if (prm_room != null)
                    coLoad.Add(StartCoroutine(resetPremiumFurnitures()));
            }
            else
            {
                var items = listPages[page].GetItems();
                for (int i = 0; i < items.Length; ++i)
                {
                    if (room != null)
                        coLoad.Add(StartCoroutine(room.ChangeFurniture(items[i], false)));
                    else if (prm_room != null)
                        coLoad.Add(StartCoroutine(changePremiumFurniture(items[i])));
                }
            }

            // Changing page also clears any premium selection and its frame.
            if(prm_room != null && selected > 0)
            {
                var preItemInfo = ResourceManager.ItemDatabase.GetInfo(selected);
                if (preItemInfo != null)
                {
                    premiumFurnitureFrame[preItemInfo.PremiumCate].SetActive(false);
                    selected = -1;
                    listPages[page].SetPremiumItemFrame(selected);
                }
            }

            int len = coLoad.Count;
            for (int i = 0; i < len; ++i)
            {
                yield return coLoad[i];
            }
        }

        IEnumerator changePremiumFurniture(int item_id)
        {
            var itemInfo = ResourceManager.ItemDatabase.GetInfo(item_id);
            if (itemInfo == null)
                yield break;

            var idx = itemInfo.PremiumCate;
            // The sprite file comes from the item record and is loaded asynchronously into the
            // image slot named by PremiumCate.
            var res = ResourceManager.LoadAssetAsync<Sprite>(itemInfo.File);
            yield return new WaitUntil(() => res.IsDone);
            var spr = res.GetAsset<Sprite>();
            premiunFurnitureImage[idx].sprite = spr;
        }

        IEnumerator resetPremiumFurnitures()
        {
            var coLoad = new List<Coroutine>();
            for (int i = 0; i < premiunFurnitureImage.Length; ++i)
            {
                // Slot i gets item id 200000 + i + 1, for example 200001 for slot 0.
                coLoad.Add(StartCoroutine(changePremiumFurniture(200000 + (i + 1))));
            }

            int len = coLoad.Count;
            for (int i = 0; i < len; ++i)
            {
                yield return coLoad[i];
            }
        }

        void onClickedTab (ShopType nextType)
		{
			HomeScene.PlaySound (SoundId.SE_0010_OK);
			// The pages are re-gathered only when the tab actually changes; tapping the active tab
			// just plays the sound.
			if (nextType != shopType) {
				tabAnim [(int)shopType].Play ("OFF");
				tabAnim [(int)nextType].Play ("ON");
				shopType = nextType;
				StartCoroutine (gather (orgItems, shopType));
			}
		}

		void onClickedArrow (int n)
		{
			// Bound to each arrow's long-press event: 0 steps back and 1 steps forward, with
			// flickCtl moved to the same page.
			switch (n) {
			case 0:		// prev
				if (page > 0) {
					--page;
					// flickCtl is non-null here. The arrows are visible only when another page
					// exists, which needs at least two pages, and that is the case in which gather
					// creates flickCtl.
					flickCtl.ChangeCurrentPage (page);
					groupText.text = listPages [page].GetSeriesText ();
					StartCoroutine ( changeFurnitures () );
					setArrowButton ();
					HomeScene.PlaySound (SoundId.SE_0090_SlideUI);
				}
				break;
			case 1:		// next
				if (page < (maxpages-1)) {
					++page;
					flickCtl.ChangeCurrentPage (page);
					groupText.text = listPages [page].GetSeriesText ();
					StartCoroutine ( changeFurnitures () );
					setArrowButton ();
					HomeScene.PlaySound (SoundId.SE_0090_SlideUI);
				}
				break;
			}
		}

        public IEnumerator BuyPremiumFurniture()
        {
            // Buys only a selection the player does not already hold as a premium item.
            if (selected > 0)
            {
                if (AppClient.GetPlayerPrmItem(selected) > 0)
                    yield break;

                yield return buy(new int[] { selected });
            }
        }

        IEnumerator buy(int[] items)
        {
            // Cancelling the flick keeps the pages from sliding while the dialogs are open.
            if (flickCtl != null)
                flickCtl.Cancel();

            var temp = new List<int>();
            int gold = 0, silver = 0, point = 0;
            int count = 0;
            // Sums each currency over the items. Items whose three prices are all zero are left
            // out of both the totals and the purchase list.
            for (int i = 0; i < items.Length; ++i)
            {
                var itemInfo = ResourceManager.ItemDatabase.GetInfo(items[i]);
                if (itemInfo.Price[0] == 0 && itemInfo.Price[1] == 0 && itemInfo.Price[2] == 0)
                {   //期間限定品で期間外
                    continue;
                }
                temp.Add(items[i]);
                gold += itemInfo.Price[2];
                silver += itemInfo.Price[1];
                point += itemInfo.Price[0];
            }

            if (temp.Count > 0)
            {
                IsOpenDialog = true;
                var player = ResourceManager.PlayerData;
                var text = ResourceManager.TextDatabase;
                bool payOk; string msg;
                // Only one currency is checked: gold first, then silver, then point. For example,
                // totals of gold 0, silver 3 and point 50 check only SilverTicket >= 3. When every
                // total is zero, the purchase ends without a message.
                if (gold > 0)
                {
                    payOk = player.GoldTicket >= gold;
                    msg = payOk ? null : string.Format(text.GetCommonText("DecoCantPay"), text.GetCommonText("RewardGoldTicket"));
                }
                else if (silver > 0)
                {
                    payOk = player.SilverTicket >= silver;
                    msg = payOk ? null : string.Format(text.GetCommonText("DecoCantPay"), text.GetCommonText("RewardSilverTicket"));
                }
                else if (point > 0)
                {
                    payOk = player.ShoppingPoint >= point;
                    msg = payOk ? null : string.Format(text.GetCommonText("DecoCantPay"), text.GetCommonText("RewardPoint"));
                }
                else
                {
                    payOk = false; msg = null;
                }

                if (!payOk)
                {
                    if (msg != null)
                    {
                        var info = new DialogInfo(msg, 1);
                        EngineSingleton<AppClient>.Instance.OpenDialog(info);
                        // Waits for the player to close the shortage message before clearing
                        // IsOpenDialog.
                        yield return new WaitUntil(() => !EngineSingleton<AppClient>.Instance.IsDialogActive);
                    }
                    IsOpenDialog = false;
                    yield break;
                }

                items = temp.ToArray();
                var res = ResourceManager.LoadAssetAsync<GameObject>("FurnitureShopDetail");
                yield return new WaitUntil(() => res.IsDone);
                GameObject obj = Instantiate(res.GetAsset<GameObject>(), transform, false);
                FurnitureShopDetail confirm = obj.GetComponent<FurnitureShopDetail>();
                confirm.Open(items, gold, silver, point);
                // The detail dialog deactivates itself when closed, so polling IsActive waits for
                // the answer. Result is read before the object is destroyed.
                yield return new WaitUntil(() => !confirm.IsActive);
                bool confirmResult = confirm.Result;
                Destroy(obj, 0.0f);
                res = null;
                if (confirmResult)
                {
                    int level = AppClient.GetMansionLevel();
                    int save_stat = 0, exp = 0, coin = 0;
                    // save_stat becomes 1 on success and -1 on an API error. coin is never changed
                    // here, so only exp can trigger the level display.
                    yield return saveItemPurchase(items, (_stat, _exp) => { save_stat = _stat; exp = _exp; });
                    if (save_stat > 0)
                    {
                        HomeScene.PlaySound(SoundId.SE_1260_Buy);

                        if (prm_room != null)
                        {
                            if(selected > 0)
                            {
                                var itemInfo = ResourceManager.ItemDatabase.GetInfo(selected);
                                if (itemInfo != null)
                                {
                                    premiumFurnitureFrame[itemInfo.PremiumCate].SetActive(false);
                                    selected = -1;
                                    listPages[page].SetPremiumItemFrame(selected);
                                }
                            }
                        }
                        else    // room 時切り替えも選択解除
                            selected = -1;

                        // Refreshes the purchased marks on the visible page.
                        listPages[page].UpdatePurchasedTag();

                        if (exp > 0 || coin > 0)
                        {
                            // For a premium room, the mansion UI is shown only for the exp
                            // animation and hidden again afterwards.
                            if(prm_room != null && HomeScene.Instance.MansionUI != null)
                            {
                                HomeScene.Instance.MansionUI.gameObject.SetActive(true);
                                yield return HomeScene.Instance.MansionUI.SetMansionExp(exp, coin);
                                HomeScene.Instance.MansionUI.KillParticleImmediate();
                                HomeScene.Instance.MansionUI.gameObject.SetActive(false);
                            }
                            else if (HomeScene.Instance.MansionUI != null)
                                yield return HomeScene.Instance.MansionUI.SetMansionExp(exp, coin);
                        }
                    }
                }

                IsOpenDialog = false;
            }
        }

		/// <summary>
		/// Picks the premium or the regular purchase API by room kind. It reports (1, mansion_exp)
		/// on success or (-1, 0) on any non-OK status.
		/// </summary>
		IEnumerator saveItemPurchase (int[] items, System.Action<int,int> callback)
		{
            if(prm_room != null)
            {
                var webApi = WebApiManager.StartApiPrmItemPurchase(items);
                yield return new WaitUntil(() => webApi.IsDone);
                var ret = webApi.StatusCode;
                if (ret != WebApiStatus.OK)
                {
                    callback(-1, 0);
                    yield break;
                }

                var res = webApi.ResponseData;
                callback(1, res.mansion_exp);
            }
            else
            {
                var webApi = WebApiManager.StartApiItemPurchase(items);
                yield return new WaitUntil(() => webApi.IsDone);
                var ret = webApi.StatusCode;
                if (ret != WebApiStatus.OK)
                {
                    callback(-1, 0);
                    yield break;
                }

                var res = webApi.ResponseData;
                callback(1, res.mansion_exp);
            }
		}
	}
}
