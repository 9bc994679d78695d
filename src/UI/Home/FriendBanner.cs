/*
 * Fills one row of the friend list with a player's name, mansion level, bene, high score and
 * mutual-follow tag, and loads the character icon asynchronously while spinning it as a loading
 * cue. FriendList creates each banner and calls Setup. A click opens a FriendProfileWindow under
 * the list and waits until that window destroys itself, then removes the banner if it sat in the
 * follow tab and the player was unfollowed meanwhile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI.Home
{
	// フレンドバナー
	public class FriendBanner : MonoBehaviour
	{
		public TextMeshProUGUI nameText;
		public TextMeshProUGUI levelText;
		public TextMeshProUGUI beneText;
		public TextMeshProUGUI scoreText;
		public Image charaIcon;
		public GameObject mutualTag;
		public Button button;
		public Animator anim;

		public FriendList friendList { get; private set; }
		/// <summary>
		/// The same object is handed to the profile window, which writes follow changes back into
		/// it, so openProfileWindow sees them after the window closes.
		/// </summary>
		WebApiManager.VisitPlayer friend;
		public int type;	// 0:follow 1:follower


		void Start()
		{
			button.onClick.AddListener(() =>
			{
				onClicked();
			});
		}

		public void Setup(FriendList friendList, WebApiManager.VisitPlayer friend, int type)
		{
			this.friendList = friendList;
			this.friend = friend;
			this.type = type;
			StartCoroutine(setup(friend));
		}

		IEnumerator setup(WebApiManager.VisitPlayer friend)
		{
			nameText.text = friend.player_name;
			levelText.text = friend.mansion_level.ToString();
			beneText.text = friend.bene.ToString();
			scoreText.text = friend.highest_score.ToString();
			if (mutualTag != null)
			{
				mutualTag.SetActive(friend.is_follow && friend.is_follower);
			}

			var unitInfo = ResourceManager.CharacterDatabase.GetUnitData(friend.unit_id);
			if (unitInfo != null)
			{
				// The spinner runs only while the asset loads; stopping it and resetting the
				// rotation keeps the final sprite upright.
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
			// Starts at a random angle and turns 300 degrees per second, about 5 degrees per frame
			// at 60 fps.
			float rz = UnityEngine.Random.Range(0, 360);
			while (true)
			{
				rz += 300 * Time.deltaTime;
				charaIcon.transform.localRotation = Quaternion.Euler(0, 0, rz);
				yield return null;
			}
		}

		void onClicked()
		{
			StartCoroutine(openProfileWindow(friend.public_id));
		}

		IEnumerator openProfileWindow(long public_id)
		{
			HomeScene.PlaySound(SoundId.SE_0010_OK);

			var obj = Instantiate(friendList.friendProfilePrefab, friendList.transform, false);
			var prof = obj.GetComponent<FriendProfileWindow>();
			prof.Open(this, friend);
			// Unity reports a destroyed component as null, so this waits for the window's close()
			// to finish.
			yield return new WaitUntil(() => prof == null);

			if (type == 0 && !friend.is_follow)
			{
				// フォロー一覧で表示されていた人をフォローから外した場合はバナーを削除する
				Destroy(gameObject);
			}
		}
	}
}
