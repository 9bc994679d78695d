/// <summary>
/// ステージ情報
/// </summary>
public class StageInfo
{
    /// <summary>
    /// 敵キャラデータ
    /// </summary>
    public EnemyData EnemyData { get; private set; }
    
    /// <summary>
    /// 敵キャラレベル
    /// </summary>
    public int Level { get; private set; }

    /// <summary>
    /// 敵キャラHP
    /// </summary>
    public ulong BossHP { get; private set; }

    /// <summary>
    /// イベントカード情報
    /// </summary>
    public StoryCardInfo StoryCard { get; private set; }

    /// <summary>
    /// イベントスコアアタックかどうか
    /// </summary>
    public bool IsScoreAttack
    {
        get
        {
            // Both bingo card types also count as score attack, so IsBingo being true implies
            // IsScoreAttack is true. With no current card, both are false.
            return this.StoryCard != null && (this.StoryCard.CardType == StoryCardType.ScoreAttack || this.StoryCard.CardType == StoryCardType.Bingo || this.StoryCard.CardType == StoryCardType.EventBingo);
        }
    }

    /// <summary>
    /// ビンゴカードかどうか
    /// </summary>
    public bool IsBingo
    {
        get
        {
            return this.StoryCard != null && (this.StoryCard.CardType == StoryCardType.Bingo || this.StoryCard.CardType == StoryCardType.EventBingo);
        }
    }

    /// <summary>
    /// 現在のスコアアタック最高スコア
    /// </summary>
    public ulong HighScore { get; private set; }

    /// <summary>
    /// チュートリアルステージかどうか
    /// </summary>
    public bool IsTutorial { get; private set; }

    /// <summary>
    /// HP上書き
    /// </summary>
    /// <param name="hp"></param>
    public void OverrideBossHP(ulong hp)
    {
        // Replaces the HP chosen in Setup; calling Setup again afterwards recomputes and
        // overwrites it.
        this.BossHP = hp;
    }

    /// <summary>
    /// 生成・初期化
    /// </summary>
    /// <param name="enemy">敵キャラDB</param>
    /// <param name="level">レベル</param>
    public void Setup(EnemyData enemy, int level)
    {
        // The card is read at setup time and must be stored before the IsScoreAttack check below,
        // which depends on it.
        this.StoryCard = ResourceManager.StoryCardDatabase.GetCurrentCard();
        this.EnemyData = enemy;
        this.Level = level;

        CharacterDatabase chara = ResourceManager.CharacterDatabase;

        // A positive OverrideHp on the enemy record takes priority; otherwise HP comes from the
        // character database by stage level.
        if (this.EnemyData.OverrideHp > 0)
        {
            this.BossHP = this.EnemyData.OverrideHp;
        }
        else
        {
            this.BossHP = chara.GetEnemyHPData(this.Level);
        }

        // イベントスコア取得
        if (this.IsScoreAttack)
        {
            // HighScore is only written for score-attack stages; otherwise it keeps its previous
            // value, which is 0 on a new instance.
            this.HighScore = AppClient.GetStoryCardScore(this.StoryCard);
        }

        GlobalSettings gs = ResourceManager.GlobalDatabase.GetGlobalSettings();
        // The stage counts as a tutorial when the enemy id matches any of the three tutorial enemy
        // ids in the global settings.
        this.IsTutorial = this.EnemyData.EnemyId == gs.TutorialEnemy1Id || this.EnemyData.EnemyId == gs.TutorialEnemy2Id || this.EnemyData.EnemyId == gs.TutorialEnemy3Id;
    }
}
