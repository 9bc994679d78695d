/*
 * Shows the end-of-battle window as a win or a loss, fills in the score and the stage's high
 * score, and counts down ShowTime so that callers can poll IsDone. Both public show methods go
 * through Show and then reset the given models' animation speed to 1.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	/// <summary>
	/// Win / loss window at the end of a puzzle battle
	/// </summary>
	public class BattleEndWindow : EngineBehaviour
	{
		public GameObject WinRoot;
		public GameObject LossRoot;
		public GameObject RushRoot;
		public Text ScoreText;
		public Text HighScoreText;
		public float ShowTime = 2f;

		public StageInfo StageInfo { get; private set; }
		public bool IsVictory { get; private set; }
		public ulong Score { get; private set; }
		public bool IsVisible { get { return gameObject.activeSelf; } }
		/// <summary>
		/// Becomes true once the window is active and the countdown has reached zero. With ShowTime
		/// 2 at 60 frames a second, that is about 120 frames after Show.
		/// </summary>
		public bool IsDone { get { return IsVisible && timer <= 0; } }

		private float timer;

		public void SetStageInfo(StageInfo info)
		{
			StageInfo = info;
		}

		public void HideWindow()
		{
			gameObject.SetActive(false);
		}

		public void ShowWinWindow(ulong score, ModelControl main, ModelControl sub, bool isRush, PuzzleChara mainChara, PuzzleChara subChara)
		{
			Show(true, score);
			if (RushRoot != null)
				RushRoot.SetActive(isRush);
			if (main != null)
				main.SetCharaAnimSpeed(1f);
			if (sub != null)
				sub.SetCharaAnimSpeed(1f);
			if (mainChara != null && mainChara.Chara.HasVoice)
				CriAudioManager.Instance.PlayVoice("Chara" + mainChara.Chara.Id, SoundId.V_TalkWin, false);
		}

		public void ShowLossWindow(ulong score, ModelControl boss1, ModelControl boss2)
		{
			Show(false, score);
			if (boss1 != null)
				boss1.SetCharaAnimSpeed(1f);
			if (boss2 != null)
				boss2.SetCharaAnimSpeed(1f);
		}

		private void Show(bool victory, ulong score)
		{
			IsVictory = victory;
			Score = score;
			timer = ShowTime;
			gameObject.SetActive(true);
			if (WinRoot != null)
				WinRoot.SetActive(victory);
			if (LossRoot != null)
				LossRoot.SetActive(!victory);
			if (ScoreText != null)
				ScoreText.text = score.ToString();
			// The high score needs an earlier SetStageInfo call; without it the text keeps its old
			// value.
			if (HighScoreText != null && StageInfo != null)
				HighScoreText.text = StageInfo.HighScore.ToString();
		}

		private void Update()
		{
			// Update runs only while the object is active, so the timer holds still while the
			// window is hidden.
			if (timer > 0)
				timer -= Time.deltaTime;
		}
	}
}
