/*
 * Searches for a player by the typed public id and opens that player's profile with the friend
 * list's profile prefab. Button 0 searches and button 1 closes the window with the OUT animation.
 * Open must run first so that friendList is set before a search finds someone.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI.Home
{
	// フレンド検索 (ユーザーIDでプレイヤーを探す)
	public class FriendSearch : MonoBehaviour
	{
		public TMP_InputField idInput;
		public GameObject notFound;
		public Button[] buttons;	// 0:検索 1:閉じる
		public Animator anim;

		FriendList friendList;

		void Start()
		{
			for (int i = 0; i < buttons.Length; ++i)
			{
				// The loop index is copied so each listener keeps its own button number instead of
				// the loop's last value.
				int id = i;
				buttons[i].onClick.AddListener(() => onClicked(id));
			}
		}

		public void Open(FriendList friendList)
		{
			this.friendList = friendList;
			notFound.SetActive(false);
			HomeScene.PlaySound(SoundId.SE_0050_Open);
			anim.Play("IN");
		}

		public void Close()
		{
			StartCoroutine(close());
		}

		IEnumerator close()
		{
			HomeScene.PlaySound(SoundId.SE_0060_Close);
			anim.Play("OUT");
			yield return null;
			yield return new WaitUntil(() => anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f);
			Destroy(gameObject);
		}

		void onClicked(int id)
		{
			switch (id)
			{
				case 0:
					long public_id;
					// Text that is not a whole number, such as an empty field or letters, only
					// plays the buzzer.
					if (!long.TryParse(idInput.text, out public_id))
					{
						HomeScene.PlaySound(SoundId.SE_0040_Buzzer);
						break;
					}
					HomeScene.PlaySound(SoundId.SE_0010_OK);
					StartCoroutine(search(public_id));
					break;
				case 1:
					HomeScene.PlaySound(SoundId.SE_0030_Cancel);
					Close();
					break;
			}
		}

		IEnumerator search(long public_id)
		{
			notFound.SetActive(false);
			var webApi = WebApiManager.StartApiFriendSearch(public_id);
			yield return new WaitUntil(() => webApi.IsDone);
			var friend = webApi.ResponseData.search_player;
			// A failed call, a missing player, or a public id of 0 all show the not-found mark.
			if (webApi.StatusCode != WebApiStatus.OK || friend == null || friend.public_id == 0)
			{
				notFound.SetActive(true);
				yield break;
			}

			// 見つかったプレイヤーのプロフィールを開く
			var obj = Instantiate(friendList.friendProfilePrefab, friendList.transform, false);
			obj.GetComponent<FriendProfileWindow>().Open(this, friend);
		}
	}
}
