using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UI;

/// <summary>
/// Base of the game's behaviours: prefab instancing and button handling.
/// </summary>
public abstract class EngineBehaviour : MonoBehaviour
{
	private static Dictionary<string, double> prefabTimes = new Dictionary<string, double>();
	private static List<EngineBehaviour> buttonOwners = new List<EngineBehaviour>();

	private List<ButtonBase> buttons;

	public static GameObject InstantiatePrefab(GameObject prefab, GameObject parent, bool worldPositionStays = false)
	{
		return InstantiatePrefab(prefab, parent != null ? parent.transform : null, worldPositionStays);
	}

	public static GameObject InstantiatePrefab(GameObject prefab, Transform parent, bool worldPositionStays = false)
	{
		if (prefab == null)
		{
			return null;
		}
		Stopwatch watch = Stopwatch.StartNew();
		GameObject obj = Instantiate(prefab, parent, worldPositionStays);
		double time;
		prefabTimes.TryGetValue(prefab.name, out time);
		prefabTimes[prefab.name] = time + watch.Elapsed.TotalSeconds;
		return obj;
	}

	/// <summary>
	/// Instances a UI prefab; a scene UI goes under the scene's UI root and ends with the scene.
	/// </summary>
	public static GameObject InstantiateUiPrefab(GameObject prefab, bool isSceneUi = true)
	{
		return InstantiatePrefab(prefab, isSceneUi ? EngineSingleton<UIManager>.Instance.SceneUI : null);
	}

	public static void InstantiateScenePrefab(GameObject prefab)
	{
		InstantiatePrefab(prefab, (GameObject)null);
	}

	public static void ClearPrefabTimes()
	{
		prefabTimes.Clear();
	}

	/// <summary>
	/// Logs the calling method (development builds only).
	/// </summary>
	[Conditional("DEVELOPMENT_BUILD")]
	public static void TraceLog()
	{
		System.Reflection.MethodBase method = new StackFrame(1).GetMethod();
		UnityEngine.Debug.Log(method.DeclaringType.Name + "." + method.Name);
	}

	/// <summary>
	/// Sends the clicks of the buttons under root to ButtonClicked.
	/// </summary>
	protected void RegisterButtons(GameObject root)
	{
		if (buttons == null)
		{
			buttons = new List<ButtonBase>();
			buttonOwners.Add(this);
		}
		foreach (ButtonBase button in root.GetComponentsInChildren<ButtonBase>(true))
		{
			if (buttons.Contains(button))
			{
				continue;
			}
			buttons.Add(button);
			ButtonBase pressed = button;
			button.onReleased.AddListener(() => ButtonClicked(pressed));
		}
	}

	public virtual bool ButtonClicked(ButtonBase buttonPressed)
	{
		return false;
	}

	/// <summary>
	/// Called by the engine each frame.
	/// </summary>
	public virtual void BatchUpdate()
	{
		if (buttons == null)
		{
			return;
		}
		for (int i = 0; i < buttons.Count; i++)
		{
			if (buttons[i] != null && buttons[i].enabled && buttons[i].gameObject.activeInHierarchy)
			{
				buttons[i].BatchUpdate();
			}
		}
	}

	internal static void BatchUpdateAll()
	{
		buttonOwners.RemoveAll(owner => owner == null);
		for (int i = 0; i < buttonOwners.Count; i++)
		{
			if (buttonOwners[i].enabled && buttonOwners[i].gameObject.activeInHierarchy)
			{
				buttonOwners[i].BatchUpdate();
			}
		}
	}
}
