/*
 * Confirmation window for raising a unit's max level in exchange for coins. Start wires the
 * buttons by name, moves the window forward on z and plays its open animation; readyStatus goes
 * from 0 to 1 to 2. Setup may be called earlier: it waits for status 1, then fills the level
 * texts, the coin cost and the unit icon. OK closes with 1: the coin check and server call run,
 * and on success the local max level is raised and the cut scene is played. Cancel, a server
 * failure or too few coins gives -1. Result is set and the window is destroyed.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Home
{
	public class UnlockWindow : PageBase
	{
		enum ButtonId
		{
			OK, Cancel
		}
		string[] buttonNames = new string[] {
			"OKButton",
			"CancelButton"
		};

		ulong unitId;
		UnitInfo unitInfo;
		int currMaxLevel;
		int nextMaxLevel;
		int nextCoin;

		public Transform iconRoot;
		public TextMeshProUGUI[] levelText;
		public Text coinText;
		public Animator anim;

		/// <summary>
		/// Status 0 means Start has not run, 1 means the open animation is playing, and 2 means
		/// buttons are accepted.
		/// </summary>
		int readyStatus = 0; //0:待機中, 1:開始開始直後, 2:動作可能状態
		bool isClosing = false;
		Transform baseRoot;
		UnlockCutScene unlockCutScene;

		const float DIALOG_OZ = -20.0f;
		IEnumerator coClose = null;

		public bool IsCutScene
		{
			get; private set;
		}
		/// <summary>Result values: Wait until closed, then 1 (unlocked) or -1.</summary>
		public static class ResultType
		{
			/// <summary>
			/// Result stays at Wait (0) until close stores 1 or -1.
			/// </summary>
			public const int Wait = 0;
		}
		public int Result
		{
			get;
			private set;
		}
		private IEnumerator Start()
		{
			var btn = GetComponentsInChildren<Button>();
			for (int i = 0; i < btn.Length; ++i)
			{
				if (btn[i] != null)
				{
					// Buttons are matched by GameObject name against buttonNames, so a renamed
					// button gets no listener.
					var id = (ButtonId)GetButtonId(buttonNames, btn[i].name);
					if (id >= 0)
					{
						// id is declared inside the loop, so each lambda captures its own button's
						// value.
						btn[i].onClick.AddListener(() =>
						{
							onClicked(id); return;
						});
					}
				}
			}
			var pos = transform.position;
			pos.z += DIALOG_OZ;
			transform.position = pos;
			readyStatus = 1;
			yield return open();
			readyStatus = 2;
		}
		public void Setup(ulong unit_id, Transform root)
		{
			baseRoot = root;
			unitId = unit_id;
			StartCoroutine(setup(unitId));
		}
		IEnumerator setup(ulong unit_id)
		{
			// Waits until Start has begun, so Setup may be called right after the window is
			// instantiated.
			yield return new WaitUntil(() => readyStatus > 0);
			var data = ResourceManager.CharacterDatabase;
			unitInfo = data.GetUnitData(unit_id);
			currMaxLevel = unitInfo.variant.MaxLevel;
			nextMaxLevel = data.GetCharacterNextMaxLevel(unitInfo.variant.MaxLevel);


			levelText[0].text = currMaxLevel.ToString();
			levelText[1].text = nextMaxLevel.ToString();

			// The coin cost is taken from the experience data at the current max level.
			var exp = data.GetCharacterExpDataByLevel(unitInfo.variant.MaxLevel);
			nextCoin = (int)(exp.Coin);
			coinText.text = nextCoin.ToString();

			var src = HomeScene.Instance.GetCharacterIconObj("CharacterIconS");
			var obj = Instantiate(src, iconRoot, false);
			var icon = obj.GetComponent<CharacterIcon>();
			yield return icon.Setup(unit_id);
			icon.ActivateLevelText(false);
		}
		void OnEnable()
		{
			// A close coroutine stored in coClose, which is stopped when the object is disabled,
			// resumes here after it is re-enabled.
			if (coClose!=null)
			{
				StartCoroutine(coClose);
			}
		}
		void onClicked(ButtonId id)
		{
			// Clicks are ignored until the open animation is done and while a close is running.
			if (readyStatus < 2 || coClose != null || isClosing)
			{
				return;
			}
			switch (id)
			{
				case ButtonId.OK:
					HomeScene.PlaySound(SoundId.SE_0010_OK);
					coClose = close(1);
					StartCoroutine(coClose);
					break;
				case ButtonId.Cancel:
					HomeScene.PlaySound(SoundId.SE_0030_Cancel);
					StartCoroutine(close(-1));
					break;
			}
		}
		public void OnClickedBack()
		{
			onClicked(ButtonId.Cancel);
		}

		IEnumerator open()
		{
			HomeScene.PlaySound(SoundId.SE_0050_Open);
			anim.Play("IN");
			while (true)
			{
				yield return null;
				var state = anim.GetCurrentAnimatorStateInfo(0);
				// The window counts as open at 80% of the IN clip, so buttons respond before the
				// clip ends.
				if (state.normalizedTime >= 0.8f)
				{
					break;
				}
			}
		}

		IEnumerator close(int result)
		{
			isClosing = true;
			HomeScene.PlaySound(SoundId.SE_0060_Close);
			anim.Play("OUT");
			yield return null;
			yield return new WaitUntil(() => anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f);
			if (result > 0)
			{
				// Coins are checked on the client before the server is asked.
				if (ResourceManager.PlayerData.Coins >= nextCoin)
				{
					//上限解放
					bool success = false;
					// A coroutine cannot return a value, so the result comes back through the
					// callback into success.
					yield return unlockMaxLevel((ret) => { success = ret; });
					if (success)
					{
						// The local max level changes only after the server accepted the unlock.
						unitInfo.variant.MaxLevel = nextMaxLevel;
						AppClient.SaveSettings();

						// ホームUIを消して演出へ行く
						var frameAnimName = HomeScene.Instance.LastFrameAnimName;
						HomeScene.Instance.PlayAnimOut();
						HomeScene.TransitionCtl.Out(true);

						var res = ResourceManager.LoadAssetAsync<GameObject>("LimitBreakCutScene");
						yield return new WaitUntil(() => res.IsDone);
						var src = res.GetAsset<GameObject>();
						var obj = Instantiate(src, null, false);
						unlockCutScene = obj.GetComponent<UnlockCutScene>();
						// Waits for the transition out to finish before playing the cut scene.
						yield return new WaitUntil(() => !HomeScene.TransitionCtl.IsOut);

						unlockCutScene.Play(unitId, currMaxLevel, nextMaxLevel);
						yield return new WaitUntil(() => !HomeScene.TransitionCtl.IsOut);

						// UIから見た目上のキャラ表示だけを消す
						if (baseRoot != null)
						{
							// A zero scale hides the character shown behind the UI without
							// deactivating it.
							baseRoot.localScale = Vector3.zero;
						}
						HomeScene.TransitionCtl.Reset(withColor: true);

						// 演出完了待ち
						yield return new WaitUntil(() => unlockCutScene == null);

						// Jumps the OUT clip to its end so the window stays hidden while the home
						// UI animates back in.
						anim.Play("OUT", 0, 1.0f);
						HomeScene.Instance.PlayAnim("CharacterSelectOUT", 1.0f);
						HomeScene.Instance.PlayAnimIn(frameAnimName);

						if (baseRoot != null)
						{
							baseRoot.localScale = Vector3.one;
						}
					}
					else
					{
						// A failed server call is reported as a cancel.
						result = -1;
					}
				}
				else
				{
					var msg = ResourceManager.TextDatabase.GetCommonText("GachaLessCoins");
					var info = new DialogInfo(msg, 1);
					AppClient.Instance.OpenDialog(info, DIALOG_OZ, false);
					yield return new WaitUntil(() => !AppClient.Instance.IsDialogActive);
					result = -1;
				}
			}
			// Result is set before the destroy, so callers polling it see 1 or -1.
			Result = result;
			Destroy(gameObject);
		}
		IEnumerator unlockMaxLevel(System.Action<bool> callback)
		{
			var webApi = WebApiManager.StartApiUnitLevel(unitInfo.Id);
			yield return new WaitUntil(() => webApi.IsDone);
			if (webApi.StatusCode != WebApiStatus.OK)
			{
				callback(false);
				yield break;
			}
			callback(true);
			yield break;
		}
	}
}
