/*
 * Shows the result of a character gacha draw and can open a character detail page from it.
 * loadIcons puts one icon under each matching iconRoot slot and runs all their Setup coroutines in
 * parallel. Once all have finished, it plays the result animation and marks the screen ready.
 * OpenDetailWindow loads the detail page asynchronously and slides mainRoot one page to the left
 * to reveal it, and CloseCharacterDetail slides it back and destroys the page. The Is* properties
 * read the shared state: step, characterDetail and loadingCharacterDetail.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UI.Home
{
	/// <summary>
	/// ガチャ結果.
	/// </summary>
	public class CharacterGachaResult : MonoBehaviour
	{
		public Transform mainRoot;	//!< ゲーム本体
		public Transform[] iconRoot;	//!< アイコン配置親
		public GameObject iconPrefab;	//!< アイコンプレハブ

		List<CharacterIcon> listIcons;	//!< アイコンリスト
		/// <summary>
		/// Step is 0 while icons load, 1 once every icon's Setup has finished (IsReady), and 2 once
		/// Close has run (IsDone).
		/// </summary>
		int step = 0;
		CharacterGacha characterGacha;

		const float DETAIL_IO_SPEED = 6f;

		public static float PAGE_WIDTH { get { return 900f; } }

		public bool IsReady { get { return step == 1; } }
		public bool IsDone { get { return step == 2; } }

		public CharacterDetail characterDetail { get; set; }
		public ResourceWrapper loadingCharacterDetail { get; set; }
		/// <summary>
		/// This counts as open as soon as loading starts, while characterDetail is still null, and
		/// stays true through the page's Setup.
		/// </summary>
		public bool IsOpenDetailWindow { get { return loadingCharacterDetail != null || characterDetail != null; } }
		public bool IsOpenUnlockWindow { get { return characterDetail != null && characterDetail.IsUnlockWindow; } }
		public bool IsOpenTicketWindow { get { return characterDetail != null && characterDetail.IsTicketWindow; } }
		public bool IsOpenSubWindow { get { return IsOpenUnlockWindow || IsOpenTicketWindow; } }

		/// <summary>
		/// Start this instance.
		/// </summary>
		void Start()
		{
			// UI用カメラを取得
			Canvas canvas = GetComponent<Canvas>();

			if (canvas.worldCamera == null) {
				canvas.worldCamera = Engine.UiCamera;
			}

			// 状態初期化
			step = 0;
			// The list is created here, and loadIcons first waits for it to be non-null, so Setup
			// may be called before Start has run.
			listIcons = new List<CharacterIcon>();
		}

		/// <summary>
		/// 初期化
		/// </summary>
		public void Setup(CharacterGacha characterGacha, CharacterGacha.GachaUnitInfo[] gachaUnitInfo)
		{
			this.characterGacha = characterGacha;

			// アイコン生成
			StartCoroutine(loadIcons(characterGacha, gachaUnitInfo));
		}

		/// <summary>
		/// アイコンロード中
		/// </summary>
		IEnumerator loadIcons(CharacterGacha characterGacha, CharacterGacha.GachaUnitInfo[] gachaUnitInfo)
		{
			yield return new WaitUntil(() => listIcons != null);

			int len = gachaUnitInfo.Length;

			// 事前にアイコンを生成
			for (int i = 0; i < len; ++i) {
				// Icon i goes under iconRoot[i], so gachaUnitInfo must not have more entries than
				// iconRoot has.
				GameObject obj = Instantiate(
					                 iconPrefab,
					                 iconRoot[i],
					                 false);
				listIcons.Add(obj.GetComponent<CharacterIcon>());
			}

			// 並列でアイコン作成
			var coLoad = new List<Coroutine>();

			// Every icon's Setup is started before any is awaited, so they load concurrently; the
			// next loop yields on each in turn and ends only when the slowest one is done.
			for (int i = 0; i < len; ++i) {
				coLoad.Add(StartCoroutine(listIcons[i].Setup(this, gachaUnitInfo[i].id, gachaUnitInfo[i].isNew)));
			}

			len = coLoad.Count;
			for (int i = 0; i < len; ++i) {
				yield return coLoad[i];
			}

			HomeScene.Instance.PlayAnimIn("CharacterGasyaResult");

			step = 1;
		}

		/// <summary>
		/// 閉じる
		/// </summary>
		public void Close()
		{
			// Only the first call acts, and any later call is ignored.
			if (step < 2) {
				step = 2;

				// This runs on HomeScene rather than on this object, because the coroutine
				// destroys this object and keeps working after that.
				HomeScene.Instance.StartCoroutine(close());
			}
		}

		/// <summary>
		/// 閉じる
		/// </summary>
		IEnumerator close()
		{
			HomeScene.Instance.PlayAnimIn("CharacterGasya", true);
			HomeScene.TransitionCtl.Out();

			yield return new WaitUntil(() => HomeScene.TransitionCtl.IsOutCompleted);

			Destroy(gameObject);
			// Destroy takes effect at the end of the frame, so waiting one frame lets the object
			// go before the transition is reset.
			yield return null;	// 合流
			HomeScene.TransitionCtl.Reset(false);
		}

		// --------------------------------------------------
		// キャラクター詳細
		// --------------------------------------------------

		/// <summary>
		/// キャラ詳細ウィンドウを開く
		/// </summary>
		public void OpenDetailWindow(ulong unit_id)
		{
			// Nothing happens while a detail page already exists.
			if (characterDetail == null) {
				// キャラ詳細表示
				StartCoroutine(openCharacterDetail(unit_id));

				HomeScene.Instance.OpenCharacterDetail();
			}
		}

		/// <summary>
		/// 詳細ウィンドウ表示
		/// </summary>
		IEnumerator openCharacterDetail(ulong unit_id)
		{
			// しれっとスライド良いんじゃないかと思う
			StartCoroutine(slideIn());

			// 遅延ロード
			loadingCharacterDetail = ResourceManager.LoadAssetAsync<GameObject>("CharacterDetail");

			// ガチャ画面と差し替え
			yield return new WaitUntil(() => loadingCharacterDetail.IsDone);

			GameObject obj = Instantiate(
				                 loadingCharacterDetail.GetAsset<GameObject>(),
				                 mainRoot,
				                 false);

			// The page starts one page width to the right, so when slideIn moves mainRoot to -900
			// the page ends up at x 0.
			obj.transform.localPosition = new Vector3(PAGE_WIDTH, 0f, 0f);

			characterDetail = obj.GetComponent<CharacterDetail>();

			yield return characterDetail.Setup(this, unit_id);

			// ガチャの画面は閉じて良い
			loadingCharacterDetail = null;
		}

		/// <summary>
		/// スライドイン
		/// </summary>
		IEnumerator slideIn()
		{
            HomeScene.PlaySound(SoundId.SE_0090_SlideUI);

			// しれっとスライド良いんじゃないかと思う
			float intr = 0;

			var pos = mainRoot.localPosition;

			while (intr < 1) {
				intr += DETAIL_IO_SPEED * Time.deltaTime;
				if (intr > 1) {
					intr = 1;
				}

				// Sine easing: intr 0 gives x 0, 0.5 gives about -636, and 1 gives -900. At speed
				// 6 the slide takes about a sixth of a second.
				pos.x = (Mathf.Sin(intr * Mathf.PI / 2) * -CharacterGachaResult.PAGE_WIDTH);
				mainRoot.localPosition = pos;

				yield return null;
			}

			// ごめんやっぱりキャラ詳細画面はスポチュートリアルが始まることがあるようです
			if (AppClient.SpotTutorial.CheckCharacterDetail() == false) {
				// The page may still be loading here, so the code waits for it before calling
				// onClickedHelp(false).
				yield return new WaitUntil(() => characterDetail != null);

				characterDetail.onClickedHelp(false);
			}
		}

		/// <summary>
		/// キャラ詳細ウィンドウを閉じる
		/// </summary>
		public void CloseCharacterDetail()
		{
			HomeScene.Instance.PlayAnimIn("CharacterGasyaResult", true);

			StartCoroutine(closeCharacterDetail());
		}

		/// <summary>
		/// キャラ詳細ウィンドウを閉じる
		/// </summary>
		IEnumerator closeCharacterDetail()
		{
			yield return slideOut();

			// キャラ詳細表示破棄
			Destroy(characterDetail.gameObject);
			// Clearing this lets OpenDetailWindow open a page again.
			characterDetail = null;
		}

		/// <summary>
		/// スライドアウト
		/// </summary>
		IEnumerator slideOut()
		{
            HomeScene.PlaySound(SoundId.SE_0090_SlideUI);

			// しれっとスライド良いんじゃないかと思う
			float intr = 0;

			var pos = mainRoot.localPosition;

			while (intr < 1) {
				intr += DETAIL_IO_SPEED * Time.deltaTime;
				if (intr > 1) {
					intr = 1;
				}

				// This mirrors slideIn: intr 0 gives -900, 0.5 gives about -264, and 1 gives 0,
				// which puts mainRoot back at its origin.
				pos.x = -CharacterGachaResult.PAGE_WIDTH + (Mathf.Sin(intr * Mathf.PI / 2) * CharacterGachaResult.PAGE_WIDTH);
				mainRoot.localPosition = pos;

				yield return null;
			}
		}
	}
}
