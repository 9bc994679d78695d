/// <summary>
/// ガチャの支払い種別
/// </summary>
public enum GachaKind
{
    /// <summary>
    /// Each single kind is followed by its ten variant, so singles are even and tens are odd, such
    /// as Dia 2 and Dia10 3.
    /// </summary>
    Coin,
    Coin10,
    Dia,
    Dia10,
    PaidDia,
    PaidDia10,
    Ticket,
    Ticket10,
}
