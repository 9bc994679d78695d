/*
 * Wraps one instantiated character prefab and its Animator, and plays motions by the hashes in the
 * MotionData entries its controller adds. On every enable it replaces the skinned mesh shaders
 * once per instance. If the Animator has no controller, it hides the children, loads a
 * RuntimeAnimatorController named after the Animator's object, then shows them again. A motion
 * with a LookDirection turns the model left or right and saves the earlier rotation, which the
 * next motion restores before it starts. Color flashes run as a coroutine through a
 * UIColoredCharacter added on first use; starting or clearing a flash stops the previous one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UI;
using Random = UnityEngine.Random;

/// <summary>
/// キャラクターを表示するためのクラス.
/// 制御クラスはCharaController.
/// </summary>
public class CharaModel : EngineBehaviour {
	// モーションデータリスト
	List<CharaController.MotionData> motionData = new List<CharaController.MotionData>();

	// モーションの元の向き
	private Quaternion originalRot;

	// 向き戻しフラグ
	private bool returnRotation;

	// フラッシュ再生ルーチン
	private Coroutine flashRoutine;

	// カラーコンポーネント
	private UIColoredCharacter coloredCharacter;

	// 使用するシェーダー
	private static Shader shaderTransparentCutout = null;
	/// <summary>
	/// Set once this instance's renderers have the shader, so later enables skip the swap; the
	/// shader itself is cached in the static field and looked up only once.
	/// </summary>
	private bool shaderSet = false;

	/// <summary>
	/// アニメーターを取得する.
	/// </summary>
	public Animator Animator { get; private set; }

	/// <summary>
	/// 直前の再生が成功したか
	/// </summary>
	public bool IsPlayingSuccessfully { get; private set; }

	/// <summary>
	/// アクティブで再生可能な状態か
	/// </summary>
	public bool IsActiveAndPlaying { get { return gameObject.activeInHierarchy && IsPlayingSuccessfully; } }

	/// <summary>
	/// 現在設定しているモーション
	/// </summary>
	public ECharaMotion CurrentMotion { get; private set; }

	/// <summary>
	/// 特殊モーションの演出が終了したかどうか
	/// </summary>
	public bool IsSpecialTimingDone() {
		// Layer 0 is the only layer checked by the special-timing, done and play-rate queries.
		AnimatorStateInfo assi = GetStateInfo(0);
		// コードで参照しているタグ名を検索する
		if (assi.IsTag("Special") == false) {
			// Only states tagged "Special" in the animator can finish early; any other state
			// reports false.
			return false;
		}

		// 設定による終了条件を確認する.
		var data = GetMotionData(CurrentMotion);

		// SpecialEndTiming is a normalized time. With 0.8 this turns true once 80 percent of the
		// first loop has played, and stays true past 1 on looping states.
		return assi.normalizedTime >= data.SpecialEndTiming;
	}

	/// <summary>
	/// モーションが最後まで再生されたかどうか.
	/// </summary>
	public bool IsMotionDone() {
		// normalizedTime reaches 1 at the end of the first loop and keeps growing on looping
		// states, so a looping motion reports done after one cycle.
		return GetMotionPlayRate() >= 1.0f;
	}

	/// <summary>
	/// 現在のモーションの再生割合を取得する.
	/// </summary>
	public float GetMotionPlayRate() {
		return GetStateInfo(0).normalizedTime;
	}

	/// <summary>
	/// 現在再生中のアニメーションを一時停止する.
	/// </summary>
	public void PauseAnimation() {
		// The current motion is restarted at time 0 and then frozen, so the pose shown is the
		// first frame, not the frame that was playing.
		PlayMotion(CurrentMotion, 0.0f);
		Animator.speed = 0.0f;
	}

	/// <summary>
	/// 起動処理
	/// </summary>
	private void Awake() {
		// The Animator may sit on a child object; if none is found it stays null and the play
		// methods return early.
		Animator = GetComponentInChildren<Animator>();
	}

	/// <summary>
	/// 有効にされた時の処理.
	/// </summary>
	private void OnEnable() {
		// Runs on every enable, so a model enabled before asset bundles were ready is checked
		// again on its next enable.
		StartCoroutine(CheckAnims());
	}

	/// <summary>
	/// アニメーションの設定を確認する.
	/// </summary>
	/// <remarks>
	/// モデルに対してアニメーションの参照がされていない場合に設定する.
	/// アプリ起動時に設定する手間が必要ないので読み込みのタイミングを遅くする形で調整.
	/// </remarks>
	private System.Collections.IEnumerator CheckAnims() {
		if (AssetBundleManager.IsReady == false) {
			// AssetBunlde周りの準備が出来ていない場合は何もしない
			yield break;
		}

		if (shaderSet == false) {
			if (shaderTransparentCutout == null) {
				// 一度だけ取得する
				shaderTransparentCutout = Shader.Find("Unlit/Transparent Cutout");
			}

			// 表示に使用するシェーダーを設定する.
			var renderers = GetComponentsInChildren<SkinnedMeshRenderer>();
			for (int i = 0; i < renderers.Length; ++i) {
				// Reading .material creates a per-renderer material instance, so the shader change
				// does not touch the shared material asset.
				renderers[i].material.shader = shaderTransparentCutout;
			}

			// 1回でいいのでフラグを立てておく
			shaderSet = true;
		}

		// 初回に1回アニメを設定しておく
		if (Animator.runtimeAnimatorController == null) {
			// アニメーターが設定されていない場合は取得する前に、子を非表示にしてUpdateで動かないようにしておく
			for (int i = 0; i < transform.childCount; ++i) {
				// Children are deactivated so nothing animates or renders while the animator
				// controller is loading.
				var child = transform.GetChild(i);
				child.gameObject.SetActive(false);
			}

			// TinyLittleAssetBundleに登録されているアニメーターを設定する.
			string animatorName = Animator.name.Replace("(Clone)", string.Empty);
			ResourceWrapper res = ResourceManager.LoadAssetAsync<RuntimeAnimatorController>(animatorName, false);
			yield return new WaitUntil(() => res.IsDone);

			Animator.runtimeAnimatorController = res.GetAsset<RuntimeAnimatorController>();

			// 非表示にした子を有効化しておく
			for (int i = 0; i < transform.childCount; ++i) {
				var child = transform.GetChild(i);
				child.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// 更新処理
	/// </summary>
	private void Update() {
	}

	/// <summary>
	/// 基本スケールを設定する.
	/// </summary>
	public void SetBaseScale(float scale) {
		// transform.Find with a plain name searches direct children only; if there is no bone_root
		// child, nothing is scaled.
		Transform tranform = transform.Find("bone_root");
		if (tranform != null) {
			// 基本スケールを調整しつつアニメーションによるスケール遷移も出来るようにする.
			tranform.localScale = new Vector3(scale, scale, scale);
		}
	}

	/// <summary>
	/// モーションデータを追加する.
	/// </summary>
	public void AddMotionData(CharaController.MotionData data) {
		// List.Contains compares these class instances by reference, so adding the same entry
		// twice stores it once.
		if (motionData.Contains(data)) {
			return;
		}
		motionData.Add(data);
	}

	/// <summary>
	/// 再生速度を設定する.
	/// </summary>
	public void SetPlaySpeed(float speed) {
		if (Animator == null) {
			return;
		}

		Animator.speed = speed;
	}

	/// <summary>
	/// モーションデータを取得する.
	/// </summary>
	public CharaController.MotionData GetMotionData(ECharaMotion motion) {
		// Returns the first entry for the type, matching the controller's lookup order.
		for (int i = 0; i < motionData.Count; ++i) {
			if (motionData[i].Type == motion) {
				return motionData[i];
			}
		}
		return null;
	}

	/// <summary>
	/// モーションデータリストを取得する.
	/// </summary>
	public List<CharaController.MotionData> GetMotionDataList() {
		return motionData;
	}

	/// <summary>
	/// モーションを再生する.
	/// </summary>
	public void PlayMotion(ECharaMotion motion) {
		// The flag is reset first, so each early return leaves it false.
		IsPlayingSuccessfully = false;

		// モーションがちゃんと登録されているかを確認する.
		CharaController.MotionData data = GetMotionData(motion);
		if (Animator == null || data == null) {
			return;
		}

		// Skips hashes that the current animator controller lacks, including before CheckAnims has
		// assigned a controller.
		if (Animator.HasState(0, data.Hash) == false) {
			return;
		}

		// The previous motion's forced rotation is undone first, so look directions don't stack
		// from one motion to the next.
		RevertMotionLookDir();

		// モーションを再生する.
		Animator.Play(data.Hash);

		// 管理外で再生が終了と開始したパターンに対応するためここで修正しておく
		CurrentMotion = motion;

		// Runs after CurrentMotion is set and saves the rotation that the next play restores.
		UpdateMotionLookDir(CurrentMotion);

		IsPlayingSuccessfully = true;
	}

	/// <summary>
	/// モーションを指定したタイミングから再生する.
	/// </summary>
	public void PlayMotion(ECharaMotion motion, float startTime) {
		// Same checks as the overload above, but the state starts at the normalized startTime on
		// layer 0.
		IsPlayingSuccessfully = false;
		
		// モーションがちゃんと登録されているかを確認する.
		CharaController.MotionData data = GetMotionData(motion);
		if (Animator == null || data == null) {
			return;
		}

		if (Animator.HasState(0, data.Hash) == false) {
			return;
		}

		RevertMotionLookDir();

		// モーションを再生する.
		Animator.Play(data.Hash, 0, startTime);

		// 管理外で再生が終了と開始したパターンに対応するためここで修正しておく
		CurrentMotion = motion;

		UpdateMotionLookDir(CurrentMotion);

		IsPlayingSuccessfully = true;
	}

	/// <summary>
	/// モーションを再生する前に設定を戻す.
	/// </summary>
	private void RevertMotionLookDir() {
		// Acts only after UpdateMotionLookDir has changed the rotation; clearing the flag stops a
		// second call from restoring an old value.
		if (returnRotation == false) {
			return;
		}

		returnRotation = false;

		// 次に備えて値を戻しておく.
		if (SortingLayerSetter.IsUILayer(this.gameObject.layer)) {
			// UI-layer models saved a world rotation and other models a local one, so the restore
			// uses the same space as the save.
			transform.rotation = originalRot;
		} else {
			transform.localEulerAngles = originalRot.eulerAngles;
		}
	}

	/// <summary>
	/// 設定にあわせてモーションの揃えをする.
	/// </summary>
	private void UpdateMotionLookDir(ECharaMotion motion) {
		CharaController.MotionData data = GetMotionData(motion);
		// A null or None direction leaves the rotation alone and does not set returnRotation.
		if (data == null || data.LookDirection == ELookDirection.None) {
			// 設定なし
			return;
		}

		if (SortingLayerSetter.IsUILayer(this.gameObject.layer)) {
			// UIレイヤーの場合はそのまま右か左向きに設定する.
			originalRot = transform.rotation;
			switch (data.LookDirection) {
			case ELookDirection.Left:
				// そのまま左を向かせる
				Quaternion wordRot = transform.rotation;
				// Left on the UI layer sets world Y to 0 and keeps world X and Z, then zeroes the
				// local X and Z while keeping the resulting local Y.
				wordRot.eulerAngles = new Vector3(wordRot.eulerAngles.x, 0, wordRot.eulerAngles.z);
				transform.rotation = wordRot;

				Quaternion localRot = transform.localRotation;
				localRot.eulerAngles = new Vector3(0f, localRot.eulerAngles.y, 0f);
				transform.localRotation = localRot;
				break;
			case ELookDirection.Right:
				// そのまま右を向かせる
				Quaternion wordRot2 = transform.rotation;
				// Right works the same way as Left, but sets world Y to 180.
				wordRot2.eulerAngles = new Vector3(wordRot2.eulerAngles.x, 180, wordRot2.eulerAngles.z);
				transform.rotation = wordRot2;

				Quaternion localRot2 = transform.localRotation;
				localRot2.eulerAngles = new Vector3(0f, localRot2.eulerAngles.y, 0f);
				transform.localRotation = localRot2;
				break;
			}
		} else {
			// Outside the UI layer, facing is measured against the first camera in allCameras that
			// is not Engine.UiCamera.
			var cameras = Camera.allCameras;
			if (cameras == null) {
				return;
			}

			// UIカメラじゃないカメラを一台取ってくる
			Camera targetCamera = null;
			foreach (var cam in cameras) {
				if (cam != Engine.UiCamera) {
					targetCamera = cam;
					break;
				}
			}
			if (targetCamera == null) {
				return;
			}

			// シーンに配置されている概要時に使用するカメラから向きを取る.
			float dot = Vector3.Dot(targetCamera.transform.forward, transform.forward);

			originalRot = transform.localRotation;

			switch (data.LookDirection) {
			case ELookDirection.Left:
				//dot = -1f(逆)
				Vector3 eulersAngle = transform.localEulerAngles;
				// A negative dot means the model faces the camera. For example, camera forward
				// (0,0,1) and model forward (0,0,-1) give dot -1, so Left sets local Y to 180; a
				// positive dot gives 0, and Right does the reverse.
				eulersAngle.y = dot < 0 ? 180 : 0;
				transform.localEulerAngles = eulersAngle;
				break;
			case ELookDirection.Right:
				//dot = -1f(逆)
				Vector3 eulersAngle2 = transform.localEulerAngles;
				eulersAngle2.y = dot < 0 ? 0 : 180;
				transform.localEulerAngles = eulersAngle2;
				break;
			}
		}

		// Reached only when a direction was applied, so the next play knows to restore
		// originalRot.
		returnRotation = true;
	}

	/// <summary>
	/// モーションを再生する.
	/// </summary>
	public void PlayMotion(string anim) {
		// Plays by state name, with no MotionData or HasState check. CurrentMotion and the look
		// direction stay as they were, and success only means an Animator exists.
		IsPlayingSuccessfully = false;

		if (Animator == null)
			return;

		Animator.Play(anim);
		IsPlayingSuccessfully = true;
	}

	/// <summary>
	/// モーションを指定したタイミングから再生する.
	/// </summary>
	public void PlayMotion(string anim, float startTime) {
		IsPlayingSuccessfully = false;

		if (Animator == null) {
			return;
		}

		// startTime is a normalized time on layer 0, as in the enum overload.
		Animator.Play(anim, 0, startTime);
		IsPlayingSuccessfully = true;
	}

	/// <summary>
	/// ステート情報を取得する
	/// </summary>
	public AnimatorStateInfo GetStateInfo(int layer) {
		if (Animator == null) {
			return new AnimatorStateInfo();
		}
		return Animator.GetCurrentAnimatorStateInfo(layer);
	}

	/// <summary>
	/// 現在のクリップ情報を取得する.
	/// </summary>
	public AnimatorClipInfo GetCurrentAnimatorClipInfo() {
		if (Animator != null) {
			var clips = Animator.GetCurrentAnimatorClipInfo(0);
			// Returns the first clip on layer 0, or an empty AnimatorClipInfo when no clip is
			// playing.
			if (0 < clips.Length) {
				return clips[0];
			}
		}
		return new AnimatorClipInfo();
	}

	/// <summary>
	/// 色フラッシュのクリア
	/// </summary>
	public void ClearFlash() {
		if (coloredCharacter == null) {
			return;
		}

		if (flashRoutine != null) {
			StopCoroutine(flashRoutine);
		}

		// Alpha 0 removes the tint; PlayFlash also ends at alpha 0.
		coloredCharacter.SetColor(new Color(0f, 0f, 0f, 0f));
	}

	/// <summary>
	/// 色フラッシュ再生
	/// </summary>
	/// <param name="duration">発光時間</param>
	/// <param name="color">発光色</param>
	public void PlayColorFlash(float duration, Color color) {
		// StartCoroutine can't run on an inactive object, so the flash is skipped rather than
		// deferred.
		if (gameObject.activeInHierarchy == false) {
			return;
		}

		if (coloredCharacter == null) {
			// The color component is added on the first flash and then reused.
			coloredCharacter = gameObject.AddComponent<UIColoredCharacter>();
		}
		
		if (flashRoutine != null) {
			StopCoroutine(flashRoutine);
		}

		// The handle is kept so a new flash or ClearFlash can stop this one partway.
		flashRoutine = StartCoroutine(PlayFlash(duration, color));
	}

	/// <summary>
	/// 色フラッシュ再生
	/// </summary>
	/// <param name="duration">発光時間</param>
	/// <param name="color">発光色</param>
	private System.Collections.IEnumerator PlayFlash(float duration, Color color) {
		if (coloredCharacter.IsReady == false) {
			// SetColor is only called after the component reports ready.
			yield return new WaitUntil(() => coloredCharacter.IsReady);
		}

		// フラッシュ強度
		Color baseColor = new Color(color.r, color.g, color.b, 0f);
		Color targetColor = color;
		// フラッシュにかける時間
		float baseTime = duration / 2f;

		// この時間で光る.
		float timer = 0f;
		// Each half lasts duration/2 of Engine.GameDeltaTime time; duration 0.4 fades in over 0.2
		// and out over 0.2. Lerping from the last result by timer/baseTime eases the change toward
		// the target.
		while (timer <= baseTime) {
			baseColor = Color.Lerp(baseColor, targetColor, timer / baseTime);
			coloredCharacter.SetColor(baseColor);

			timer += Engine.GameDeltaTime;

			yield return null;
		}

		// この時間で消える
		timer = 0f;
		targetColor = new Color(color.r, color.g, color.b, 0f);
		while (timer <= baseTime) {
			baseColor = Color.Lerp(baseColor, targetColor, timer / baseTime);
			coloredCharacter.SetColor(baseColor);

			timer += Engine.GameDeltaTime;

			yield return null;
		}

		// Sets the fully transparent color in case the last lerp step stopped short of it.
		coloredCharacter.SetColor(targetColor);

		yield return null;
	}
}
