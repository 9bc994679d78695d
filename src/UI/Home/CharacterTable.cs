/*
 * Shows a paged, flickable list of character icons, ten per page, for a character selection
 * screen. Start loads the page prefab and creates the page list. Setup waits for that, builds a
 * table of one-id rows, keeps the first page, instantiates the rest side by side, hands each page
 * its slice of rows, and builds a FlickCtl over the pages. Update passes flick movement from the
 * FlickCtl to the list position and page visibility, and counts down a long-press timer that opens
 * a detail window. Selection, folder opening and the arrow buttons all go through the shared
 * CharacterSelect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;


namespace UI.Home {
    public class CharacterTable : MonoBehaviour {
        // 選択中フォルダのキャラクターリスト
        private static CharacterSelect chrSelect;
        public Transform listParent;
        /// <summary>
        /// Resting position of listParent, captured in Start; page scrolling is applied as an
        /// offset from it.
        /// </summary>
        private Vector3 listPos;

        // フォルダ中身表示用
        public CharacterFolder chrFolder;
        
        // リスト
        private ResourceWrapper listRes;
        /// <summary>
        /// Stays null until Start has loaded the prefab; Setup waits for it to become non-null.
        /// </summary>
        private List<CharacterListPanel> listPages;
        // フリック制御
        private FlickCtl flickCtl;
        // 現在表示中ページ番号
        private int page;
        // 最大ページ数
        private int maxpages;

        // リストテーブル
        private int selected;
        private ulong currentId;
        private ulong[] unitIds;
        /// <summary>
        /// Each row holds one unit id, and the rows are what the pages and the folder receive.
        /// </summary>
        private ulong[][] unitIdTable;

        public CharacterIcon SelectedIcon {
            get { return(listPages[page].SelectedIcon); }
        }
        public ulong CurrentId { get { return(currentId); } }
        public bool PageMoving { get; private set; }

        public const float LONG_PRESS_TIME = 0.5f;
        // 長押ししたIDと０になるまでの秒数
        private float longPressWait;
        // プレスしたID
        private ulong longPressId;

        private IEnumerator Start() {
            listPos = listParent.localPosition;
            listRes = ResourceManager.LoadAssetAsync<GameObject>("CharaSelectArea");
            // listPages is assigned only after this load completes, so Setup never instantiates
            // from an unfinished load.
            yield return new WaitUntil(() => { return(listRes.IsDone); });
            listPages = new List<CharacterListPanel>();
        }

        /// <summary>
        /// キャラ選択UI
        /// </summary>
        public IEnumerator Setup(CharacterSelect _chrSelect, ulong[] unitIds) {
            // 配置先のせんたくUI項目
            if(chrSelect == null) {
                chrSelect = _chrSelect;
            }
            // Blocks until Start has finished loading the page prefab.
            yield return new WaitUntil(() => { return(listPages != null); });
            // Cleared so that Update leaves the old controller alone while the pages are rebuilt.
            flickCtl = null;
            // Scrolling resets to the first page's resting position.
            listParent.localPosition = listPos;

            this.unitIds = unitIds;

            // テーブルを作りなおし
            int len = unitIds.Length;
            unitIdTable = new ulong[len][];
            for(int i = 0; i < len; ++i) {
                unitIdTable[i] = new ulong[1];
                unitIdTable[i][0] = unitIds[i];
            }

            // ページを作りなおし。その前に不要な古いページは消す
            len = listPages.Count;
            if(len > 0) {
                for(int i = 1; i < len; ++i) {
                    // Starts from index 1: the first page object is kept and reused, and the rest
                    // are destroyed.
                    Destroy(listPages[i].gameObject);
                }
                listPages.RemoveRange(1, len - 1);
                listPages[0].SetActive(true);
            }
            // Takes the ceiling of the row count over ten: 23 ids give 2 + 1 = 3 pages, 20 give 2,
            // and 0 give 0.
            int pages = unitIdTable.Length / 10 + (unitIdTable.Length % 10 > 0 ? 1 : 0);
            // Starts at the current count so the kept first page is not duplicated. Each new page
            // sits one PAGE_WIDTH further to the right.
            for(int i = listPages.Count; i < pages; ++i) {
                GameObject obj = Instantiate(listRes.GetAsset<GameObject>(), listParent, false);
                obj.transform.localPosition = new Vector3((float)i * PageBase.PAGE_WIDTH, 0, 0);
                CharacterListPanel ctl = obj.GetComponent<CharacterListPanel>();
                listPages.Add(ctl);
            }
            // Counts the pages that exist. When the list is empty but the first page was kept,
            // this is 1, and that page gets zero rows.
            maxpages = listPages.Count;
            for(int i = 0; i < maxpages; ++i) {
                int n2 = i * 10;
                int n3 = 10;
                // The last page gets the remainder: with 23 rows, page 2 starts at row 20 and
                // takes 3.
                if(n2 + n3 > unitIdTable.Length) {
                    n3 = unitIdTable.Length - n2;
                }
                ulong[][] ids = new ulong[n3][];
                Array.Copy(unitIdTable, n2, ids, 0, n3);
                listPages[i].Setup(chrSelect, this, ids, "CharacterSelectIcon");
            }
            // The controller adds a pointer-down trigger to every page, so a press on any page can
            // begin a flick.
            flickCtl = new FlickCtl(Engine.UiCamera, pages, listPages);
            page = 0;

            // Leaves only the current page active; Update shows a neighbouring page while it is
            // dragged into view.
            if(page >= 0) {
                for(int i = 0; i < maxpages; ++i) {
                    listPages[i].SetActive(false);
                }
                listPages[page].SetActive(true);
            }
            setArrowButton();
            // いったん強制選択解除
            currentId = 0;
        }

        public void ResetTags() {
            if(listPages != null) {
                // Skips the call when no pages exist, such as after Close has emptied the list.
                if(page < maxpages) {
                    listPages[page].ResetTags();
                }
            }
        }

        /// <summary>
        /// 矢印ボタンの表示制御
        /// </summary>
        private void setArrowButton() {
            // The left arrow appears only when there is a previous page and the right arrow only
            // when there is a next one, so with one page both are hidden.
            chrSelect.arrowButton[0].gameObject.SetActive(page > 0);
            chrSelect.arrowButton[1].gameObject.SetActive(page < maxpages - 1);
        }

        public void Open(ulong[] unitIds) {
            if(chrSelect != null) {
                // Reuses the stored CharacterSelect; nothing happens if no Setup has stored one
                // yet.
                base.StartCoroutine(Setup(chrSelect, unitIds));
            }
        }
        public void Close() {
            // Dropping the controller makes Update skip scrolling; Setup has to run again to
            // rebuild the pages.
            flickCtl = null;
            chrFolder.Close();
            chrFolder.gameObject.SetActive(false);
            for(int i = 0; i < maxpages; ++i) {
                Destroy(listPages[i].gameObject);
            }
            listPages.Clear();
            maxpages = 0;
        }

        private void Update() {
            // ダイアログが表示されていたら、何もさせない
            if(AppClient.Instance.IsDialogActive) {
                return;
            }
            // While an icon is being dragged or the detail window is open, any flick in progress
            // is cancelled instead of advanced.
            if(chrSelect.dragIcon != null || chrSelect.IsOpenDetailWindow) {
                flickCtl.Cancel();
            }
            else if(flickCtl != null) {
                if(flickCtl.Update()) {
                    // The controller returns true only on frames when the offset changed, so the
                    // list moves only then.
                    listParent.localPosition = listPos + flickCtl.Offset;
                    // When the controller reports a new page, that page is shown, the arrows are
                    // refreshed and the selection is cleared.
                    if(page != flickCtl.CurrentPage) {
                        page = flickCtl.CurrentPage;
                        listPages[page].SetActive(true);
                        setArrowButton();
                        HomeScene.PlaySound(SoundId.SE_0090_SlideUI);
                        currentId = 0;
                    }
                    else {
                        for(int i = 0; i < maxpages; ++i) {
                            bool visible;
                            if(i == page) {
                                visible = true;
                            }
                            else if(i == page - 1 && flickCtl.CurrentXOdd > 0) {
                                visible = true;
                            }
                            else if(i == page + 1 && flickCtl.CurrentXOdd < 0) {
                                visible = true;
                            }
                            else {
                                visible = false;
                            }
                            if(visible) {
                                listPages[i].SetActive(true);
                            }
                            else {
                                listPages[i].SetActive(false);
                            }
                        }
                    }

                    // 移動中なら、長押しを解除
                    if(chrSelect != null) {
                        // Any movement cancels a pending long press.
                        longPressWait = 0;
                        longPressId = 0;
                    }
                }
                else {
                    // 長押しチェック
                    if(chrSelect != null && longPressId > 0 && longPressWait > 0) {
                        // The timer runs only on frames with no movement, so holding still for 0.5
                        // seconds opens the window.
                        longPressWait -= Time.deltaTime;
                        if(longPressWait <= 0) {
                            // 詳細情報ウィンドウを開く
                            chrSelect.OpenDetailWindow(longPressId);

                            // 長押しタイマーを解除
                            longPressWait = 0;
                            longPressId = 0;
                        }
                    }
                }
                // Exposed so that other code can refuse actions while the list is being dragged.
                PageMoving = flickCtl.IsMoved;
            }
        }

        /// <summary>
        /// 矢印ボタンのタッチ情報受理
        /// </summary>
        public void OnClickedArrow(int n) {
            switch(n) {
                case 0: {
                    // Arrow 0 goes back a page and arrow 1 goes forward. The controller animates
                    // the move, and Update then syncs the list position.
                    if(page > 0) {
                        --page;
                        flickCtl.ChangeCurrentPage(page);
                        setArrowButton();
                        HomeScene.PlaySound(SoundId.SE_0090_SlideUI);
                    }
                    break;
                }
                case 1: {
                    if(page < maxpages - 1) {
                        ++page;
                        flickCtl.ChangeCurrentPage(page);
                        setArrowButton();
                        HomeScene.PlaySound(SoundId.SE_0090_SlideUI);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// キャラクターアイコン受理
        /// </summary>
        public void OnPointerDown(BaseEventData eventData, ulong id, bool isFolder) {
            // ダイアログが表示されていたら、何もさせない
            if(AppClient.Instance.IsDialogActive) {
                return;
            }
            // Presses on folders start neither a flick nor a long press.
            if(isFolder) {
                return;
            }
            // Starts a flick here as well as through the page triggers, then arms the long-press
            // timer for this id.
            flickCtl.OnPointerDown(eventData);
            if(chrSelect != null) {
                longPressWait = LONG_PRESS_TIME;
                longPressId = id;
            }
        }

        /// <summary>
        /// 指を離した
        /// </summary>
        public void OnPointerUp(BaseEventData eventData) {
            if(chrSelect != null) {
                // Releasing cancels the long press; the flick itself ends in FlickCtl.Update once
                // no touch remains.
                longPressWait = 0;
                longPressId = 0;
            }
        }

        /// <summary>
        /// キャラ選択
        /// </summary>
        public void SetSelected(ulong unit_id) {
            // ダイアログが表示されていたら、何もさせない
            if(AppClient.Instance.IsDialogActive) {
                return;
            }
            // A tap that ends a drag is not treated as a selection.
            if(flickCtl == null || flickCtl.IsMoved) {
                return;
            }
            if(chrSelect != null) {
                // ペアリングの画面では、ペアリングできるかどうかをチェック
                if(chrSelect.CheckPairingOk(unit_id)) {
                    selected = Array.FindIndex(unitIds, (c) => { return(c == unit_id); });
                    if(selected >= 0) {
                        // 選択したキャラをプレビュー表示
                        listPages[page].SetSelected(unit_id);
                        currentId = unit_id;
                        // ステータスが変わる
                        if(chrSelect != null) {
                            chrSelect.Change();
                        }
                    }
                }
                // スワップの場合には、スロットが埋まっているか確認
                else if(chrSelect.TrySwap(unit_id)) {
                    listPages[page].SetSelected(unit_id);
                    currentId = unit_id;
                }
            }
        }

        /// <summary>
        /// フォルダ表示
        /// </summary>
        public void OpenFolder(ulong unit_id) {
            if(flickCtl == null || flickCtl.IsMoved) {
                return;
            }
            // フォルダを開く時はキャラクター選択は解除
            SetSelected(0);
            // フォルダを開く
            int n = Array.FindIndex(unitIds, (c) => { return(c == unit_id); });
            // The folder receives the one-id row of the tapped unit.
            chrFolder.gameObject.SetActive(true);
            chrFolder.Open(chrSelect, unitIdTable[n]);
        }

        public void OnEndDrag() {
            
        }
    }
}
