/*
 * Fills one row of the item list for a reward type. The name and description come from the text
 * database according to the type, the count is shown after a prefix, and the icon is set through
 * HomeScene. A gacha ticket is looked up by misc_id to get its name and an icon-specific
 * description. It also shows a remaining-time label when the ticket ends within a year.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

namespace UI.Home
{
    public class ItemListBanner : MonoBehaviour
    {
        public Image icon;
        public TextMeshProUGUI textName;
        public TextMeshProUGUI textNum;
        public TextMeshProUGUI textDesc;
        public TextMeshProUGUI textLimit;

        private void Start(){
		
        }

        /// <summary>
        /// Types that the switch does not list keep their current name and description, but still
        /// get the count and the icon.
        /// </summary>
        public void Setup(RewardTypeId type, ulong misc_id, int num, Action callback=null){
            var db = ResourceManager.TextDatabase;
            switch(type){
            case RewardTypeId.SilverTicket:
                textName.text = db.GetCommonText("RewardSilverTicket");
                textDesc.text = db.GetCommonText("ItemListSilverTicketDesc");
                break;
            case RewardTypeId.LevelTicket:
                textName.text = db.GetCommonText("RewardLevelTicket");
                textDesc.text = db.GetCommonText("ItemListLevelTicketDesc");
                break;
            case RewardTypeId.SkillTicket:
                textName.text = db.GetCommonText("RewardSkillTicket");
                textDesc.text = db.GetCommonText("ItemListSkillTicketDesc");
                break;
            case RewardTypeId.BoostTicket1:
                textName.text = db.GetCommonText("RewardBoostTicket1");
                textDesc.text = db.GetCommonText("ItemListBoostItem1Desc");
                break;
            case RewardTypeId.BoostTicket2:
                textName.text = db.GetCommonText("RewardBoostTicket2");
                textDesc.text = db.GetCommonText("ItemListBoostItem2Desc");
                break;
            case RewardTypeId.BoostTicket3:
                textName.text = db.GetCommonText("RewardBoostTicket3");
                textDesc.text = db.GetCommonText("ItemListBoostItem3Desc");
                break;
            case RewardTypeId.BoostTicket4:
                textName.text = db.GetCommonText("RewardBoostTicket4");
                textDesc.text = db.GetCommonText("ItemListBoostItem4Desc");
                break;
            case RewardTypeId.GachaTicket:
                var info = ResourceManager.ItemDatabase.GetTicket((int)misc_id);
                textName.text = info.Name;
                // The icon id is formatted as two digits, so IconId 3 selects the key
                // ItemListGashaTicketDesc03.
                textDesc.text = db.GetCommonText("ItemListGashaTicketDesc" + info.IconId.ToString("00"));

                // 期限
                var end_time = info.EndTime;
                var now_time = AppClient.CurrentDateTime;
                var span = end_time - now_time;
                // Only tickets ending within 365 whole days get the limit label, whose parent is
                // activated here and never hidden by this method. The largest nonzero unit is
                // shown: 2 days and 5 hours shows 2 days, and 0 days and 3 hours shows 3 hours.
                if(span.Days < 365){
                    textLimit.transform.parent.gameObject.SetActive(true);
                    if(span.Days > 0){
                        textLimit.text = string.Format(db.GetCommonText("ChallengeRemainDays"), span.Days);
                    }else if(span.Hours > 0){
                        textLimit.text = string.Format(db.GetCommonText("ChallengeRemainHours"), span.Hours);
                    }else if(span.Minutes > 0){
                        textLimit.text = string.Format(db.GetCommonText("ChallengeRemainMinutes"), span.Minutes);
                    }else{
                        textLimit.text = string.Format(db.GetCommonText("ChallengeRemainMinutes"), 0);
                    }
                }
                break;
            }

            // The count is appended directly after the TimesPrefix text, so a num of 3 follows the
            // prefix with no separator.
            textNum.text = db.GetCommonText("TimesPrefix") + num;
            HomeScene.Instance.SetRewardIcon(icon, type, misc_id);
        }
    }
}
