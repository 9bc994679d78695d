/*
 * Runs the top menu page. On Start it fills the label texts from the text database, wires each
 * child Button whose name is in buttonNames to onClicked, and binds each child Slider to a volume
 * slot in AppOptions. Slider changes update the audio at once and set a dirty flag, and OnDisable
 * saves the options only if that flag is set. Clicks either open a web view or act on the parent
 * MenuWindow, which must first be supplied through SetParent.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace UI.Home
{
    /// <summary>
    /// メニュートップ
    /// </summary>
    public class MenuMain : PageBase
    {
        /// <summary>
        /// ラベル
        /// </summary>
        [SerializeField]
        public TextMeshProUGUI[] labels;

        /// <summary>
        /// ウィンドウへの参照
        /// </summary>
        private MenuWindow menuWindow = null;

        /// <summary>
        /// ボタン名
        /// </summary>
        private string[] buttonNames = new string[] {
            "NewsButton", // アップデート・お知らせ
            "FriendButton", // フレンド情報
            "PlayerInformationButton", // プレイヤー情報
            "SettingButton", // ゲーム設定
            "HelpButton", // ヘルプ
            "OtherButton", // その他
        };

        /// <summary>
        /// ボタンの列挙
        /// </summary>
        private enum ButtonId
        {
            /// <summary>
            /// The order lines up with buttonNames, and the value from GetButtonId is cast straight
            /// to this enum.
            /// </summary>
            News = 0,
            Friend,
            PlayerInfo,
            Setting,
            Help,
            Other
        }

        /// <summary>
        /// ラベル名
        /// </summary>
        private string[] labelNames = new string[] {
            "MenuLabelSound",
            "MenuButtonAnnounce", // アップデート・お知らせ
            "MenuButtonFriend", // フレンド情報
            "MenuButtonPlayer", // プレイヤー情報
            "MenuButtonSettings", // ゲーム設定
            "MenuButtonHelp", // ヘルプ
            "MenuButtonEtc", // その他
        };

        /// <summary>
        /// スライダー
        /// </summary>
        private Slider[] slider;

        /// <summary>
        /// Set by any slider change and cleared in OnDisable, so the options are saved at most once
        /// per change session.
        /// </summary>
        private bool dirty = false;

        /// <summary>
        /// 初期化
        /// </summary>
        private void Start()
        {
            var textDB = ResourceManager.TextDatabase;
            // ボタン文言
            for (int i = 0; i < labels.Length; i++)
            {
                // labels[i] pairs with labelNames[i] by position, so there must be no more labels
                // than the seven names.
                labels[i].text = textDB.GetCommonText(labelNames[i]);
            }
            // ボタンハンドラ
            var buttons = GetComponentsInChildren<Button>();
            for (int i = 0; i < buttons.Length; i++)
            {
                if (buttons[i] != null)
                {
                    var id = (ButtonId)GetButtonId(buttonNames, buttons[i].name);
                    // A negative value means the button is not a menu entry, and it gets no
                    // handler.
                    if ((int)id >= 0)
                    {
                        var text = buttons[i].GetComponentInChildren<TextMeshProUGUI>();
                        buttons[i].onClick.AddListener(delegate { onClicked(id, text.text); });
                    }
                }
            }

            // スライダー
            slider = GetComponentsInChildren<Slider>(true);
            for (int i = 0; i < slider.Length; i++)
            {
                // Slider i maps to Volume[i] in hierarchy order, inactive sliders included,
                // because true is passed above.
                slider[i].value = AppClient.AppOptions.Volume[i];
                // Each closure gets its own copy of the index; capturing i would leave every
                // handler with the final loop value.
                var n = i;
                slider[i].onValueChanged.AddListener(delegate (float val)
                {
                    AppClient.AppOptions.Volume[n] = val;
                    CriAudioManager.Instance.UpdateVolumes();
                    dirty = true;
                });
                // The slider's parent row is shown even if it started inactive.
                slider[i].transform.parent.gameObject.SetActive(true);
            }
            // se/voiceは押しっぱなしで確認
            setReleaseSound(slider[1], SoundId.SE_0070_Toggle, () => // SE
            {
                HomeScene.PlaySound(SoundId.SE_0070_Toggle);
            });
            // slider[1] was used without a check above, so at least two sliders are expected; the
            // voice preview is added only when a third exists.
            if (slider.Length >= 3)
            {
                setReleaseSound(slider[2], SoundId.SE_0070_Toggle, () => // Voice
                {
                    CriAudioManager.Instance.PlayVoice(SoundId.SE_0070_Toggle);
                });
            }
        }

        private void setReleaseSound(Slider slider, SoundId sound_id, System.Action cb)
        {
            // The entry goes on this page's own EventTrigger if it has one. A trigger is added to
            // the slider only when the page has none.
            var ev_trigger = GetComponent<EventTrigger>();
            if (ev_trigger == null)
            {
                ev_trigger = slider.gameObject.AddComponent<EventTrigger>();
            }

            var entry = new EventTrigger.Entry();
            //--- ボタンを押し終わった時
            entry.eventID = EventTriggerType.PointerUp;
            // On pointer release the callback plays a preview at the new volume; a null callback
            // does nothing.
            entry.callback.AddListener((eventData) => { cb?.Invoke(); });
            ev_trigger.triggers.Add(entry);
        }

        /// <summary>
        /// 親ウィンドウを設定
        /// </summary>
        public void SetParent(MenuWindow menuWindow)
        {
            this.menuWindow = menuWindow;
        }

        /// <summary>
        /// 無効化されたとき
        /// </summary>
        private void OnDisable()
        {
            // Options are written once, when the page is disabled, rather than on every slider
            // move.
            if (dirty)
            {
                dirty = false;
                AppClient.SaveOptions();
            }
        }

        /// <summary>
        /// ボタンをタップした時の挙動
        /// </summary>
        private void onClicked(ButtonId id, string text)
        {
            // The OK sound plays for every button before the action runs.
            HomeScene.PlaySound(SoundId.SE_0010_OK);
            switch (id)
            {
                case ButtonId.News: // アップデート
                    HomeScene.Instance.OpenWebViewNewsTop();
                    break;
                case ButtonId.Friend: // フレンド
                    // Without SetParent, Friend and Other only play the sound. With a window, it
                    // is closed first and then the next page is registered.
                    if (menuWindow != null)
                    {
                        menuWindow.Close();
                        HomeScene.Instance.RegisterNextPage(PageId.FriendList);
                    }
                    break;
                case ButtonId.PlayerInfo: // プレイヤー情報
                    if (menuWindow != null)
                    {
                        // Player info and Settings switch the window's content through Id without
                        // closing it.
                        menuWindow.Id = MenuWindow.Menu.Player;
                    }
                    break;
                case ButtonId.Setting: // ゲーム設定
                    if (menuWindow != null)
                    {
                        menuWindow.Id = MenuWindow.Menu.Setting;
                    }
                    break;
                case ButtonId.Help: // ヘルプ
                    HomeScene.Instance.OpenWebViewHelpTop();
                    break;
                case ButtonId.Other: // その他
                    if (menuWindow != null)
                    {
                        menuWindow.Close();
                        HomeScene.Instance.RegisterNextPage(PageId.Other);
                    }
                    break;
            }
        }
    }
}
