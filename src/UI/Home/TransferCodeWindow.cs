/*
 * Runs the transfer code window across two pages: an issue page, and an ID and password page.
 * Pressing publish switches pages, requests a code from WebApiManager and fills the password field
 * when the request finishes. Copy puts the ID and code on the clipboard. Closing plays the OUT
 * animation, destroys the window and, for a positive argument, reopens the transfer selection
 * window.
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
	public class TransferCodeWindow : MonoBehaviour
	{
		enum ButtonId
		{
			Publish,
			CloseA,
			Copy,
			CloseB,
		}

		GameObject[] pages;

		void Start()
		{
			var base_canvas = GetComponent<Canvas>();
			if (base_canvas != null)
				base_canvas.sortingLayerID = -563598801;

			var w = transform.Find("Root/Window");
			pages = new GameObject[2];
			pages[0] = w.Find("Issue").gameObject;
			pages[1] = w.Find("IDPassword").gameObject;

			int next = 0;
			for (int j = 0; j < pages.Length; ++j)
			{
				pages[j].SetActive(false);

				var buttons = pages[j].GetComponentsInChildren<Button>(true);
				for (int i = 0; i < buttons.Length; ++i)
				{
					// Ids run on across pages: each is the button's index within its page plus the
					// count of buttons on earlier pages. So with two buttons on Issue, the first
					// IDPassword button gets 2, which is read as Copy.
					var id = i + next;
					buttons[i].onClick.AddListener(() => onClicked(id));
				}
				next += buttons.Length;
			}

			pages[0].SetActive(true);

			// The public ID is zero-padded to twelve digits, e.g. 42 becomes 000000000042. The
			// password field stays empty until a code is published.
			var public_id = WebApiManager.PublicId.ToString("000000000000");
			setText(pages[1].transform.Find("ID/"), public_id);
			setText(pages[1].transform.Find("Password/"), "");

			var text_db = ResourceManager.TextDatabase;

			var t1 = pages[0].transform.Find("TextMeshPro Text");
			if (t1 != null)
				t1.GetComponent<TextMeshProUGUI>().text = text_db.GetCommonText("WindowTransitionPasswordNotes");

			t1 = pages[1].transform.Find("TextMeshPro Text");
			if (t1 != null)
				t1.GetComponent<TextMeshProUGUI>().text = text_db.GetCommonText("WindowTransitionPasswordAnnounce");

			HomeScene.PlaySound(SoundId.SE_0050_Open);
		}

		void setText(Transform root, string strval)
		{
			var input = root.GetComponentInChildren<TMP_InputField>();
			if (input != null)
				input.text = strval;
		}

		public void Close(int n)
		{
			StartCoroutine(close(n));
		}

		IEnumerator close(int n)
		{
			HomeScene.PlaySound(SoundId.SE_0060_Close);

			var anim = GetComponentInChildren<Animator>();
			anim.Play("OUT");
			yield return null;
			yield return new WaitUntil(() => anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f);

			Destroy(gameObject);

			if (n > 0)
				Other.Instance.OpenTransferSelectWindow();
		}

		void onClicked(int id)
		{
			switch ((ButtonId)id)
			{
				case ButtonId.Publish:
					HomeScene.PlaySound(SoundId.SE_0010_OK);
					pages[0].SetActive(false);
					pages[1].SetActive(true);
					StartCoroutine( publish() );
					break;
				case ButtonId.Copy:
					HomeScene.PlaySound(SoundId.SE_0010_OK);
					// Nothing is copied before a code exists. The copied text is the padded ID, a
					// newline, then the code.
					if( !string.IsNullOrEmpty( WebApiManager.TransferCode ) )
						UniClipboard.SetText(WebApiManager.PublicId.ToString("000000000000") + "\n" + WebApiManager.TransferCode);
					break;

				case ButtonId.CloseA:
				case ButtonId.CloseB:
					HomeScene.PlaySound(SoundId.SE_0030_Cancel);
					Close(0);
					break;
			}
		}

		IEnumerator publish()
		{
			var webApi = WebApiManager.StartApiTransferPublish();
			yield return new WaitUntil(() => webApi.IsDone);

			string text_code = WebApiManager.TransferCode;
			setText(pages[1].transform.Find("Password/"), text_code);
		}
	}
}
