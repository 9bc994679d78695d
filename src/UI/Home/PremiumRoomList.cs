using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Home
{
	/// <summary>
	/// Premium room list (premium room button): a row per premium room of the player, which releases the room or enters it,
	/// and the premium furniture shop and the furniture shop.
	/// </summary>
	public class PremiumRoomList : MonoBehaviour
	{
		public Transform bannerRoot;
		public GameObject bannerPrefab;		// a row: Button
		public Button[] buttons;			// 0 back, 1 premium furniture shop, 2 furniture shop
		public Animator anim;

		private bool busy;

		public void Open()
		{
			PremiumRoomInfo[] rooms = AppClient.GetPremiumRooms() ?? new PremiumRoomInfo[0];
			for (int i = 0; i < rooms.Length; i++)
			{
				int prm_room_no = rooms[i].prm_room_no;
				GameObject obj = Instantiate(bannerPrefab, bannerRoot, false);
				obj.GetComponent<Button>().onClick.AddListener(() => StartCoroutine(onClickedRoom(prm_room_no)));
			}
			for (int i = 0; i < buttons.Length; ++i)
			{
				int id = i;
				buttons[i].onClick.AddListener(() => StartCoroutine(onClicked(id)));
			}
		}

		private IEnumerator onClickedRoom(int prm_room_no)
		{
			if (busy)
			{
				yield break;
			}
			busy = true;
			HomeScene.PlaySound(SoundId.SE_0010_OK);
			if (!AppClient.GetPremiumRoom(prm_room_no).is_release)
			{
				// its reply loads the rooms: the row is then a released one
				var webApi = WebApiManager.StartApiPrmRoomRelease(prm_room_no);
				yield return new WaitUntil(() => webApi.IsDone);
				busy = false;
				yield break;
			}
			HomeScene.Instance.currentPremiumRoomInfo = AppClient.GetPremiumRoom(prm_room_no);
			HomeScene.Instance.RegisterNextPage(PageId.PremiumRoom);
			yield return close();
		}

		private IEnumerator onClicked(int id)
		{
			if (busy)
			{
				yield break;
			}
			busy = true;
			switch (id)
			{
				case 0:
					HomeScene.PlaySound(SoundId.SE_0030_Cancel);
					yield return close();
					break;
				case 1:
					HomeScene.PlaySound(SoundId.SE_0010_OK);
					HomeScene.Instance.RegisterNextPage(PageId.PremiumShop);
					yield return close();
					break;
				case 2:
					HomeScene.PlaySound(SoundId.SE_0010_OK);
					HomeScene.Instance.prmRoomListToFurnitureShop = true;
					HomeScene.Instance.OpenFurnitureShop();
					yield return close();
					break;
			}
		}

		private IEnumerator close()
		{
			anim.Play("OUT");
			yield return null;
			yield return new WaitUntil(() => anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f);
			Destroy(gameObject);
		}
	}
}
