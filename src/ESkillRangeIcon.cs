/// <summary>
/// スキル範囲の表示ID
/// </summary>
public enum ESkillRangeIcon
{
	None = 0,
	ShapeA = 1,
	Character_Self = 2,
	Random = 3,
	All = 4,
	NullIcon = 5,
    /// <summary>
    /// ShapeA_B is explicitly 6, one past NullIcon, not next to ShapeA.
    /// </summary>
    ShapeA_B = 6,
}
