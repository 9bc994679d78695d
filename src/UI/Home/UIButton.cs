using UnityEngine;
using UnityEngine.UI;

namespace UI.Home
{
	/// <summary>Footer button that can be switched on and off.</summary>
	public class UIButton : MonoBehaviour
	{
		public Button button;
		public Animator anim;

		public void SetEnabled(bool enable)
		{
			if (button == null)
			{
				button = GetComponentInChildren<Button>(true);
			}
			if (button != null)
			{
				button.interactable = enable;
			}
			if (anim != null)
			{
				anim.Play(enable ? "ON" : "OFF");
			}
		}
	}
}
