public class CharacterId
{
    /// <summary>
    /// A unit id keeps the character id above its low four digits. For example, 30010001 / 10000 =
    /// 3001.
    /// </summary>
    public const ulong CARRY = 10000UL;
}

[System.Serializable]
public class UnitBase
{
    public ulong UnitId;
    protected UnitBase() { }
    public UnitBase(ulong id)
    {
        UnitId = id;
    }
    public ulong Id { get { return UnitId; } }
    /// <summary>
    /// Integer division at each step: 30010001 / 10000 = 3001, and 3001 / 1000 = 3.
    /// </summary>
    public int PartNumber { get { return (int)(Id / CharacterId.CARRY / 1000ul); } }
}

public class UnitId
{
    public enum Name : ulong
    {
        Jonathan = 10010000ul,	    // １部　ジョナサン・ジョースター
	    Joseph = 20010000ul,	    // ２部　ジョセフ・ジョースター
	    Jotaro3 = 30010000ul,	    // ３部　空条承太郎
        Josuke = 40010000ul,        // ４部　東方 仗助
        Giorno = 50010000ul,        // ５部　ジョルノ・ジョバァーナ

        SpeedWagon = 10050000ul,    // １部
        Caesar = 20040000ul,        // ２部　シーザー
        Kakyoin = 30050000ul,	    // ３部　花京院 典明
        Okuyasu = 40050000ul,	    // ４部
        Koichi = 40020000ul,	    // ４部　広瀬 康一
        Iggy = 30220000ul,	        // ３部

		Lisalisa = 20050000ul,      // ２部
        Dio3 = 30350000ul,          // ３部　DIO

        /// <summary>
        /// Being one above the entry it is built from, it yields the same character id when divided
        /// by CARRY.
        /// </summary>
        Jotaro3_1 = UnitId.Name.Jotaro3 + 1u,   // ３部　空条承太郎（スター・プラチナ・ザ・ワールド）

        Nukesaku = 30320000u,
    }
}

/// <summary>
/// The leader and sub unit ids used when nothing else is set.
/// </summary>
public class DefaultUnitInfo
{
    public ulong Leader;
    public ulong Sub;
    public DefaultUnitInfo()
    {
        Leader = (ulong)UnitId.Name.Jonathan;
        Sub = (ulong)UnitId.Name.SpeedWagon;
    }
}
