/*
 * Handles a score-attack puzzle result. The outer request class holds the same result values as
 * the bingo request and posts to its own fixed url, and its nested Response, created in the
 * constructor, receives the reply. On an OK status, Response.Setup updates the shared
 * WebApiManager counters and reloads the player's collections through AppClient. It also loads and
 * saves any returned highest story-card scores, then logs every field through reportResult.
 */
using System;
using UnityEngine.Networking;

public partial class WebApiManager
{
	[Serializable]
	public class ApiPuzzleResultScoreAttack : ApiBase
	{
		[Serializable]
		public class Response : ResponseBase
		{
			public bool is_over;
			public string box_hash;
			public int box_count;
			public int challenge_count;
			public U_Player u_player;
			public U_StoryCardSet u_story_card_set;
			public U_StoryCardScore[] u_story_card_highest_score;
			public U_StoryCard[] u_story_card;
			public U_Unit[] u_unit;
			public U_UnitSkillTicket[] u_unit_skill_ticket;
			public U_Item[] u_item;
			public U_PrmItem[] u_prm_item;
			public U_GashaTicket[] u_gasha_ticket;
			public U_TreasureBox[] u_treasure_box;

			/// <summary>
			/// StatusCode is returned whether or not base.Setup succeeded, but the updates below
			/// run only for OK, so a failed reply changes no client state.
			/// </summary>
			public override WebApiStatus Setup( string json, string url )
			{
				if( base.Setup( json, url ) == WebApiStatus.OK ) {
					// The present box count is replaced only when box_hash is neither null nor
					// empty; otherwise the previous value stays, even if box_count is 0.
					if( ! String.IsNullOrEmpty( this.box_hash ) ) {
						WebApiManager.PresentBoxCount = this.box_count;
					}
					// The challenge count is set on every OK reply, with no such guard.
					WebApiManager.ChallengeClearCount = this.challenge_count;

					AppClient.LoadPlayer( this.u_player );
					AppClient.LoadPlayerUnits( this.u_unit );
					AppClient.LoadPlayerUnitSkillTickets( this.u_unit_skill_ticket );
					AppClient.LoadPlayerItems( this.u_item );
					AppClient.LoadPlayerPrmItems( this.u_prm_item );
					AppClient.LoadPlayerTickets( this.u_gasha_ticket );
					AppClient.LoadPlayerTreasureBox( this.u_treasure_box );
					// LoadPlayerData follows the individual collection loads.
					AppClient.LoadPlayerData( ResourceManager.PlayerData );

					// The highest scores are loaded and saved only when the reply holds at least
					// one entry, so a null or empty array leaves the stored scores as they were;
					// the save call comes after the load.
					if( this.u_story_card_highest_score != null && 0 < this.u_story_card_highest_score.Length ) {
						AppClient.LoadStoryCardScore( this.u_story_card_highest_score );
						AppClient.SaveStoryCardScore();
					}

					this.report();
				}
				return this.StatusCode;
			}
			/// <summary>
			/// Arrays concatenate as their type name, so each listed array is followed by its
			/// Length, or 0 when null; u_story_card_highest_score is the exception and gets no
			/// count.
			/// </summary>
			private void report()
			{
				reportResult( "box_hash : " + this.box_hash +
				              "\nbox_count : " + this.box_count +
				              "\nchallenge_count : " + this.challenge_count +
				              "\nu_player : [" + this.u_player +
				              "]\nu_story_card_set : [" + this.u_story_card_set +
				              "]\nu_story_card_highest_score : [" + this.u_story_card_highest_score +
				              "]\nu_story_card : [" + this.u_story_card +
				              "], " + ( this.u_story_card != null ? this.u_story_card.Length : 0 ) +
				              "\nu_unit : [" + this.u_unit +
				              "], " + ( this.u_unit != null ? this.u_unit.Length : 0 ) +
				              "\nu_unit_skill_ticket : [" + this.u_unit_skill_ticket +
				              "], " + ( this.u_unit_skill_ticket != null ? this.u_unit_skill_ticket.Length : 0 ) +
				              "\nu_item : [" + this.u_item +
				              "], " + ( this.u_item != null ? this.u_item.Length : 0 ) +
				              "\nu_prm_item : [" + this.u_prm_item +
				              "], " + ( this.u_prm_item != null ? this.u_prm_item.Length : 0 ) +
				              "\nu_gasha_ticket : [" + this.u_gasha_ticket +
				              "], " + ( this.u_gasha_ticket != null ? this.u_gasha_ticket.Length : 0 ) +
				              "\nu_treasure_box : [" + this.u_treasure_box +
				              "], " + ( this.u_treasure_box != null ? this.u_treasure_box.Length : 0 ) +
				              "\n" );
			}
		}
		/// <summary>
		/// The cast is valid because the constructor assigns a Response to this.response.
		/// </summary>
		public Response ResponseData { get { return (Response)this.response; } }

		private string url = "api/puzzle/scoreattackresult.json";

		/// <summary>
		/// Result values for one score-attack round, filled in by the caller; score is unsigned and
		/// cannot go negative.
		/// </summary>
		public int win_flag;
		public ulong score;
		public int leader_skill_count;
		public int sub_skill_count;
		public int fever_mode_count;
		public int delete_block;
		public int delete_bomb;
		public int get_coin;
		public int reduce_hp;
		public int rush_time;
		public int combo;
		public int delete_count;
		public int delete_piece_leader;
		public int delete_piece_sub;
		public int delete_piece_other;
		public ChainInfo[] chain_info;
		public ShapeBonusInfo[] shape_bonus_info;
		public CreateBlockList[] create_block_list;
		public DeletePieceTypeIdList[] delete_piece_type_id_list;
		public DeletePieceCategoryList[] delete_piece_category_list;

		public ApiPuzzleResultScoreAttack()
		{
			this.response = new Response();
		}

		/// <summary>
		/// Post without arguments always targets the score-attack url.
		/// </summary>
		public override void Post()
		{
			this.Post( this.url );
		}
	}
}
