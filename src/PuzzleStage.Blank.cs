/*
 * Builds placeholder GameObjects on request. Each carries the component that a battle UI key
 * needs, plus the child parts and Animators that the component's fields point to. The placeholders
 * are cached by key in a static dictionary and kept across scene loads. A cached placeholder is
 * reused only while it has not been destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using UI;

// PuzzleStage: blank stand-ins for the battle's UI prefabs when the scene's art is missing
public partial class PuzzleStage
{
	private static Dictionary<string, GameObject> blankPrefabs = new Dictionary<string, GameObject>();

	/// <summary>
	/// A plain prefab with the component the scene looks for and the parts it touches
	/// </summary>
	public static GameObject BlankUiPrefab(string key)
	{
		GameObject prefab;
		// A destroyed cached object compares equal to null in Unity, so it is rebuilt instead of
		// returned.
		if (blankPrefabs.TryGetValue(key, out prefab) && prefab != null)
			return prefab;

		prefab = new GameObject(key);
		// Starting inactive keeps Awake and OnEnable of the components added below from running on
		// the placeholder.
		prefab.SetActive(false);
		DontDestroyOnLoad(prefab);
		// An unknown key still gets an empty, inactive object, and it is cached like the others.
		switch (key)
		{
		case "PuzzleStage":
			prefab.AddComponent<PuzzleStage>();
			break;

		case "BattleEndWindow":
			prefab.AddComponent<BattleEndWindow>();
			break;

		case "PauseWindow":
			{
				var window = prefab.AddComponent<PauseWindow>();
				window.Anim = prefab.AddComponent<Animator>();
				window.BGMSlider = BlankPart(prefab, "BGM").AddComponent<UnityEngine.UI.Slider>();
				window.SESlider = BlankPart(prefab, "SE").AddComponent<UnityEngine.UI.Slider>();
				window.VoiceSlider = BlankPart(prefab, "Voice").AddComponent<UnityEngine.UI.Slider>();
				window.BackButton = BlankPart(prefab, "Back").AddComponent<ButtonBase>();
			}
			break;

		case "BattleIntroInfo":
			{
				var info = prefab.AddComponent<BattleIntroInfo>();
				var cutin = new GameObject("CutIn");
				cutin.SetActive(false);
				DontDestroyOnLoad(cutin);
				cutin.AddComponent<UICutIn>();
				info.CutinRightPrefab = cutin;
				info.SingleRoot = BlankPart(prefab, "Single");
				info.SingleCutinRoot = BlankPart(info.SingleRoot, "CutIn");
				info.WarningAnim1 = info.SingleRoot.AddComponent<Animator>();
				info.DoubleRoot = BlankPart(prefab, "Double");
				info.DoubleCutinRootL = BlankPart(info.DoubleRoot, "CutInL");
				info.DoubleCutinRootR = BlankPart(info.DoubleRoot, "CutInR");
				info.WarningAnim2 = info.DoubleCutinRootL.AddComponent<Animator>();
				info.WarningAnim3 = info.DoubleCutinRootR.AddComponent<Animator>();
			}
			break;

		case "BattleIntro":
			{
				var intro = prefab.AddComponent<BattleIntro>();
				intro.Anim = prefab.AddComponent<Animator>();
				intro.InfoRoot = BlankPart(prefab, "Info");
				intro.InfoAnim = intro.InfoRoot.AddComponent<Animator>();
				intro.InfoText = intro.InfoRoot.AddComponent<TMPro.TextMeshProUGUI>();
				// BlankDefaultState is added while the object is inactive, so its OnEnable first
				// runs when the object is activated just below.
				prefab.AddComponent<BlankDefaultState>();
				// the scene looks for it among active objects only
				prefab.SetActive(true);
			}
			break;
		}
		blankPrefabs[key] = prefab;
		return prefab;
	}

	// an animator starts its default state when its object is shown
	private class BlankDefaultState : MonoBehaviour
	{
		private void OnEnable()
		{
			// Restarts layer 0 at time 0 on each enable. The object needs its own Animator, and
			// here only the BattleIntro placeholder has one.
			GetComponent<Animator>().Play("Default", 0, 0f);
		}
	}

	private static GameObject BlankPart(GameObject parent, string name)
	{
		var part = new GameObject(name);
		// Passing false keeps the child's local position instead of its world position.
		part.transform.SetParent(parent.transform, false);
		return part;
	}
}
