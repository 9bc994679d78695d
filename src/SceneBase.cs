/*
 * Root behaviour for each scene. Its Start coroutine waits for the engine, the asset bundles and
 * the audio to be ready, then registers itself with Engine. It derives the scene name from the
 * GameObject name and loads the "<name>SceneAssets" prefab. From that prefab it fills a scene
 * prefab map and a UI prefab map, instantiates the entries marked for automatic creation, and sets
 * HasStarted. After that, Update ticks the subclass's stateMachine every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneBase : EngineBehaviour
{
	public struct ScenePrefab
	{
		public GameObject Prefab;
		public bool InstantiatesAuto;

		public ScenePrefab(GameObject prefab, bool initiatesAuto) {
			this.Prefab = prefab;
			this.InstantiatesAuto = initiatesAuto;
		}
	}

	protected StateMachine stateMachine;

	private Dictionary<string, ScenePrefab> scenePrefabMap = new Dictionary<string, ScenePrefab>();
	private Dictionary<string, ScenePrefab> uiPrefabMap = new Dictionary<string, ScenePrefab>();

	private const string DefaultScenePrefabKeyName = "ScenePrefab";
	private const string DefaultUiPrefabKeyName = "UiPrefab";

	private string sceneName = string.Empty;
	public bool HasPreLoaded { get; private set; }
	public bool HasStarted {get;private set;}
	public string SceneName { get { return this.sceneName; } }
	private bool unloadAssets;
	private bool unloadAll;
	private ResourceWrapper wrapper;

	public static string PrevSceneName { get; private set; }

	private string nextSceneName = string.Empty;

	/// <summary>
	/// Null entries are skipped, and an empty key becomes defaultKeyName plus the index: the entry
	/// at index 2 of the scene list becomes "ScenePrefab2". A duplicate key makes Add throw, and
	/// the exception is swallowed, so the first entry wins.
	/// </summary>
	private void createScenePrefabMap(Dictionary<string, ScenePrefab> destMap, PrefabData[] srcList, string defaultKeyName) {
		for (int i = 0; i < srcList.Length; i++) {
			PrefabData data = srcList[i];
			if (data == null) {
				continue;
			}

			string key = data.Key;
			if (string.IsNullOrEmpty(key)) {
				key = defaultKeyName + i;
			}

			try {
				destMap.Add(key, new ScenePrefab(data.Prefab, data.InstantiatesAuto));
			}
			catch (System.Exception) {
			}
		}
	}

	public GameObject GetScenePrefab(string key) {
		// An unknown key throws KeyNotFoundException and returns null; so does any lookup after
		// OnDestroy has nulled the map.
		try {
			ScenePrefab prefabInfo = scenePrefabMap[key];
			return prefabInfo.Prefab;
		}
		catch (System.Exception) {
			return null;
		}
	}

	public GameObject GetUiPrefab(string key) {
		try {
			ScenePrefab prefabInfo = uiPrefabMap[key];
			return prefabInfo.Prefab;
		}
		catch (System.Exception) {
			return null;
		}
	}

	public void LoadLevel(string sceneName) {
		// Makes the next LateUpdate clear the scene UI and run a GC collection.
		this.unloadAssets = true;
		this.unloadAll = false;
		// The active scene is recorded before loading, so PrevSceneName is the scene being left.
		PrevSceneName = SceneManager.GetActiveScene().name;
		this.nextSceneName = sceneName;
		EngineBehaviour.ClearPrefabTimes();
		SceneManager.LoadScene(sceneName);
	}

	protected virtual void Awake() {
	}
	protected virtual void OnDestroy() {
		this.scenePrefabMap = null;
		this.uiPrefabMap = null;
	}
	protected virtual IEnumerator Start() {
		if ( !EngineSingleton<Engine>.IsInstanced ) {
			yield return null;
		}
		Engine.Setup();
		yield return new WaitUntil(() => Engine.HasSetup);

		// TitleScene skips waiting for Initialized, but every scene still waits for
		// BaseLoadComplete below.
		if ( SceneManager.GetActiveScene().name != "TitleScene" ) {
			yield return new WaitUntil(() => AssetBundleManager.Initialized);
		}

		yield return new WaitUntil(() => AssetBundleManager.BaseLoadComplete);

		ResourceManager.StartSceneTimer();

		// Only when the audio manager is not ready is the common cue sheet prefab loaded, parented
		// under the Engine object and made the atom master, waiting until cue sheets finish
		// loading.
		if (EngineSingleton<CriAudioManager>.Instance.IsReady == false)
		{
			var wrapepr = ResourceManager.LoadAssetAsync<GameObject>("CommonCueSheet", false);
			yield return new WaitUntil(() => wrapepr.IsDone);

			var prefab = wrapepr.GetAsset<GameObject>();
			if (prefab != null)
			{
				var obj = EngineBehaviour.InstantiatePrefab(prefab, Engine.Instance.gameObject);
				if (obj != null)
				{
					var atom = obj.GetComponent<CriAtom>();

					EngineSingleton<CriAudioManager>.Instance.SetAtomMaster(atom);
					EngineSingleton<CriAudioManager>.Instance.AddCueSheet("BuiltIn");
					yield return new WaitUntil(() => 
					{
						return !EngineSingleton<CriAudioManager>.Instance.IsLoadingCueSheets;
					});
				}
			}
		}

		Engine.SetSceneBase(this);

		this.sceneName = this.gameObject.name;
		// The GameObject name must end in "SceneRoot": "BattleSceneRoot" gives "Battle". A name
		// shorter than that suffix makes Substring throw.
		this.sceneName = this.sceneName.Substring(0, this.sceneName.Length - "SceneRoot".Length);

		this.HasPreLoaded = false;
		// HasPreLoaded stays false until both prefab maps are filled, and PostInit runs only after
		// the whole load coroutine ends.
		yield return StartCoroutine(this.WaitLoadCoroutine());

		this.PostInit();
	}

	protected virtual void PostInit() {
	}

	private IEnumerator WaitLoadCoroutine() {
		if ( !ResourceManager.IsBuiltInAssetReady ) {
			yield return EngineSingleton<ResourceManager>.Instance.CoSetupBuiltIn();
		}

		//●必要なアセットバンドルのロード待ち
		ResourceManager.StartMajorTimer("LoadPrefabAssets");
		GameObject sceneAssetsPrefab = null;
		if (string.IsNullOrEmpty(this.sceneName) == false) {
			if ( this.wrapper == null ) {
				this.wrapper = ResourceManager.LoadAssetAsync<GameObject>(this.sceneName + "SceneAssets", false);
			}

			// Polls once per frame and stops when an asset appears or the wrapper reports done. A
			// finished load with no asset leaves sceneAssetsPrefab null and both maps empty.
			while ( sceneAssetsPrefab == null ) {
				yield return null;
				sceneAssetsPrefab = this.wrapper.GetAsset<GameObject>();
				if ( this.wrapper.IsDone ) {
					break;
				}
			}
		}

		// Cleared so that a later call starts a fresh load request.
		this.wrapper = null;

		//●ロードされたアセットから使用するデータを抜き出しておく
		ResourceManager.EndMajorTimer();
		ResourceManager.StartMajorTimer("ScenePrefabMap");
		if (sceneAssetsPrefab != null) {
			SceneAssets sceneAssets = sceneAssetsPrefab.GetComponent<SceneAssets>();
			this.createScenePrefabMap(this.scenePrefabMap, sceneAssets.ScenePrefabs, DefaultScenePrefabKeyName);
			this.createScenePrefabMap(this.uiPrefabMap, sceneAssets.UiPrefabs, DefaultUiPrefabKeyName);
		}

		ResourceManager.EndMajorTimer();
		this.HasPreLoaded = true;
		Engine.SetupScene();

		//●初期配置するPrefabをインスタンス
		ResourceManager.StartMajorTimer("AutoInstancePrefab");
		// Scene prefabs are created before UI prefabs, and each creation is followed by a
		// one-frame yield. Order within a map follows Dictionary enumeration.
		foreach (ScenePrefab scenePrefab in this.scenePrefabMap.Values) {
			if (scenePrefab.InstantiatesAuto) {
				EngineBehaviour.InstantiateScenePrefab(scenePrefab.Prefab);
				yield return null;
			}
		}
		foreach (ScenePrefab scenePrefab in this.uiPrefabMap.Values) {
			if (scenePrefab.InstantiatesAuto) {
				EngineBehaviour.InstantiateUiPrefab(scenePrefab.Prefab);
				yield return null;
			}
		}
		ResourceManager.EndMajorTimer();

		this.HasStarted = true;
		//●ここからゲーム本編スタート
	}

	protected virtual void Update() {
		if (!EngineSingleton<Engine>.IsInstanced) {
			return;
		}
		if ( !Engine.HasSetup ) {
			return;
		}
		// The state machine is not ticked until loading and automatic instantiation are complete.
		if (this.HasStarted == false) {
			return;
		}
		if (this.stateMachine != null) {
			this.stateMachine.Tick();
		}
	}

	private void LateUpdate() {
		// Runs after every Update in the frame in which LoadLevel was called.
		if ( this.unloadAssets ) {
			EngineSingleton<UIManager>.Instance.ClearSceneUI();
			System.GC.Collect();
			this.unloadAssets = false;
		}
	}

	protected bool IsBackButtonOn() {
		return InputManager.GetKeyUp(KeyCode.Escape);
	}

	private enum AnnounceState
	{
		None,
		Announce,
	}

	private AnnounceState announceState;
}
