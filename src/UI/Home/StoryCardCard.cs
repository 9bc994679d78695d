/*
 * Builds and animates one story card page in the home card window. Setup fills titles, reward,
 * clear and lock state from the card's data. It then starts the background, icon and enemy-model
 * loads together and waits for all of them, adds bonus icons, wires the buttons and plays the
 * opening animation. The card waits at z 10000 until open moves it to z 0, and the enemy model is
 * pushed back by 10000 until its motion plays. ClearMission waits for that opening, then runs the
 * score-attack, bingo or normal clearing path, showing reward windows one after another.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Home
{
	public class StoryCardCard : MonoBehaviour
	{
		public TextMeshProUGUI titleText;
		public TextMeshProUGUI modeText;
		public TextMeshProUGUI missionText;
		public TextMeshProUGUI progressText;
		public TextMeshProUGUI enemyLevelText;
		public TextMeshProUGUI cardSelfNoText;
		public TextMeshProUGUI cardTotalNoText;

		public TextMeshProUGUI[] bingoMissionText;
		public TextMeshProUGUI bingoProgressText;
		public Text bingoMissionNosText;
		public TextMeshProUGUI cardRewardText;
		public TextMeshProUGUI cardRewardText2;
		public Image cardRewardIcon;
		public GameObject cardClearTag;
		public TextMeshProUGUI missionRewardText;
		public Image missionRewardIcon;
		public GameObject missionClearTag;

		public Text highscoreText;

		public Image bgImage;

		public Animator anim;

		public TextMeshProUGUI lockedText;
		public GameObject lockedTextObj;

		public UnityEngine.UI.Button[] buttons;

		/// <summary>
		/// Only the first element is used, as the parent of the enemy model loaded in Setup.
		/// </summary>
		public Transform[] modelRoot;
		public Transform auraRoot;
		public GameObject auraPrefab;
		StandAttack modelAura;

		public GameObject bonusIconRoot;
		/// <summary>
		/// Slot i receives the icon for the bonus unit's UnitId[i]; unit ids beyond the number of
		/// slots are ignored.
		/// </summary>
		public Transform[] bonusIcons;

		public GameObject storyCardRewardWindowPrefab;
		StoryCardRewardWindow storyCardRewardWindow;

		public GameObject scoreAttackRewardWindowPrefab;
		ScoreAttackRewardWindow scoreAttackRewardWindow;

		public GameObject bingoRewardWindowPrefab;
		BingoRewardWindow bingoRewardWindow;

		/// <summary>
		/// Because &amp;&amp; binds tighter than ||, this is true when whichever icon was created
		/// reports ready, and false until setupIcon has assigned one.
		/// </summary>
		public bool IsReady => storycardIcon != null && storycardIcon.IsReady || bingocardIcon != null && bingocardIcon.IsReady;

		StoryCardInfo cardInfo;
		public StoryCardInfo StoryCardInfo => cardInfo;

		StoryCardWindow cardWindow;
		public StoryCardWindow StoryCardWindow => cardWindow;

		int cardId;
		StoryCardMode cardMode;
		int missionCount;
		/// <summary>
		/// Index 0 holds the previous score and index 1 the highest score; only index 1 is
		/// displayed, and the whole array goes to the score attack reward window.
		/// </summary>
		ulong[] highScore;
		int page;
		public int PageNo => page;

		StoryCardIcon storycardIcon;
		BingoCardIcon bingocardIcon;

		bool opened;
		public bool IsOpened => opened;
		public bool IsPlayable { get; private set; }

		/// <summary>
		/// Setting true cancels a pending click on the story card icon; setting false has no
		/// effect.
		/// </summary>
		public bool IsMoved
		{
			set
			{
				if (storycardIcon != null && value)
				{
					storycardIcon.CancelClick();
				}
			}
		}

		void Awake()
		{
		}

		void Start()
		{
		}

		/// <summary>
		/// Coroutine that must run before the card is usable; card.progress.mission_idx must be a
		/// valid index into card.MissionIds.
		/// </summary>
		public IEnumerator Setup( StoryCardWindow cardWindow, int page, StoryCardInfo card, int totalCards )
		{
			// Freezes the animator so nothing animates while assets load; open sets the speed back
			// to 1.
			anim.speed = 0f;

			this.cardWindow = cardWindow;
			this.page = page;

			Vector3 pos = transform.localPosition;
			// Pages sit side by side, so page 2 is placed at x = 2 * PAGE_WIDTH; the same pos is
			// reused later with z reset to 0.
			pos.x = page * StoryCardWindow.PAGE_WIDTH;
			pos.z = 10000f;
			transform.localPosition = pos;

			missionCount = card.GetMissionCount();
			cardInfo = card;
			cardId = card.Id;

			var mission_idx = card.progress.mission_idx;
			var mission = ResourceManager.StoryCardDatabase.GetMission( card.MissionIds[mission_idx].Id );
			// The mission is looked up again in the card's own MissionIds to read its EnemyId; an
			// id of 0 leaves enemyData null, which empties enemy titles and makes loadModel do
			// nothing.
			var missionIndex = Array.Find( cardInfo.MissionIds, c => c.Id == mission.Id );
			EnemyData enemyData;
			if ( missionIndex != null && missionIndex.EnemyId != 0 )
			{
				enemyData = ResourceManager.CharacterDatabase.GetEnemyData( missionIndex.EnemyId );
			}
			else
			{
				enemyData = null;
			}

			highScore = new ulong[2] { 0, 0 };
			// prev_score is copied before ResetPrevScore is called on the score.
			var score = AppClient.GetStoryCardScoreInfo( card );
			if ( score != null )
			{
				highScore[0] = score.prev_score;
				highScore[1] = score.highest_score;

				score.ResetPrevScore();
			}

			if ( titleText != null )
			{
				// Plain cards use the card text and enemy card types use the enemy's stage text;
				// any other type leaves the title unchanged.
				switch ( card.CardType )
				{
					case StoryCardType.Permanent:
					case StoryCardType.Event:
					case StoryCardType.Campaign:
					{
						titleText.text = cardInfo.Text;
						break;
					}
					case StoryCardType.EventEnemy:
					case StoryCardType.ScoreAttack:
					case StoryCardType.CampaignEnemy:
					{
						titleText.text = enemyData != null ? enemyData.StageText : string.Empty;
						break;
					}
				}
			}

			cardMode = card.CardMode;
			if ( modeText != null )
			{
				switch ( card.CardType )
				{
					case StoryCardType.Permanent:
					case StoryCardType.Event:
					case StoryCardType.Campaign:
					{
						// Shows the name of the enum member in upper case.
						modeText.text = Enum.GetName( typeof( StoryCardMode ), cardMode ).ToUpper();
						break;
					}
					case StoryCardType.EventEnemy:
					case StoryCardType.ScoreAttack:
					case StoryCardType.CampaignEnemy:
					{
						// The key is built by appending the group id, so group 3 reads
						// "EnemyHintText3".
						modeText.text = ResourceManager.TextDatabase.GetCommonText( "EnemyHintText" + card.GroupId );
						break;
					}
				}
			}

			var groupCards = ResourceManager.StoryCardDatabase.GetCardAllByGroupId( card.GroupId, null );
			// Shows the card's 1-based position in its group and the group size, so the third of
			// five cards shows 3 and 5; a card missing from its group would show 0.
			var idx = Array.FindIndex( groupCards, c => c.Id == card.Id );
			if ( cardSelfNoText != null )
			{
				cardSelfNoText.text = ( idx + 1 ).ToString();
			}
			if ( cardTotalNoText != null )
			{
				cardTotalNoText.text = groupCards.Length.ToString();
			}

			var reward_ids = cardInfo.RewardId;
			// Bingo cards read reward slot 11 and other cards slot 0; an id of 0 or less counts as
			// no reward, so the text is cleared and the icon hidden.
			int reward_idx = cardInfo.IsBingo || cardInfo.IsEventBingo ? 11 : 0;
			if ( reward_ids != null && reward_ids[reward_idx] > 0 )
			{
				var rewardInfo = ResourceManager.RewardDatabase.GetReward( reward_ids[reward_idx] );
				if ( cardInfo.IsBingo || cardInfo.IsEventBingo )
				{
					var fmt = ResourceManager.TextDatabase.GetCommonText( "BingoRewardCount" );
					if ( cardRewardText != null )
					{
						cardRewardText.text = string.Format( fmt, rewardInfo.Num );
					}
					if ( cardRewardText2 != null )
					{
						cardRewardText2.text = rewardInfo.Name;
					}
				}
				else
				{
					var fmt = ResourceManager.TextDatabase.GetCommonText( "StoryCardRewardInfo" );
					if ( cardRewardText != null )
					{
						cardRewardText.text = HomeScene.Instance.GetRewardText( fmt, rewardInfo );
					}
				}
				if ( cardRewardIcon != null )
				{
					HomeScene.Instance.SetRewardIcon( cardRewardIcon, rewardInfo );
				}
			}
			else
			{
				if ( cardRewardText != null )
				{
					cardRewardText.text = string.Empty;
				}
				if ( cardRewardIcon != null )
				{
					cardRewardIcon.gameObject.SetActive( false );
				}
			}

			if ( cardClearTag != null )
			{
				cardClearTag.SetActive( cardInfo.progress.card_clear );
			}

			// Bingo mission text is filled after bingo progress is updated further down; normal
			// cards show their current mission now.
			if ( cardInfo.IsBingo || cardInfo.IsEventBingo )
			{
				// ビンゴ
			}
			else
			{
				// 通常
				SetMissionText( mission );
			}

			SetHighscoreText( card );

			// The loads run side by side; yielding on each Coroutine in turn resumes only once
			// every one of them has finished.
			List<Coroutine> coLoad = new List<Coroutine>();
			coLoad.Add( StartCoroutine( setupBg( card ) ) );
			IsPlayable = true;
			// The card is locked when the last mission of its previous card has no enemy clear
			// recorded; locking here only sets IsPlayable and shows the locked text.
			if ( card.PrevId > 0 )
			{
				var prevCard = ResourceManager.StoryCardDatabase.GetCardById( card.PrevId );
				var prevLastMission = ResourceManager.StoryCardDatabase.GetLastMission( prevCard );
				if ( !prevLastMission.progress.enemy_clear )
				{
					IsPlayable = false;
				}
			}
			coLoad.Add( StartCoroutine( setupIcon( mission_idx ) ) );

			if ( !IsPlayable )
			{
				lockedText.text = string.Format( ResourceManager.TextDatabase.GetCommonText( "StoryCardOpenInfo" ), idx );
				lockedTextObj.SetActive( true );
			}

			if ( modelRoot != null && modelRoot.Length > 0 )
			{
				coLoad.Add( StartCoroutine( loadModel( enemyData, modelRoot[0], true, auraRoot ) ) );
			}

			int len = coLoad.Count;
			for ( int i = 0; i < len; i++ )
			{
				yield return coLoad[i];
			}

			// Waits one extra frame after all loads complete before updating bingo progress.
			yield return null;

			if ( cardInfo.IsBingo || cardInfo.IsEventBingo )
			{
				cardInfo.UpdateBingoProgress();
				SetBingoProgressText( card.BingoProgress );
				// When the window reports a mission clear, the bingo mission line is blanked.
				if ( cardWindow.IsMissionClear ) 
				{
					SetBingoMissionText( string.Empty );
				}
			}

			if ( bonusIconRoot != null && bonusIcons != null && bonusIcons.Length > 0 )
			{
				// Icon setups are started without being awaited, and unit ids of 0 leave their
				// slot empty.
				var bonusUnit = ResourceManager.StoryCardDatabase.GetBonusUnit( card.Id );
				if ( bonusUnit != null )
				{
					var bonusIconObj = HomeScene.Instance.GetCharacterIconObj( "CharacterBonusIcon" );
					for ( int i = 0 ; i < bonusUnit.UnitId.Length && i < bonusIcons.Length ; ++i )
					{
						if ( bonusUnit.UnitId[i] > 0 )
						{						
							var bonusIcon = GameObject.Instantiate( bonusIconObj, bonusIcons[i], false );
							var bonus = bonusIcon.GetComponent<CharacterIcon>();
							StartCoroutine( bonus.Setup( this, bonusUnit.UnitId[i] ) );
						}
					}
					bonusIconRoot.SetActive( true );
				}
			}

			if ( buttons != null )
			{
				for ( int i = 0 ; i < buttons.Length ; ++i )
				{
					// A per-iteration copy of the index gives each listener its own button number;
					// the loop variable itself is shared across iterations.
					int id = i;
					buttons[i].onClick.AddListener( () => { onClicked( id ); } );

					// The third button is only switched on for score attack cards while score
					// ranking is enabled; nothing here switches it off.
					if ( cardInfo.IsScoreAttack && WebApiManager.IsEnableScoreRanking && i == 2 )
					{
						buttons[i].gameObject.SetActive( true );
					}
				}
			}

			pos.z = 0;
			// Setup does not wait for the opening animation; IsOpened becomes true when it ends.
			StartCoroutine( open( pos ) );
		}

		IEnumerator setupBg( StoryCardInfo card )
		{
			var res = card.LoadBackgroundSprite();
			// Waits for the async sprite load before assigning it.
			yield return new WaitUntil( () => res.IsDone );
			bgImage.sprite = res.GetAsset<Sprite>();
		}

		IEnumerator setupIcon( int mission_idx )
		{
			// Bingo cards use an existing "Bingo" child; other cards instantiate the loaded icon
			// under "Mass". Without the matching child no icon is created and IsReady stays false.
			if ( cardInfo.IsBingo || cardInfo.IsEventBingo )
			{
				var tr = transform.Find( "Bingo" );
				if ( tr != null )
				{
					bingocardIcon = tr.GetComponent<BingoCardIcon>();
					yield return bingocardIcon.Setup( this );
				}
			}
			else
			{
				var tr = transform.Find( "Mass" );
				if ( tr != null )
				{
					var res = ResourceManager.LoadAssetAsync<GameObject>( "StoryCardIcon" );
					yield return new WaitUntil( () => res.IsDone );
					var obj = GameObject.Instantiate( res.GetAsset<GameObject>(), tr, false );
					storycardIcon = obj.GetComponent<StoryCardIcon>();
					yield return storycardIcon.Setup( this, mission_idx );
				}
			}
		}

		/// <summary>
		/// The progress text is cleared while the clear tag is shown and is left untouched when
		/// there is no clear tag. Only the first reward id is displayed, and the enemy level comes
		/// from the mission's entry when it has an enemy and a positive level, otherwise from the
		/// card level.
		/// </summary>
		public void SetMissionText( MissionInfo mission )
		{
			if ( missionText != null )
			{
				missionText.text = mission.Desc;
			}

			if ( missionClearTag != null )
			{
				missionClearTag.SetActive( mission.progress.mission_clear );
				if ( missionClearTag.activeSelf )
				{
					if ( progressText != null )
					{
						progressText.text = string.Empty;
					}
				}
				else
				{
					if ( progressText != null )
					{
						progressText.text = mission.ProgressText;
					}
				}
			}

			var rewardIds = mission.RewardId;
			if ( rewardIds != null && rewardIds[0] > 0 )
			{
				var rewardInfo = ResourceManager.RewardDatabase.GetReward( rewardIds[0] );
				if ( missionRewardIcon != null )
				{
					HomeScene.Instance.SetRewardIcon( missionRewardIcon, rewardInfo );
					missionRewardIcon.gameObject.SetActive( true );
				}
				if ( missionRewardText != null )
				{
					missionRewardText.text = ResourceManager.TextDatabase.GetCommonText( "TimesPrefix" ) + rewardInfo.Num;
					missionRewardText.gameObject.SetActive( true );
				}
			}
			else
			{
				if ( missionRewardText != null )
				{
					missionRewardIcon.gameObject.SetActive( false );
					missionRewardText.gameObject.SetActive( false );
				}
			}

			var missionIndex = Array.Find( cardInfo.MissionIds, c => c.Id == mission.Id );
			if ( missionIndex != null && missionIndex.EnemyId != 0 && missionIndex.EnemyLevel > 0 )
			{
				if ( enemyLevelText != null )
				{
					enemyLevelText.text = missionIndex.EnemyLevel.ToString();
				}
			}
			else
			{
				if ( enemyLevelText != null )
				{
					enemyLevelText.text = cardInfo.CardLevel.ToString();
				}
			}
		}

		void SetHighscoreText( StoryCardInfo card )
		{
			if ( highscoreText != null )
			{
				// N0 adds group separators with no decimals, so 1234567 shows as 1,234,567 in
				// cultures that use commas.
				highscoreText.text = highScore[1].ToString( "N0" );
			}
		}

		public void SetBingoProgressText( int bingoProgress )
		{
			if ( bingoProgressText != null )
			{
				bingoProgressText.text = bingoProgress.ToString();
			}
		}

		public void SetBingoMissionText( string text = "", MissionInfo mission = null, int nos = 0 )
		{
			if ( mission == null )
			{
				bingoMissionText[0].text = text;
			}
			else
			{
				if ( bingoMissionText[0].gameObject.activeSelf )
				{
					bingoMissionText[0].gameObject.SetActive( false );
				}
				if ( !bingoMissionText[1].transform.parent.gameObject.activeSelf )
				{
					bingoMissionText[1].transform.parent.gameObject.SetActive( true );
				}
				if ( mission != null )
				{
					bingoMissionText[1].text = text;
					bingoMissionText[2].text = mission.BingoProgressText;
					bingoMissionNosText.text = nos.ToString();
				}
				if ( missionClearTag != null )
				{
					missionClearTag.SetActive( mission.progress.mission_clear );
				}
			}
		}

		/// <summary>
		/// The model starts 10000 units back and is moved forward only once its controller reports
		/// the motion playing successfully. The shadow's x offset scales with the ratio of virtual
		/// to base game height, so equal heights give 12.
		/// </summary>
		public IEnumerator loadModel( EnemyData enemyData, Transform parent, bool aura, Transform auraParent )
		{
			if ( enemyData != null )
			{
				var unitInfo = ResourceManager.CharacterDatabase.GetUnitData( enemyData.VisualId1 );
				var modelName = ResourceManager.CharacterDatabase.GetCharaModelName( enemyData.FilePrefix );
				var res = ResourceManager.LoadAssetAsync<GameObject>( modelName );
				yield return new WaitUntil( () => res.IsDone );
				var src = res.GetAsset<GameObject>();
				var obj = GameObject.Instantiate( src, parent, false );
				var _pos = obj.transform.localPosition;
				_pos.z -= 10000f;
				obj.transform.localPosition = _pos;

				CharaController controller = obj.GetComponent<CharaController>();
				if ( controller != null && controller.IsValid )
				{
					ECharaMotion motion = ECharaMotion.BattleWait;
					controller.LoadModelForMotion( motion );
					yield return new WaitUntil( () => ( controller.GetModelData( motion ) != null ) );
					GameObject model = controller.GetModelData( motion ).gameObject;
					model.SetActive( true );
					controller.PlayMotion( motion );

					float sx = 12 * ( Engine.ScreenManager.VirtualGameHeight / Engine.ScreenManager.BaseGameHeight );
					float sy = 4;
					float sz = -10;
					UIShadowCharacter shadowCharacter = model.AddComponent<UIShadowCharacter>();
					shadowCharacter.SetOffset( sx, sy, sz );
					shadowCharacter.SetColor( 0, 0, 0, 0.2f );

					if ( aura )
					{
						// The aura is placed under auraParent, or under the model's parent when
						// auraParent is null.
						var aura_parent = auraParent != null ? auraParent : parent;
						var auraObj = GameObject.Instantiate( auraPrefab, aura_parent, false );
						modelAura = auraObj.GetComponent<StandAttack>();
						modelAura.ShowAuraOnly( unitInfo.UnitPanelColorType, "StandAttackLoop" );
					}

					yield return new WaitUntil( () => controller.IsPlayingSuccessfully );
					_pos.z += 10000f;
					obj.transform.localPosition = _pos;
				}
			}
		}

		public void ResetTags()
		{
		}

		IEnumerator open( Vector3 pos )
		{
			transform.localPosition = pos;

			// Score attack cards use their own in animation. From the next frame on, the loop
			// reads the state each frame and ends when normalizedTime reaches 1.
			anim.Play( cardInfo.IsScoreAttack ? "ScoreAttackIN" : "IN" );
			anim.speed = 1f;
			while ( true )
			{
				yield return null;
				AnimatorStateInfo state = anim.GetCurrentAnimatorStateInfo( 0 );
				if ( state.normalizedTime >= 1.0f )
				{
					break;
				}
			}
			opened = true;
		}

		/// <summary>
		/// On score attack cards, button 0 opens the reward window, button 1 opens the announcement
		/// web view when UrlScheme is set, and button 2 opens the ranking. On bingo cards any
		/// button opens the bingo reward. Other cards only play the sound.
		/// </summary>
		void onClicked( int id )
		{
			HomeScene.PlaySound( SoundId.SE_0010_OK );

			if ( cardInfo.IsScoreAttack )
			{
				// ボタンに応じた処理
				switch ( id )
				{
					case 0:
					{
						StartCoroutine( openScoreAttackReward() );
						break;
					}
					case 1:
					{
						var url = cardInfo.UrlScheme;
						if ( !string.IsNullOrEmpty( url ) )
						{
							// The page address is BaseURL, then "webview/news/detail/", then the
							// card's UrlScheme.
							var webviewUrl = WebApiManager.BaseURL + "webview/news/detail/" + url;
							var titleText = ResourceManager.TextDatabase.GetCommonText( "MenuButtonAnnounce" );
							HomeScene.Instance.OpenWebViewNews( webviewUrl, titleText );
						}
						break;
					}
					case 2:
					{
						HomeScene.Instance.OpenRanking( cardWindow.transform );
						break;
					}
					default:
					{
						break;
					}
				}
			}
			else if ( cardInfo.IsBingo || cardInfo.IsEventBingo )
			{
				StartCoroutine( openBingoReward() );
			}
		}

		IEnumerator openScoreAttackReward()
		{
			var obj = GameObject.Instantiate( scoreAttackRewardWindowPrefab, cardWindow.transform, false );
			scoreAttackRewardWindow = obj.GetComponent<ScoreAttackRewardWindow>();
			yield return scoreAttackRewardWindow.Open( this, cardInfo, cardWindow.IsMissionClear, highScore );
			// Keeps waiting until the window object compares equal to null, as a destroyed Unity
			// object does.
			yield return new WaitUntil( () => scoreAttackRewardWindow == null );
		}

		IEnumerator openBingoReward()
		{
			var obj = GameObject.Instantiate( bingoRewardWindowPrefab, cardWindow.transform, false );
			bingoRewardWindow = obj.GetComponent<BingoRewardWindow>();
			yield return bingoRewardWindow.Open( this, cardInfo );
			yield return new WaitUntil( () => bingoRewardWindow == null );
		}

		/// <summary>
		/// Plays the matching out animation and returns once its normalized time reaches 1.
		/// </summary>
		public IEnumerator Close()
		{
			var pos = transform.localPosition;

			anim.Play( cardInfo.IsScoreAttack ? "ScoreAttackOUT" : "OUT" );
			while ( true )
			{
				yield return null;
				AnimatorStateInfo state = anim.GetCurrentAnimatorStateInfo( 0 );
				if ( state.normalizedTime >= 1.0f )
				{
					break;
				}
			}
		}

		public IEnumerator ClearMission( bool isVictory, int[] nextCard )
		{
			// Clearing effects start only after the opening animation has finished.
			yield return new WaitUntil( () => opened );

			if ( cardInfo.IsScoreAttack )
			{
				yield return openScoreAttackReward();
			}
			else if ( cardInfo.IsBingo || cardInfo.IsEventBingo )
			{
				yield return clearBingo( isVictory, nextCard );
			}
			else
			{
				yield return clearMission( isVictory, nextCard );
			}

			yield return null;
		}

		IEnumerator clearBingo( bool isVictory, int[] nextCard )
		{
			// Missions are compared one at a time with AppClient's progress. On a change, the
			// clear flag and params are copied over and that square's clear animation runs before
			// the next mission is checked. The local param array must be at least as long as
			// progress.Param.
			int len = cardInfo.MissionIds.Length;
			for ( int i = 0 ; i < len ; ++i )
			{
				var mission = ResourceManager.StoryCardDatabase.GetMission( cardInfo.MissionIds[i].Id );

				var progress = AppClient.GetMissionProgress( cardInfo.Id, mission.Id );
				if ( mission.progress.mission_clear != progress.MissionClear )
				{
					mission.progress.mission_clear = progress.MissionClear;
					for ( int j = 0 ; j < progress.Param.Length ; ++j )
					{
						mission.progress.param[j] = progress.Param[j];
					}

					yield return bingocardIcon.ClearMission( i );
				}
			}

			yield return null;
		}

		IEnumerator clearMission( bool isVictory, int[] nextCard )
		{
			MissionInfo mission = ResourceManager.StoryCardDatabase.GetCurrentMission( cardInfo );
			// Mission rewards are shown in array order after a 0.2 s pause, each window closing
			// before the next opens.
			if ( cardInfo.progress.mission_clear )
			{
				var missionRewardIds = mission.RewardId;
				if ( missionRewardIds != null )
				{
					yield return new WaitForSeconds( 0.2f);
					for ( int i = 0 ; i < missionRewardIds.Length ; ++i )
					{
						if ( missionRewardIds[i] > 0 )
						{
							yield return getReward( ResourceManager.RewardDatabase.GetReward( missionRewardIds[i] ), "MissionClear", 0 );
						}
					}
				}
			}

			int move = 0;
			// The icon's clear animation runs only for the current story card, and only when the
			// battle was won or the mission id differs from nextCard[1]. move is set only when
			// nextCard[0] is this card.
			if ( cardInfo.Id == AppClient.GetCurrentStoryCardId() )
			{
				if ( mission.Id != nextCard[1] || isVictory )
				{
					// 今見てるカードは先頭のカードなのでこっち
					yield return storycardIcon.ClearMission( cardInfo.progress.mission_clear, nextCard[1] );
					if ( cardInfo.Id == nextCard[0] )
					{
						move = nextCard[1];
					}
				}
				if ( isVictory )
				{
					mission.progress.enemy_clear = true;
				}
			}

			ResourceManager.StoryCardDatabase.UpdateMission( cardInfo, isVictory );

			// Clamps the index after UpdateMission, so with 5 missions an index of 5 becomes 4.
			if ( cardInfo.progress.mission_idx >= missionCount )
			{
				cardInfo.progress.mission_idx = missionCount - 1;
			}

			HomeScene.PlaySound( SoundId.SE_0090_SlideUI );

			mission = ResourceManager.StoryCardDatabase.GetMission( cardInfo.CurrentMissionId );
			SetMissionText( mission );
			// The card is marked cleared once the current story card id no longer matches
			// nextCard[0]. Card rewards are shown only when the index is at the last mission.
			if ( !cardInfo.progress.card_clear &&
				 AppClient.GetCurrentStoryCardId() != nextCard[0] )
			{
				cardInfo.progress.card_clear = true;
				if ( cardClearTag != null )
				{
					cardClearTag.SetActive( cardInfo.progress.card_clear );
				}
				var rewardId = cardInfo.RewardId;
				if ( rewardId != null && cardInfo.progress.mission_idx >= missionCount - 1 )
				{
					yield return new WaitForSeconds( 0.2f );
					for ( int i = 0 ; i < rewardId.Length ; ++i )
					{
						if ( rewardId[i] > 0 )
						{
							yield return getReward( ResourceManager.RewardDatabase.GetReward( rewardId[i] ), "StoryCardClear", 1 );
						}
					}
				}
			}

			// Resets the flag so the next clear check starts from false.
			cardInfo.progress.mission_clear = false;

			if ( move > 0 )
			{
				// GetMissionMass turns nextCard[1] into a mission index. Reaching past the
				// unlocked range adds one unlock, so with 3 unlocked, index 3 makes it 4; the card
				// is then saved as current.
				cardInfo.progress.mission_idx = cardInfo.GetMissionMass( move );
				if ( cardInfo.progress.mission_idx > cardInfo.progress.mission_unlock_count - 1 )
				{
					cardInfo.progress.mission_unlock_count += 1;
				}
				AppClient.SetCurrentStoryCard( cardInfo );
			}
		}

		/// <summary>
		/// type is 0 for mission rewards and 1 for card clear rewards as called above. The window
		/// is parented to this card and destroyed as soon as its Open coroutine ends.
		/// </summary>
		public IEnumerator getReward( RewardInfo reward, string textHeader, int type )
		{
			var obj = GameObject.Instantiate( storyCardRewardWindowPrefab, transform, false );
			storyCardRewardWindow = obj.GetComponent<StoryCardRewardWindow>();
			yield return storyCardRewardWindow.Open( type, reward );
			GameObject.Destroy( obj );
		}
	}
}
