/*
 * Draws the mission squares of a story card, shows which are unlocked and cleared, and moves a
 * cursor to the selected square. Setup must finish before clicks or ClearMission, since both read
 * the card it stores. Clicking an unlocked square makes its mission the card's current one.
 * CancelClick lets the card's flick code drop clicks from the frame the flick happened in and from
 * the frame after it. ClearMission stamps the current square and then unlocks and selects the
 * square of the next mission.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Home
{
	// ストーリーカードのミッションのマス
	public class StoryCardIcon : MonoBehaviour
	{
		public Button[] masses;
		public GameObject[] clearMarks;
		public Transform cursor;
		public Animator anim;

		StoryCardCard card;
		/// <summary>
		/// The frame of the last CancelClick.
		/// </summary>
		int cancelFrame = -1;

		public bool IsReady { get; private set; }

		public IEnumerator Setup(StoryCardCard card, int mission_idx)
		{
			this.card = card;
			var info = card.StoryCardInfo;
			int count = info.GetMissionCount();
			for (int i = 0; i < masses.Length; ++i)
			{
				masses[i].gameObject.SetActive(i < count);
				if (i >= count)
					continue;

				int idx = i;
				// Only squares below the unlock count are clickable: with a count of 2, squares 0
				// and 1.
				masses[i].interactable = i < info.progress.mission_unlock_count;
				masses[i].onClick.AddListener(() => onClicked(idx));
				clearMarks[i].SetActive(ResourceManager.StoryCardDatabase.GetMission(info.MissionIds[i].Id).progress.enemy_clear);
			}
			cursor.position = masses[mission_idx].transform.position;
			yield return null;
			// Set one frame after setup, so callers can wait for it.
			IsReady = true;
		}

		/// <summary>
		/// カードのフリック中に押されたマスを無視する
		/// </summary>
		public void CancelClick()
		{
			cancelFrame = Time.frameCount;
		}

		void onClicked(int idx)
		{
			// After a CancelClick in frame 100, clicks in frames 100 and 101 are dropped and one
			// in frame 102 is taken.
			if (Time.frameCount <= cancelFrame + 1)
				return;

			// 選んだマスのミッションに挑戦する
			HomeScene.PlaySound(SoundId.SE_0010_OK);
			var info = card.StoryCardInfo;
			// Choosing a square changes the stored progress, so CurrentMissionId on the next line
			// returns the chosen mission.
			info.progress.mission_idx = idx;
			cursor.position = masses[idx].transform.position;
			card.SetMissionText(ResourceManager.StoryCardDatabase.GetMission(info.CurrentMissionId));
		}

		public IEnumerator ClearMission(bool mission_clear, int next_mission_id)
		{
			var info = card.StoryCardInfo;
			if (mission_clear)
			{
				HomeScene.PlaySound(SoundId.SE_0110_LogInStamp);
				clearMarks[info.progress.mission_idx].SetActive(true);
				anim.Play("Clear");
				yield return null;
				yield return new WaitUntil(() => anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f);
			}

			// 次のマスを開ける
			int next = info.GetMissionMass(next_mission_id);
			// A negative result means the next mission has no square here, so nothing is unlocked.
			if (next >= 0)
			{
				masses[next].interactable = true;
				cursor.position = masses[next].transform.position;
			}
		}
	}
}
