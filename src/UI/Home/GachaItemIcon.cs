/*
 * Fills one prize cell in a list. The prefab variant decides the layout: when icon[0] is missing,
 * the cell shows the character name, the rate as a percentage and the unit name. Otherwise the
 * cell loads the character's icon sprite over several frames and shows the remaining count. The
 * star sprite for the unit's rarity is set in both cases.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI.Home
{

	public class GachaItemIcon : MonoBehaviour
	{
		/// <summary>
		/// アイコン画像
		/// </summary>
		public Image[] icon = null;
		/// <summary>
		/// 名前
		/// </summary>
		public TextMeshProUGUI name = null;
		/// <summary>
		/// 説明
		/// </summary>
		public TextMeshProUGUI desc = null;
		/// <summary>
		/// 確率
		/// </summary>
        public TextMeshProUGUI rate = null;
		/// <summary>
		/// 残数表示
		/// </summary>
        public TextMeshProUGUI num = null;

		/// <summary>
		/// 星表示
		/// </summary>
		public Sprite[] star=null;

		/// <summary>
		/// Shown only in the box layout, for prizes with none remaining.
		/// </summary>
		public GameObject tagGet = null;

		//-----------------------------------
		// 初期化
		//-----------------------------------
		void Start()
		{
			
		}

		//-----------------------------------
		// セットアップ
		//-----------------------------------
		public void Setup ( PrizeInfo prize )
		{
			var unitInfo = ResourceManager.CharacterDatabase.GetUnitData(prize.UnitId);
            if (this.icon[0] == null) //ガチャ詳細画面
            {
                this.name.text = ResourceManager.CharacterDatabase.GetCharacterName(prize.UnitId);
                // Shows three decimals. For example, a rate of 0.1 is shown as "0.100%".
                this.rate.text = prize.rate.ToString("f3") + "%";
                if (this.desc != null)
                {
                    //alias
					this.desc.text = unitInfo.Name;
                }
            }
            else //ボックス画面
            {
				StartCoroutine(this.setupBox(prize));
                this.num.text = prize.Remain.ToString();
            }

			// Assumes icon has at least two entries, with index 1 being the star image in both
			// layouts.
			this.icon[1].sprite = this.star[(int)unitInfo.Rarity];

		}

		private IEnumerator setupBox(PrizeInfo prize)
		{
			var unitInfo = ResourceManager.CharacterDatabase.GetUnitData(prize.UnitId);
			var res = ResourceManager.LoadAssetAsync<Sprite>(unitInfo.CharaIconName );
			yield return new WaitUntil(() => res.IsDone);

			this.icon[0].sprite = res.GetAsset<Sprite>();
            // Set only after the sprite has loaded, from the boxget flag that GachaDetailWindow
            // fills in when Remain is 0.
            this.tagGet.SetActive(prize.boxget);
		}
	}

}
