/*
 * Hosts a WebView with a heading on the title screen. SetData opens a page with a close callback.
 * SetTwitterTransfer first requests header fields from the web API and passes them to the WebView
 * if the request succeeds. It then opens the page with the title scene's CloseWebView as the
 * callback. The back key or the Back button goes back a page when possible and otherwise closes
 * the WebView; hiding the window itself is a separate step through HideWindow.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;

namespace UI
{
	/// <summary>
	/// タイトル画面の Web 表示ウィンドウ (利用規約・プライバシーポリシー・Twitter 引継ぎ)
	/// </summary>
	public class TitleWebViewWindow : EngineBehaviour
	{
		public Animator Anim;
		public TextMeshProUGUI Title;
		public WebView WebView;

		/// <summary>
		/// Turns false only after the OUT animation ends and the object is deactivated.
		/// </summary>
		public bool IsVisible => gameObject.activeSelf;

		private void Start()
		{
			RegisterButtons(gameObject);
		}

		/// <summary>
		/// Update only runs while the object is active, so the back key acts only on a shown
		/// window.
		/// </summary>
		private void Update()
		{
			// 戻るキー
			if (AppClient.IsBackButton())
			{
				close();
			}
		}

		public void ShowWindow()
		{
			gameObject.SetActive(true);
			EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0050_Open, false);
			Anim.Play("IN");
		}

		public void HideWindow()
		{
			Anim.Play("OUT");
			EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0060_Close, false);
			StartCoroutine(hideWindow());
		}

		private IEnumerator hideWindow()
		{
			yield return null;
			yield return new WaitUntil(() => Anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f);
			gameObject.SetActive(false);
		}

		/// <summary>
		/// 表示するページを設定 (閉じた時に closeAction が一度だけ呼ばれる)
		/// </summary>
		public void SetData(string url, string title, Action closeAction)
		{
			Title.text = title;
			WebView.Open(url, closeAction);
		}

		/// <summary>
		/// Twitter 引継ぎページを表示
		/// </summary>
		public IEnumerator SetTwitterTransfer(string url, string title)
		{
			Title.text = title;
			var twitter = WebApiManager.StartWebViewTwitter(WebApiManager.TwitterLink.Transfer);
			yield return new WaitUntil(() => twitter.IsDone);
			// If the request fails, the page still opens, just without these headers.
			if (twitter.StatusCode == WebApiStatus.OK)
			{
				var headerFields = twitter.GetHeaderFields();
				// The fields come as a flat array of name and value pairs: entries 0 and 1 form
				// the first header, 2 and 3 the next.
				for (int i = 0; i < headerFields.Length; i += 2)
				{
					WebView.SetHeaderField(headerFields[i], headerFields[i + 1]);
				}
			}
			TitleScene scene = Engine.SceneBase as TitleScene;
			WebView.Open(url, scene.CloseWebView);
		}

		private void close()
		{
			EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0030_Cancel, false);
			if (WebView.CanGoBack)
			{
				WebView.GoBack();
			}
			else
			{
				WebView.Close();
			}
		}

		public override bool ButtonClicked(ButtonBase buttonPressed)
		{
			switch (buttonPressed.ButtonID)
			{
				case EButtonID.Common_Back:
					close();
					return true;
			}
			return false;
		}
	}
}
