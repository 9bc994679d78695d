namespace UI.Home
{
	/// <summary>Dialog layouts; the value is the dialog's button count.</summary>
	public enum DialogType
	{
		Single = 1,
		To = 2,
	}
}
