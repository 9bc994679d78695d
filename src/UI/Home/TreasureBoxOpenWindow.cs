/*
 * Opens treasure boxes on the server and shows what came out of them. Open sends the request; on a
 * failed reply the window destroys itself, and on success it keeps the contents and starts the IN
 * animation. An animation event with the value 0 then builds one row per reward item. Close plays
 * OUT and destroys the window.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Home
{
	/// <summary>
	/// 宝箱の開封演出と中身の表示
	/// </summary>
	public class TreasureBoxOpenWindow : MonoBehaviour
	{
		public Animator anim;		// 開封演出 (AnimEvents で OnAnimEvent を呼ぶ)
		public Transform bannerRoot;
		public GameObject bannerPrefab;
		public Button[] buttons;	// 0:閉じる

		/// <summary>
		/// Holds the contents only from the server's reply until the rows are built.
		/// </summary>
		WebApiManager.TreasureBoxGetInfo[] getInfo;

		void Start()
		{
			for (int i = 0; i < buttons.Length; ++i)
			{
				int id = i;
				buttons[i].onClick.AddListener(() => onClicked(id));
			}
		}

		/// <summary>
		/// 宝箱を開封する
		/// </summary>
		public void Open(TreasureBoxId treasure_box_id, int count)
		{
			StartCoroutine(open(treasure_box_id, count));
		}

		IEnumerator open(TreasureBoxId treasure_box_id, int count)
		{
			var webApi = WebApiManager.StartApiTreasureBoxOpen((int)treasure_box_id, count);
			yield return new WaitUntil(() => webApi.IsDone);
			if (webApi.StatusCode != WebApiStatus.OK)
			{
				Destroy(gameObject);
				yield break;
			}

			getInfo = webApi.ResponseData.treasure_box_get_info;
			HomeScene.PlaySound(SoundId.SE_0050_Open);
			anim.Play("IN");
		}

		/// <summary>
		/// 開封演出からのイベント (0:ふたが開いた)
		/// </summary>
		public void OnAnimEvent(int n)
		{
			// Events other than 0 are ignored, and so are any that come before the reply or after
			// the rows exist, so rows are built only once.
			if (n != 0 || getInfo == null)
				return;

			HomeScene.PlaySound(SoundId.SE_0160_ReceivePresent);
			for (int i = 0; i < getInfo.Length; ++i)
			{
				var obj = Instantiate(bannerPrefab, bannerRoot, false);
				obj.GetComponent<ItemListBanner>().Setup(getInfo[i].reward_type, getInfo[i].misc_id, getInfo[i].num);
			}
			getInfo = null;
		}

		void onClicked(int id)
		{
			switch (id)
			{
				case 0:
					HomeScene.PlaySound(SoundId.SE_0030_Cancel);
					StartCoroutine(close());
					break;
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
