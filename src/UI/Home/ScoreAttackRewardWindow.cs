/*
 * Lists every score reward of the current score attack mission and marks, with a sound, the ones
 * this run has just reached. Open is a coroutine, so its caller can wait until all rows are built
 * and their pauses are over. The close button later plays the OUT animation and destroys the
 * window.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI.Home
{
	// スコアアタックのスコア報酬一覧 (今回達成した報酬を知らせる)
	public class ScoreAttackRewardWindow : MonoBehaviour
	{
		public TextMeshProUGUI scoreText;
		public Transform bannerRoot;
		public GameObject bannerPrefab;
		public Button closeButton;
		public Animator anim;

		public IEnumerator Open(StoryCardCard card, StoryCardInfo info, bool isMissionClear, ulong[] highScore)
		{
			closeButton.onClick.AddListener(() => StartCoroutine(close()));
			// highScore[0] is the previous best and highScore[1] the new one.
			scoreText.text = highScore[1].ToString("N0");
			HomeScene.PlaySound(SoundId.SE_0050_Open);
			anim.Play("IN");

			var attacks = ResourceManager.StoryCardDatabase.GetScoreAttackAll(info.CurrentMissionId);
			for (int i = 0; i < attacks.Length; ++i)
			{
				// RewardId is read just after, so it has to be converted first.
				attacks[i].ConvertRewardId();
				var reward = ResourceManager.RewardDatabase.GetReward(attacks[i].RewardId[0]);
				var obj = Instantiate(bannerPrefab, bannerRoot, false);
				var banner = obj.GetComponent<ItemListBanner>();
				banner.Setup(reward.RewardType, reward.MiscId, reward.Num);
				banner.textDesc.text = attacks[i].Desc;

				// 今回のハイスコアで達成した報酬
				ulong val = (ulong)attacks[i].Param1;
				// Only thresholds above the old best and up to the new best count: with an old
				// best of 1000 and a new best of 5000, thresholds of 3000 and 5000 play the sound,
				// while 1000 does not.
				if (isMissionClear && val > highScore[0] && val <= highScore[1])
				{
					HomeScene.PlaySound(SoundId.SE_0160_ReceivePresent);
					yield return new WaitForSeconds(0.3f);
				}
			}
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
