/*
 * Plays the reveal for one unit drawn from a gacha and sets IsDone when it finishes. Start hides
 * every tag, sets all canvas groups to transparent, gives the canvas a camera and only then sets
 * isReady, which open waits for. A new unit plays a rarity sound and shows the Get and New tags. A
 * unit the player already owns instead animates its skill experience from the before value to the
 * after value over several frames, with extra effects at each level-up. Fadeout is a separate
 * coroutine that callers can wait on after IsDone.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI.Home
{

	/// <summary>
	/// ガチャ取得時表示用の演出
	/// </summary>
	public class GachaGet : MonoBehaviour
	{
		/// <summary>
		/// ユニット名
		/// </summary>
        public TextMeshProUGUI unitName = null;
		/// <summary>
		/// キャラ名
		/// </summary>
		public TextMeshProUGUI charName = null;
		/// <summary>
		/// スキル名
		/// </summary>
        public TextMeshProUGUI skillName = null;
		/// <summary>
		/// スキルレベル
		/// </summary>
        public TextMeshProUGUI skillLevel = null;
		/// <summary>
		/// スキルパラメータ
		/// </summary>
        public TextMeshProUGUI[] skillParam = null;
		/// <summary>
		/// 経験値ゲージ
		/// </summary>
        public CommonGauge expGauge = null;
		/// <summary>
		/// Getバッジ
		/// </summary>
        public GameObject tagGet = null;
		/// <summary>
		/// Newバッジ
		/// </summary>
        public GameObject tagNew = null;
		/// <summary>
		/// スキルタグ
		/// </summary>
		public GameObject tagSkill = null;
		/// <summary>
		/// スキルアップタグ
		/// </summary>
		public GameObject tagSkillUp = null;
		/// <summary>
		/// スキルレベルアップタグ
		/// </summary>
		public GameObject tagSkillLevelUp = null;
		/// <summary>
		/// スキルレベルアップ演出
		/// </summary>
		public GameObject efxSkillLevelUp = null;
		/// <summary>
		/// キャンバスグループ
		/// </summary>
        public CanvasGroup[] canvasGroup = null;
		/// <summary>
		/// アニメーター
		/// </summary>
        public Animator anim = null;
		/// <summary>
		/// レアリティイメージ
		/// </summary>
        public UnityEngine.UI.Image rarityImage = null;
		/// <summary>
		/// レアリティスプライト
		/// </summary>
        public Sprite[] raritySprite = null;
        /// <summary>
        /// Effect objects indexed by rarity, the same way as raritySprite.
        /// </summary>
        public GameObject[] rarityEff = null;
		/// <summary>
		/// スキルレベル最大テキスト
		/// </summary>
        public GameObject skillMaxTag = null;

		/// <summary>
		/// ガチャ情報
		/// </summary>
		private CharacterGacha characterGacha = null;
		/// <summary>
		/// 準備完了か
		/// </summary>
		private bool isReady = false;
		/// <summary>
		/// チュートリアルUI
		/// </summary>
		private UITutorial tutorial = null;


		// 演出完了
		public bool IsDone { get; private set; }


		/// <summary>
		/// 初期化
		/// </summary>
		void Start()
		{
            // Reads HomeScene.Instance, so this component expects the home scene to exist when it
            // starts.
            this.tutorial = HomeScene.Instance.Tutorial;

			this.tagGet.SetActive(false);
			this.tagNew.SetActive(false);
			this.tagSkill.SetActive(false);
			this.tagSkillUp.SetActive(false);
			this.tagSkillLevelUp.SetActive(false);
			this.efxSkillLevelUp.SetActive(false);

			for (int i=0;i<this.canvasGroup.Length;i++)
            {
                this.canvasGroup[i].alpha = 0f;
            }

            var canvas = this.GetComponent<Canvas>();
            if (canvas.worldCamera == null) canvas.worldCamera = Engine.UiCamera;

			// Set last, so open does not write text or tags before Start has reset them.
			this.isReady = true;
		}
		
		/// <summary>
		/// 開く
		/// </summary>
		public void Open(CharacterGacha characterGacha, CharacterGacha.GachaUnitInfo gachaUnitInfo)
		{
			this.characterGacha = characterGacha;

			StartCoroutine(this.open(gachaUnitInfo));
		}

        private IEnumerator open(CharacterGacha.GachaUnitInfo gachaUnitInfo)
		{
			yield return new WaitUntil(()=>this.isReady);

            var unitInfo = ResourceManager.CharacterDatabase.GetUnitData(gachaUnitInfo.id);

            if (this.rarityImage != null)
            {
                this.rarityImage.sprite = this.raritySprite[(int)unitInfo.Rarity];
            }
            // Indexed directly by rarity, so the array needs an entry for every rarity value.
            if (this.rarityEff[(int)unitInfo.Rarity] != null)
            {
                this.rarityEff[(int)unitInfo.Rarity].SetActive(true);
            }
            if (PresentBoxWindow.Instance != null)
            {
                PresentBoxWindow.Instance.IsSkillMax = false;
            }
            this.unitName.text = unitInfo.Name;
            // Adds a new ruby text component on every open and uses it to set the character and
            // skill names.
            var rubyText = this.charName.gameObject.AddComponent<RubyTextMeshProUGUI>();
            rubyText.SetText(unitInfo.CharacterRubyName);
            rubyText = this.skillName.gameObject.AddComponent<RubyTextMeshProUGUI>();
            rubyText.SetText(unitInfo.SkillRubyName);
            this.skillParam[0].text = unitInfo.SkillParamText1;
            // A second skill parameter type of 0 means there is no second parameter, so the row
            // holding skillParam[2] is hidden.
            if ((int)unitInfo.SkillParamType2 != 0)
            {
                this.skillParam[2].text = unitInfo.SkillParamText2;
            }
            else
            {
                this.skillParam[2].transform.parent.gameObject.SetActive(false);
            }

			if (gachaUnitInfo.isNew)
			{
				switch (unitInfo.Rarity)
				{
				case UnitRarityId.Bronze:	HomeScene.PlaySound(SoundId.SE_0260_CharaGet); break;
				case UnitRarityId.Silver:	HomeScene.PlaySound(SoundId.SE_0261_CharaGetSilver); break;
				case UnitRarityId.Gold:		HomeScene.PlaySound(SoundId.SE_0262_CharaGetGold); break;
				}
				this.tagGet.SetActive(true);
				this.tagNew.SetActive(true);

				this.skillLevel.text = $"{unitInfo.variant.SkillLevel}/{unitInfo.variant.SkillMaxLevel}";

				var anim = this.tagGet.GetComponent<Animator>();
				// Checks before yielding, so no frame is spent waiting if the Get tag animation is
				// already past three quarters.
				while (true)
				{
					var state = anim.GetCurrentAnimatorStateInfo(0);
					if (state.normalizedTime >= 0.75f) break;

					yield return null;
				}
			}
			else
			{
				HomeScene.PlaySound(SoundId.SE_0250_GashaSkillLvUp);

				this.tagSkill.SetActive(true);
				this.tagSkillUp.SetActive(true);

                var characterDatabase = ResourceManager.CharacterDatabase;
				// The experience gained from this draw. The loop below counts exp up from the
				// before value by this amount.
				var skillExpGain = gachaUnitInfo.unit_get_info.after_skill_exp - gachaUnitInfo.unit_get_info.before_skill_exp;//上昇値
				var exp = (float)gachaUnitInfo.unit_get_info.before_skill_exp;
				var level = gachaUnitInfo.unit_get_info.before_skill_level;
				var prev = level;
				var maxExp = exp + skillExpGain;
                // Shows the max tag from the starting level only, and also sets the present box
                // window's flag when that window exists.
                this.skillMaxTag.SetActive(level >= unitInfo.variant.SkillMaxLevel);
                if (PresentBoxWindow.Instance != null)
                {
                    if (this.skillMaxTag.activeSelf) PresentBoxWindow.Instance.IsSkillMax = true;
                }
                var orgLevel = unitInfo.variant.SkillLevel;
                // Sets the unit's shared variant level to the starting level, so the skill
                // parameter text reads values for that level. It is restored after the loop.
                unitInfo.variant.SkillLevel = level;

				this.skillLevel.text = $"{level}/{unitInfo.variant.SkillMaxLevel}";
				this.skillParam[1].text = $"{unitInfo.GetSkillDisplayParam1(0)}";
				if ((int)unitInfo.SkillParamType2 != 0)
				{
					this.skillParam[3].text = $"{unitInfo.GetSkillDisplayParam2(0)}";
				}
			
				var rate = characterDatabase.GetCharacterSkillExpRate(unitInfo.SkillLevelId, (int)exp);
				this.expGauge.SetGaugeRate(rate);

				var anim = this.tagSkillUp.GetComponent<Animator>();
				yield return new WaitUntil(() => anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.75f);

                var sid = HomeScene.PlaySound(SoundId.SE_0130_GainExp, true);

                // Each step adds twice the current level's experience range times that frame's
                // delta time, so one level fills in about half a second if the frame rate stays
                // the same. For example, a range of 200 at 0.016 seconds per frame gives 6.4 per
                // step.
                var inc = characterDatabase.GetSkillExpRange(unitInfo.SkillLevelId, level) * (2f * Time.deltaTime);
				// Stops when all the gained experience has been counted or the level reaches the
				// skill maximum, whichever happens first.
				while (exp < maxExp && level < unitInfo.variant.SkillMaxLevel)
				{
					exp += inc;
					// Clamps the last step, so exp never goes past the after value.
					if (exp > maxExp) exp = maxExp;

					level = characterDatabase.GetSkillLevel(unitInfo.SkillLevelId, (int)exp);
                    unitInfo.variant.SkillLevel = level;

					rate = characterDatabase.GetCharacterSkillExpRate(unitInfo.SkillLevelId, (int)exp);
					this.expGauge.SetGaugeRate(rate);

					// On a level-up: stop the looping sound, fill the gauge, work out a new step
					// size for the new level's range, replay the tag, spawn a copy of the effect,
					// wait for the tag animation to finish, and then update the texts and the
					// gauge before restarting the loop sound.
					if (level > prev)
					{
                        HomeScene.StopLoopSound(sid);
                        HomeScene.PlaySound(SoundId.SE_0140_LvUp);

						this.expGauge.SetGaugeRate(1f);

						prev = level;
						inc = characterDatabase.GetSkillExpRange(unitInfo.SkillLevelId, level) * (2f * Time.deltaTime);

						HomeScene.PlaySound(SoundId.SE_0280_SkillLvUp);

						this.tagSkillUp.SetActive(false);
						// Turned off and then on, so the level-up tag plays from the start again
						// on every level-up.
						this.tagSkillLevelUp.SetActive(false);
						this.tagSkillLevelUp.SetActive(true);

						// A copy is spawned each time under the same parent, keeping its world
						// position, and the template object stays inactive.
						var efx = GameObject.Instantiate<GameObject>(this.efxSkillLevelUp, this.efxSkillLevelUp.transform.parent, true);
						efx.SetActive(true);

						anim = this.tagSkillLevelUp.GetComponent<Animator>();
						yield return new WaitUntil(() => anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f);

						this.skillLevel.text = $"{level}/{unitInfo.variant.SkillMaxLevel}";
						this.skillParam[1].text = $"{unitInfo.GetSkillDisplayParam1(0)}";

						if ((int)unitInfo.SkillParamType2 != 0)
						{
							this.skillParam[3].text = $"{unitInfo.GetSkillDisplayParam2(0)}";
						}
						this.expGauge.SetGaugeRate(rate);

						sid = HomeScene.PlaySound(SoundId.SE_0130_GainExp, true);
					}

					yield return null;
				}
                // Stops whichever loop sound id is current, including one restarted after the last
                // level-up.
                HomeScene.StopLoopSound(sid);

                // 復帰しておく
                unitInfo.variant.SkillLevel = orgLevel;
            }

			
			// Reached by both the new-unit path and the skill-up path.
			this.IsDone = true;
		}

		/// <summary>
		/// フェードアウト
		/// </summary>
		public IEnumerator Fadeout()
		{
			this.anim.Play("Out");

			// Waits one frame so that the animator has entered the Out state before its progress
			// is checked.
			yield return null;
			yield return new WaitUntil(()=>anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f);
		}

	}
}
