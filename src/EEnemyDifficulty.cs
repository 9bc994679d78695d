/// <summary>
/// Enemy difficulty
/// </summary>
public enum EEnemyDifficulty
{
	None = 0,
}
