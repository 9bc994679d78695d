/*
 * A two-step window that restores an account from a public ID and a transfer code. Start registers
 * its buttons and hides it, and ShowWindow resets IsTransferred and opens the input page. OK on
 * the input page parses the ID, requires a code, and runs confirm(). On success, confirm() shows
 * the account's name, level and diamonds on the confirm page. OK there runs execute(), which sets
 * IsTransferred, waits for master and player setup, then hides the window. While either request
 * runs, coApi holds its coroutine.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace UI
{
	/// <summary>
	/// 引継ぎウィンドウ (ID と引継ぎコードでアカウントを復元する)
	/// </summary>
	public class TakeOverDataWindow : EngineBehaviour
	{
		public Animator Anim;

		/// <summary>ID・引継ぎコード入力ページ</summary>
		public GameObject InputPage;
		public TMP_InputField IdInput;
		public TMP_InputField CodeInput;

		/// <summary>引継ぎ先の確認ページ</summary>
		public GameObject ConfirmPage;
		public TextMeshProUGUI NameText;
		public TextMeshProUGUI LevelText;
		public TextMeshProUGUI DiaText;

		/// <summary>Twitter で引継ぐボタン</summary>
		public ButtonBase TwitterButton;

		/// <summary>引継ぎが完了したか</summary>
		public bool IsTransferred { get; private set; }

		private long publicId;
		private string transferCode;
		private Coroutine coApi;

		private void Start()
		{
			RegisterButtons(gameObject);
			gameObject.SetActive(false);
		}

		public void ShowWindow()
		{
			IsTransferred = false;
			gameObject.SetActive(true);
			InputPage.SetActive(true);
			ConfirmPage.SetActive(false);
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
			// Waits one frame so the OUT state has started before its normalizedTime is read;
			// otherwise the previous state's time could end the wait at once.
			yield return null;
			yield return new WaitUntil(() => Anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f);
			gameObject.SetActive(false);
		}

		public override bool ButtonClicked(ButtonBase buttonPressed)
		{
			// While a request runs, every press is reported as handled and ignored, so OK cannot
			// start a second confirm or execute.
			if (coApi != null)
				return true;

			if (buttonPressed == TwitterButton)
			{
				EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0010_OK, false);
				HideWindow();
				TitleScene scene = Engine.SceneBase as TitleScene;
				scene.StartCoroutine(scene.ShowTwitterTransfer());
				return true;
			}

			switch (buttonPressed.ButtonID)
			{
				case EButtonID.Common_Window_Ok:
					// The confirm page is shown only after a successful confirm, so publicId and
					// transferCode still hold the values that execute() sends.
					if (ConfirmPage.activeSelf)
					{
						coApi = StartCoroutine(execute());
					}
					else if (long.TryParse(IdInput.text, out publicId) && !string.IsNullOrEmpty(CodeInput.text))
					{
						transferCode = CodeInput.text;
						coApi = StartCoroutine(confirm());
					}
					else
					{
						EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0040_Buzzer, false);
						return true;
					}
					EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0010_OK, false);
					return true;

				// Returns to the input page with the typed ID and code left in place.
				case EButtonID.Common_Window_Cancel:
					EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0030_Cancel, false);
					InputPage.SetActive(true);
					ConfirmPage.SetActive(false);
					return true;

				case EButtonID.Common_Back:
					EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0030_Cancel, false);
					HideWindow();
					return true;
			}
			return false;
		}

		/// <summary>
		/// 引継ぎ先のアカウントを確認する
		/// </summary>
		private IEnumerator confirm()
		{
			var webApi = WebApiManager.StartApiTransferConfirm(publicId, transferCode);
			yield return new WaitUntil(() => webApi.IsDone);
			// Cleared before the status check, so a failed confirm leaves the input page usable
			// for another try.
			coApi = null;
			if (webApi.StatusCode != WebApiStatus.OK)
				yield break;

			var res = webApi.ResponseData;
			NameText.text = res.player_name;
			LevelText.text = res.mansion_level.ToString();
			// The amount shown is free and paid diamonds together, for example 30 free plus 120
			// paid shows 150.
			DiaText.text = (res.free_dia + res.dia).ToString();
			InputPage.SetActive(false);
			ConfirmPage.SetActive(true);
		}

		/// <summary>
		/// 引継ぎを実行する
		/// </summary>
		private IEnumerator execute()
		{
			var webApi = WebApiManager.StartApiTransferExecute(publicId, transferCode);
			yield return new WaitUntil(() => webApi.IsDone);
			if (webApi.StatusCode != WebApiStatus.OK)
			{
				coApi = null;
				yield break;
			}

			// Set before the setup waits, so a caller reading it sees true while the window is
			// still open.
			IsTransferred = true;
			// the title's SetupMaster and SetupPlayer steps, for the restored player
			ResourceManager.IsReadyToSetupMaster = true;
			yield return new WaitUntil(() => ResourceManager.IsMasterDataReady);
			yield return ResourceManager.Instance.CoSetupPlayerData();
			coApi = null;
			HideWindow();
		}
	}
}
