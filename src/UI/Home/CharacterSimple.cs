/*
 * One leader or sub slot on the character select page, showing the unit's icon, level, power,
 * skill, name and voice tag, with detail and level-unlock buttons. Setup or SetIcon sets Id and
 * unitInfo, which the display methods read. Drops are detected by polling in Update: while the
 * page's dragIcon sits inside this slot's world rectangle it is remembered, and once the page's
 * dragIcon becomes null the remembered icon is applied. Applying a drop swaps the slots, places
 * the unit, or changes nothing. Swap exchanges icons through a temporary copy and animates both
 * icons crossing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

namespace UI.Home {
    public class CharacterSimple : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {
        private CharacterSelect	chrSelect;

        // Unit icon data
        public Transform	iconRoot;

        // Unit status data
        public TextMeshProUGUI	levelText;
        public TextMeshProUGUI	powerText;
        public TextMeshProUGUI	skillLevel;
        public TextMeshProUGUI	skillDesc;
        public GameObject		frame;
        public GameObject		xmark;
        public TextMeshProUGUI	nameText;

        // Voice available flag
        public GameObject voiceTag;

        // Level lock
        public Button		detailButton;
        public Button		unlockButton;
        public CharacterSkillIcon skillIcon;
        public TextMeshProUGUI	skillStyleText;
        public Image			skillStyleImage;
        public Sprite[]			skillStyleSprite;
        /// <summary>
        /// Indexed by the unit's skill style id, the same index used for skillStyleSprite; only ids
        /// 0 and 1 have entries.
        /// </summary>
        private static string[]	skillStyleNames = { "Normalskill", "Boostskill" };

        // Data storage for access
        public ulong		Id {
            get; private set; }
        private UnitInfo	unitInfo;

        // Chr icon for access
        private CharacterIcon	chrIcon;

        // Unlock window for access
        private UnlockWindow unlockWindow;

        /// <summary>
        /// True while an unlock window exists; the page routes Back here through OnClickedBack.
        /// After Destroy, Unity's overloaded null check makes this false.
        /// </summary>
        public bool IsUnlockWindow {
            get {
                return unlockWindow != null;
            }
        }

        // For drag management
        private Vector2		tl;
        private Vector2		br;
        private Rect		worldRect;
        private CharacterIcon dragIcon;

        private const float DIALOG_OZ = -20f;

        private void Start() {
            // Treats the transform position as the centre and offsets by half the rect. For
            // example, centre (500,300) with size 200×100 gives (400,350) and (600,250) before
            // conversion through the UI camera.
            RectTransform trans = (RectTransform)this.transform;
            Vector3 pos = trans.position;
            pos.x -= trans.rect.width / 2;
            pos.y += trans.rect.height / 2;
            tl = Engine.UiCamera.ScreenToWorldPoint(pos);
            pos.x += trans.rect.width;
            pos.y -= trans.rect.height;
            br = Engine.UiCamera.ScreenToWorldPoint(pos);
        }

        /// <summary>
        /// chrSelect is kept from the first call only. The icon is discarded and a fresh
        /// CharacterIconM instance is made on every call.
        /// </summary>
        public IEnumerator Setup(CharacterSelect _chrSelect, ulong unitId, bool frame = false) {

            if (chrSelect == null) {
                chrSelect = _chrSelect;
            }
            if (Id != unitId) {
                Id = unitId;

                // Need to delete when the id is different
                if (chrIcon != null) {
                    Destroy(chrIcon.gameObject);
                    chrIcon = null;
                }
            }

            unitInfo = ResourceManager.CharacterDatabase.GetUnitData(Id);

            // Waits until iconRoot is assigned before any icon is built under it.
            yield return new WaitUntil (() => { return iconRoot != null; });

            SetSkillIcon();

            if (chrIcon != null) {
                Destroy(chrIcon.gameObject);
                chrIcon = null;
            }
            GameObject iconObj  = HomeScene.Instance.GetCharacterIconObj("CharacterIconM");
            GameObject iconSelf = GameObject.Instantiate(iconObj, iconRoot, false);
            chrIcon = iconSelf.GetComponent<CharacterIcon>();
            yield return chrIcon.Setup(chrSelect, this, unitId);
            chrIcon.ActivateLevelText(false);
            SetFrame(frame);

            // Removing listeners first keeps repeated Setup calls from stacking duplicate
            // handlers.
            detailButton.onClick.RemoveAllListeners();
            detailButton.onClick.AddListener(() => {
                openDetailWindow();
            });
            // Shown when the unit is at its level cap and that cap is below the final maximum. For
            // example, level 40 with cap 40 and final 80 is shown, while cap 80 is hidden.
            unlockButton.gameObject.SetActive(unitInfo.variant.Level >= unitInfo.variant.MaxLevel && unitInfo.variant.MaxLevel < ResourceManager.CharacterDatabase.GetCharacterFinalMaxLevel());
            unlockButton.onClick.RemoveAllListeners();
            unlockButton.onClick.AddListener(() => {
                onClickedUnlock();
            });
        }

        /// <summary>
        /// Takes the unit from another icon. chrIcon must already exist, so Setup has to have run.
        /// </summary>
        public void SetIcon(CharacterIcon icon) {
            Id = icon.Id;
            unitInfo = ResourceManager.CharacterDatabase.GetUnitData(Id);
            chrIcon.SetIcon(icon);
            SetSkillIcon();
        }

        public void SetSkillIcon() {
            if (skillStyleText != null) {
                // The skill style id is used directly as an index into both arrays.
                int skillStyle = (int)unitInfo.SkillSet.SkillStyleId;
                skillStyleText.text = ResourceManager.TextDatabase.GetCommonText(skillStyleNames[skillStyle]);
                skillStyleImage.sprite = skillStyleSprite[skillStyle];
            }

            StartCoroutine(skillIcon.Setup(Id, 0));
        }

        public void SetText(UnitInfo unitInfo) {
            // "N0" gives no decimals and culture group separators, for example 12345 becomes
            // "12,345" in an English culture.
            levelText.text = unitInfo.variant.Level.ToString("N0");
            powerText.text = unitInfo.AttackPower.ToString("N0");
            skillLevel.text  = unitInfo.variant.SkillLevel.ToString("N0");
            skillDesc.text   = unitInfo.SkillDesc;
            if (nameText != null) {
                nameText.text = unitInfo.CharacterName;
                nameText.transform.parent.gameObject.SetActive(true);
            }

            if (voiceTag != null) {
                voiceTag.SetActive(unitInfo.HasVoice);
            }
        }

        public void ActivateXMark(bool active) {
            if (xmark != null) {
                xmark.SetActive(active);
            }
        }

        public void ResetTags() {
            // Re-reads the unit from the database, so changes such as an unlock show up here.
            UnitInfo info = ResourceManager.CharacterDatabase.GetUnitData(Id);
            SetText(info);

            unlockButton.gameObject.SetActive(info.variant.Level >= info.variant.MaxLevel && info.variant.MaxLevel < ResourceManager.CharacterDatabase.GetCharacterFinalMaxLevel());
        }

        private void Update() {
            // Drop detection pauses while a dialog is shown.
            if (AppClient.Instance.IsDialogActive) {
                return;
            }

            if (chrSelect != null && chrSelect.dragIcon != null) {
                Vector3 pos = Engine.UiCamera.ScreenToWorldPoint (chrSelect.dragIcon.transform.position);
                // Inside test against the corners from Start; y grows upward, so tl.y is the top.
                bool drag = (pos.x >= tl.x && pos.x <= br.x && pos.y >= br.y && pos.y <= tl.y);
                if (drag) {
                    // Pointer in rect
                    if (dragIcon != chrSelect.dragIcon) {
                        dragIcon = chrSelect.dragIcon;
                    }
                } else {
                    // Pointer out of rect
                    if (dragIcon != null) {
                        dragIcon = null;
                    }
                }
            }
            else if (dragIcon != null) {
                // Dropping the other slot's icon swaps the slots. A list icon is placed if the
                // pairing is allowed, otherwise swapped if it matches the other slot's unit, and
                // otherwise ignored.
                if (IsLeader && dragIcon.IsSub) {
                    Swap(chrSelect.Sub);
                } else if (IsSub && dragIcon.IsLeader) {
                    Swap(chrSelect.Leader);
                } else if (chrSelect.CheckPairingOk(dragIcon.Id, this)) {
                    SetIcon(dragIcon);
                    chrSelect.SetCurrent (this);
                    chrSelect.SetSelected(dragIcon.Id);
                } else if (chrSelect.TrySwap(dragIcon.Id, this)) {
                    SetIcon(dragIcon);
                    chrSelect.SetCurrent (this);
                    chrSelect.SetSelected(dragIcon.Id);
                }

                // Cleared so each drop is applied only once.
                dragIcon = null;
            }
        }

        public bool IsLeader {
            get {
                return chrSelect.IsLeader(this);
            }
        }
        public bool IsSub {
            get {
                return chrSelect.IsSub(this);
            }
        }

        public void Swap(CharacterSimple chrSwap) {
            HomeScene.PlaySound(SoundId.SE_0080_Swap);
            // A copy of the other icon keeps its unit after chrSwap is overwritten, so it can be
            // written into this slot; the copy is destroyed afterwards.
            CharacterIcon tmpIcon = Instantiate(chrSwap.chrIcon) as CharacterIcon;
            chrSwap.SetIcon(chrIcon);
            SetIcon(tmpIcon);
            Destroy(tmpIcon.gameObject);

            chrSelect.SetCurrent(this);
            chrSelect.ResetTags();

            swapmove();
        }

        private void swapmove() {
            // Positions are read after the icons are exchanged. Each icon is animated from the
            // other's position to its own, so the two appear to cross.
            CharacterIcon Leader = chrSelect.Leader.chrIcon;
            CharacterIcon Sub = chrSelect.Sub.chrIcon;
            Vector3 toL = Leader.transform.position;
            Vector3 toS = Sub.transform.position;

            StartCoroutine(Leader.swapmove(toS, toL));
            StartCoroutine(Sub.swapmove(toL, toS));
        }

        private void openDetailWindow() {
            if (AppClient.Instance.IsDialogActive) {
                return;
            }
            HomeScene.PlaySound (SoundId.SE_0010_OK);
            chrSelect.OpenDetailWindow(chrIcon.Id);
        }

        private void onClickedUnlock() {
            if (HomeScene.TransitionCtl.IsFadeActive) {
                return;
            }
            HomeScene.PlaySound(SoundId.SE_0010_OK);

            StartCoroutine(unlockMaxLevel());
        }

        /// <summary>
        /// Opens the unlock window under the page and waits until its result leaves Wait. Whatever
        /// the result, it then destroys the window and refreshes every tag on the page.
        /// </summary>
        private IEnumerator unlockMaxLevel() {
            UnitInfo info = ResourceManager.CharacterDatabase.GetUnitData(Id);
            CharacterExp exp = ResourceManager.CharacterDatabase.GetCharacterExpDataByLevel(info.variant.MaxLevel);
            int coin = (int)exp.Coin;

            ResourceWrapper res = ResourceManager.LoadAssetAsync<GameObject>("UnitUnLockWindow");
            yield return new WaitUntil(() => { return res.IsDone; });

            GameObject obj = Instantiate(res.GetAsset<GameObject>(), chrSelect.transform, false) as GameObject;
            unlockWindow = obj.GetComponent<UnlockWindow>();
            unlockWindow.Setup(Id, chrSelect.transform);
            yield return new WaitUntil(() => { return unlockWindow.Result != UnlockWindow.ResultType.Wait; });

            Destroy(obj, 0.0f);

            chrSelect.ResetTags();
        }
    
        public void OnClickedBack() {
            if (unlockWindow != null) {
                unlockWindow.OnClickedBack();
            }
        }

        /// <summary>
        /// Empty handlers; the drag itself is tracked through the page's dragIcon in Update.
        /// </summary>
        public void OnBeginDrag(PointerEventData pointerEventData) {}
        public void OnDrag     (PointerEventData pointerEventData) {}
        public void OnEndDrag  (PointerEventData pointerEventData) {}

        public void OnPointerClick(BaseEventData eventData) {
            if (AppClient.Instance.IsDialogActive) {
                return;
            }

            // Disable false reaction at drop time
            if (chrSelect.dragIcon == null) {
                HomeScene.PlaySound (SoundId.SE_0010_OK);
                chrSelect.SetCurrent(this);
            }
        }

        public void SetFrame(bool activate) {
            if (frame != null) {
                frame.SetActive(activate);
            }
        }
    }
}
