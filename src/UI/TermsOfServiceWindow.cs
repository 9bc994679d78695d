/*
 * Consent window for the terms. ShowWindow resets Accepted and plays IN. OK sets Accepted, while
 * No or Back clears it, and both hide the window through OUT; IsShowing turns false only after
 * that animation ends. The terms and privacy buttons don't close it but start the title scene's
 * coroutines that show those pages.
 */
using System.Collections;
using UnityEngine;

namespace UI
{
	/// <summary>
	/// 利用規約への同意ウィンドウ
	/// </summary>
	public class TermsOfServiceWindow : EngineBehaviour
	{
		public Animator Anim;

		/// <summary>利用規約・プライバシーポリシーを開くボタン</summary>
		public ButtonBase TermsButton;
		public ButtonBase PrivacyButton;

		/// <summary>表示中か</summary>
		public bool IsShowing { get; private set; }

		/// <summary>同意したか</summary>
		public bool Accepted { get; private set; }

		private void Start()
		{
			RegisterButtons(gameObject);
			// A window shown before Start ran stays up; otherwise the object starts hidden.
			if (!IsShowing)
			{
				gameObject.SetActive(false);
			}
		}

		public void ShowWindow()
		{
			IsShowing = true;
			Accepted = false;
			gameObject.SetActive(true);
			EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0050_Open, false);
			Anim.Play("IN");
		}

		private IEnumerator hideWindow()
		{
			Anim.Play("OUT");
			EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0060_Close, false);
			// One frame passes so the animator has entered OUT before its normalized time is
			// checked.
			yield return null;
			yield return new WaitUntil(() => Anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f);
			gameObject.SetActive(false);
			IsShowing = false;
		}

		public override bool ButtonClicked(ButtonBase buttonPressed)
		{
			// Matched by reference before the ID switch, so these two buttons are handled whatever
			// their ButtonID.
			if (buttonPressed == TermsButton || buttonPressed == PrivacyButton)
			{
				TitleScene scene = Engine.SceneBase as TitleScene;
				EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0010_OK, false);
				// The coroutine runs on the scene, so it keeps going even if this window is later
				// deactivated.
				scene.StartCoroutine(buttonPressed == TermsButton ? scene.ShowTerms() : scene.ShowPrivacy());
				return true;
			}

			switch (buttonPressed.ButtonID)
			{
				case EButtonID.Common_Window_Ok:
					EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0010_OK, false);
					Accepted = true;
					StartCoroutine(hideWindow());
					return true;

				case EButtonID.Common_Window_No:
				case EButtonID.Common_Back:
					EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0030_Cancel, false);
					Accepted = false;
					StartCoroutine(hideWindow());
					return true;
			}
			return false;
		}
	}
}
