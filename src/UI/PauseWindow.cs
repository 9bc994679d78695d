/*
 * Pause menu that freezes game time, binds three volume sliders to the stored app options and
 * offers a retire confirmation. ShowMenu activates the window, plays "IN", remembers the current
 * time scale before setting it to zero, and pauses the rush-time loops. HideMenu plays "OUT",
 * resumes those loops and saves the options if a slider changed; HideWait then deactivates the
 * window and restores time once the animation ends. While the retire dialog is open,
 * showingConfirmation blocks reopening and cancel; a result of 1 sets RequestQuit and hides the
 * menu.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
	public class PauseWindow : EngineBehaviour
	{
		[SerializeField] public Animator Anim = null;
		[SerializeField] public Slider BGMSlider = null;
		[SerializeField] public Slider SESlider = null;
		[SerializeField] public Slider VoiceSlider = null;
		[SerializeField] public ButtonBase BackButton = null;

		/// <summary>
		/// Last nonzero Time.timeScale seen on opening; if the game was already frozen at the first
		/// open it stays 0 and HideWait leaves the time scale as it is.
		/// </summary>
		private float timeScale = 0.0f;
		/// <summary>
		/// Cleared in ShowMenu, so HideMenu saves only edits made since the latest opening.
		/// </summary>
		private bool dirty = false;
		private bool showingConfirmation = false;

		public bool IsShowing => gameObject.activeSelf;
		public bool RequestQuit { get; private set; } = false;

		public void SetRequestQuit()
		{
			RequestQuit = true;
		}

		public void Awake()
		{
			RegisterButtons(gameObject);
			BGMSlider.onValueChanged.AddListener(OnBGMSliderChange);
			SESlider.onValueChanged.AddListener(OnSESliderChange);
			VoiceSlider.onValueChanged.AddListener(OnVoiceSliderChange);
			
			// The listeners are already attached, so a differing value here runs the change
			// handler, which writes the same value back, refreshes volumes and sets dirty.
			BGMSlider.value = AppClient.AppOptions.Volume[(int)ESoundType.BGM];
			SESlider.value = AppClient.AppOptions.Volume[(int)ESoundType.SE];
			VoiceSlider.value = AppClient.AppOptions.Volume[(int)ESoundType.Voice];

			// An existing trigger is reused; the PointerUp entry plays a preview once per release
			// rather than on every drag step. The BGM slider gets no such entry.
			EventTrigger ser = SESlider.gameObject.GetComponent<EventTrigger>();
			if (ser == null)
			{
				ser = SESlider.gameObject.AddComponent<EventTrigger>();
			}
			//Set new event
			EventTrigger.Entry ret = new EventTrigger.Entry();
			ret.eventID = EventTriggerType.PointerUp;
			ret.callback.AddListener(OnSliderRelease);
			ser.triggers.Add(ret);

			EventTrigger ver = VoiceSlider.gameObject.GetComponent<EventTrigger>();
			if (ver == null)
			{
				ver = VoiceSlider.gameObject.AddComponent<EventTrigger>();
			}
			//Set new event
			EventTrigger.Entry ret2 = new EventTrigger.Entry();
			ret2.eventID = EventTriggerType.PointerUp;
			ret2.callback.AddListener(OnVoiceSliderRelease);
			ver.triggers.Add(ret2);
		}

		private void OnSliderRelease(BaseEventData eventData)
		{
			EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0070_Toggle);
		}

		private void OnVoiceSliderRelease(BaseEventData eventData)
		{
			// Played through the voice path so the preview reflects the voice volume.
			EngineSingleton<CriAudioManager>.Instance.PlayVoice(SoundId.SE_0070_Toggle);
		}

		private void Update()
		{
			if (AppClient.IsBackButton())
			{
				ButtonClicked(BackButton);
			}
		}

		public void ShowMenu(bool immediate)
		{
			if (showingConfirmation)
			{
				return;
			}

			// Stops a pending HideWait so it cannot deactivate the window or reset time after a
			// reopen during the closing animation.
			StopAllCoroutines();

			gameObject.SetActive(true);
			// A normalized start time of 1 jumps straight to the end of "IN".
			Anim.Play("IN", 0, immediate ? 1f : 0f);
			// Skipping zero keeps the saved scale intact when reopening while time is still
			// frozen, e.g. mid-close.
			if (Time.timeScale != 0)
			{
				timeScale = Time.timeScale;
			}
			Time.timeScale = 0f;

			// Reassigning fires the change handlers, which is why dirty is reset afterwards.
			BGMSlider.value = AppClient.AppOptions.Volume[(int)ESoundType.BGM];
			SESlider.value = AppClient.AppOptions.Volume[(int)ESoundType.SE];
			VoiceSlider.value = AppClient.AppOptions.Volume[(int)ESoundType.Voice];

			PuzzleScene scene = Engine.SceneBase as PuzzleScene;
			if (scene != null && scene.PuzzleStage != null && scene.PuzzleStage.RushTime != null)
			{
				scene.PuzzleStage.RushTime.PauseLoopSE();
				scene.PuzzleStage.RushTime.PauseLoopVoice();
			}

			EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0050_Open);

			dirty = false;
		}

		public void HideMenu()
		{
			Anim.Play("OUT");

			EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0060_Close);

			PuzzleScene scene = Engine.SceneBase as PuzzleScene;
			if (scene != null && scene.PuzzleStage != null && scene.PuzzleStage.RushTime != null)
			{
				scene.PuzzleStage.RushTime.ResumeLoopSE();
				scene.PuzzleStage.RushTime.ResumeLoopVoice();
			}

			// Save on close
			if (dirty)
			{
				AppClient.SaveOptions();
			}

			StartCoroutine(HideWait());
		}

		private IEnumerator HideWait()
		{
			// Waiting one frame lets the animator switch to "OUT"; otherwise the finished "IN"
			// state's normalizedTime of 1 or more would end the wait at once.
			yield return null;

			yield return new WaitUntil(() => { return Anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f; });

			gameObject.SetActive(false);
			if (timeScale != 0f)
			{
				Time.timeScale = timeScale;
			}
		}

		public void OnBGMSliderChange(float val)
		{
			AppClient.AppOptions.Volume[(int)ESoundType.BGM] = val;
			dirty = true;
			
			EngineSingleton<CriAudioManager>.Instance.UpdateVolumes();
		}

		public void OnSESliderChange(float val)
		{
			AppClient.AppOptions.Volume[(int)ESoundType.SE] = val;
			dirty = true;

			EngineSingleton<CriAudioManager>.Instance.UpdateVolumes();
		}

		public void OnVoiceSliderChange(float val)
		{
			AppClient.AppOptions.Volume[(int)ESoundType.Voice] = val;
			dirty = true;

			EngineSingleton<CriAudioManager>.Instance.UpdateVolumes();
		}

		public override bool ButtonClicked(ButtonBase buttonPressed)
		{
			switch (buttonPressed.ButtonID)
			{
				case EButtonID.Common_Window_Cancel:
					// Ignored while the retire dialog is open, so the back key cannot close the
					// menu under it.
					if (showingConfirmation)
					{
						return true;
					}

					EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0030_Cancel);
					HideMenu();

					return true;
				case EButtonID.Stage_Pause_Retire:
					if (Anim.GetCurrentAnimatorStateInfo(0).IsName("OUT"))
					{
						// Ignore any clicks being done during closing the window
						return true;
					}

					EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0010_OK);
					ShowConfirmation();
					return true;
			}

			return base.ButtonClicked(buttonPressed);
		}


		private void ShowConfirmation()
		{
			// Show retire confirmation
			StartCoroutine(showConfirmation());
		}

		private IEnumerator showConfirmation()
		{
			showingConfirmation = true;
			DialogInfo info = new DialogInfo(
			ResourceManager.TextDatabase.GetCommonText("BattleRetireConfirm"));
			EngineSingleton<AppClient>.Instance.OpenDialog(info);
			yield return new WaitUntil(() =>
			{ return !EngineSingleton<AppClient>.Instance.IsDialogActive; });

			// Only result 1 counts as confirming; any other result leaves the menu open.
			if (EngineSingleton<AppClient>.Instance.DialogResult == 1)
			{
				RequestQuit = true;
				HideMenu();
			}
			showingConfirmation = false;
		}
	}
}
