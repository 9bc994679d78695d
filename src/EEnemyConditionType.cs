/// <summary>
/// Condition of an enemy attack
/// </summary>
public enum EEnemyConditionType
{
	None = 0,
}
