/// <summary>
/// Character motion
/// </summary>
public enum ECharaMotion
{
	Wait,
	BattleWait,
	Walk,
	Happy,
	Sad,
	Unique,
	Unique2,
	Charge,
	Atk,
	Hit,
	Win,
	Lose,
	Skill,
	Rush,
}
