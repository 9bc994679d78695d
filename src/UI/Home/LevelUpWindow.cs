/*
 * Shows a level-up popup with the value from AppClient.GetMansionLevel and a bonus line, and
 * applies the level-up changes to the player data. Start wires each child Button whose name
 * matches buttonNames, fills in the level, and runs open. open writes the player data, saves it
 * and plays IN, and only after that is IsReady set. The OK button then plays OUT once and destroys
 * the window.
 */
using UnityEngine.UI;

namespace UI.Home
{
	public class LevelUpWindow : PageBase
	{
		public UnityEngine.Transform root;
		public Text levelText;
		public TMPro.TextMeshProUGUI[] bonusText;
		private UnityEngine.Animator anim;
		private bool closing;
		enum ButtonId
		{
			OK,
		}
		private string[] buttonNames = new string[]
		{
			"OKButton",
		};

		private System.Collections.IEnumerator Start()
		{
			var btn = this.GetComponentsInChildren<UnityEngine.UI.Button>();
			for (int i = 0; i < btn.Length; ++i)
			{
				if (btn[i] != null)
				{
					var id = (ButtonId)GetButtonId(buttonNames, btn[i].name);
					// Only buttons whose looked-up id is not negative get a listener.
					if ((int)id >= 0)
					{
						btn[i].onClick.AddListener(() => onClicked(id));
					}
				}
			}

			levelText.text = AppClient.GetMansionLevel().ToString();
			anim = root.GetComponent<UnityEngine.Animator>();
			yield return open();
			IsReady = true;
		}

		private System.Collections.IEnumerator open()
		{
			var playerData = ResourceManager.PlayerData;
			const int bonus = 0;
			// The format "+#;-#;0" prints positive values with a plus sign, negative values with a
			// minus sign, and zero as a plain 0, so the constant 0 here shows "0%".
			bonusText[0].text = bonus.ToString("+#;-#;0") + "%";
			const int dia = 0;
			playerData.AddDiamonds(dia);
			// The player data changes happen before SaveSettings, so that the saved settings
			// include them.
			playerData.SetStamina(5);
			AppClient.SaveSettings();

			anim.Play("IN");
			while (true)
			{
				yield return null;
				var state = anim.GetCurrentAnimatorStateInfo(0);
				if (state.normalizedTime >= 1f)
				{
					break;
				}
			}
		}

		private System.Collections.IEnumerator close()
		{
			closing = true;
			anim.Play("OUT");
			while (true)
			{
				yield return null;
				var state = anim.GetCurrentAnimatorStateInfo(0);
				if (state.normalizedTime >= 1f)
				{
					break;
				}
			}
			UnityEngine.Object.Destroy(gameObject);
		}

		private void onClicked(ButtonId id)
		{
			// Clicks are ignored until open has finished and after closing has started, so a
			// repeated tap cannot start a second close.
			if (!IsReady || closing) return;
			switch (id)
			{
				case ButtonId.OK:
					base.StartCoroutine(close());
					break;
			}
		}
	}
}
