/*
 * Entry scene that shows a download window, waits for the download and a text table refresh, then
 * either restarts the app or loads HomeScene. Start sets the static Instance before base.Start
 * runs, and OnDestroy clears it. PostInit assigns the UI camera if the canvas has none, then
 * starts the download coroutine, which drives the fade controller through black, fade-in and
 * fade-out states.
 */
using UnityEngine;
using UI;
using System.Collections;

/// <summary>
/// ダウンロードを行うシーン.
/// 起動後、最初は必ずここに来る.
/// </summary>
public class DownloadScene : SceneBase {
	/// <summary>
	/// Index 0 is used when there is something to download and index 1 otherwise, so the array
	/// needs at least two entries.
	/// </summary>
	public GameObject[] downloadPrefab;

	DownloadWindow downloadWindow;
	
	bool is_reboot = false;

	public static DownloadScene Instance { get; private set; }

	protected override void Awake() {
		base.Awake();
	}

	protected override IEnumerator  Start() {
		Instance = this;

		SocialPlatform.AutoSignIn();

		yield return base.Start();
	}
	
        private void OnDestroy()
	{
		Instance = null;
	}

	protected override void PostInit() {
		// カメラがなければ設定する.
		Canvas canvas = GetComponent<Canvas>();
		if (canvas.worldCamera == null) {
			canvas.worldCamera = Engine.UiCamera;
		}
		StartCoroutine(download());
	}

	private IEnumerator download() {
		UIManager.FadeController.StartState(FadeController.EState.Black, false, 1.0f);

		// ダウンロード有無で要処理かを判定する
		int index = (AssetBundleManager.DownloadSize > 0) ? 0 : 1;

		// ダウンロードがあり再起動が必要な場合は再起動する
		is_reboot = ResourceManager.AssetBundleReboot && index == 0;

		// The window is parented under this scene without keeping its world position, so it lays
		// out in the scene's canvas.
		GameObject prefab = Instantiate(downloadPrefab[index], transform, false);
		downloadWindow = prefab.GetComponent<DownloadWindow>();

		UIManager.FadeController.StartState(FadeController.EState.FadeIn, false, 1.0f);

		while (true) {
			// Polls each frame until the fade controller reports FadeIn.
			if (UIManager.FadeController.CurrentState == FadeController.EState.FadeIn) {
				break;
			}
			yield return null;
		}

		// ダウンロード開始.
		string[] includes = null;
		downloadWindow.StartDownload(includes);

		yield return new WaitUntil(
			() => {
				return downloadWindow.IsDone;
			});

		// Runs only after the download window reports IsDone.
		yield return EngineSingleton<ResourceManager>.Instance.CoUpdateTextTable();

		// 見栄え的に0.5秒待機
		yield return new WaitForSeconds(0.5f);

		// A restart happens only when ResourceManager requests it and there was something to
		// download.
		if (is_reboot) {
			// 再起動
			UIManager.FadeController.StartState(FadeController.EState.FadeOut, false, 1.0f);

			// Both branches wait for a fully black screen, then stop BGM and unload unused assets
			// before restarting or loading HomeScene.
			yield return new WaitUntil(() => { return UIManager.FadeController.CurrentState == FadeController.EState.Black; });

			EngineSingleton<CriAudioManager>.Instance.StopBGM();

			Resources.UnloadUnusedAssets();

			EngineSingleton<AppClient>.Instance.SetRestart();
		} else {
			// ロードシーンに移行する
			UIManager.FadeController.StartState(FadeController.EState.FadeOutAndLoading, false, 1.0f);

			yield return new WaitUntil(() => { return UIManager.FadeController.CurrentState == FadeController.EState.Black; });

			EngineSingleton<CriAudioManager>.Instance.StopBGM();

			Resources.UnloadUnusedAssets();

			LoadLevel("HomeScene");
		}
	}
}
