using UnityEngine;

/// <summary>
/// Root of the engine: cameras, screen, the current scene and the application's start.
/// </summary>
public class Engine : EngineSingleton<Engine>
{
	private Camera uiCamera;
	private MainCamera mainCamera;
	private SceneBase sceneBase;

	public static bool HasSetup { get; private set; }

	public static float GameDeltaTime { get { return Time.deltaTime; } }

	public static Camera UiCamera { get { return IsInstanced ? Instance.uiCamera : null; } }

	public static MainCamera MainCamera { get { return IsInstanced ? Instance.mainCamera : null; } }

	public static ScreenManager ScreenManager { get { return EngineSingleton<ScreenManager>.Instance; } }

	public static SceneBase SceneBase { get { return IsInstanced ? Instance.sceneBase : null; } }

	public static bool DisableMainCamera { get; set; }

	/// <summary>
	/// Sets the engine up once; every scene calls it when it starts.
	/// </summary>
	public static void Setup()
	{
		if (HasSetup)
		{
			return;
		}
		Engine engine = Instance;
		EngineSingleton<ScreenManager>.CreateInstance();

		GameObject uiCameraObj = new GameObject("UiCamera");
		uiCameraObj.transform.SetParent(engine.transform, false);
		engine.uiCamera = uiCameraObj.AddComponent<Camera>();

		GameObject mainCameraObj = new GameObject("MainCamera");
		mainCameraObj.transform.SetParent(engine.transform, false);
		mainCameraObj.AddComponent<Camera>();
		engine.mainCamera = mainCameraObj.AddComponent<MainCamera>();

		UIManager uiManager = EngineSingleton<UIManager>.Instance;
		if (uiManager.connectingIconPrefab == null)
		{
			// The system UI's connecting icon; its look is content that is not here.
			uiManager.connectingIconPrefab = new GameObject("ConnectingIcon");
			uiManager.connectingIconPrefab.AddComponent<UI.ConnectingIcon>();
			uiManager.connectingIconPrefab.SetActive(false);
			uiManager.connectingIconPrefab.transform.SetParent(uiManager.transform, false);
		}

		AppInitializer.Initialize();
		HasSetup = true;
		Debug.Log("Engine: set up, application initialized");
	}

	public static void SetSceneBase(SceneBase scene)
	{
		Instance.sceneBase = scene;
	}

	/// <summary>
	/// Readies the engine for the scene whose assets have been loaded.
	/// </summary>
	public static void SetupScene()
	{
		Debug.Log("Engine: scene " + Instance.sceneBase.SceneName + " set up");
		MainCamera.SetToDefault();
		MainCamera.SetActiveCamera(!DisableMainCamera);
	}

	private void Update()
	{
		EngineBehaviour.BatchUpdateAll();
	}

	private void OnDestroy()
	{
		HasSetup = false;
	}
}
