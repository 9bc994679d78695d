/*
 * Holds the battle score configuration as a one-element info array and fills it either from JSON
 * text or from a master-data API response. SetupScore writes into the shared scoreConfig field and
 * GetScoreConfig hands out info[0], so a setup call must come before any read.
 */
using System;
using UnityEngine;

public class BattleDatabase
{
		[Serializable]
		public class score
		{
			public ScoreConfig[] info;
		}

		/// <summary>
		/// Created lazily by either SetupScore overload and null until then.
		/// </summary>
		private score scoreConfig;

		public void SetupScore(string json, string subTable)
		{
			if (scoreConfig == null)
			{
				scoreConfig = new score();
			}

			string buf = string.Empty;
			if (string.IsNullOrEmpty(subTable))
			{
				// Without a subtable, json must be an array of ScoreConfig objects, wrapped so
				// JsonUtility can read it as the info field.
				buf = "{ \"info\": " + json + "}";
			}
			else
			{
				// With a subtable, json becomes one field of a single ScoreConfig: subTable
				// "ChainCoin" with json "[1,2]" gives { "info": [ { "ChainCoin":[1,2]}]}.
				buf = "{ \"info\": [ { \"" + subTable + "\":" + json + "}]}";
			}

			JsonUtility.FromJsonOverwrite(buf, scoreConfig);
		}
		
		public bool SetupScore(WebApiManager.ApiMaster.Response response)
		{
			if (response.m_score_config != null)
			{
				// Only the first response builds the config; later calls leave it untouched yet
				// still return true while the response carries a score config.
				if (scoreConfig == null)
				{
					scoreConfig = new score();
					scoreConfig.info = new ScoreConfig[1] { response.m_score_config };
					// Each bonus table replaces the matching field of m_score_config only when it
					// is non-null and non-empty; otherwise the base config's value stays.
					if (response.m_score_match_bonus.MatchPieceNumMultiplier != null && response.m_score_match_bonus.MatchPieceNumMultiplier.Length > 0)
					{
						scoreConfig.info[0].MatchPieceNumMultiplier = response.m_score_match_bonus.MatchPieceNumMultiplier;
					}
					if (response.m_score_samesize_bonus.SameSizeMultiplier != null && response.m_score_samesize_bonus.SameSizeMultiplier.Length > 0)
					{
						scoreConfig.info[0].SameSizeMultiplier = response.m_score_samesize_bonus.SameSizeMultiplier;
					}
					if (response.m_score_size_bonus.SizeScoreTable != null && response.m_score_size_bonus.SizeScoreTable.Length > 0)
					{
						scoreConfig.info[0].SizeScoreTable = response.m_score_size_bonus.SizeScoreTable;
					}
					if (response.m_coin_chain.ChainCoin != null && response.m_coin_chain.ChainCoin.Length > 0)
					{
						scoreConfig.info[0].ChainCoin = response.m_coin_chain.ChainCoin;
					}
					if (response.m_coin_shape_bonus.ShapeCoinBonus != null && response.m_coin_shape_bonus.ShapeCoinBonus.Length > 0)
					{
						scoreConfig.info[0].ShapeCoinBonus = response.m_coin_shape_bonus.ShapeCoinBonus;
					}
					if (response.m_combo_bonus.ComboBonusTable != null && response.m_combo_bonus.ComboBonusTable.Length > 0)
					{
						scoreConfig.info[0].ComboBonusTable = response.m_combo_bonus.ComboBonusTable;
					}
					if (response.m_over_kill_time.OverKillTime != null && response.m_over_kill_time.OverKillTime.Length > 0)
					{
						scoreConfig.info[0].OverKillTime = response.m_over_kill_time.OverKillTime;
					}
				}
				return true;
			}
			return false;
		}

		public ScoreConfig GetScoreConfig()
		{
			return scoreConfig.info[0];
		}
}
