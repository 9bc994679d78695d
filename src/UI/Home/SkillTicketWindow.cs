/*
 * Lets the player pick how many skill tickets to spend on a unit. Start sets the canvas sorting
 * and z offset and wires the arrow long-press and button listeners. Open stores the unit and
 * callback and starts a coroutine that waits for Start, shows current info, hides controls at max
 * level or with no tickets, sets up skill icons and plays IN. The arrows change useNum with an
 * accelerating step and preview the resulting level and gauge. Confirming spawns SkillTicketUp,
 * waits for it to destroy itself, then closes. Close plays OUT, passes the ticket count (0 on
 * cancel) to the callback and destroys the window.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using TMPro;

namespace UI.Home
{
	public class SkillTicketWindow : MonoBehaviour
	{
		[Space(10)]
		public TextMeshProUGUI[] levelNum;
		public TextMeshProUGUI ticketNum;
		public TextMeshProUGUI ticketUse;
		public TextMeshProUGUI descText;
		public CommonGauge expGauge;
		public ButtonEx[] arrowButton;
		public GameObject arrowRoot;
		public GameObject maxupRoot;
		public TextMeshProUGUI maxupText;
		public UnityEngine.UI.Button[] buttons;
		public Animator anim;

		public GameObject skillListRoot;
		public CharacterSkillIcon[] skillIcons;
		public TextMeshProUGUI skillNameText;

		public GameObject levelUpPrefab;

		/// <summary>
		/// This is the largest extra amount one arrow step can add on top of the base 1 (see
		/// getLongPressAcc).
		/// </summary>
		[Header("長押し最大加速度")]
		public float LONGPRESS_MAXACC = 30;

		/// <summary>
		/// This is the hold time, in seconds, after which the step size stops growing.
		/// </summary>
		[Header("最大加速度到達秒数")]
		public float LONGPRESS_MAXSEC = 2.0f;


		/// <summary>
		/// It is non-null while the level-up object exists, and back presses are ignored then.
		/// Unity's null check becomes true once that object is destroyed.
		/// </summary>
		private SkillTicketUp levelUp;

		private UnitInfo unitInfo;
		private System.Action<int> callback;
		/// <summary>
		/// This holds the previewed level last pushed to the skill icons, so ResetFrame runs only
		/// when the preview crosses a level.
		/// </summary>
		private int currentLevel;
		private bool ready;

		/// <summary>
		/// Starts at 0, and the arrow handlers keep it between 0 and the player's ticket count.
		/// </summary>
		private int useNum;

		void Start()
		{
			var canvas = GetComponent<Canvas>();
			canvas.overrideSorting = true;

			var p = transform.position;
			// Shifts the dialog by DIALOG_OZ on z; the same offset is passed to the confirm
			// dialog.
			p.z += DIALOG_OZ;
			transform.position = p;

			// Arrow 0 decreases the count and arrow 1 increases it.
			arrowButton[0].onLongPress.AddListener(() => onClickedArrow(0));
			arrowButton[1].onLongPress.AddListener(() => onClickedArrow(1));
			setArrowButton();
			for (int i = 0; i < buttons.Length; ++i)
			{
				// The index is copied because a C# for-loop variable is shared by every closure;
				// without the copy, every button would report buttons.Length.
				var id = i;
				buttons[i].onClick.AddListener(() => onClicked(id));
			}

			anim.speed = 0.0f;
			ready = true;
		}

		public void Open(UnitInfo unitInfo, System.Action<int> callback)
		{
			this.unitInfo = unitInfo;
			this.callback = callback;
			this.currentLevel = unitInfo.variant.SkillLevel;

			StartCoroutine(open());
		}

		private IEnumerator open()
		{
			yield return new WaitUntil(() => ready);

			setInfo();

			// At max level, the arrows and the confirm button (button 0) are hidden and a max
			// label is shown.
			if (unitInfo.variant.SkillLevel >= unitInfo.variant.SkillMaxLevel)
			{
				arrowRoot.SetActive(false);
				maxupRoot.SetActive(true);
				maxupText.text = ResourceManager.TextDatabase.GetCommonText("ExpLevelMac");
				buttons[0].gameObject.SetActive(false);
				descText.text = ResourceManager.TextDatabase.GetCommonText("SkillTicketAlreadyMax");
			}
			else
			{
				// With no tickets, the same controls are hidden but no max label is shown.
				if (ResourceManager.PlayerData.SkillTicket == 0)
				{
					arrowRoot.SetActive(false);
					maxupRoot.SetActive(false);
					buttons[0].gameObject.SetActive(false);
					descText.text = ResourceManager.TextDatabase.GetCommonText("SkillTicketNoTicket");
				}
			}

			if (skillListRoot != null)
			{
				skillListRoot.SetActive(true);
				// Icons are set up with their index as the skill index. ResetFrame and ResetAnim
				// start at 1, so icon 0 is never refreshed by level changes.
				StartCoroutine(skillIcons[0].Setup(unitInfo.Id, 0));
				for (int i = 1; i < skillIcons.Length; ++i)
				{
					var index = i;
					StartCoroutine(skillIcons[index].Setup(unitInfo.Id, index));
				}

				if (skillNameText != null)
				{
					// A new RubyTextMeshProUGUI component is added on each run of open.
					var ruby = skillNameText.gameObject.AddComponent<RubyTextMeshProUGUI>();
					ruby.SetText(unitInfo.SkillRubyName);
				}
			}

			HomeScene.PlaySound(SoundId.SE_0050_Open);
			anim.speed = 1.0f;
			anim.Play("IN");

			yield return null;
			yield return new WaitUntil(() => anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f);
		}

		private void setInfo()
		{
			levelNum[0].text = unitInfo.variant.SkillLevel.ToString();
			levelNum[1].text = unitInfo.variant.SkillMaxLevel.ToString();
			var rate = ResourceManager.CharacterDatabase.GetCharacterSkillExpRate(unitInfo.SkillLevelId, unitInfo.variant.SkillExp);
			expGauge.SetGaugeRate(rate);

			ticketNum.text = ResourceManager.PlayerData.SkillTicket.ToString();
			ticketUse.text = useNum.ToString();
		}

		private int updateInfo()
		{
			var data = ResourceManager.CharacterDatabase;
			// Preview exp is current exp plus per-ticket exp times useNum; e.g. 100 + 50 × 3 =
			// 350.
			var exp = unitInfo.variant.SkillExp + ResourceManager.GlobalDatabase.GetGlobalSettings().SkillTicketExp * useNum;
			var level = data.GetSkillLevel(unitInfo.SkillLevelId, exp);
			levelNum[0].text = level.ToString();
			var rate = data.GetCharacterSkillExpRate(unitInfo.SkillLevelId, exp);
			expGauge.SetGaugeRate(rate);

			ticketUse.text = useNum.ToString();

			return level;
		}

		private const float DIALOG_OZ = -20.0f;

		private void setArrowButton()
		{
			arrowButton[0].gameObject.SetActive(useNum > 0);
			arrowButton[1].gameObject.SetActive(useNum < ResourceManager.PlayerData.SkillTicket);
		}

		private int getLongPressAcc(float sec)
		{
			// The step follows an ease-in curve: t = min(sec, MAXSEC)/MAXSEC, then 1 - cos(t·π/2)
			// rises from 0 to 1 and is scaled by MAXACC, truncated, plus 1. With defaults: 0 s
			// gives 1, 1 s gives 1 + (int)(0.293 × 30) = 9, and 2 s or more gives 31.
			return 1 + (int)((1.0f - Mathf.Cos((float)Mathf.Min(sec, LONGPRESS_MAXSEC) / LONGPRESS_MAXSEC * Mathf.PI / 2.0f)) * LONGPRESS_MAXACC);
		}

		private void onClickedArrow(int n)
		{
			switch (n)
			{
				case 0:
					if (useNum > 0)
					{
						// A large step can overshoot, so the count is clamped at 0.
						useNum -= getLongPressAcc(arrowButton[0].PressedSec);
						if (useNum < 0)
						{
							useNum = 0;
						}
						var level = updateInfo();
						setArrowButton();
						HomeScene.PlaySound(SoundId.SE_0010_OK);

						if (level != currentLevel)
						{
							currentLevel = level;

							if (skillListRoot != null)
							{
								for (int i = 1; i < skillIcons.Length; ++i)
								{
									skillIcons[i].ResetFrame(level);
								}
							}
						}
					}
					break;

				case 1:
					if (useNum < ResourceManager.PlayerData.SkillTicket)
					{
						useNum += getLongPressAcc(arrowButton[1].PressedSec);
						if (useNum > ResourceManager.PlayerData.SkillTicket)
						{
							useNum = ResourceManager.PlayerData.SkillTicket;
						}
						var level = updateInfo();
						setArrowButton();
						HomeScene.PlaySound(SoundId.SE_0010_OK);
						// At max level, useNum is walked back to the fewest tickets whose exp
						// still reaches the max-level threshold. Example: exp 100, 50 per ticket,
						// threshold 230 and useNum 5 step down to 2 (200 < 230), which restores 3
						// and ends the loop because exp is not recomputed.
						if (level >= unitInfo.variant.SkillMaxLevel)
						{
							arrowButton[1].gameObject.SetActive(false);

							var exp = unitInfo.variant.SkillExp + ResourceManager.GlobalDatabase.GetGlobalSettings().SkillTicketExp * useNum;
							var maxlv_exp = ResourceManager.CharacterDatabase.GetSkillExpForLevel(unitInfo.SkillLevelId, level - 1);
							while (exp > maxlv_exp)
							{
								useNum--;
								exp = unitInfo.variant.SkillExp + ResourceManager.GlobalDatabase.GetGlobalSettings().SkillTicketExp * useNum;
								if (exp < maxlv_exp)
								{
									useNum++;
								}
							}
							ticketUse.text = useNum.ToString();
						}

						if (level != currentLevel)
						{
							currentLevel = level;

							if (skillListRoot != null)
							{
								for (int i = 1; i < skillIcons.Length; ++i)
								{
									skillIcons[i].ResetFrame(level);
								}
							}
						}
					}
					break;
			}
		}

		private void onClicked(int id)
		{
			switch (id)
			{
				case 0:
					HomeScene.PlaySound(SoundId.SE_0010_OK);
					// The confirm dialog opens first; spending happens only if it returns 1.
					StartCoroutine(confirm());
					break;

				case 1:
					HomeScene.PlaySound(SoundId.SE_0030_Cancel);
					// Cancel reports 0 tickets used.
					Close(0);
					break;
			}
		}

		public void OnClickedBack()
		{
			// Back is ignored while the level-up animation runs.
			if (levelUp == null)
			{
				onClicked(1);
			}
		}

		public void ResetIcons()
		{
			// This reads SkillLevel after SkillTicketUp has written the new level into it.
			for (int i = 1; i < skillIcons.Length; ++i)
			{
				skillIcons[i].ResetAnim(unitInfo.variant.SkillLevel);
			}
		}

		private IEnumerator confirm()
		{
			var textDb = ResourceManager.TextDatabase;
			{
				string desc;
				DialogInfo dialogInfo;
				// With no tickets chosen, a prompt to enter a number is shown; otherwise a
				// confirmation is shown, each with a different DialogInfo argument.
				if (useNum == 0)
				{
					desc = textDb.GetCommonText("SkillTicketEnterNumber");
					dialogInfo = new DialogInfo(desc, 1);
				}
				else
				{
					desc = textDb.GetCommonText("SkillTicketConfirm");
					dialogInfo = new DialogInfo(desc, 2);
				}

				EngineSingleton<AppClient>.Instance.OpenDialog(dialogInfo, DIALOG_OZ, false);
				yield return new WaitUntil(() => EngineSingleton<AppClient>.Instance.IsDialogActive == false);
			}

			// Any result other than 1 leaves the window open.
			if (EngineSingleton<AppClient>.Instance.DialogResult == 1)
			{
				yield return levelup();
				Close(useNum);
			}
		}

		private IEnumerator levelup()
		{
			var obj = Instantiate(levelUpPrefab, transform, false);
			levelUp = obj.GetComponent<SkillTicketUp>();
			levelUp.Open(this, unitInfo, useNum);
			// Unity's overloaded == makes obj compare equal to null once SkillTicketUp destroys
			// it.
			yield return new WaitUntil(() => obj == null);
		}

		public void Close(int num)
		{
			StartCoroutine(close(num));
		}

		private IEnumerator close(int num)
		{
			HomeScene.PlaySound(SoundId.SE_0060_Close);
			anim.Play("OUT");

			yield return null;
			// Waiting one frame lets the OUT state start before normalizedTime is polled.
			yield return new WaitUntil(() => anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f);

			// The callback runs before the window is destroyed.
			callback(num);

			Destroy(gameObject);
		}
	}

}
