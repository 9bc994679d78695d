/*
 * Runs the home-screen page where the player chooses a leader and a sub character from their owned
 * units. Two CharacterSimple slots (index 0 leader, index 1 sub) share one Current slot with a
 * unit table and folder. Change, or a drop handled by a slot, writes the chosen unit into Current,
 * or swaps the two slots when that unit is already in the other one. The pair is written to player
 * data and the server by the Setup button, while the sort order is stored to options on close. A
 * detail page is loaded as an asset, slides in from the right and is destroyed on Back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI.Home {

    public class CharacterSelect : PageBase {

        /// <summary>
        /// Horizontal distance mainRoot slides when a detail page opens. The detail instance is
        /// placed at this x so that moving mainRoot to -PAGE_WIDTH brings it into view.
        /// </summary>
        public static float PAGE_WIDTH {
            get {return 900.0f; }
        }

        public Transform			root;
        public Transform			mainRoot;
        public Transform			bondsRoot;
        public CharacterSimple[]	chrSimple;
        public CharacterTable		chrTable;
        public CharacterFolder		chrFolder;

        // Leader skill data
        public GameObject			leaderSkillObj;
        public Animator				leaderSkillFrame;
        public TextMeshProUGUI		leaderSkillText;

        // Bonds gauge data
        public TextMeshProUGUI		bondsText;
        public Image				bondsGauge;

        /// <summary>
        /// Non-null while a detail page exists; set once its Setup finishes and cleared after it
        /// slides out.
        /// </summary>
        private CharacterDetail		characterDetail;
        /// <summary>
        /// Non-null only from the start of the asset load until the detail's Setup completes; with
        /// characterDetail it makes up IsOpenDetailWindow.
        /// </summary>
        private ResourceWrapper		loadingCharacterDetail;
        /// <summary>
        /// Slide progress per second, so 6 finishes a slide in about 1/6 s, roughly ten frames at
        /// 60 fps.
        /// </summary>
        private const float			DETAIL_IO_SPEED = 6.0f;

        /// <summary>
        /// Icon currently being dragged, or null. Slots poll it in their Update to detect drops;
        /// OpenDetailWindow and slot clicks are ignored while it is set.
        /// </summary>
        public CharacterIcon dragIcon {
            get; set; }

        private enum ButtonId {
            Back = 0,
            Setup,
            CharDetail,
            Plus,
        }

        public ButtonEx[]	arrowButton;
        private string[]	buttonNames = { "BackButton", "SetUPButton", "CharaDetailButton", "PlusButton" };

        private UnitSortId sortType;
        public Button	 	sortButton;
        public TextMeshProUGUI sortButtonText;

        // Use this for initialization
        IEnumerator Start() {
            // Restores the sort type from the first stored option; close writes it back if it
            // changed.
            sortType = (UnitSortId)AppClient.AppOptions.UnitSort[0];

            // The three setups run in parallel and are then awaited in turn, so the page waits for
            // the slowest before SetCurrent reads the slots.
            List<Coroutine> coLoad = new List<Coroutine>();

            coLoad.Add(StartCoroutine(chrSimple[0].Setup(this, ResourceManager.PlayerData.LeaderCharaID, false)));
            coLoad.Add(StartCoroutine(chrSimple[1].Setup(this, ResourceManager.PlayerData.SubCharaID, false)));
            coLoad.Add(StartCoroutine(chrTable.Setup(this, sort(AppClient.GetPlayerUnitAll(), sortType))));

            int len = coLoad.Count;
            for (int i = 0; i < len; i++) {
                yield return coLoad[i];
            }

            // Current is still null here, so SetCurrent takes its full path: framing the leader,
            // showing its skill and resetting list selection.
            SetCurrent(Leader);

            // A long press on each arrow forwards its index, 0 or 1, to the table.
            arrowButton[0].onLongPress.AddListener(() => {
                onClickedArrow(0);
            });
            arrowButton[1].onLongPress.AddListener(() => {
                onClickedArrow(1);
            });

            if (sortButton != null) {
                sortButton.gameObject.SetActive(true);
                sortButton.onClick.AddListener(() => {
                    onClickedSort();
                });
                // The text key uses the 1-based sort index; for example sort value 2 gives
                // "charalist_sortbutton_3".
                sortButtonText.text = ResourceManager.TextDatabase.GetCommonText("charalist_sortbutton_" + ((int)sortType + 1).ToString());
            }

            // Until this is set, OnEnable skips its refresh, because the slots have not been set
            // up yet.
            IsReady = true;
        }

        public override void SetActive(bool active) {
            base.SetActive(active);

            if (chrTable != null) {
                if (active) {
                    // Reopening re-reads the full unit list, so the table reflects current
                    // ownership in the chosen order.
                    chrTable.Open(sort(AppClient.GetPlayerUnitAll(), sortType));

                } else {
                    chrTable.Close();
                }
            }

            if (active) {
                StartCoroutine(savePrevious());
            }
        }

        private IEnumerator savePrevious() {
            // Reads Previous one frame after activation rather than during SetActive.
            yield return null;

            // Coming back from the catalog keeps the page stored earlier, so Setup and close
            // return to the page that opened character select instead of the catalog.
            if (Previous != PageId.CharacterCatalog) {
                previous = Previous;
            }
        }
        public PageId previous {
            get; set; }

        protected override void OnEnable() {
            base.OnEnable();

            if (IsReady) {
                SetCurrent(Leader);
                // If player data changed while the page was hidden, the slot is rebuilt. The
                // leader is framed because Current was just set to it.
                if (Leader.Id != ResourceManager.PlayerData.LeaderCharaID) {
                    StartCoroutine(chrSimple[0].Setup(this, ResourceManager.PlayerData.LeaderCharaID, true));
                    SetLeaderSkillInfo(Leader);
                }
                if (Sub.Id != ResourceManager.PlayerData.SubCharaID) {
                    StartCoroutine(chrSimple[1].Setup(this, ResourceManager.PlayerData.SubCharaID, false));
                }
                ResetTags();
            }
        }

        public CharacterSimple Current {
            get; private set; }

        public CharacterSimple Leader {
            get {
                return chrSimple[0]; }
        }

        public CharacterSimple Sub {
            get {
                return chrSimple[1]; }
        }

        public bool IsLeader(CharacterSimple chr) {
            return chr == Leader;
        }

        public bool IsSub(CharacterSimple chr) {
            return chr == Sub;
        }

        private void onClickedArrow(int n) {
            if (chrTable != null) {
                chrTable.OnClickedArrow(n);
            }
        }

        private void onClickedSort() {
            if (chrTable != null) {
                HomeScene.PlaySound(SoundId.SE_0070_Toggle);

                // Cycles through four sort types, for example 3 wraps to 0.
                sortType = (UnitSortId)(((int)sortType + 1) % 4);

                if (sortButton != null) {
                    sortButtonText.text = ResourceManager.TextDatabase.GetCommonText("charalist_sortbutton_" + ((int)sortType + 1).ToString());
                }

                // The table is closed and rebuilt with ids sorted by the new type.
                chrTable.Close();
                StartCoroutine(chrTable.Setup(this, sort(AppClient.GetPlayerUnitAll(), sortType)));
            }
        }

        /// <summary>
        /// Returns a new array and leaves the input order untouched. Number keeps the input order.
        /// The other types sort by their key descending, with ties broken by OrderNo ascending. For
        /// example, levels 30 (order 5), 50 (order 2) and 30 (order 1) become 50/2, 30/1, 30/5.
        /// </summary>
        private ulong[] sort(ulong[] unitIds, UnitSortId type) {

            List<ulong> result = new List<ulong>(unitIds);

            switch (type) {
              case UnitSortId.Number:
                // No processing
                break;

              case UnitSortId.Level:
                result.Sort((a, b) => {
                    UnitInfo info1 = ResourceManager.CharacterDatabase.GetUnitData(a);
                    UnitInfo info2 = ResourceManager.CharacterDatabase.GetUnitData(b);

                    int level1 = info1.variant.Level;
                    int level2 = info2.variant.Level;

                    // Sort in descending order (acquisition order if the same Level)

                    if (level1 == level2) {
                        ulong order1 = info1.OrderNo;
                        ulong order2 = info2.OrderNo;
                        // The tie-break compares with explicit branches rather than subtraction
                        // because OrderNo is unsigned.
                        return (order1 == order2) ? 0 : (order1 > order2) ? 1 : -1;
                    }

                    // Positive when b has the higher level, which puts b first and so gives
                    // descending order.
                    return level2 - level1;
                });

                break;

              case UnitSortId.Rarity:
                result.Sort((a, b) => {
                    UnitInfo info1 = ResourceManager.CharacterDatabase.GetUnitData(a);
                    UnitInfo info2 = ResourceManager.CharacterDatabase.GetUnitData(b);

                    int rarity1 = (int)info1.Rarity;
                    int rarity2 = (int)info2.Rarity;

                    // Sort in descending order (acquisition order if the same Rarity)

                    if (rarity1 == rarity2) {
                        ulong order1 = info1.OrderNo;
                        ulong order2 = info2.OrderNo;
                        return (order1 == order2) ? 0 : (order1 > order2) ? 1 : -1;
                    }

                    return rarity2 - rarity1;
                });

                break;

              case UnitSortId.SkillLevel:
                result.Sort((a, b) => {
                    UnitInfo info1 = ResourceManager.CharacterDatabase.GetUnitData(a);
                    UnitInfo info2 = ResourceManager.CharacterDatabase.GetUnitData(b);

                    int level1 = info1.variant.SkillLevel;
                    int level2 = info2.variant.SkillLevel;

                    // Sort in descending order (acquisition order if the same SkillLevel)

                    if (level1 == level2) {
                        ulong order1 = info1.OrderNo;
                        ulong order2 = info2.OrderNo;
                        return (order1 == order2) ? 0 : (order1 > order2) ? 1 : -1;
                    }

                    return level2 - level1;
                });

                break;
            }

            return result.ToArray();
        }

        public override void OnClicked(HomeScene.ButtonId id) {
            // Every button is ignored while a dialog is shown or a fade is running.
            if (AppClient.Instance.IsDialogActive || HomeScene.TransitionCtl.IsFadeActive) {
                return;
            }

            switch (id) {
              case HomeScene.ButtonId.Back:
                // Back closes the innermost layer first: leader unlock window, sub unlock window,
                // detail sub-window, detail page, folder, and only then the page itself.
                if (chrSimple[0].IsUnlockWindow) {
                    chrSimple[0].OnClickedBack();

                } else if (chrSimple[1].IsUnlockWindow) {
                    chrSimple[1].OnClickedBack();

                } else if (characterDetail != null) {
                    if (characterDetail.IsUnlockWindow || characterDetail.IsTicketWindow) {
                        characterDetail.OnClickedBack();
                    } else {
                        StartCoroutine(closeCharacterDetail());
                    }
                } else if (chrFolder.gameObject.activeSelf == true) {
                    chrFolder.Close();
                    chrFolder.gameObject.SetActive(false);
                } else {
                    StartCoroutine(close());
                }
                break;

              case HomeScene.ButtonId.Setup:
                // Sends the pair to the server and updates local player data and the home scene's
                // team. The server save continues as a coroutine while the page switches back.
                AppClient.LoadPlayerUnitSet(new WebApiManager.U_UnitSet() { leader_unit_id = Leader.Id, sub_unit_id = Sub.Id });
                ResourceManager.PlayerData.SetLeaderCharaID(Leader.Id);
                ResourceManager.PlayerData.SetSubCharaID(Sub.Id);
                HomeScene.Instance.SetTeamLeader(Leader.Id);
                HomeScene.Instance.SetTeamSub(Sub.Id);
                StartCoroutine(saveUnitSet());
                this.Selected = previous;
                break;

              case HomeScene.ButtonId.Plus:
                break;

              case HomeScene.ButtonId.CharaCatalog:
                this.Selected = PageId.CharacterCatalog;
                break;
            }
        }

        /// <summary>
        /// Switching to the other slot moves the frame highlight, refreshes the leader skill and
        /// resets table and folder selection to 0, the value Change treats as nothing selected.
        /// Reselecting the same slot only refreshes the leader skill.
        /// </summary>
        public void SetCurrent(CharacterSimple chr) {

            if (Current != chr) {
                Current = chr;

                // Frame change

                if (Current == Leader) {
                    Sub.SetFrame(false);
                } else if (Current == Sub) {
                    Leader.SetFrame(false);
                }

                Current.SetFrame(true);

                // Leader skill update

                SetLeaderSkillInfo(chr);

                chrTable.SetSelected(0);
                chrFolder.SetSelected(0);
                ResetTags();
            } else {
                // leader skill update only

                SetLeaderSkillInfo(chr);
            }
        }

        public void SetSelected(ulong unit_id) {
            chrTable.SetSelected(unit_id);
            chrFolder.SetSelected(unit_id);
        }

        public void SetLeaderSkillInfo(CharacterSimple chr) {

            // The frame animation follows the current slot only: "select" when the leader slot is
            // current, "normal" for the sub.
            if (leaderSkillFrame != null && chr == Current) {
                leaderSkillFrame.Play(IsLeader(chr) ? "select" : "normal");
            }

            if (leaderSkillText != null) {
                // The description always comes from the leader slot's unit, whichever slot was
                // passed.
                UnitInfo info = ResourceManager.CharacterDatabase.GetUnitData(Leader.Id);
                if (info != null) {
                    leaderSkillText.text = info.LeaderSkillDesc;
                }
            }
        }

        public void OpenDetailWindow(ulong unit_id) {
            // Nothing opens while a drag is in progress or a detail page already exists.
            if (dragIcon == null && characterDetail == null) {
                StartCoroutine(openCharacterDetail(unit_id));
                HomeScene.Instance.OpenCharacterDetail();
            }
        }
        public bool IsOpenDetailWindow {
            get { return loadingCharacterDetail != null || characterDetail != null; }
        }
        /// <summary>
        /// True if any of the three unlock windows (detail, leader slot, sub slot) is open.
        /// </summary>
        public bool IsOpenUnlockWindow {
            get { return (characterDetail != null && characterDetail.IsUnlockWindow) || chrSimple[0].IsUnlockWindow || chrSimple[1].IsUnlockWindow; }
        }
        public bool IsOpenTicketWindow {
            get { return (characterDetail != null && characterDetail.IsTicketWindow); }
        }
        public bool IsOpenSubWindow {
            get { return IsOpenUnlockWindow || IsOpenTicketWindow; }
        }
        public static string HomeAnimName {
            get { return "CharacterSelect2"; }
        }

        private IEnumerator openCharacterDetail(ulong unit_id) {
            StartCoroutine(slideIn());

            // Assigned before the first yield, so IsOpenDetailWindow is already true while the
            // asset loads.
            loadingCharacterDetail = ResourceManager.LoadAssetAsync<GameObject>("CharacterDetail");
            yield return new WaitUntil(() => { return loadingCharacterDetail.IsDone; });

            GameObject obj = Instantiate(loadingCharacterDetail.GetAsset<GameObject>(), mainRoot, false) as GameObject;
            // Placed one page width to the right inside mainRoot, so it lines up with the original
            // view once mainRoot reaches -PAGE_WIDTH.
            obj.transform.localPosition = new Vector3(PAGE_WIDTH, 0f, 0f);
            characterDetail = obj.GetComponent<CharacterDetail>();
            yield return characterDetail.Setup(this, unit_id);

            loadingCharacterDetail = null;
        }

        private IEnumerator slideIn() {
            float intr = 0f;
            Vector3 pos = mainRoot.localPosition;

            while (intr < 1f) {
                intr += DETAIL_IO_SPEED * Time.deltaTime;
                if (intr > 1f) {
                    intr = 1f;
                }
                // Ease-out from 0 to -PAGE_WIDTH. At t = 0.5, sin(π/4) ≈ 0.707 gives x ≈ -636. The
                // x value is set absolutely rather than added to the starting position.
                pos.x = Mathf.Sin(intr * Mathf.PI / 2) * -PAGE_WIDTH;
                mainRoot.localPosition = pos;

                yield return null;
            }

            // The slide can end before the asset has loaded, so the help call waits for the detail
            // instance to exist. It only runs when the tutorial check returns false.
            if (AppClient.SpotTutorial.CheckCharacterDetail() == false) {
                yield return new WaitUntil(() => { return characterDetail != null; });
                characterDetail.onClickedHelp(false);
            }
        }

        private IEnumerator closeCharacterDetail() {
            // Before sliding back, reloads the unit data into whichever slot holds the viewed
            // unit, then refreshes all tags.
            if (characterDetail.Id == Leader.Id) {
                chrSimple[0].SetText(ResourceManager.CharacterDatabase.GetUnitData(Leader.Id));
                chrSimple[0].SetSkillIcon();
            } else if (characterDetail.Id == Sub.Id) {
                chrSimple[1].SetText(ResourceManager.CharacterDatabase.GetUnitData(Sub.Id));
                chrSimple[1].SetSkillIcon();
            }
            ResetTags();


            yield return slideOut();

            // Destroyed only after the slide has finished. Clearing the field lets
            // OpenDetailWindow open a new page.
            Destroy(characterDetail.gameObject);
            characterDetail = null;
        }

        private IEnumerator slideOut() {
            float intr = 0f;
            Vector3 pos = mainRoot.localPosition;

            while (intr < 1f) {
                intr += DETAIL_IO_SPEED * Time.deltaTime;
                if (intr > 1f) {
                    intr = 1f;
                }
                // Mirror of slideIn, easing x from -PAGE_WIDTH back to 0.
                pos.x = -PAGE_WIDTH + Mathf.Sin(intr * Mathf.PI / 2) * PAGE_WIDTH;
                mainRoot.localPosition = pos;

                yield return null;
            }
        }

        public void Change() {
            // Reads the unit from whichever list is visible; an id of 0 means nothing is selected
            // and nothing changes.
            ulong unit_id = chrFolder.gameObject.activeSelf ? chrFolder.CurrentId : chrTable.CurrentId;
            if (unit_id != 0) {
                // An allowed pairing puts the selected icon into Current. Otherwise TrySwap
                // succeeds only if the unit is exactly the other slot's unit; a different unit
                // from the same group leaves both slots as they are.
                if (CheckPairingOk(unit_id)) {
                    CharacterIcon selectIcon = chrFolder.gameObject.activeSelf ? chrFolder.SelectedIcon : chrTable.SelectedIcon;
                    if (selectIcon != null) {
                        HomeScene.PlaySound(SoundId.SE_0080_Swap);
                        Current.SetIcon(selectIcon);
                    }
                } else {
                    TrySwap(unit_id);
                }

                ResetTags();
            }

            SetLeaderSkillInfo(Leader);
        }

        public bool CheckPairingOk(ulong id, CharacterSimple chkSimple = null) {
            if (chkSimple == null) {
                chkSimple = Current;
            }
            // Units with the same id / 10000 quotient may not fill both slots. For example, 10002
            // and 10005 both give 1, so neither can be paired with the other. The result is false
            // when chkSimple is neither slot.
            ulong packId = id / 10000;
            return (IsLeader(chkSimple) && Sub.Id / 10000 != packId) ||
                   (IsSub(chkSimple) && Leader.Id / 10000 != packId);

        }

        public bool CheckPairingNg(ulong id, CharacterSimple chkSimple = null) {
            if (chkSimple == null) {
                chkSimple = Current;
            }

            ulong packId = id / 10000;

            // True when placing id is blocked: chkSimple is neither slot, or the other slot holds
            // a different unit with the same quotient. The other slot holding exactly this id
            // counts as allowed, because that case becomes a swap.
            return !((IsLeader(chkSimple) && (Sub.Id / 10000 != packId || Sub.Id == id))
                || (IsSub(chkSimple) && (Leader.Id / 10000 != packId || Leader.Id == id)));

        }

        public bool TrySwap(ulong id, CharacterSimple chkSimple = null) {
            if (chkSimple == null) {
                chkSimple = Current;
            }
            // Succeeds only when id is the unit in the other slot; it exchanges the two slots and
            // returns true.
            if (chkSimple.IsLeader && Sub.Id == id) {
                chkSimple.Swap(Sub);
                return true;

            } else if (chkSimple.IsSub && Leader.Id == id) {
                chkSimple.Swap(Leader);
                return true;
            }
            return false;
        }

        public void ResetTags() {
            chrTable.ResetTags();
            chrFolder.ResetTags();
            chrSimple[0].ResetTags();
            chrSimple[1].ResetTags();
        }

        private IEnumerator close() {
            // The value -1 means the slots still match the saved pair, so no dialog is shown.
            int closeResult = -1;

            if (Leader.Id != ResourceManager.PlayerData.LeaderCharaID ||
                Sub.Id != ResourceManager.PlayerData.SubCharaID) {

                string text = ResourceManager.TextDatabase.GetCommonText ("CloseCharacterList");
                DialogInfo info = new DialogInfo (text);
                AppClient.Instance.OpenDialog(info);

                yield return new WaitUntil(() => { return !AppClient.Instance.IsDialogActive; });

                // A dialog result of 1 leaves the page without storing the changed pair; any other
                // result gives 0, which keeps the page open.
                closeResult = (AppClient.Instance.DialogResult == 1) ? 1 : 0;
            }

            if (closeResult != 0) {
                if (closeResult < 0) {
                    // Reached only when the ids already equal the saved ones. It writes them
                    // again, saves settings and refreshes the home team.
                    ResourceManager.PlayerData.SetLeaderCharaID(Leader.Id);
                    ResourceManager.PlayerData.SetSubCharaID  (Sub.Id);
                    AppClient.SaveSettings();

                    HomeScene.Instance.SetTeamLeader(Leader.Id);
                    HomeScene.Instance.SetTeamSub(Sub.Id);
                }

                this.Selected = previous;
            }

            // The sort order is saved whatever the dialog outcome.
            if (((int)sortType) != AppClient.AppOptions.UnitSort[0]) {
                AppClient.AppOptions.UnitSort[0] = (int)sortType;
                AppClient.SaveOptions();
            }
        }

        private IEnumerator saveUnitSet() {
            // Sends the leader and sub ids to the server and waits until the request completes.
            WebApiManager.ApiBase webApi = WebApiManager.StartApiUnitSet(Leader.Id, Sub.Id);

            yield return new WaitUntil(() => { return webApi.IsDone; });

            if (webApi.StatusCode != WebApiStatus.OK) {
                yield break;
            }
        }
    }
}
