/*
 * Links a child Button and pointer enter/exit events to the home scene. Hovering sets the scene's
 * IsTouchedBeneButton flag. Clicking calls Bene, then plays OFF and disables the button until
 * Enable(true) runs again.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Home
{
	public class UIBene : MonoBehaviour
	{
		Button button;
		Animator anim;

		private void Start()
		{
			// Passing true also finds a Button on an inactive child; Activate, Enable and the
			// click listener all assume one was found.
			button = GetComponentInChildren<Button>(true);
			anim = GetComponent<Animator>();
			button.onClick.AddListener(() => { onClicked(); });

			// Reuses an EventTrigger already on this object or adds one; the enter and exit
			// entries are appended to its existing triggers.
			EventTrigger evTrigger = GetComponent<EventTrigger>();
			if (evTrigger == null)
			{
				evTrigger = gameObject.AddComponent<EventTrigger>();
			}

			EventTrigger.Entry entryEnter = new EventTrigger.Entry();
			entryEnter.eventID = EventTriggerType.PointerEnter;
			entryEnter.callback.AddListener(OnPointerEnter);
			evTrigger.triggers.Add(entryEnter);
			
			EventTrigger.Entry entryExit = new EventTrigger.Entry();
			entryExit.eventID = EventTriggerType.PointerExit;
			entryExit.callback.AddListener(OnPointerExit);
			evTrigger.triggers.Add(entryExit);
		}
		
		/// <summary>
		/// Toggles only the button's children, so the button's own GameObject and component state
		/// are left untouched.
		/// </summary>
		public void Activate(bool active)
		{
			Transform t = button.transform;
			for (int i = 0; i < t.childCount; i++)
			{
				GameObject child = t.GetChild(i).gameObject;
				child.SetActive(active);
			}
		}

		public void Enable(bool enable)
		{
			if (enable)
			{
				anim.Play("ON");
			}
			else
			{
				anim.Play("OFF");
			}
			button.enabled = enable;
		}

		void OnPointerEnter(BaseEventData eventData)
		{
            if (HomeScene.Instance != null)
            {
                HomeScene.Instance.IsTouchedBeneButton = true;
            }
		}
		
		void OnPointerExit(BaseEventData eventData)
		{
            if (HomeScene.Instance != null)
            {
                HomeScene.Instance.IsTouchedBeneButton = false;
            }
		}

		void onClicked()
		{
            if (HomeScene.Instance != null)
            {
                HomeScene.Instance.Bene();
                // Only runs when the scene exists; it plays OFF and sets button.enabled to false,
                // so further clicks are ignored until Enable(true).
                Enable(false);
            }
        }
	}
}
