/// <summary>
/// ユニットのレアリティ
/// </summary>
public enum UnitRarityId
{
    /// <summary>
    /// Values are declared from highest down. Enemy is 0, and 1 and 2 have no name.
    /// </summary>
    Gold = 5,
    Silver = 4,
    Bronze = 3,
    Enemy = 0,
}
