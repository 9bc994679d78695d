/// <summary>
/// Battle talk line of a character (index into its talk list)
/// </summary>
public enum EBattleTalkType
{
	EnemyStart,
	Win,
	Win2,
}
