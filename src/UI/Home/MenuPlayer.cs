/*
 * Fills the home menu's player page with the player's name, greeting, mansion level, zero-padded
 * public ID, login days, unit count, high score and Bene total, and spins the character icon while
 * the favourite character's sprite loads. Three buttons open a name editor, open a greeting
 * editor, or copy the public ID to the clipboard. Each editor is a PlayerNameInputWindow created
 * from a prefab, and its back and confirm buttons lead to the matching Close coroutine. That
 * coroutine asks for confirmation, sends the new text to the web API and, on success, saves it,
 * reloads player data and updates the label. The editor instance is destroyed after a cancel or a
 * successful save; on a declined dialog or a failed request it is shown again for another try.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

namespace UI.Home
{
  
    /// <summary>
    /// ホーム メニュー プレイヤー情報.
    /// </summary>
    public class MenuPlayer : PageBase
    {
        [SerializeField]
        public TextMeshProUGUI textName;
        [SerializeField]
        public TextMeshProUGUI textGreetings;
        /// <summary>
        /// Indexed by TextId, so the array must hold at least six entries in the enum's order:
        /// level, ID, login days, unit count, high score, Bene.
        /// </summary>
        [SerializeField]
        public TextMeshProUGUI[] texts;
        [SerializeField]
        public Image charaIcon;
        /// <summary>
        /// Button order sets the action in onClicked: 0 edits the name, 1 edits the greeting, 2
        /// copies the public ID, and any further button only plays the OK sound.
        /// </summary>
        [SerializeField]
        public Button[] btn;

        [SerializeField]
        public GameObject playerNameInputPrefab;
        [SerializeField]
        public GameObject greetingsInputPrefab;

        /// <summary>
        /// Set when the name editor opens. After Destroy, Unity's null comparison reports it as
        /// null, and MenuWindow.IsOpenInputWindow and CloseInputWindow rely on that.
        /// </summary>
        public PlayerNameInputWindow playerNameInput { get; private set; }
        public PlayerNameInputWindow greetingsInput { get; private set; }

        private MenuWindow menuWindow;

        private enum TextId
        {
            Level,
            Id,
            LoginDays,
            UnitCount,
            HighScore,
            BeneCount,
        }

        //================================================================================
        // モノビヘイビア関数(コールバック).
        //================================================================================

        /// <summary>
        /// [UnityMessage] 初期化.
        /// </summary>
        private IEnumerator Start()
        {
            // ボタンイベント設定
            for (int i = 0; i < btn.Length; i++)
            {
                // Copies the loop index so each listener keeps its own button number rather than
                // the final value of i.
                int id = i;
                btn[i].onClick.AddListener(() => { onClicked(id); });
            }

            // データベース取得.
            var textData = ResourceManager.TextDatabase;

            // ニックネーム.
            textName.text = ResourceManager.PlayerData.Name;

            // あいさつ.
            textGreetings.text = ResourceManager.PlayerData.Greetings;

            // 本拠地レベル.
            texts[(int)TextId.Level].text = AppClient.GetMansionLevel().ToString();
            // 公開ID.
            texts[(int)TextId.Id].text = WebApiManager.PublicId.ToString("000000000000");
            // ログイン日数.
            texts[(int)TextId.LoginDays].text = string.Format(textData.GetCommonText("MenuPlayerData1LoginCountSuffix"), WebApiManager.LoginDaysCount);
            // キャラ数.
            texts[(int)TextId.UnitCount].text = string.Format(textData.GetCommonText("MenuPlayerCharacterNum"), AppClient.GetPlayerUnitAll().Length);
            // ハイスコア.
            texts[(int)TextId.HighScore].text = ResourceManager.PlayerData.HighestScore.ToString();
            // フィッシュ/ベネ.
            texts[(int)TextId.BeneCount].text = ResourceManager.PlayerData.Bene.ToString();

            // FavoriteCharaID is looked up in the character database; when no unit matches, the
            // icon keeps its current sprite and no spin runs.
            var unitInfo = ResourceManager.CharacterDatabase.GetUnitData(ResourceManager.PlayerData.FavoriteCharaID);
            if (unitInfo != null)
            {
                // The icon spins as a loading indicator until the sprite load completes.
                var coRot = StartCoroutine(rot());

                string name = unitInfo.CharaIconNameC;
                var res = ResourceManager.LoadAssetAsync<Sprite>(name, false);
                yield return new WaitUntil(() => res.IsDone);

                // Stopping the spin leaves the icon at whatever angle it reached, so its rotation
                // is reset before the loaded sprite is shown.
                StopCoroutine(coRot);
                charaIcon.transform.localRotation = Quaternion.identity;
                charaIcon.sprite = res.GetAsset<Sprite>();
            }
        }
        /// <summary>
        /// Rotates the icon from a random start angle of 0 to 359 degrees at 300 degrees per
        /// second. At 60 fps deltaTime is about 0.0167, so each frame adds about 5 degrees. The
        /// loop never ends by itself; Start stops it once the sprite has loaded.
        /// </summary>
        IEnumerator rot()
        {
            float rz = Random.Range(0, 360);
            while (true)
            {
                rz += 300 * Time.deltaTime;
                charaIcon.transform.localRotation = Quaternion.Euler(0, 0, rz);
                yield return null;
            }
        }

        public void SetParent(MenuWindow menuWindow)
        {
            this.menuWindow = menuWindow;
        }

        /// <summary>
        /// Plays the OK sound for every button. Each editor opens pre-filled with the currently
        /// saved value.
        /// </summary>
        private void onClicked(int id)
        {
            HomeScene.PlaySound(SoundId.SE_0010_OK);
            switch (id)
            {
                case 0: StartCoroutine(openNameInput(ResourceManager.PlayerData.Name)); break;
                case 1: StartCoroutine(openGreetingsInput(ResourceManager.PlayerData.Greetings)); break;
                // Copies the same 12-digit zero-padded form shown on the page; for example 1234
                // becomes 000000001234.
                case 2: UniClipboard.SetText(WebApiManager.PublicId.ToString("000000000000")); break;
                default: break;
            }
        }


        /// <summary>
        /// Creates the name editor as a child of this page and pre-fills it. It waits while the
        /// window reports it is showing, then calls ShowWindow(1) and wires the buttons under
        /// ButtonRoot[1]: child 0 goes back and child 1 confirms.
        /// </summary>
        private IEnumerator openNameInput(string name)
        {
            var obj = Instantiate(playerNameInputPrefab, transform, false);
            playerNameInput = obj.GetComponent<PlayerNameInputWindow>();
            playerNameInput.Name = name;

            var canvas = playerNameInput.GetComponent<Canvas>();
            if (canvas != null)
            {
                // Assigns a fixed sorting layer ID to the editor's canvas; a prefab without a
                // Canvas component is left as it is.
                canvas.sortingLayerID = -563598801;
            }

            yield return new WaitUntil(() => !playerNameInput.IsShowing);

            playerNameInput.ShowWindow(1);
            // Listeners are added once per instance. When CloseNameInput shows the same window
            // again after a failure, these listeners are still attached.
            var btn = playerNameInput.ButtonRoot[1].GetComponentsInChildren<Button>();
            for (int i = 0; i < btn.Length; i++)
            {
                int id = i;
                btn[i].onClick.AddListener(() => { onClickedNameInput(id); });
            }
        }

        /// <summary>
        /// Confirm closes the editor only when NameCheck passes; otherwise it stays open and no
        /// sound plays. Other IDs are ignored.
        /// </summary>
        private void onClickedNameInput(int id)
        {
            switch (id)
            {
                case 0: // 戻る.
                    HomeScene.PlaySound(SoundId.SE_0030_Cancel);
                    StartCoroutine(CloseNameInput(false));
                    break;
                case 1: // 確定.
                    if (playerNameInput.NameCheck())
                    {
                        HomeScene.PlaySound(SoundId.SE_0010_OK);
                        StartCoroutine(CloseNameInput(true));
                    }
                    break;
            }
        }

        /// <summary>
        /// Public so that MenuWindow.CloseInputWindow can dismiss the editor with change false,
        /// which skips the dialog and the API call and just destroys the window. With change true
        /// the order is: hide, confirmation dialog, API call, then save or show the editor again.
        /// </summary>
        public IEnumerator CloseNameInput(bool change)
        {
            HomeScene.PlaySound(SoundId.SE_0060_Close);

            playerNameInput.HideWindow(false);

            // The confirmation dialog opens only after the editor has finished hiding.
            yield return new WaitUntil(() => !playerNameInput.IsShowing);

            if (change)
            {
                string name = playerNameInput.Name;

                string text = string.Format(ResourceManager.TextDatabase.GetCommonText("MenuPlayerChangeNameConfirm"), name);
                var dialogInfo = new DialogInfo(text);
                AppClient.Instance.OpenDialog(dialogInfo, 0, false);
                yield return new WaitUntil(() => !AppClient.Instance.IsDialogActive);

                bool ok;
                // Only a dialog result of 1 sends the request; any other result counts as a
                // failure and shows the editor again.
                if (AppClient.Instance.DialogResult == 1)
                {
                    var webApi = WebApiManager.StartApiPlayerName(name);
                    yield return new WaitUntil(() => webApi.IsDone);

                    // Any status other than WebApiStatus.OK leaves local data and the label
                    // unchanged.
                    ok = webApi.StatusCode == WebApiStatus.OK;
                }
                else
                {
                    ok = false;
                }

                if (ok)
                {
                    // Saves the name locally and reloads PlayerData, so later reads of
                    // ResourceManager.PlayerData return the new value.
                    AppClient.SavePlayerName(name);
                    AppClient.LoadPlayerData(ResourceManager.PlayerData);
                    textName.text = name;
                }
                else
                {
                    // On a declined dialog or a failed request the same window is shown again and
                    // kept, so the user can edit and retry; yield break skips the Destroy below.
                    playerNameInput.ShowWindow(1);
                    yield break;
                }
            }

            // Reached after a cancel or a successful save.
            Destroy(playerNameInput.gameObject);
        }

        /// <summary>
        /// Same flow as openNameInput, but for the greeting: the editor uses ShowWindow(0) and the
        /// buttons under ButtonRoot[0].
        /// </summary>
        private IEnumerator openGreetingsInput(string greetings)
        {
            var obj = Instantiate(greetingsInputPrefab, transform, false);
            greetingsInput = obj.GetComponent<PlayerNameInputWindow>();
            greetingsInput.Name = greetings;

            var canvas = greetingsInput.GetComponent<Canvas>();
            if (canvas != null)
            {
                canvas.sortingLayerID = -563598801;
            }

            yield return new WaitUntil(() => !greetingsInput.IsShowing);

            greetingsInput.ShowWindow(0);
            var btn = greetingsInput.ButtonRoot[0].GetComponentsInChildren<Button>();
            for (int i = 0; i < btn.Length; i++)
            {
                int id = i;
                btn[i].onClick.AddListener(() => { onClickedGreetingsInput(id); });
            }
        }

        /// <summary>
        /// Mirrors onClickedNameInput: 0 cancels, and 1 closes only when NameCheck accepts the
        /// text.
        /// </summary>
        private void onClickedGreetingsInput(int id)
        {
            switch (id)
            {
                case 0: // 戻る.
                    HomeScene.PlaySound(SoundId.SE_0030_Cancel);
                    StartCoroutine(CloseGreetingsInput(false));
                    break;
                case 1: // 確定.
                    if (greetingsInput.NameCheck())
                    {
                        HomeScene.PlaySound(SoundId.SE_0010_OK);
                        StartCoroutine(CloseGreetingsInput(true));
                    }
                    break;
            }
        }

        /// <summary>
        /// Same sequence as CloseNameInput, but the greeting is sent with StartApiPlayerGreetings
        /// and saved with SavePlayerGreetings. The confirmation text uses the same common text key
        /// as the name change.
        /// </summary>
        public IEnumerator CloseGreetingsInput(bool change)
        {
            HomeScene.PlaySound(SoundId.SE_0060_Close);

            greetingsInput.HideWindow(false);

            yield return new WaitUntil(() => !greetingsInput.IsShowing);

            if (change)
            {
                string greetings = greetingsInput.Name;

                string text = string.Format(ResourceManager.TextDatabase.GetCommonText("MenuPlayerChangeNameConfirm"), greetings);
                var dialogInfo = new DialogInfo(text);
                AppClient.Instance.OpenDialog(dialogInfo, 0, false);
                yield return new WaitUntil(() => !AppClient.Instance.IsDialogActive);

                bool ok;
                if (AppClient.Instance.DialogResult == 1)
                {
                    var webApi = WebApiManager.StartApiPlayerGreetings(greetings);
                    yield return new WaitUntil(() => webApi.IsDone);

                    ok = webApi.StatusCode == WebApiStatus.OK;
                }
                else
                {
                    ok = false;
                }

                if (ok)
                {
                    AppClient.SavePlayerGreetings(greetings);
                    AppClient.LoadPlayerData(ResourceManager.PlayerData);
                    textGreetings.text = greetings;
                }
                else
                {
                    // Shows the greeting editor again in mode 0 and keeps the instance for another
                    // attempt.
                    greetingsInput.ShowWindow(0);
                    yield break;
                }
            }

            Destroy(greetingsInput.gameObject);
        }
    }

} // namespace UI.Home
