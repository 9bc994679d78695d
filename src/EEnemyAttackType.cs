/// <summary>
/// Enemy attack type
/// </summary>
public enum EEnemyAttackType
{
	None = 0,
}
