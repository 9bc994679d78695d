/// <summary>
/// ランキングの状態
/// </summary>
public enum RankingStatus
{
    /// <summary>
    /// Values start at 1 and None is 4, so zero is not a named state.
    /// </summary>
    Open = 1,
    Closed = 2,
    Result = 3,
    None = 4,
}
