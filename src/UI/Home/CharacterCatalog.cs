/*
 * Builds a scrollable catalog of character icons, grouped into labeled sections by one of four
 * sort modes, and slides a character detail page in and out over it. Start collects every unit
 * with nonzero rarity, then sortAndLoadIcons sorts those ids, splits them into up to six groups,
 * relabels the group headers through setText and spawns one icon per id, each running its own
 * Setup coroutine. The sort button cycles the mode and rebuilds the icons, and the chosen mode is
 * written back to the app options when the page closes. The detail page is loaded asynchronously,
 * placed one page width to the right and revealed by shifting mainRoot left.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;

namespace UI.Home {
public class CharacterCatalog : PageBase {
    /// <summary>
    /// Slide distance for the detail page: the detail is placed at this x inside mainRoot, and
    /// mainRoot moves to minus this value, so the detail ends up where the catalog was.
    /// </summary>
    public static float PAGE_WIDTH { get { return 900.0f; } }

    public Transform root;
    public Transform mainRoot;
    /// <summary>
    /// Header labels, one per group; setText shows the parent object of the first groupSize entries
    /// and hides the rest, so index i labels groupRoot[i].
    /// </summary>
    public TextMeshProUGUI[] groupText;
    /// <summary>
    /// Containers that icons are spawned into; sortAndLoadIcons reads six of them, matching the six
    /// lists returned by group.
    /// </summary>
    public Transform[] groupRoot;
    public GameObject iconPrefab;
    public Button sortButton;
    public TextMeshProUGUI sortButtonText;
    public ScrollRect scrollRect;

    /// <summary>
    /// True from the moment the detail asset starts loading until closeCharacterDetail destroys it,
    /// since loadingCharacterDetail is cleared only after characterDetail is assigned and set up.
    /// </summary>
    public bool IsOpenDetailWindow { get { return loadingCharacterDetail != null || characterDetail != null; } }
    public bool IsOpenUnlockWindow { get { return characterDetail != null && characterDetail.IsUnlockWindow; } }
    public bool IsOpenTicketWindow { get { return characterDetail != null && characterDetail.IsTicketWindow; } }
    public bool IsOpenSubWindow { get { return IsOpenUnlockWindow || IsOpenTicketWindow; } }

    private CharacterDetail characterDetail;
    private ResourceWrapper loadingCharacterDetail;
    /// <summary>
    /// Progress per second of the slide animations, so a slide takes about 1/6 second regardless of
    /// frame rate.
    /// </summary>
    const float DETAIL_IO_SPEED = 6.0f;
    /// <summary>
    /// Ids of all catalog units, filled once in Start; sort works on a copy, so this order is never
    /// changed.
    /// </summary>
    private ulong[] unitIds;
    private List<CharacterIconButton> listIcons;
    private UnitSortId sortType;
    /// <summary>
    /// Handles of the icon Setup coroutines, kept so a new sort can stop them before their icons
    /// are destroyed.
    /// </summary>
    private List<Coroutine> coLoad;
    /// <summary>
    /// Scroll position saved by Push and restored by Pop.
    /// </summary>
    private float verticalNormalizedPosition;


    void Awake(){
        DiscardCache = true;
        verticalNormalizedPosition = 0.0f;
    }
    /// <summary>
    /// Restores the last sort mode, builds the id list and the first set of icons, and only then
    /// hooks the scroll listener and marks the page ready.
    /// </summary>
    IEnumerator Start () {
        // ソートタイプの復元
        sortType = (UnitSortId)AppClient.AppOptions.UnitSort[1];
        // ユニットIDを全部取得する
        var unitArray = ResourceManager.CharacterDatabase.GetUnitData ();
        var unitList = new List<ulong>();
        for (int i = 0; i < unitArray.Length; ++i) {
            // Units with rarity 0 are left out of the catalog and of the catalog count shown in
            // the footer.
            if ((int)unitArray [i].Rarity != 0){
                unitList.Add (unitArray [i].Id);
            }
        }
        unitIds = unitList.ToArray ();
        // The footer shows owned units against catalog size, for example 12 against 80.
        HomeScene.Instance.uiFooter.textUnitNum [0].text = AppClient.GetPlayerUnitAll ().Length.ToString ();
        HomeScene.Instance.uiFooter.textUnitNum [1].text = unitIds.Length.ToString ();
		listIcons = new List<CharacterIconButton> ();
        // coLoad is still null here, so this first build skips the stop-and-wait step and spawns
        // icons in the same frame.
        yield return sortAndLoadIcons (unitIds, sortType);
        // スクロールイベントの登録
        scrollRect.onValueChanged.AddListener (onScrollValueChanged);
        IsReady = true;
        coLoad = new List<Coroutine> ();
    }
    public override void SetActive (bool active) {
        base.SetActive (active);
    }
    public void Push(){
        verticalNormalizedPosition = scrollRect.verticalNormalizedPosition;
    }
    public void Pop(){
        scrollRect.verticalNormalizedPosition = verticalNormalizedPosition;
    }
	void onClickedSort() {
        HomeScene.PlaySound(SoundId.SE_0070_Toggle);
        // Cycles through the four sort modes by integer value, wrapping from 3 back to 0.
        sortType = (UnitSortId)(((int)sortType + 1) % 4);
        StartCoroutine (sortAndLoadIcons (unitIds, sortType));
	}
    public void onScrollValueChanged(Vector2 value){
    }
	/// <summary>
	/// Sets the sort button caption and group headers for the current mode; caption keys are
	/// numbered from 1, so mode value 0 reads key suffix 1.
	/// </summary>
	void setText () {
		const string KEY = "charalist_sortbutton_";

        HomeScene.Instance.uiFooter.textSortButton.text = ResourceManager.TextDatabase.GetCommonText (KEY + ((int)sortType + 1));

        int groupSize = 0;
        switch (sortType) {
        case UnitSortId.Number:
            groupSize = 5;
            for (int i = 0; i < groupSize; ++i) {
                groupText[i].text = ResourceManager.TextDatabase.GetCommonText ("charalist_numbersort_" + (i+1));
            }
            break;
        case UnitSortId.Level:
            groupSize = 2;
            groupText[0].text = ResourceManager.TextDatabase.GetCommonText ("charalist_levelersort_1");
            groupText[1].text = ResourceManager.TextDatabase.GetCommonText ("charalist_unowned");
            break;
        case UnitSortId.Rarity:
            groupSize = 3;
            for (int i = 0; i < groupSize; ++i) {
                groupText[i].text = ResourceManager.TextDatabase.GetCommonText ("charalist_realitysort_" + (i+1));
            }
            break;
        case UnitSortId.SkillLevel:
            groupSize = 6;
            // Headers run from the highest skill level down: i=0 reads charalist_skillsort_5 and
            // i=4 reads charalist_skillsort_1, matching group, which puts skill level 5 in group
            // 0; the sixth header is for unowned units.
            for (int i = 0; i < (groupSize-1); ++i) {
                groupText[i].text = ResourceManager.TextDatabase.GetCommonText ("charalist_skillsort_" + (groupSize-(i + 1)));
            }
            groupText[groupSize-1].text = ResourceManager.TextDatabase.GetCommonText ("charalist_unowned");
            break;
        }
        // Toggles each header's parent so groups beyond groupSize disappear; activeSelf is checked
        // first to avoid redundant SetActive calls.
        for (int i = 0; i < groupText.Length; ++i) {
            if (i < groupSize) {
                if (!groupText[i].transform.parent.gameObject.activeSelf) {
                    groupText[i].transform.parent.gameObject.SetActive (true);
                }
            } else {
                if (groupText[i].transform.parent.gameObject.activeSelf) {
                    groupText[i].transform.parent.gameObject.SetActive (false);
                }
            }
        }
    }
    /// <summary>
    /// Returns a sorted copy; every mode breaks ties by OrderNo ascending, while level, rarity and
    /// skill level sort descending, so level 30 comes before level 12.
    /// </summary>
    ulong[] sort (ulong[] unitIds, UnitSortId type) {
        List<ulong> l = new List<ulong>(unitIds);
        switch (type) {
        case UnitSortId.Number:
            l.Sort((a,b)=>{
                UnitInfo infoA = ResourceManager.CharacterDatabase.GetUnitData (a);
                UnitInfo infoB = ResourceManager.CharacterDatabase.GetUnitData (b);
                ulong orderA = infoA.OrderNo;
                ulong orderB = infoB.OrderNo;
                // Compared explicitly rather than by subtraction because OrderNo is unsigned.
                return orderA == orderB ? 0 : (orderA > orderB ? 1 : -1);
            });
            break;
        case UnitSortId.Level:
            l.Sort((a,b)=>{
            	UnitInfo infoA = ResourceManager.CharacterDatabase.GetUnitData (a);
            	UnitInfo infoB = ResourceManager.CharacterDatabase.GetUnitData (b);
                long levelA = infoA.variant.Level;
                long levelB = infoB.variant.Level;
                if (levelA == levelB) {
                    ulong orderA = infoA.OrderNo;
                    ulong orderB = infoB.OrderNo;
                    return orderA == orderB ? 0 : (orderA > orderB ? 1 : -1);
                } else {
                    return (int)(levelB - levelA);
                }
            });
            break;
        case UnitSortId.Rarity:
            l.Sort((a,b)=>{
            	UnitInfo infoA = ResourceManager.CharacterDatabase.GetUnitData (a);
            	UnitInfo infoB = ResourceManager.CharacterDatabase.GetUnitData (b);
                int colorA = (int)infoA.Rarity;
                int colorB = (int)infoB.Rarity;
                if (colorA == colorB) {
                    ulong orderA = infoA.OrderNo;
                    ulong orderB = infoB.OrderNo;
                    return orderA == orderB ? 0 : (orderA > orderB ? 1 : -1);
                } else {
                    return (int)(colorB - colorA);
                }
            });
            break;
        case UnitSortId.SkillLevel:
            l.Sort((a,b)=>{
            	UnitInfo infoA = ResourceManager.CharacterDatabase.GetUnitData (a);
            	UnitInfo infoB = ResourceManager.CharacterDatabase.GetUnitData (b);
                long levelA = infoA.variant.SkillLevel;
                long levelB = infoB.variant.SkillLevel;
                if (levelA == levelB) {
                    ulong orderA = infoA.OrderNo;
                    ulong orderB = infoB.OrderNo;
                    return orderA == orderB ? 0 : (orderA > orderB ? 1 : -1);
                } else {
                    return (int)(levelB - levelA);
                }
            });
            break;
        }
		return l.ToArray ();
    }
	/// <summary>
	/// Splits the already sorted ids into six lists, keeping the sorted order inside each list; ids
	/// that match no group are dropped.
	/// </summary>
	List<ulong>[] group (ulong[] unitIds, UnitSortId sortType) {
        int unitLen = unitIds.Length;
        const int groupSize = 6;
        List<ulong>[] group = new List<ulong>[groupSize];
        for (int j = 0; j < groupSize; ++j) {
            group [j] = new List<ulong> ();
        }
        switch (sortType) {
        case UnitSortId.Number:
            for (int i = 0; i < unitLen; ++i) {
                // The group index is the id divided by 10000000, minus one: id 20000005 gives 2 -
                // 1 = 1; results outside 0..5 are skipped.
                int idx = (int)(unitIds [i] / 10000000ul) - 1;
                if (0 <= idx && idx < groupSize) {
                    group [idx].Add (unitIds [i]);
                }
            }
            break;
        case UnitSortId.Level:
            for (int i = 0; i < unitLen; ++i) {
                // Owned units go to group 0, unowned ones to group 1.
                if (AppClient.GetPlayerUnit(unitIds [i]) > 0) {
                    group [0].Add (unitIds [i]);
                } else {
                    group [1].Add (unitIds [i]);
                }
            }
            break;
        case UnitSortId.Rarity:
            for (int i = 0; i < unitLen; ++i) {
                var info = ResourceManager.CharacterDatabase.GetUnitData (unitIds [i]);
                // Rarity 3, 4 and 5 give idx 0, 1 and 2, stored reversed so rarity 5 lands in
                // group 0; other rarities are not shown in this mode.
                var idx = (int)info.Rarity - 3; 
                if (0 <= idx && idx < 3) {
                    group [2 - idx].Add (unitIds [i]);
                }
            }
            break;
        case UnitSortId.SkillLevel:
            // 未所持ユニット用にスキルレベルは０がありえるので他の並びに合わせてスキルレベルから１引いたものを配列添字とする。
            for (int i = 0; i < unitLen; ++i) {
                if (AppClient.GetPlayerUnit(unitIds [i]) > 0) {
                    var info = ResourceManager.CharacterDatabase.GetUnitData (unitIds [i]);
                    // Owned skill levels 1 to 5 map to index 0 to 4 and then to groups 4 down to
                    // 0; skill level 0 gives -1 and is skipped.
                    var index = (int)info.variant.SkillLevel - 1; 
                    if (0 <= index && index < (groupSize - 1)) {
                        group [(groupSize - 2) - index].Add (unitIds [i]);
                    }
                } else {
                    // Unowned units always fill the last group, which setText labels as unowned.
                    group [groupSize - 1].Add (unitIds [i]);
                }
            }
            break;
        }
        return group;
    }
	/// <summary>
	/// Rebuilds all icons: sort, group, relabel, stop pending Setup coroutines, destroy the old
	/// icons, then spawn new ones group by group in order.
	/// </summary>
	IEnumerator sortAndLoadIcons (ulong[] unitIds, UnitSortId sortType) {
        var units = sort(unitIds, sortType);
        var group = this.group(units, sortType);
        setText ();
        if (coLoad != null) {
            int len = coLoad.Count;
            for (int i = 0; i < len; ++i) {
                if (coLoad [i] != null) {
                    StopCoroutine (coLoad [i]);
                }
            }
            coLoad.Clear ();
            // Waits one frame after stopping the loaders before the old icons are destroyed.
            yield return null;
        }
        if (listIcons != null) {
            int len = listIcons.Count;
            for (int i = 0; i < len; ++i) {
                Destroy (listIcons [i].gameObject);
            }
            listIcons.Clear ();
        }
        coLoad = new List<Coroutine> ();
        // Running index into listIcons, since icons from all groups share one list.
        int idx = 0;
        for (int i = 0; i < 6; i++) {
            int unitNum = group[i] != null ? group[i].Count : 0;
            for (int j = 0; j < unitNum; ++j) {
                GameObject o = Instantiate (iconPrefab, groupRoot [i], false);
                listIcons.Add(o.GetComponent<CharacterIconButton>());
                // Each icon's Setup runs independently; its handle is stored so a later re-sort
                // can stop it.
                coLoad.Add(StartCoroutine(listIcons[idx].Setup(this, group[i][j], sortType)));
                ++idx;
            }
        }
        yield break;
    }
    /// <summary>
    /// Ignores buttons while a dialog is open. Back closes the innermost layer first: a sub window
    /// of the detail page, then the detail page, then the catalog itself.
    /// </summary>
    public override void OnClicked(HomeScene.ButtonId id) {
        if (EngineSingleton<AppClient>.Instance.IsDialogActive) {
            return;
        }
        switch(id){
        case HomeScene.ButtonId.Back:
            if (characterDetail != null) {
                if(characterDetail.IsUnlockWindow || characterDetail.IsTicketWindow) {
                    characterDetail.OnClickedBack();
                } else {
                    StartCoroutine (closeCharacterDetail ());
                }
            } else {
                StartCoroutine(close());
            }
            break;
        case HomeScene.ButtonId.SortButton:
            onClickedSort ();
            break;
        }
    }
    public void OpenDetailWindow(ulong unit_id){
        // Only starts a new detail when none exists; HomeScene is told at the same time.
        if (characterDetail == null) {
            StartCoroutine (openCharacterDetail (unit_id));
            HomeScene.Instance.OpenCharacterDetail ();
        }
    }
    /// <summary>
    /// Starts the slide alongside the asset load so the animation plays while loading; the detail
    /// is created at x = PAGE_WIDTH inside mainRoot so the slide brings it into view.
    /// </summary>
    private IEnumerator openCharacterDetail (ulong unit_id) {
        StartCoroutine (slideIn ());
        loadingCharacterDetail = ResourceManager.LoadAssetAsync<GameObject> ("CharacterDetail");
        yield return new WaitUntil(() => loadingCharacterDetail.IsDone);
        GameObject obj = Instantiate(loadingCharacterDetail.GetAsset<GameObject>(), mainRoot, false);
        obj.transform.localPosition = new Vector3 (PAGE_WIDTH, 0.0f, 0.0f);
        characterDetail = obj.GetComponent<CharacterDetail> ();

        yield return characterDetail.Setup(this, unit_id);
        // Clearing this only after Setup keeps IsOpenDetailWindow true through the whole load.
        loadingCharacterDetail = null;
    }
    private IEnumerator slideIn () {
        float intr = 0.0f;
        Vector3 pos = mainRoot.localPosition;
        while (intr < 1.0f) {
            intr += DETAIL_IO_SPEED * Time.deltaTime;
            if (intr > 1.0f) {
                intr = 1.0f;
            }
            // Eases out from 0 to -PAGE_WIDTH; at intr 0.5, sin(π/4) ≈ 0.707 gives x ≈ -636.
            pos.x = Mathf.Sin (intr * Mathf.PI / 2.0f) * -PAGE_WIDTH;
            mainRoot.localPosition = pos;
            yield return null;
        }

        // When the tutorial check returns false, waits until the detail exists and opens its help
        // with false.
        if(!AppClient.SpotTutorial.CheckCharacterDetail()) {
            yield return new WaitUntil (() => characterDetail != null);
            characterDetail.onClickedHelp (false);
        }
    }
    private IEnumerator closeCharacterDetail() {
        // Destroys the detail only after the slide back finishes, so it stays visible during the
        // animation.
        yield return slideOut ();
        Destroy (characterDetail.gameObject);
        characterDetail = null;
    }
    private IEnumerator slideOut () {
        float intr = 0.0f;
        Vector3 pos = mainRoot.localPosition;
        while (intr < 1.0f) {
            intr += DETAIL_IO_SPEED * Time.deltaTime;
            if (intr > 1.0f) {
                intr = 1.0f;
            }
            // Mirror of slideIn, running from -PAGE_WIDTH back to 0; at intr 0.5, x ≈ -900 + 636 =
            // -264.
            pos.x = -PAGE_WIDTH + Mathf.Sin (intr * Mathf.PI / 2.0f) * PAGE_WIDTH;
            mainRoot.localPosition = pos;
            yield return null;
        }
    }
    private IEnumerator close() {
        // Returns selection to the previous page and saves the sort mode only when it differs from
        // the stored one, avoiding a needless options write.
        Selected = Previous;
        if(((int)sortType) != AppClient.AppOptions.UnitSort[1]){
            AppClient.AppOptions.UnitSort[1] = (int)sortType;
            AppClient.SaveOptions();
        }
        yield break;
    }
}
}
