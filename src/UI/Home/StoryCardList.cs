/*
 * Shows a story card list, lets the player pick a card to become the current one, and plays the
 * window out when done. Open builds each row in turn, waiting for each row's setup, then waits
 * until Close or a pick sets isClosed. The window is not destroyed here, and afterwards the caller
 * reads IsCancel to know whether a card was picked.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Home
{
	// ストーリーカード一覧 (選んだカードを現在のカードにする)
	public class StoryCardList : MonoBehaviour
	{
		public Transform bannerRoot;
		public GameObject bannerPrefab;
		public Button closeButton;
		public Animator anim;

		/// <summary>カードを選ばずに閉じたか</summary>
		public static bool IsCancel { get; private set; }

		bool isClosed;

		public IEnumerator Open(StoryCardInfo[] cards, bool isCardClear, bool isEnableClose)
		{
			// Starts out true, so closing without a pick reports a cancel; being static, it keeps
			// the result of the last window opened.
			IsCancel = true;
			closeButton.gameObject.SetActive(isEnableClose);
			closeButton.onClick.AddListener(() => Close());

			for (int i = 0; i < cards.Length; ++i)
			{
				var obj = Instantiate(bannerPrefab, bannerRoot, false);
				var banner = obj.GetComponent<StoryCardBanner>();
				yield return banner.CoSetup(cards[i], true);
				banner.SetClickedEvent(onSelected);
			}

			HomeScene.PlaySound(SoundId.SE_0050_Open);
			anim.Play("IN");
			yield return new WaitUntil(() => isClosed);

			anim.Play("OUT");
			yield return null;
			yield return new WaitUntil(() => anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f);
		}

		public void Close()
		{
			// Both this and onSelected act on the first call only, so a pick and a close in the
			// same frame cannot both count.
			if (isClosed)
				return;
			HomeScene.PlaySound(SoundId.SE_0060_Close);
			isClosed = true;
		}

		void onSelected(StoryCardInfo card)
		{
			if (isClosed)
				return;
			HomeScene.PlaySound(SoundId.SE_0010_OK);
			AppClient.SetCurrentStoryCard(card);
			IsCancel = false;
			isClosed = true;
		}
	}
}
