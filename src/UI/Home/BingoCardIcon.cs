/*
 * Shows a bingo card's cleared squares and completed lines. Setup marks each square from its
 * mission's clear flag. ClearMission marks one square, plays Clear, and refreshes the lines from
 * BingoCleared only after that animation ends.
 */
using System.Collections;
using UnityEngine;

namespace UI.Home
{
	// ビンゴカードのマスと列
	public class BingoCardIcon : MonoBehaviour
	{
		public GameObject[] clearMarks;	// 25 マス
		public GameObject[] lineMarks;	// 横5 縦5 斜め2
		public Animator anim;

		StoryCardCard card;

		public bool IsReady { get; private set; }

		public IEnumerator Setup(StoryCardCard card)
		{
			this.card = card;
			var info = card.StoryCardInfo;
			for (int i = 0; i < info.MissionIds.Length; ++i)
			{
				clearMarks[i].SetActive(ResourceManager.StoryCardDatabase.GetMission(info.MissionIds[i].Id).progress.mission_clear);
			}
			setLines();
			yield return null;
			IsReady = true;
		}

		public IEnumerator ClearMission(int idx)
		{
			HomeScene.PlaySound(SoundId.SE_0110_LogInStamp);
			clearMarks[idx].SetActive(true);
			anim.Play("Clear");
			yield return null;
			yield return new WaitUntil(() => anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f);
			setLines();
		}

		void setLines()
		{
			var cleared = card.StoryCardInfo.BingoCleared;
			for (int i = 0; i < lineMarks.Length; ++i)
			{
				// A null BingoCleared turns every line off; otherwise line i follows entry i.
				lineMarks[i].SetActive(cleared != null && cleared[i]);
			}
		}
	}
}
