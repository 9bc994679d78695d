/*
 * Shows the transfer notice window. On close it plays the OUT animation, destroys itself and asks
 * Other to open the transfer selection window.
 */
#pragma warning disable 219
#pragma warning disable 414
// -------------------------------------------------
// 引継ぎ注意
// -------------------------------------------------
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI.Home
{
	public class TransferAttentionWindow : MonoBehaviour
	{
		void Start()
		{
			var base_canvas = GetComponent<Canvas>();
			if (base_canvas != null)
				base_canvas.sortingLayerID = -563598801;

			var t1 = transform.Find("Root/Window/Text/TextMeshPro Text");
			if (t1 != null)
				t1.GetComponent<TextMeshProUGUI>().text = ResourceManager.TextDatabase.GetCommonText("WindowTransitionNotes");
			HomeScene.PlaySound(SoundId.SE_0050_Open);
		}

		public void Close()
		{
			StartCoroutine( close() );
		}

		IEnumerator close()
		{
			HomeScene.PlaySound(SoundId.SE_0060_Close);

			var anim = GetComponentInChildren<Animator>();
			anim.Play("OUT");
			yield return null;
			yield return new WaitUntil(() => anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f);

			Destroy(gameObject);
			// Destroy takes effect at the end of the frame, so this call still runs and the
			// selection window replaces this one.
			Other.Instance.OpenTransferSelectWindow();
		}
	}
}
