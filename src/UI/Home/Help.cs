/*
 * Shows a menu page with two buttons, each of which opens a web view. Start fills the labels from
 * the text database by index. Each button is identified by its parent's name joined to its own
 * name with a dot, which must match an entry of buttonNames. A tap passes the chosen address and
 * the button's current label text to the home scene's web view window, and Back returns to the
 * previous page unless a web view is open.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI.Home
{
	/// <summary>
	/// ヘルプ画面
	/// </summary>
	public class Help : PageBase
	{
		/// <summary>
		/// ボタンID
		/// </summary>
		private enum ButtonId
		{
            /// <summary>
            /// Its value is the index of the matching entry in buttonNames.
            /// </summary>
            Help = 0,   // ヘルプ＆ＦＡＱ
            ChangingBirthday,   // 誕生日を変更する

		}

		/// <summary>
		/// ボタン名
		/// </summary>
		private string[] buttonNames =
		{
			"Help.Button",	// ボタン
            "ChangingBirthday.Button",  // ボタン
        };
        /// <summary>
        /// ラベル名
        /// </summary>
        private string[] labelNames =
        {
			"OptionalMenuButtonHelp",	// ボタン１
			"OptionalMenuButtonEditBirthday",	// ボタン２
		};

		public TextMeshProUGUI[] labels = null;
		
		//-----------------------------------
		// 初期化
		//-----------------------------------
		void Start()
		{
			TextDatabase ttd = ResourceManager.TextDatabase;

            // labels are paired with labelNames by index, so labels may hold at most two entries.
            for (int i = 0; i < this.labels.Length; i++)
			{
				this.labels[i].text = ttd.GetCommonText(this.labelNames[i]);
			}

			//--------------------------
			// ボタンハンドラ設定
			//--------------------------
			var buttons = this.GetComponentsInChildren<Button>();
			for(int i=0;i<buttons.Length;i++)
			{
                if (buttons[i] != null)
                {
                    var parentName = buttons[i].transform.parent.name;
                    // Uses the parent's name as well, so buttons that share an object name can be
                    // told apart. For example, parent "Help" and button "Button" give
                    // "Help.Button".
                    var butName = parentName + "." + buttons[i].name;
                    var id = (ButtonId)GetButtonId(buttonNames, butName);
                    if ((int)id >= 0)
                    {
                        var text = buttons[i].GetComponentInChildren<TextMeshProUGUI>();
                        // The label text is read when the button is clicked, not when the handler
                        // is added, and it becomes the web view title.
                        buttons[i].onClick.AddListener(() => { this.onClicked(id, text.text); });
                    }
                }
			}
		}
	
#region Callback
		/// <summary>
		/// ボタンが押された
		/// </summary>
		public override void OnClicked( HomeScene.ButtonId id )
		{
            // Ignores Back while a web view is open.
            if (HomeScene.Instance.IsWebViewOpened) return;

			switch( id )
			{
			case HomeScene.ButtonId.Back:	Selected = Previous; break;	// もどる
			}
		}


		/// <summary>
		/// ボタンが押された
		/// </summary>
		private void onClicked( ButtonId id, string text)
		{
			string url = null;
			switch( id )
			{
            case ButtonId.Help:	// ヘルプ＆FAQ
					url = "https://www.google.co.jp/";
					break;

            case ButtonId.ChangingBirthday:	// 誕生日を変更する
					url = "https://www.google.co.jp/";
					break;
			}

            // An id that matches no case leaves url null, so nothing opens.
            if (url != null)
            {
                HomeScene.Instance.OpenWebViewWindow(url, text);
            }
		}
#endregion

	}
}
