using UnityEngine;

namespace UI
{
	/// <summary>Loading indicator shown between the fade out and fade in.</summary>
	public class LoadingWindow : MonoBehaviour
	{
		public Animator anim;

		public bool IsActive { get { return gameObject.activeSelf; } }

		public void SetActive(bool active)
		{
			gameObject.SetActive(active);
			if (active && anim != null)
			{
				anim.Play("IN", 0, 0f);
			}
		}
	}
}
