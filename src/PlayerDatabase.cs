/// <summary>
/// Player master table (no master rows yet: the player's own values live in PlayerData)
/// </summary>
public class PlayerDatabase
{
}
