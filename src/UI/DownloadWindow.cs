/*
 * Drives the startup download screen: a progress gauge and percentage, plus a flickable carousel
 * of character pages shown while waiting. Start builds the carousel once master data is ready;
 * Update and the arrow buttons keep the page index, page animations, arrows and character text in
 * step. StartDownload runs a coroutine that weights each bundle's progress by its share of the
 * total size and restarts the whole download after any error, exposing IsDone and IsError to
 * callers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UI.Home;

namespace UI
{
	/// <summary>
	/// 起動時のダウンロード画面制御
	/// </summary>
	public class DownloadWindow : MonoBehaviour
	{
		public CommonGauge progressBar;
		public TextMeshProUGUI progressText;

		public GameObject loadingTicker;
		public bool IsFlickMoved { get { return flickCtl.IsMoved; } }
		public bool IsDone { get; private set; }
		public bool IsError { get; private set; }

		public static float PAGE_WIDTH { get { return 640; } }

		public Transform charaRoot;
		public TextMeshProUGUI charaNameText;
		public TextMeshProUGUI charaDescText;
		RubyTextMeshProUGUI rubyNameText;

		public Animator[] pageAnim;
		public ButtonEx[] arrowButton;

		FlickCtl flickCtl;

		Vector3 charaPos;
		int page;
		int maxpages;

		/// <summary>
		/// Character IDs indexed by page, so each page in pageAnim needs an entry here.
		/// </summary>
		private ulong[] units = {
			10010000,	// イリヤ
			20010000,	// 美遊
			30010000,	// クロ
			40010000,	// サファイア
			50010000,	// ルビー
		};

		private IEnumerator Start()
		{
			setProgress(0);
			loadingTicker.SetActive(false);

			charaNameText.text = string.Empty;
			charaDescText.text = string.Empty;
			rubyNameText = charaNameText.gameObject.AddComponent<RubyTextMeshProUGUI>();

			// Integer Random.Range excludes the upper bound, so the first page is one of 0 to 4.
			page = Random.Range(0, 5);
			maxpages = pageAnim.Length;
			for (int i=0; i<maxpages; ++i) {
				pageAnim[i].Play("off");
			}

			yield return null;
			// setArrowButton reads names and descriptions from the character database, so the
			// carousel waits for master data first.
			yield return new WaitUntil(() => ResourceManager.IsMasterDataReady);

			List<GameObject> objs = new List<GameObject>();
			for (int i=0; i<charaRoot.childCount; ++i) {
				objs.Add(charaRoot.GetChild(i).gameObject);
			}
			flickCtl = new FlickCtl(Engine.UiCamera, maxpages, objs, PAGE_WIDTH);
			flickCtl.ChangeCurrentPage(page, true);
			charaPos = charaRoot.localPosition;
			// The flick controller's offset is added to the root's original local position, here
			// and in Update.
			charaRoot.localPosition = charaPos + flickCtl.Offset;

			setArrowButton();
			arrowButton[0].onLongPress.AddListener(() => { onClickedArrow(0); });
			arrowButton[1].onLongPress.AddListener(() => { onClickedArrow(1); });
		}

		/// <summary>
		/// Arrow 0 goes back and arrow 1 forward; nothing happens at either end, and the old page's
		/// animation is switched off before the index changes.
		/// </summary>
		private void onClickedArrow(int n)
		{
			switch (n) {
			case 0:
				if (page > 0) {
					pageAnim[page].Play("off");
					--page;
					flickCtl.ChangeCurrentPage(page, false);
					setArrowButton();
					EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0090_SlideUI, false);
				}
				break;

			case 1:
				if (page < maxpages-1) {
					pageAnim[page].Play("off");
					++page;
					flickCtl.ChangeCurrentPage(page, false);
					setArrowButton();
					EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0090_SlideUI, false);
				}
				break;
			}
		}

		private void setArrowButton()
		{
			// Hides the back arrow on the first page and the forward arrow on the last.
			arrowButton[0].gameObject.SetActive(page > 0);
			arrowButton[1].gameObject.SetActive(page < maxpages-1);

			pageAnim[page].Play("on");

			rubyNameText.SetText(ResourceManager.CharacterDatabase.GetCharacterRubyName(units[page]));
			charaDescText.text = ResourceManager.CharacterDatabase.GetCharacterDesc(units[page]);
		}

		private void Update()
		{
			if (flickCtl != null) {
				if (flickCtl.Update()) {
					charaRoot.localPosition = charaPos + flickCtl.Offset;
					// A flick that lands on another page goes through the same off/on animation,
					// text and sound steps as the arrows.
					if (page != flickCtl.CurrentPage) {
						pageAnim[page].Play("off");
						page = flickCtl.CurrentPage;
						setArrowButton();
						EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0090_SlideUI, false);
					}
				}
			}
		}

		private void setProgress(float rate)
		{
			progressBar.SetGaugeRate(rate);

			// The percentage is truncated, so 0.625 shows as 62%.
			progressText.text = ((int)(rate*100)).ToString() + "%";
		}

		public void StartDownload(string[] bundleNames)
		{
			StartCoroutine(download(bundleNames));
		}

		private IEnumerator download(string[] bundleNames)
		{
			setProgress(0);
			loadingTicker.SetActive(true);
			IsDone = false;
			IsError = false;
			
			yield return new WaitUntil(() => AssetBundleManager.Initialized);

			long[] bundleSize;
			int len;

			// Named bundles are sized one by one; null means every bundle the manager knows, with
			// its sizes.
			if (bundleNames != null) {
				len = bundleNames.Length;
				bundleSize = new long[len];
				for(int i=0; i<len; ++i) {
					bundleSize[i] = AssetBundleManager.GetAssetBundleSize(bundleNames[i]);
				}
			}
			else {
				bundleNames = AssetBundleManager.GetAllAssetBundleNames();
				bundleSize = AssetBundleManager.GetAllAssetBundleSize();
				len = bundleNames.Length;
			}

			float[] bundleSizeRatio = new float[len];
			float bundleSizeTotal = 0;
			for(int i=0; i<len; ++i) {
				bundleSizeTotal += bundleSize[i];
			}

			for(int i=0; i<len; ++i) {
				// Each bundle's share of the total size: sizes 100 and 300 give 0.25 and 0.75.
				// With a zero total the shares are NaN and the check in the callback skips those
				// updates.
				bundleSizeRatio[i] = bundleSize[i] / bundleSizeTotal;
			}

			int index = 0;
			float rate = 0;
			// Each pass resets progress and restarts the download of the whole list, repeating
			// until a pass ends without an error.
			do {
				IsError = false;
				index = 0;
				rate = 0;
				setProgress(0);
				loadingTicker.SetActive(true);

				AssetBundleManager.DownloadAssetBundle(
					bundleNames,
					(progress, fileIndex, isComplete, error) => {

						if(error != null) {
							setProgress(progress);
							loadingTicker.SetActive(false);
							IsError =true;
							return;
						}

						if (isComplete) {
							setProgress(progress);
							loadingTicker.SetActive(false);
							IsDone = true;
							return;
						}

						// When the reported file index advances, the shares of all earlier files
						// are added to rate; with the shares above, file 1 at half progress shows
						// 0.25 + 0.75 × 0.5 = 0.625.
						if (index != fileIndex) {
							for (int i=index; i<fileIndex; ++i) {
								rate += bundleSizeRatio[i];
							}
							index = fileIndex;
						}
						float val = rate + bundleSizeRatio[fileIndex] * progress;
						if(!float.IsNaN(val)) {
							setProgress(val);
						}
					}
				);

				// Polls once per frame until the callback has flagged an error or completion.
				while(true) {
					yield return null;
					if(IsError) {
						break;
					}
					if(IsDone) {
						break;
					}
				}
			}
			while (IsError);
		}
	}
}
