/// <summary>
/// Battle talk line of an enemy (index into its talk list)
/// </summary>
public enum EEnemyBattleTalkType
{
	Start = 0,
}
