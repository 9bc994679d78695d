/*
 * A base window that wires its close button, plays open and close sounds, sets a title once the
 * window root is found, and destroys itself after its OUT animation ends.
 */
#pragma warning disable 219
#pragma warning disable 414
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI.Home
{
	public class CopyrightWindow : MonoBehaviour
	{
		protected Transform t1;

		protected virtual void Start()
		{
			t1 = transform.Find("Root/Window");
			if (t1 != null)
			{
				var close = t1.Find("CloseButton");
				if (close != null)
				{
					var button = close.GetComponent<Button>();
					button.onClick.AddListener(() => Close());
				}
			}

			HomeScene.PlaySound(SoundId.SE_0050_Open);
		}

		public void SetTitle(string title)
		{
			StartCoroutine( setTitle( title ) );
		}

		IEnumerator setTitle(string title)
		{
			// SetTitle is called right after AddComponent, before Start has run, so the title
			// waits here until Start has set t1.
			yield return new WaitUntil(() => t1 != null);

			var t2 = t1.Find("Title");
			if (t2 != null)
				t2.GetComponentInChildren<TextMeshProUGUI>().text = title;

		}

		public void Close()
		{
			StartCoroutine(close());
		}

		protected IEnumerator close()
		{
			HomeScene.PlaySound(SoundId.SE_0060_Close);

			var anim = GetComponentInChildren<Animator>();
			anim.Play("OUT");
			// Waiting one frame lets the OUT state take over before its normalized time is read,
			// and the wait ends when that clip reaches its end.
			yield return null;
			yield return new WaitUntil(() => anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f);

			Destroy(gameObject);
		}
	}
}
