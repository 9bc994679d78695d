/*
 * Shows a guest character icon under iconRoot. SetIcon starts a coroutine that builds the icon
 * from iconPrefab when the unit id changes, and the animator plays ON when an icon exists and OFF
 * for id 0. The pending coroutine is stored, so OnEnable can resume it after the object was
 * disabled.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Home
{
	public class UIGuestButton : MonoBehaviour
	{
		public GameObject iconPrefab;
		public Transform iconRoot;
		public Animator iconAnim;

		CharacterIcon guestIcon;
		ulong unitId;
		IEnumerator coSetIcon;

		void Start()
		{
			iconAnim.Play("OFF");
		}

		public bool IsActive
		{
			get
			{
				return iconRoot.gameObject.activeInHierarchy;
			}
		}

		public void SetIcon(ulong unit_id)
		{
			// A repeated id does nothing unless it is 0 while the root is active, which forces
			// OFF.
			if (unitId != unit_id)
			{
				unitId = unit_id;
				if (guestIcon != null)
				{
					// The old icon is removed before the new one loads, so the root is empty while
					// Setup runs.
					Destroy(guestIcon.gameObject, 0);
				}
				coSetIcon = setIcon(unit_id);
				StartCoroutine(coSetIcon);
			}
			else if ((unit_id == 0) && IsActive)
			{
				guestIcon = null;
				iconAnim.Play("OFF");
			}
		}

		public IEnumerator setIcon(ulong unit_id)
		{
			if (unit_id > 0)
			{
				// Created without a parent and moved under iconRoot only after Setup finishes.
				GameObject obj = GameObject.Instantiate(iconPrefab, null, false) as GameObject;
				CharacterIcon icon = obj.GetComponent<CharacterIcon>();
				yield return icon.Setup(unit_id, false, 0, (CharacterRoom[])null, (Mansion3d.MansionRoom)null, (PremiumRoom)null, (PremiumRoomInfo)null);
				icon.ActivateLevelText(false);
				Image img = obj.GetComponentInChildren<Image>();
				// Turns off raycasts on the icon's first Image.
				img.raycastTarget = false;
				guestIcon = icon;
				guestIcon.transform.SetParent(iconRoot, false);
				iconAnim.Play("ON");
			}
			else
			{
				guestIcon = null;
				iconAnim.Play("OFF");
			}

			coSetIcon = null;
		}

		private void OnEnable()
		{
			if (coSetIcon != null)
			{
				StartCoroutine(coSetIcon);
			}
		}
	}
}
