/// <summary>
/// 通信の応答ステータス
/// </summary>
public enum WebApiStatus
{
    /// <summary>
    /// OK, BadRequest, InternalServerError and ServiceUnavailable reuse the standard HTTP status
    /// numbers 200, 400, 500 and 503.
    /// </summary>
    OK = 200,
    BadRequest = 400,
    /// <summary>
    /// Application errors occupy 430 to 434 and 450 to 468, within the 4xx client-error band, one
    /// number per kind.
    /// </summary>
    VersionException = 430,
    MasterException = 431,
    PlayerException = 432,
    TransferCodeException = 433,
    ProductException = 434,
    BoxException = 450,
    GashaException = 451,
    UnitException = 452,
    PuzzleException = 453,
    StoryCardException = 454,
    ItemException = 455,
    RoomException = 456,
    BondsException = 457,
    ChallengeException = 458,
    TutorialException = 459,
    FriendException = 460,
    VisitException = 461,
    ScoreAttackException = 462,
    TreasureBoxException = 463,
    PrmItemException = 464,
    PrmRoomException = 465,
    PrmBondsException = 466,
    BingCardException = 467,
    UnitSkillTicketException = 468,
    InternalServerError = 500,
    ServiceUnavailable = 503,
}
