/// <summary>
/// ストーリーカードの難易度
/// </summary>
public enum StoryCardMode
{
    /// <summary>
    /// Values run Easy, Normal, Hard from 0 to 2.
    /// </summary>
    Easy = 0,
    Normal = 1,
    Hard = 2,
}
