/*
 * Runs rush time's looping sound effect and, when the character has a voice, its looping voice. A
 * loop's handle is -1 while it isn't playing, so repeated Pause or Resume calls do nothing extra.
 * Resume starts a loop only while IsPlaying is true.
 */
namespace UI
{
	/// <summary>
	/// Rush time after the enemy is beaten: its looping sound and voice
	/// </summary>
	public class RushTimeEffect : EngineBehaviour
	{
		public bool IsPlaying { get; private set; }

		private PuzzleChara chara;
		private int loopSE = -1;
		private int loopVoice = -1;

		public void Play(PuzzleChara chara)
		{
			this.chara = chara;
			IsPlaying = true;
			gameObject.SetActive(true);
			ResumeLoopSE();
			ResumeLoopVoice();
		}

		public void Stop()
		{
			PauseLoopSE();
			PauseLoopVoice();
			// The object stays active after Stop.
			IsPlaying = false;
		}

		public void PauseLoopSE()
		{
			if (loopSE < 0)
				return;
			CriAudioManager.Instance.StopLoopSound(loopSE);
			loopSE = -1;
		}

		public void ResumeLoopSE()
		{
			if (!IsPlaying || loopSE >= 0)
				return;
			loopSE = CriAudioManager.Instance.PlaySound(SoundId.SE_1040_RushLoop, true);
		}

		public void PauseLoopVoice()
		{
			if (loopVoice < 0)
				return;
			CriAudioManager.Instance.StopLoopSound(loopVoice);
			loopVoice = -1;
		}

		public void ResumeLoopVoice()
		{
			if (!IsPlaying || loopVoice >= 0 || chara == null || !chara.Chara.HasVoice)
				return;
			// The first argument is "Chara" plus the id, e.g. "Chara12" for id 12.
			loopVoice = CriAudioManager.Instance.PlaySound("Chara" + chara.Chara.Id, SoundId.V_RushLoop, true);
		}
	}
}
