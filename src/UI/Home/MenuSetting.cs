/*
 * Drives the home menu's settings page, where two button pairs switch power saving and the
 * stamina-max notification. Start finds the child buttons, maps each to a ButtonId from its parent
 * and own name, wires its click and keeps its Animator in a table indexed by that id. The label
 * texts come from the text database. The write-only powersaving and notify properties turn a
 * stored option into animator states for the matching pair. Start, OnEnable and each click push
 * the current options into them, and each click also saves the options.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

namespace UI.Home
{
    /// <summary>
    /// ホーム メニュー 設定.
    /// </summary>
    public class MenuSetting : PageBase
    {
        /// <summary>
        /// Paired by index with labelNames, so it may hold at most four entries.
        /// </summary>
        [SerializeField]
        public TextMeshProUGUI[] labels;

        private enum ButtonId
        {
            PowerSavingOn,
            PowerSavingOff,
            NotifyOn,
            NotifyOff,
        }
        /// <summary>
        /// Keys in the form "parent.button", listed in the same order as ButtonId, so the order of
        /// ButtonId and of these entries must stay in step.
        /// </summary>
        private string[] buttonNames =
        {
            "Game.ON",
            "Game.OFF",
            "Notification.ON",
            "Notification.OFF",
        };
        private string[] labelNames =
        {
            "MenuSettingsGame",
            "MenuSettingsGamePowerSaving",
            "MenuSettingsNotification",
            "MenuSettingsNotificationStamina",
        };

        private MenuWindow menuWindow;

        /// <summary>
        /// One slot per ButtonId value (four), indexed by the id's int value; stays null until
        /// Start runs.
        /// </summary>
        private Animator[] anim;

        //================================================================================
        // モノビヘイビア関数(コールバック).
        //================================================================================

        /// <summary>
        /// [UnityMessage] 初期化.
        /// </summary>
        private void Start()
        {
            // ボタンイベント設定
            var buttons = GetComponentsInChildren<Button>();
            anim = new Animator[Enum.GetNames(typeof(ButtonId)).Length];
            for (int i = 0; i < buttons.Length; i++)
            {
                if (buttons[i] != null)
                {
                    // A button named "ON" under a parent named "Game" gives "Game.ON", the first
                    // entry of buttonNames.
                    string name = buttons[i].transform.parent.name + "." + buttons[i].name;
                    ButtonId id = (ButtonId)GetButtonId(buttonNames, name);
                    // Only buttons whose id is not negative get a listener and an animator slot.
                    if (id >= 0)
                    {
                        // id is declared inside the loop, so each lambda captures its own button's
                        // id.
                        buttons[i].onClick.AddListener(() => { onClicked(id); });

                        anim[(int)id] = buttons[i].gameObject.GetComponent<Animator>();
                        if (anim[(int)id] != null)
                        {
                            // Layer 1 is the layer that select plays states on, so its weight must
                            // be full for those states to show.
                            anim[(int)id].SetLayerWeight(1, 1.0f);
                        }
                    }
                }
            }

            // データベース取得.
            var textData = ResourceManager.TextDatabase;

            // ラベル
            for (int i = 0; i < labels.Length; i++)
            {
                labels[i].text = textData.GetCommonText(labelNames[i]);
            }

            updateButtons();
        }

        protected override void OnEnable()
        {
            // On the first activation Unity calls OnEnable before Start, so anim is still null
            // here and the refresh is left to Start.
            base.OnEnable();

            if (anim != null)
            {
                for (int i = 0; i < anim.Length; i++)
                {
                    anim[i].SetLayerWeight(1, 1.0f);
                }
            }

            updateButtons();
        }

        /// <summary>
        /// Refreshes both pairs from the stored options; the null check skips the refresh until
        /// Start has built the animator table.
        /// </summary>
        private void updateButtons()
        {
            if (anim != null)
            {
                powersaving = AppClient.AppOptions.PowerSaving;
                notify = AppClient.AppOptions.StaminaMaxNotify;
            }
        }

        /// <summary>
        /// Keeps the owning menu window given by the caller.
        /// </summary>
        public void SetParent(MenuWindow menuWindow)
        {
            this.menuWindow = menuWindow;
        }

        /// <summary>
        /// The OK sound plays for every click, and the toggle sound also plays for the four known
        /// ids.
        /// </summary>
        private void onClicked(ButtonId id)
        {
            HomeScene.PlaySound(SoundId.SE_0010_OK);
            switch (id)
            {
                // Either button of a pair flips the stored flag rather than setting it to that
                // button's value.
                case ButtonId.PowerSavingOn:
                case ButtonId.PowerSavingOff:
                    HomeScene.PlaySound(SoundId.SE_0070_Toggle);
                    AppClient.AppOptions.PowerSaving = !AppClient.AppOptions.PowerSaving;
                    // Power saving on gives 30 fps, removes the mansion effects and turns parallax
                    // off; off gives 60 fps, rebuilds the effects and turns parallax back on.
                    if (AppClient.AppOptions.PowerSaving)
                    {
                        AppClient.AppOptions.FrameRate = 30;
                        if (HomeScene.Mansion3d != null)
                        {
                            HomeScene.Mansion3d.DestroyEfx();
                        }
                        AppClient.AppOptions.ParallaxEffect = false;
                        LayerParallax.Activate(AppClient.AppOptions.ParallaxEffect);
                    }
                    else
                    {
                        AppClient.AppOptions.FrameRate = 60;
                        if (HomeScene.Mansion3d != null)
                        {
                            HomeScene.Mansion3d.CreateEfx();
                        }
                        AppClient.AppOptions.ParallaxEffect = true;
                        LayerParallax.Activate(AppClient.AppOptions.ParallaxEffect);
                    }
                    powersaving = AppClient.AppOptions.PowerSaving;
                    break;
                case ButtonId.NotifyOn:
                case ButtonId.NotifyOff:
                    HomeScene.PlaySound(SoundId.SE_0070_Toggle);
                    AppClient.AppOptions.StaminaMaxNotify = !AppClient.AppOptions.StaminaMaxNotify;
                    notify = AppClient.AppOptions.StaminaMaxNotify;
                    break;
            }
            // Runs after every click, so each change is saved at once.
            AppClient.SaveOptions();
        }

        /// <summary>
        /// Write-only: assigning true marks the On button with select(true) and the Off button with
        /// select(false); assigning false does the reverse.
        /// </summary>
        private bool powersaving
        {
            set
            {
                if (value)
                {
                    select(anim[(int)ButtonId.PowerSavingOn], true);
                    select(anim[(int)ButtonId.PowerSavingOff], false);
                }
                else
                {
                    select(anim[(int)ButtonId.PowerSavingOn], false);
                    select(anim[(int)ButtonId.PowerSavingOff], true);
                }
            }
        }

        private bool notify
        {
            set
            {
                if (value)
                {
                    select(anim[(int)ButtonId.NotifyOn], true);
                    select(anim[(int)ButtonId.NotifyOff], false);
                }
                else
                {
                    select(anim[(int)ButtonId.NotifyOn], false);
                    select(anim[(int)ButtonId.NotifyOff], true);
                }
            }
        }

        private void select(Animator anim, bool selected)
        {
            // Restarts the chosen state on layer 1 from its start (normalized time 0).
            anim.Play(selected ? "Idle" : "Selected", 1, 0);
        }
    }

} // namespace UI.Home
