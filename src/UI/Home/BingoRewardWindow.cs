/*
 * Lists a story card's bingo rewards as banners. The close button plays OUT and destroys the
 * window once that animation ends.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Home
{
	// ビンゴの列ごとの報酬一覧
	public class BingoRewardWindow : MonoBehaviour
	{
		public Transform bannerRoot;
		public GameObject bannerPrefab;
		public Button closeButton;
		public Animator anim;

		public IEnumerator Open(StoryCardCard card, StoryCardInfo info)
		{
			closeButton.onClick.AddListener(() => StartCoroutine(close()));
			HomeScene.PlaySound(SoundId.SE_0050_Open);
			// RewardId is read after ConvertRewardId, and entries of zero or below get no banner.
			info.ConvertRewardId();
			for (int i = 0; i < info.RewardId.Length; ++i)
			{
				if (info.RewardId[i] <= 0)
					continue;
				var reward = ResourceManager.RewardDatabase.GetReward(info.RewardId[i]);
				var obj = Instantiate(bannerPrefab, bannerRoot, false);
				obj.GetComponent<ItemListBanner>().Setup(reward.RewardType, reward.MiscId, reward.Num);
			}
			anim.Play("IN");
			yield return null;
		}

		IEnumerator close()
		{
			HomeScene.PlaySound(SoundId.SE_0060_Close);
			anim.Play("OUT");
			yield return null;
			yield return new WaitUntil(() => anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f);
			Destroy(gameObject);
		}
	}
}
