using System;

/// <summary>
/// ログインボーナス情報.
/// </summary>
[Serializable]
public class LoginBonusInfo
{
    /// <summary>報酬.</summary>
    public WebApiManager.M_LoginBonusReward[] rewards;

    /// <summary>ログボデータ.</summary>
    public WebApiManager.U_LoginBonus state;

}
