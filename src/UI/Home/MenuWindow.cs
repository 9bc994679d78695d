/*
 * Hosts the home menu and switches between its Main, Player and Setting pages, each a child object
 * in sub, taking the header text from one key per page. Start wires the close button, finds the
 * three page components, gives each a reference to this window, shows Main and pauses the mansion;
 * OnDestroy resumes it. The close button steps back from a sub page to Main, or from Main asks
 * HomeScene to close the menu. close plays the OUT animation and destroys the window when it ends,
 * and CloseInputWindow lets callers dismiss any open player editor first.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using TMPro;

namespace UI.Home
{
    /// <summary>
    /// ホーム メニュー.
    /// </summary>
    public class MenuWindow : PageBase
    {
        /// <summary>
        /// Values double as indices into sub and labelNames, so both arrays must follow the order
        /// Main, Player, Setting.
        /// </summary>
        public enum Menu
        {
            Main,
            Player,
            Setting,
        }

        [SerializeField]
        public GameObject[] sub;

        [SerializeField]
        public TextMeshProUGUI titleText;

        [SerializeField]
        public Animator anim;

        private enum ButtonId
        {
            Close,
        }
        private string[] buttonNames =
        {
            "CloseButton",
        };
        /// <summary>
        /// Header text key per page; for example, Setting (2) shows the MenuButtonSettings text.
        /// </summary>
        private string[] labelNames =
        {
            "MenuHeaderMenu",
            "MenuButtonPlayer",
            "MenuButtonSettings",
        };

        private MenuMain menuMain;
        private MenuPlayer menuPlayer;
        private MenuSetting menuSetting;
        private Menu menuId;

        /// <summary>
        /// メニューID.
        /// </summary>
        public Menu Id
        {
            get { return menuId; }
            // Activates only the sub page whose index equals the value and deactivates the rest.
            // The title comes from the page that ends up active, so a value with no matching entry
            // hides every page and leaves the title unchanged.
            set
            {
                menuId = value;
                for (int i = 0; i < sub.Length; i++)
                {
                    sub[i].SetActive(menuId == (Menu)i);
                    if (sub[i].activeSelf)
                    {
                        // データベース取得.
                        var textData = ResourceManager.TextDatabase;
                        titleText.text = textData.GetCommonText(labelNames[i]);
                    }
                }
            }
        }

        /// <summary>
        /// 入力ウィンドウ表示中
        /// </summary>
        public bool IsOpenInputWindow => Id == Menu.Player && (menuPlayer.playerNameInput != null || menuPlayer.greetingsInput != null);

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
            for (int i = 0; i < buttons.Length; i++)
            {
                if (buttons[i] != null)
                {
                    // Buttons not named in buttonNames get no listener; GetButtonId must return a
                    // non-negative result for one to be attached.
                    ButtonId id = (ButtonId)GetButtonId(buttonNames, buttons[i].name);
                    if (id >= 0)
                    {
                        buttons[i].onClick.AddListener(() => { onClicked(id); });
                    }
                }
            }

            HomeScene.PlaySound(SoundId.SE_0050_Open);

            // sub[0], sub[1] and sub[2] must carry MenuMain, MenuPlayer and MenuSetting in that
            // order.
            menuMain = sub[0].GetComponent<MenuMain>();
            menuPlayer = sub[1].GetComponent<MenuPlayer>();
            menuSetting = sub[2].GetComponent<MenuSetting>();
            menuMain.SetParent(this);
            menuPlayer.SetParent(this);
            menuSetting.SetParent(this);
            // Assigning Id runs the setter, so Main becomes the only visible page and its title is
            // shown.
            Id = Menu.Main;

            // Paired with ResumeMansion in OnDestroy, so the mansion stays paused while this
            // window exists.
            AppClient.Instance.PauseMansion();
        }

        private void OnDestroy()
        {
            AppClient.Instance.ResumeMansion();
        }

        //================================================================================
        // 内部処理.
        //================================================================================

        /// <summary>
        /// ボタンをクリックした.
        /// </summary>
        /// <param name="id">ボタンID.</param>
        private void onClicked(ButtonId id)
        {
            switch (id)
            {
                case ButtonId.Close:
                    HomeScene.PlaySound(SoundId.SE_0030_Cancel);
                    // Close acts as a back button on a sub page; only from Main does it leave the
                    // menu.
                    switch (Id)
                    {
                        case Menu.Main:
                            // ホーム画面に戻ります.
                            HomeScene.Instance.CloseMenuWindow();
                            break;
                        case Menu.Player:
                        case Menu.Setting:
                            Id = Menu.Main;
                            break;
                    }
                    break;
            }
        }

        //================================================================================
        // パブリック関数.
        //================================================================================

        /// <summary>
        /// 開く.
        /// </summary>
        public IEnumerator Open()
        {
            // Marks the page ready at once; the coroutine finishes without waiting a frame.
            IsReady = true;
            yield break;
        }

        /// <summary>
        /// 閉じる.
        /// </summary>
        public void Close()
        {
            StartCoroutine(close());
        }
 
        private IEnumerator close()
        {
            HomeScene.PlaySound(SoundId.SE_0060_Close);

            anim.Play("OUT");
            // One frame passes so the Animator has switched to OUT before its normalized time is
            // read; otherwise the previous state's time could end the wait at once.
            yield return null;
            // normalizedTime reaches 1.0 when the OUT clip on layer 0 has played through once.
            yield return new WaitUntil(() => anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f);
            // Destroy takes effect at the end of the frame, so the rest of this coroutine still
            // runs.
            Destroy(gameObject);

            AppClient.Instance.ResumeMansion();
        }

        /// <summary>
        /// 入力ウィンドウを閉じる
        /// </summary>
        public IEnumerator CloseInputWindow()
        {
            // Closes each open editor with change false, one after the other, so no dialog or web
            // request is made; on other pages it does nothing.
            if (Id == Menu.Player)
            {
                if (menuPlayer.playerNameInput != null)
                {
                    yield return menuPlayer.CloseNameInput(false);
                }
                if (menuPlayer.greetingsInput != null)
                {
                    yield return menuPlayer.CloseGreetingsInput(false);
                }
            }
        }
    }

} // namespace UI.Home
