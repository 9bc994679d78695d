/*
 * Holds one character's attack data for a puzzle battle: the unit record, its icon and stand
 * sprites, an optional skill prefab, and an additive list of attack multipliers. Setup must run
 * first, since ColorType and BaseAttack read the unit record it stores. Every change to the
 * multiplier list goes through UpdateAttackMultiplier, so AttackMultiplier always equals the sum
 * of the list entries.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 1キャラクター単位の攻撃情報
/// </summary>
public class PuzzleChara
{
    public Sprite                   CharaSprite;     //! キャラクターアイコン
    public Sprite                   StandSprite;     //! キャラクタースタンドイラスト
    public GameObject               SkillPrefab;     //! スキルPrefab
    /// <summary>
    /// Not assigned in this class; Setup only loads SkillPrefab.
    /// </summary>
    public PuzzleSkillBase          Skill;           //! 使用するスキル
    public int                      PopCount;        //! 消したパネルの数

    /// <summary>
    /// データ
    /// </summary>
    public UnitInfo Chara { get; private set; }

    /// <summary>
    /// キャラクターカラー
    /// </summary>
    public EPanelColor ColorType { get { return this.Chara.UnitPanelColorType; } }

    /// <summary>
    /// 基本攻撃力
    /// </summary>
    public ulong BaseAttack { get { return this.Chara.AttackPower; } }

    /// <summary>
    /// 攻撃力倍率
    /// </summary>
    public float AttackMultiplier { get; private set; }

    /// <summary>
    /// 攻撃倍率リスト
    /// </summary>
    private List<float> attackMultiplierList = new List<float>();

    /// <summary>
    /// 攻撃倍率の追加
    /// </summary>
    public void AddAttackMultiplier(float mult)
    {
        this.attackMultiplierList.Add(mult);
        this.UpdateAttackMultiplier();
    }
    
    /// <summary>
    /// 攻撃倍率の削除
    /// </summary>
    public void RemoveAttackMultiplier(float mult)
    {
        // Removes only the first entry equal to mult. If none matches, the list is unchanged, but
        // the total is still recomputed.
        this.attackMultiplierList.Remove(mult);
        this.UpdateAttackMultiplier();
    }
    
    /// <summary>
    /// 攻撃倍率の全削除
    /// </summary>
    public void ClearAttackMultiplier()
    {
        this.attackMultiplierList.Clear();
        this.UpdateAttackMultiplier();
    }
    
    /// <summary>
    /// 攻撃倍率の正のみ削除
    /// </summary>
    public void ClearPositiveMultiplier()
    {
        // Walks backwards so RemoveAt does not shift entries that are still to be checked.
        for (var e = this.attackMultiplierList.Count - 1; e >= 0; --e)
        {
            // Zero counts as positive here and as negative in ClearNegativeMultiplier, so either
            // clear drops zero entries.
            if (this.attackMultiplierList[e] >= 0.0f)
            {
                this.attackMultiplierList.RemoveAt(e);
            }
        }
        this.UpdateAttackMultiplier();
    }

    /// <summary>
    /// 攻撃倍率の負のみ削除
    /// </summary>
    public void ClearNegativeMultiplier()
    {
        for (var e = this.attackMultiplierList.Count - 1; e >= 0; --e)
        {
            if (this.attackMultiplierList[e] <= 0.0f)
            {
                this.attackMultiplierList.RemoveAt(e);
            }
        }
        this.UpdateAttackMultiplier();
    }

    /// <summary>
    /// 攻撃力倍率更新
    /// </summary>
    private void UpdateAttackMultiplier()
    {
        // Multipliers add rather than multiply: entries 0.5 and -0.2 give 0.3, and an empty list
        // gives 0.
        this.AttackMultiplier = 0.0f;
        for (var ii = 0; ii < this.attackMultiplierList.Count; ++ii)
        {
            this.AttackMultiplier += this.attackMultiplierList[ii];
        }
    }

    /// <summary>
    /// セットアップ
    /// </summary>
    /// <param name="chara">キャラクターデータ</param>
    /// <param name="loadSkill">スキルロードするか</param>
    public void Setup(UnitInfo chara, bool loadSkill)
    {
        // キャラクター情報を保持
        this.Chara = chara;

        // スキル情報を取得
        if (loadSkill)
        {
            // The prefab name is the unit's file prefix plus _skill. When that asset does not
            // load, General_en0_skill is used instead. Character audio is loaded only together
            // with the skill.
            this.SkillPrefab = ResourceManager.LoadAsset<GameObject>(chara.FilePrefix + "_skill");
            // データが無い場合はデフォのスキルを使う
            if (this.SkillPrefab == null)
            {
                this.SkillPrefab = ResourceManager.LoadAsset<GameObject>("General_en0_skill");
            }

            // キャラクター音声を取得
            EngineSingleton<CriAudioManager>.Instance.LoadCharaAudio(chara.Id);
        }

        // キャラ画像を取得
        this.CharaSprite = ResourceManager.LoadAsset<Sprite>(ResourceManager.CharacterDatabase.GetCharaIconName(chara.Id, false));

        // スタンド画像を取得
        this.StandSprite = ResourceManager.LoadAsset<Sprite>(ResourceManager.CharacterDatabase.GetStandIconName(chara.Id));
    }

    /// <summary>
    /// Only set through SetSecondaryColor; false until then.
    /// </summary>
    public bool UseSecondaryColor { get; private set; }

    public void SetSecondaryColor(bool set)
    {
        this.UseSecondaryColor = set;
    }
}
