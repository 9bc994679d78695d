/*
 * Shows a damage number in one of two styles: yellow ("NormalDamage" on NormalCount) or blue
 * ("RushDamage" on RushCount). Each Show call activates the object, starts WaitTimer and sets the
 * canvas order so yellow draws one above blue. Update counts WaitTimer down with game time, pins
 * the popup at the position fixed at show time, and deactivates it once the timer runs out. The
 * int and ulong overloads act the same.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class DamagePopup : EngineBehaviour
    {
        public Animator Animator;

        public Text NormalCount;
        public Text RushCount;

        public Canvas SelfCanvas;
        /// <summary>
        /// Sorting order from the inspector, kept so each Show can set the order relative to it.
        /// </summary>
        int baseLayer;

        public float WaitTimer { get; private set; }
        public float BlueShowTime;
        public float YelloShowTime;

        /// <summary>
        /// Moves the popup 1000 units along negative z from its base position.
        /// </summary>
        Vector3 zOffset = new Vector3(0, 0, -1000f);
        Vector3 showPos;
        Vector3 baseShowPos;

        /// <summary>
        /// True while the timer runs or the object is still active.
        /// </summary>
        public bool IsVisible { get { return WaitTimer > 0 || gameObject.activeSelf; } }

        public void SetBasePos(Vector3 pos)
        {
            baseShowPos = pos;
        }

        void Awake()
        {
            baseLayer = SelfCanvas.sortingOrder;
        }

        void Update()
        {
            if (WaitTimer > 0)
            {
                WaitTimer -= Engine.GameDeltaTime;
                // The popup is placed only here, not in the Show calls, and this overrides any
                // other move of the transform while the timer runs.
                if (transform.position != showPos)
                {
                    transform.position = showPos;
                }
            }
            else
            {
                // Once deactivated, Update stops running until a Show call turns the object on
                // again.
                gameObject.SetActive(false);
            }
        }

        public void ShowYellow(ulong damage)
        {
            gameObject.SetActive(true);
            // SetBasePos must come first; the position is fixed here, so a later SetBasePos does
            // not move a popup already showing.
            showPos = baseShowPos + zOffset;

            NormalCount.text = "" + damage;
            WaitTimer = YelloShowTime;
            Animator.Play("NormalDamage");
            SelfCanvas.sortingOrder = baseLayer + 1;
        }

        public void ShowYellow(int damage)
        {
            gameObject.SetActive(true);
            showPos = baseShowPos + zOffset;

            NormalCount.text = "" + damage;
            WaitTimer = YelloShowTime;
            Animator.Play("NormalDamage");
            SelfCanvas.sortingOrder = baseLayer + 1;
        }

        public void ShowBlue(ulong damage)
        {
            gameObject.SetActive(true);
            showPos = baseShowPos + zOffset;

            RushCount.text = "" + damage;
            WaitTimer = BlueShowTime;
            Animator.Play("RushDamage");
            SelfCanvas.sortingOrder = baseLayer;
        }

        public void ShowBlue(int damage)
        {
            gameObject.SetActive(true);
            showPos = baseShowPos + zOffset;

            RushCount.text = "" + damage;
            WaitTimer = BlueShowTime;
            Animator.Play("RushDamage");
            SelfCanvas.sortingOrder = baseLayer;
        }
    }
}
