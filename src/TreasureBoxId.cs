/// <summary>
/// 宝箱ID
/// </summary>
public enum TreasureBoxId
{
    /// <summary>
    /// Ids run from 1 to 5, so zero has no name.
    /// </summary>
    Iron = 1,
    Bronze = 2,
    Silver = 3,
    Gold = 4,
    Platinum = 5,
}
