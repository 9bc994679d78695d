/*
 * Shows information for a room that has a guest: a gauge group, two character icon slots and a
 * background. Start collects these objects, hides them, fetches the small icon prefab and then
 * sets IsReady. Activate stores the room and hides the objects again. Each time the component is
 * enabled, onEnable waits for a room and the object list. If a guest is present, it loads the
 * owner and guest icons and reveals the objects. OnDisable destroys the icons created, so they are
 * rebuilt on every enable.
 */
using UnityEngine;
using TMPro;
using Mansion3d;
using System.Collections;
using System.Collections.Generic;

//================================================================================
// HOME部屋情報
//================================================================================
namespace UI.Home
{
    public class UIRoomInfo : MonoBehaviour
    {
        public CanvasGroup canvasGroup;
        public TextMeshProUGUI levelText;
        public CommonGauge bar;
        public Transform[] chrRoot;
        public GameObject bg;

        /// <summary>
        /// Set at the end of Start; loadIcon and OnDisable depend on it because objIcon and chrIcon
        /// are created there.
        /// </summary>
        public bool IsReady { get; private set; } = false;   // 初期化完了
        /// <summary>
        /// True from Activate, when the room has a guest, until the next enable coroutine ends;
        /// that coroutine clears it whether or not anything was shown.
        /// </summary>
        public bool IsPlaying { get; private set; } = false;  // 表示中フラグ

        GameObject objIcon;
        /// <summary>
        /// Slot 0 holds the owner icon and slot 1 the guest icon, matching chrRoot.
        /// </summary>
        CharacterIcon[] chrIcon;

        /// <summary>
        /// Holds the gauge group (the bar's grandparent), both icon roots and bg; all four are
        /// shown and hidden together.
        /// </summary>
        List<GameObject> objs;
        MansionRoom room;

        System.Func<bool> ready;

        IEnumerator Start()
        {
            objs = new List<GameObject>();
            objs.Add(bar.transform.parent.parent.gameObject);
            objs.Add(chrRoot[0].gameObject);
            objs.Add(chrRoot[1].gameObject);
            objs.Add(bg);

            for (int i = 0, max = objs.Count; i < max; i++)
            {
                if (objs[i].activeSelf == true)
                {
                    objs[i].SetActive(false);
                }
            }

            objIcon = HomeScene.Instance.GetCharacterIconObj("CharacterIconS");

            chrIcon = new CharacterIcon[2];

            IsReady = true;
            yield break;
        }

        void Update()
        {
        }

        public void Activate(MansionRoom room, System.Func<bool> ready)
        {
            this.room = room;
            this.ready = ready;
            IsPlaying = room.GuestId != 0;   // この関数が間に合わない可能性がある

            // objs is null until Start has run, so an Activate before Start skips this loop.
            for (int i = 0, max = objs != null ? objs.Count : 0; i < max; i++)
            {
                if (objs[i].activeSelf == true)
                {
                    objs[i].SetActive(false);
                }
            }
        }

        void OnEnable()
        {
            StartCoroutine(onEnable());
        }

        IEnumerator onEnable()
        {
            // Enabling can happen before Start or Activate, so the work waits here. A room stored
            // by an earlier Activate remains, so re-enabling shows it again.
            yield return new WaitUntil(() => room != null && objs != null);

            // With no guest, no icons are loaded and the objects stay hidden.
            if (room.GuestId > 0)
            {
                var ids = new ulong[] { room.OwnerId, room.GuestId };
                for (int i = 0; i < 2; i++)
                {
                    // An id of 0 leaves that slot empty.
                    if (ids[i] > 0)
                    {
                        StartCoroutine(loadIcon(i, ids[i]));
                    }
                }

                for (int i = 0, max = objs.Count; i < max; i++)
                {
                    if (objs[i].activeSelf == false)
                    {
                        objs[i].SetActive(true);
                    }
                }
            }

            IsPlaying = false;
        }

        void OnDisable()
        {
            if (IsReady)
            {
                if (room != null)
                {
                    // 破棄処理
                    for (int i = 0; i < 2; i++)
                    {
                        // Only slots that loadIcon filled are destroyed.
                        if (chrIcon[i] != null)
                        {
                            Destroy(chrIcon[i].gameObject);
                        }
                    }
                }
            }
        }

        IEnumerator loadIcon(int n, ulong unit_id)
        {
            // objIcon and chrIcon are created in Start, so instantiation waits for it.
            yield return new WaitUntil(() => IsReady);

            var obj = Instantiate(objIcon, chrRoot[n], false);
            chrIcon[n] = obj.GetComponent<CharacterIcon>();
            chrIcon[n].ActivateLevelText(false);
            yield return chrIcon[n].Setup(unit_id, false, 0);
            // Only slot 1, the guest, gets the guest tag, and only after Setup has finished.
            chrIcon[n].ActivateGuestTag(n == 1);
        }

        bool isSkip()
        {
            return isClickedAny();
        }

        bool isClickedAny()
        {
            // Reports whether any touch ended this frame; mouse input is not read.
            for (int i = 0; i < Input.touchCount; i++)
            {
                if (Input.touches[i].phase == TouchPhase.Ended)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
