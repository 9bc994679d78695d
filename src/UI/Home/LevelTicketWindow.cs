/*
 * Lets the player choose how many level tickets to use on a unit, previews the resulting level,
 * and on confirmation runs the LevelTicketUp animation. Open waits for Start, which sets the
 * sorting, depth and listeners. It then shows the current state and, when the unit is already at
 * MaxLevel or the player has no tickets, hides the arrows and the confirm button. The arrow
 * buttons change useNum by a long-press accelerated step, clamped between 0 and the ticket count,
 * and updateInfo redraws the preview each time. Confirming opens a dialog; a result of 1 runs the
 * level-up child window, waits for it to destroy itself, and closes. The callback receives the
 * number of tickets used, or 0 on cancel.
 */
namespace UI.Home
{
	public class LevelTicketWindow : UnityEngine.MonoBehaviour
	{
		[UnityEngine.Space(10)]
		public TMPro.TextMeshProUGUI[] levelNum;
		public TMPro.TextMeshProUGUI ticketNum;
		public TMPro.TextMeshProUGUI ticketUse;
		public TMPro.TextMeshProUGUI descText;
		public CommonGauge expGauge;
		public ButtonEx[] arrowButton;
		public UnityEngine.GameObject arrowRoot;
		public UnityEngine.GameObject maxupRoot;
		public TMPro.TextMeshProUGUI maxupText;
		public UnityEngine.UI.Button[] buttons;
		public UnityEngine.Animator anim;
		public UnityEngine.GameObject levelUpPrefab;
		/// <summary>
		/// Set once the level-up child is created and never cleared, so OnClickedBack ignores the
		/// back action from that point on.
		/// </summary>
		private LevelTicketUp levelUp;
		private UnitInfo unitInfo;
		private System.Action<int> callback;
		private bool ready;
		/// <summary>
		/// Starts at 0 and stays between 0 and the player's LevelTicket count.
		/// </summary>
		private int useNum;
		/// <summary>
		/// Moves this window toward the camera on z. The same offset is passed to OpenDialog so
		/// that the confirm dialog sits at the same depth.
		/// </summary>
		private const float DIALOG_OZ = -20.0f;
		[UnityEngine.Header("長押し最大加速度")]
		public float LONGPRESS_MAXACC = 10; //長押し最大加速度
		[UnityEngine.Header("最大加速度到達秒数")]
		public float LONGPRESS_MAXSEC = 2; //最大加速度到達秒数

		private void Start()
		{
			var c = GetComponent<UnityEngine.Canvas>();
			c.overrideSorting = true;
			var pos = transform.position;
			pos.z += DIALOG_OZ;
			transform.position = pos;

			arrowButton[0].onLongPress.AddListener(() => onClickedArrow(0));
			arrowButton[1].onLongPress.AddListener(() => onClickedArrow(1));

			setArrowButton();
			for (int i = 0; i < buttons.Length; ++i)
			{
				int id = i;
				buttons[i].onClick.AddListener(() => onClicked(id));
			}
			anim.speed = 0.0f;
			ready = true;
		}

		public void Open(UnitInfo unitInfo, System.Action<int> callback)
		{
			this.unitInfo = unitInfo;
			this.callback = callback;
			base.StartCoroutine(open());
		}

		private System.Collections.IEnumerator open()
		{
			// Open can be called right after Instantiate, before Start has run; waiting on ready
			// makes sure the listeners are in place and the animator is frozen first.
			yield return new UnityEngine.WaitUntil(() => ready);

			setInfo();

			if (unitInfo.variant.Level >= unitInfo.variant.MaxLevel)
			{
				arrowRoot.SetActive(false);
				maxupRoot.SetActive(true);
				if (unitInfo.variant.MaxLevel < ResourceManager.CharacterDatabase.GetCharacterFinalMaxLevel())
				{
					maxupText.text = ResourceManager.TextDatabase.GetCommonText("ExpUseCoin");
				}
				else
				{
					maxupText.text = ResourceManager.TextDatabase.GetCommonText("ExpLevelMac");
				}
				buttons[0].gameObject.SetActive(false);
				descText.text = ResourceManager.TextDatabase.GetCommonText("LevelTicketAlreadyMax");
			}
			else if (ResourceManager.PlayerData.LevelTicket == 0)
			{
				arrowRoot.SetActive(false);
				maxupRoot.SetActive(false);
				buttons[0].gameObject.SetActive(false);
				descText.text = ResourceManager.TextDatabase.GetCommonText("LevelTicketNoTicket");
			}

			HomeScene.PlaySound(SoundId.SE_0050_Open, false);
			anim.speed = 1.0f;
			anim.Play("IN");
			yield return null;
			yield return new UnityEngine.WaitUntil(() => anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f);
		}

		private void setInfo()
		{
			levelNum[0].text = unitInfo.variant.Level.ToString();
			levelNum[1].text = unitInfo.variant.MaxLevel.ToString();
			float rate = ResourceManager.CharacterDatabase.GetCharacterExpRate(unitInfo.variant.Exp);
			expGauge.SetGaugeRate(rate);
			ticketNum.text = ResourceManager.PlayerData.LevelTicket.ToString();
			ticketUse.text = useNum.ToString();
		}

