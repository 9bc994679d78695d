/*
 * Runs the home header. Present, challenge and treasure box buttons each have a badge object and
 * an animator, found by child path in Start and switched together. A ticker shows the favorite
 * character's bene count, and Update hides it after BENE_DISPLAY_TIME seconds. The header also
 * sets friend tab animations and the entry reservation text. Coroutines wait for master data or an
 * active object before touching the UI.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI.Home
{
	public class UIHeader : MonoBehaviour
	{
		public UIRank rank;
		public UIStamina stamina;
		public UIDiamond diamond;
		public UICoin coin;
		public UIPoint point;
		public UITicket ticket;
		public UIBanner banner;

		public Image storyCardBanner;
        public TextMeshProUGUI storyCardProgress;

        public GameObject presentButton;
		public GameObject challengeButton;
		public GameObject treasureboxButton;

		public TextMeshProUGUI charaName;
		public TextMeshProUGUI itemName;
		public TextMeshProUGUI itemSide;
		public TextMeshProUGUI itemType;

		public Animator beneCountAnim;
		public TextMeshProUGUI beneCountText;
		Coroutine beneCountCoroutine;

		float beneRemainTime;
		const float BENE_DISPLAY_TIME = 5;

		public Animator[] friendTabAnim;

		public TextMeshProUGUI enterReservationNum;

		GameObject presentBadge;
		Animator challengeAnim;
		GameObject challengeBadge;
		Animator presentAnim;
		GameObject treasureboxBadge;
		Animator treasureboxAnim;

		void Start()
		{
			setupPresent();
			setupChallenge();
			setupTreasureBox();

			SetEnterReservationCount(0);
		}

		void setupPresent()
		{
			if (presentButton != null)
			{
				// When this path is missing the badge stays null, and ActivatePresentBadge then
				// changes only the animator speed.
				Transform t = presentButton.transform.Find("PresentButton/Batch");
				presentBadge = (t != null) ? t.gameObject : null;
				presentAnim = presentButton.GetComponent<Animator>();
			}
			ActivatePresentBadge(false);
		}

		public void ActivatePresentBadge(bool active)
		{
			if (presentBadge != null)
			{
				presentBadge.SetActive(active);
			}
			if (presentAnim != null)
			{
				// Speed 0 freezes the button's animation while the badge is off; speed 1 resumes
				// it.
				presentAnim.speed = active ? 1 : 0;
			}
		}

		public bool IsActivePresentBadge
		{
			get
			{
				// Requires the badge path to have been found; unlike IsActiveTreasureBoxBadge,
				// there is no null check here.
				return presentBadge.activeSelf;
			}
		}

		void setupChallenge ()
		{
			if (challengeButton != null)
			{
				Transform t = challengeButton.transform.Find("ChallengeButton/Batch");
				challengeBadge = (t != null) ? t.gameObject : null;
				challengeAnim = challengeButton.GetComponent<Animator>();
			}
			ActivateChallengeBadge(false);
		}

		public void ActivateChallengeBadge(bool active)
		{
			if (challengeBadge != null)
			{
				challengeBadge.SetActive(active);
			}
			if (challengeAnim != null)
			{
				challengeAnim.speed = active ? 1 : 0;
			}
		}

		public bool IsActiveChallengeBadge
		{
			get
			{
				return challengeBadge.activeSelf;
			}
		}

		void setupTreasureBox()
		{
			if (treasureboxButton != null)
			{
				Transform t = treasureboxButton.transform.Find("TreasureBoxButton/Batch");
				treasureboxBadge = (t != null) ? t.gameObject : null;
				treasureboxAnim = treasureboxButton.GetComponent<Animator>();
			}
			ActivateTreasureBoxBadge(false);
		}

		public void ActivateTreasureBoxBadge(bool active)
		{
			if (treasureboxBadge != null)
			{
				treasureboxBadge.SetActive(active);
			}
			if (treasureboxAnim != null)
			{
				treasureboxAnim.speed = active ? 1 : 0;
			}
		}

		public bool IsActiveTreasureBoxBadge
		{
			get
			{
				return (treasureboxBadge != null) ? treasureboxBadge.activeSelf : false;
			}
		}

		public UICoin UIHeaderCoin
		{
			get
			{
				return coin;
			}
		}

		public UIPoint UIHeaderPoint
		{
			get
			{
				return point;
			}
		}

        public void ActivateBeneCountTicker(bool active, bool direct = false)
        {
            if (beneCountAnim != null)
            {
                // Showing needs the favorite character's unit data. Without it the call returns
                // before playing anything, and the ticker keeps its current state.
                var fav = active ? ResourceManager.CharacterDatabase.GetUnitData(ResourceManager.PlayerData.FavoriteCharaID) : null;
                if (active && (fav == null))
                {
                    return;
                }
                string state = active ? "IN" : "OUT";
                // When direct is true, playback jumps to the end of the state (normalized time 1).
                // Negative infinity is Animator.Play's default, which keeps the state's current
                // time if it is already playing.
                float normTime = direct ? 1f : Single.NegativeInfinity;
                beneCountAnim.Play(state, -1, normTime);
                if (active)
                {
                    var name = fav.CharacterName;
                    var num = WebApiManager.BeneCount;
					beneCountText.text = string.Format(ResourceManager.TextDatabase.GetCommonText("BeneCountTicker"), name, num);
                    // Example: the countdown starts at 5 seconds. Update subtracts frame time only
                    // while the ticker object is active, so hiding it pauses the countdown.
                    beneRemainTime = BENE_DISPLAY_TIME;
                    // Reset once shown, so the next ticker reports only bene counted after this
                    // one.
                    WebApiManager.BeneCount = 0;
                }
                // Stops the previous show or hide coroutine, so a pending hide cannot switch the
                // children off after a new show.
                if (beneCountCoroutine != null)
                {
                    StopCoroutine(beneCountCoroutine);
                }
                beneCountCoroutine = StartCoroutine(activateBeneCountTicker(active));
            }
        }

        IEnumerator activateBeneCountTicker(bool active)
        {
            if (active)
            {
                var root = beneCountAnim.transform;
                for (int i = 0; i < root.childCount; i++)
                {
                    GameObject obj = root.GetChild(i).gameObject;
                    obj.SetActive(true);
                }
            }
            else
            {
                // Waits one frame so OUT is the current state before polling, then hides the
                // children once its normalized time reaches 1.
                yield return null;
                yield return new WaitUntil(() => beneCountAnim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1);
                var root = beneCountAnim.transform;
                for (int i = 0; i < root.childCount; i++)
                {
                    GameObject obj = root.GetChild(i).gameObject;
                    obj.SetActive(false);
                }
            }

            beneCountCoroutine = null;
        }

		public void ActivateFriendTab(int idx)
		{
			StartCoroutine(activateFriendTab(idx));
		}

		IEnumerator activateFriendTab(int idx)
		{
			// Waits until the first tab is active in the hierarchy before playing states on it. An
			// idx outside the array sets every tab to OFF.
			yield return new WaitUntil(() => this.friendTabAnim[0].gameObject.activeInHierarchy);

			for (int i = 0; i < this.friendTabAnim.Length; i++)
			{
				this.friendTabAnim[i].Play((i == idx) ? "ON" : "OFF");
			}
		}

		public void EnableDiaPurchaseButton(bool enable)
		{
			diamond.EnablePlusButton(enable);
		}

		public void SetEnterReservationCount(int cnt)
		{
			StartCoroutine(setEnterReservationCount(cnt));
		}

		IEnumerator setEnterReservationCount(int cnt)
		{
			// The text database is read below, so the update waits until master data is ready.
			yield return new WaitUntil(() => ResourceManager.IsMasterDataReady);

			if (enterReservationNum != null)
			{
				enterReservationNum.text = string.Format(ResourceManager.TextDatabase.GetCommonText("EnterReservationNum"), cnt, 6);
			}
		}

		private void Update()
		{
			if (beneRemainTime > 0)
			{
				if (beneCountAnim.gameObject.activeSelf)
				{
					beneRemainTime -= Time.deltaTime;
					// Clamped to 0 so the check above stops the countdown after the hide call.
					if (beneRemainTime <= 0)
					{
						beneRemainTime = 0;
						ActivateBeneCountTicker(false, false);
					}
				}
            }
        }
	}
}
