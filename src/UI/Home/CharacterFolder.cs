/*
 * Shows a paged folder of unit icons, at most ten per page, and forwards selection and long
 * presses to the shared CharacterSelect. Start loads the page prefab and creates the page list;
 * Setup waits for that list, keeps only the first page, creates the rest it needs, hands each page
 * its slice of ids and builds a FlickCtl for swiping. Pointer down arms a 0.5 second timer that
 * Update counts down to open the detail window, and pointer up or move cancels it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Home
{
	public class CharacterFolder : MonoBehaviour
	{
		/// <summary>
		/// Static and set only by the first Setup call, so every folder keeps using that first
		/// CharacterSelect even when later given another.
		/// </summary>
		private static CharacterSelect chrSelect;

		public Transform listParent;
		private Vector3 listPos;

		public UnityEngine.UI.Text[] text;

		// ウィンドウ表示用リソース アセットパス
		private ResourceWrapper listRes;

		private List<CharacterListPanel> listPages;
		// ページめくりの制御
		private FlickCtl flickCtl;

		private int page;
		private int maxpages;

		private int selected;

		/// ユニットテーブルの現在のIDの情報を持つ
		private ulong currentId;

		/// フィルタ適用後のユニットのID一覧
		private ulong[] unitIds;

		/// フィルタ適用後のユニットのID一覧（ページめくり用）
		private ulong[][] unitIdTable;

		/// 長押ししている時間
		private float longPressWait = 0.0f;

		/// 長押ししているキャラのID
		private ulong longPressId = 0;

		public CharacterIcon SelectedIcon
		{
			get
			{
				// 選択ページのセレクトアイコンを返す
				return listPages[page].SelectedIcon;
			}
		}

		/// 現在選択しているユニットのID
		public ulong CurrentId
		{
			get
			{
				return currentId;
			}
		}

		public bool PageMoving { get; private set; }

		// Use this for initialization
		IEnumerator Start()
		{
			// 最初にずれていることがあるので補正する
			listPos = listParent.localPosition;

			text[0].text = string.Empty;

			Button btn = GetComponentInChildren<Button>();
			btn.onClick.AddListener(() => onClickedClose());

			// 一次利用リストの読み込み
			listRes = ResourceManager.LoadAssetAsync<GameObject>("CharaSelectWindowArea");
			yield return new WaitUntil(() =>
			{
				return listRes.IsDone;
			});

			listPages = new List<CharacterListPanel>();
		}

		public IEnumerator Setup(CharacterSelect _chrSelect, ulong[] unitIds)
		{
			if(chrSelect == null)
			{
				chrSelect = _chrSelect;
			}

			// Start creates listPages only after the page prefab has loaded, so this also waits
			// for listRes.
			yield return new WaitUntil(() =>
			{
				return listPages != null;
			});

			text[0].text = ResourceManager.CharacterDatabase.GetCharacterName(unitIds[0]);
			flickCtl = null;
			listParent.localPosition = listPos;

			// 渡されたユニットの情報を持つ
			this.unitIds = unitIds;

			// ページメニューのページサイズに切り分ける
			int len = unitIds.Length;
			// Each id becomes a one-element row: ids {a, b, c} give {{a}, {b}, {c}}.
			unitIdTable = new ulong[len][];
			for (int i = 0; i < len; i++)
			{
				unitIdTable[i] = new ulong[1] { unitIds[i] };
			}

			// 生成済みのページがある場合は、１番目のページ以外を全て削除しておく
			len = listPages.Count;
			if (len > 0)
			{
				for (int i = 1; i < len; i++)
				{
					Destroy(listPages[i].gameObject);
				}
				listPages.RemoveRange(1, len-1);
				listPages[0].SetActive(true);
			}
			// Example: 25 ids give 25 / 10 + 1 = 3 pages.
			int pages = unitIdTable.Length / 10 + 1;

			// 生成していないページを必要なページ数まで生成する
			for (int i = listPages.Count; i < pages; i++)
			{
				// 追加で1ページ分生成する
				var pageObj = UnityEngine.Object.Instantiate<GameObject>(listRes.GetAsset<GameObject>(), listParent, false);
				pageObj.transform.localPosition = new Vector3(i * PageBase.PAGE_WIDTH, 0, 0);
				CharacterListPanel panel = pageObj.GetComponent<CharacterListPanel>();
				listPages.Add(panel);
			}

			// 生成したページを何ページかを判別する
			maxpages = listPages.Count;

			// 各ページへ１ページ分のユニットのID一覧を設定する
			for (int i = 0; i < maxpages; i++)
			{
				// Page i gets the rows from i * 10; with 25 rows, page 2 gets rows 20 to 24, so
				// dataCount is cut to 5.
				int dataid = i * 10;
				int dataCount = 10;
				if (dataid + dataCount > unitIdTable.Length)
				{
					dataCount = unitIdTable.Length - dataid;
				}

				ulong[][] Ids = new ulong[dataCount][];
				Array.Copy(unitIdTable, dataid, Ids, 0, dataCount);

				listPages[i].Setup(chrSelect, this, Ids, "CharacterSelectIcon");
			}

			// ページめくり設定
			flickCtl = new FlickCtl(Engine.UiCamera, pages, listPages, 0f);
			page = 0;
			if (page >= 0)
			{
				for (int i = 0; i < maxpages; i++)
				{
					listPages[i].SetActive(false);
				}
				listPages[page].SetActive(true);	// 先頭ページ表示
			}

			currentId = 0;
			selected = Array.FindIndex(unitIds, c => c == currentId);

			SetSelected(currentId);
		}

		public void ResetTags()
		{
			// タグ表示の設定
			if (listPages != null && page < maxpages)
			{
				listPages[page].ResetTags();
			}
		}

		public void Open(CharacterSelect chrSelect, ulong[] unitIds)
		{
			StartCoroutine(Setup(chrSelect, unitIds));
		}

		public void Close()
		{
			flickCtl = null;
			if (listPages != null)
			{
				// 生成しているページはすべて削除する
				for (int i = 0; i < maxpages; i++)
				{
					// All pages are destroyed, so the next Setup creates every page again from
					// listRes.
					Destroy(listPages[i].gameObject);
				}
				listPages.Clear();
				maxpages = 0;
			}
		}

		private void Update()
		{
			// Counts down only while a press is armed; reaching zero opens the detail window once
			// and disarms.
			if (chrSelect != null && longPressId > 0 && longPressWait > 0)
			{
				longPressWait -= Time.deltaTime;
				// 規定時間以上長押しならウインドウを開く
				if (longPressWait <= 0.0f)
				{
					chrSelect.OpenDetailWindow(longPressId);
					longPressWait = 0.0f;
					longPressId = 0;
				}
			}
		}

		private void onClickedClose()
		{
			Close();

			// 非表示
			gameObject.SetActive(false);
		}

		// idはキャラIDを渡される
		public void OnPointerDown(BaseEventData eventData, ulong id)
		{
			if (EngineSingleton<AppClient>.Instance.IsDialogActive)
			{
				return;
			}

			if (chrSelect != null)
			{
				longPressWait = 0.5f;
				longPressId = id;
			}
		}

		public void OnPointerUp(BaseEventData eventData)
		{
			if (chrSelect != null)
			{
				longPressWait = 0.0f;
				longPressId = 0;
			}
		}

		public void OnPointerMove()
		{
			if(chrSelect != null)
			{
				longPressWait = 0.0f;
				longPressId = 0;
			}
		}

		/// <summary>
		/// A unit passing the pairing check must also be in unitIds before it is marked and Change
		/// is called. Otherwise a successful swap marks it without the unitIds check and without
		/// Change.
		/// </summary>
		public void SetSelected(ulong unit_id)
		{
			if (EngineSingleton<AppClient>.Instance.IsDialogActive)
			{
				return;
			}

			if (chrSelect != null)
			{
				// 組み合わせOKかどうかをチェック
				if (chrSelect.CheckPairingOk(unit_id))
				{
					// unitIdsに該当ユニットが含まれているか？
					selected = Array.FindIndex(unitIds, c => c == unit_id);
					if(selected >= 0)
					{
						// 常時表示するようにページのデータを送る
						listPages[page].SetSelected(unit_id);
						currentId = unit_id;
						if (chrSelect != null)
						{
							chrSelect.Change();
						}
					}
				}
				// スワップ成立ならマーカーを移す（スワップ成立かつこのウィンドウを開いてれば、もうキャラセレを開いてるはず）
				else if (chrSelect.TrySwap(unit_id))
				{
					listPages[page].SetSelected(unit_id);
					currentId = unit_id;
				}
			}
		}

		public void OnEndDrag()
		{
			// こいつは何もさせないのでそう実装しておく
		}
	}
}
