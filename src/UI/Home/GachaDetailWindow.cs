/*
 * Shows the prize list for one gacha in a window that opens with an animation and closes with
 * another. Open loads the icon prefab, reads the prize table for the gacha and, when server data
 * is given, turns category weights into per-prize rates and sort keys before sorting and filling
 * defaults. For step-up gachas, curStep and curTab pick the subset that gather returns.
 * setTitleText, changeTab and updatePrize then rebuild the list from that subset, and the arrow
 * and tab callbacks run the same chain after changing the state. updatePrize needs itemObj, so it
 * works only once open has loaded the prefab.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI.Home
{
	/// <summary>
	/// ガチャ詳細画面
	/// </summary>
	public class GachaDetailWindow : MonoBehaviour
	{
		/// <summary>
		/// ボタンID
		/// </summary>
		private enum ButtonId
		{
			/// <summary>
			/// Its position in buttonNames must match this value, because GetButtonId returns the
			/// array index.
			/// </summary>
			Close = 0,

		}

		/// <summary>
		/// ルート
		/// </summary>
		public Transform root = null;
		/// <summary>
		/// アニメーター
		/// </summary>
		public Animator anim = null;
		/// <summary>
		/// コンテンツルート
		/// </summary>
		public Transform contentsRoot = null;
		/// <summary>
		/// タイトルテキスト
		/// </summary>
		public TextMeshProUGUI title = null;
		/// <summary>
		/// 矢印ボタン
		/// </summary>
		public Button[] arrowButton = null;
		/// <summary>
		/// タブボタン
		/// </summary>
		public Button[] tabButton = null;
		/// <summary>
		/// タブアニメーター
		/// </summary>
		public Animator[] tabAnim = null;
		/// <summary>
		/// 補足
		/// </summary>
        public TextMeshProUGUI desc = null;

		/// <summary>
		/// ガチャの賞品
		/// </summary>
        private PrizeInfo[] orgPrize = null;

		/// <summary>
		/// ボタン名
		/// </summary>
		private string[] buttonNames =
		{
			"CloseButton",	// ボタン
        };

		/// <summary>
		/// ガチャの情報
		/// </summary>
		private GachaInfo info = null;

		/// <summary>
		/// サーバーから受け取った情報
		/// </summary>
		private WebApiManager.ApiGashaList.Response response = null;

		/// <summary>
		/// オブジェクト
		/// </summary>
		private GameObject itemObj = null;

		/// <summary>
		/// 最大STEP
		/// </summary>
		private int maxStep = 0;

		/// <summary>
		/// 今のSTEP
		/// </summary>
		private int curStep = 0;

		/// <summary>
		/// 今のタブ
		/// </summary>
		private int curTab = 0;

		/// <summary>
		/// Holds two counts per step, so it has maxStep * 2 entries: [step*2] is the count of
		/// prizes that are not fixed and [step*2+1] is the count of fixed prizes. For example, 3
		/// steps give 6 entries.
		/// </summary>
		private int[] prizeCount = null;


		/// <summary>
		/// Linear search that returns the index of the first exact match, or -1 when no entry
		/// matches.
		/// </summary>
		private int GetButtonId(string[] names,string name)
		{
            for (int i = 0, max = names.Length; i < max; i++)
            {
                if (names[i]== name) return i;
            }
            return (-1);
		}


		// 開いているか
		public bool IsActive{ get{ return gameObject.activeSelf;}}
		
		//-----------------------------------
		// 初期化
		//-----------------------------------
		void Start()
		{
			//--------------------------
			// ボタンハンドラ設定
			//--------------------------
			var buttons = this.GetComponentsInChildren<Button>();
			// Only buttons whose object name appears in buttonNames get a handler, so unnamed or
			// other buttons in the hierarchy are skipped.
			for(int i=0;i<buttons.Length;i++)
			{
				if( buttons[i] != null )
				{
					var butName = buttons[i].name;
					// A name that is not found gives -1, which casts to a ButtonId value outside
					// the enum, and the check below filters it out.
					var id = (ButtonId)GetButtonId(buttonNames,butName);
					if( id >= 0 )
					{
						buttons[i].onClick.AddListener( () => { this.onClicked(id); });
					}
				}
			}

			// 矢印ボタン
            if (arrowButton != null)
            {
                int count = arrowButton.Length;
                for (int i=0;i<count;i++)
                {
                    // The copy gives each lambda its own index, because all iterations of the loop
                    // share one i.
                    int id = i;
                    arrowButton[i].onClick.AddListener(() => { this.onClickedArrow(id); });
                }
            }

			// タブボタン
			if( tabButton != null )
			{
				int count = tabButton.Length;
                for (int i=0;i<count;i++)
                {
                    // A per-iteration copy, as for the arrows, so tab 0 and tab 1 report their own
                    // index.
                    int id = i;
					tabButton[i].onClick.AddListener( () => {this.onClickedTab(id);});
                }
			}
	
			// アニメ停止
			this.anim.speed = 0;
		}
	
		/// <summary>
		/// 開く
		/// </summary>
		public void Open(GachaInfo info, WebApiManager.ApiGashaList.Response response)
		{
			this.StartCoroutine(this.open(info, response));
		}

        /// <summary>
        /// Steps run in order: load the prefab, compute rates and order, sort, fill defaults, wait
        /// for the animator, set up the step counts, then draw. The title, tab and list calls come
        /// last because they read maxStep, curStep, prizeCount and itemObj.
        /// </summary>
        private IEnumerator open(GachaInfo info, WebApiManager.ApiGashaList.Response response)
		{
            this.info = info;
            this.response = response;

			// Box gachas use a character-icon cell, and every other type uses a name cell.
			// GachaItemIcon.Setup tells the two apart by whether icon[0] is set.
			string name = info.Type == GachaType.Box ? "GashaItemCharacterIcon" : "GashaItemNameIcon";
			var res = ResourceManager.LoadAssetAsync<GameObject>(name);
			yield return new WaitUntil(() => res.IsDone);

            this.itemObj = res.GetAsset<GameObject>();
			this.orgPrize = ResourceManager.GachaDatabase.GetPrizeAll(info.Id);
			int len = this.orgPrize.Length;
			if (response != null)
			{
				// 別途計算式のあるガチャの場合はサーバー情報から表示用に確立を再計算
				switch (info.Type)
				{
					case GachaType.Normal:
					case GachaType.Premium:
						{
							var category = response.m_gasha_category;
							for (int i = 0; i < category.Length; ++i)
							{
								var tmp = System.Array.FindAll(orgPrize, c => (int)c.Group == category[i].gasha_category_id);
								if (tmp != null)
								{
									// The category weight is divided by 100 and then shared evenly
									// among the category's prizes. For example, weight 30 over 3
									// prizes gives 0.1 for each.
									float rate = category[i].weight / 100f / tmp.Length;
									for (int j = 0; j < tmp.Length; ++j)
									{
										tmp[j].rate = rate;
										var chara = ResourceManager.CharacterDatabase.GetUnitData(tmp[j].UnitId);
										// sort_no is scaled by 100000000 so that it outranks the
										// character's OrderNo. For example, sort_no 2 with OrderNo
										// 15 gives 200000015, which sorts after every prize with
										// sort_no 1 while OrderNo stays below that scale.
										tmp[j].order = (ulong)category[i].sort_no * 100000000 + chara.OrderNo;
									}
								}
							}
						}
						break;
					case GachaType.StepUp:
						{
							var category = response.m_gasha_step_category;
							for (int i = 0; i < category.Length; ++i)
							{
								var tmp = System.Array.FindAll(orgPrize, c => (int)c.Group == category[i].gasha_step_category_id);
								if (tmp != null)
								{
									// The same even split of the weight as for normal and premium
									// gachas, applied to step categories.
									float rate = category[i].weight / 100f / tmp.Length;
									for (int j = 0; j < tmp.Length; ++j)
									{
										tmp[j].rate = rate;
										var chara = ResourceManager.CharacterDatabase.GetUnitData(tmp[j].UnitId);
										tmp[j].order = (ulong)category[i].sort_no * 100000000 + chara.OrderNo;
									}
								}
							}
						}
						break;
				}
			}
			// Sorts in ascending order of order. Prizes without server data keep whatever order
			// value the database gave them.
			System.Array.Sort(this.orgPrize, (a, b) => a.order >= b.order ? 1 : -1);

			for (int i = 0; i < len; ++i)
			{
				// Any prize that still has a zero rate gets an equal share of 100. For example, 4
				// prizes give 25 each.
				if (this.orgPrize[i].rate == 0)
				{
					this.orgPrize[i].rate = 100f / len;
				}
				// Marks prizes with none remaining, and GachaItemIcon.setupBox shows its Get tag
				// from this flag.
				this.orgPrize[i].boxget = this.orgPrize[i].Remain == 0;
			}
			
			//早すぎるとNullReferenceException
			yield return new WaitUntil(() => this.anim != null);

			if (info.Type == GachaType.StepUp && response != null)
			{
				var step = System.Array.FindAll(response.m_gasha_step, c => c.gasha_id == info.Id);
				this.maxStep = step.Length;
				// The saved step is 1-based, so subtracting 1 gives the 0-based curStep. A user
				// with no record starts at the first step.
				this.curStep = info.u_gasha != null ? info.u_gasha.step - 1 : 0;
				this.prizeCount = new int[this.maxStep * 2];
				for (int i = 0; i < this.maxStep; ++i)
				{
					// Looks up the step records by their 1-based step number, so the loop index i
					// maps to step i + 1.
					var tmp = System.Array.Find(step, c => c.step == i + 1);
					var ary = System.Array.FindAll(this.orgPrize, c => c.StepId == tmp.gasha_step_id);
					var a = System.Array.FindAll(ary, c => !c.IsFixed);
					this.prizeCount[i * 2 + 0] = a.Length;//未確定キャラ
					this.prizeCount[i * 2 + 1] = ary.Length - a.Length;//確定キャラ
				}
				// Overwrites the first step's slot for prizes that are not fixed with the total
				// prize count.
				this.prizeCount[0] = this.orgPrize.Length;
			}
			// For step-up gachas this call already draws the list and sets the tabs. The
			// changeTab, gather and updatePrize calls below then redraw the list with the same
			// state.
			this.setTitleText();

			this.changeTab();

            HomeScene.PlaySound(SoundId.SE_0050_Open);
			this.anim.Play("IN");
            this.anim.speed = 1f;

			var prize = this.gather();
			this.updatePrize(prize);
			this.updateDesc();
		}

		/// <summary>
		/// タイトルテキストを更新
		/// </summary>
		private void setTitleText()
		{
            if (this.info.Type == GachaType.StepUp)
            {
                // Shows the 1-based step number. For example, curStep 0 is shown as step 1.
                this.title.text = string.Format(ResourceManager.TextDatabase.GetCommonText("StepUpGashaCurrentStep"), (this.curStep + 1));

                var prize = this.gather();
                this.updatePrize(prize);

                if (this.info.Type == GachaType.StepUp)
                {
                    // Hides the second tab when the current step has no fixed prizes, and the next
                    // line falls back to tab 0 if that tab was selected.
                    this.tabAnim[1].gameObject.SetActive(this.prizeCount[this.curStep * 2 + 1] > 0);
                    if (this.curTab == 1 && this.tabAnim[1].gameObject.activeSelf == false) this.curTab = 0;
                }
                this.changeTab();
            }
            else
            {
                this.title.text = ResourceManager.TextDatabase.GetCommonText("Gacha" + this.info.Type);
            }
		}

		/// <summary>
		/// タブを変化
		/// </summary>
        private void changeTab ()
		{
			// Tab animations are driven only when at least two animators exist. Index 0 is the tab
			// for prizes that are not fixed, and index 1 is the tab for fixed prizes.
			if (this.tabAnim != null && this.tabAnim.Length >= 2)
			{
				if (this.curTab == 0)
				{
					this.tabAnim[0].Play("ON");
					this.tabAnim[1].Play("OFF");
				}
				else
				{
					this.tabAnim[0].Play("OFF");
					this.tabAnim[1].Play("ON");
				}
			}

            // Only step-up gachas filter by tab, so other types keep the list drawn by open.
            if (this.info.Type == GachaType.StepUp)
            {
				var prize = this.gather();
				this.updatePrize(prize);
			}
		}

		/// <summary>
		/// 表示する賞品を抜き出す
		/// </summary>
		private PrizeInfo[] gather ()
		{
            if (this.info.Type == GachaType.StepUp)
            {
				// Finds this gacha's record for the current 1-based step, takes the prizes with
				// that step's id, and then keeps those that are not fixed for tab 0 or the fixed
				// ones for tab 1.
				var step = System.Array.Find(this.response.m_gasha_step, c => c.gasha_id == this.info.Id && c.step == this.curStep + 1);
                var part = System.Array.FindAll(this.orgPrize, c => c.StepId == step.gasha_step_id);
                return System.Array.FindAll(part, c => this.curTab == 0 ? !c.IsFixed : c.IsFixed);
            }
            else
            {
                // Returns the whole sorted array itself, not a copy.
                return this.orgPrize;
            }
		}

		/// <summary>
		/// 賞品リストを更新
		/// </summary>
        private void updatePrize (PrizeInfo[] prize)
		{
			for (int i = 0; i < this.contentsRoot.childCount; ++i)
			{
				// Destroy is deferred until the end of the frame, so childCount does not change
				// while this loop walks the children by index.
				GameObject.Destroy(this.contentsRoot.GetChild(i).gameObject, 0);
			}

            for (int i = 0, max = prize.Length; i < max; i++)
            {
                // Creates one cell per prize under contentsRoot, keeping local layout values
                // (worldPositionStays false), in the order given by gather.
                var obj = GameObject.Instantiate<GameObject>(this.itemObj, this.contentsRoot, false);
				var icon = obj.GetComponent<GachaItemIcon>();
                icon.Setup(prize[i]);
            }
		}

		/// <summary>
		/// 補足説明を更新
		/// </summary>
		private void updateDesc ()
		{
			// Only step-up gachas get annotation text, and a missing desc field skips the update.
			if (this.info.Type == GachaType.StepUp && this.desc != null)
			{
				TextDatabase ttd = ResourceManager.TextDatabase;

				string txt = ttd.GetCommonText("StepUpGashaAnnotation00") + "\n\n";
				txt += ttd.GetCommonText("StepUpGashaAnnotation01") + "\n\n";
				txt += string.Format(ttd.GetCommonText("StepUpGashaAnnotation02"), this.maxStep) + "\n\n";
				var count = 0;
				// Adds one line for each step that has fixed prizes, numbered from 1, and a blank
				// line follows only if at least one such line was added.
				for (int i = 0; i < this.prizeCount.Length / 2; ++i)
				{
					if (this.prizeCount[i * 2 + 1] > 0)
					{
						txt += string.Format(ttd.GetCommonText("StepUpGashaAnnotation03"), (i + 1), ttd.GetCommonText("StepUpGashaConfirmedChara")) + "\n";
						count++;
					}
				}
                if (count > 0) txt += "\n";
				txt += string.Format(ttd.GetCommonText("StepUpGashaAnnotation04"), ttd.GetCommonText("StepUpGashaConfirmedChara"), ttd.GetCommonText("StepUpGashaNormalChara"));
	
				this.desc.text = txt;
			}
		}

		/// <summary>
		/// 閉じる
		/// </summary>
        private IEnumerator close()
		{
			HomeScene.PlaySound(SoundId.SE_0060_Close);
            this.anim.Play("OUT");
            
            // Waits one frame before each check, so the OUT state has started before its progress
            // is read. The window is hidden once the state reaches the end (normalizedTime 1).
            while (true)
            {
                yield return null;
                
                var state = this.anim.GetCurrentAnimatorStateInfo(0);
                if (state.normalizedTime >= 1f) break;
            }

            gameObject.SetActive(false);
		}

#region Callback
		/// <summary>
		/// ボタンが押された
		/// </summary>
		private void onClicked(ButtonId id)
		{
			switch( id )
			{
			case ButtonId.Close:	// 閉じる
				HomeScene.PlaySound(SoundId.SE_0030_Cancel);
				break;
			}
			// Runs for every id. Only Close adds its own cancel sound first.
			StartCoroutine(this.close());
		}

		/// <summary>
		/// 矢印ボタンが押された
		/// </summary>
        private void onClickedArrow (int id)
		{
			switch (id)
			{
                case 0:
                    HomeScene.PlaySound(SoundId.SE_0010_OK);
                    --this.curStep;
                    // Wraps backward, so leaving the first step goes to the last one. For example,
                    // with 3 steps, curStep 0 becomes 2.
                    if (this.curStep < 0) this.curStep = (this.maxStep - 1);
                    this.setTitleText();
					this.updateDesc();
                    break;
                case 1:
                    HomeScene.PlaySound(SoundId.SE_0010_OK);
                    ++this.curStep;
                    // Wraps forward, so passing the last step goes back to step 0.
                    if (this.curStep >= this.maxStep) this.curStep = 0;
                    this.setTitleText();
					this.updateDesc();
                    break;
			}
		}

		/// <summary>
		/// タブボタンが押された
		/// </summary>
        private void onClickedTab (int id)
		{
			switch(id)
			{
			case 0:
				// Pressing the tab that is already selected does nothing: there is no sound and no
				// redraw.
				if (this.curTab != 0)
				{
                    HomeScene.PlaySound(SoundId.SE_0010_OK);
					this.curTab = 0;
                    this.changeTab();
				}
				break;
			case 1:
				if (this.curTab != 1)
				{
                    HomeScene.PlaySound(SoundId.SE_0010_OK);
					this.curTab = 1;
                    this.changeTab();
				}
				break;
			}
		}
#endregion
	
        /// <summary>
        /// Public entry point that behaves like pressing the close button, including its sound.
        /// </summary>
        public void OnClickedBack()
        {
            onClicked(ButtonId.Close);
        }

    }

}
