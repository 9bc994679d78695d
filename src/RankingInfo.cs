using System;

/// <summary>
/// Score-attack ranking of one story card (api/scoreattack/ranking.json)
/// </summary>
[Serializable]
public class RankingInfo
{
	public int story_card_id;
	public int mission_id;
	public WebApiManager.RankingList[] ranking_list;					// global ranking
	public WebApiManager.FollowRankingList[] follow_ranking_list;		// ranking among follows
}
