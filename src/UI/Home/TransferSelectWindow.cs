/*
 * Drives the transfer and ID linking menu over four pages, showing the button selection page first
 * and using a common message page for prompts. Start holds the opening animation until the Twitter
 * link status is fetched, then labels the Twitter button as link or unlink. Choosing password
 * opens the transfer code window through Other. The Twitter button opens a web view for login or
 * removal, waits for it to close and refreshes the status.
 */
#pragma warning disable 219
#pragma warning disable 414
// -------------------------------------------------
// 引継ぎ・ID連携
// -------------------------------------------------
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI.Home
{
	public class TransferSelectWindow : MonoBehaviour
	{
		/// <summary>
		/// Values match buttons in the order they are found across the four pages, counting on from
		/// page to page as in Start. The underscore-named values have no case in onClicked.
		/// </summary>
		enum ButtonId
		{
			_0,
			_1,
			Password,
			Twitter,
			Close,
			_6,
			Common1ButtonOK,
			Common2ButtonCancel,
			Common2ButtonOK,
		}

		Transform root;
		GameObject[] pages;
		GameObject[] commonButton;
		TextMeshProUGUI commonText;
		Animator anim;

		Animator tb_anim;
		TextMeshProUGUI tb_text;
		bool is_login_twitter = false;

		IEnumerator Start()
		{
			var base_canvas = GetComponent<Canvas>();
			if (base_canvas != null)
				base_canvas.sortingLayerID = -563598801;

			root = transform.Find("Root");
			anim = root.GetComponent<Animator>();

			var w = root.Find("Window");
			pages = new GameObject[4];
			pages[0] = w.Find("UserIDPassword").gameObject;
			pages[1] = w.Find("TakeoverDataButtonSelect").gameObject;
			pages[2] = w.Find("NameInput").gameObject;
			pages[3] = w.Find("Common").gameObject;

			int next = 0;
			for (int j = 0; j < pages.Length; ++j)
			{
				pages[j].SetActive(false);

				var buttons = pages[j].GetComponentsInChildren<ButtonBase>(true);
				for (int i = 0; i < buttons.Length; ++i)
				{
					var id = i + next;
					buttons[i].onReleased.AddListener(() => onClicked(id));
				}
				next += buttons.Length;
			}

			pages[1].SetActive(true);
			var t = pages[1].transform.Find("TwitterButton");
			tb_anim = t.GetComponent<Animator>();
			tb_text = t.GetComponentInChildren<TextMeshProUGUI>(true);

			t = pages[3].transform.Find("TextMeshPro Text");
			if (t != null)
				commonText = t.GetComponent<TextMeshProUGUI>();
			
			t = pages[3].transform.Find("ButtonRoot");
			commonButton = new GameObject[]{
				t.Find("1Button").gameObject,
				t.Find("2Button").gameObject,
			};

			// Speed 0 holds the opening animation, so the window does not finish opening before
			// the Twitter button state is known.
			anim.speed = 0f;
			yield return checkTwitterStatus();
			resetButtons();
			anim.speed = 1f;

			HomeScene.PlaySound(SoundId.SE_0050_Open);
			yield break;
		}

		IEnumerator checkTwitterStatus()
		{
			var webApi = WebApiManager.StartApiTwitterStatus();
			yield return new WaitUntil(() => webApi.IsDone);

			// Any status other than OK is treated as not linked.
			if (webApi.StatusCode != WebApiStatus.OK)
				is_login_twitter = false;
			else
				is_login_twitter = webApi.ResponseData.is_login;
		}

		void resetButtons()
		{
			if (!is_login_twitter)
			{
				tb_anim.Play("blue");
				tb_text.text = ResourceManager.TextDatabase.GetCommonText("ButtonTwitterLink");
			}
			else
			{
				tb_anim.Play("orange");
				tb_text.text = ResourceManager.TextDatabase.GetCommonText("ButtonTwitterUnlink");
			}
		}

		public void Close(int n)
		{
			// While the common page shows, a close acts as Cancel only when its two-button row is
			// visible. With the one-button row it does nothing.
			if (pages[3].activeSelf)
			{
				if (commonButton[1].activeSelf)
					onClicked((int)ButtonId.Common2ButtonCancel);
			}
			else
			{
				StartCoroutine(close(n));
			}
		}

		IEnumerator close(int n)
		{
			var anim = GetComponentInChildren<Animator>();

			HomeScene.PlaySound(SoundId.SE_0060_Close);
			anim.Play("OUT");
			yield return null;
			yield return new WaitUntil(() => anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f);

			Destroy(gameObject);

			// A positive argument opens the transfer code window after this one is gone; onClicked
			// passes 0.
			if (n > 0)
				Other.Instance.OpenTransferCodeWindow();
		}

		void onClicked(int id)
		{
			switch ((ButtonId)id)
			{
				case ButtonId.Password:
					HomeScene.PlaySound(SoundId.SE_0010_OK);
					Other.Instance.OpenTransferCodeWindow();
					break;

				case ButtonId.Twitter:
					HomeScene.PlaySound(SoundId.SE_0010_OK);
					StartCoroutine(onTwitterLink());
					break;

				case ButtonId.Close:
					HomeScene.PlaySound(SoundId.SE_0030_Cancel);
					Close(0);
					break;

				// OK on the one-button prompt and Cancel on the two-button prompt both return to
				// the selection page and refresh the Twitter button.
				case ButtonId.Common1ButtonOK:
					HomeScene.PlaySound(SoundId.SE_0010_OK);
					pages[1].SetActive(true);
					pages[3].SetActive(false);
					resetButtons();
					break;
				case ButtonId.Common2ButtonCancel:
					HomeScene.PlaySound(SoundId.SE_0030_Cancel);
					pages[1].SetActive(true);
					pages[3].SetActive(false);
					resetButtons();
					break;
				case ButtonId.Common2ButtonOK:
					HomeScene.PlaySound(SoundId.SE_0010_OK);
					break;
			}
		}

		IEnumerator onTwitterLink()
		{
			if (!is_login_twitter)
			{
				HomeScene.Instance.OpenWebViewTwitter(WebApiManager.BaseURL + "webview/twitter/login.html", ResourceManager.TextDatabase.GetBuiltInText("TitleButtonTransitionLinkTwitter"));
				yield return null;
				// One frame lets the web view report as open before the wait for it to close. The
				// status is then fetched again so the button reflects any change made in that
				// page.
				yield return new WaitUntil(() => !HomeScene.Instance.IsOpenWebView);

				yield return checkTwitterStatus();
			}
			else
			{
				HomeScene.Instance.OpenWebViewTwitter(WebApiManager.BaseURL + "webview/twitter/del.html", ResourceManager.TextDatabase.GetBuiltInText("TitleButtonTransitionLinkTwitter"));
				yield return null;
				yield return new WaitUntil(() => !HomeScene.Instance.IsOpenWebView);

				yield return checkTwitterStatus();
			}

			pages[1].SetActive(true);
			pages[3].SetActive(false);
			resetButtons();
		}
	}
}
