/*
 * Shows and hides tutorial highlight effects over UI targets. Each index shares its entries in
 * objs and anims: 0 is the room effect, 1 the back button, and 2 both battle buttons. Activating
 * plays a sound, moves the effect to its target and plays "in". Deactivating plays "out" and hides
 * the object after that clip ends. IsActive is true while any effect object is active.
 */
using System.Collections;
using UnityEngine;

using Mansion3d;

namespace UI.Home
{
	public class UITutorialFx : MonoBehaviour
	{
		public GameObject[] objs;
		public Animator[] anims;

		private void Start()
		{
			// Every effect starts hidden.
			foreach (var x in objs)
			{
				x.SetActive(false);
			}
		}

		/// <summary>
		/// チュートリアル演出表示中かどうか
		/// </summary>
		public bool IsActive
		{
			get
			{
				foreach (var x in objs)
				{
					if (x.activeSelf)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// チュートリアル演出(ガチャ部屋表示)
		/// </summary>
		public void ActivateRoom(bool active)
		{
			// If there is no mansion scene, or room 101 is not found, the effect is placed at the
			// world origin.
			var pos = Vector3.zero;
			if (MansionScene.Instance != null)
			{
				var room = MansionScene.Instance.FindRoom(101);
				if (room)
				{
					var cam = MansionScene.Instance.cam3d;
					var p = room.trs[2].position;
					// The target is a room anchor (trs[2]) raised by half the camera's DELTA_Y
					// minus 0.175. It is projected to the screen with the 3D camera, then mapped
					// back onto this canvas's plane through the canvas's own camera.
					p.y += cam.DELTA_Y / 2 - 0.175f;
					var scre = cam.camera.WorldToScreenPoint(p);
					var cvs = GetComponent<Canvas>();
					var rect = cvs.GetComponent<RectTransform>();
					RectTransformUtility.ScreenPointToWorldPointInRectangle(rect, scre, cvs.worldCamera, out pos);
				}
			}
			activate(0, active, pos);
		}

		/// <summary>
		/// チュートリアル演出(戻るボタン表示)
		/// </summary>
		public void ActivateBackButton(bool active)
		{
			activate(1, active, HomeScene.Instance.uiFooter.backButton.transform.position);
		}

		/// <summary>
		/// チュートリアル演出(戦闘ボタン表示)
		/// </summary>
		public void ActivateBattleButton(bool active)
		{
			activate(2, active, HomeScene.Instance.uiFooter.battleButton.transform.position);
		}

		/// <summary>
		/// チュートリアル演出(戦闘開始ボタン表示)
		/// </summary>
		public void ActivateBattleStartButton(bool active)
		{
			// Uses slot 2, the same effect as the battle button, so only one of the two can be
			// shown at a time.
			activate(2, active, HomeScene.Instance.uiFooter.battleStartButton.transform.position);
		}

		void activate(int id, bool active, Vector3 pos)
		{
			StartCoroutine(_activate(id, active, pos));
		}

		IEnumerator _activate(int id, bool active, Vector3 pos)
		{
			if (active)
			{
				HomeScene.PlaySound(SoundId.SE_1290_Attention);
				objs[id].SetActive(active);
				objs[id].transform.position = pos;
				anims[id].Play("in");
				// The position is written again one frame later, after the Animator's first update
				// of "in".
				yield return null;
				objs[id].transform.position = pos;
			}
			else
			{
				anims[id].Play("out");
				// A frame passes before polling, so the state info reflects "out" and not the
				// earlier clip.
				yield return null;
				yield return new WaitUntil(() => anims[id].GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f);
				objs[id].SetActive(false);
			}
		}
	}
}
