/// <summary>
/// 会話パターンのカテゴリ
/// </summary>
public enum TalkPatternCategory
{
    /// <summary>
    /// Only 1 and 33 are named, so any other integer cast in has no name.
    /// </summary>
    Random = 1,
    Monologue = 33,
}
