/*
 * Tracks the tutorial step stored in AppClient.AppOptions.TutorialStep and shows tutorial popups
 * and highlight effects. SetStep and CoSetStep write the step locally first, then report it to the
 * server; CoSetStep lets the caller wait for that report. Start builds lookups from popup keys to
 * text labels and sprites, and creates the popup prefab (objs[0], hidden) and the effect prefab
 * (objs[1]). Popup requests wait until the popup exists, so they may be made before Start runs.
 * The ActivateFx calls forward to the UITutorialFx instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Mansion3d;

namespace UI.Home
{
	public class UITutorial : MonoBehaviour
	{
		/// <summary>
		/// The values are spaced so that popup keys begin with one of them, such as 500030 under
		/// Mansion (500) and 300010 under Gacha (300).
		/// </summary>
		public enum StepId
		{
			Start = 1,
			Battle1 = 100,
			Battle2 = 200,
			Gacha = 300,
			Battle3 = 400,
			Mansion = 500,
			Completed = 9999,
		}
		public GameObject[] objs;
		public Sprite[] sprs;

		TutorialPopup popup;
		UITutorialFx uifx;
		Dictionary<int, string> textDic;
		Dictionary<int, Sprite> imageDic;

		/// <summary>
		/// ポップアップウィンドウ
		/// </summary>
		public TutorialPopup tutorialPopup => popup;

		/// <summary>
		/// チュートリアル中かどうか
		/// </summary>
		public bool IsStart { get { return AppClient.AppOptions.TutorialStep == (int)StepId.Start; } }
		/// <summary>
		/// Each check is an exact equality, so a later step makes the earlier ones false.
		/// </summary>
		public bool IsBattle1 { get { return AppClient.AppOptions.TutorialStep == (int)StepId.Battle1; } }
		public bool IsGacha { get { return AppClient.AppOptions.TutorialStep == (int)StepId.Gacha; } }
		public bool IsBattle2 { get { return AppClient.AppOptions.TutorialStep == (int)StepId.Battle2; } }
		public bool IsMansion { get { return AppClient.AppOptions.TutorialStep == (int)StepId.Mansion; } }
		public bool IsBattle3 { get { return AppClient.AppOptions.TutorialStep == (int)StepId.Battle3; } }

		/// <summary>
		/// チュートリアルのステップを変える
		/// </summary>
		public void SetStep(StepId step)
		{
			// The local step changes before the server call and stays changed even if the call
			// fails.
			AppClient.AppOptions.TutorialStep = (int)step;
			StartCoroutine(setStep(step));
		}
		public IEnumerator CoSetStep(StepId step)
		{
			AppClient.AppOptions.TutorialStep = (int)step;
			yield return setStep(step);
		}

		IEnumerator setStep(StepId step)
		{
			var webApi = WebApiManager.StartApiTutorialProgress((int)step);
			yield return new WaitUntil(() => webApi.IsDone);
			// On a failed call, the coroutine stops before the Mansion-only setting below.
			if (webApi.StatusCode != WebApiStatus.OK)
			{
				yield break;
			}
			if (step == StepId.Mansion)
			{
				// Reaching the Mansion step sets ReqWebApiInterval to 1 once the server has
				// accepted it.
				AppClient.ReqWebApiInterval = 1;
			}
		}

		private void Start()
		{
			textDic = new Dictionary<int, string>() {
				{ 300010, "Tutorial300Text0010" },
				{ 300020, "Tutorial300Text0020" },
				{ 300030, "Tutorial300Text0030" },
				{ 400110, "Tutorial400Text0110" },
				{ 400120, "Tutorial400Text0120" },
				{ 400130, "Tutorial400Text0130" },
				{ 400140, "Tutorial400Text0140" },
				{ 500010, "Tutorial500Text0010" },
				{ 500020, "Tutorial500Text0020" },
				{ 500030, "Tutorial500Text0030" },
				{ 500040, "Tutorial500Text0040" },
				{ 500050, "Tutorial500Text0050" },
				{ 500060, "Tutorial500Text0060" },
				{ 500070, "Tutorial500Text0070" },
				{ 500080, "Tutorial500Text0080" },
				{ 500090, "Tutorial500Text0090" },
				{ 500100, "Tutorial500Text0100" },
				{ 500110, "Tutorial500Text0110" }
			};
			// Only six popup keys have an image, taken from sprs[0..5], so sprs needs at least six
			// entries.
			imageDic = new Dictionary<int, Sprite> {
				{ 500030, sprs[0] },
				{ 500050, sprs[1] },
				{ 500060, sprs[2] },
				{ 500080, sprs[3] },
				{ 500090, sprs[4] },
				{ 500100, sprs[5] }
			};
			var obj = Instantiate(objs[0], transform, false);
			// The popup starts hidden; IsPopup reads this object's active state.
			obj.SetActive(false);
			popup = obj.GetComponent<TutorialPopup>();
			obj = Instantiate(objs[1], transform, false);
			uifx = obj.GetComponent<UITutorialFx>();
			// Both canvases get Engine.UiCamera as their world camera; UITutorialFx.ActivateRoom
			// uses that camera to place its effect.
			var canvs = popup.gameObject.GetComponent<Canvas>();
			if (canvs != null)
			{
				canvs.worldCamera = Engine.UiCamera;
			}
			canvs = uifx.gameObject.GetComponent<Canvas>();
			if (canvs != null)
			{
				canvs.worldCamera = Engine.UiCamera;
			}
		}

		/// <summary>
		/// チュートリアルポップアップが出ているか
		/// </summary>
		public bool IsPopup
		{
			get { return popup.gameObject.activeSelf; }
		}

		/// <summary>
		/// ポップアップを表示する
		/// </summary>
		public IEnumerator Popup(int step, string arg = null)
		{
			yield return popupDialog(step, arg);
		}

		/// <summary>
		/// ポップアップを表示して閉じるまで待つ
		/// </summary>
		public IEnumerator PopupAndWait(int step, string arg = null)
		{
			yield return popupDialog(step, arg);
			// Waits until the popup object has been deactivated, which is how closing is detected.
			yield return new WaitUntil(() => { return !IsPopup; });
		}

		IEnumerator popupDialog(int step, string arg)
		{
			// Waits for Start to create the popup.
			yield return new WaitUntil(() => popup != null);
			string label;
			// An unknown step key shows nothing, so PopupAndWait then returns as soon as the popup
			// is inactive.
			if (textDic.TryGetValue(step, out label))
			{
				string text = ResourceManager.TextDatabase.GetCommonText(label);
				if (arg != null)
				{
					// arg fills the {0}-style placeholders in the localized text.
					text = string.Format(text, arg);
				}
				popup.ShowMenu(text);

				Sprite spr;
				if (imageDic.TryGetValue(step, out spr))
				{
					popup.SetImage(spr);
				}
			}
		}

		/// <summary>
		/// チュートリアル演出部屋表示
		/// </summary>
		public void ActivateFxRoom(bool active)
		{
			uifx.ActivateRoom(active);
		}

		/// <summary>
		/// チュートリアル演出戻るボタン
		/// </summary>
		public void ActivateFxBackButton(bool active)
		{
			uifx.ActivateBackButton(active);
		}

		/// <summary>
		/// チュートリアル演出戦闘ボタン
		/// </summary>
		public void ActivateFxBattleButton(bool active)
		{
			uifx.ActivateBattleButton(active);
		}

		/// <summary>
		/// チュートリアル演出戦闘開始ボタン
		/// </summary>
		public void ActivateFxBattleStartButton(bool active)
		{
			uifx.ActivateBattleStartButton(active);
		}

		/// <summary>
		/// チュートリアル演出次へボタン
		/// </summary>
		public void ActivateFxNextButton(bool active)
		{
			uifx.ActivateBattleButton(active);
		}

		/// <summary>
		/// チュートリアル演出表示中かどうか
		/// </summary>
		public bool IsActiveFx
		{
			get { return uifx.IsActive; }
		}
	}
}
