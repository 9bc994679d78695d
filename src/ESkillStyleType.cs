/// <summary>
/// バフスキル系統
/// </summary>
public enum ESkillStyleType
{
	/// <summary>
	/// Normal is zero, so an unset field reads as Normal.
	/// </summary>
	Normal = 0,
	Boost = 1,
}
