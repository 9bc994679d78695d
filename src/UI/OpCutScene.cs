/*
 * Plays the opening cut scene as a Timeline through a PlayableDirector. Play sets IsPlaying and
 * starts a coroutine that loads the timeline asset if needed, hides the main camera, the home
 * scene and the mansion, and plays from the given start time. The coroutine waits until the
 * timeline ends or its time moves back. It then restores the hidden objects, stops the BGM, starts
 * a fade and selects the mansion page. Animation events 200 and 201 start the gacha BGM and then
 * change its volume rate, each at most once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Playables;
using UI.Home;

namespace UI
{
    /// <summary>
    /// オープニングカットシーン.
    /// </summary>
    public class OpCutScene : PageBase
    {
        /// <summary>
        /// True from the Play call until playback has ended and the hidden objects are restored,
        /// just before the fade starts.
        /// </summary>
        public bool IsPlaying { get; private set; } = false;
        [SerializeField]
        public PlayableDirector playableDirector;

        /// <summary>
        /// Highest animation event handled so far. It only rises, so each event acts once, and an
        /// earlier event is ignored after a later one.
        /// </summary>
        private int state = 0;

        void Awake()
        {
            // Set in Awake so it is in place before Start or Play runs.
            DiscardCache = true;
        }

        void Start()
        {
        }

        /// <summary>
        /// startTime is timeline time in seconds; 0 plays from the beginning.
        /// </summary>
        public void Play(double startTime = 0)
        {
            IsPlaying = true;
            StartCoroutine(play(startTime));
        }

        private IEnumerator play(double startTime)
        {
            // The asset is loaded by the name of the director's GameObject, and only when the
            // director has none assigned.
            if (playableDirector.playableAsset == null)
            {
                var res = ResourceManager.LoadAssetAsync<PlayableAsset>(playableDirector.gameObject.name, false);
                yield return new WaitUntil(() => res.IsDone);
                playableDirector.playableAsset = res.GetAsset<PlayableAsset>();
            }

            // Each object is hidden only if it exists, and it is restored under the same checks
            // after playback.
            var mainCamObj = GameObject.FindWithTag("MainCamera");
            if (mainCamObj != null)
            {
                mainCamObj.SetActive(false);
            }
            if (HomeScene.Instance != null)
            {
                HomeScene.Instance.gameObject.SetActive(false);
            }
            if (MansionScene.Instance != null)
            {
                MansionScene.Instance.SetActive(false);
            }

            HomeScene.PlaySound(SoundId.SE_0210_OpCutScene);
            playableDirector.gameObject.SetActive(true);
            playableDirector.time  = startTime;
            playableDirector.Play();

            // Two frames pass before the reference time is read, so the director has started
            // advancing.
            yield return null;
            yield return null;

            // prev is read once here and never updated, so the loop also ends if the time drops
            // below its value from two frames in, as when a looping timeline wraps to the start.
            // For example, with a 30-second timeline started at 0 and prev at 0.03, playback ends
            // at 30 or when time falls back below 0.03.
            var prev = playableDirector.time;
            while (true)
            {
                yield return null;
                // 再生終了するか再生時間が戻ったら再生終了.
                if (playableDirector.time >= playableDirector.duration || playableDirector.time < prev)
                {
                    break;
                }
            }

            if (HomeScene.Instance != null)
            {
                HomeScene.Instance.gameObject.SetActive(true);
            }
            if (MansionScene.Instance != null)
            {
                MansionScene.Instance.SetActive(true);
            }
            if (mainCamObj != null)
            {
                mainCamObj.SetActive(true);
            }

            if (mainCamObj != null)
            {
                mainCamObj.SetActive(true);
            }

            // Stops the BGM, including the gacha track started by event 200.
            EngineSingleton<CriAudioManager>.Instance.StopBGM();

            IsPlaying = false;

            // カットシーンでフェードアウト
            UIManager.FadeController.StartState(FadeController.EState.Black, true, 1.0f);
            // Switched off again; play activates it on the next run.
            playableDirector.gameObject.SetActive(false);

            // 本拠地シーンに切り替え.
            Selected = PageId.Mansion;
        }
        
        /// AnimationEventから.
        public void OnAnimEvent(int n)
        {
            // Only events 200 and 201 are handled; any other number is ignored.
            switch (n)
            {
                // ホームに戻って過去ガチャモーダルが表示されている段階
                case 200:
                    if (state < 200)
                    {
                        state = 200;
                        EngineSingleton<CriAudioManager>.Instance.PlayBGM(SoundId.BGM_03_Gasha);
                    }
                    break;
                // 再生完了したので過去ガチャモーダルを隠す
                case 201:
                    // Acts once even if event 201 fires again, and it also keeps a later event 200
                    // from restarting the gacha BGM.
                    if (state < 201)
                    {
                        state = 201;
                        EngineSingleton<CriAudioManager>.Instance.SetBGMVolumeRate(0, 1.5f);
                    }
                    break;
            }
        }
    }

} // namespace UI
