/// <summary>
/// ユニットの並び順
/// </summary>
public enum UnitSortId
{
    Number = 0,
    Level = 1,
    Rarity = 2,
    SkillLevel = 3,
    /// <summary>
    /// MaxNum equals the count of sort keys before it, which is 4.
    /// </summary>
    MaxNum = 4,
}
