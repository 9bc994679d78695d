/*
 * Drives the battle-start banner. SetStageInfo decides whether the stage text panel shows and arms
 * a countdown, Update ticks that countdown with Engine.GameDeltaTime and plays the panel's "OUT"
 * state when it runs out, and ShowMenu activates the object, plays the ready sound and schedules
 * the start sound.
 */
using TMPro;
using UnityEngine;

namespace UI
{
    public class BattleIntro : EngineBehaviour
    {
        public Animator Anim;
        public GameObject InfoRoot;
        public Animator InfoAnim;
        public TextMeshProUGUI InfoText;
        public float ShowDuration;

        private float showTimer;

        /// <summary>
        /// normalizedTime reaches 1 at the end of one pass of the layer 0 state, so this turns true
        /// after the intro clip has played through once.
        /// </summary>
        public bool IsDone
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

        public void SetStageInfo(StageInfo info)
        {
            CharacterDatabase characterDatabase = ResourceManager.CharacterDatabase;
            GlobalSettings globalSettings = ResourceManager.GlobalDatabase.GetGlobalSettings();
            string stageText = info.EnemyData.StageText;
            // Null or empty stage text hides the info panel and leaves the timer at zero, so
            // Update never plays the out animation.
            bool flag = !string.IsNullOrEmpty(stageText);
            if (!flag)
            {
                InfoRoot.SetActive(false);
                showTimer = 0f;
            }
            else
            {
                InfoRoot.SetActive(true);
                InfoText.text = stageText;
                showTimer = ShowDuration;
            }
        }

        private void Update()
        {
            if (showTimer > 0f)
            {
                showTimer -= Engine.GameDeltaTime;
                // Checked inside the positive branch so "OUT" plays only on the frame the timer
                // crosses zero, not on every later frame.
                if (showTimer <= 0f)
                {
                    InfoAnim.Play("OUT");
                }
            }
        }

        private System.Collections.IEnumerator PlayStartSound()
        {
            // Holds the start sound back 1.1 seconds of scaled time after the ready sound played
            // in ShowMenu.
            yield return new WaitForSeconds(1.1f);
            EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0530_Start, false);
            yield break;
        }

        public void ShowMenu()
        {
            gameObject.SetActive(true);
            EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0520_Ready, false);
            // The coroutine runs on this object, so hiding it within 1.1 seconds stops the start
            // sound from playing.
            StartCoroutine(PlayStartSound());
        }

        public void HideMenu()
        {
            gameObject.SetActive(false);
        }
    }
}
