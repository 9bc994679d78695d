/*
 * Shows the player's present box and lets them take every present in it at once or switch to the
 * history of received presents. Each request to the server runs as a coroutine held in coApi, and
 * all buttons are ignored while one is running. list stores the server's reply in
 * AppClient.PresentBox before drawing rows. receive sends the box numbers of the listed presents
 * and then runs list again, so the rows match what remains.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI.Home
{
	/// <summary>
	/// プレゼントボックス (一覧・一括受け取り・受け取り履歴)
	/// </summary>
	public class PresentBoxWindow : MonoBehaviour
	{
		public Transform bannerRoot;
		public GameObject bannerPrefab;
		public TextMeshProUGUI textCenter;
		public Button[] buttons;	// 0:閉じる 1:一括受け取り 2:履歴/一覧
		public Animator anim;

		public static PresentBoxWindow Instance { get; private set; }

		/// <summary>受け取ったユニットのスキルが最大か (GachaGet が設定する)</summary>
		public bool IsSkillMax { get; set; }

		/// <summary>
		/// True while the history is shown; it chooses what the toggle button loads next and blocks
		/// taking presents.
		/// </summary>
		bool isHistory;
		/// <summary>
		/// Non-null while a request is in flight; each request coroutine sets it back to null when
		/// it ends, whether the reply is OK or not.
		/// </summary>
		Coroutine coApi;

		void Start()
		{
			Instance = this;
			for (int i = 0; i < buttons.Length; ++i)
			{
				int id = i;
				buttons[i].onClick.AddListener(() => onClicked(id));
			}
			HomeScene.PlaySound(SoundId.SE_0050_Open);
			coApi = StartCoroutine(list());
		}

		void OnDestroy()
		{
			if (Instance == this)
				Instance = null;
		}

		void onClicked(int id)
		{
			if (coApi != null)
				return;

			switch (id)
			{
				case 0:
					HomeScene.PlaySound(SoundId.SE_0030_Cancel);
					StartCoroutine(close());
					break;
				case 1:
					// Taking presents is refused with a buzzer in history mode or when the loaded
					// box is empty.
					if (isHistory || AppClient.PresentBox.Count == 0)
					{
						HomeScene.PlaySound(SoundId.SE_0040_Buzzer);
						break;
					}
					HomeScene.PlaySound(SoundId.SE_0010_OK);
					coApi = StartCoroutine(receive());
					break;
				case 2:
					HomeScene.PlaySound(SoundId.SE_0010_OK);
					isHistory = !isHistory;
					coApi = StartCoroutine(isHistory ? history() : list());
					break;
			}
		}

		// プレゼント一覧を取得する
		IEnumerator list()
		{
			var webApi = WebApiManager.StartApiBoxList();
			yield return new WaitUntil(() => webApi.IsDone);
			coApi = null;
			if (webApi.StatusCode != WebApiStatus.OK)
				yield break;

			AppClient.PresentBox.Load(webApi.ResponseData.u_box);
			setupBanners(AppClient.PresentBox.u_box);
		}

		// 一覧のプレゼントをすべて受け取る
		IEnumerator receive()
		{
			// Every listed present is requested at once by its box_no.
			var box_list = Array.ConvertAll(AppClient.PresentBox.u_box, box => box.box_no);
			var webApi = WebApiManager.StartApiBoxGet(box_list);
			yield return new WaitUntil(() => webApi.IsDone);
			if (webApi.StatusCode != WebApiStatus.OK)
			{
				coApi = null;
				yield break;
			}
			// On success the nested list call reloads the box and clears coApi; the failure branch
			// above has to clear it itself.
			yield return list();
		}

		// 受け取り履歴を取得する
		IEnumerator history()
		{
			var webApi = WebApiManager.StartApiBoxHistory();
			yield return new WaitUntil(() => webApi.IsDone);
			coApi = null;
			if (webApi.StatusCode != WebApiStatus.OK)
				yield break;

			setupBanners(webApi.ResponseData.u_box_history);
		}

		void setupBanners(WebApiManager.U_Box[] boxes)
		{
			// Old rows are destroyed first so a list and a history never mix.
			for (int i = 0; i < bannerRoot.childCount; ++i)
			{
				Destroy(bannerRoot.GetChild(i).gameObject);
			}

			// A null array is drawn as no rows, which also shows textCenter.
			int count = boxes != null ? boxes.Length : 0;
			for (int i = 0; i < count; ++i)
			{
				var obj = Instantiate(bannerPrefab, bannerRoot, false);
				var banner = obj.GetComponent<ItemListBanner>();
				banner.Setup((RewardTypeId)boxes[i].reward_type, boxes[i].misc_id, boxes[i].num);
				banner.textDesc.text = boxes[i].description;
			}

			textCenter.gameObject.SetActive(count == 0);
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
