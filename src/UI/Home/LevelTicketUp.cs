/*
 * Animates a unit's level rising as level tickets are used, then sends the ticket-use request and
 * closes. The caller creates the window and calls Open with the unit and the ticket count. The
 * open coroutine waits for Start, shows the current level and experience, plays the IN animation,
 * and then moves the experience gauge frame by frame up to the target. It pauses on a level-up
 * animation each time a level is gained and stops early at the unit's MaxLevel. Only after this
 * animation does it call WebApiManager and wait for the request to finish, and then it plays OUT
 * and destroys itself.
 */
namespace UI.Home
{
	public class LevelTicketUp : UnityEngine.MonoBehaviour
	{
		public TMPro.TextMeshProUGUI levelNum;
		public TMPro.TextMeshProUGUI powerNum;
		public CommonGauge expGauge;
		public UnityEngine.GameObject maxupRoot;
		public TMPro.TextMeshProUGUI maxupText;
		public UnityEngine.Animator anim;
		public UnityEngine.Animator levelupAnim;
		/// <summary>
		/// Set in Start. open waits on it because Open can run directly after Instantiate, before
		/// Start has frozen the animator.
		/// </summary>
		private bool ready;
		private UnitInfo unitInfo;

		private void Start()
		{
			// Keeps the IN animation from playing before open has filled in the texts and the
			// gauge.
			anim.speed = 0.0f;
			ready = true;
		}

		public void Open(UnitInfo unitInfo, int useNum)
		{
			this.unitInfo = unitInfo;
			base.StartCoroutine(open(useNum));
		}

		private System.Collections.IEnumerator open(int useNum)
		{
			yield return new UnityEngine.WaitUntil(() => ready);

			var data = ResourceManager.CharacterDatabase;

			levelNum.text = string.Format(
				ResourceManager.TextDatabase.GetCommonText("LevelTicketLevelFormat"),
				unitInfo.variant.Level, unitInfo.variant.MaxLevel);

			powerNum.text = unitInfo.AttackPower.ToString();

			float rate = data.GetCharacterExpRate(unitInfo.variant.Exp);
			expGauge.SetGaugeRate(rate);

			HomeScene.PlaySound(SoundId.SE_0050_Open, false);
			anim.speed = 1.0f;
			anim.Play("IN");
			yield return null;
			yield return new UnityEngine.WaitUntil(() => anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f);

			var expGain = (ulong)ResourceManager.GlobalDatabase.GetGlobalSettings().LevelTicketExp;
			double exp = unitInfo.variant.Exp;
			// The target experience is the current experience plus LevelTicketExp for each ticket
			// used. For example, 1000 experience, 500 per ticket and 3 tickets give a max of 2500.
			double max = exp + (ulong)((long)expGain * useNum);
			int level = data.GetCharacterLevelByExp((ulong)exp);
			int prev = level;

			int sid = HomeScene.PlaySound(SoundId.SE_0130_GainExp, true);
			// Each frame adds twice the current level's experience range scaled by deltaTime, so
			// one level fills in about half a second at the frame rate when inc was computed. It
			// is recomputed only on a level-up.
			double inc = data.GetCharacterExpRange(level) * 2.0f * UnityEngine.Time.deltaTime;
			// Ends when the target is reached or when the level hits MaxLevel, whichever comes
			// first.
			while (exp < max && level < unitInfo.variant.MaxLevel)
			{
				exp += inc;
				if (exp >= max)
				{
					exp = max;
				}
				level = data.GetCharacterLevelByExp((ulong)exp);

				if (level >= unitInfo.variant.MaxLevel)
				{
					level = unitInfo.variant.MaxLevel;
					// At MaxLevel the experience is pinned to the Next value of the entry for
					// level - 1, so the gauge does not run past the cap.
					exp = data.GetCharacterExpDataByLevel(level - 1).Next;
				}

				rate = data.GetCharacterExpRate((ulong)exp);
				expGauge.SetGaugeRate(rate);
				if (level > prev)
				{
					HomeScene.StopLoopSound(sid);
					HomeScene.PlaySound(SoundId.SE_0140_LvUp, false);
					expGauge.SetGaugeRate(1.0f);
					prev = level;
					inc = data.GetCharacterExpRange(level) * 2.0f * UnityEngine.Time.deltaTime;
					levelNum.text = string.Format(
						ResourceManager.TextDatabase.GetCommonText("LevelTicketLevelFormat"),
						level, unitInfo.variant.MaxLevel);
					powerNum.text = unitInfo.GetAttackPower(level).ToString();
					HomeScene.PlaySound(SoundId.SE_0140_LvUp, false);
					levelupAnim.gameObject.SetActive(true);
					levelupAnim.Play("IN", -1, 0.0f);
					yield return null;
					yield return new UnityEngine.WaitUntil(() => levelupAnim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f);
					// Shows the max-level notice, with a different text depending on whether
					// MaxLevel is still below the final max level.
					if (level >= unitInfo.variant.MaxLevel)
					{
						maxupRoot.SetActive(true);
						if (unitInfo.variant.MaxLevel < ResourceManager.CharacterDatabase.GetCharacterFinalMaxLevel())
						{
							maxupText.text = ResourceManager.TextDatabase.GetCommonText("ExpUseCoin");
						}
						else
						{
							maxupText.text = ResourceManager.TextDatabase.GetCommonText("ExpLevelMac");
						}
					}
					levelupAnim.Play("OUT", -1, 0.0f);
					expGauge.SetGaugeRate(rate);
					sid = HomeScene.PlaySound(SoundId.SE_0130_GainExp, true);
				}
				yield return null;
			}
			HomeScene.StopLoopSound(sid);
			// The server is told about the ticket use only after the animation has finished. The
			// window then waits for the request to complete before closing.
			var webApi = WebApiManager.StartApiUnitLevelTicket(unitInfo.Id, useNum);
			yield return new UnityEngine.WaitUntil(() => webApi.IsDone);

			yield return new UnityEngine.WaitForSeconds(0.5f);

			HomeScene.PlaySound(SoundId.SE_0060_Close, false);
			anim.Play("OUT");
			yield return null;
			yield return new UnityEngine.WaitUntil(() => anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f);

			UnityEngine.Object.Destroy(gameObject);
		}
	}
}
