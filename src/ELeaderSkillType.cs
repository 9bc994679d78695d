/// <summary>
/// リーダースキルの効果の種類
/// </summary>
public enum ELeaderSkillType
{
    /// <summary>なし</summary>
    None = 0,

    /// <summary>「一定時間攻撃力アップ」</summary>
    AttackUpOverTime,

    /// <summary>「指定形「〇」のピースを消した場合、攻撃力アップ」</summary>
    AttackUpForMatch,

    /// <summary>「指定形「〇」のピースを消してコンプした場合、攻撃力アップ」</summary>
    AdditionalCombo,

    /// <summary>リーダースキル発動時「リーダースキル、サブスキルゲージチャージ」</summary>
    LeaderSubSkillCharge,

    /// <summary>リーダースキル発動時「リーダースキルゲージチャージ」</summary>
    LeaderSkillCharge,

    /// <summary>リーダースキル発動時「サブスキルゲージチャージ」</summary>
    SubSkillCharge,

    /// <summary>リーダースキル発動時「スタンゲージチャージ」</summary>
    StandGaugeCharge,

    /// <summary>「ランダムな場所に味方ピース出現」</summary>
    RandomCharaPieceChange,

    /// <summary>「ランダムな場所に「〇」ピース出現」</summary>
    RandomPieceChange,

    /// <summary>コイン獲得量UP</summary>
    CoinUp,

    /// <summary>ショッピングポイント獲得量UP</summary>
    ShoppingPointUp,

    /// <summary>タイムを＋Ｘ秒延長する</summary>
    AddTime,

    /// <summary>リーダースキル発動毎に「〇」ピースが追加で出現する</summary>
    DropPiece,
}