		private int updateInfo()
		{
			var database = ResourceManager.CharacterDatabase;
			// Previews the unit's experience after using useNum tickets; the level derived from it
			// is clamped to MaxLevel.
			var exp = unitInfo.variant.Exp + (ulong)(ResourceManager.GlobalDatabase.GetGlobalSettings().LevelTicketExp * useNum);
			int level = database.GetCharacterLevelByExp(exp);
			if (level > unitInfo.variant.MaxLevel)
			{
				level = unitInfo.variant.MaxLevel;
			}
			levelNum[0].text = level.ToString();
			if (level >= unitInfo.variant.MaxLevel)
			{
				// At the cap the gauge is drawn empty and the max-level notice is shown instead.
				expGauge.SetGaugeRate(0.0f);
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
			else
			{
				var rate = database.GetCharacterExpRate(exp);
				expGauge.SetGaugeRate(rate);
				maxupRoot.SetActive(false);
			}
			ticketUse.text = useNum.ToString();

			return level;
		}

		private void setArrowButton()
		{
			// Hides the minus arrow at 0 and the plus arrow once useNum reaches the ticket count.
			arrowButton[0].gameObject.SetActive(0 < useNum);
			arrowButton[1].gameObject.SetActive(useNum < ResourceManager.PlayerData.LevelTicket);
		}

		private int getLongPressAcc(float sec)
		{
			// The step grows along a quarter cosine curve from 1 up to 1 + LONGPRESS_MAXACC. With
			// the field defaults of 10 and 2, a press of 0 s gives 1, 1 s gives 1 + (int)(0.293 *
			// 10) = 3, and 2 s or longer gives 11.
			return 1 + (int)((1.0f - UnityEngine.Mathf.Cos((UnityEngine.Mathf.Min(sec, LONGPRESS_MAXSEC) / LONGPRESS_MAXSEC) * UnityEngine.Mathf.PI / 2)) * LONGPRESS_MAXACC);
		}

		private void onClickedArrow(int n)
		{
			switch (n)
			{
				case 0:
					if (0 < useNum)
					{
						useNum -= getLongPressAcc(arrowButton[0].PressedSec);
						if (useNum < 0) {
							useNum =0;
						}

						var level = updateInfo();
						setArrowButton();
						HomeScene.PlaySound(SoundId.SE_0010_OK, false);
					}
					break;
				case 1:
					if (useNum < ResourceManager.PlayerData.LevelTicket)
					{
						useNum += getLongPressAcc(arrowButton[1].PressedSec);
						if (useNum > ResourceManager.PlayerData.LevelTicket)
						{
							useNum = ResourceManager.PlayerData.LevelTicket;
						}

						var level = updateInfo();
						setArrowButton();
						HomeScene.PlaySound(SoundId.SE_0010_OK, false);
						// Once the preview reaches MaxLevel, more tickets would be wasted, so the
						// plus arrow is hidden and useNum is trimmed down.
						if (level >= unitInfo.variant.MaxLevel)
						{
							arrowButton[1].gameObject.SetActive(false);
							var exp = unitInfo.variant.Exp + (ulong)(ResourceManager.GlobalDatabase.GetGlobalSettings().LevelTicketExp * useNum);
							var data = ResourceManager.CharacterDatabase.GetCharacterExpDataByLevel(level - 1);
							// Trims useNum to the fewest tickets whose experience still reaches
							// data.Next. For example, with 100 experience, 30 per ticket, Next 200
							// and useNum 5 (250): 4 gives 220 and the loop continues; 3 gives 190,
							// which is below 200, so useNum goes back to 4 and the loop ends
							// because exp is now 190.
							while (exp > data.Next)
							{
								--useNum;
								exp = unitInfo.variant.Exp + (ulong)(ResourceManager.GlobalDatabase.GetGlobalSettings().LevelTicketExp * useNum);
								if (exp < data.Next)
								{
									++useNum;
								}
							}
							ticketUse.text = useNum.ToString();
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
					HomeScene.PlaySound(SoundId.SE_0010_OK, false);
					base.StartCoroutine(confirm());
					break;
				case 1:
					HomeScene.PlaySound(SoundId.SE_0030_Cancel, false);
					Close(0);
					break;
			}
		}

		public void OnClickedBack()
		{
			if (levelUp == null)
			{
				onClicked(1);
			}
		}

		private System.Collections.IEnumerator confirm()
		{
			var textDb = ResourceManager.TextDatabase;
			{
				string desc = null;
				DialogInfo dialogInfo;
				// With no tickets chosen, the dialog is built from the text alone. Otherwise it is
				// built with 2, and only a result of 1 goes on to the level-up.
				if (useNum == 0)
				{
					desc = textDb.GetCommonText("LevelTicketEnterNumber");
					dialogInfo = new DialogInfo(desc);
				}
				else
				{
					desc = textDb.GetCommonText("LevelTicketConfirm");
					dialogInfo = new DialogInfo(desc, 2);
				}
				AppClient.Instance.OpenDialog(dialogInfo, DIALOG_OZ, false);
				yield return new UnityEngine.WaitUntil(() => !AppClient.Instance.IsDialogActive);
			}
			if (AppClient.Instance.DialogResult == 1)
			{
				yield return levelup();
				Close(useNum);
			}
		}

		private System.Collections.IEnumerator levelup()
		{
			var obj = UnityEngine.Object.Instantiate(levelUpPrefab, transform, false);
			levelUp = obj.GetComponent<LevelTicketUp>();
			levelUp.Open(unitInfo, useNum);

			// The child destroys itself at the end of its own coroutine. Unity's overloaded ==
			// then makes obj compare equal to null, which ends the wait.
			yield return new UnityEngine.WaitUntil(() => obj == null);
		}

		public void Close(int num)
		{
			base.StartCoroutine(close(num));
		}

		private System.Collections.IEnumerator close(int num)
		{
			HomeScene.PlaySound(SoundId.SE_0060_Close, false);
			anim.Play("OUT");
			yield return null;
			yield return new UnityEngine.WaitUntil(() => anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f);
			// The callback runs after the OUT animation and before the destroy. num is 0 on cancel
			// and the tickets used after a level-up.
			callback(num);
			UnityEngine.Object.Destroy(gameObject);
		}
	}
}
