namespace UI
{
	/// <summary>How a ButtonBase keeps its selected state.</summary>
	public enum EButtonType
	{
		Button_Type_Normal,
		Button_Type_Select_Toggle,
		Button_Type_Select_Keep,
	}
}
