/*
 * Shows current stamina as star icons, a +N label for stamina beyond the star count, and a
 * countdown to the next recovery while stamina is below five. Start hides all stars, waits for
 * master data and forces the first draw. After that, Update redraws every frame. Setting Pause
 * freezes the stars and the overflow label, but the countdown keeps updating.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.EventSystems;

namespace UI.Home
{
    /// <summary>
    ///  スタミナ
    /// </summary>
    public class UIStamina : MonoBehaviour
    {
        public GameObject[] star;
        public Text over;
        public GameObject timeTag;
        public Text timeText;

        public bool Pause { get; set; }     // スタミナ回復タイマー停止

        /// <summary>
        /// -1 means not yet drawn; Update skips until the forced draw in Start sets a real value.
        /// </summary>
        int stamina = -1;

        IEnumerator Start()
        {
            for (int i = 0; i < star.Length; i++)
            {
                star[i].SetActive(false);
            }

            yield return new WaitUntil(() => ResourceManager.IsMasterDataReady);
            updateStamina(true);
        }

        void Update()
        {
            if (ResourceManager.IsMasterDataReady && stamina >= 0)
            {
                updateStamina();
            }
        }

        void updateStamina(bool force = false)
        {
            var data = ResourceManager.PlayerData;

            if(Pause)   // 回復タイマー停止の場合表示を変えない
            {
            }
            else if (stamina != data.Stamina || force)
            {
                stamina = data.Stamina;

                for (int i = 0; i < star.Length; i++)
                {
                    // Star i is lit when i < stamina: for example, stamina 3 with 5 stars lights
                    // stars 0 to 2.
                    if (i < stamina)
                    {
                        if (!star[i].activeSelf)
                        {
                            star[i].SetActive(true);
                        }
                    }
                    else
                    {
                        if (star[i].activeSelf)
                        {
                            star[i].SetActive(false);
                        }
                    }
                }

                // Example: stamina 7 with 5 stars gives num 2, shown as "+2" by the positive
                // section of the format.
                var num = stamina - star.Length;
                if (num > 0)
                {
                    if (!over.gameObject.activeSelf)
                    {
                        over.gameObject.SetActive(true);
                    }
                    over.text = num.ToString("+#;-#;0");
                }
                else
                {
                    if (over.gameObject.activeSelf)
                    {
                        over.gameObject.SetActive(false);
                    }
                }
            }

            // Uses the cached stamina, which Pause keeps from changing; at 5 or more the timer is
            // hidden.
            if (stamina < 5)
            {
                if (!timeTag.activeSelf)
                {
                    timeTag.SetActive(true);
                }
                // The time is truncated to whole seconds and then raised by one: for example,
                // 125.4 gives 126 and shows 02:06.
                int next = (int)data.StaminaNextRecoveryTime + 1;
                timeText.text = string.Format("{0:00}:{1:00}", next / 60, next % 60);
            }
            else
            {
                if (timeTag.activeSelf)
                {
                    timeTag.SetActive(false);
                }
            }
        }
    }
}
