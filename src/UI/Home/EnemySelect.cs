/*
 * A page that lets the player pick one of four enemy difficulties and then moves to battle
 * preparation; the back and character buttons go through the shared page navigation. Start matches
 * each child Button's name against buttonNames to find its difficulty and wires a click listener.
 * A click stores an enemy id on the player data and sets Selected.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Home {
    public class EnemySelect : PageBase {
        public enum ButtonId {
            Easy, Normal, Hard, Special
        }
        /// <summary>
        /// The order must match ButtonId, because the index that GetButtonId finds is cast to it.
        /// </summary>
        private string[] buttonNames = new string[]{
            "EnemyEasy", "EnemyNormal", "EnemyHard", "EnemySpecial"
        };

        void Start() {
            Button[] btns = GetComponentsInChildren<Button>();
            for(int i = 0; i < btns.Length; ++i) {
                if(btns[i] != null) {
                    // Buttons whose looked-up index is negative are skipped by the check below.
                    ButtonId id = (ButtonId)GetButtonId(buttonNames, btns[i].name);
                    if((int)id >= 0) {
                        // id is declared inside the loop, so each listener captures its own value.
                        btns[i].onClick.AddListener(() => { onClicked(id); });
                    }
                }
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
                case HomeScene.ButtonId.Character: {
                    Selected = PageId.CharacterSelect;
                    break;
                }
            }
        }

        private void onClicked(ButtonId id) {
            switch(id) {
                case ButtonId.Easy: {
                    // エネミー上書き対象チェック
                    var enemyInfo = ResourceManager.CharacterDatabase.GetEnemyData(AppClient.AppOptions.EnemyOverrideID);
                    if(enemyInfo != null) {
                       ResourceManager.PlayerData.SetEnemyID(AppClient.AppOptions.EnemyOverrideID);
                    }
                    else {
                       ResourceManager.PlayerData.SetEnemyID(30350000);
                    }
                    Selected = PageId.BattlePrepare;
                    break;
                }
                case ButtonId.Normal: {
                    ResourceManager.PlayerData.SetEnemyID(30350001);
                    Selected = PageId.BattlePrepare;
                    break;
                }
                case ButtonId.Hard: {
                    ResourceManager.PlayerData.SetEnemyID(30350002);
                    Selected = PageId.BattlePrepare;
                    break;
                }
                case ButtonId.Special: {
                    ResourceManager.PlayerData.SetEnemyID(30350003);
                    Selected = PageId.BattlePrepare;
                    break;
                }
            }
        }
    }
}
