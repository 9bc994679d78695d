using UnityEngine;

/// <summary>
/// Singleton base of the managers: one instance per type, kept across scene loads.
/// </summary>
public abstract class EngineSingleton<T> : EngineBehaviour where T : EngineSingleton<T>
{
	private static T instance;

	public static T Instance
	{
		get
		{
			if (instance == null)
			{
				CreateInstance();
			}
			return instance;
		}
	}

	public static bool IsInstanced { get { return instance != null; } }

	public static void CreateInstance()
	{
		if (instance != null)
		{
			return;
		}
		// Awake waits for activation, so Instance is already set when it runs.
		GameObject obj = new GameObject(typeof(T).Name);
		obj.SetActive(false);
		instance = obj.AddComponent<T>();
		SetDontDestroyOnLoad(obj);
		obj.SetActive(true);
	}

	public static void DestroyInstance()
	{
		if (instance == null)
		{
			return;
		}
		Destroy(instance.gameObject);
		instance = null;
	}

	public static void SetDontDestroyOnLoad(GameObject obj)
	{
		DontDestroyOnLoad(obj);
	}
}
