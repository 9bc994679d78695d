/// <summary>
/// ストーリーカードの種類
/// </summary>
public enum StoryCardType
{
    Permanent = 0,
    /// <summary>
    /// Values step by 100 between kinds, so Event is 100 and EventBingo is 700.
    /// </summary>
    Event = 100,
    EventEnemy = 200,
    ScoreAttack = 300,
    Campaign = 400,
    CampaignEnemy = 500,
    Bingo = 600,
    EventBingo = 700,
}
