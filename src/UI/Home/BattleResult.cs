/*
 * Runs the post-battle result page. Start reads the last battle result and the current story card,
 * then sets the title and the win, lose, finish or highscore banners. It also takes the coins and
 * shopping points just earned back out of PlayerData, so the header shows the earlier totals.
 * playerResult adds them back while the digits count up. missionResult then works out the next
 * story card and mission and opens a StoryCardWindow for cleared or newly reached cards. IsReady
 * becomes true only after all of this, which gates the Next button.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI.Home
{
	public class BattleResult : PageBase
	{
		public Transform root;
		public Transform missionRoot;
		public GameObject winObj;
		public GameObject loseObj;
		public GameObject finishObj;
		public GameObject highscoreObj;
		public TextMeshProUGUI missionText;
		public TextMeshProUGUI missionProgress;
		public TextMeshProUGUI titleText;
		public Text scoreText;
		public Text coinGainText;
		public Text poinGainTex;
		public Transform coinUp;
		public Transform pointUp;
		public TextMeshProUGUI[] coinUpText;
		public TextMeshProUGUI[] pointUpText;
		public Animator anim;
		public Text prevHighScoreText;

		private PlayerData playerData;
		private BattleResultData battleResult;
		private EnemyData enemyData;
		private bool isVictory;
		/// <summary>
		/// Each of these arrays is a {start, target} pair: index 0 is where the count-up begins
		/// (0), and index 1 is the battle's value.
		/// </summary>
		private ulong[] score;
		private int[] coinGain;
		private int[] pointGain;
		private bool levelUp;
		private UIDigits[] digits;
		/// <summary>
		/// Set by updateMissions to the current card when this battle clears its mission or passes
		/// a new score-attack threshold.
		/// </summary>
		private StoryCardInfo missionCleared;
		private bool enemyCleared;

		private UITutorial tutorial;

		// Use this for initialization
		private IEnumerator Start()
		{
			tutorial = HomeScene.Instance.Tutorial;

			playerData = ResourceManager.PlayerData;
			battleResult = playerData.LastBattleResult;

			var card = ResourceManager.StoryCardDatabase.GetCurrentCard();
			var mission = ResourceManager.StoryCardDatabase.GetCurrentMission();
			var enemyId = playerData.EnemyID;
			var enemyLevel = playerData.EnemyLevel;
			enemyData =  ResourceManager.CharacterDatabase.GetEnemyData(enemyId);

			if (card.IsBingo || card.IsEventBingo)
			{
				titleText.text = card.Text;
			}
			else
			{
				var fmt = ResourceManager.TextDatabase.GetCommonText("ResultTitleFormat");

				var cards = ResourceManager.StoryCardDatabase.GetCardAllByGroupId(card.GroupId);
				// For example, the third card of its group on its first mission against a level-5
				// enemy formats with (text, 3, 1, 5).
				var idx = System.Array.FindIndex(cards, c => c.Id == card.Id);
				var missionIdx = card.progress.mission_idx + 1;
				titleText.text = string.Format(fmt, card.Text, idx + 1, missionIdx, enemyLevel);
			}

			if (battleResult != null)
			{
				isVictory = battleResult.IsVictory;

				// Score-attack and bingo cards show finish or highscore instead of win or lose;
				// highscore appears only when highest_score exceeds prev_score.
				if (card.IsScoreAttack || card.IsBingo || card.IsEventBingo)
				{
					this.winObj.SetActive(false);
					this.loseObj.SetActive(false);

					var si = AppClient.GetStoryCardScoreInfo(card);

					if (si == null)
					{
						this.highscoreObj.SetActive(false);
						this.finishObj.SetActive(true);
					}
					else
					{
						if (this.highscoreObj != null)
						{
							this.highscoreObj.SetActive(si.highest_score > si.prev_score);
						}

						if (this.finishObj != null)
						{
							this.finishObj.SetActive(!this.highscoreObj.activeSelf);
						}
					}
				}
				else
				{
					this.winObj.SetActive(isVictory);
					this.loseObj.SetActive(!isVictory);
				}

				score = new ulong[] { 0, battleResult.Score };
				coinGain = new int[] { 0, battleResult.CoinGain };

				// The header coroutine waits until the header is active and then shows the reduced
				// total.
				playerData.AddCoins(-coinGain[1]);
				StartCoroutine(resetHeaderCoins(playerData.Coins));
                
				pointGain = new int[] { 0, battleResult.PointGain};

				playerData.AddShoppingPoint(-pointGain[1]);
				StartCoroutine(resetHeaderPoints(playerData.ShoppingPoint));

				levelUp = false;
			}
			else
			{
				this.winObj.SetActive(false);
				this.loseObj.SetActive(true);
				// With no result everything is zero, so playerResult skips every count-up and adds
				// nothing back.
				score = new ulong[3];
				coinGain = new int[2];
				pointGain = new int[2];
				levelUp = false;
			}
            
			digits = new UIDigits []
			{
			new UIDigits(scoreText, score[0]),
			new UIDigits(coinGainText, coinGain[0]),
			new UIDigits(poinGainTex, pointGain[0])
			};
			  
			var progress = AppClient.GetMissionProgress(card.Id, card.MissionIds[card.progress.mission_idx].Id);
			// Records whether the current mission's enemy was already cleared, which missionResult
			// uses to decide whether to show this card.
			this.enemyCleared = progress != null && progress.EnemyClear;

			this.updateMissions(battleResult);

			if (card.IsScoreAttack)
			{
				missionText.text = ResourceManager.TextDatabase.GetCommonText("BattleAnnounceHighscore");

				var si = AppClient.GetStoryCardScoreInfo(card);
				if (si != null)
				{
					missionProgress.text = si.prev_score.ToString("N0");

					if (WebApiManager.IsEnableScoreRanking)
					{
						if (this.anim != null)
						{
							this.anim.Play("ScoreAttack");
						}

						if (this.prevHighScoreText != null)
						{
							this.prevHighScoreText.text = si.prev_score.ToString("N0");
						}
					}
				}
				else
				{
					missionProgress.text = "0";
					if (this.prevHighScoreText != null)
					{
						this.prevHighScoreText.text = "0";
					}
				}
			}
			else if (card.IsBingo || card.IsEventBingo)
			{
				missionText.text = ResourceManager.TextDatabase.GetCommonText("BingCardMissionInfo");

				if (this.missionProgress.gameObject.activeSelf)
				{
					this.missionProgress.gameObject.SetActive(false);
				}
			}
			else
			{
				this.missionText.text = mission.Desc;

				// Shows the mission as cleared if it was cleared before or updateMissions has just
				// cleared it.
				if (mission.progress.mission_clear || this.missionCleared != null)
				{
					missionProgress.text = ResourceManager.TextDatabase.GetCommonText("MissionProgressCleared");
				}
				else
				{
					this.missionProgress.text = mission.ProgressText;
				}
			}

			// Waits for the screen fade to finish, then plays the score count-up and the mission
			// flow one after the other.
			yield return new WaitUntil(() =>
			{
				return UIManager.FadeController.CurrentState == FadeController.EState.None;
			});
			yield return new WaitForSeconds(0.1f);

			yield return this.playerResult();

			yield return this.missionResult();

			HomeScene.Instance.PlayAnimIn("Result");

			if (this.tutorial != null)
			{
				yield return new WaitForSeconds(0.5f);
				yield return this.tutorial.PopupAndWait(400110);
				this.tutorial.ActivateFxNextButton(true);
			}

			// This is the only place IsReady is set, so OnClicked ignores Next until every
			// animation and tutorial popup has finished.
			IsReady = true;
		}

		private IEnumerator resetHeaderCoins(int val)
		{
			yield return new WaitUntil(() =>
			{
				return HomeScene.Instance.UIHeaderCoin.gameObject.activeSelf;
			});

			HomeScene.Instance.UIHeaderCoin.SetDirect(val);
		}

		private IEnumerator resetHeaderPoints(int val)
		{
			yield return new WaitUntil(() =>
			{
				return HomeScene.Instance.UIHeaderPoint.gameObject.activeSelf;
			});

			HomeScene.Instance.UIHeaderPoint.SetDirect(val);
		}

		/// <summary>
		/// Score attack counts thresholds crossed this time: with prev 1000, highest 5000 and
		/// Param1 values 500, 3000, 8000, only 3000 counts, so missionCleared is set. Bingo reloads
		/// progress from the bingo response. Otherwise CheckCurrentMission above 0 marks the
		/// mission cleared, 0 calls UpdateMission(card, false), and a negative result changes
		/// nothing.
		/// </summary>
		private void updateMissions(BattleResultData battleResult)
		{
			var card = ResourceManager.StoryCardDatabase.GetCurrentCard();
			ResourceManager.StoryCardDatabase.UpdateCurrentMission(card);

			if (card != null)
			{
				if (card.IsScoreAttack)
				{
					var si = AppClient.GetStoryCardScoreInfo(card);
					if (si != null && si.highest_score > si.prev_score)
					{
						var mi = ResourceManager.StoryCardDatabase.GetCurrentMission(card);
						var attacks = ResourceManager.StoryCardDatabase.GetScoreAttackAll(mi.Id);

						if (attacks != null && attacks.Length > 0)
						{
							var clearCount = 0;

							for (var i = 0; i < attacks.Length; i++)
							{
								ulong val = (ulong)attacks[i].Param1;
								if (val > si.prev_score && val <= si.highest_score)
								{
									++clearCount;
								}
							}

							if (clearCount > 0)
							{
								this.missionCleared = card;
							}
						}
					}

					return;
				}
				else if (card.IsBingo || card.IsEventBingo)
				{
					var bingResponse = WebApiManager.GetPuzzleResultBingoResponse();
					if (bingResponse != null)
					{
						AppClient.LoadMissionProgress(bingResponse.u_bingcard);
					}

					return;
				}

				var cleared = ResourceManager.StoryCardDatabase.CheckCurrentMission(card);
				if (cleared > 0)
				{
					this.missionCleared = card;
					card.progress.mission_clear = true;
				}
				else if (cleared == 0)
				{
					ResourceManager.StoryCardDatabase.UpdateMission(card, false);
				}
			}
		}

		private IEnumerator playerResult()
		{
			// Each count-up runs only when its target exceeds its start, with a looping sound
			// stopped afterwards; a positive gain that skips the count-up is still added back.
			if (score[1] > score[0])
			{
				var sid = HomeScene.PlaySound(SoundId.SE_0120_CountUp_1, true);
				yield return digits[0].SetValue(score[1]);
				HomeScene.StopLoopSound(sid);
			}

			if (coinGain[1] > coinGain[0])
			{
				var sid = HomeScene.PlaySound(SoundId.SE_0120_CountUp_1, true);

				playerData.AddCoins(coinGain[1]);
				yield return digits[1].SetValue(coinGain[1]);

				HomeScene.StopLoopSound(sid);
			}
			else if (coinGain[1] > 0)
			{
				playerData.AddCoins(coinGain[1]);
			}

			if (this.isVictory)
			{
				// Slots 1, 3 and 5 show the rush coins, the mansion-level coin percent and the
				// boost multiplier; slots 4 and 5 are hidden without BoostStat2, and a loss hides
				// every slot.
				this.coinUpText[1].text = this.battleResult.RushCoin.ToString();
				this.coinUpText[3].text = ResourceManager.MansionDatabase.GetMansionExpDataByLevel(AppClient.GetMansionLevel()).Coin.ToString() + "%";

				if (playerData.BoostStat2 > 0)
				{
					this.coinUpText[5].text = "x" + ResourceManager.GlobalDatabase.GetGlobalSettings().fCoinBoost;
				}
				else
				{
					this.coinUpText[4].gameObject.SetActive(false);
					this.coinUpText[5].gameObject.SetActive(false);
				}
			}
			else
			{
				for (var i = 0; i < this.coinUpText.Length; i++)
				{
					this.coinUpText[i].gameObject.SetActive(false);
				}
			}

			coinUp.gameObject.SetActive(true);
			// Skipping one frame lets the Animator enter its state before normalizedTime is read;
			// the wait ends halfway through the animation.
			yield return null;
			yield return new WaitUntil(() =>
			{
				return this.coinUp.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.5f;
			});

			if (pointGain[1] > pointGain[0])
			{
				var sid = HomeScene.PlaySound(SoundId.SE_0120_CountUp_1, true);

				playerData.AddShoppingPoint(pointGain[1]);
				yield return digits[2].SetValue(pointGain[1]);

				HomeScene.StopLoopSound(sid);
			}
			else if (pointGain[1] > 0)
			{
				playerData.AddShoppingPoint(pointGain[1]);
			}

			if (this.isVictory)
			{
				this.pointUpText[1].text = "x" + ResourceManager.GlobalDatabase.GetGlobalSettings().fPointBonus;
			}
			else
			{
				for (var i = 0; i < this.pointUpText.Length; i++)
				{
					this.pointUpText[i].gameObject.SetActive(false);
				}
			}

			pointUp.gameObject.SetActive(true);
			yield return null;
			yield return new WaitUntil(() =>
			{
				return this.pointUp.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.5f;
			});
		}

		/// <summary>
		/// nextCard starts as the current card and mission. On a win it takes the server's story
		/// card set when one exists. Otherwise, when this is the last unlocked mission, it moves to
		/// the next mission or to an active, uncleared card whose PrevId is this card, and the last
		/// such card found wins. If neither applies, the last mission with its enemy not yet
		/// cleared yields {0, 0}.
		/// </summary>
		private IEnumerator missionResult()
		{
			yield return new WaitForSeconds(0.5f);

			var card = ResourceManager.StoryCardDatabase.GetCurrentCard();
			var mission = ResourceManager.StoryCardDatabase.GetCurrentMission(card);

			var nextCard = new int[] { AppClient.GetCurrentStoryCardId(), AppClient.GetCurrentStoryCardMissionId() };

			if (this.isVictory)
			{
				if (card.IsScoreAttack)
				{
					var mr = WebApiManager.GetPuzzleResultScoreAttackResponse();
					if (mr != null && mr.u_story_card_set != null)
					{
						nextCard[0] = mr.u_story_card_set.story_card_id;
						nextCard[1] = mr.u_story_card_set.mission_id;
					}
				}
				else
				{
					WebApiManager.U_StoryCardSet scs = null;

					if (card.IsBingo || card.IsEventBingo)
					{
						var mrb = WebApiManager.GetPuzzleResultBingoResponse();
						if (mrb != null)
						{
							scs = mrb.u_story_card_set;
						}
					}
					else
					{
						var mr = WebApiManager.GetPuzzleResultResponse();
						if (mr != null)
						{
							scs = mr.u_story_card_set;
						}
					}

					if (scs != null)
					{
						nextCard[0] = scs.story_card_id;
						nextCard[1] = scs.mission_id;
					}
					else
					{
						if (card.progress.mission_idx == card.progress.mission_unlock_count - 1)
						{
							if (card.progress.mission_unlock_count < card.GetMissionCount())
							{
								nextCard[1] = card.MissionIds[card.progress.mission_idx + 1].Id;
							}
							else
							{
								var now = AppClient.CurrentUnixSeconds;
								var cards = ResourceManager.StoryCardDatabase.GetCardAll();
								foreach (var c in cards)
								{
									if (c == card)
									{
										continue;
									}

									if (c.progress.mission_clear_count >= c.GetMissionCount())
									{
										continue;
									}

									if (c.StartTime < now && c.EndTime > now)
									{
										if (c.PrevId == card.Id)
										{
											nextCard[0] = c.Id;
											nextCard[1] = c.MissionIds[0].Id;
										}
									}
								}

								if (nextCard[0] == card.Id)
								{
									if (card.progress.mission_idx == card.GetMissionCount() - 1
										&& !mission.progress.enemy_clear && this.isVictory)
									{
										// 全クリア
										nextCard[0] = 0;
										nextCard[1] = 0;
									}
								}
							}
						}
					}
				}
			}

			if (this.isVictory)
			{
				// Set after the checks above, because the all-cleared test reads the earlier
				// enemy_clear value.
				mission.progress.enemy_clear = true;
			}

			// The list holds the cleared card (or this card on a first victory over its enemy),
			// plus the next card when it differs; if still empty, a changed mission adds the next
			// card or this one.
			var cardList = new List<StoryCardInfo>();
			if (missionCleared != null)
			{
				cardList.Add(this.missionCleared);
			}
			else if (this.isVictory && !this.enemyCleared)
			{
				cardList.Add(card);
			}

			if (nextCard[0] > 0 && nextCard[0] != AppClient.GetCurrentStoryCardId())
			{
				var nextStoryCard = ResourceManager.StoryCardDatabase.GetCardById(nextCard[0]);
				cardList.Add(nextStoryCard);
			}

			if (cardList.Count == 0)
			{
				if (card.MissionIds[card.progress.mission_idx].Id != nextCard[1])
				{
					if (nextCard[0] > 0)
					{
						var nextStoryCard = ResourceManager.StoryCardDatabase.GetCardById(nextCard[0]);
						cardList.Add(nextStoryCard);
					}
					else
					{
						cardList.Add(card);
					}
				}
			}

			if (cardList.Count > 0)
			{
				yield return clearMission(cardList.ToArray(), nextCard);
			}

			// Only the all-cleared {0, 0} result is written back as the current story card here.
			if (nextCard[0] == 0 && nextCard[1] == 0)
			{
				AppClient.SetCurrentStoryCard(nextCard[0], nextCard[1]);
			}
		}

		/// <summary>
		/// Loads the StoryCardWindow asset, instantiates it under this page and waits for its
		/// ClearMission sequence to finish.
		/// </summary>
		private IEnumerator clearMission(StoryCardInfo[] cards, int[] nextCard)
		{
			var res = ResourceManager.LoadAssetAsync<GameObject>("StoryCardWindow");
			yield return new WaitUntil(() =>
			{
				return res.IsDone;
			});

			var data = res.GetAsset<GameObject>();
			var obj = GameObject.Instantiate(data, transform, false);
			var storyCardWindow = obj.GetComponent<StoryCardWindow>();
			yield return storyCardWindow.ClearMission(cards, this.isVictory, nextCard);
		}

		public override void OnClicked(HomeScene.ButtonId id)
		{
			if (!IsReady)
			{
				return;
			}

			switch (id)
			{
				// Turns off the tutorial's next-button effect and moves to the BattleResultUnit
				// page.
				case HomeScene.ButtonId.BattleNext:
					if (this.tutorial != null)
					{
						this.tutorial.ActivateFxNextButton(false);
					}
					Selected = PageId.BattleResultUnit;
					break;
			}
		}
	}
}
