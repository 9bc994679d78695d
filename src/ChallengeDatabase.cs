/*
 * Turns challenge and event master data, from JSON text or API records, into ChallengeInfo entries
 * kept in one shared array and sorted into Permanent, Daily and Event categories. Each setup
 * method fills or rebuilds that array and then runs setupChallenge or setupEvent from a start
 * index, which parses dates, builds the Param and RewardId arrays, assigns a category and creates
 * progress storage. The API overloads that take a category or events keep entries of other
 * categories and append the new ones, so one group is replaced without losing the rest. The
 * getters filter the array by Category and need a setup to have run first.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class ChallengeInfo
{
	public int challenge_id;
    public int challenge_event_type_id;
    public int prev_challenge_id;
	public string description;
	public ChallengePeriod challenge_period;
	public ChallengeWeekId day_of_week;
	public ChallengeTypeId challenge_type;
    public ChallengeRangeId challenge_range;
	public string op_date;
	public string ed_date;
	public long param1;
	public long param2;
	public long param3;
	public long param4;
	public long param5;

    /// <summary>
    /// Packs param1 to param5 with index 0 holding param1; ConvertParam builds it.
    /// </summary>
    public long[] Param;

	public int reward_management_id1;
	public int reward_management_id2;
	public int reward_management_id3;

    /// <summary>
    /// Holds reward_management_id1 to 3 at indexes 0 to 2, built by ConvertRewardId.
    /// </summary>
    public int[] RewardId;

	public Progress progress;

    /// <summary>
    /// ConvertParam must run before SetupProgress, because progress.param is sized from Param; with
    /// five params the server progress value lands in slot 0 of a five-slot array.
    /// </summary>
    public ChallengeInfo(WebApiManager.M_Challenge m_challenge)
    {
        this.challenge_id = m_challenge.challenge_id;

        this.challenge_period = (ChallengePeriod)m_challenge.challenge_period;
        this.prev_challenge_id = m_challenge.prev_challenge_id;
        this.description = m_challenge.description;
        this.day_of_week = (ChallengeWeekId)m_challenge.day_of_week;
        this.challenge_range = (ChallengeRangeId)m_challenge.challenge_range;
        this.challenge_type = (ChallengeTypeId)m_challenge.challenge_type;
        this.param1 = m_challenge.param1;
        this.param2 = m_challenge.param2;
        this.param3 = m_challenge.param3;
        this.param4 = m_challenge.param4;
        this.param5 = m_challenge.param5;
        this.reward_management_id1 = m_challenge.reward_management_id1;
        this.reward_management_id2 = m_challenge.reward_management_id2;
        this.reward_management_id3 = m_challenge.reward_management_id3;
        this.op_date = m_challenge.op_date;
        this.ed_date = m_challenge.ed_date;

        ConvertParam();

        SetupProgress();
        this.progress.clear = m_challenge.clear_flag;
        this.progress.received = m_challenge.get_flag;
        this.progress.param[0] = m_challenge.progress;
    }

    /// <summary>
    /// Event records carry their own id fields, and challenge_period and day_of_week are not
    /// assigned here, so they keep their default values.
    /// </summary>
    public ChallengeInfo(WebApiManager.M_ChallengeEvent m_challenge_event)
    {
        this.challenge_id = m_challenge_event.challenge_event_id;
        this.challenge_event_type_id = m_challenge_event.challenge_event_type_id;
        this.prev_challenge_id = m_challenge_event.prev_challenge_event_id;
        this.description = m_challenge_event.description;


        this.challenge_range = (ChallengeRangeId)m_challenge_event.challenge_range;
        this.challenge_type = (ChallengeTypeId)m_challenge_event.challenge_type;
        this.param1 = m_challenge_event.param1;
        this.param2 = m_challenge_event.param2;
        this.param3 = m_challenge_event.param3;
        this.param4 = m_challenge_event.param4;
        this.param5 = m_challenge_event.param5;
        this.reward_management_id1 = m_challenge_event.reward_management_id1;
        this.reward_management_id2 = m_challenge_event.reward_management_id2;
        this.reward_management_id3 = m_challenge_event.reward_management_id3;
        this.op_date = m_challenge_event.op_date;
        this.ed_date = m_challenge_event.ed_date;

        ConvertParam();

        SetupProgress();
        this.progress.clear = m_challenge_event.clear_flag;
        this.progress.received = m_challenge_event.get_flag;
        this.progress.param[0] = m_challenge_event.progress;
    }

	public int Id { get { return challenge_id; } }
	public string Desc { get { return description; } }
	public ChallengeWeekId DayOfWeek { get { return day_of_week; } }
	public ChallengeTypeId Type { get { return challenge_type; } }
    public ChallengeRangeId Range { get { return challenge_range; } }
    public DateTime StartTime { get; private set; }
    public DateTime EndTime { get; private set; }
    /// <summary>
    /// DateTime.Parse throws when op_date or ed_date is null or not a date string, so every entry
    /// passed to setupChallenge or setupEvent needs both.
    /// </summary>
    public void ConvertTime()
    {
        this.StartTime = DateTime.Parse(this.op_date);
        this.EndTime = DateTime.Parse(this.ed_date);
    }
    /// <summary>
    /// Builds Param only when it is null or empty, so repeated calls keep the first array.
    /// </summary>
    public void ConvertParam()
    {
        if (this.Param == null || this.Param.Length == 0)
        {
            Param = new long[5];
            Param[0] = this.param1;
            Param[1] = this.param2;
            Param[2] = this.param3;
            Param[3] = this.param4;
            Param[4] = this.param5;
        }
    }
    /// <summary>
    /// Unlike ConvertParam, this rebuilds only on null, so an empty RewardId array is kept as it
    /// is.
    /// </summary>
    public void ConvertRewardId()
    {
        if (this.RewardId == null)
        {
            RewardId = new int[3];
            RewardId[0] = this.reward_management_id1;
            RewardId[1] = this.reward_management_id2;
            RewardId[2] = this.reward_management_id3;
        }
    }

	public ChallengeCategory Category { get; set; }

	/// <summary>
	/// Per-entry player state: param slots parallel to Param, a cleared flag and a reward-received
	/// flag.
	/// </summary>
	public class Progress
	{
		public long[] param;
		public bool clear;
		public bool received;
	}
	/// <summary>
	/// Creates progress once; later calls keep existing values, which lets setup passes rerun over
	/// old entries without wiping their state.
	/// </summary>
	public void SetupProgress()
	{
		if (progress == null)
		{
			progress = new Progress();
			progress.param = new long[Param.Length];
		}
	}
	/// <summary>
	/// Clears only slot 0, the slot the constructors fill from the server's progress value; both
	/// flags stay.
	/// </summary>
	public void ResetProgress()
	{
		progress.param[0] = 0;
	}
}

public class ChallengeDatabase
{
	[Serializable]
	public class challenge
	{
		public ChallengeInfo[] info;
	}
	/// <summary>
	/// The single table shared by every setup and getter; null until the first setup.
	/// </summary>
	private challenge challengeTable;

    public void SetupChallenge(string json, bool _add = false)
    {
        // Replaces the whole table, including any events; json must be a JSON array of challenge
        // records.
        challengeTable = JsonUtility.FromJson<challenge>("{ \"info\": " + json + "}");
        setupChallenge(0);
    }
    public void SetupEvent(string json)
    {
        if (challengeTable != null)
        {
            challenge buf = JsonUtility.FromJson<challenge>("{ \"info\": " + json + "}");

            // Appends the new events after the n existing entries and sets up only those: with n =
            // 10 and m = 3 the array grows to 13 and indexes 10 to 12 are processed. Older events
            // stay in the table.
            int n = challengeTable.info.Length;
            int m = buf.info.Length;

            Array.Resize(ref challengeTable.info, n + m);
            Array.Copy(buf.info, 0, challengeTable.info, n, m);

            setupEvent(n);
        }
        else
        {
            challengeTable = JsonUtility.FromJson<challenge>("{ \"info\": " + json + "}");
            setupEvent(0);
        }
    }

    public bool SetupChallenge(WebApiManager.M_Challenge[] m_challenge_list)
    {
        // Null or empty input returns false and leaves the current table as it was.
        if (m_challenge_list != null && m_challenge_list.Length > 0)
        {
            challengeTable = new challenge();
            int m = m_challenge_list.Length;
            challengeTable.info = new ChallengeInfo[m];

            for (int i = 0; i < m; i++)
            {
                challengeTable.info[i] = new ChallengeInfo(m_challenge_list[i]);
            }
            setupChallenge(0);
            return true;
        }
        return false;
    }

    public bool SetupChallenge(WebApiManager.M_Challenge[] m_challenge_list, ChallengeCategory category)
    {
        if (m_challenge_list != null && m_challenge_list.Length > 0)
        {
            int m = m_challenge_list.Length;
            if (challengeTable != null)
            {
                //前世代のデータを残し、カテゴリだけ新しいデータに入れ替える
                List<ChallengeInfo> buf = new List<ChallengeInfo>(Array.FindAll(challengeTable.info, c => c.Category != category));
                // n marks where the new entries start, so setupChallenge(n) processes only them;
                // they take their Category from challenge_period, not from the category argument.
                int n = buf.Count;

                for (int i = 0; i < m; i++)
                {
                    buf.Add(new ChallengeInfo(m_challenge_list[i]));
                }

                challengeTable.info = buf.ToArray();
                setupChallenge(n);
            }
            else
            {
                //前世代のデータが無い場合
                challengeTable = new challenge();
                challengeTable.info = new ChallengeInfo[m];

                for (int i = 0; i < m; i++)
                {
                    challengeTable.info[i] = new ChallengeInfo(m_challenge_list[i]);
                }
            }
            // A second pass over every entry, kept ones included; the guards in ConvertParam,
            // ConvertRewardId and SetupProgress keep their existing arrays and progress, while
            // dates and categories are computed again.
            setupChallenge(0);

            return true;
        }
        return false;
    }

    public bool SetupEvent(WebApiManager.M_ChallengeEvent[] m_challenge_event_list)
    {
        if (m_challenge_event_list != null && m_challenge_event_list.Length > 0)
        {
            int m = m_challenge_event_list.Length;
            if (challengeTable != null)
            {
                //前世代のデータを残し、イベント部分だけ新しいデータに入れ替える
                List<ChallengeInfo> buf = new List<ChallengeInfo>(Array.FindAll(challengeTable.info, c => c.Category != ChallengeCategory.Event));
                // Earlier events are dropped and the new ones appended from index n, so only they
                // go through setupEvent; non-event entries are not revisited.
                int n = buf.Count;

                for (int i = 0; i < m; i++)
                {
                    buf.Add(new ChallengeInfo(m_challenge_event_list[i]));
                }

                challengeTable.info = buf.ToArray();
                setupEvent(n);
            }
            else
            {
                //前世代のデータが無い場合
                challengeTable = new challenge();
                challengeTable.info = new ChallengeInfo[m];

                for (int i = 0; i < m; i++)
                {
                    challengeTable.info[i] = new ChallengeInfo(m_challenge_event_list[i]);
                }
                setupEvent(0);
            }


            return true;
        }
        return false;
    }

	private void setupChallenge(int st)
	{
		for (int i = st; i < challengeTable.info.Length; i++)
		{
			ChallengeInfo buf = challengeTable.info[i];
			buf.ConvertTime();
			buf.ConvertParam();
            buf.ConvertRewardId();

			// Permanent periods map to the Permanent category and both Daily and Weekly map to
			// Daily; any other period leaves Category as it was.
			switch (buf.challenge_period)
			{
				case ChallengePeriod.Permanent:		//permanent
					buf.Category = ChallengeCategory.Permanent;
					break;
				case ChallengePeriod.Daily:			//daily
				case ChallengePeriod.Weekly:		//weekly
					buf.Category = ChallengeCategory.Daily;
					break;
			}

			// Runs after ConvertParam so the progress slots match Param's length.
			buf.SetupProgress();
		}
	}
	private void setupEvent(int st)
	{
		for (int i = st; i < challengeTable.info.Length; i++)
		{
			ChallengeInfo buf = challengeTable.info[i];
			buf.ConvertTime();
			buf.ConvertParam();
            buf.ConvertRewardId();

			// Every entry passed here is an event, whatever its period.
			buf.Category = ChallengeCategory.Event;

			buf.SetupProgress();
		}
	}

	public ChallengeInfo[] GetAllChallenges()
	{
		// Returns the table's own array, so changes to its entries change the table.
		return challengeTable.info;
	}
	public ChallengeInfo[] GetEventChallenges(bool today = false)
	{
		if (today)
		{
			DateTime now = AppClient.CurrentDateTime;
			// Both ends are inclusive: an event running from 10:00 to 18:00 is returned for now =
			// 10:00 and for now = 18:00, but not at 18:01.
			return Array.FindAll(challengeTable.info, c => (c.Category == ChallengeCategory.Event) && (now - c.StartTime).TotalMilliseconds >= 0 && (c.EndTime - now).TotalMilliseconds >= 0);
		}
		else
			return Array.FindAll(challengeTable.info, c => c.Category == ChallengeCategory.Event);
	}
	public ChallengeInfo[] GetDailyChallenges(bool today = false)
	{
		// The Daily category holds both daily and weekly periods, as assigned in setupChallenge.
		return Array.FindAll(challengeTable.info, c => c.Category == ChallengeCategory.Daily);
	}
	public ChallengeInfo[] GetPermanentChallenges()
	{
		return Array.FindAll(challengeTable.info, c => c.Category == ChallengeCategory.Permanent);
	}
}
