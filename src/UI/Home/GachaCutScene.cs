/*
 * Plays the gacha reveal cut scene for the drawn units, one unit after another. Start hides the
 * main camera, caches the animators and freezes them, then hides root; Setup runs the setup
 * coroutine, which shows root and, for each unit, sets the rarity background, loads the model and
 * waits for the camera animation to end or for a tap. Animation events or a tap start changeAnim,
 * which switches the model to its attack motion, and dispGetInfo, which shows the get panel and
 * the keep-or-retry dialogs in the tutorial. Between units the models and the panel are destroyed
 * and the animators rewound. After the last unit the home UI returns, a results screen appears for
 * ten-draws, and the object destroys itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Home
{
	public class GachaCutScene : MonoBehaviour
	{
		public Transform root;
		public Transform camRoot;
		public Transform charaRoot;

		
		public Renderer bgRenderer;
		/// <summary>
		/// Indexed by the unit's rarity cast to int, so it needs one entry for every rarity value.
		/// </summary>
		public Texture[] bgTexture;

		/// <summary>
		/// The unit currently being revealed; loadModel and dispGetInfo both read it, so setup
		/// assigns it before it starts them.
		/// </summary>
		private CharacterGacha.GachaUnitInfo gachaUnitInfo;

		/// <summary>
		/// Parallel to coloredCharacter, with one slot per model name; loadModel rebuilds both
		/// arrays for each unit.
		/// </summary>
		private CharaController[] charaController;
		private UIColoredCharacter[] coloredCharacter;

		//================================================
		private CharacterGacha characterGacha;
		/// <summary>
		/// Reads and writes characterGacha's field, so the results screen created here is stored on
		/// the gacha page.
		/// </summary>
		private CharacterGachaResult gachaResult
		{
			get {
				return characterGacha.gachaResult;
			}
			set {
				characterGacha.gachaResult = value;
			}
		}

		private GachaGet gachaGet;

		/// <summary>
		/// Set by loadModel once the model and its colour component are ready; changeAnim waits on
		/// it, and setup clears it between units.
		/// </summary>
		private bool ready = false;

		private UITutorial tutorial;
		/// <summary>
		/// Z offset passed to OpenDialog for the dialogs shown over the cut scene.
		/// </summary>
		private const float DIALOG_OZ = -20.0f;

		private GameObject mainCamObj;
		private Animator anim;
		private Animator[] anims;
		//================================================
		private void Start()
		{
			// The main camera stays off while the cut scene plays and is turned back on just
			// before this object is destroyed.
			mainCamObj = GameObject.FindWithTag("MainCamera");
			if(mainCamObj != null) {
				mainCamObj.SetActive(false);
			}

			tutorial = HomeScene.Instance.Tutorial;

			anim = camRoot.GetComponent<Animator>();
			// Collected before root is hidden, because GetComponentsInChildren without
			// includeInactive skips inactive objects.
			anims = GetComponentsInChildren<Animator>();

			anim.speed = 0.0f;

			for(int i=0; i<anims.Length; i++) {
				anims[i].speed = 0.0f;
			}

			root.gameObject.SetActive(false);
		}

		bool isPointerDown()
		{
			// Counts touches only, so mouse clicks do not register.
			return (Input.touchCount > 0);
		}

		void OnDestroy()
		{
			for(int i=0; i<charaController.Length; i++) {
				if(charaController[i] != null) {
					Object.Destroy(charaController[i].gameObject);
				}
			}

			if(gachaGet != null) {
				Object.Destroy(gachaGet.gameObject);
			}
		}
		//================================================
		public void Setup(CharacterGacha characterGacha, GachaInfo info, bool isGasha10, CharacterGacha.GachaUnitInfo[] gachaUnitInfo)
		{
			this.characterGacha = characterGacha;
			StartCoroutine(setup(info, isGasha10, gachaUnitInfo));
		}

		IEnumerator setup(GachaInfo info, bool isGasha10, CharacterGacha.GachaUnitInfo[] gachaUnitInfo)
		{
			// Waits until Start has hidden root, which guarantees that the animators are cached
			// and frozen before playback begins.
			yield return new WaitUntil(()=> !root.gameObject.activeSelf);

			root.gameObject.SetActive(true);

			anim.speed = 1.0f;
			for(int i=0; i<anims.Length; i++) {
				anims[i].speed = 1.0f;
			}
			
			HomeScene.PlaySound(SoundId.SE_0220_GashaDemoOpen);

			int len = gachaUnitInfo.Length;
			int idx = 0;
			AnimatorStateInfo state;
			do {
				this.gachaUnitInfo = gachaUnitInfo[idx];

				UnitInfo unitInfo = ResourceManager.CharacterDatabase.GetUnitData(this.gachaUnitInfo.id);
				bgRenderer.material.mainTexture = bgTexture[(int)unitInfo.Rarity];

				// Not awaited: the model loads while the camera animation runs, and changeAnim
				// waits on ready instead.
				StartCoroutine(loadModel());

				while(true)
				{
					state = anim.GetCurrentAnimatorStateInfo(0);
					// The camera animation ended by itself; if no event started changeAnim or
					// dispGetInfo, their handles are null and yielding them only waits a frame.
					if(state.normalizedTime >= 1.0f)
					{
						break;
					}

					// A tap is a touch released this frame, and it skips the demo to its end.
					bool tapped = (Input.touchCount > 0 && Input.touches[0].phase == TouchPhase.Ended);

					if(tapped)
					{
						if(coChangeAnim == null) {
							coChangeAnim = StartCoroutine(changeAnim());
						}
						if(coGachaGet == null) {
							coGachaGet = StartCoroutine(dispGetInfo());
						}
						for(int i=0; i<anims.Length; i++) {
							state = anims[i].GetCurrentAnimatorStateInfo(0);
							// Jumps every child animator to the end of its current state so the
							// skip lands on the final pose.
							anims[i].Play(state.shortNameHash, layer:-1, normalizedTime:1.0f);
						}
						break;
					}

					yield return null;
				}

				yield return coChangeAnim;
				yield return coGachaGet;

				idx ++;

				// In the tutorial the panel fades out and the header, footer and gacha page return
				// at once; the page animates out if dispGetInfo kept the unit, and the screen goes
				// black otherwise.
				if(tutorial != null && tutorial.IsGacha) {
					yield return gachaGet.Fadeout();
					HomeScene.Instance.fadeRoot.gameObject.SetActive(true);
					HomeScene.Instance.headerRoot.gameObject.SetActive(true);
					HomeScene.Instance.footerRoot.gameObject.SetActive(true);

					characterGacha.gameObject.SetActive(true);

					if(characterGacha.IsDecided) {
						HomeScene.Instance.PlayAnim("CharacterGasyaOUT", 1.0f);
					}
					else {
						UIManager.FadeController.StartState(FadeController.EState.Black, false, 1.0f);
					}

					if(!characterGacha.IsDecided) {
						HomeScene.Instance.PlayAnimIn("CharacterGasya");
					}
				}
				else {
					// Requires a full press and release, so one tap advances exactly once and a
					// held finger does not.
					yield return new WaitUntil(() => isPointerDown());
					yield return new WaitUntil(() => !isPointerDown());

					if(idx >= len)
					{
						// A ten-draw with a reward id set shows the reward dialog before leaving.
						if(isGasha10 && info.RewardId10 > 0) {
							yield return getReward(ResourceManager.RewardDatabase.GetManagementReward(info.RewardId10), "GashaReward10");
						}

						yield return gachaGet.Fadeout();
						// The screen goes black before root is hidden, so the switch back to the
						// home UI is not seen.
						UIManager.FadeController.StartState(FadeController.EState.Black, false, 1.0f);

						root.gameObject.SetActive(false);

						if(gachaGet != null) {
							Destroy(gachaGet.gameObject);
						}

						if(isGasha10)
						{
							// 特殊演出のキャンセルがされないので、切り戻し
							var state_ = HomeScene.TransitionCtl.state;
							HomeScene.TransitionCtl.Reset(false);

							var res = ResourceManager.LoadAssetAsync<GameObject>("CharacterGashaResult");
							yield return new WaitUntil(()=> res.IsDone);
							var src = res.GetAsset<GameObject>();

							var obj = Instantiate(src, characterGacha.transform.parent, false);
							gachaResult = obj.GetComponent<CharacterGachaResult>();

							gachaResult.Setup(characterGacha, gachaUnitInfo);
							// The fade-in waits until the results screen reports ready.
							yield return new WaitUntil(()=> gachaResult.IsReady);

							UIManager.FadeController.StartState(FadeController.EState.FadeIn, false, 1.0f);
							HomeScene.Instance.headerRoot.gameObject.SetActive(true);
							HomeScene.Instance.footerRoot.gameObject.SetActive(true);

							yield return new WaitUntil(()=> gachaResult.IsDone);
							HomeScene.Instance.fadeRoot.gameObject.SetActive(true);
							gachaResult.Close();
							// Because gachaResult reads characterGacha's field, this waits until
							// that reference has been cleared after Close.
							yield return new WaitUntil(()=> gachaResult == null);

							HomeScene.TransitionCtl.state = state_;

							// ガチャページon
							characterGacha.gameObject.SetActive(true);
						}
						else
						{
							UIManager.FadeController.StartState(FadeController.EState.FadeIn, false, 1.0f);
							HomeScene.Instance.fadeRoot.gameObject.SetActive(true);
							HomeScene.Instance.headerRoot.gameObject.SetActive(true);
							HomeScene.Instance.footerRoot.gameObject.SetActive(true);

							characterGacha.gameObject.SetActive(true);
							HomeScene.Instance.PlayAnim("CharacterGasyaOUT", 1.0f);
							HomeScene.Instance.PlayAnimIn("CharacterGasya");
						}
					}
					else
					{
						// 同じデモガチャで次のキャラがいる場合、リセット
						for(int i=0; i < charaController.Length; i++) {
							if(charaController[i] != null) {
								Destroy(charaController[i].gameObject);
							}
						}

						if(gachaGet != null) {
							Destroy(gachaGet.gameObject);
						}
						for(int i=0; i<anims.Length; i++) {
							state = anims[i].GetCurrentAnimatorStateInfo(0);
							// Rewinds each child animator to its loop start in animLoopPosition;
							// the table is indexed in the order GetComponentsInChildren returned,
							// so anims must not hold more than eight entries.
							anims[i].Play(state.shortNameHash, -1, animLoopPosition[i]);
						}

						// Clearing these lets the next unit's events or tap start changeAnim and
						// dispGetInfo again, and makes changeAnim wait for the new model.
						coChangeAnim = null;
						coGachaGet = null;
						ready = false;

						yield return null;
					}
				}
			} while(idx < len);

			if(mainCamObj != null) {
				mainCamObj.SetActive(true);
			}

			// Destroying the object runs OnDestroy, which removes any models and panel still left.
			Object.Destroy(gameObject);
		}

		IEnumerator loadModel()
		{
			List<Coroutine> coLoad = new List<Coroutine>();

			// One model name per unit; the arrays below take their size from this array.
			string[] names = new string[1] {
				ResourceManager.CharacterDatabase.GetCharaModelName(gachaUnitInfo.id)
			};

			charaController = new CharaController[names.Length];
			coloredCharacter = new UIColoredCharacter[names.Length];

			for(int i=0; i<names.Length; i++) {
				coLoad.Add(StartCoroutine(loadModel(i, names[i])));
			}

			int len = coLoad.Count;
			for(int i=0; i<len; i++) {
				yield return coLoad[i];
			}
			for(int i=0; i<len; i++) {
				if(coloredCharacter[i] != null) {
					yield return new WaitUntil(()=> coloredCharacter[i].IsReady);
				}
			}

			// The idle motion starts fully opaque.
			charaController[0].PlayMotion(ECharaMotion.Wait);
			coloredCharacter[0].SetColor(new Color(1.0f, 1.0f, 1.0f, 1.0f));

			ready = true;
		}

		IEnumerator loadModel(int k, string name)
		{
			ResourceWrapper res = ResourceManager.LoadAssetAsync<GameObject>(name);
			yield return new WaitUntil(()=> res.IsDone);
			GameObject src = res.GetAsset<GameObject>();

			if(src != null) {
				GameObject obj = Instantiate(src, charaRoot, false);
				charaController[k] = obj.GetComponent<CharaController>();
				// Both motions are loaded up front so that changeAnim can switch to Atk without
				// another load.
				charaController[k].LoadModelForMotion(ECharaMotion.Wait);
				charaController[k].LoadModelForMotion(ECharaMotion.Atk);

				// Waits for the Wait motion model to exist before adding the colour component to
				// it.
				yield return new WaitUntil(()=> charaController[k].GetModelData(ECharaMotion.Wait) != null);
				coloredCharacter[k] = charaController[k].GetModelData(ECharaMotion.Wait).gameObject.AddComponent<UIColoredCharacter>();
				yield return new WaitUntil(()=> coloredCharacter[k].IsReady);
			}
		}

		//ガチャ演出のアニメーションイベント
		Coroutine coChangeAnim = null;

		/// <summary>
		/// Receives animation events from the demo clips: 0 starts the motion change, 1 starts the
		/// get panel and 101 plays the cut sound. The null checks stop a coroutine that a tap
		/// already started from being started a second time.
		/// </summary>
		public void OnAnimEvent(int n)
		{
			switch(n) {

			case 0:
				if(coChangeAnim == null) {
					coChangeAnim = StartCoroutine(changeAnim());
				}
				break;

			case 1:
				if(coGachaGet == null) {
					coGachaGet = StartCoroutine(dispGetInfo());
				}
				break;

			case 2:
			{
				string str = string.Empty;
				for(int i=0; i<anims.Length; i++) {
					AnimatorStateInfo state = anims[i].GetCurrentAnimatorStateInfo(0);
					str = str + i + " [" + anims[i].name + "] " + state.normalizedTime + "f\n";
				}
				break;
			}

			// SE
			case 100:
				break;
			case 101:
				HomeScene.PlaySound(SoundId.SE_0230_GashaDemoCut);
				break;
			}
		}

		IEnumerator changeAnim()
		{
			yield return new WaitUntil(() => ready);

			charaController[0].PlayMotion(ECharaMotion.Atk);
			// Sets the idle model's colour alpha to 0 as the attack motion begins.
			coloredCharacter[0].SetColor(new Color(1.0f, 1.0f, 1.0f, 0.0f));
		}

		private Coroutine coGachaGet = null;

		/// <summary>
		/// Normalized times to rewind each child animator to when the next unit starts; entry i
		/// belongs to anims[i].
		/// </summary>
		private readonly float[] animLoopPosition = new float[]
		{
			0.4616891f,
			0.6001957f,
			0.0f,
			0.0f,
			0.4616891f,
			0.4616891f,
			0.4616891f,
			0.4616891f,
		};

		IEnumerator dispGetInfo()
		{
			ResourceWrapper res = ResourceManager.LoadAssetAsync<GameObject>("GashaGet");
			yield return new WaitUntil(()=> res.IsDone);
			GameObject src = res.GetAsset<GameObject>();

			GameObject obj = Instantiate(src, transform, false);
			gachaGet = obj.GetComponent<GachaGet>();
			// Uses the current gachaUnitInfo, which stays valid because setup yields coGachaGet
			// before it moves on to the next unit.
			gachaGet.Open(characterGacha, gachaUnitInfo);

			yield return new WaitUntil(()=> gachaGet.IsDone);

			//----------------------------
			ulong unit_id = gachaUnitInfo.id;
			// Outside the tutorial the unit is kept straight away.
			if(tutorial != null && tutorial.IsGacha) {

				yield return new WaitUntil(() => isPointerDown());
				yield return new WaitUntil(() => !isPointerDown());

				while(true) {

					var textDb = ResourceManager.TextDatabase;
					var charaDb = ResourceManager.CharacterDatabase;

					string text = string.Format(textDb.GetCommonText("GachaConfirmCharacter"), charaDb.GetCharacterName(unit_id));
					// A two-button dialog whose button 0 reads retry; DialogResult 1 means keep.
					DialogInfo info = new DialogInfo(text, 2);
					info.SetButtonText(0, textDb.GetCommonText("GachaRetryButton"));
					info.UnitIconId = unit_id;
					EngineSingleton<AppClient>.Instance.OpenDialog(info, DIALOG_OZ);
					yield return new WaitUntil(() => !EngineSingleton<AppClient>.Instance.IsDialogActive);

					if(EngineSingleton<AppClient>.Instance.DialogResult == 1) {
						if(tutorial != null) {
							// 決定
							var api = WebApiManager.StartApiTutorialGashaDecide();
							yield return new WaitUntil(()=> api.IsDone);
							// If either API call fails, the coroutine stops without setting
							// IsDecided.
							if(api.StatusCode != WebApiStatus.OK) {
								yield break;
							}

							yield return tutorial.CoSetStep(UITutorial.StepId.Battle3);

							var webApi = WebApiManager.StartApiPlayer();
							yield return new WaitUntil(() => webApi.IsDone);
							if(webApi.StatusCode != WebApiStatus.OK) {
								yield break;
							}
							// Loads user data from the fresh response, then refreshes the player
							// and character data from it.
							AppClient.LoadUserData(webApi.ResponseData);
							AppClient.LoadPlayerData(ResourceManager.PlayerData);
							AppClient.LoadCharacterData(ResourceManager.CharacterDatabase);
						}

						AppClient.LoadPlayerUnitFavorite(unit_id);
						AppClient.LoadPlayerData(ResourceManager.PlayerData);

						// Both tutorial popups must be dismissed before the unit is marked
						// decided.
						yield return tutorial.PopupAndWait(300020);

						yield return tutorial.PopupAndWait(300030);

						characterGacha.IsDecided = true;
						break;
					}
					else {
						// Asks to confirm the retry: an answer of 1 leaves the loop without
						// setting IsDecided, and any other answer sets it false and reopens the
						// keep dialog.
						text = string.Format(textDb.GetCommonText("GachaRetryCharacter"), charaDb.GetCharacterName(unit_id));
						info = new DialogInfo(text, 2);
						info.UnitIconId = unit_id;

						EngineSingleton<AppClient>.Instance.OpenDialog(info, DIALOG_OZ);
						yield return new WaitUntil(() => !EngineSingleton<AppClient>.Instance.IsDialogActive);
						if(EngineSingleton<AppClient>.Instance.DialogResult == 1) {
							break;
						}

						characterGacha.IsDecided = false;
					}
				}
			}
			else {
				characterGacha.IsDecided = true;
			}
		}

		IEnumerator getReward(RewardInfo reward, string textHeader)
		{
			TextDatabase textDatabase = ResourceManager.TextDatabase;
			// The header text and the shared suffix are joined into one format string for
			// GetRewardText.
			string format = textDatabase.GetCommonText(textHeader) + textDatabase.GetCommonText("GashaRewardGet");
			string txt = HomeScene.Instance.GetRewardText(format, reward, !HomeScene.IsWebApi);

			// A one-button dialog; the coroutine returns once it closes.
			DialogInfo info = new DialogInfo(txt, 1);
			EngineSingleton<AppClient>.Instance.OpenDialog(info);
			yield return new WaitUntil(() => !EngineSingleton<AppClient>.Instance.IsDialogActive);
		}
	}
}
