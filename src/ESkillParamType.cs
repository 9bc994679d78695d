/// <summary>
/// スキル入力条件の種類
/// </summary>
public enum ESkillParamType
{
	None = 0,
	ParamA,
	ParamB,
	ParamC,
	ShapeACount,
	ShapeBCount,
	ActivateCount,
	/// <summary>
	/// Values are implicit, so ParamD is 7; inserting a member above shifts every later value.
	/// </summary>
	ParamD,
	ParamE,
	ShapeCCount,
	ShapeDCount,
    ShapeECount,
}
