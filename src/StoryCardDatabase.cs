/*
 * Defines rows for story cards, bingo cards, missions, score attacks and bonus units, plus the
 * partial StoryCardDatabase that loads them from JSON or master responses and finds them by linear
 * search. Rows arrive with numbered flat fields such as RewardId1..RewardId12, and Convert methods
 * pack these into arrays only while the array is still null. SetupCard reshapes story card rows,
 * turning yyyymmdd and hhmmss pairs into timestamps and the Enemy list into MissionIds. Per-user
 * state lives in Progress objects and bingo flags, and IsCompleted calls back into
 * ResourceManager.StoryCardDatabase.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

//----------------------------------------------------------------------------

#region ストーリーカードデータ

/// <summary>
/// ミッション一行
/// </summary>
[Serializable]
public class MissionIndex
{
    /// <summary>
    /// One mission slot of a card. SetupCard fills a card's MissionIds with these, taken from the
    /// master row's Enemy list.
    /// </summary>
    public int		MissionId;
    public ulong    EnemyId;
    public int      EnemyLevel;
    public int      EnemyExp;
    public int      EnemyCoin;
    public int      BingNos;

    /// <summary>
    /// Used as the key when MissionIds is searched, as in GetMissionMass, CurrentMissionId and
    /// LastMissionId.
    /// </summary>
    public int Id{ get{ return MissionId; } }
}

/// <summary>
/// ストーリーカードデータ
/// </summary>
[Serializable]
public class StoryCardInfo {
	public int			StoryCardId;				// ストーリーカードID (主キー)
    /// <summary>
    /// IsBingoCard treats only values above zero as bingo. For those cards, Id returns this value
    /// instead of StoryCardId.
    /// </summary>
    public int			BingCardId;				    // ビンゴカードID (通常ストーリーカードを持たない場合のみ使用) (0以外 ⇒ ビンゴカード)

    public int          GroupId;                    // ストーリーカードグループID
    public int          PrevId;                     // 前提箇所ストーリーカードの箇所管理ID

	public string		Text;						// ストーリー説明文

    public StoryCardType CardType;                  // ストーリーカード種別ID
    public StoryCardMode CardMode;                  // ストーリーカードモードID
	public int			CardLevel;					// ストーリーカードLv

    public int			BannerNameId;				// バナー名ID
    public int          BackgroundNameId;           // 背景名ID

    /// <summary>
    /// SetupCard builds this from StartDate8 and StartTime6 through Utility.MakeTimestamp.
    /// </summary>
    public long			StartTime;					// 開始時刻
    public long			EndTime;					// 終了時刻

    /// <summary>
    /// Order matters: progress.mission_idx indexes this array, and LastMissionId takes its final
    /// element.
    /// </summary>
    public MissionIndex[] MissionIds;               // ミッションIDリスト
    public int          RewardId1;                  // 報酬ID１
    public int          RewardId2;                  // 報酬ID２
    public int          RewardId3;                  // 報酬ID３
    public int          RewardId4;                  // 報酬ID４
    public int          RewardId5;                  // 報酬ID５
    public int          RewardId6;                  // 報酬ID６
    public int          RewardId7;                  // 報酬ID７
    public int          RewardId8;                  // 報酬ID８
    public int          RewardId9;                  // 報酬ID９
    public int          RewardId10;                 // 報酬ID１０
    public int          RewardId11;                 // 報酬ID１１
    public int          RewardId12;                 // 報酬ID１２
    /// <summary>
    /// Stays null until ConvertRewardId fills it from the numbered fields above. SetupCard does not
    /// fill it.
    /// </summary>
    public int[]        RewardId;                   // 報酬ID配列
    public BingIds[]    BingIds;                    // ビンゴエネミーIDリスト
    public BingMassIds[] BingMassIds;               // ビンゴミッションIDリスト
	public string		UrlScheme;						// URLスキーム

	// master row fields (converted by SetupCard)
	public int			StartDate8;					// yyyymmdd
	/// <summary>
	/// Passed unchanged as the last argument of Utility.MakeTimestamp, after the year, month and
	/// day split out of StartDate8.
	/// </summary>
	public int			StartTime6;					// hhmmss
	public int			EndDate8;
	public int			EndTime6;
	/// <summary>
	/// When SetupCard reads a master row, it copies Enemy into MissionIds, Bing into BingIds and
	/// BingMass into BingMassIds.
	/// </summary>
	public MissionIndex[] Enemy;
	public BingIds[]	Bing;
	public BingMassIds[] BingMass;

	/// <summary>
	/// Has no initializer, so it stays null until assigned. CurrentMissionId, IsCompleted and
	/// IsCleared all read it.
	/// </summary>
	public Progress		progress;					// 進行状況

    /// <summary>
    /// UpdateBingoProgress reads this as a 5 by 5 grid in row-major order, with cell (x, y) at
    /// index y*5 + x. It therefore needs 25 entries, each with a non-null progress.
    /// </summary>
    public MissionInfo[] BingoMissions;             // ビンゴミッション一覧
    /// <summary>
    /// Holds one flag per bingo line: indices 0 to 4 are rows, 5 to 9 columns, 10 the diagonal from
    /// top-left and 11 the diagonal from top-right. At least 12 entries are needed.
    /// </summary>
    public bool[]       BingoCleared;               // ビンゴ列達成状態

	/// <summary>
	/// 進行状況
	/// </summary>
	public class Progress
    {
		public int mission_idx;                     // 現在ミッションIDインデックス
        public int mission_unlock_count;            // ミッションアンロック数
        public int mission_clear_count;            // ミッションクリア数
        public bool card_clear;				        // 現在ストーリー・バトルミッションのクリア状態
        public bool mission_clear;                  // 現在ミジョンクリア状態(ビンゴ時の中間状態管理に利用)

        public Progress()
        {
			this.mission_idx     = 0;
            // The unlock count starts at one, while the clear count starts at zero.
            this.mission_unlock_count = 1;
            this.mission_clear_count = 0;
            this.card_clear      = false;
            mission_clear   = false;
        }

        public int id{ get{ return mission_idx; } }
	};

    public bool IsBingoCard { get { return (BingCardId > 0); } }

    /// <summary>
    /// Cards are keyed by this value. BingCardId 7 with StoryCardId 3 gives 7, while BingCardId 0
    /// gives 3. GetCard and MissionProgress both use it.
    /// </summary>
    public int Id{ get{ return IsBingoCard ? BingCardId : StoryCardId; } }

    /// <summary>
    /// Builds RewardId only once. Bingo cards get twelve slots from RewardId1..RewardId12, other
    /// cards get three from RewardId1..RewardId3 and the rest are ignored. An existing RewardId is
    /// kept, so later edits to the numbered fields are not picked up.
    /// </summary>
    public void ConvertRewardId()
    {
        if(RewardId == null)
        {
            if (IsBingoCard)
            {
                RewardId = new int[12];
                RewardId[0] = RewardId1;
                RewardId[1] = RewardId2;
                RewardId[2] = RewardId3;
                RewardId[3] = RewardId4;
                RewardId[4] = RewardId5;
                RewardId[5] = RewardId6;
                RewardId[6] = RewardId7;
                RewardId[7] = RewardId8;
                RewardId[8] = RewardId9;
                RewardId[9] = RewardId10;
                RewardId[10] = RewardId11;
                RewardId[11] = RewardId12;
            }
            else
            {
                RewardId = new int[3];
                RewardId[0] = RewardId1;
                RewardId[1] = RewardId2;
                RewardId[2] = RewardId3;
            }
        }
    }
    public bool IsPermanent { get { return (CardType == StoryCardType.Permanent); } }
    public bool IsEvent { get { return (CardType == StoryCardType.Event); } }
    public bool IsEventEnemy { get { return (CardType == StoryCardType.EventEnemy); } }
    public bool IsScoreAttack { get { return (CardType == StoryCardType.ScoreAttack); } }
    public bool IsCampaign { get { return (CardType == StoryCardType.Campaign); } }
    public bool IsCampaignEnemy { get { return (CardType == StoryCardType.CampaignEnemy); } }
    public bool IsBingo { get { return (CardType == StoryCardType.Bingo); } }
    public bool IsEventBingo { get { return (CardType == StoryCardType.EventBingo); } }

    /// <summary>
    /// Gives zero when MissionIds is null. IsCompleted compares mission_clear_count against this
    /// count.
    /// </summary>
    public int GetMissionCount() { return (MissionIds != null) ? MissionIds.Length : 0; }
    /// <summary>
    /// Needs a non-null progress whose mission_idx lies inside MissionIds. Only a null MissionIds
    /// is turned into 0.
    /// </summary>
    public int CurrentMissionId { get { return (MissionIds != null) ? MissionIds[progress.mission_idx].Id : 0; } }
    public int LastMissionId { get { return (MissionIds != null) ? MissionIds[MissionIds.Length - 1].Id : 0; } }
    /// <summary>
    /// Returns the array index of the mission with that id, or -1 when none matches.
    /// </summary>
    public int GetMissionMass(int mission_id) { return Array.FindIndex(MissionIds, (MissionIndex c) => { return c.Id == mission_id; }); }

    //バナー
    private string bannerName{ get { return "ui_story_card_banner_" + ((int)CardType >= 100 ? "event_" : string.Empty) + BannerNameId.ToString("000"); } }
    private string backgroundName { get { return "ui_story_card_illust_" + BackgroundNameId.ToString("000"); } }
    /// <summary>
    /// Each call starts a new asynchronous load through ResourceManager and returns its wrapper.
    /// </summary>
    public ResourceWrapper LoadBannerSprite() { return ResourceManager.LoadAssetAsync<Sprite>(bannerName); }
    public ResourceWrapper LoadBackgroundSprite() { return ResourceManager.LoadAssetAsync<Sprite>(backgroundName); }

    /// <summary>
    /// 全ミッションクリアしているかどうか
    /// </summary>
    public bool IsCompleted { get {
            if (IsScoreAttack)
            {
                // A score attack card counts as complete once the stored score for this card and
                // current mission reaches Param1 of the last score-attack row for that mission id.
                // With rows whose Param1 values are 1000 then 5000, a score of at least 5000 gives
                // true. No rows gives false.
                int missionId = MissionIds[progress.mission_idx].Id;
                ScoreAttackInfo[] info = ResourceManager.StoryCardDatabase.GetScoreAttackAll(missionId);
                if (info != null && info.Length > 0)
                    return (AppClient.GetStoryCardScore(Id, missionId) >= (ulong)info[info.Length - 1].Param1);
                else
                    return false;
            }
            else if (IsBingo || IsEventBingo)
            {
                for (int n = 0; n < MissionIds.Length; n++)
                {
                }
                return false;
            }
            else
            {
                // For other card types, the group of all cards with this GroupId is complete only
                // when every member has cleared at least as many missions as it holds. With three
                // cards of which two are done, 2 < 3 gives false. Each member needs a non-null
                // progress.
                StoryCardInfo[] groups = ResourceManager.StoryCardDatabase.GetCardAllByGroupId(GroupId);
                int max = groups.Length;
                StoryCardInfo[] cards = Array.FindAll(groups, (StoryCardInfo c) =>
                {
                    return (c.progress.mission_clear_count >= c.GetMissionCount());
                });

                return cards.Length >= max;
            }
        }
    }

    /// <summary>
    /// ユーザーのクリア進行状況によってクリア状況を判断する
    /// </summary>
    public bool IsCleared { get {
            // Score attack and bingo cards never report cleared here. Other cards take card_clear
            // from their progress.
            if (IsScoreAttack)
                return false;
            else if (IsBingo || IsEventBingo)
                return false;
            return progress.card_clear;
        }
    }

    /// <summary>
    /// ビンゴカード進行状況（達成列数）
    /// </summary>
    public int BingoProgress { get {
            // Counts the true entries of BingoCleared: one full row plus one diagonal gives 2, and
            // a null array gives 0.
            int num = 0;
            if (BingoCleared != null)
            {
                for (int n = 0; n < BingoCleared.Length; n++)
                {
                    if (BingoCleared[n])
                        num++;
                }
            }
            return num;
        }
    }

    /// <summary>
    /// ビンゴカードクリア状態の更新
    /// </summary>
    public void UpdateBingoProgress()
    {
        // Only ever sets flags to true and never clears one, so a finished line stays finished.
        // Nothing happens when BingoMissions is null; when it is set, BingoCleared must exist too.
        if(BingoMissions != null)
        {
            int clearedNum;

            //横
            for (int y = 0; y < 5; y++)
            {
                clearedNum = 0;
                for (int x = 0; x < 5; x++)
                {
                    // The scan stops at the first uncleared cell, so clearedNum reaches 5 only
                    // when all five cells in the row are cleared. Row 2, for example, checks
                    // indices 10 to 14.
                    if (BingoMissions[y*5 + x].progress.mission_clear)
                        clearedNum++;
                    else
                        break;
                }
                if (clearedNum >= 5)
                    BingoCleared[y] = true;
            }
            //縦
            for (int x = 0; x < 5; x++)
            {
                clearedNum = 0;
                for (int y = 0; y < 5; y++)
                {
                    // Column x checks indices x, x+5, x+10, x+15 and x+20, so column 1 checks 1,
                    // 6, 11, 16 and 21.
                    if (BingoMissions[y * 5 + x].progress.mission_clear)
                        clearedNum++;
                    else
                        break;
                }
                if (clearedNum >= 5)
                    BingoCleared[5 + x] = true;
            }
            //斜め系
            clearedNum = 0;
            for (int n = 0; n < 5; n++)
            {
                // Checks the top-left to bottom-right diagonal, indices 0, 6, 12, 18 and 24.
                if (BingoMissions[n*5 + n].progress.mission_clear)
                    clearedNum++;
                else
                    break;
            }
            if (clearedNum >= 5)
                BingoCleared[10] = true;

            clearedNum = 0;
            for (int n = 0; n < 5; n++)
            {
                // Checks the top-right to bottom-left diagonal. Here 5-n-1 steps the column down
                // from 4, giving indices 4, 8, 12, 16 and 20.
                if (BingoMissions[n*5 + (5-n-1)].progress.mission_clear)
                    clearedNum++;
                else
                    break;
            }
            if (clearedNum >= 5)
                BingoCleared[11] = true;

        }
    }
}

#endregion

#region ビンゴデータ

/// <summary>
/// ビンゴエネミー一行
/// </summary>
[Serializable]
public class BingIds
{
    /// <summary>
    /// One row of the master Bing list, which SetupCard copies into StoryCardInfo.BingIds.
    /// </summary>
    public int BingId;
    public ulong EnemyId;
    public int EnemyLevel;
    public int EnemyExp;
    public int EnemyCoin;

}

/// <summary>
/// ビンゴミッション一行
/// </summary>
[Serializable]
public class BingMassIds
{
    public int BingMassId;
    public int MissionId;
    public int BingNos;
}

#endregion

//----------------------------------------------------------------------------

#region ミッションデータ

/// <summary>
/// ミッションデータ
/// </summary>
[Serializable]
public class MissionInfo {
    /// <summary>
    /// GetMission searches on this through the Id property.
    /// </summary>
    public int MissionId;					// ミッションID　(主キー)

    public int PrevId;						// 前提条件ミッションID

    public string Description;				// ミッション説明文テキスト
    public MissionRangeId MissionRange;		// ミッション達成範囲
    public MissionTypeId MissionType;		// ミッション達成条件種別
    public long Param1;                  // タイプ別動的必要パラメータ1
    public long Param2;
    public long Param3;
    public long Param4;
    public long Param5;
    /// <summary>
    /// Stays null until ConvertParam packs Param1..Param5 into it. NeedVictory, the IsEqual and
    /// CheckAttr checks and both progress texts index it, so ConvertParam must run first.
    /// </summary>
    public long[] Param;                 // タイプ別動的必要パラメータ配列

	public int RewardId1;					// 報酬ID１
	public int RewardId2;					// 報酬ID２
    public int RewardId3;                 // 報酬ID３
    /// <summary>
    /// ConvertRewardId fills this from RewardId1..RewardId3.
    /// </summary>
    public int[] RewardId;                // 報酬ID配列

    // 進行状態管理構造体
    public Progress    progress;
	// ストーリーカード参照
	[NonSerialized] public StoryCardInfo storyCard;

	/// <summary>
	/// 進行状態管理構造体
	/// </summary>
	public class Progress {
		public bool enemy_clear;					// 討伐済みか.
		public bool mission_clear;					// ミッションをクリアしたかどうか (モンスターを倒したかとは別物)

		/// <summary>
		/// ResetProgress, ProgressText and BingoProgressText all use slot 0 as the current progress
		/// count.
		/// </summary>
		public long[] param;						// (ディメンションタイプで使用) cardグループか、unitグループか、element(色)か. を識別する値。進行状況識別用
	};

	/// <summary>
	/// ID取得
	/// </summary>
	public int Id
	{
		get
		{
			return MissionId;
		}
	}

    /// <summary>
    /// 説明取得
    /// </summary>
    public string Desc
    {
        get
        {
            return Description;
        }
    }

    /// <summary>
    /// 範囲　取得
    /// </summary>
    public MissionRangeId Range
    {
        get
        {
            return MissionRange;
        }
    }

    /// <summary>
    /// タイプ　取得
    /// </summary>
    public MissionTypeId Type
    {
        get
        {
            return MissionType;
        }
    }

    /// <summary>
    /// Runs only once: a non-null Param is left as it is, so values already packed take precedence
    /// over the numbered fields.
    /// </summary>
    public void ConvertParam()
    {
        if (Param == null)
        {
            Param = new long[5];
            Param[0] = Param1;
            Param[1] = Param2;
            Param[2] = Param3;
            Param[3] = Param4;
            Param[4] = Param5;
        }
    }
    /// <summary>
    /// Follows the same run-once rule as ConvertParam, with three reward slots.
    /// </summary>
    public void ConvertRewardId()
    {
        if (RewardId == null)
        {
            RewardId = new int[3];
            RewardId[0] = RewardId1;
            RewardId[1] = RewardId2;
            RewardId[2] = RewardId3;
        }
    }

    /// <summary>
    /// ミッションプログレスパラメータ初期化
    /// </summary>
    public void ResetProgress()
    {
		// 進捗パラメータ量の初期化
		this.progress.param[0] = 0;		
	}

	/// <summary>
	/// 討伐が必要か?
	/// </summary>
	public bool NeedVictory
	{
		get
		{
			// True when Param[1] is positive; zero or a negative value means no defeat is needed.
			return (Param[1] > 0);
		}
	}

	/// <summary>
	/// キャラクター指定済みか.
	/// </summary>
	/// <param name="unit_id">ユニットID</param>
	public bool IsEqualChara( ulong unit_id )
	{
		// Integer division drops the last four digits before the comparison with Param[2]. Unit
		// 1230045 / 10000 gives 123, so any unit from 1230000 to 1239999 matches when Param[2] is
		// 123.
		return ((long)(unit_id / 10000) == Param[2]);
	}

	/// <summary>
	/// キャラクター指定済みか.
	/// </summary>
	/// <param name="leader_unit_id">リーダーユニットID</param>
	/// <param name="sub_unit_id">サブユニットID</param>
	public bool IsEqualChara( ulong leader_unit_id, ulong sub_unit_id )
	{
		// Matches when either the leader or the sub unit passes the same division test.
		return ((long)(leader_unit_id / 10000) == Param[2]) || ((long)(sub_unit_id / 10000) == Param[2]);
	}

	/// <summary>
	/// ユニット指定済みか.
	/// </summary>
	public bool IsEqualUnit( ulong unit_id )
	{
		// Compares the full unit id with Param[2], so only that exact unit matches.
		return ((long)(unit_id) == Param[2]);
	}

	/// <summary>
	/// ユニット指定済みか.
	/// </summary>
	/// <param name="leader_unit_id">リーダーユニットID</param>
	/// <param name="sub_unit_id">サブユニットID</param>
	public bool IsEqualUnit(ulong leader_unit_id, ulong sub_unit_id)
	{
		return ((long)(leader_unit_id) == Param[2]) || ((long)(sub_unit_id) == Param[2]);
	}

	/// <summary>
	/// 属性チェック
	/// </summary>
	/// <param name="unit_id">ユニットID</param>
	/// <param name="param_idx">パラメータインデックス</param>
	public bool CheckAttr(ulong unit_id, int param_idx = 2)
	{
		// Passes when any attribute id of the unit equals Param[param_idx]. Zero attribute ids are
		// skipped, so a Param of 0 never matches, and an unknown unit gives false.
		UnitInfo unitInfo = ResourceManager.CharacterDatabase.GetUnitData(unit_id);
		if( unitInfo != null )
		{
			// クラスチェック
			for (int idx = 0; idx < unitInfo.AttrId.Length; idx++)
			{
				if ((unitInfo.AttrId[idx] > 0) && (unitInfo.AttrId[idx] == Param[ param_idx ]))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// 属性チェック
	/// </summary>
	/// <param name="leader_unit_id">リーダーユニットID</param>
	/// <param name="sub_unit_id">サブユニットID</param>
	/// <param name="param_idx">パラメータインデックス</param>
	public bool CheckAttr(ulong leader_unit_id, ulong sub_unit_id, int param_idx = 2)
	{
		// リーダー
		UnitInfo unitInfo = ResourceManager.CharacterDatabase.GetUnitData(leader_unit_id);
		// Checks the leader first and returns at the first match. The sub unit is looked up only
		// when the leader has no match.
		if (unitInfo != null)
		{
			// クラスチェック
			for (int idx = 0; idx < unitInfo.AttrId.Length; idx++)
			{
				if ((unitInfo.AttrId[idx] > 0) && (unitInfo.AttrId[idx] == Param[param_idx]))
				{
					return true;
				}
			}
		}

		// サブ
		unitInfo = ResourceManager.CharacterDatabase.GetUnitData(sub_unit_id);
		if (unitInfo != null)
		{
			// クラスチェック
			for (int idx = 0; idx < unitInfo.AttrId.Length; idx++)
			{
				if ((unitInfo.AttrId[idx] > 0) && (unitInfo.AttrId[idx] == Param[ param_idx ]))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// リーダーキャラの属性チェック
	/// </summary>
	/// <param name="param_idx">パラメータインデックス</param>
	public bool CheckAttrLeader( AppSettings.Player player, int param_idx )
	{
		// Uses the single-unit overload with the player's leader id. param_idx chooses which Param
		// slot holds the attribute to compare.
		return CheckAttr( player.LeaderCharaID, param_idx );
	}

	/// <summary>
	/// サブキャラの属性チェック
	/// </summary>
	/// <param name="param_idx">パラメータインデックス</param>
	public bool CheckAttrSub( AppSettings.Player player, int param_idx )
	{
		return CheckAttr( player.SubCharaID, param_idx );
	}

	/// <summary>
	/// リーダーキャラ＆サブキャラの属性チェック
	/// </summary>
	/// <param name="param_idx">パラメータインデックス</param>
	public bool CheckAttrBoth( AppSettings.Player player, int param_idx )
	{
		return CheckAttr( player.LeaderCharaID, player.SubCharaID, param_idx );
	}

	/// <summary>
	/// 進行状況テキスト取得
	/// </summary>
	public string ProgressText
	{
		get
		{
			// Fills the common MissionProgress text with the current count progress.param[0] as
			// the first argument and the target Param[0] as the second.
			return string.Format(ResourceManager.TextDatabase.GetCommonText("MissionProgress"), progress.param[0], Param[ 0 ]);
		}
    }

    public string BingoProgressText
    {
        get
        {
            // Passes the same arguments as ProgressText, but into the BingoCardProgress text.
            return string.Format(ResourceManager.TextDatabase.GetCommonText("BingoCardProgress"), progress.param[0], Param[0]);
        }
    }

	/// <summary>
	/// コピーの作成
	/// </summary>
	public MissionInfo MakeCopy()
	{
		// Copies ids, description, range, type, Param and progress into a new object, using fresh
		// arrays so later edits do not reach the original. The numbered fields, RewardId and
		// storyCard are not copied. Both Param and progress.param must be non-null.
		MissionInfo info = new MissionInfo();
		info.MissionId = this.MissionId;
		info.PrevId = this.PrevId;
		info.Description = this.Description;
		info.MissionRange = this.MissionRange;
		info.MissionType = this.MissionType;
		info.Param = new long[ this.Param.Length ];
		this.Param.CopyTo( info.Param, 0 );
		info.progress = new Progress();
		info.progress.mission_clear = this.progress.mission_clear;
		info.progress.enemy_clear = this.progress.enemy_clear;
		info.progress.param = new long[ this.progress.param.Length ];
		this.progress.param.CopyTo( info.progress.param, 0 );
		return info;
	}
};
#endregion

#region ストーリーカードサーバー通信データ

/// <summary>
/// (ストーリーカードとエネミー)のペア
/// </summary>
[Serializable]
public class StoryCardEnemy
{
	public int		card_id;						// カードID
	public ulong	enemy_id;						// エネミーID

	public StoryCardEnemy( int card_id, ulong enemy_id )
	{
		this.card_id = card_id;
		this.enemy_id = enemy_id;
	}
}

/// <summary>
/// ミッション進行状況
/// </summary>
[Serializable]
public class MissionProgress
{
	public int CardId;							// ストーリーカードID
	public int MissionId;						// ミッションID
    /// <summary>
    /// This is an auto-property, not a field, so Unity's JsonUtility leaves it out. Only the bingo
    /// constructor sets it.
    /// </summary>
    public int MassId
    {
        get; set;
    }
    public bool MissionClear;					// ミッションをクリアしたかどうか (モンスターを倒したかとは別物)
	public bool EnemyClear;						// 討伐済みか.
	public long[] Param;						// (ディメンションタイプで使用) cardグループか、unitグループか、element(色)か. を識別する値。進行状況識別用

    public MissionProgress( MissionInfo mission )
    {
        // mission.storyCard must be set. CardId takes the card's Id, which is BingCardId for bingo
        // cards, and Param gets one zero per mission parameter.
        this.CardId      = mission.storyCard.Id;
		this.MissionId   = mission.Id;
		this.MissionClear = false;
		this.EnemyClear   = false;
        this.Param = new long[ mission.Param.Length ];
        for (int n = 0; n < Param.Length; n++) this.Param[n] = 0;
    }

	public MissionProgress(WebApiManager.U_StoryCard u_story_card )
	{
		// Builds progress from server story card state: one progress slot holding the server's
		// progress value, with EnemyClear taken from clear_flag.
		this.CardId      = u_story_card.story_card_id;
		this.MissionId   = u_story_card.mission_id;
		this.MissionClear = u_story_card.mission_clear_flag;
		this.EnemyClear = u_story_card.clear_flag;
		this.Param = new long[1];
		for (int n = 0; n < Param.Length; n++) this.Param[n] = u_story_card.progress;
    }

    public MissionProgress( WebApiManager.U_BingCard u_bingcard, int mission_id )
    {
		// Both clear flags come from mission_clear_flag. The mission id is supplied by the caller
		// rather than read from the bingo row.
		this.CardId     = u_bingcard.bingcard_id;
		this.MissionId  = mission_id;
        this.MassId = u_bingcard.bing_mass_id;
        this.MissionClear = u_bingcard.mission_clear_flag;
		this.EnemyClear = u_bingcard.mission_clear_flag;
		this.Param = new long[1];
		for (int n = 0; n < Param.Length; n++) this.Param[n] = u_bingcard.progress;
    }

}

/// <summary>
/// スコアアタック情報
/// </summary>
[Serializable]
public class ScoreAttackInfo
{
    /// <summary>
    /// StoryCardInfo.IsCompleted reads Param1 of the last row for a mission as the score to reach,
    /// and GetScoreAttackAll collects rows by MissionId.
    /// </summary>
    public int ScoreAttackId;
    public int MissionId;
    public string Description;

    public long Param1;
    public long Param2;
    public long Param3;
    public long Param4;
    public long Param5;
    public long[] Param;

    public int RewardId1;
    public int RewardId2;
    public int RewardId3;
    public int[] RewardId;

    public int Id
    {
        get
        {
            return ScoreAttackId;
        }
    }

    public string Desc
    {
        get
        {
            return Description;
        }
    }

    /// <summary>
    /// Follows the same run-once packing as MissionInfo.ConvertParam.
    /// </summary>
    public void ConvertParam()
    {
        if (Param == null)
        {
            Param = new long[5];
            Param[0] = Param1;
            Param[1] = Param2;
            Param[2] = Param3;
            Param[3] = Param4;
            Param[4] = Param5;
        }
    }
    public void ConvertRewardId()
    {
        if (RewardId == null)
        {
            RewardId = new int[3];
            RewardId[0] = RewardId1;
            RewardId[1] = RewardId2;
            RewardId[2] = RewardId3;
        }
    }
}

/// <summary>
/// スコアアタック進行状態
/// </summary>
[Serializable]
public class StoryCardScoreInfo : WebApiManager.U_StoryCardScore
{
    /// <summary>
    /// ResetPrevScore sets this from the inherited highest_score.
    /// </summary>
    public ulong prev_score;

    public StoryCardScoreInfo()
    {
    }

    public void ResetPrevScore()
    {
        prev_score = highest_score;
    }
}

#endregion

#region ボーナスデータ

/// <summary>
/// ボーナスユニットデータ(各カードにある)
/// </summary>
[Serializable]
public class BonusUnitInfo
{
    public int          BonusGroupId;       // ボーナスグループID
    public int          StoryCardId;        // ストーリーカードID

    public string       Description;        // 説明文

    /// <summary>
    /// UnitIdN pairs with ParamN, because ConvertUnitId and ConvertParam both place them at index
    /// N-1. GetUnitBonus relies on that pairing.
    /// </summary>
    public ulong        UnitId1;            // ユニットID1
    public ulong        UnitId2;            // ユニットID2
    public ulong        UnitId3;            // ユニットID3
    public ulong        UnitId4;            // ユニットID4
    public ulong        UnitId5;            // ユニットID5
    public ulong        UnitId6;            // ユニットID6
    public ulong        UnitId7;            // ユニットID7
    public ulong        UnitId8;            // ユニットID8
    public ulong[]      UnitId;             // ユニットIDパラメータ配列

    public int          Param1;             // パラメータ1
    public int          Param2;             // パラメータ2
    public int          Param3;             // パラメータ3
    public int          Param4;             // パラメータ4
    public int          Param5;             // パラメータ5
    public int          Param6;             // パラメータ6
    public int          Param7;             // パラメータ7
    public int          Param8;             // パラメータ8
    public int[]        Param;              // ボーナスパラメータ配列

    public int Id
    {
        get
        {
            return BonusGroupId;
        }
    }

    public string Desc
    {
        get
        {
            return Description;
        }
    }

    /// <summary>
    /// ユニットIDパラメータ一覧取得
    /// </summary>
    public void ConvertUnitId()
    {
        // Packs all eight unit ids, but only while UnitId is null. SetupBonus calls this for each
        // row.
        if (this.UnitId == null)
        {
            this.UnitId = new ulong[8];
            this.UnitId[0] = UnitId1;
            this.UnitId[1] = UnitId2;
            this.UnitId[2] = UnitId3;
            this.UnitId[3] = UnitId4;
            this.UnitId[4] = UnitId5;
            this.UnitId[5] = UnitId6;
            this.UnitId[6] = UnitId7;
            this.UnitId[7] = UnitId8;
        }
    }

    /// <summary>
    /// ボーナスパラメータ一覧取得
    /// </summary>
    public void ConvertParam()
    {
        if (Param == null)
        {
            Param = new int[8];
            Param[0] = Param1;
            Param[1] = Param2;
            Param[2] = Param3;
            Param[3] = Param4;
            Param[4] = Param5;
            Param[5] = Param6;
            Param[6] = Param7;
            Param[7] = Param8;
        }
    }

	/// <summary>
	/// ユニットIDからボーナスパラメータを取得
	/// </summary>
	public int GetUnitBonus(ulong unitID)
    {
        // Returns the bonus at the first slot whose unit id matches. With UnitId3 5001 and Param3
        // 20, GetUnitBonus(5001) gives 20, and no match gives 0. Both arrays must already be
        // packed.
        for (int n = 0; n < UnitId.Length; n++)
        {
            if (UnitId[n] == unitID)
            {
                return Param[n];
            }
        }
        return 0;
    }
}

#endregion

/// <summary>
/// ストーリーカードリストをインポートおよび管理するクラス
/// </summary>
public partial class StoryCardDatabase
{
    //----------------------------------------------------------------
    // データ構造 
    //----------------------------------------------------------------

    #region ストーリーカードデータ

    /// <summary>
	/// インポート構造体
	/// </summary>
	[Serializable]
	public class storycards
    {
        /// <summary>
        /// Named info to match the {"info": ...} wrapper used by the JSON SetupCard.
        /// </summary>
        public StoryCardInfo[] info;
	}

    #endregion

    #region ミッションデータ

    /// <summary>
	/// インポート構造体
	/// </summary>
	[Serializable]
	public class missions {
		public MissionInfo[] info;
	};

    #endregion

    #region ストーリーカードサーバー通信データ

    /// <summary>
	/// インポート構造体
	/// </summary>
	[Serializable]
	public class UpdateList
    {
		/// <summary>
		/// Named story_card to match the wrapper key added in SetupAvaliableStoryCard.
		/// </summary>
		public WebApiManager.U_StoryCard[] story_card;	//ストーリーカードの情報一覧
    }

	/// <summary>
	/// インポート構造体
	/// </summary>
	[Serializable]
	public class BingoCardUpdateList
    {
		/// <summary>
		/// Named bing_card to match the wrapper key added in SetupAvaliableBingoCard.
		/// </summary>
		public WebApiManager.U_BingCard[] bing_card;	//ビンゴカードの情報一覧
    }

    /// <summary>
    /// インポート構造体
    /// </summary>
    [Serializable]
    public class ScoreAttackEstimateCoinList
    {
        public WebApiManager.U_ScoreAttackEstimateCoin[] score_attack_estimate_coin; //スコアアタック推定コイン
    }

    /// <summary>
    /// インポート構造体
    /// </summary>
    [Serializable]
    public class StoryCardScoreDatabase
    {
        public StoryCardScoreInfo[] info;
    }

    #endregion

    #region ボーナスデータ

    /// <summary>
    /// インポート構造体
    /// </summary>
    [Serializable]
    public class bonusunit
    {
        public BonusUnitInfo[] info;
    }

    #endregion

    //----------------------------------------------------------------
    // メンバー変数
    //----------------------------------------------------------------

    #region ストーリーカードデータ

    /// <summary>
	/// ストーリーカードハッシュテーブル
	/// </summary>
	private storycards cardTable;

    #endregion

    #region ミッションデータ

    /// <summary>
	/// ミッションデータテーブル
	/// </summary>
	private missions         missionTable;

    #endregion

    #region ボーナスデータ

    /// <summary>
    /// ボーナスユニットハッシュテーブル
    /// </summary>
    private bonusunit bonusunitTable;

    #endregion


    //----------------------------------------------------------------
    // メソッド
    //----------------------------------------------------------------

	//----------------------------------------
	// ストーリーカードデータ
	//----------------------------------------
	/// <summary>
	/// JSONのセットアップ
	/// </summary>
	/// <param name="json">JSON文字列</param>
	public void SetupCard( string json )
    {
		// ストーリーカードデータベースにインポート.
		cardTable = JsonUtility.FromJson<storycards>( "{ \"info\": " + json + "}");

		//データベース登録
		setupCard();
	}

    /// <summary>
    /// マスターデータベース情報設定
    /// </summary>
    /// <param name="response">マスターデータベース情報</param>
    public bool SetupCard(WebApiManager.ApiMaster.Response response)
    {
        // A missing or empty list returns false and keeps the old table. Otherwise each master row
        // is copied field by field into a new StoryCardInfo rather than used directly.
        if (response.m_story_card != null && response.m_story_card.Length > 0)
        {
            this.cardTable = new storycards();
            int length = response.m_story_card.Length;
            cardTable.info = new StoryCardInfo[length];
            for (int n = 0; n < length; n++)
            {
                cardTable.info[n] = new StoryCardInfo();
                cardTable.info[n].StoryCardId = response.m_story_card[n].StoryCardId;
                cardTable.info[n].BingCardId = response.m_story_card[n].BingCardId;
                cardTable.info[n].GroupId = response.m_story_card[n].GroupId;
                cardTable.info[n].PrevId = response.m_story_card[n].PrevId;
                cardTable.info[n].Text = response.m_story_card[n].Text;
                cardTable.info[n].CardType = (StoryCardType)response.m_story_card[n].CardType;
                cardTable.info[n].CardMode = (StoryCardMode)response.m_story_card[n].CardMode;
                cardTable.info[n].CardLevel = response.m_story_card[n].CardLevel;
                cardTable.info[n].BannerNameId = response.m_story_card[n].BannerNameId;
                cardTable.info[n].BackgroundNameId = response.m_story_card[n].BackgroundNameId;
                // StartDate8 is read as text: characters 0-3 give the year, 4-5 the month and 6-7
                // the day. It needs at least eight digits, since a shorter value makes Substring
                // throw, and a non-digit makes int.Parse throw.
                string date8 = response.m_story_card[n].StartDate8.ToString();
                cardTable.info[n].StartTime = Utility.MakeTimestamp(int.Parse(date8.Substring(0, 4)),
                                                                int.Parse(date8.Substring(4, 2)),
                                                                int.Parse(date8.Substring(6, 2)),
                response.m_story_card[n].StartTime6);
                // The end time is built the same way, from EndDate8 and EndTime6.
                date8 = response.m_story_card[n].EndDate8.ToString();
                cardTable.info[n].EndTime = Utility.MakeTimestamp(int.Parse(date8.Substring(0, 4)),
                                                                int.Parse(date8.Substring(4, 2)),
                                                                int.Parse(date8.Substring(6, 2)),
                response.m_story_card[n].EndTime6);
                // The master Enemy list becomes MissionIds. RewardId is left null here for
                // ConvertRewardId to fill later.
                cardTable.info[n].MissionIds = response.m_story_card[n].Enemy;
                cardTable.info[n].RewardId1 = response.m_story_card[n].RewardId1;
                cardTable.info[n].RewardId2 = response.m_story_card[n].RewardId2;
                cardTable.info[n].RewardId3 = response.m_story_card[n].RewardId3;
                cardTable.info[n].RewardId4 = response.m_story_card[n].RewardId4;
                cardTable.info[n].RewardId5 = response.m_story_card[n].RewardId5;
                cardTable.info[n].RewardId6 = response.m_story_card[n].RewardId6;
                cardTable.info[n].RewardId7 = response.m_story_card[n].RewardId7;
                cardTable.info[n].RewardId8 = response.m_story_card[n].RewardId8;
                cardTable.info[n].RewardId9 = response.m_story_card[n].RewardId9;
                cardTable.info[n].RewardId10 = response.m_story_card[n].RewardId10;
                cardTable.info[n].RewardId11 = response.m_story_card[n].RewardId11;
                cardTable.info[n].RewardId12 = response.m_story_card[n].RewardId12;
                cardTable.info[n].BingIds = response.m_story_card[n].Bing;
                cardTable.info[n].BingMassIds = response.m_story_card[n].BingMass;
                cardTable.info[n].UrlScheme = response.m_story_card[n].UrlScheme;
            }

            //データベース登録
            setupCard();

            return true;
        }
        return false;
    }

    /// <summary>
    /// 登録
    /// </summary>
    private void setupCard()
    {
    }

	/// <summary>
	/// ストーリーカードを取得
	/// </summary>
	/// <param name="id">ストーリーカードID</param>
	/// <returns>StoryCardInfo</returns>
	public StoryCardInfo GetCard( int id )
	{
		// Compares against Id, so a bingo card is found by its BingCardId and not by its
		// StoryCardId. No match gives null.
		return Array.Find( cardTable.info, (StoryCardInfo c) => { return c.Id == id; } );
	}
    /// <summary>
    /// ストーリーカードを取得
    /// </summary>
    /// <param name="group_id">グループID</param>
    /// <returns>StoryCardInfo[]</returns>
    public StoryCardInfo[] GetCardAllByGroupId(int group_id, Func<StoryCardInfo, bool> match = null)
    {
        // Returns every card with the given group id, in table order. IsCompleted uses this to
        // test a whole group.
        return Array.FindAll(cardTable.info, (StoryCardInfo c) => { return c.GroupId == group_id; });
    }

	//----------------------------------------
	// ミッション情報
	//----------------------------------------
	/// <summary>
	/// JSONのセットアップ
	/// </summary>
	/// <param name="json">JSON文字列</param>
	public void SetupMission( string json )
    {
		// ミッションデータベースにインポート.
		missionTable = JsonUtility.FromJson<missions>("{ \"info\": " + json + "}");

		setupMission();
	}

	/// <summary>
	/// マスターデータベース情報設定
	/// </summary>
	/// <param name="response">マスターデータベース情報</param>
	public bool SetupMission(WebApiManager.ApiMaster.Response response)
	{
		if (response.m_mission != null && response.m_mission.Length > 0)
		{
			this.missionTable = new missions();
			// Rows are stored as given; ConvertParam and ConvertRewardId are not run on this path.
			missionTable.info = response.m_mission;

			setupMission();

			return true;
		}
		return false;
	}

	/// <summary>
	/// データベース情報設定
	/// </summary>
	private void setupMission()
	{
		for( int i = 0; i < missionTable.info.Length; i++ )
		{
		}
	}

	/// <summary>
	/// ミッションを取得
	/// </summary>
	/// <param name="id">ミッションID</param>
	/// <returns>MissionInfo</returns>
	public MissionInfo GetMission(int id)
	{
		// Returns the first mission with that id, or null.
		return Array.Find( missionTable.info, (MissionInfo c) => { return c.Id == id; } );
	}
 
	/// <summary>
	/// タイプで検索したデータを取得
	/// </summary>
	public MissionInfo[] GetMissionByType(MissionTypeId type)
	{
		// Returns every mission whose MissionType equals the given type.
		return Array.FindAll( missionTable.info, (MissionInfo c) => { return c.Type == type; } );
	}

	//----------------------------------------
	// ストーリーカードサーバー通信データ
	//----------------------------------------
	/// <summary>
	/// JSONのセットアップ
	/// </summary>
	/// <param name="json">JSON文字列</param>
	public WebApiManager.U_StoryCard[] SetupAvaliableStoryCard( string json )
    {
		// Wraps the JSON array under story_card so JsonUtility can parse it. The array is returned
		// without being stored in this database.
		UpdateList avariable = JsonUtility.FromJson<UpdateList>( "{ \"story_card\": " + json + "}");

		return avariable.story_card;
	}
	public WebApiManager.U_BingCard[] SetupAvaliableBingoCard( string json )
    {
		// Works like the story card version, using the bing_card key.
		BingoCardUpdateList avariable = JsonUtility.FromJson<BingoCardUpdateList>( "{ \"bing_card\": " + json + "}");

		return avariable.bing_card;
	}

    //----------------------------------------
    // スコアアタック情報
    //----------------------------------------
    /// <summary>
    /// スコアアタック取得
    /// </summary>
    /// <returns>ScoreAttackInfo</returns>
    public ScoreAttackInfo GetScoreAttack(int scoreAttackId)
    {
        // Matches on ScoreAttackId.
        return Array.Find(scoreAttackTable.info, (ScoreAttackInfo c) => { return c.Id == scoreAttackId; });
    }

    /// <summary>
    /// ストーリーカードに紐づくスコアアタックを全て取得する
    /// </summary>
    public ScoreAttackInfo[] GetScoreAttackAll(int storyCardID)
    {
        // Compares the argument with each row's MissionId. IsCompleted passes the current mission
        // id here.
        return Array.FindAll(scoreAttackTable.info, (ScoreAttackInfo c) => { return c.MissionId == storyCardID; });
    }

    //----------------------------------------
    // ストーリーカードスコアアタック獲得コイン
    //----------------------------------------

    /// <summary>
    /// スコアアタックをコイン数取得
    /// </summary>
    public int GetEstimateCoinFromNpType ( int np_type )
    {
        // Returns estimate_coin of the first entry with that np_type, or 0 when none matches.
        foreach ( var scoreAttackEstimateCoin in scoreAttackEstimateCoinTable.score_attack_estimate_coin )
        {
            if ( scoreAttackEstimateCoin.np_type == np_type )
                return scoreAttackEstimateCoin.estimate_coin;
        }

        return 0;
    }

    #region ボーナスデータ

    //----------------------------------------
    // ボーナスユニット情報
    //----------------------------------------

    public void SetupBonus(WebApiManager.ApiMaster.Response response)
    {
		// Returns nothing; a missing or empty list just keeps the old table. Each row is packed
		// right away with ConvertUnitId and ConvertParam, so GetUnitBonus can use the arrays.
		if (response.m_bonus_group != null && response.m_bonus_group.Length > 0)
		{
			this.bonusunitTable = new bonusunit();
			int length = response.m_bonus_group.Length;
			bonusunitTable.info = new BonusUnitInfo[length];
			for (int n = 0; n < length; n++)
			{
				bonusunitTable.info[n] = new BonusUnitInfo();
				bonusunitTable.info[n].BonusGroupId = response.m_bonus_group[n].BonusGroupId;
				bonusunitTable.info[n].StoryCardId = response.m_bonus_group[n].StoryCardId;
				bonusunitTable.info[n].Description = response.m_bonus_group[n].Description;
				bonusunitTable.info[n].UnitId1 = response.m_bonus_group[n].UnitId1;
				bonusunitTable.info[n].UnitId2 = response.m_bonus_group[n].UnitId2;
				bonusunitTable.info[n].UnitId3 = response.m_bonus_group[n].UnitId3;
				bonusunitTable.info[n].UnitId4 = response.m_bonus_group[n].UnitId4;
				bonusunitTable.info[n].UnitId5 = response.m_bonus_group[n].UnitId5;
				bonusunitTable.info[n].UnitId6 = response.m_bonus_group[n].UnitId6;
				bonusunitTable.info[n].UnitId7 = response.m_bonus_group[n].UnitId7;
				bonusunitTable.info[n].UnitId8 = response.m_bonus_group[n].UnitId8;
				bonusunitTable.info[n].Param1 = response.m_bonus_group[n].Param1;
				bonusunitTable.info[n].Param2 = response.m_bonus_group[n].Param2;
				bonusunitTable.info[n].Param3 = response.m_bonus_group[n].Param3;
				bonusunitTable.info[n].Param4 = response.m_bonus_group[n].Param4;
				bonusunitTable.info[n].Param5 = response.m_bonus_group[n].Param5;
				bonusunitTable.info[n].Param6 = response.m_bonus_group[n].Param6;
				bonusunitTable.info[n].Param7 = response.m_bonus_group[n].Param7;
				bonusunitTable.info[n].Param8 = response.m_bonus_group[n].Param8;
				bonusunitTable.info[n].ConvertUnitId();
				bonusunitTable.info[n].ConvertParam();
			}
		}
    }

    /// <summary>
    /// ボーナスユニットを取得
    /// </summary>
    /// <param name="id">ボーナスユニットグループ(カード毎)ID</param>
    /// <returns>BonusUnitInfo</returns>
    public BonusUnitInfo GetBonusUnit(int id)
    {
        // Matches on BonusGroupId.
        return Array.Find(bonusunitTable.info, (BonusUnitInfo c) => { return c.Id == id; });
    }
    /// <summary>
    /// ストーリーカードのボーナスユニットを取得
    /// </summary>
    /// <param name="storyCardId">ストーリーカードID</param>
    /// <returns>BonusUnitInfo</returns>
    public BonusUnitInfo GetCardToBonusUnit(int storyCardId)
    {
        // Returns the first bonus row for that story card id, or null.
        return Array.Find(bonusunitTable.info, (BonusUnitInfo c) => { return c.StoryCardId == storyCardId; });
    }

    #endregion
}
