/*
 * Shows a row of furniture icons for a room, one slot per transform in trs, and moves a frame onto
 * the slot that changed last. Start builds hidden, empty icon slots and then sets ready. Setup and
 * Renew both run coSetup, which waits for ready, loads the changed slots in parallel, and then
 * shows only the icons whose id is still in the room's furniture list.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

namespace UI.Home
{
	public class FurnitureLayout : MonoBehaviour
	{
		public Button previreButton;
		public Transform[] trs;
		public GameObject frameObj;

		void Start ()
		{
			previreButton.onClick.AddListener (() => onClickedPreview ());

			frameObj.SetActive (false);
			GameObject iconObj = HomeScene.Instance.GetCharacterIconObj ("FurnitureIcon");
			// Each slot starts with Id 0 and a hidden image, so the first coSetup loads every slot
			// the room fills.
			icons = new ItemIcon[trs.Length];
			for (int i = 0; i < trs.Length; ++i) {
				GameObject obj = Instantiate (iconObj, trs [i], false);
				icons [i] = obj.GetComponent<ItemIcon> ();
				icons [i].Id = 0;
				icons [i].image.gameObject.SetActive (false);
			}
			ready = true;
		}

		public void Setup (Mansion3d.MansionRoom room)
		{
			StartCoroutine (coSetup (room));
		}

		IEnumerator coSetup (Mansion3d.MansionRoom room)
		{
			yield return new WaitUntil (() => ready);

			frameObj.SetActive (false);
			GameObject iconObj = HomeScene.Instance.GetCharacterIconObj ("FurnitureIcon");
			List<Coroutine> coLoad = new List<Coroutine> ();
			int[] items = room.GetFurnitureList ();
			for (int i = 0; i < items.Length; ++i) {
				var info = ResourceManager.ItemDatabase.GetInfo (items [i]);
				// The category number picks the slot, so only categories 0 through 4 are shown. A
				// slot that already holds the same id is skipped, so it is not reloaded.
				if (info != null && info.Id != 100000) {
					int cateIdx = (int)info.Cate;
					if (cateIdx >= 0 && cateIdx <= 4) {
						if (icons [cateIdx].Id == info.Id)
							continue;
						coLoad.Add (StartCoroutine (icons [cateIdx].Setup (info.Id)));
						// When several slots change, the frame ends on the last one set up in this
						// loop.
						frameObj.SetActive (true);
						frameObj.transform.position = icons [cateIdx].transform.position;
					}
				}
			}

			int len = coLoad.Count;
			for (int i = 0; i < len; ++i)
				yield return coLoad [i];

			// This runs only after every load has finished. A slot whose id is no longer in the
			// room is hidden and reset to 0, so a later call loads it again.
			for (int i = 0; i < icons.Length; ++i) {
				if (icons [i] != null) {
					var obj = icons [i].image.gameObject;
					obj.SetActive (System.Array.FindIndex ( items, c => c == icons [i].Id) >= 0 );
					if (!obj.activeSelf)
						icons [i].Id = 0;
				}
			}
		}

		public void Renew (Mansion3d.MansionRoom room)
		{
			StartCoroutine (coSetup (room));
		}

		void onClickedPreview ()
		{
			Destroy (this.gameObject, 0.0f);
		}

		ItemIcon[] icons;
		bool ready;
	}
}
