/// <summary>
/// スキルのタイプ
/// </summary>
public enum ESkillTypeIcon
{
	/// <summary>
	/// None is zero, so a field that was never assigned reads as None.
	/// </summary>
	None = 0,
	Erase = 1,
	Change = 2,
	Buff = 3,
	Other = 4,
}
