/*
 * Fills one character's power panel: a background sprite chosen by the unit's panel colour, an
 * icon loaded by name, the power value from PlayerData, and the bonus or normal layout and tags
 * picked by bonus and ownership status.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class CharacterPowerIcon : EngineBehaviour
    {
        public Sprite[] PanelBaseSpries;
        public Image BgImage;
        public Image IconImage;
        public GameObject BonusRoot;
        public TextMeshProUGUI BonusPower;
        public GameObject NormalRoot;
        public TextMeshProUGUI NormalPower;
        public GameObject BonusTag;
        public GameObject UnOwnedTag;

        public void Setup(ulong charaId)
        {
            PlayerData playerData = ResourceManager.PlayerData;
            CharacterDatabase characterDatabase = ResourceManager.CharacterDatabase;
            UnitInfo unitData = characterDatabase.GetUnitData(charaId);
            // UnitPanelColorType is cast to an index into PanelBaseSpries, so that array needs an
            // entry for each colour value in use.
            BgImage.overrideSprite = PanelBaseSpries[(int)unitData.UnitPanelColorType];
            IconImage.overrideSprite = ResourceManager.LoadAsset<Sprite>(characterDatabase.GetCharaIconName(charaId, false), false);
            ulong charaId2 = playerData.GetOtherCharaPowerForUI(charaId);
            // Both labels get the same value; only the root switched on below is visible.
            BonusPower.text = string.Empty + charaId2;
            NormalPower.text = string.Empty + charaId2;
            bool flag = playerData.IsBonusChara(charaId);
            BonusRoot.SetActive(flag);
            NormalRoot.SetActive(!flag);
            BonusTag.SetActive(flag);
            // A character counts as owned when AppClient.GetPlayerUnit returns the same id;
            // otherwise the unowned tag shows and the bonus tag is turned off, even for a bonus
            // character.
            if (AppClient.GetPlayerUnit(charaId) == charaId)
            {
                UnOwnedTag.SetActive(false);
            }
            else
            {
                UnOwnedTag.SetActive(true);
                BonusTag.SetActive(false);
            }
        }
    }
}
