/*
 * Fills a skill panel for one unit's skill. The panel has a range display, a type icon, a
 * description, bonus text and parameter fields, plus a frame and an animator state that depend on
 * the unit's current skill level. Start caches the children under skillRangeRoot as grid cells,
 * hides them and both icons, then sets isReady. Setup is a coroutine that waits for that flag,
 * reads the unit from the character database and fills each optional field that is assigned,
 * awaiting any sprite loads along the way. ResetFrame and ResetAnim reuse the id and unit stored
 * by Setup, so they depend on Setup having run first.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace UI.Home {
    /// <summary>
    /// キャラクタースキルアイコン
    /// </summary>
    public class CharacterSkillIcon : MonoBehaviour {
        public Transform skillRangeRoot;
        /// <summary>
        /// Holds one entry per direct child of skillRangeRoot, in child order. Setup treats it as a
        /// grid six cells wide, so cell (x, y) is index y * 6 + x.
        /// </summary>
        [HideInInspector] private GameObject[] skillRanges;
        public Image skillRangeIcon;
        public Image skillTypeIcon;
        public TextMeshProUGUI skillDesc;
        public TextMeshProUGUI skillBonusText;
        public TextMeshProUGUI[] skillParamText;
        public Animator anim;
        public GameObject frameObj;

        /// <summary>
        /// The skill level this icon stands for. In Setup, 0 selects the unit's current skill.
        /// ResetFrame and ResetAnim also compare it with a level.
        /// </summary>
        private int id;
        private UnitInfo unitInfo;
        /// <summary>
        /// Set at the end of Start. Setup waits on it so that skillRanges is filled before any cell
        /// is toggled, even when Setup is started before Start has run.
        /// </summary>
        private bool isReady;

        void Start() {
            if(skillRangeRoot != null) {
                // The array is only sized here; resetRangeIcon fills it with the child objects.
                skillRanges = new GameObject[skillRangeRoot.childCount];
            }
            if(skillRanges != null) {
                resetRangeIcon();
                skillRangeRoot.gameObject.SetActive(false);
            }
            if(skillRangeIcon != null) {
                skillRangeIcon.gameObject.SetActive(false);
            }
            if(skillTypeIcon != null) {
                skillTypeIcon.gameObject.SetActive(false);
            }
            isReady = true;
        }

        /// <summary>
        /// Refills skillRanges from the children of skillRangeRoot and deactivates each one, so
        /// every shape is drawn on an empty grid.
        /// </summary>
        void resetRangeIcon() {
            for(int i = 0; i < skillRanges.Length; ++i) {
                skillRanges[i] = skillRangeRoot.GetChild(i).gameObject;
                skillRanges[i].SetActive(false);
            }
        }

        public IEnumerator Setup(ulong unit_id, int id = 0) {
            this.id = id;
            // Waits for Start, so that a coroutine started earlier does not index a null
            // skillRanges.
            yield return new WaitUntil(() => { return(isReady); });
            unitInfo = ResourceManager.CharacterDatabase.GetUnitData(unit_id);
            // An id of 0 falls back to the unit's current skill; any other id asks the unit for
            // that level's skill data.
            SkillData skill = id == 0 ? unitInfo.CurrentSkill : unitInfo.GetSkillData(id);

            // 範囲アイコン
            if(skillRangeIcon != null) {
                // The range-icon kind comes from the unit's skill set, not from the chosen skill;
                // only the shape ids are read from skill.
                switch(unitInfo.SkillSet.SkillRangeIconId) {
                    case ESkillRangeIcon.None: {
                        break;
                    }
                    case ESkillRangeIcon.ShapeA: {
                        resetRangeIcon();
                        Shape shape = ResourceManager.ShapeDatabase.GetShape(skill.ShapeIdA);
                        if(shape != null) {
                            for(int i = 0; i < shape.List.Length; ++i) {
                                // Shape points are grid coordinates with six cells per row, so a
                                // point at x = 2, y = 1 lights index 1 * 6 + 2 = 8.
                                int pos = (int)shape.List[i].y * 6 + (int)shape.List[i].x;
                                skillRanges[pos].SetActive(true);
                            }
                        }
                        // The grid is shown only when a shape was found. The sprite icon is hidden
                        // because the grid and the sprite are alternative displays.
                        skillRangeRoot.gameObject.SetActive(shape != null);
                        skillRangeIcon.gameObject.SetActive(false);
                        break;
                    }
                    case ESkillRangeIcon.Character_Self: {
                        string name = unitInfo.CharaIconNameC;
                        // Uses the unit's own character icon as the range picture instead of a
                        // shape grid.
                        ResourceWrapper res = ResourceManager.LoadAssetAsync<Sprite>(name);
                        yield return new WaitUntil(() => { return(res.IsDone); });
                        skillRangeIcon.sprite = res.GetAsset<Sprite>();
                        skillRangeIcon.gameObject.SetActive(true);
                        skillRangeRoot.gameObject.SetActive(false);
                        break;
                    }
                    case ESkillRangeIcon.ShapeA_B: {
                        resetRangeIcon();
                        // Shape B is drawn onto the same grid after A, so a cell lit by either
                        // shape ends up active.
                        Shape shape = ResourceManager.ShapeDatabase.GetShape(skill.ShapeIdA);
                        if(shape != null) {
                            for(int i = 0; i < shape.List.Length; ++i) {
                                int pos = (int)shape.List[i].y * 6 + (int)shape.List[i].x;
                                skillRanges[pos].SetActive(true);
                            }
                            shape = ResourceManager.ShapeDatabase.GetShape(skill.ShapeIdB);
                            for(int i = 0; i < shape.List.Length; ++i) {
                                int pos = (int)shape.List[i].y * 6 + (int)shape.List[i].x;
                                skillRanges[pos].SetActive(true);
                            }
                        }
                        skillRangeRoot.gameObject.SetActive(shape != null);
                        skillRangeIcon.gameObject.SetActive(false);
                        break;
                    }
                    default: {
                        // Any other kind maps to a sprite named after its numeric value padded to
                        // two digits; a value of 7 gives skill_range_icon_07.
                        string name = "skill_range_icon_" + ((int)unitInfo.SkillSet.SkillRangeIconId).ToString("00");
                        ResourceWrapper res = ResourceManager.LoadAssetAsync<Sprite>(name);
                        yield return new WaitUntil(() => { return(res.IsDone); });
                        skillRangeIcon.sprite = res.GetAsset<Sprite>();
                        skillRangeIcon.gameObject.SetActive(true);
                        skillRangeRoot.gameObject.SetActive(false);
                        break;
                    }
                }
            }
            // タイプアイコン
            if(skillTypeIcon != null) {
                switch(unitInfo.SkillSet.SkillTypeIconId) {
                    case ESkillTypeIcon.None: {
                        break;
                    }
                    case ESkillTypeIcon.Erase:
                    case ESkillTypeIcon.Change:
                    case ESkillTypeIcon.Buff:
                    case ESkillTypeIcon.Other:
                    default: {
                        // Every kind except None uses one naming rule: the numeric value, padded
                        // to two digits, after skill_type_icon_.
                        string name = "skill_type_icon_" + ((int)unitInfo.SkillSet.SkillTypeIconId).ToString("00");
                        ResourceWrapper res = ResourceManager.LoadAssetAsync<Sprite>(name);
                        yield return new WaitUntil(() => { return(res.IsDone); });
                        skillTypeIcon.sprite = res.GetAsset<Sprite>();
                        skillTypeIcon.gameObject.SetActive(true);
                        break;
                    }
                }
            }

            // 説明文
            if(skillDesc != null) {
                skillDesc.text = unitInfo.SkillDesc;
            }
            if(skillBonusText != null) {
                // The text key is built from id, so id 2 looks up SkillLevelDescriptionLv2 and id
                // 0 looks up SkillLevelDescriptionLv0.
                skillBonusText.text = ResourceManager.TextDatabase.GetCommonText("SkillLevelDescriptionLv" + id);
            }
            // パラメータ
            if(skillParamText != null && skillParamText.Length >= 5) {
                skillParamText[0].text = unitInfo.SkillParamText1;
                skillParamText[1].text = unitInfo.GetSkillDisplayParam1(id).ToString();
                // When the second parameter type is None, fields 2 to 4 are hidden rather than
                // cleared.
                if(unitInfo.SkillParamType2 != ESkillParamType.None) {
                    skillParamText[3].text = unitInfo.SkillParamText2;
                    skillParamText[4].text = unitInfo.GetSkillDisplayParam2(id).ToString();
                }
                else {
                    skillParamText[2].gameObject.SetActive(false);
                    skillParamText[3].gameObject.SetActive(false);
                    skillParamText[4].gameObject.SetActive(false);
                }
            }
            // Both calls use the unit's current skill level, so the frame and the animation
            // reflect the level now in effect.
            ResetFrame(unitInfo.variant.SkillLevel);
            ResetAnim(unitInfo.variant.SkillLevel);
        }

        public void ResetAnim(int level) {
            if(anim != null) {
                // A level above the unit's maximum plays NotHave. Otherwise the state is SkillON
                // when this icon's level is at or below level, and SkillOFF when above. For
                // example, id 3 with level 2 and max 4 plays SkillOFF.
                if(id <= unitInfo.variant.SkillMaxLevel) {
                    anim.Play(id <= level ? "SkillON" : "SkillOFF");
                }
                else {
                    anim.Play("NotHave");
                }
            }
        }

        public void ResetFrame(int level) {
            if(frameObj != null) {
                // The frame appears only on the icon whose level equals level exactly.
                frameObj.SetActive(id == level);
            }
        }
    }
}
