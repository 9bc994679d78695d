/*
 * Drives the boss portrait animator through its "Default", "BossShake" and "BossDefeat" states:
 * AddDamage shakes the boss unless it is already defeated, PlayDead starts the defeat state,
 * ResetBoss returns to default, and IsDefeatAnimDone tells when the defeat clip has ended.
 */
using UnityEngine;

namespace UI
{
    public class BossAnimation : EngineBehaviour
    {
        public Animator Animator;

        public bool IsDefeatAnimDone
        {
            get
            {
                // An inactive portrait reports not done, in line with PlayDead, which skips the
                // defeat state in that case.
                if (!Animator.gameObject.activeInHierarchy)
                {
                    return false;
                }
                AnimatorStateInfo currentAnimatorStateInfo = Animator.GetCurrentAnimatorStateInfo(0);
                return currentAnimatorStateInfo.IsName("BossDefeat") && currentAnimatorStateInfo.normalizedTime >= 1f;
            }
        }

        public void ResetBoss()
        {
            Animator.Play("Default");
        }

        public void AddDamage()
        {
            AnimatorStateInfo currentAnimatorStateInfo = Animator.GetCurrentAnimatorStateInfo(0);
            if (!currentAnimatorStateInfo.IsName("BossDefeat"))
            {
                Animator.Play("BossShake");
            }
        }

        public void PlayDead()
        {
            if (!Animator.gameObject.activeInHierarchy)
            {
                return;
            }
            Animator.Play("BossDefeat");
        }
    }
}
