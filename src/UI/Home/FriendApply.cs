/*
 * A friend application page that fills its labels with common texts on start and routes the back
 * and friend-list buttons to other pages. labels and label2 are both filled from labelNames by
 * index, so entry 0 of each gets the MenuFriendInput text and entry 1 the MenuFriendSerch text.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI.Home {
    public class FriendApply : PageBase {
        public Text[] labels;
        public TextMeshProUGUI[] label2;
        private string[] labelNames = new string[]{
            "MenuFriendInput", "MenuFriendSerch"
        };
        void Start() {
            var db = ResourceManager.TextDatabase;
            for(int i = 0; i < labels.Length; ++i) {
                labels[i].text = db.GetCommonText(labelNames[i]);
            }
            for(int i = 0; i < label2.Length; ++i) {
                label2[i].text = db.GetCommonText(labelNames[i]);
            }
        }
        /// <summary>
        /// Any other button id leaves Selected unchanged.
        /// </summary>
        public override void OnClicked(HomeScene.ButtonId id) {
            switch(id) {
                case HomeScene.ButtonId.Back: {
                    Selected = PageId.Mansion;
                    break;
                }
                case HomeScene.ButtonId.FriendList: {
                    Selected = PageId.FriendList;
                    break;
                }
            }
        }
    }
}
