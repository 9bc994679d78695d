/*
 * Shows the home screen's premium room button once master data has loaded and the server flag
 * enables it. Each frame after that, it switches the button's icon and badges according to the
 * list of registered premium rooms. Start only reveals the button and the parent of the first
 * badge. Update does the rest, and does nothing while the button is inactive. The state field
 * keeps the current icon choice, so the sprite and first badge change only when the room count
 * crosses zero. When rooms exist, the limited-period badge takes precedence over the badge that
 * counts rooms whose is_release is false.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
namespace UI.Home
{
    /// <summary>
    /// プレミアムルームボタンコンポーネント
    /// </summary>
    public class UIPremiumRoomButton : MonoBehaviour
    {
        public Button button;
        /// <summary>
        /// Indexed by state: element 0 is used while rooms are registered, element 1 while none
        /// are.
        /// </summary>
        public Sprite[] baseSprite;
        public Image icon;
        /// <summary>
        /// Element 0 is shown while no rooms are registered. Element 1 counts rooms with is_release
        /// false, and element 2 counts limited-period rooms.
        /// </summary>
        public Image[] badge;
        /// <summary>
        /// Starts at 0 before any check, so the first Update that sees zero rooms moves it to 1 and
        /// swaps the sprite.
        /// </summary>
        int state = 0;    // 0…アクティブ、1…非アクティブ
        IEnumerator Start()
        {
            // Until master data is ready nothing is changed; if the flag is false the button keeps
            // the active state the scene gave it.
            yield return new WaitUntil(() => ResourceManager.IsMasterDataReady);
            if (WebApiManager.IsEnablePremiumRoom == true)
            {
                button.gameObject.SetActive(true);
                badge[0].transform.parent.gameObject.SetActive(true);
            }
        }

        void Update()
        {
            if(!ResourceManager.IsMasterDataReady)
            {
                return;
            }

            if(button.gameObject.activeSelf)
            {
                // Fetched every frame while the button is visible; a null result is counted as
                // zero rooms.
                PremiumRoomInfo[] premiumRooms = AppClient.GetPremiumRooms();

                int registeredNum = premiumRooms != null ? premiumRooms.Length : 0;
                // Transitions happen only when the count crosses zero. For example, state 0 with 0
                // rooms switches to sprite 1 and shows badge 0, and when a room later appears it
                // returns to sprite 0 and hides badge 0.
                switch(state)
                {
                    case 0:
                        if(registeredNum == 0)
                        {
                            state = 1;
                            icon.sprite = baseSprite[state];
                            // Each SetActive in this method is guarded by an activeSelf check, so
                            // the call happens only on an actual change.
                            if(!badge[0].gameObject.activeSelf)
                            {
                                badge[0].gameObject.SetActive(true);
                            }
                        }
                        break;
                    case 1:
                        if(registeredNum > 0)
                        {
                            state = 0;
                            icon.sprite = baseSprite[state];
                            if(badge[0].gameObject.activeSelf)
                            {
                                badge[0].gameObject.SetActive(false);
                            }
                        }
                        break;
                }

                // バッジ表示
                if(state == 0)
                {
                    // Counting runs only in state 0, after the transition above. A room with a
                    // positive event id counts as limited-period even if unreleased, and no room
                    // is counted twice.
                    int criticalNum = 0;
                    int releaseNum = 0;

                    for(int i = 0; i < registeredNum; i++)
                    {
                        var premiumRoom = premiumRooms[i];
                        if(premiumRoom.prm_bonds_event_id > 0)
                        {
                            // 期間限定
                            criticalNum++;
                        }
                        else if(!premiumRoom.is_release)
                        {
                            releaseNum++;
                        }
                    }
                    // Example: two rooms, one with event id 3 and one with event id 0 and
                    // is_release false, give 1 and 1, so badge 2 is shown and badge 1 hidden.
                    if(criticalNum > 0)
                    {
                        // 期間限定のバッジを優先して表示
                        if(badge[1].gameObject.activeSelf)
                        {
                            badge[1].gameObject.SetActive(false);
                        }
                        if(!badge[2].gameObject.activeSelf)
                        {
                            badge[2].gameObject.SetActive(true);
                        }
                    }
                    else if(releaseNum > 0)
                    {
                        if(!badge[1].gameObject.activeSelf)
                        {
                            badge[1].gameObject.SetActive(true);
                        }

                        if(badge[2].gameObject.activeSelf)
                        {
                            badge[2].gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        if(badge[1].gameObject.activeSelf)
                        {
                            badge[1].gameObject.SetActive(false);
                        }

                        if(badge[2].gameObject.activeSelf)
                        {
                            badge[2].gameObject.SetActive(false);
                        }
                    }
                }
            }
        }
    }
}
