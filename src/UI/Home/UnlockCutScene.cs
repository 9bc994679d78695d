/*
 * Plays the limit-break cut scene for one unit. It hides the main camera and loads each character
 * model in parallel. When all loads finish, it plays a sound and releases the animator, which
 * Start froze at speed 0. It then loads the "LevelLimitUp" panel and waits for its Open sequence.
 * Finally it restores the camera and destroys itself, and OnDestroy removes the loaded character
 * objects. UnlockWindow waits for this object to compare equal to null.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UI.Home
{
	public class UnlockCutScene : MonoBehaviour
	{
		public Transform camRoot;
		public Transform charaRoot;
		public Animator anim;

		const float DIALOG_OZ = -20.0f;
		ulong unitId;
		CharaController[] charaController;

		private void Start()
		{
			// The animator is frozen until the models are loaded.
			anim.speed = 0.0f;
		}
		public void Play(ulong unit_id, int currLevel, int nextLevel)
		{
			StartCoroutine(play(unit_id, currLevel, nextLevel));
		}

		IEnumerator play(ulong unit_id, int currLevel, int nextLevel)
		{
			var mainCamObj = GameObject.FindWithTag("MainCamera");
			if (mainCamObj)
			{
				mainCamObj.SetActive(false);
			}
			unitId = unit_id;
			List<Coroutine> coLoad = new List<Coroutine>();
			// One model name is used here, but the loading below handles any number.
			var names = new string[] {
				ResourceManager.CharacterDatabase.GetCharaModelName(unitId),
			};
			charaController = new CharaController[names.Length];
			for (int k = 0; k < names.Length; ++k)
			{
				// All loads start at once; waiting on each Coroutine in turn ends when the slowest
				// one has finished.
				coLoad.Add(StartCoroutine(loadModel(k, names[k])));
			}
			var len = coLoad.Count;
			for (int i = 0; i < len; ++i)
			{
				yield return coLoad[i];
			}
			HomeScene.PlaySound(SoundId.SE_0170_VeryHappy);
			anim.speed = 1.0f;
			var res = ResourceManager.LoadAssetAsync<GameObject>("LevelLimitUp");
			yield return new WaitUntil(() => res.IsDone);
			var src = res.GetAsset<GameObject>();
			var obj = Instantiate(src, transform, false);
			var unlockLevel = obj.GetComponent<UnlockLevel>();
			yield return unlockLevel.Open(currLevel, nextLevel);
			if (mainCamObj)
			{
				mainCamObj.SetActive(true);
			}
			// Destroying this object triggers OnDestroy, and UnlockWindow sees the cut scene as
			// null.
			Destroy(gameObject, 0);
		}

		IEnumerator loadModel(int k, string name)
		{
			var res = ResourceManager.LoadAssetAsync<GameObject>(name);
			yield return new WaitUntil(() => res.IsDone);
			var src = res.GetAsset<GameObject>();
			// A missing asset leaves its controller slot null, which OnDestroy skips.
			if (src != null)
			{
				var obj = Instantiate(src, charaRoot, false);
				charaController[k] = obj.GetComponent<CharaController>();
				ECharaMotion motion = ECharaMotion.Win;
				charaController[k].LoadModelForMotion(motion);
				// The Win motion is played only once its model data has been loaded.
				yield return new WaitUntil(() => charaController[k].GetModelData(motion) != null);
				charaController[k].PlayMotion(motion);
			}
		}

		private void OnDestroy()
		{
			if (charaController != null)
			{
				for (int k = 0; k < charaController.Length; ++k)
				{
					if (charaController[k] != null)
					{
						Destroy(charaController[k].gameObject, 0);
					}
				}
			}
		}
	}
}
