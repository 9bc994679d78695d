/// <summary>
/// キャラの向き
/// </summary>
public enum ELookDirection
{
	/// <summary>
	/// Values step by ten rather than one; None is the zero default.
	/// </summary>
	None = 0,
	Left = 10,
	Right = 20,
}
