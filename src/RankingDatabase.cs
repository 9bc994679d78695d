/// <summary>
/// Ranking master table (no master rows yet: rankings come from api/scoreattack/ranking.json)
/// </summary>
public class RankingDatabase
{
}
