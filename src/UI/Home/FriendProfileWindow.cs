/*
 * Shows one player's profile in a pop-up and lets the user visit their mansion, follow or unfollow
 * them, or remove them as a follower. One of four Open overloads records where the window came
 * from, copies the player's data into local fields, and setup() redraws labels and buttons from
 * those fields after every change. Each action waits for a web API result, and removals first wait
 * for a confirmation dialog; follow changes are written back into the shared VisitPlayer so the
 * opening banner sees them. close() plays the exit animation and then destroys the window, which
 * callers wait on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI.Home
{
	// プロフィール
	public class FriendProfileWindow : MonoBehaviour
	{
		public TextMeshProUGUI nameText;
		public TextMeshProUGUI levelText;
		public TextMeshProUGUI beneText;
		public TextMeshProUGUI scoreText;
		public TextMeshProUGUI followText;
		public TextMeshProUGUI followerText;
		public Image charaIcon;
		public GameObject mutualTag;
		public Button[] buttons;
		public Animator[] buttonAnims;
		public Animator anim;

		/// <summary>
		/// Only the source passed to Open is set; the others stay null, and later code branches on
		/// which one is present.
		/// </summary>
		FriendBanner friendBanner;
		FriendSearch friendSearch;
		FriendRoom friendRoom;
		WebApiManager.VisitPlayer friend;
		RankingBanner rankingBanner;
		WebApiManager.RankingList ranking;

		long public_id;
		string player_name;
		int mansion_level;
		int bene;
		ulong highest_score;
		bool is_follow;
		bool is_follower;

		/// <summary>
		/// False once nameText is unassigned or its object has been destroyed.
		/// </summary>
		public bool IsValid
		{
			get { return nameText != null; }
		}

		// セットアップ
		void Start()
		{
			for (int i = 0; i < buttons.Length; ++i)
			{
				int id = i;
				buttons[i].onClick.AddListener(() => OnClicked(id));
			}

			// バトル画面からジャンプしてきたときはプロフィールが閉じないためZ値を調整する
			Vector3 pos = this.transform.localPosition;
			pos.z += -20f;
			this.transform.localPosition = pos;

		}

		public void Open(FriendBanner friendBanner, WebApiManager.VisitPlayer friend)
		{
			this.friendBanner = friendBanner;
			this.friend = friend;
			StartCoroutine(open(friend));
		}

		public void Open(FriendSearch friendSearch, WebApiManager.VisitPlayer friend)
		{
			this.friendSearch = friendSearch;
			this.friend = friend;
			StartCoroutine(open(friend));
		}

		public void Open(FriendRoom friendRoom, WebApiManager.VisitPlayer friend)
		{
			this.friendRoom = friendRoom;
			this.friend = friend;
			StartCoroutine(open(friend));
		}

		/// <summary>
		/// Ranking entries carry no VisitPlayer, so friend stays null and later actions use ranking
		/// and rankingBanner instead.
		/// </summary>
		public void Open(RankingBanner rankingBanner, WebApiManager.RankingList ranking)
		{
			this.rankingBanner = rankingBanner;
			this.ranking = ranking;
			StartCoroutine(open(ranking));
		}

		IEnumerator open(WebApiManager.VisitPlayer friend)
		{
			HomeScene.PlaySound(SoundId.SE_0050_Open);
			
			public_id = friend.public_id;
			player_name = friend.player_name;
			mansion_level = friend.mansion_level;
			bene = friend.bene;
			highest_score = friend.highest_score;
			is_follow = friend.is_follow;
			is_follower = friend.is_follower;

			setup();

			var unitInfo = ResourceManager.CharacterDatabase.GetUnitData(friend.unit_id);
			if (unitInfo != null)
			{
				var coRot = StartCoroutine(rot());
				string name = unitInfo.CharaIconNameC;
				var res = ResourceManager.LoadAssetAsync<Sprite>(name);
				yield return new WaitUntil(() => res.IsDone);
				StopCoroutine(coRot);
				charaIcon.transform.localRotation = Quaternion.identity;
				charaIcon.sprite = res.GetAsset<Sprite>();
			}
		}

		IEnumerator open(WebApiManager.RankingList ranking)
		{
			HomeScene.PlaySound(SoundId.SE_0050_Open);

			public_id = ranking.public_id;
			player_name = ranking.player_name;
			mansion_level = ranking.mansion_level;
			bene = ranking.bene;
			highest_score = ranking.highest_score;
			// The ranking data has no follow flags, so the window treats the player as followed
			// and not a follower.
			is_follow = true;
			is_follower = false;

			setup();

			var unitInfo = ResourceManager.CharacterDatabase.GetUnitData(ranking.unit_id);
			if (unitInfo != null)
			{
				var coRot = StartCoroutine(rot());
				string name = unitInfo.CharaIconNameC;
				var res = ResourceManager.LoadAssetAsync<Sprite>(name);
				yield return new WaitUntil(() => res.IsDone);
				StopCoroutine(coRot);
				charaIcon.transform.localRotation = Quaternion.identity;
				charaIcon.sprite = res.GetAsset<Sprite>();
			}
		}

		IEnumerator rot()
		{
			// Same loading spinner as the banner: random start angle, 300 degrees per second until
			// stopped.
			float rz = UnityEngine.Random.Range(0, 360);
			while (true)
			{
				rz += 300 * Time.deltaTime;
				charaIcon.transform.localRotation = Quaternion.Euler(0, 0, rz);
				yield return null;
			}
		}

		void setup()
		{
			nameText.text = player_name;
			levelText.text = mansion_level.ToString();
			beneText.text = bene.ToString();
			// N0 adds group separators with no decimals, so 1234567 becomes 1,234,567 under an
			// English culture.
			scoreText.text = highest_score.ToString("N0");
			if (followerText != null)
			{
				followerText.gameObject.SetActive(is_follower);
				var tmpText = followerText.GetComponentInChildren<TextMeshProUGUI>();
				tmpText.text = ResourceManager.TextDatabase.GetCommonText("FriendHeIsFollower");
			}

			if (mutualTag != null)
			{
				mutualTag.SetActive(is_follow && is_follower);
			}

			// Needs at least five buttons: index 1 is the follow toggle and 4 the remove-follower
			// button; the toggle's label and colour state flip with is_follow.
			var tmp = buttons[1].GetComponentInChildren<TextMeshProUGUI>();
			if (is_follow)
			{
				tmp.text = ResourceManager.TextDatabase.GetCommonText("FriendFollowClear");
				if (buttonAnims != null && buttonAnims.Length > 1) buttonAnims[1].Play("Orange");
			}
			else
			{
				tmp.text = ResourceManager.TextDatabase.GetCommonText("FriendFollowSet");
				if (buttonAnims != null && buttonAnims.Length > 1) buttonAnims[1].Play("Yellow");
			}


			if (is_follower)
			{
				buttons[4].gameObject.SetActive(true);
				var tmp2 = buttons[4].GetComponentInChildren<TextMeshProUGUI>();
				tmp2.text = ResourceManager.TextDatabase.GetCommonText("FriendFollowerClear");
			}
			else
			{
				buttons[4].gameObject.SetActive(false);
			}
		}

		// クリック
		public void OnClicked(int id)
		{
			// IDs are button indices; 2 has no action here, and 3 is also called by FriendList's
			// Back handling.
			switch (id)
			{
				case 0:
					HomeScene.PlaySound(SoundId.SE_0010_OK);
					StartCoroutine(openFriendRoom());
					break;
				case 1:
					HomeScene.PlaySound(SoundId.SE_0010_OK);
					if (is_follow)
					{
						StartCoroutine(unfollow());
					}
					else
					{
						StartCoroutine(follow());
					}
					break;
				// フォロワーをやめる
				case 4:
					HomeScene.PlaySound(SoundId.SE_0010_OK);
					// Button 4 is hidden when not a follower, and this check also covers calls
					// that bypass the button.
					if( is_follower ) {
						StartCoroutine(unfollower());
					}
					break;
				case 3:
					HomeScene.PlaySound(SoundId.SE_0030_Cancel);
					StartCoroutine(close());
					break;
			}
		}

		IEnumerator openFriendRoom()
		{
			// マンションのデータを取得する
			var webApi = WebApiManager.StartApiFriendRoom(public_id);
			yield return new WaitUntil(() => webApi.IsDone);
			// If the room cannot be fetched, the window stays open and nothing changes.
			if (webApi.StatusCode != WebApiStatus.OK)
				yield break;

			// ウィンドウを閉じる
			yield return close();

			// マンション表示
			if(friend != null )
			{
				HomeScene.Instance.visitPlayer = friend;
				HomeScene.Instance.visitFromRanking = 0;
			}
			// 友達の部屋情報が取得できない場合があるので対処するように
			// マンションの訪問先をランキングから判別できるようにするため、戻るボタン判定用のパラメータ追加。
			else if( ranking != null ) {
				// Builds a VisitPlayer from the ranking entry, with an empty greeting and the same
				// follow flags that open() assumed.
				WebApiManager.VisitPlayer vp = new WebApiManager.VisitPlayer();
				vp.public_id = ranking.public_id;
				vp.player_name = ranking.player_name;
				vp.mansion_level = ranking.mansion_level;
				vp.greetings = string.Empty;
				vp.bene = ranking.bene;
				vp.highest_score = ranking.highest_score;
				vp.is_follow = true;
				vp.is_follower = false;
				vp.unit_id = ranking.unit_id;
				HomeScene.Instance.visitPlayer = vp;
				HomeScene.Instance.visitFromRanking = HomeScene.Instance.IsOpenStoryCardWindow ? 2 : 1;
			}
			HomeScene.Instance.visitPlayerRoom = webApi.ResponseData.player_room;
			HomeScene.Instance.RegisterNextPage(PageId.Mansion, false);

			// ランキングページからマンションページを開く時はランキングウィンドウも閉じる
			if (ranking != null)
			{
				HomeScene.Instance.CloseRanking(true);
				yield return new WaitUntil(() => !HomeScene.Instance.IsOpenRankingWindow);
			}
		}

		IEnumerator follow()
		{
			// フォローする
			var webApi = WebApiManager.StartApiFriendFollow(public_id);
			yield return new WaitUntil(() => webApi.IsDone);
			if (webApi.StatusCode != WebApiStatus.OK)
				yield break;

			// フォローしたか
			is_follow = true;
			if (friend != null)
			{
				// Writing into the shared VisitPlayer lets FriendBanner read the new state after
				// the window closes.
				friend.is_follow = is_follow;
			}
			else if (ranking != null && rankingBanner != null)
			{
				// When opened from the ranking, following re-shows the ranking banner and
				// unfollowing hides it.
				rankingBanner.gameObject.SetActive(true);
			}
			setup();
		}

		IEnumerator unfollow()
		{
			// フォローを解除するか確認する
			string text = string.Format(ResourceManager.TextDatabase.GetCommonText("FriendFollowClearConfirm"), player_name);
			var dialogInfo = new DialogInfo(text);
			EngineSingleton<AppClient>.Instance.OpenDialog(dialogInfo);
			yield return new WaitUntil(() => !EngineSingleton<AppClient>.Instance.IsDialogActive);
			// Only a dialog result of 1 proceeds; any other result leaves everything unchanged.
			if (EngineSingleton<AppClient>.Instance.DialogResult == 1)
			{
				// フォローを解除する
				var webApi = WebApiManager.StartApiFriendUnfollow(public_id);
				yield return new WaitUntil(() => webApi.IsDone);
				// On API failure the local flags keep their old values and setup() is not rerun.
				if (webApi.StatusCode != WebApiStatus.OK)
					yield break;

				// フォロー解除したか
				is_follow = false;
				if (friend != null)
				{
					friend.is_follow = is_follow;
				}
				else if (ranking != null && rankingBanner != null)
				{
					rankingBanner.gameObject.SetActive(false);
				}
				setup();
			}
		}

		IEnumerator unfollower()
		{
			// フォロワーを解除するか確認する
			string text = string.Format(ResourceManager.TextDatabase.GetCommonText("FriendFollowerClearConfirm"), player_name);
			var dialogInfo = new DialogInfo(text);
			EngineSingleton<AppClient>.Instance.OpenDialog(dialogInfo);
			yield return new WaitUntil(() => !EngineSingleton<AppClient>.Instance.IsDialogActive);
			if (EngineSingleton<AppClient>.Instance.DialogResult == 1)
			{
				// フォロワーを解除する
				var webApi = WebApiManager.StartApiFriendUnfollower(public_id);
				yield return new WaitUntil(() => webApi.IsDone);
				if (webApi.StatusCode != WebApiStatus.OK)
					yield break;

				// フォロワー解除したか
				is_follower = false;
				if (friend != null)
				{
					friend.is_follower = is_follower;
				}
				if (friendBanner != null )
				{
					// Removing a follower hides the banner that opened the window, if it came from
					// one.
					friendBanner.gameObject.SetActive(false);
				}
				setup();
			}
		}

		IEnumerator close()
		{
			if (rankingBanner != null)
			{
				rankingBanner.ResetTotalScore();
			}

			anim.Play("OUT");
			// The one-frame wait lets the animator enter OUT before its state is read; otherwise
			// normalizedTime could belong to the previous state and end the wait at once.
			yield return null;

			yield return new WaitUntil(() => anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1);

			// Destroying the object is what ends callers' WaitUntil on a null window.
			Destroy(this.gameObject);
		}
	}
}
