/*
 * Shows one character icon: the image spins while its sprite loads, then Setup fills the level or
 * name text, background, rarity badge and sprite. The catalog overload stores the catalog and sort
 * mode, sets the mask, wires the click to the catalog's detail window, and then calls the other
 * Setup. setId waits until Start has run, because it stops the spin coroutine that Start created.
 */
using Mansion3d;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Home
{
    //! キャラアイコン表示ボタン
    public class CharacterIconButton : MonoBehaviour
    {
        CharacterCatalog chrCatalog;
        UnitInfo unitInfo;
        UnitSortId sortType;

        public ulong Id;
        public Image image;
        public Image imageBg;
        public TextMeshProUGUI levelText;
        public Image rarityIcon;
        public Sprite[] raritySprite;

        /// <summary>
        /// Shared by all instances and read once from the text database; Setup waits until some
        /// instance's Start has set it.
        /// </summary>
        static string levelPrefix;

        public GameObject mask;
        public Button button;

        Coroutine coRot;
        bool isStarted = false;

        private void Start()
        {
            if(levelPrefix == null)
                levelPrefix = ResourceManager.TextDatabase.GetCommonText("LevelPrefix");

            if(rarityIcon != null)
                rarityIcon.gameObject.SetActive(false);

            coRot = StartCoroutine(rot());
            isStarted = true;
        }

        IEnumerator rot()
        {
            if(image == null) yield break;

            // The spin begins at a random angle and turns at 300 degrees per second until setId
            // stops it.
            float rz = Random.Range(0, 360);
            while(true)
            {
                rz += 300f * Time.deltaTime;
                image.transform.localRotation = Quaternion.Euler(0, 0, rz);
                yield return null;
            }
        }

        private void OnDestroy()
        {
            coRot = null;
        }

        public IEnumerator Setup(CharacterCatalog _chrCatalog, ulong unit_id, UnitSortId sortType)
        {
            // Only the first catalog passed in is kept.
            if (chrCatalog == null)
            {
                chrCatalog = _chrCatalog;
            }
            this.sortType = sortType;

            // A zero return shows the mask and leaves the button without a click listener.
            var disable = AppClient.GetPlayerUnit(unit_id) == 0;

            if (mask != null)
                mask.SetActive(disable);

            if(button != null && !disable)
            {
                button.onClick.AddListener(() => { onClickedButton(); });
            }

            yield return Setup(unit_id);
        }

        public IEnumerator Setup(ulong unit_id , bool isFolder = false, ulong ownerId = 0, CharacterRoom[] chrRooms = null, MansionRoom room = null)
        {
            yield return new WaitUntil(() => image != null && levelPrefix != null);

            unitInfo = ResourceManager.CharacterDatabase.GetUnitData(unit_id);
            // An unknown unit id stops here, leaving the spinning placeholder in place.
            if (unitInfo == null) yield break;
            SetLevelText(string.Format(levelPrefix, unitInfo.variant.Level));

            if(imageBg != null)
            {
                imageBg.sprite = HomeScene.Instance.GetUnitPanelSprite(unitInfo);
            }

            var name = unitInfo.CharaIconNameC;

            //　キャラアイコンのレアリティを表すやつ
            if(rarityIcon != null)
            {
                rarityIcon.gameObject.SetActive(true);
                // Rarity is used directly as an index, so raritySprite needs an entry for each
                // rarity value.
                rarityIcon.sprite = raritySprite[(int)unitInfo.Rarity];
            }

            //! アイコン画像を読み込む
            var res = ResourceManager.LoadAssetAsync<Sprite>(name, false);

            yield return new WaitUntil(() => res.IsDone);

            var spr = res.GetAsset<Sprite>();
            // Waiting for isStarted ensures coRot exists before setId tries to stop it.
            yield return new WaitUntil(() => isStarted);

            setId(unit_id, spr);
        }

        bool setId(ulong unit_id, Sprite spr)
        {
            if (coRot != null)
            {
                StopCoroutine(coRot);
                coRot = null;
            }

            image.transform.localRotation = Quaternion.identity;

            // Only a new id replaces the sprite and text and returns true; repeating the current
            // id just stops the spin and returns false.
            if(Id != unit_id)
            {
                Id = unit_id;

                // 画像の設定
                image.sprite = spr;

                unitInfo = ResourceManager.CharacterDatabase.GetUnitData(Id);
                if (unitInfo != null)
                {
                    SetLevelText(string.Format(levelPrefix, unitInfo.variant.Level));
                }
                return true;
            }
            return false;
        }

        //! レベルテキストの設定
        public void SetLevelText(string text)
        {
            if (levelText != null)

            {
                // Catalog icons show the character name when sorted by Number and the level text
                // otherwise; icons without a catalog always show the level text.
                if (chrCatalog != null)
                {
                    if(sortType == UnitSortId.Number)
                        levelText.text = unitInfo.CharacterName;

                    else levelText.text = text;
                }
                else
                {
                    //　部屋のキャラアイコン
                    levelText.text = text;
                }
            }
        }

        void onClickedButton()
        {
            // Clicks are ignored during a fade and while the detail window is already open.
            if (HomeScene.TransitionCtl.IsFadeActive) return;

            if (chrCatalog != null && !chrCatalog.IsOpenDetailWindow)
            {
                HomeScene.PlaySound(SoundId.SE_0010_OK, false);
                chrCatalog.OpenDetailWindow(Id);
                return;
            }
        }
    }
}
