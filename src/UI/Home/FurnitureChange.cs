/*
 * Changes the furniture of a mansion room or a premium room, whichever Setup received; every
 * branch checks room first. setup sorts owned items by group and then by id, and splits them into
 * pages of ten placed side by side. A FlickCtl scrolls listRoot when there is more than one page.
 * A tap goes through SetSelected to the room's ChangeFurniture, and Close saves the room before
 * playing OUT and destroying the window.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using Mansion3d;

namespace UI.Home
{
	/// <summary>
	/// 模様替え: pages of owned furniture; a tap places or removes it, closing saves the room.
	/// </summary>
	public class FurnitureChange : MonoBehaviour
	{
		public Transform listRoot;
		public GameObject listAreaPrefab;
		public TextMeshProUGUI groupText;
		public Animator anim;

		const int ITEMS_PER_PAGE = 10;

		List<ItemListPanel> listPages = new List<ItemListPanel>();
		FlickCtl flickCtl;
		int page;

		MansionRoom room;
		PremiumRoom prm_room;

		public IEnumerator Setup(MansionRoom room)
		{
			this.room = room;
			yield return setup(AppClient.GetPlayerItemAll());
		}

		public IEnumerator Setup(PremiumRoom prm_room)
		{
			this.prm_room = prm_room;
			yield return setup(AppClient.GetPlayerPrmItemAll());
		}

		IEnumerator setup(int[] items)
		{
			var owned = new List<int>(items);
			owned.Sort((a, b) => {
				var ai = ResourceManager.ItemDatabase.GetInfo(a);
				var bi = ResourceManager.ItemDatabase.GetInfo(b);
				// Items missing from the database are ordered by raw id.
				if (ai == null || bi == null) return a - b;
				return (ai.GroupId != bi.GroupId) ? ai.GroupId - bi.GroupId : ai.ItemId - bi.ItemId;
			});

			// This is ceiling division: 23 items give 2 + 1 = 3 pages, 20 give 2, and 0 give none.
			int pages = owned.Count / ITEMS_PER_PAGE + ((owned.Count % ITEMS_PER_PAGE) > 0 ? 1 : 0);
			for (int i = 0; i < pages; i++)
			{
				var obj = Instantiate(listAreaPrefab, listRoot, false);
				obj.transform.localPosition = new Vector3(i * PageBase.PAGE_WIDTH, 0f, 0f);
				var panel = obj.GetComponent<ItemListPanel>();
				int sidx = i * ITEMS_PER_PAGE;
				// The last page takes what remains; with 23 items, page 2 starts at index 20 and
				// holds 3.
				var pageItems = owned.GetRange(sidx, Mathf.Min(ITEMS_PER_PAGE, owned.Count - sidx)).ToArray();
				if (room != null)
				{
					panel.Setup(this, pageItems, room, ITEMS_PER_PAGE);
				}
				else
				{
					panel.Setup(this, pageItems, prm_room, ITEMS_PER_PAGE);
				}
				panel.SetActive(i == 0);
				listPages.Add(panel);
			}
			// With one page or none, flickCtl stays null, so Update and OnPointerDown do nothing.
			flickCtl = (pages > 1) ? new FlickCtl(Engine.UiCamera, pages, listPages, PageBase.PAGE_WIDTH) : null;
			page = 0;
			if (groupText != null)
			{
				// With no pages, the group text shows the no-item text.
				groupText.text = (pages > 0) ? listPages[0].GetSeriesText() : ResourceManager.TextDatabase.GetCommonText("DecoNoItem");
			}
			if (anim != null)
			{
				anim.Play("IN");
			}
			yield break;
		}

		void Update()
		{
			if (flickCtl != null && flickCtl.Update())
			{
				listRoot.localPosition = flickCtl.Offset;
				if (page != flickCtl.CurrentPage)
				{
					page = flickCtl.CurrentPage;
					for (int i = 0; i < listPages.Count; i++)
					{
						listPages[i].SetActive(i == page);
					}
					if (groupText != null)
					{
						groupText.text = listPages[page].GetSeriesText();
					}
					HomeScene.PlaySound(SoundId.SE_0090_SlideUI);
				}
			}
		}

		public void OnPointerDown(BaseEventData eventData)
		{
			if (flickCtl != null)
			{
				flickCtl.OnPointerDown(eventData);
			}
		}

		/// <summary>Places the item, or takes it away when already placed.</summary>
		public void SetSelected(int item_id)
		{
			// Taps are ignored while a flick has moved the list or a dialog is open, so a swipe
			// does not also place furniture.
			if ((flickCtl != null && flickCtl.IsMoved) || EngineSingleton<AppClient>.Instance.IsDialogActive)
			{
				return;
			}
			HomeScene.PlaySound(SoundId.SE_0010_OK);
			StartCoroutine(change(item_id));
		}

		IEnumerator change(int item_id)
		{
			if (room != null)
			{
				yield return room.ChangeFurniture(item_id);
			}
			else
			{
				yield return prm_room.ChangeFurniture(ResourceManager.ItemDatabase.GetInfo(item_id));
			}
			if (page < listPages.Count)
			{
				listPages[page].UpdatePlaceTag();
			}
		}

		/// <summary>Saves the room and closes.</summary>
		public IEnumerator Close()
		{
			if (room != null)
			{
				// A mansion room is always saved; a premium room is saved only when
				// IsFurnitureChanged reports a change.
				room.SaveFurnitures();
			}
			else if (prm_room.IsFurnitureChanged())
			{
				prm_room.SaveFurnitures(this);
			}
			if (anim != null)
			{
				anim.Play("OUT");
				yield return null;
				yield return new WaitUntil(() => anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f);
			}
			Destroy(gameObject);
		}

		public void SavePremiumFurnitures(int prm_room_no, int[] items)
		{
			StartCoroutine(savePremiumFurnitures(prm_room_no, items));
		}

		IEnumerator savePremiumFurnitures(int prm_room_no, int[] items)
		{
			var webApi = WebApiManager.StartApiPrmRoomItem(prm_room_no, items);
			yield return new WaitUntil(() => webApi.IsDone);
		}
	}
}
