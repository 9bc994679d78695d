/*
 * Shows a combo count popup at a given position and drives its enter and exit animations on
 * MainAnimator. ShowCombo writes the count, swaps in a special sprite and text animation when the
 * count matches an ImageList entry, and plays "IN". StartHide plays "OUT" sped up or slowed so it
 * ends in a given time, using the clip length read in Awake. PauseAnim freezes the animator.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace UI
{
    public class ComboPopup : EngineBehaviour
    {
        public float HideAnimDuration { get; private set; }
        public bool IsPlayingHide { get; private set; }

        public Animator MainAnimator;
        public Image ComboTxtImage;
        public Text ComboText;
        public Animator TextAnimator;

        [Serializable]
        public class ComboImage
        {
            public int Count;
            public Sprite Image;
        }

        public ComboImage[] ImageList;


        void Awake() 
        {
            // Looks up the "OUT" clip once to learn its length; if no clip has that name,
            // HideAnimDuration stays 0.
            foreach (var clip in MainAnimator.runtimeAnimatorController.animationClips)
            {
                if (clip.name == "OUT")
                {
                    HideAnimDuration = clip.length;
                    break;
                }
            }
        }

        public void ShowCombo(int count, Vector3 pos)
        {
            gameObject.transform.position = pos;
            ComboText.text = "" + count;
            var textname = "NormalNum";
            // Hidden first so a sprite from an earlier special combo does not stay up when this
            // count matches no entry; the first matching entry wins.
            ComboTxtImage.gameObject.SetActive(false);
            foreach (var d in ImageList)
            {
                if (count == d.Count)
                {
                    ComboTxtImage.gameObject.SetActive(true);
                    ComboTxtImage.overrideSprite = d.Image;
                    textname = "SpecialNum";
                    break;
                }
            }
            TextAnimator.Play(textname);
            // Speed is reset because StartHide or PauseAnim may have left it changed or at zero.
            MainAnimator.speed = 1f;
            MainAnimator.Play("IN");
            IsPlayingHide = false;
        }

        public void StartHide(float remainTime)
        {
            // A negative remaining time is treated as zero, which jumps straight to the end of
            // "OUT" (normalized time 1).
            if (remainTime < 0) remainTime = 0;
            var ratio = remainTime / HideAnimDuration; 
            if (ratio == 0) 
            {
                MainAnimator.speed = 1f;
                MainAnimator.Play("OUT", 0, 1f);
            } 
            else 
            {
                // Speed is the clip length over the time left, e.g. HideAnimDuration 0.5 and
                // remainTime 0.25 give ratio 0.5 and speed 2, so the clip ends in 0.25 s.
                var spd = 1f / ratio;
                MainAnimator.speed = spd;
                MainAnimator.Play("OUT");
            }


            IsPlayingHide = true;
        }

        public void PauseAnim()
        {
            MainAnimator.speed = 0f;
            IsPlayingHide = false;
        }
    }

}
