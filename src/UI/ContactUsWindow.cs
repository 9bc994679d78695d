/*
 * Shows the player's public id, copies it to the clipboard, and opens the support URL from the
 * master response. Start hides the window. ShowWindow plays IN. CloseWindow plays OUT and waits
 * for it to end before hiding or destroying the object.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace UI
{
	/// <summary>
	/// お問い合わせウィンドウ (ユーザーIDのコピーとお問い合わせ先を開く)
	/// </summary>
	public class ContactUsWindow : EngineBehaviour
	{
		public Animator Anim;
		public TextMeshProUGUI IdText;

		private void Start()
		{
			// ホームではページが自分のボタンとして受け取る
			if (Engine.SceneBase is TitleScene)
			{
				RegisterButtons(gameObject);
			}
			gameObject.SetActive(false);
		}

		public void ShowWindow()
		{
			// The custom format pads to 12 digits, so 123 shows as 000000000123. The copy button
			// copies this padded text.
			IdText.text = WebApiManager.PublicId.ToString("000000000000");
			gameObject.SetActive(true);
			EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0050_Open, false);
			Anim.Play("IN");
		}

		public IEnumerator CloseWindow(bool destroy)
		{
			Anim.Play("OUT");
			EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0060_Close, false);
			// One frame is skipped so that the animator has switched to OUT before its normalized
			// time is read.
			yield return null;
			yield return new WaitUntil(() => Anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f);
			if (destroy)
			{
				Destroy(gameObject);
			}
			else
			{
				gameObject.SetActive(false);
			}
		}

		public override bool ButtonClicked(ButtonBase buttonPressed)
		{
			switch (buttonPressed.ButtonID)
			{
				case EButtonID.Title_CopyID:
					UniClipboard.SetText(IdText.text);
					return true;

				case EButtonID.Common_Window_Ok:
					if (WebApiManager.MasterResponse != null)
					{
						Application.OpenURL(WebApiManager.MasterResponse.url_support);
					}
					return true;

				case EButtonID.Common_Window_Cancel:
				case EButtonID.Common_Back:
					EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0030_Cancel, false);
					(Engine.SceneBase as TitleScene).HideContactWindow();
					return true;
			}
			return false;
		}
	}
}
