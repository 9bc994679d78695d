/// <summary>
/// 報酬の種類
/// </summary>
public enum RewardTypeId
{
    Coin = 0,
    Dia = 1,
    Stamina = 2,
    Point = 3,
    GoldTicket = 4,
    SilverTicket = 5,
    SkillTicket = 6,
    LevelTicket = 7,
    BondsTicket = 8,
    /// <summary>
    /// The eight boost tickets occupy 9 through 16 in order, so BoostTicketN equals N plus 8; for
    /// example, BoostTicket3 is 11.
    /// </summary>
    BoostTicket1 = 9,
    BoostTicket2 = 10,
    BoostTicket3 = 11,
    BoostTicket4 = 12,
    BoostTicket5 = 13,
    BoostTicket6 = 14,
    BoostTicket7 = 15,
    BoostTicket8 = 16,
    Unit = 17,
    Item = 18,
    GachaTicket = 19,
    TreasureBox = 20,
}
