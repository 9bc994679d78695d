/*
 * Holds the tutorial intro title and step labels set by SetText, and IsAnimDone turns true once
 * the animator's layer 0 state has played through once, when normalizedTime reaches 1.
 */
using TMPro;
using UnityEngine;

namespace UI
{
    public class BattleTutorialIntro : EngineBehaviour
    {
        public Animator Anim;
        public TextMeshProUGUI TitleText;
        public TextMeshProUGUI StepText;

        public bool IsAnimDone
        {
            get
            {
                AnimatorStateInfo currentAnimatorStateInfo = Anim.GetCurrentAnimatorStateInfo(0);
                if (currentAnimatorStateInfo.normalizedTime >= 1f)
                {
                    return true;
                }

                return false;
            }
        }

        public void SetText(string title, string step)
        {
            TitleText.text = title;
            StepText.text = step;
        }
    }
}
