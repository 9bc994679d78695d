/*
 * Runs the in-room screenshot button. It slides the button in once the camera is zoomed. On a
 * click, it hides the room's components, plays the frame's out animation, captures the screen to a
 * PNG in persistent data and copies it into a public Android pictures folder. Setup must be called
 * first, because it finds the Button and Animator and registers the click and pointer handlers.
 * The static IsBusy flag is raised for the whole takeScreenshot sequence. After a save, a dialog
 * can lead to sharing; on failure a failure dialog is shown.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using SocialConnector;
using Mansion3d;
using UnityEngine.EventSystems;
using System;
using System.IO;

//================================================================================
// 部屋のスクリーンショットを撮る
//================================================================================
namespace UI.Home
{
    public class UIScreenshot : MonoBehaviour
    {
        /// <summary>
        /// Static, so one value is shared by every instance; true from the start of takeScreenshot
        /// until its final step.
        /// </summary>
        public static bool IsBusy { get; private set; }

        MansionCamera cam3d;

        Button button;
        Animator anim;

        Mansion mansion;

        PremiumRoom prm_room;

        public void Setup(MansionCamera cam3d)
        {
            this.cam3d = cam3d;

            // 部屋内UIを下げた分ボタンも下げる
            var pos = transform.localPosition;
            // Applied on each call, so calling Setup twice shifts the button twice.
            pos.y += HomeScene.Instance.header_dfy;
            transform.localPosition = pos;

            button = GetComponentInChildren<Button>(true);
            anim = GetComponent<Animator>();
            // The button starts hidden; activate(true) later plays ON.
            anim.Play("OFF");

            button.onClick.AddListener(() => OnClicked());

            // タッチが有効なオブジェクト
            var trigger = this.GetComponent<EventTrigger>();
            // An existing EventTrigger is reused, and the enter and exit entries are added to it.
            if (trigger == null)
            {
                trigger = gameObject.AddComponent<EventTrigger>();
            }
            // Enter and exit toggle a HomeScene flag while the pointer is over the button.
            var onEnter = new EventTrigger.Entry();
            onEnter.eventID = EventTriggerType.PointerEnter;
            onEnter.callback.AddListener(OnPointerEnter);
            trigger.triggers.Add(onEnter);

            var onExit = new EventTrigger.Entry();
            onExit.eventID = EventTriggerType.PointerExit;
            onExit.callback.AddListener(OnPointerExit);
            trigger.triggers.Add(onExit);
        }

        public void Activate(bool active, Mansion mansion = null)
        {
            // Each overload sets only its own target, so a mansion stored earlier stays when a
            // premium room is activated, and vice versa; takeScreenshot checks both.
            this.mansion = mansion;
            StartCoroutine(activate(active));
        }

        public void Activate(bool active, PremiumRoom prm_room = null)
        {
            this.prm_room = prm_room;
            StartCoroutine(activate(active));
        }

        IEnumerator activate(bool active)
        {
            if (active)
            {
                // With no camera the button shows at once; otherwise it waits until the camera
                // reports it is zoomed.
                yield return new WaitUntil(() => cam3d == null || cam3d.IsZoomed);
                anim.Play("ON");
            }
            else
            {
                anim.Play("OFF");
            }
        }

        void OnPointerEnter(BaseEventData eventData)
        {
            if(HomeScene.Instance != null)
            {
                HomeScene.Instance.IsTouchedScreeshotButton = true;
            }
        }

        void OnPointerExit(BaseEventData eventData)
        {
            if (HomeScene.Instance != null)
            {
                HomeScene.Instance.IsTouchedScreeshotButton = false;
            }
        }

        void OnClicked()
        {
            // Clicks during a scene fade are ignored.
            if (HomeScene.TransitionCtl.IsFadeActive)
            {
                return;
            }

            StartCoroutine(takeScreenshot());
        }

        IEnumerator takeScreenshot()
        {
            IsBusy = true;
            
            HomeScene.PlaySound(SoundId.SE_1240_PhotoButton);

            // カットイン演出でない場合の処理
            MansionRoom room = mansion != null ? mansion.Current : null;
            // Room components are hidden only when a mansion is set; the flag set next keeps them
            // hidden until this sequence restores them.
            if (room != null)
            {
                room.ActivateComponents(false);
                room.IgnoreActivateControll = true;   // 外部から非表示にされている際に再表示を防ぐ
            }

            // Hides the button before the capture and waits for that call to return.
            yield return activate(false);

            // 比較画像表示のためアニメーション尻尾部分を表示
            var lastAnimName = HomeScene.Instance.LastFrameAnimName;
            // The frame's out animation runs for a mansion not in a cut-in, or for a premium room.
            // The extra null yield lets the Animator enter the new state before normalizedTime is
            // read; otherwise it could still report the previous state.
            if ((mansion != null && !mansion.IsPlayingCutIn) || prm_room != null)
            {
                HomeScene.Instance.PlayAnimOut();
                yield return null;
                yield return new WaitUntil(() => HomeScene.Instance.frameAnim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f);
            }

            //許可取れないけど、撮影は可能にする
            var permission = true;

            if (permission)
            {
                // Returns only after capture, saving and any dialog and share have finished.
                yield return captureScreenshot();
            }
            else
            {
                string msg = ResourceManager.TextDatabase.GetCommonText("MansionScreenshotNotPermitted");
                EngineSingleton<AppClient>.Instance.OpenDialog(new DialogInfo(msg, 1), 0);
                yield return new WaitUntil(() => !EngineSingleton<AppClient>.Instance.IsDialogActive);
            }

            if(HomeScene.Instance != null)
            {
                HomeScene.Instance.IsTouchedScreeshotButton = false;
            }
            // 比較画像表示のため元のフレームに戻す
            if ((mansion != null && !mansion.IsPlayingCutIn) || prm_room != null)
            {
                // Plays back the frame animation recorded in lastAnimName before the out
                // animation.
                HomeScene.Instance.PlayAnimIn(lastAnimName, false);
            }

            if (room != null)
            {
                // Undoes the hide above: components are shown, then outside control is allowed
                // again.
                room.ActivateComponents(true);
                room.IgnoreActivateControll = false;
            }

            // Shows the button again, once more waiting for the camera zoom.
            yield return activate(true);

            IsBusy = false;
        }

        IEnumerator shareScreenshot(string fullname)
        {
            string msg = ResourceManager.TextDatabase.GetCommonText("MansionScreenshotShareText");
            string url = ResourceManager.TextDatabase.GetCommonText("MansionScreenshotShareUrl");
            // Shares the share text, the URL text and the PNG path in persistent data, written
            // earlier by captureScreenshot.
            SocialConnector.SocialConnector.Share(msg, url, fullname);
            yield break;
        }

        IEnumerator captureScreenshot()
        {
            // キャプチャする
            string filename = "Screenshot" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".png";
            // The name carries a 14-digit local timestamp down to the second, so two shots in the
            // same second get the same name.
            string fullname = Application.persistentDataPath + "/" + filename;

            // 撮影対象以外の古いファイルを削除
            var files = Directory.GetFiles(Application.persistentDataPath, "Screenshot*.png");
            // Every Screenshot*.png in persistent data is deleted before the new file is written,
            // so only the latest capture is kept there.
            for (int i = 0; i < files.Length; i++)
            {
                File.Delete(files[i]);
            }

            // ReadPixels has to run after the frame has finished rendering, so the capture waits
            // for the end of the frame.
            yield return new WaitForEndOfFrame();

            // The texture covers the whole screen and is destroyed right after encoding, so only
            // the PNG bytes remain.
            var Screenshot = new Texture2D(Screen.width, Screen.height);
            Screenshot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
            Screenshot.Apply();

            byte[] bin = Screenshot.EncodeToPNG();
            Destroy(Screenshot);

            // ok records whether the persistent copy was written; if it is false, the public copy
            // is skipped and the failure dialog follows.
            bool ok = false;
            try
            {
                File.WriteAllBytes(fullname, bin);
                ok = true;
            }
            catch (Exception)
            {
                ok = false;
            }

            yield return null;

            bool save_success = ok;
            if (ok)
            {
                byte[] pngBytes = System.IO.File.ReadAllBytes(fullname);

                string outputPath = null;

                // Despite its name, this variable wraps android.os.Environment. The target folder
                // is found in three passes over the Pictures and DCIM public directories.
                using (var unityPlayer = new AndroidJavaClass("android.os.Environment"))
                {
                    //CPとの協議で分岐無しでOKになった
                    string[] names = {"DIRECTORY_PICTURES", "DIRECTORY_DCIM"};
                    string name = "/JOJOPP";
                    string dirString = null;

                    // Pass 1 picks the first of Pictures or DCIM that already contains the app
                    // folder, so an earlier save location is reused.
                    for (int i = 0; i < names.Length; ++i)
                    {
                        using (var dlw = unityPlayer.CallStatic<AndroidJavaObject>("getExternalStoragePublicDirectory", unityPlayer.GetStatic<string>(names[i])))
                        {
                            var path = dlw.Call<string>("toString");
                            string tmp = path + name;

                            if (Directory.Exists(tmp))
                            {
                                dirString = tmp;
                                break;
                            }
                        }
                    }

                    if (dirString == null)
                    {
                        // Pass 2 creates the app folder in the first base directory that exists; a
                        // failed create resets dirString and the next directory is tried.
                        for (int i = 0; i < names.Length; ++i)
                        {
                            using (var dlw = unityPlayer.CallStatic<AndroidJavaObject>("getExternalStoragePublicDirectory", unityPlayer.GetStatic<string>(names[i])))
                            {
                                var path = dlw.Call<string>("toString");

                                if (Directory.Exists(path))
                                {
                                    dirString = path + name;
                                    try
                                    {
                                        Directory.CreateDirectory(dirString);
                                        break;
                                    }
                                    catch (Exception)
                                    {
                                        dirString = null;
                                    }
                                }
                            }
                        }
                    }

                    //デフォルトの写真ディレクトリに作るフォルダを作る
                    if (dirString == null)
                    {
                        // Pass 3 creates the folder under Pictures even if that base was not
                        // found; a failure leaves dirString null, and the save counts as failed.
                        using (var dlw = unityPlayer.CallStatic<AndroidJavaObject>("getExternalStoragePublicDirectory", unityPlayer.GetStatic<string>(names[0])))
                        {
                            var path = dlw.Call<string>("toString");
                            dirString = path + name;
                            try
                            {
                                Directory.CreateDirectory(dirString);
                            }
                            catch (Exception)
                            {
                                dirString = null;
                            }
                        }
                    }

                    if (dirString != null)
                    {
                        // Any write error clears outputPath, which marks the save as failed below.
                        outputPath = dirString + "/" + filename;
                        try
                        {
                            File.WriteAllBytes(outputPath, pngBytes);
                        }
                        catch (DirectoryNotFoundException)
                        {
                            outputPath = null;
                        }
                        catch (Exception)
                        {
                            outputPath = null;
                        }
                    }
                }
                if (outputPath != null)
                {
                    // Polls for up to about 5 seconds of frame time for the file to appear, then
                    // asks the media scanner to index it. If the file never appears, the save
                    // still counts as successful, because only outputPath is checked.
                    float wait = 5f;
                    while ((wait -= Time.deltaTime) > 0f)
                    {
                        yield return null;
                        if (File.Exists(outputPath))
                        {
                            scanFile(outputPath);
                            break;
                        }
                    }
                }
                save_success = outputPath != null;
            }

            if (save_success)
            {
                // The analytics event is recorded only for a successful save.
                GrowthPush.GetInstance().TrackEvent("TakePhoto");

                string msg = ResourceManager.TextDatabase.GetCommonText("MansionScreenshotSaved");
                EngineSingleton<AppClient>.Instance.OpenDialog(new DialogInfo(msg, 2), 0);
                yield return new WaitUntil(() => !EngineSingleton<AppClient>.Instance.IsDialogActive);

                // A DialogResult of 1 after the saved dialog starts sharing; the file shared is
                // the persistent-data copy, not the public one.
                if (EngineSingleton<AppClient>.Instance.DialogResult == 1)
                {
                    yield return shareScreenshot(fullname);
                }
            }
            else
            {
                string msg = ResourceManager.TextDatabase.GetCommonText("MansionScreenshotFailure");
                EngineSingleton<AppClient>.Instance.OpenDialog(new DialogInfo(msg, 1), 0);
                yield return new WaitUntil(() => !EngineSingleton<AppClient>.Instance.IsDialogActive);
            }
        }

        /// <summary>
        /// AndroidのMediaScannerConnectionをつかって、端末内のファイルをスキャンさせてギャラリーに反映させます。
        /// </summary>
        static void scanFile(string path, string mimeType = null)
        {
            // Gets the application context from Unity's current activity and calls
            // MediaScannerConnection.scanFile statically with a one-path array. A null mimeTypes
            // array leaves the type to the scanner, and the null callback means no completion is
            // reported.
            using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    using (var context = activity.Call<AndroidJavaObject>("getApplicationContext"))
                    {
                        // MediaScannerConnectionのインスタンスが生成(作成)されます
                        using (var conn = new AndroidJavaClass("android.media.MediaScannerConnection"))
                        {
                            using (var Environment = new AndroidJavaClass("android.os.Environment"))
                            {
                                // ルートディレクトリパスの取得
                                using (var ex_root = Environment.CallStatic<AndroidJavaObject>("getExternalStorageDirectory"))
                                {
                                    var mimeTypes = mimeType != null ? new string[] { mimeType } : null;

                                    // MediaScannerConnectionのスキャン開始
                                    conn.CallStatic("scanFile", context, new string[] { path }, mimeTypes, null);
                                }
                            }
                        }
                    }
                }
            }

            // こいつが吸い取るので呼んでおく
            Handheld.StopActivityIndicator();
        }
    }
}
