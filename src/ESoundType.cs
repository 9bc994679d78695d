/// <summary>
/// Volume channel (index into AppOptions.Volume)
/// </summary>
public enum ESoundType
{
	BGM,
	SE,
	Voice,
}
