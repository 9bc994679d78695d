/*
 * Wraps a button. SetActive sets its visibility, and SetEnable plays ON or OFF and records the
 * state in IsEnable without touching the Button's interactable state. Start sets it disabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Home
{
	public class UILivingTogetherButton : MonoBehaviour
	{
		public Animator anim;
		public Button button;

		public bool IsActive
		{
			get
			{
				return button.gameObject.activeInHierarchy;
			}
		}

		public bool IsEnable { get; private set; }

		public void SetActive(bool active)
		{
			button.gameObject.SetActive(active);
		}

		public void SetEnable(bool enable)
		{
			anim.Play(enable ? "ON" : "OFF");
			IsEnable = enable;
		}

		// Use this for initialization
		void Start()
		{
			SetEnable(false);
		}
	}
}
