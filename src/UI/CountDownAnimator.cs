/*
 * Plays the countdown sound effect when PlayCountDown is called.
 */
using UnityEngine;


namespace UI
{
    public class CountDownAnimator : EngineBehaviour
    {
        public void PlayCountDown()
        {
            EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0540_CountDown, false);
        }
    }
}
