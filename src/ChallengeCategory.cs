/// <summary>
/// Challenge list a challenge is shown in
/// </summary>
public enum ChallengeCategory
{
	Permanent,
	Daily,
	Event,
}
