/*
 * Shows the current and next maximum level in the level-limit-up panel, then waits for the intro
 * animation to finish. After that it waits for a touch to begin and end. Input.touchCount is the
 * only input checked.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace UI.Home
{
	public class UnlockLevel : MonoBehaviour
	{
		public TextMeshProUGUI[] levelText;
		public Animator anim;

		public IEnumerator Open(int currMaxLevel, int nextMaxLevel)
		{
			levelText[0].text = currMaxLevel.ToString();
			levelText[1].text = nextMaxLevel.ToString();

			// The frame wait lets the animator state update before its normalizedTime is polled.
			yield return null;
			yield return new WaitUntil(() => anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f);
			// Waiting for a press and then its release needs a full tap, so a touch already held
			// does not close the panel early.
			yield return new WaitUntil(() => isPointerDown());
			yield return new WaitUntil(() => !isPointerDown());
		}

		bool isPointerDown()
		{
			return Input.touchCount > 0;
		}
	}
}
