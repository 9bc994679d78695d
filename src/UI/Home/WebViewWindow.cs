/*
 * Window page that shows a web view after an opening animation and pauses whatever is behind it
 * while it exists. Start shifts the window on z, hooks up the buttons, and pauses either the menu
 * window or the mansion; OnDestroy resumes the same one. Each Open variant sets the title, plays
 * IN, waits for it to finish, finds the child WebView once, and opens the URL. The news, help and
 * Twitter variants first start a web API request and, if it succeeds, pass its response headers to
 * the web view. Close plays OUT, closes the web view and destroys the window.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Webビュー用のウィンドウ
/// </summary>
namespace UI.Home
{
    public class WebViewWindow : PageBase
    {
        /// <summary>表示ルート</summary>
        public Transform root;

        /// <summary>タイトル用テキスト</summary>
        public TextMeshProUGUI titleText;

        /// <summary>表示/非表示させるボタン</summary>
        public Button[] button;

        /// <summary>Animator</summary>
        public Animator anim;

        /// <summary>MenuWindow</summary>
        private GameObject menuWindow;

        /// <summary>WebView</summary>
        private WebView webView;

        /// <summary>WebView上のボタン制御が終わってるか</summary>
        private bool enableGoback;

        /// <summary>開くときの半永久的なパーティクルのOZ</summary>
        private const float DIALOG_OZ = -50.0f;

        /// <summary>
        /// 開始
        /// </summary>
        private void Start()
        {
            // 半永久的なパーティクルのためパーティクル回避
            Vector3 pos = transform.position;
            // With DIALOG_OZ at -50, a window at z 0 ends up at z -50.
            pos.z += DIALOG_OZ;
            transform.position = pos;

            for (int ii = 0; ii < button.Length; ++ii)
            {
                // Each iteration needs its own copy of the index for the lambda to capture, so
                // button 0 always reports 0.
                var id = ii;
                button[ii].onClick.AddListener(() => { onClicked(id); });
            }
            // Looked up by its clone name. When it is not found, the mansion is paused instead of
            // a menu window, and the same choice decides what OnDestroy resumes.
            this.menuWindow = GameObject.Find("MenuWindow(Clone)");
            this.pauseBackground();
        }

        private void OnDestroy()
        {
            this.resumeBackground();
        }

        private void pauseBackground()
        {
            if(this.menuWindow == null)
            {
                EngineSingleton<AppClient>.Instance.PauseMansion();
            }
            else
            {
                EngineSingleton<AppClient>.Instance.PauseMenuWindow(this.menuWindow);
            }
        }

        private void resumeBackground()
        {
            if(this.menuWindow == null)
            {
                EngineSingleton<AppClient>.Instance.ResumeMansion();
            }
            else
            {
                EngineSingleton<AppClient>.Instance.ResumeMenuWindow();
            }
        }

        /// <summary>
        /// クリックされた
        /// </summary>
        /// <param name="id">id</param>
        private void onClicked(int id)
        {
            // Only id 0 has an action; clicks from other buttons play no sound and do nothing.
            switch (id)
            {
            case 0:
                HomeScene.PlaySound(SoundId.SE_0030_Cancel);

                // 戻れるなら戻ってやんぜ
                if (this.IsReady && this.webView != null && this.webView.CanGoBack && this.enableGoback)
                {
                    // Goes back in page history only after an Open has finished, found a WebView
                    // and allowed going back. Otherwise the window is closed through HomeScene, or
                    // nothing happens if there is no HomeScene instance.
                    this.webView.GoBack();
                }
                else if (HomeScene.Instance != null)
                {
                    HomeScene.Instance.CloseWebViewWindow();
                }
                break;
            }
        }

        /// <summary>
        /// 開く
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="titleText">タイトル文言</param>
        /// <param name="closeAction">閉じた時一度だけ呼ばれるコールバック(開いた後に変更される事があるため別途用意)</param>
        /// <returns>タスクハンドル</returns>
        public IEnumerator Open(string url, string titleText, System.Action closeAction)
        {
            this.titleText.text = titleText;
            HomeScene.PlaySound(SoundId.SE_0050_Open);

            this.anim.Play("IN");
            // One frame is skipped so the Animator has switched to IN before its normalizedTime is
            // tested. Otherwise the previous state's time can end the wait at once.
            yield return null;
            yield return new WaitUntil(() => this.anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f);

            if (this.webView == null)
            {
                // The child WebView is looked up once and cached for later opens and for Close.
                this.webView = this.GetComponentInChildren<WebView>();
            }
            if (this.webView != null)
            {
                this.enableGoback = true;
                this.webView.Open(url, closeAction);
            }

            // IsReady is set even when no WebView was found, so the back button then closes the
            // window instead of going back.
            this.IsReady = true;
        }

        /// <summary>
        /// お知らせを開く
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="titleText">タイトル文言</param>
        /// <param name="closeAction">閉じた時一度だけ呼ばれるコールバック(開いた後に変更される事があるため別途用意)</param>
        /// <returns>タスクハンドル</returns>
        public IEnumerator OpenNews(string url, string titleText, System.Action closeAction)
        {
            this.titleText.text = titleText;
            // The request starts before the animation, so it runs while IN plays.
            var news = WebApiManager.StartWebViewNews(-1);
            HomeScene.PlaySound(SoundId.SE_0050_Open);

            this.anim.Play("IN");
            yield return null;
            yield return new WaitUntil(() => this.anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f);

            if (this.webView == null)
            {
                this.webView = this.GetComponentInChildren<WebView>();
            }
            if (this.webView != null)
            {
                if (news != null)
                {
                    // The URL is not opened until the request is done. If the request fails, the
                    // page still opens, just without the extra headers.
                    yield return new WaitUntil(() => news.IsDone);

                    if (news.StatusCode == WebApiStatus.OK)
                    {
                        // 結果のヘッダを付加
                        var headerFields = news.GetHeaderFields();
                        // The header array holds names and values in alternating slots: index 0 is
                        // a name, 1 its value, 2 the next name, and so on.
                        for (var ii = 0; ii < headerFields.Length; ii += 2)
                        {
                            this.webView.SetHeaderField(headerFields[ii], headerFields[ii + 1]);
                        }
                    }
                }

                this.enableGoback = true;
                this.webView.Open(url, closeAction);
            }

            this.IsReady = true;
        }

        /// <summary>
        /// ヘルプを開く
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="titleText">タイトル文言</param>
        /// <param name="closeAction">閉じた時一度だけ呼ばれるコールバック(開いた後に変更される事があるため別途用意)</param>
        /// <returns>タスクハンドル</returns>
        public IEnumerator OpenHelp(string url, string titleText, System.Action closeAction)
        {
            this.titleText.text = titleText;
            // Same flow as OpenNews, using the help request.
            var help = WebApiManager.StartWebViewHelp(-1);
            HomeScene.PlaySound(SoundId.SE_0050_Open);

            this.anim.Play("IN");
            yield return null;
            yield return new WaitUntil(() => this.anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f);

            if (this.webView == null)
            {
                this.webView = this.GetComponentInChildren<WebView>();
            }
            if (this.webView != null)
            {
                if (help != null)
                {
                    yield return new WaitUntil(() => help.IsDone);

                    if (help.StatusCode == WebApiStatus.OK)
                    {
                        // 結果のヘッダを付加
                        var headerFields = help.GetHeaderFields();
                        for (var ii = 0; ii < headerFields.Length; ii += 2)
                        {
                            this.webView.SetHeaderField(headerFields[ii], headerFields[ii + 1]);
                        }
                    }
                }

                this.enableGoback = true;
                this.webView.Open(url, closeAction);
            }

            this.IsReady = true;
        }

        /// <summary>
        /// Twitterを開く
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="twl">キャンペーンリンクかユーザーリンクか</param>
        /// <param name="titleText">タイトル文言</param>
        /// <param name="closeAction">閉じた時一度だけ呼ばれるコールバック(開いた後に変更される事があるため別途用意)</param>
        /// <returns>タスクハンドル</returns>
        public IEnumerator OpenTwitter(string url, int twl, string titleText, System.Action closeAction)
        {
            this.titleText.text = titleText;
            // twl is cast to the TwitterLink enum to pick the request; the response is handled the
            // same way as for news and help.
            var twitter = WebApiManager.StartWebViewTwitter((WebApiManager.TwitterLink)twl);
            HomeScene.PlaySound(SoundId.SE_0050_Open);

            this.anim.Play("IN");
            yield return null;
            yield return new WaitUntil(() => this.anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f);

            if (this.webView == null)
            {
                this.webView = this.GetComponentInChildren<WebView>();
            }
            if (this.webView != null)
            {
                if (twitter != null)
                {
                    yield return new WaitUntil(() => twitter.IsDone);

                    if (twitter.StatusCode == WebApiStatus.OK)
                    {
                        // 結果のヘッダを付加
                        var headerFields = twitter.GetHeaderFields();
                        for (var ii = 0; ii < headerFields.Length; ii += 2)
                        {
                            this.webView.SetHeaderField(headerFields[ii], headerFields[ii + 1]);
                        }
                    }
                }

                // Unlike the other openers, this one disables going back, so the back button
                // always closes a Twitter page.
                this.enableGoback = false;
                this.webView.Open(url, closeAction);
            }

            this.IsReady = true;
        }

        /// <summary>
        /// 閉じる
        /// </summary>
        /// <returns>タスクハンドル</returns>
        public IEnumerator Close()
        {
            // Waits until the Animator reference is set before playing OUT.
            yield return new WaitUntil(() => this.anim != null);
            HomeScene.PlaySound(SoundId.SE_0060_Close);

            this.anim.Play("OUT");
            // The web view is closed as soon as OUT starts, not after the animation ends.
            if (this.webView != null)
            {
                this.webView.Close();
            }

            yield return null;
            yield return new WaitUntil(() => this.anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f);

            // Destroy takes effect at the end of the frame, so the ResumeMansion below runs first
            // and OnDestroy's resumeBackground runs after it.
            Destroy(this.gameObject);
            EngineSingleton<AppClient>.Instance.ResumeMansion();
        }
    }
}
