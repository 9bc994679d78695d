/*
 * Fills one row of the score attack ranking from the ranking that HomeScene last loaded, picking
 * the follow list or the full list. Clicking the row opens a profile window and hands it this row
 * and its entry.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI.Home
{
	// スコアアタックランキングの一行 (HomeScene.OpenRanking が取得したランキングの index 番目)
	public class RankingBanner : MonoBehaviour
	{
		public int index;
		public bool follow;	// フォロー内ランキングの行か
		public TextMeshProUGUI rankText;
		public TextMeshProUGUI nameText;
		public TextMeshProUGUI levelText;
		public TextMeshProUGUI scoreText;
		public Button button;
		public GameObject friendProfilePrefab;

		WebApiManager.RankingList ranking;

		void Start()
		{
			var info = HomeScene.Instance.Ranking.ranking_info;
			var list = follow ? info.follow_ranking_list : info.ranking_list;
			// A row whose index is past the end of its list, or whose list is null, hides itself.
			if (list == null || index >= list.Length)
			{
				gameObject.SetActive(false);
				return;
			}

			ranking = list[index];
			rankText.text = ranking.ranking.ToString();
			nameText.text = ranking.player_name;
			levelText.text = ranking.mansion_level.ToString();
			ResetTotalScore();
			button.onClick.AddListener(() => onClicked());
		}

		public void ResetTotalScore()
		{
			// N0 adds group separators and no decimals, so 1234567 shows as 1,234,567.
			scoreText.text = ranking.highest_score.ToString("N0");
		}

		void onClicked()
		{
			HomeScene.PlaySound(SoundId.SE_0010_OK);
			var obj = Instantiate(friendProfilePrefab, transform.root, false);
			obj.GetComponent<FriendProfileWindow>().Open(this, ranking);
		}
	}
}
