/*
 * Animates spending skill tickets on a unit. Open stores the owning SkillTicketWindow and the
 * unit, then starts a coroutine that waits for Start and fills in the level and skill parameter
 * texts. It then plays IN and moves the exp gauge each frame from the unit's exp toward that exp
 * plus ticket exp times the count, pausing for a level-up effect each time the level rises.
 * Afterwards it calls the skill-ticket web API, waits for it, has the window reset its icons,
 * plays OUT and destroys itself. Its destruction is what the window's level-up wait polls for.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using TMPro;

namespace UI.Home
{
	public class SkillTicketUp : MonoBehaviour
	{
		public TextMeshProUGUI levelNum;
		public TextMeshProUGUI[] pieceNum;
		public CommonGauge expGauge;
		public GameObject maxupRoot;
		public TextMeshProUGUI maxupText;
		public Animator anim;
		public Animator levelupAnim;

		private bool ready;

		private SkillTicketWindow skillTicketWindow;
		private UnitInfo unitInfo;

		void Start()
		{
			// The animator is frozen until the coroutine reaches IN. Open can run before Start, so
			// open first waits on ready.
			anim.speed = 0.0f;
			ready = true;
		}

		public void Open(SkillTicketWindow skillTicketWindow, UnitInfo unitInfo, int useNum)
		{
			this.skillTicketWindow = skillTicketWindow;
			this.unitInfo = unitInfo;

			StartCoroutine(open(useNum));
		}

		private IEnumerator open(int useNum)
		{
			yield return new WaitUntil(() => ready);

			var data = ResourceManager.CharacterDatabase;

			levelNum.text = string.Format(ResourceManager.TextDatabase.GetCommonText("LevelTicketLevelFormat"), unitInfo.variant.SkillLevel, unitInfo.variant.SkillMaxLevel);
			pieceNum[0].text = unitInfo.SkillParamText1;
			pieceNum[1].text = unitInfo.GetSkillDisplayParam1(0).ToString();
			if (unitInfo.SkillParamType2 != ESkillParamType.None)
			{
				pieceNum[2].text = unitInfo.SkillParamText2;
				pieceNum[3].text = unitInfo.GetSkillDisplayParam2(0).ToString();
			}
			else
			{
				pieceNum[2].gameObject.SetActive(false);
				pieceNum[3].gameObject.SetActive(false);
			}

			var rate = data.GetCharacterSkillExpRate(unitInfo.SkillLevelId, unitInfo.variant.SkillExp);
			expGauge.SetGaugeRate(rate);

			HomeScene.PlaySound(SoundId.SE_0050_Open);
			anim.speed = 1.0f;
			anim.Play("IN");

			// Waiting one frame lets the animator enter the IN state before normalizedTime is
			// polled.
			yield return null;
			yield return new WaitUntil(() => anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f);

			var expGain = (ulong)ResourceManager.GlobalDatabase.GetGlobalSettings().SkillTicketExp;
			double exp = unitInfo.variant.SkillExp;
			// This is the target exp. Example: exp 100, SkillTicketExp 50 and useNum 3 give max =
			// 250.
			var max = exp + (ulong)((long)expGain * useNum);
			var level = data.GetSkillLevel(unitInfo.SkillLevelId, (int)exp);
			var prev = level;

			var sid = HomeScene.PlaySound(SoundId.SE_0130_GainExp, true);
			// Each frame adds twice the current level's exp span times deltaTime, so one level
			// takes about half a second at a steady frame rate. The step is recomputed only when
			// the level changes.
			double inc = data.GetSkillExpRange(unitInfo.SkillLevelId, level) * (2.0f * Time.deltaTime);
			while (exp < max && level < unitInfo.variant.SkillMaxLevel)
			{
				exp += inc;
				if (exp >= max)
				{
					exp = max;
				}

				level = data.GetSkillLevel(unitInfo.SkillLevelId, (int)exp);
				// At max level, exp is pinned to the value GetSkillExpForLevel returns for level -
				// 1, the same threshold the window caps useNum against. The loop then ends because
				// level is no longer below the max.
				if (level >= unitInfo.variant.SkillMaxLevel)
				{
					level = unitInfo.variant.SkillMaxLevel;
					exp = data.GetSkillExpForLevel(unitInfo.SkillLevelId, level - 1);
				}
				rate = data.GetCharacterSkillExpRate(unitInfo.SkillLevelId, (int)exp);
				expGauge.SetGaugeRate(rate);

				if (level > prev)
				{
					HomeScene.StopLoopSound(sid);
					HomeScene.PlaySound(SoundId.SE_0140_LvUp);
					// The gauge shows full during the level-up effect, and the real rate is
					// restored once the effect finishes.
					expGauge.SetGaugeRate(1.0f);
					prev = level;
					inc = data.GetSkillExpRange(unitInfo.SkillLevelId, level) * (2.0f * Time.deltaTime);
					levelNum.text = string.Format(ResourceManager.TextDatabase.GetCommonText("LevelTicketLevelFormat"), level, unitInfo.variant.SkillMaxLevel);
					// The new level is written into the unit's variant before the server call, so
					// that the display params and the window's ResetIcons read it.
					unitInfo.variant.SkillLevel = level;
					pieceNum[1].text = unitInfo.GetSkillDisplayParam1(0).ToString();
					if (unitInfo.SkillParamType2 != ESkillParamType.None)
					{
						pieceNum[3].text = unitInfo.GetSkillDisplayParam2(0).ToString();
					}

					HomeScene.PlaySound(SoundId.SE_0140_LvUp);
					levelupAnim.gameObject.SetActive(true);
					levelupAnim.Play("IN", -1, 0);

					yield return null;
					yield return new WaitUntil(() => levelupAnim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f);

					levelupAnim.Play("OUT", -1, 0);
					expGauge.SetGaugeRate(rate);
					// This restarts the looping gain sound that was stopped when the level went
					// up.
					sid = HomeScene.PlaySound(SoundId.SE_0130_GainExp, true);
				}
				yield return null;
			}
			HomeScene.StopLoopSound(sid);

			// The request is sent only after the animation ends, and the coroutine waits just for
			// IsDone.
			var webApi = WebApiManager.StartApiUnitSkillTicket(unitInfo.Id, useNum);
			yield return new WaitUntil(() => webApi.IsDone);

			yield return new WaitForSeconds(0.5f);

			skillTicketWindow.ResetIcons();
			HomeScene.PlaySound(SoundId.SE_0060_Close);
			anim.Play("OUT");

			yield return null;
			yield return new WaitUntil(() => anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f);

			// Destroying this object ends the window's WaitUntil(obj == null) in levelup.
			Destroy(gameObject);
		}
	}
}
