/*
 * A tap on the name plate plays the OK sound and opens a profile window, under this object, for
 * the player whose mansion HomeScene is visiting.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Home
{
	// 訪問中のフレンドの部屋 (名札からプロフィールを開く)
	public class FriendRoom : MonoBehaviour
	{
		public Button button;
		public GameObject friendProfilePrefab;

		void Start()
		{
			button.onClick.AddListener(() => onClicked());
		}

		void onClicked()
		{
			HomeScene.PlaySound(SoundId.SE_0010_OK);
			var obj = Instantiate(friendProfilePrefab, transform, false);
			obj.GetComponent<FriendProfileWindow>().Open(this, HomeScene.Instance.visitPlayer);
		}
	}
}
