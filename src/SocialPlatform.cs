using System;
using UnityEngine;
using GooglePlayGames;
using UnityEngine.SocialPlatforms;
using GooglePlayGames.BasicApi;

public static class SocialPlatform
{
  // ============================================================
  /// <summary>
  /// この環境は有効か
  /// </summary>
  public static bool IsEnable
  {
    get { return IsGooglePlay || IsGameCenter; }
  }

  /// <summary>
  /// GooglePlay？
  /// </summary>
  public static bool IsGooglePlay
  {
    get
    {
#if UNITY_ANDROID
			return true;
#else
      return false;
#endif
    }
  }

  /// <summary>
  /// GameCenter？
  /// </summary>
  public static bool IsGameCenter
  {
    get
    {
#if UNITY_IOS
			return true;
#else
      return false;
#endif
    }
  }

  /// <summary>
  /// 自動サインイン
  /// </summary>
  public static bool IsAutoSignIn
  {
    get { return AppClient.AppOptions.AutoSignIn; }

    set { AppClient.AppOptions.AutoSignIn = value; }
  }

  /// <summary>
  /// 現在実行中か
  /// </summary>
  public static bool IsBusy
  {
    get;
    private set;
  }

  /// <summary>
  /// サインイン済み？
  /// </summary>
  public static bool IsSignedIn
  {
    get { return Social.localUser.authenticated; }
  }

  // ============================================================
  /// <summary>
  /// アクティブ化（最初に呼んでおく必要あり）
  /// </summary>
  public static void Activate()
  {
    PlayGamesPlatform.Activate();
  }

  /// <summary>
  /// 自動サインイン
  /// </summary>
  public static void AutoSignIn()
  {
    if (IsAutoSignIn)
    {
      SignIn();
    }
  }

  /// <summary>
  /// サインイン
  /// </summary>
  public static void SignIn()
  {
    if (IsBusy)
    {
      return;
    }

    IsBusy = true;

    Activate();

    Social.localUser.Authenticate((bool success) =>
    {
      IsAutoSignIn = success;

      IsBusy = false;
    });
  }

  /// <summary>
  /// サインアウト
  /// </summary>
  public static void SignOut()
  {
    // サインアウト
    (Social.Active as PlayGamesPlatform).SignOut();

    // 自動サインイン解除
    IsAutoSignIn = false;
  }

  /// <summary>
  /// String ID
  /// </summary>
  static string[] achievementNames =
  {
    "ACHIEVEMENT_ID_01",
    "ACHIEVEMENT_ID_02",
    "ACHIEVEMENT_ID_03",
    "ACHIEVEMENT_ID_04",
  };

  public class Achievement
  {

    public static void Unlock(AchievementId id)
    {
      progress(id, 100);
    }

    /// <summary>
    /// アチーブメントの進捗状況を報告します
    /// </summary>
    /// <param name="id">アチーブメントのID</param>
    /// <param name="progress">アチーブメントの進捗状況（0-100）</param>
    static void progress(AchievementId id, double progress)
    {
      if (!SocialPlatform.IsSignedIn)
      {
        return;
      }

      Social.ReportProgress(achievementNames[(int)id], progress, (bool success) =>
      {
      });
    }

    /// <summary>
    /// 実績一覧を表示します
    /// </summary>
    public static void ShowUI()
    {
      if (!SocialPlatform.IsSignedIn)
      {
        return;
      }

      Social.ShowAchievementsUI();
    }
  }

  public enum AchievementId
  {
    _01,
    _02,
    _03,
    _04,
  }


}
