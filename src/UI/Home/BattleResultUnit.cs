/*
 * Shows unit level-ups after a battle. Start sets up each BattleResultUnitOne with its index and
 * the shared root, waits until every unit reports IsDone, then plays the intro animation. During a
 * tutorial it disables all buttons, shows three popups and goes straight to Mansion. Otherwise it
 * sets IsReady so that OK or Return leads to Mansion.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI.Home
{
	public class BattleResultUnit : PageBase
	{
		public Transform root;

		public BattleResultUnitOne[] units;

		private UITutorial tutorial;

		// Use this for initialization
		private IEnumerator Start()
		{
			tutorial = HomeScene.Instance.Tutorial;

			var playerData = ResourceManager.PlayerData;
			var battleResult = playerData.LastBattleResult;

			float score;
			if (battleResult != null)
			{
				score = battleResult.Score;
			}
			else
			{
				score = 0;
			}

			for (var i = 0; i < units.Length; i++)
			{
				units[i].Setup(this, i, root);
			}

			for (var i = 0; i < units.Length; i++)
			{
				// The units are awaited in order, so the loop ends once all of them are done; each
				// wait reads i while that iteration is still current.
				yield return new WaitUntil(() =>
				{
					return units[i].IsDone;
				});
			}

			HomeScene.Instance.PlayAnimIn("ResultUnitLevelUP");

			if (tutorial != null)
			{
				// チュートリアル進行中
				HomeScene.Instance.ActivateAllButtons(false);
				yield return new WaitForSeconds(0.5f);
				yield return tutorial.PopupAndWait(400120);
				yield return tutorial.PopupAndWait(400130);
				yield return tutorial.PopupAndWait(400140);

				tutorial.SetStep(UITutorial.StepId.Mansion);
				Selected = PageId.Mansion;
			}
			else
			{
				IsReady = true;
			}
		}

		public override void OnClicked(HomeScene.ButtonId id)
		{
			if (!IsReady)
			{
				return;
			}

			switch (id)
			{
				case HomeScene.ButtonId.BattleOk:
					Selected = PageId.Mansion;
					break;

				case HomeScene.ButtonId.BattleReturn:
					Selected = PageId.Mansion;
					break;
			}
		}
	}

}
