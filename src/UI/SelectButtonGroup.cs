/*
 * Records the selected button and turns off the selection of every other ButtonBase under this
 * object, inactive ones included, with an optional OK sound. It does not mark the given button as
 * selected itself.
 */
using UnityEngine;

namespace UI
{
	/// <summary>Keeps one selected button among the ButtonBase children.</summary>
	public class SelectButtonGroup : MonoBehaviour
	{
		public ButtonBase Selected { get; private set; }

		public void UpdateSelected(ButtonBase selected, bool soundOn = false)
		{
			Selected = selected;
			ButtonBase[] buttons = GetComponentsInChildren<ButtonBase>(true);
			for (int i = 0; i < buttons.Length; i++)
			{
				if (buttons[i] != selected && buttons[i].IsSelected)
				{
					buttons[i].SetSelected(false);
				}
			}
			if (soundOn && selected != null)
			{
				EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0010_OK);
			}
		}
	}
}
