/*
 * Drives the friend page's three tabs: follow list, follower list and search. Each list tab clears
 * the banner container, fetches an ID list, then fetches player data for those IDs and spawns one
 * FriendBanner per player, showing a no-friends message when the count is zero. The running
 * coroutines are stored in fields and cleared when they end, and isBusy makes both click handlers
 * ignore input while any of them is set. Follower IDs are kept for CheckFollowerList, and two
 * buttons open the search window or share an invitation image.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using TMPro;

namespace UI.Home
{
	public class FriendList : PageBase
	{
		/// <summary>
		/// True from Start until both the initial follow list and the follower ID fetch finish, and
		/// again during any later tab load.
		/// </summary>
		bool isBusy
		{
			get { return coGetFollowerIds != null || coSetupFollowBanners != null || coSetupFollowerBanners != null; }
		}

		// セットアップ
		void Awake()
		{
			DiscardCache = true;
		}

		public Button[] buttons;
		public TextMeshProUGUI textCenter;
		public GameObject listRoot;
		public GameObject searchRoot;
		public Transform bannerRoot;
		public GameObject friendBannerPrefab;
		public GameObject friendSearchPrefab;
		public GameObject friendProfilePrefab;

		[NonSerialized]
		public FriendSearch friendSearch;

		int follow_count;
		long[] follow_ids;
		int follower_count;
		long[] follower_ids;
		int tabId;
		IEnumerator coGetFollowerIds;
		IEnumerator coSetupFollowBanners;
		IEnumerator coSetupFollowerBanners;

		void Start()
		{
			// Copying i into id gives each listener its own index; capturing the loop variable
			// directly would make every button report buttons.Length.
			for (int i = 0; i < buttons.Length; ++i)
			{
				int id = i;
				buttons[i].onClick.AddListener(() => onClicked(id));
			}

			tabId = 0;
			HomeScene.Instance.uiHeader.ActivateFriendTab(tabId);
			// The follow tab loads while follower IDs are fetched alongside it, so
			// CheckFollowerList has data before the follower tab is ever opened.
			SetupFollowBanners();
			coGetFollowerIds = CoGetFollowerIds();
			StartCoroutine(coGetFollowerIds);

			searchRoot.SetActive(false);

			activateFriendNum(true);
		}

		/// <summary>
		/// スポットチュートリアル:フォローリストを開く
		/// </summary>
		public override void OpenSpotTutorial()
		{
			// Opens the tutorial only when CheckFollowList returns false.
			if (!AppClient.SpotTutorial.CheckFollowList())
			{
				AppClient.SpotTutorial.OpenFollowList(this.transform);
			}
		}

		//----------------------------------------
		// フォローリストを表示する

		void SetupFollowBanners()
		{
			// Kept hidden until the list request succeeds, so nothing stale is shown while
			// loading.
			listRoot.SetActive(false);
			textCenter.gameObject.SetActive(false);
			coSetupFollowBanners = CoSetupFollowBanners();
			StartCoroutine(coSetupFollowBanners);
		}

		// フォローIDリストを取得する
		IEnumerator CoGetFollowIds()
		{
			follow_count = 0;
			follow_ids = null;

			var webApi = WebApiManager.StartApiFriendFollowIds();
			yield return new WaitUntil(() => webApi.IsDone);

			// On failure the count stays 0, so CoSetupFollowBanners shows the no-follow message.
			if (webApi.StatusCode != WebApiStatus.OK)
				yield break;
			var res = (WebApiManager.ApiFriendFollowIds.Response)webApi.ResponseData;

			follow_count = res.follow_count;
			follow_ids = res.follow_ids;
		}

		IEnumerator CoSetupFollowBanners()
		{
			// Destroy is deferred to the end of the frame, so the child count stays stable while
			// iterating.
			for (int i = 0; i < bannerRoot.childCount; ++i)
			{
				var obj = bannerRoot.GetChild(i).gameObject;
				Destroy(obj);
			}

			var textDb = ResourceManager.TextDatabase;
			string friendNumFormat = textDb.GetCommonText("FriendNum");
			// The footer first shows 0 out of the maximum and is rewritten with the real count
			// once the IDs arrive.
			HomeScene.Instance.uiFooter.textFriendNum.text =
				string.Format(friendNumFormat, 0, ResourceManager.GlobalDatabase.GetGlobalSettings().FollowCountMax);
			activateFriendNum(true);

			// IDリストを取得する
			yield return CoGetFollowIds();
			HomeScene.Instance.uiFooter.textFriendNum.text =
				string.Format(friendNumFormat, follow_count, ResourceManager.GlobalDatabase.GetGlobalSettings().FollowCountMax);

			if (follow_count > 0)
			{
				// フォローリストを取得する
				var webApi = WebApiManager.StartApiFriendFollowList(follow_ids);
				yield return new WaitUntil(() => webApi.IsDone);
				if (webApi.StatusCode == WebApiStatus.OK)
				{
					listRoot.SetActive(true);

					var response = (WebApiManager.ApiFriendFollowList.Response)webApi.ResponseData;
					// Both bounds are checked so a response shorter than follow_count cannot index
					// past u_follow.
					for (int i = 0; i < follow_count && i < response.u_follow.Length; ++i)
					{
						var obj = Instantiate(friendBannerPrefab, bannerRoot.transform, false);
						var friendBanner = obj.GetComponent<FriendBanner>();
						friendBanner.Setup(this, response.u_follow[i], 0);
					}
				}
			}
			else
			{
				textCenter.text = textDb.GetCommonText("FriendNoFollow");
				textCenter.gameObject.SetActive(true);
			}

			// Cleared only here, so isBusy stays true for the whole load, including failed
			// requests.
			coSetupFollowBanners = null;
		}

		//----------------------------------------
		// フォロワーリストを表示する

		void SetupFollowerBanners()
		{
			listRoot.SetActive(false);
			textCenter.gameObject.SetActive(false);
			coSetupFollowerBanners = CoSetupFollowerBanners();
			StartCoroutine(coSetupFollowerBanners);
		}

		// フォロワーIDリストを取得する
		IEnumerator CoGetFollowerIds()
		{
			follower_count = 0;
			follower_ids = null;

			var webApi = WebApiManager.StartApiFriendFollowerIds();
			yield return new WaitUntil(() => webApi.IsDone);

			if (webApi.StatusCode == WebApiStatus.OK)
			{
				var res = (WebApiManager.ApiFriendFollowerIds.Response)webApi.ResponseData;

				follower_count = res.follower_count;
				follower_ids = res.follower_ids;
			}

			// Clearing here ends the busy state for the call from Start; when this runs nested
			// inside CoSetupFollowerBanners the field is simply set to null again.
			coGetFollowerIds = null;
		}

		IEnumerator CoSetupFollowerBanners()
		{
			for (int i = 0; i < bannerRoot.childCount; ++i)
			{
				var obj = bannerRoot.GetChild(i).gameObject;
				Destroy(obj);
			}

			var textDb = ResourceManager.TextDatabase;
			string friendNumFormat = textDb.GetCommonText("FriendNum");
			HomeScene.Instance.uiFooter.textFriendNum.text =
				string.Format(friendNumFormat, 0, ResourceManager.GlobalDatabase.GetGlobalSettings().FollowerCountMax);
			activateFriendNum(true);

			// IDリストを取得する
			yield return CoGetFollowerIds();
			HomeScene.Instance.uiFooter.textFriendNum.text =
				string.Format(friendNumFormat, follower_count, ResourceManager.GlobalDatabase.GetGlobalSettings().FollowerCountMax);

			if (follower_count > 0)
			{
				var webApi = WebApiManager.StartApiFriendFollowerList(follower_ids);
				yield return new WaitUntil(() => webApi.IsDone);
				if (webApi.StatusCode == WebApiStatus.OK)
				{
					listRoot.SetActive(true);

					// NOTE:followers_ids を更新しているタイミングとUser_Infoを更新しているタイミングが異なるので件数が不一致になる場合はリストを合わせる
					var res = (WebApiManager.ApiFriendFollowerList.Response)webApi.ResponseData;
					// Example: the IDs gave 5 but the list returned 4 players; follower_count
					// becomes 4 and follower_ids is rebuilt from those 4 public_ids, keeping the
					// banner loop and CheckFollowerList in step with what is shown.
					if (follower_count != res.u_follower.Length)
					{
						// リストを更新する
						follower_count = res.u_follower.Length;
						follower_ids = new long[follower_count];
						for (int i = 0; i < follower_count; ++i)
						{
							follower_ids[i] = res.u_follower[i].public_id;
						}
					}

					for (int i = 0; i < follower_count; ++i)
					{
						var obj = Instantiate(friendBannerPrefab, bannerRoot.transform, false);
						var friendBanner = obj.GetComponent<FriendBanner>();
						friendBanner.Setup(this, res.u_follower[i], 1);
					}
				}
			}
			else
			{
				textCenter.text = textDb.GetCommonText("FriendNoFollowers");
				textCenter.gameObject.SetActive(true);
			}

			coSetupFollowerBanners = null;
		}

		//----------------------------------------
		// クリック処理

		public override void OnClicked(HomeScene.ButtonId id)
		{
			// Ignored while a list is loading or a screen fade runs.
			if (isBusy || HomeScene.TransitionCtl.IsFadeActive)
				return;

			switch (id)
			{
				case HomeScene.ButtonId.Back:
					// Back closes the innermost open layer first: a profile window, then the
					// search window, and only after that leaves for the mansion page.
					var friendProfileWindow = GetComponentInChildren<FriendProfileWindow>();
					if (friendProfileWindow != null)
					{
						// 3 is the profile window's close action.
						friendProfileWindow.OnClicked(3);
					}
					else if (friendSearch != null)
					{
						StartCoroutine(closeFriendSearch());
					}
					else
					{
						// マンションページに戻る
						Selected = PageId.Mansion;
					}
					break;
				case HomeScene.ButtonId.FollowTab:
					// フォロータブ
					if( tabId != 0 ) {
						tabId = 0;
						SetupFollowBanners();
						searchRoot.SetActive(false);
						HomeScene.Instance.uiHeader.ActivateFriendTab(tabId);
					}
					break;
				case HomeScene.ButtonId.FollowersTab:
					// フォロワーリストを表示する
					if (tabId != 1)
					{
						tabId = 1;
						SetupFollowerBanners();
						searchRoot.SetActive(false);
						HomeScene.Instance.uiHeader.ActivateFriendTab(tabId);
					}
					break;
				case HomeScene.ButtonId.SearchTab:
					// 検索リストを表示する
					if (tabId != 2)
					{
						tabId = 2;
						textCenter.gameObject.SetActive(false);
						listRoot.SetActive(false);
						searchRoot.SetActive(true);
						// The search tab hides the footer count entirely.
						activateFriendNum(false);
						HomeScene.Instance.uiHeader.ActivateFriendTab(tabId);
					}
					break;
			}
		}

		/// <summary>
		/// フォロワーリストに含まれているか確認する
		/// </summary>
		/// <param name="friend_id"></param>
		/// <returns>true:含まれている false:含まれていない</returns>
		public bool CheckFollowerList(long friend_id)
		{
			// Returns false until CoGetFollowerIds has succeeded, since follower_ids stays null
			// before that.
			if (follower_ids != null)
			{
				// フォロワーIDリストが存在していてその中から選択されたプレイヤーのIDが見つかればtrueを返す
				return Array.FindIndex(follower_ids, (c) => c == friend_id) >= 0;
			}

			return false;
		}

		void activateFriendNum(bool active)
		{
			// Toggles every child under the count text's parent, including the text itself.
			var friendNumRoot = HomeScene.Instance.uiFooter.textFriendNum.transform.parent;
			for (int i = 0; i < friendNumRoot.childCount; ++i)
			{
				var obj = friendNumRoot.GetChild(i).gameObject;
				obj.SetActive(active);
			}
		}

		private void onClicked(int id)
		{
			if (isBusy || HomeScene.TransitionCtl.IsFadeActive)
				return;

			HomeScene.PlaySound(SoundId.SE_0010_OK);

			// Index 0 opens search and 1 shares an invitation; other buttons only play the sound.
			switch (id)
			{
				case 0:
					StartCoroutine(openFriendSearch());
					break;
				case 1:
					StartCoroutine(openFriendInvite());
					break;
			}
		}

		IEnumerator openFriendSearch()
		{
			// フレンド検索ウィンドウを開く
			var obj = Instantiate(friendSearchPrefab, this.transform, false);
			friendSearch = obj.GetComponent<FriendSearch>();
			// Keeping the reference lets the Back button route to closeFriendSearch.
			friendSearch.Open(this);
			yield break;
		}

		IEnumerator closeFriendSearch()
		{
			// フレンド検索ウィンドウを閉じる
			friendSearch.Close();
			// Re-highlights the current tab in the header after the search window closes.
			HomeScene.Instance.uiHeader.ActivateFriendTab(tabId);
			yield break;
		}

		IEnumerator openFriendInvite()
		{
			// NOTE:ビルド時に Assets/StreamingAssets フォルダ以下をアセットバンドルに含めるように設定しているのでリソースマネージャー経由で読み込むと削除して取得できなくなる
			//      アセットバンドル化しないようにフォルダをスクリプトに変更方法も考えたが今後素材サイズ増えたときにアセットバンドル化した方がいいと思ったので
			//      StreamingAssetsの参照だけ行いそこから外部ストレージにコピーして読み込み処理を行うことにする

			// 外部に該当のファイルが存在するか確認
			var pitpat_img = Application.persistentDataPath + "/welcome_pitter_patter_pop.png";
			// 存在しない場合は作成する
			if (!File.Exists(pitpat_img)) {

				// The copy happens only when the file is missing; later calls reuse the file
				// already in persistent storage.
				string InputFileName = Application.streamingAssetsPath + "/welcome_pitter_patter_pop.png";

				// UnityWebRequest is used because the streaming assets path can sit inside a
				// compressed archive on some platforms, where File APIs cannot read it.
				using (UnityWebRequest www = UnityWebRequestTexture.GetTexture(InputFileName)) {
					yield return www.SendWebRequest();
					if( www.isNetworkError || www.isHttpError ) {
						pitpat_img = null;
					}
					else {
						// The downloaded bytes are written unchanged, so the copy stays a PNG
						// file.
						File.WriteAllBytes(pitpat_img, www.downloadHandler.data);
					}
				}
			}

			// A null path means the copy failed, and sharing is skipped.
			if (pitpat_img != null) {
				var description = ResourceManager.TextDatabase.GetCommonText("FriendInvitationShareText");
				var shareUrl = ResourceManager.TextDatabase.GetCommonText("FriendInvitationShareUrl");
				SocialConnector.SocialConnector.Share(description, shareUrl, pitpat_img);
			}
		}
	}
}
