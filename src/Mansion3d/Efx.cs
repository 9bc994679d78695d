/*
 * Wraps a single particle effect instance. Play clones one entry of the prefab array and keeps
 * both the clone and the first ParticleSystem found on it or its children. The state queries read
 * that ParticleSystem, while the transform setters and Destroy act on the clone. Before any Play
 * or after Destroy, the effect reports not alive, not playing and not paused, but stopped.
 */
using UnityEngine;

namespace Mansion3d
{
	/// <summary>パーティクルエフェクトクラス</summary>
	public class Efx
	{
		/// <summary>プレハブ一覧</summary>
		public GameObject[] prefabs = null;

		public GameObject obj = null;

		public ParticleSystem efx = null;

		/// <summary>コンストラクタ</summary>
		public Efx (GameObject[] prefabs) {
			this.prefabs = prefabs;
		}

		/// <summary>空の判定</summary>
		public bool IsEmpty
		{
			get { return efx == null; }
		}

		/// <summary>生存中の判定</summary>
		public bool IsAlive
		{
			get { return efx != null ? efx.IsAlive() : false; }
		}

		/// <summary>再生中の判定</summary>
		public bool IsPlaying
		{
			get { return efx != null ? efx.isPlaying : false; }
		}

		/// <summary>ポーズ中の判定</summary>
		public bool IsPaused
		{
			get { return efx != null ? efx.isPaused : false; }
		}
		
		/// <summary>停止中の判定</summary>
		public bool IsStopped
		{
			// Unlike the other queries, this one answers true when no effect exists.
			get { return efx != null ? efx.isStopped : true; }
		}

		/// <summary>再生</summary>
		public void Play(int id, Transform parent = null) {
			if (prefabs != null) {
				// Passing false for worldPositionStays applies the prefab's local position,
				// rotation and scale relative to parent, so the effect starts at the parent's
				// origin; with a null parent it sits at the scene root.
				obj = Object.Instantiate(prefabs[id], parent, /*worldPositionStays:*/ false);
				// GetComponentInChildren checks obj itself before its children, so the system may
				// sit on the root or on any child.
				efx = obj.GetComponentInChildren<ParticleSystem>();
				efx.Play();
			}
		}

		/// <summary>停止</summary>
		public void Stop () {
			if (efx != null) {
				// With withChildren false only the found system stops; nested systems keep
				// emitting.
				efx.Stop(/*withChildren:*/ false);
			}
		}

		/// <summary>親設定</summary>
		public void SetParent (Transform parent, bool worldPositionStays = true) {
			if (obj != null) {
				obj.transform.SetParent(parent, worldPositionStays);
			}
		}

		/// <summary>オフセット設定</summary>
		public void SetPosition (Vector3 ofs) {
			if (obj != null) {
				// The offset is local, so it is measured from the parent given to Play or
				// SetParent.
				obj.transform.localPosition = ofs;
			}
		}

		/// <summary>スケール設定</summary>
		public void SetScale (Vector3 sca) {
			if (obj != null) {
				obj.transform.localScale = sca;
			}
		}

		/// <summary>回転設定</summary>
		public void SetRotation (Quaternion quat) {
			if (obj != null) {
				obj.transform.localRotation = quat;
			}
		}

		/// <summary>ポーズ</summary>
		public void Pause () {
			if (IsPlaying) {
				// Pause includes nested systems, unlike Stop, and is skipped unless playing, so a
				// stopped effect never enters the paused state.
				efx.Pause(/*withChildren:*/ true);
			}
		}

		/// <summary>ポーズ状態から再生状態に戻す</summary>
		public void Resume () {
			if (IsPaused) {
				// Play on a paused system continues from where it paused rather than restarting.
				efx.Play();
			}
		}

		/// <summary>破棄</summary>
		public void Destroy () {
			if (obj != null) {
				Object.Destroy(obj, 0f);
				obj = null;
			}
			// efx is cleared even when obj was already null, so IsEmpty reads true afterwards;
			// Object.Destroy with delay 0 removes the clone at the end of the frame.
			efx = null;
		}
	}
}
