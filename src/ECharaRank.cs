/// <summary>
/// Slot of a character in the battle team
/// </summary>
public enum ECharaRank
{
	Main,
	Sub,
}
