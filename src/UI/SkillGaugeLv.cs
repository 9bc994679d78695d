/*
 * Shows a level number or a max state. SetLevel writes the number and hides the max object;
 * SetMaxLevel writes "MAX" and shows it. Any reference that isn't set is skipped.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	/// <summary>
	/// Level indicator of a boost skill's gauge
	/// </summary>
	public class SkillGaugeLv : MonoBehaviour
	{
		public GameObject Root;
		public Text LevelText;
		public GameObject MaxObj;

		public int Level { get; private set; }
		public bool IsMax { get; private set; }

		public void SetVisible(bool set)
		{
			(Root != null ? Root : gameObject).SetActive(set);
		}

		public void SetLevel(int level)
		{
			Level = level;
			IsMax = false;
			if (LevelText != null)
				LevelText.text = level.ToString();
			if (MaxObj != null)
				MaxObj.SetActive(false);
		}

		public void SetMaxLevel()
		{
			// Level keeps its last value.
			IsMax = true;
			if (LevelText != null)
				LevelText.text = "MAX";
			if (MaxObj != null)
				MaxObj.SetActive(true);
		}
	}
}
