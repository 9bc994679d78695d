/*
 * Forwards integer animation events to the cut scene and treasure-box window components found on
 * the configured objects. For each of the three types, Start caches the component on the last
 * object in objs that has one. OnEvent then passes the same number to every cached component.
 */
using UnityEngine;

namespace UI.Home {
	/// <summary>
	/// ホーム画面で使用するアニメーションで呼び出されるイベント処理.
	/// </summary>
	public class AnimEvents : MonoBehaviour {
		// イベントを受け取るクラスのリスト
		public GameObject[] objs;

		// ガチャ演出のキャッシュ
		GachaCutScene gachaCutScene;
		OpCutScene opCutScene;
		TreasureBoxOpenWindow treasureBoxOpenWindnow;

		private void Start() {
			// A later object with the same component type replaces the earlier match.
			for (int i = 0; i < objs.Length; ++i) {
				GachaCutScene gacha = objs[i].GetComponent<GachaCutScene>();
				if (gacha != null) {
					// 取得できていれば取得しておく.
					gachaCutScene = gacha;
				}

				OpCutScene op = objs[i].GetComponent<OpCutScene>();
				if (op != null) {
					// 取得できていれば取得しておく.
					opCutScene = op;
				}

				TreasureBoxOpenWindow veasure = objs[i].GetComponent<TreasureBoxOpenWindow>();
				if (veasure != null) {
					// 取得できていれば取得しておく.
					treasureBoxOpenWindnow = veasure;
				}
			}
		}

		/// <summary>
		/// 受け取るイベント.
		/// </summary>
		public void OnEvent(int n) {
			// Events that arrive before Start has run find no cached components and are dropped.
			if (gachaCutScene != null) {
				// ガチャイベント
				gachaCutScene.OnAnimEvent(n);
			}

			if (opCutScene != null) {
				opCutScene.OnAnimEvent(n);
			}

			if (treasureBoxOpenWindnow != null) {
				treasureBoxOpenWindnow.OnAnimEvent(n);
			}
		}
	}
}
