/*
 * Loads character models on demand for each motion and sends playback, speed, visibility and flash
 * requests to whichever model is current. Each MotionData entry names a model suffix.
 * LoadModelData appends that suffix to DefaultModelName, loads the prefab asynchronously,
 * instantiates it under this object and gives the model the motions that use it. modelList maps a
 * suffix to its CharaModel; a null value marks a load that is running, or one queued while the
 * object was inactive, which OnEnable restarts. PlayMotion starts a coroutine that waits for the
 * model, swaps it in as currentModel and copies its success flag.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// キャラクター制御クラス.
/// モデルは必要なタイミングで読み込みます.
/// </summary>
public class CharaController : EngineBehaviour {
	// モーションのデータ
	[System.Serializable]
	public class MotionData {
		// 種類
		public ECharaMotion Type;
		// 通知で使用するモーション名
		public string MotionName;
		// 再生するモデル名
		public string PlayModelName;
		// カットインで使用するオフセット
		public Vector3 CutinOffset;
		// レタッチ用の向きを強制して保存
		public ELookDirection LookDirection;
		// 特殊モーションの演出開始再生割合
		public float SpecialEndTiming;
		// バトル演出時にスタンディングを表示するか
		public bool ShowsStand = true;

		// ハッシュ
		public int Hash { get; set; }
	}

	// 制御クラス共通データ
	[System.Serializable]
	public class ControllerInfo {
		// デフォルトのモデル名
		public string DefaultModelName = null;

		// キャラモデルの基本スケール
		public float BaseScale = 1.0f;

		// ブーストで表示するテクスチャ名
		public Texture RushTexture = null;

		// マンション表示時のオフセット
		public Vector3 MansionOffset;

		// モーションリスト
		public MotionData[] MotionData = new MotionData[] {
			new MotionData() { Type = ECharaMotion.Wait, MotionName = "wait" },
			new MotionData() { Type = ECharaMotion.BattleWait, MotionName = "wait" },
			new MotionData() { Type = ECharaMotion.Walk, MotionName = "walk" },
			new MotionData() { Type = ECharaMotion.Happy, MotionName = "happy" },
			new MotionData() { Type = ECharaMotion.Sad, MotionName = "sad" },
			new MotionData() { Type = ECharaMotion.Unique, MotionName = "unique" },
			new MotionData() { Type = ECharaMotion.Unique2, MotionName = "unique2" },
			new MotionData() { Type = ECharaMotion.Charge, MotionName = "charge" },
			new MotionData() { Type = ECharaMotion.Atk, MotionName = "atk" },
			new MotionData() { Type = ECharaMotion.Hit, MotionName = "hit" },
			new MotionData() { Type = ECharaMotion.Win, MotionName = "win" },
			new MotionData() { Type = ECharaMotion.Lose, MotionName = "lose" },
			new MotionData() { Type = ECharaMotion.Skill, MotionName = "skill" },
			new MotionData() { Type = ECharaMotion.Rush, MotionName = "atk" }
		};
	}
	// インスペクタで設定する情報
	public ControllerInfo Info = new ControllerInfo();

	// 現在のモデル
	private CharaModel currentModel = null;

	// モデルのリスト
	private Dictionary<string, CharaModel> modelList = new Dictionary<string, CharaModel>();

	/// <summary>
	/// 制御クラスが有効かどうか.
	/// </summary>
	public bool IsValid { get { return string.IsNullOrEmpty(Info.DefaultModelName) == false; } }

	// 現在のモーション
	public ECharaMotion CurrentMotion {
		// With no model loaded yet, callers see Wait rather than a missing value.
		get { return (currentModel != null) ? currentModel.CurrentMotion : ECharaMotion.Wait; }
	}

	// 表示状態かどうか
	public bool IsVisible { get; private set; }

	/// <summary>
	/// 表示状態を設定.
	/// </summary>
	public void SetVisible(bool set) {
		// The flag is kept even when no model exists, so a model loaded later starts with this
		// visibility; LoadModelData and PlayMotionAfterLoad both read IsVisible.
		IsVisible = set;
		
		if (currentModel != null) {
			currentModel.gameObject.SetActive(IsVisible);
		}

		if (IsVisible == false) {
			// Hiding clears the success flag, so IsActiveAndPlaying reads false until the next
			// successful PlayMotion; showing again does not restore it.
			IsPlayingSuccessfully = false;
		}
	}

	/// <summary>
	/// 現在再生中のアニメーションを一時停止する.
	/// </summary>
	public void PauseAnimation() {
		// Does nothing until the first model has finished loading.
		if (currentModel != null) {
			currentModel.PauseAnimation();
		}
	}

	/// <summary>
	/// コントローラが有効化されたパターンに対処.
	/// </summary>
	public void OnEnable() {
		// モデルのリストに載っているけど未設定なら再読み込み
		List<string> removeList = new List<string>();
		// Null entries are suffixes queued by LoadModelForMotion while inactive, or loads whose
		// coroutine stopped when the object was disabled. They are collected first because a
		// Dictionary can't be changed while its keys are enumerated.
		foreach (var key in modelList.Keys) {
			if (modelList[key] == null) {
				removeList.Add(key);
			}
		}
		for (int i = 0; i < removeList.Count; ++i) {
			// The key is removed before the restart because LoadModelData adds it again with
			// Dictionary.Add, which throws on a duplicate key.
			modelList.Remove(removeList[i]);
			StartCoroutine("LoadModelData", removeList[i]);
		}
	}

	// 再生速度
	public float PlaySpeed { get; private set; }

	// 基本スケール適用をスキップするか
	public bool DisableBaseScale { get; private set; }

	/// <summary>
	/// コントローラサイズの自動設定を無効にする.
	/// </summary>
	public void SetBaseScaleDisable(bool set) {
		// Only LoadModelData reads this flag, so it must be set before a model loads; models that
		// are already loaded keep their scale.
		DisableBaseScale = set;
	}

	// 直前の再生が成功したか
	public bool IsPlayingSuccessfully { get; private set; }

	// 再生可能な状態か
	public bool IsActiveAndPlaying { get { return gameObject.activeInHierarchy && IsPlayingSuccessfully; } }

	/// <summary>
	/// 起動処理.
	/// </summary>
	private void Awake() {
		// Defaults are stored here so that the first model loaded gets speed 1 and becomes
		// visible.
		PlaySpeed = 1.0f;
		IsVisible = true;

		// モーションのハッシュを作っておく
		for (int i = 0; i < Info.MotionData.Length; ++i) {
			// Hashes come from MotionName, so Rush with "atk" shares Atk's hash, and BattleWait
			// shares Wait's; all of them play the same animator state. CharaModel uses these
			// hashes for HasState and Play.
			Info.MotionData[i].Hash = Animator.StringToHash(Info.MotionData[i].MotionName);
		}
	}

	/// <summary>
	/// モーションに対応するモデルを即座に読み込む.
	/// 読み込み完了を保証するものではありません.
	/// </summary>
	public void LoadModelForMotion(ECharaMotion motion) {
		MotionData data = GetMotionData(motion);
		if (data == null) {
			return;
		}

		// A key with a null value means a load is running or queued, so this check also prevents
		// duplicate loads.
		if (modelList.ContainsKey(data.PlayModelName)) {
			return;
		}

		if (gameObject.activeInHierarchy == false) {
			// Coroutines can't start on an inactive object, so the suffix is recorded with a null
			// model and OnEnable starts the load later.
			modelList.Add(data.PlayModelName, null);
			return;
		}

		StartCoroutine("LoadModelData", data.PlayModelName);
	}

	/// <summary>
	/// モデルを読み込む
	/// </summary>
	private IEnumerator LoadModelData(string modelName) {
		// The key goes in first with a null model so other callers see the load as pending. It is
		// removed on each failure path so a later call can retry.
		modelList.Add(modelName, null);

		// Example: default "chara01" with PlayModelName "_battle" loads "chara01_battle"; a null
		// or empty suffix loads the default model itself.
		string targetModel = Info.DefaultModelName + modelName;
		// Empty only when both DefaultModelName and the suffix are null or empty.
		if (string.IsNullOrEmpty(targetModel)) {
			modelList.Remove(modelName);
			yield break;
		}

		ResourceWrapper rap = ResourceManager.LoadAssetAsync<GameObject>(targetModel, false);

		// The wait ends when the load finishes or when the wrapper stops being valid; the null
		// check below handles the case where no asset came back.
		yield return new WaitWhile(() => { return rap.IsValid && rap.IsDone == false;});

		// キャラモデルを設定する
		GameObject assetModel = rap.GetAsset<GameObject>();

		if (assetModel == null) {
			modelList.Remove(modelName);
			yield break;
		}

		// The instance is parented under this controller, so enabling or disabling the controller
		// also affects the model.
		var tempModelData = InstantiatePrefab(assetModel, gameObject, false);
		modelList[modelName] = tempModelData.AddComponent<CharaModel>();

		// A scale of exactly 1 is skipped because it would change nothing.
		if (Info.BaseScale != 1.0f && DisableBaseScale == false) {
			modelList[modelName].SetBaseScale(Info.BaseScale);
		}

		// レイヤーを変更しておく
		tempModelData.layer = gameObject.layer;
		// Every transform found gets the controller's layer, which CharaModel later tests to
		// choose between UI and camera-relative facing.
		var children = tempModelData.GetComponentsInChildren<Transform>();
		for (int i = 0; i < children.Length; ++i) {
			children[i].gameObject.layer = gameObject.layer;
		}

		// モーションを設定しておく
		for (int i = 0; i < Info.MotionData.Length; ++i) {
			// Only motions whose PlayModelName matches this suffix are given to the model, so each
			// CharaModel can play only its own motions.
			if (Info.MotionData[i].PlayModelName == modelName) {
				modelList[modelName].AddMotionData(Info.MotionData[i]);
			}
		}

		// The first model to finish loading becomes current and takes the stored speed and
		// visibility. Models that finish later stay hidden until PlayMotionAfterLoad swaps them
		// in.
		if (currentModel == null) {
			currentModel = modelList[modelName];
			currentModel.SetPlaySpeed(PlaySpeed);
			currentModel.gameObject.SetActive(IsVisible);
		}
		else {
			tempModelData.SetActive(false);
		}
	}

	/// <summary>
	/// モーションに対応するモデルが読み込み済みかどうか.
	/// </summary>
	public bool IsModelLoaded(ECharaMotion motion) {
		MotionData data = GetMotionData(motion);
		if (data == null) {
			// An unknown motion counts as loaded, so a wait on this returns at once; PlayMotion
			// does nothing for such a motion.
			return true;
		}

		CharaModel model;
		if (modelList.TryGetValue(data.PlayModelName, out model) == false) {
			return false;
		}
		// The key exists but its load has not finished yet.
		if (model == null) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// モデルデータを取得する.
	/// </summary>
	public CharaModel GetModelData(ECharaMotion motion) {
		MotionData data = GetMotionData(motion);
		if (data == null) {
			return null;
		}

		CharaModel model = null;
		// Returns null both for a suffix that was never requested and for one whose load is still
		// pending.
		modelList.TryGetValue(data.PlayModelName, out model);

		return model;
	}

	/// <summary>
	/// モーションデータを取得する.
	/// </summary>
	public MotionData GetMotionData(ECharaMotion motion) {
		// Array.Find returns the first entry with the type, so if Info lists a type twice, the
		// later entry is never used here.
		return System.Array.Find(Info.MotionData, c => c.Type == motion);
	}

	/// <summary>
	/// モーションデータを持っているかどうか
	/// </summary>
	/// <param name="motion"></param>
	/// <returns></returns>
	public bool HasMotion(ECharaMotion motion) {
		return GetMotionData(motion) != null;
	}

	/// <summary>
	/// 再生速度を設定する.
	/// </summary>
	public void SetPlaySpeed(float speed) {
		// The speed is stored so that models swapped in later also receive it.
		PlaySpeed = speed;

		if (currentModel != null) {
			currentModel.SetPlaySpeed(PlaySpeed);
		}
	}

	/// <summary>
	/// モーションを再生する.
	/// モデルが読み込まれていない場合は自動的に読み込みが待機する.
	/// </summary>
	public void PlayMotion(ECharaMotion motion) {
		// The flag is cleared at once because the play itself may happen frames later, after the
		// model has loaded.
		IsPlayingSuccessfully = false;

		StartCoroutine(PlayMotionAfterLoad(motion, 0.0f));
	}

	/// <summary>
	/// モーションを指定したタイミングから再生する.
	/// モデルが読み込まれていない場合は自動的に読み込みが待機する.
	/// </summary>
	public void PlayMotion(ECharaMotion motion, float startTime) {
		// startTime is the normalized time passed on to Animator.Play; for example, 0.5 starts
		// halfway through the state.
		IsPlayingSuccessfully = false;

		StartCoroutine(PlayMotionAfterLoad(motion, startTime));
	}

	/// <summary>
	/// モデルが読み込まれた後にモーションを再生
	/// </summary>
	private IEnumerator PlayMotionAfterLoad(ECharaMotion motion, float startTime) {
		// モデルが読み込まれているかを確認する
		MotionData data = System.Array.Find(Info.MotionData, c => c.Type == motion);
		// A motion missing from Info can't name a model, so nothing is loaded or played.
		if (data == null) {
			// モーションデータがない場合は何もしない.
			yield break;
		}

		CharaModel model = GetModelData(motion);
		if (model == null) {
			LoadModelForMotion(motion);

			// Polls every frame until LoadModelData stores the instantiated model under this
			// motion's suffix.
			yield return new WaitWhile(() => { return GetModelData(motion) == null; });
			
			model = GetModelData(motion);
		}

		// 現在のモデルとは違うものだった場合は、
		// 現在のモデルをOFF.
		if (model != currentModel) {
			// The outgoing model's flash is cleared before it is hidden, so it does not keep a
			// tint when it is shown again. The incoming model then takes the stored visibility and
			// speed.
			currentModel.ClearFlash();
			currentModel.gameObject.SetActive(false);
			model.gameObject.SetActive(IsVisible);

			model.SetPlaySpeed(PlaySpeed);

			currentModel = model;
		}
		model.gameObject.SetActive(IsVisible);

		// モーションを適用する.
		model.PlayMotion(motion, startTime);

		// 再生結果
		IsPlayingSuccessfully = model.IsPlayingSuccessfully;
	}

	/// <summary>
	/// 特殊モーションの演出が終了したかどうか
	/// </summary>
	public bool IsSpecialTimingDone() {
		// Without a model, the answer is "not done", the same as an untagged state.
		if (currentModel == null) {
			return false;
		}
		return currentModel.IsSpecialTimingDone();
	}

	/// <summary>
	/// モーションが終了したかどうか.
	/// </summary>
	public bool IsMotionDone() {
		if (currentModel == null) {
			return false;
		}
		return currentModel.IsMotionDone();
	}

	/// <summary>
	/// 現在のモーションの再生割合を取得する.
	/// </summary>
	public float GetMotionPlayRate() {
		if (currentModel == null) {
			return 0.0f;
		}
		return currentModel.GetMotionPlayRate();
	}

	/// <summary>
	/// ステート情報を取得する
	/// </summary>
	public AnimatorStateInfo GetStateInfo(int layer) {
		if (currentModel == null) {
			// A default AnimatorStateInfo has normalizedTime 0, so callers see a motion that has
			// not started.
			return new AnimatorStateInfo();
		}
		return currentModel.GetStateInfo(layer);
	}

	/// <summary>
	/// 現在のクリップ情報を取得する.
	/// </summary>
	public AnimatorClipInfo GetCurrentAnimatorClipInfo() {
		if (currentModel != null) {
			return currentModel.GetCurrentAnimatorClipInfo();
		}
		return new AnimatorClipInfo();
	}

	/// <summary>
	/// 色フラッシュ再生
	/// </summary>
	/// <param name="duration"></param>
	/// <param name="color"></param>
	public void PlayColorFlash(float duration, Color color) {
		if (currentModel == null) {
			return;
		}

		// Flash requests made before any model exists are dropped, not queued.
		currentModel.PlayColorFlash(duration, color);
	}
	
	/// <summary>
	/// Animatorを取得する.
	/// </summary>
	/// <returns></returns>
	public Animator GetAnimator() {
		if (currentModel == null) {
			return null;
		}

		// Returns null until the first model has finished loading.
		return currentModel.Animator;
	}
}
