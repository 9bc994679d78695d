/*
 * Shows the boss warning with one or two character cut-ins before battle. Awake builds three
 * cut-ins from the same prefab under the single, left and right roots, then hides them and this
 * object. SetStageInfo picks the single or double layout from the stage's second visual id, starts
 * the cut-ins with the bosses' start talk and schedules the warning animators' "Out" states.
 * showTime counts down in Update, and IsDone turns true once it reaches zero, or at once for
 * stages without a boss.
 */
using System.Collections;
using UnityEngine;

namespace UI
{
    public class BattleIntroInfo : EngineBehaviour
    {
        public GameObject CutinRightPrefab;
        private UICutIn singleCutin1;
        private UICutIn doubleCutin1;
        private UICutIn doubleCutin2;
        public GameObject SingleRoot;
        public GameObject SingleCutinRoot;
        public Animator WarningAnim1;
        public GameObject DoubleRoot;
        public GameObject DoubleCutinRootL;
        public GameObject DoubleCutinRootR;
        public Animator WarningAnim2;
        public Animator WarningAnim3;
        public float Duration;

        /// <summary>
        /// Seconds left before IsDone reports true; set to Duration by SetStageInfo and lowered by
        /// Update.
        /// </summary>
        private float showTime;

        public StageInfo StageInfo { get; private set; }

        public bool IsDone
        {
            get
            {
                bool flag = showTime <= 0f;
                return flag;
            }
        }

        public void SetStageInfo(StageInfo info, PuzzleStage stage)
        {
            StageInfo = info;
            // Cut-ins hide half a second before Duration ends; with Duration 3 they hide at 2.5 s
            // and the warning animators go out at 2.7 s.
            float hideDelay = Duration - 0.5f;
            CharacterDatabase characterDatabase = ResourceManager.CharacterDatabase;
            // Stages without a boss show neither layout, and showTime is zeroed so IsDone is true
            // straight away.
            bool flag = !ResourceManager.StoryCardDatabase.IsCurrentEnemyBoss();
            showTime = Duration;
            if (flag)
            {
                SingleRoot.SetActive(false);
                DoubleRoot.SetActive(false);
                showTime = 0f;
            }
            else if (StageInfo.EnemyData.VisualId2 == 0UL)
            {
                // A second visual id of zero means a single boss, so only the single layout shows,
                // with its cut-in using Model1 and VisualId1's talk.
                SingleRoot.SetActive(true);
                DoubleRoot.SetActive(false);
                CharacterTalk talk = characterDatabase.GetCharacterBattleTalk(StageInfo.EnemyData.VisualId1, EBattleTalkType.EnemyStart);
                singleCutin1.Activate(stage.BossPortrait.Model1.BaseModel, talk, 0f, hideDelay, null);
                StartCoroutine(PlayOutAnim(WarningAnim1, hideDelay + 0.2f));
            }
            else
            {
                // Two visual ids fill both cut-ins: Model1 with VisualId1's talk under the left
                // root and Model2 with VisualId2's talk under the right.
                SingleRoot.SetActive(false);
                DoubleRoot.SetActive(true);
                CharacterTalk talk = characterDatabase.GetCharacterBattleTalk(StageInfo.EnemyData.VisualId1, EBattleTalkType.EnemyStart);
                doubleCutin1.Activate(stage.BossPortrait.Model1.BaseModel, talk, 0f, hideDelay, null);
                talk = characterDatabase.GetCharacterBattleTalk(StageInfo.EnemyData.VisualId2, EBattleTalkType.EnemyStart);
                doubleCutin2.Activate(stage.BossPortrait.Model2.BaseModel, talk, 0f, hideDelay, null);
                StartCoroutine(PlayOutAnim(WarningAnim2, hideDelay + 0.2f));
                StartCoroutine(PlayOutAnim(WarningAnim3, hideDelay + 0.2f));
            }
        }

        private IEnumerator PlayOutAnim(Animator anim, float delay)
        {
            yield return new WaitForSeconds(delay);
            anim.Play("Out");
            yield break;
        }

        /// <summary>
        /// SetStageInfo uses the cut-ins made here, so it must run after Awake; skipping is turned
        /// off on each cut-in.
        /// </summary>
        private void Awake()
        {
            GameObject gameObject = InstantiatePrefab(CutinRightPrefab, SingleCutinRoot, false);
            singleCutin1 = gameObject.GetComponent<UICutIn>();
            singleCutin1.SetAllowSkip(false);
            singleCutin1.gameObject.SetActive(false);
            gameObject = InstantiatePrefab(CutinRightPrefab, DoubleCutinRootL, false);
            doubleCutin1 = gameObject.GetComponent<UICutIn>();
            doubleCutin1.SetAllowSkip(false);
            doubleCutin1.gameObject.SetActive(false);
            gameObject = InstantiatePrefab(CutinRightPrefab, DoubleCutinRootR, false);
            doubleCutin2 = gameObject.GetComponent<UICutIn>();
            doubleCutin2.SetAllowSkip(false);
            doubleCutin2.gameObject.SetActive(false);
            base.gameObject.SetActive(false);
        }

        private void Update()
        {
            // Update only runs while the object is active, so the countdown pauses while the menu
            // is hidden.
            if (showTime > 0f)
            {
                showTime -= Engine.GameDeltaTime;
            }
        }

        public void ShowMenu()
        {
            gameObject.SetActive(true);
            EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_1080_Warning, false);
        }

        public void HideMenu()
        {
            gameObject.SetActive(false);
        }
    }
}
