/*
 * Animates one unit's row of the last battle result. It shows the name, level and gained exp, then
 * fills the exp gauge over one second, updating the level text and showing the level-up tag each
 * time the level rises. IsDone reports when the row has finished or was hidden.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI.Home
{
	// バトル結果のユニット一体分 (獲得経験値とレベルアップ)
	public class BattleResultUnitOne : MonoBehaviour
	{
		public TextMeshProUGUI nameText;
		public TextMeshProUGUI levelText;
		public TextMeshProUGUI expText;
		public Image expGauge;
		public GameObject levelUpTag;

		public bool IsDone { get; private set; }

		public void Setup(BattleResultUnit parent, int index, Transform root)
		{
			StartCoroutine(setup(index));
		}

		IEnumerator setup(int index)
		{
			var result = ResourceManager.PlayerData.LastBattleResult;
			// A missing result, an index past the list, or an empty slot (id 0) hides the row and
			// reports done at once.
			if (result == null || result.CharaIds == null || index >= result.CharaIds.Length || result.CharaIds[index] == 0)
			{
				gameObject.SetActive(false);
				IsDone = true;
				yield break;
			}

			var charaDb = ResourceManager.CharacterDatabase;
			var unitInfo = charaDb.GetUnitData(result.CharaIds[index]);
			ulong exp = result.CharaExpPrev[index];
			ulong gain = result.CharaExpGain[index];
			int level = charaDb.GetCharacterLevelByExp(exp);
			nameText.text = unitInfo.Name;
			levelText.text = level.ToString();
			expText.text = "+" + gain;
			levelUpTag.SetActive(false);

			// 経験値ゲージを伸ばす
			ulong target = exp + gain;
			float t = 0f;
			while (t < 1f)
			{
				// t is capped at 1 and grows by frame time. With a gain of 300, at t = 0.5 the
				// shown exp is the previous exp + 150.
				t = Mathf.Min(t + Time.deltaTime, 1f);
				ulong now = exp + (ulong)(gain * t);
				expGauge.fillAmount = charaDb.GetCharacterExpRate(now);
				int nowLevel = charaDb.GetCharacterLevelByExp(now);
				if (nowLevel > level)
				{
					level = nowLevel;
					levelText.text = level.ToString();
					levelUpTag.SetActive(true);
					HomeScene.PlaySound(SoundId.SE_0140_LvUp);
				}
				yield return null;
			}
			IsDone = true;
		}
	}
}
