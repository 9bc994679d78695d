/// <summary>
/// リーダースキルの発動条件
/// </summary>
public enum ELeaderSkillTrigger
{
    /// <summary>なし</summary>
    None = 0,

    /// <summary>開始時のみ</summary>
    StartOnly,

    /// <summary>常時</summary>
    Always,

    /// <summary>攻撃なら毎回</summary>
    AttackEvery,

    /// <summary>自分の発動で毎回</summary>
    SkillEvery,

    /// <summary>使用キャラスキルを使用したら</summary>
    SkillSelf,

    /// <summary>自分以外が発動時に毎回</summary>
    SkillOther,

    /// <summary>敵が行動したら毎回</summary>
    ActionEnemy,

    /// <summary>敵がスキルを使用したら</summary>
    SkillEnemy,

    /// <summary>敵に攻撃を行ったら毎回</summary>
    BaseAttackEnemy,

    /// <summary>得点が一定数以上</summary>
    ScoreHigherThan,

    /// <summary>得点が一定数以下</summary>
    ScoreLessThan,

    /// <summary>敵HPが一定%残っている間ON</summary>
    EnemyHPMoreThan,

    /// <summary>敵HPが一定%以下の場合ON</summary>
    EnemyHPLessThan,

    /// <summary>自コンボ時のみ</summary>
    MatchNumGreaterThan,

    /// <summary>自コンボ時のみ</summary>
    MatchNumLessThan,

    /// <summary>自コンボ時のみ</summary>
    MatchNumEqual,

    /// <summary>形が「***」の時</summary>
    MatchShape,

    /// <summary>スタン威力のサイズが○以上の時</summary>
    StandSizeGreaterThan,

    /// <summary>スタン威力のサイズが○以下の時</summary>
    StandSizeLessThan,

    /// <summary>スタン威力のサイズが○の時</summary>
    StandSizeEqual,

    /// <summary>コンプリートコンボが○以上</summary>
    ComboGreaterThan,

    /// <summary>コンプリートコンボが○以下</summary>
    ComboLessThan,

    /// <summary>スタン中はON</summary>
    DuringStandMode,

    /// <summary>サブメンバーが指定色</summary>
    SubColorIs,

    /// <summary>ランダムで一定間隔毎</summary>
    RandomInterval,

    /// <summary>ドロップ時</summary>
    DropCount,

    /// <summary>自コンボ時のみ</summary>
    AllMatchNumGreaterThan,

    /// <summary>自コンボ時のみ</summary>
    AllMatchNumLessThan,

    /// <summary>自コンボ時のみ</summary>
    AllMatchNumEqual,
}
