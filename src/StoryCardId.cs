/// <summary>
/// ストーリーカードID
/// </summary>
public enum StoryCardId
{
    /// <summary>
    /// Default is 1, so the zero value of this enum has no name.
    /// </summary>
    Default = 1,
}
