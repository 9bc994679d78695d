/*
 * Shows one mission or story card reward and waits for a tap before playing the window out. The
 * caller waits on Open and disposes of the window afterwards, since it does not destroy itself.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI.Home
{
	// ミッション・ストーリーカードのクリア報酬
	public class StoryCardRewardWindow : MonoBehaviour
	{
		public GameObject[] titles;	// 0:ミッションクリア 1:ストーリーカードクリア
		public Image icon;
		public TextMeshProUGUI nameText;
		public TextMeshProUGUI numText;
		public Button button;
		public Animator anim;

		bool isClosed;

		public IEnumerator Open(int type, RewardInfo reward)
		{
			for (int i = 0; i < titles.Length; ++i)
			{
				// type picks the title: 0 for a mission, 1 for a whole story card; any other value
				// shows no title.
				titles[i].SetActive(i == type);
			}
			HomeScene.Instance.SetRewardIcon(icon, reward);
			nameText.text = reward.Name;
			// The count is shown as the TimesPrefix text followed by the number.
			numText.text = ResourceManager.TextDatabase.GetCommonText("TimesPrefix") + reward.Num;
			button.onClick.AddListener(() => isClosed = true);

			HomeScene.PlaySound(SoundId.SE_0160_ReceivePresent);
			anim.Play("IN");
			yield return new WaitUntil(() => isClosed);

			HomeScene.PlaySound(SoundId.SE_0060_Close);
			anim.Play("OUT");
			yield return null;
			yield return new WaitUntil(() => anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f);
		}
	}
}
