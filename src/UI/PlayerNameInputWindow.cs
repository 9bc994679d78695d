/*
 * Window for typing a player name. ShowWindow shows only the button root whose index matches type
 * and plays IN. The OK button closes the window only after NameCheck accepts the text. Hiding
 * plays OUT, and IsShowing turns false only once that animation has finished and the object is
 * deactivated.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace UI
{
	/// <summary>
	/// プレーヤー名 (一言) 入力ウィンドウ
	/// </summary>
	public class PlayerNameInputWindow : EngineBehaviour
	{
		public Animator Anim;
		public TMP_InputField NameInput;

		/// <summary>表示の種類ごとのボタンのルート</summary>
		public GameObject[] ButtonRoot;

		/// <summary>入力された名前</summary>
		public string Name
		{
			get { return NameInput.text; }
			set { NameInput.text = value; }
		}

		/// <summary>表示中か</summary>
		public bool IsShowing { get; private set; }

		private void Start()
		{
			RegisterButtons(gameObject);
			// A window shown before Start ran stays up; otherwise the object starts hidden.
			if (!IsShowing)
			{
				gameObject.SetActive(false);
			}
		}

		public void ShowWindow(int type)
		{
			for (int i = 0; i < ButtonRoot.Length; i++)
			{
				// A type outside the array's range deactivates every root.
				ButtonRoot[i].SetActive(i == type);
			}
			IsShowing = true;
			gameObject.SetActive(true);
			Anim.Play("IN");
		}

		public void HideWindow(bool withSound)
		{
			if (withSound)
			{
				EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0060_Close, false);
			}
			StartCoroutine(hideWindow());
		}

		private IEnumerator hideWindow()
		{
			Anim.Play("OUT");
			// Skips a frame so the animator has switched to OUT before its time is read; otherwise
			// the finished IN state could end the wait at once.
			yield return null;
			yield return new WaitUntil(() => Anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f);
			gameObject.SetActive(false);
			IsShowing = false;
		}

		/// <summary>
		/// 名前が入力されているか
		/// </summary>
		public bool NameCheck()
		{
			// Text of only whitespace, such as three spaces, counts as empty and plays the buzzer.
			if (string.IsNullOrEmpty(Name) || Name.Trim().Length == 0)
			{
				EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0040_Buzzer, false);
				return false;
			}
			return true;
		}

		public override bool ButtonClicked(ButtonBase buttonPressed)
		{
			switch (buttonPressed.ButtonID)
			{
				case EButtonID.Common_Window_Ok:
					if (IsShowing && NameCheck())
					{
						EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0010_OK, false);
						// The OK sound plays, and then HideWindow adds the close sound.
						HideWindow(true);
					}
					return true;
			}
			return false;
		}
	}
}
