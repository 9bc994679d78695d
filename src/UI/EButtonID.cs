namespace UI
{
	/// <summary>Ids of ButtonBase buttons handled in ButtonClicked.</summary>
	public enum EButtonID
	{
		None,
		Common_Back,
		Common_Window_Ok,
		Common_Window_No,
		Common_Window_Cancel,
		Title_Start,
		Title_TakeOver,
		Title_Contact,
		Title_Cache,
		Title_CopyID,
		Stage_Pause_Retire,
	}
}
