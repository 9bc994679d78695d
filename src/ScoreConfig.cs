/*
 * Serializable score and reward settings for battles, filled by BattleDatabase; most integer
 * fields are percentages that the f-prefixed getters turn into floats by dividing by 100.
 */
using UnityEngine;

[System.Serializable]
public class ShapeBonus
{
    public int ShapeId;
    public int Bonus;
}

[System.Serializable]
public class ComboBonusData
{
    public int ComboScoreBonus;
    public int ComboEndTime;
}

[System.Serializable]
public class ScoreConfig {
    public int StandardMatchCoefficient;
    public int FollowUpSizeCoefficient;
    public int FollowUpPieceCoefficient;

    /// <summary>
    /// A flat ulong value with no percentage getter.
    /// </summary>
    public ulong BaseDamageAdd;

    public int FeverDamageMultiplier;
    public int RushDamageMultiplier;

    public int LeaderCharaMultiplier;
    public int SubCharaMultiplier;
    public int OtherCharaMultiplier;

    public int[] MatchPieceNumMultiplier;
    public int[] SizeScoreTable;
    public int[] SameSizeMultiplier;

    public int[] ChainCoin;
    /// <summary>
    /// Each entry pairs a shape id with its coin bonus.
    /// </summary>
    public ShapeBonus[] ShapeCoinBonus;

    public ComboBonusData[] ComboBonusTable;

    public int[] OverKillTime;

    /// <summary>
    /// A stored 150 gives 1.5f and 100 gives 1.0f.
    /// </summary>
    public float fStandardMatchCoefficient { get { return StandardMatchCoefficient / 100f; } }
    public float fFollowUpSizeCoefficient { get { return FollowUpSizeCoefficient / 100f; } }
    public float fFollowUpPieceCoefficient { get { return FollowUpPieceCoefficient / 100f; } }
    public float fFeverDamageMultiplier { get { return FeverDamageMultiplier / 100f; } }
    public float fRushDamageMultiplier { get { return RushDamageMultiplier / 100f; } }
    public float fLeaderCharaMultiplier { get { return LeaderCharaMultiplier / 100f; } }
    public float fSubCharaMultiplier { get { return SubCharaMultiplier / 100f; } }
    public float fOtherCharaMultiplier { get { return OtherCharaMultiplier / 100f; } }
    /// <summary>
    /// The indexed getters read the arrays directly, so an index outside the array, or a null
    /// array, throws; a stored 250 at index 2 gives 2.5f.
    /// </summary>
    public float fMatchPieceNumMultiplier(int index) { return MatchPieceNumMultiplier[index] / 100f; }
    public float fSizeScoreTable(int index) { return SizeScoreTable[index] / 100f; }
    public float fSameSizeMultiplier(int index) { return SameSizeMultiplier[index] / 100f; }
}
