/*
 * Handles the title screen's buttons. Start latches StartPressed once the intro animation is far
 * enough along. The take-over, contact and re-download buttons open windows on the current
 * TitleScene only while Start has not been pressed. Other code polls StartPressed, clears it with
 * ResetStatus, toggles the loading display, and signals when the social button may appear.
 */
using UnityEngine;
using TMPro;

namespace UI
{
  /// <summary>
  /// タイトルメニュー
  /// </summary>
  public class TitleMenu : EngineBehaviour
  {
    // ソーシャルボタン.
    public SocialButton SocialButton = null;
    public ButtonBase StartButton;
    /// <summary>
    /// 引き継ぎボタン
    /// </summary>
    public ButtonBase TakeOverButton;
    /// <summary>
    /// 問い合わせボタン
    /// </summary>
    public ButtonBase ContactButton;
    /// <summary>
    /// 再ダウンロードボタン
    /// </summary>
    public ButtonBase CacheButton;

    /// <summary>
    /// ローディング表示ルート.
    /// </summary>
    public GameObject LoadingRoot;
    public TextMeshProUGUI VerText;
    public TextMeshProUGUI TimeText;
    
    /// <summary>
    /// アニメーター.
    /// </summary>
    public Animator Anim;
    
    /// <summary>
    /// True with no animator, or once layer 0 is at least 70% through its current state.
    /// </summary>
    public bool IsAnimDone => Anim == null ? true : Anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.7f;
    /// <summary>
    /// Startボタンが押されたか
    /// </summary>
    public bool StartPressed { get; private set; } = false;

    private void Awake()
    {
      RegisterButtons(this.gameObject);
      VerText.text = "v" + Application.version;
      if (TimeText != null)
      {
        TimeText.text = AppClient.CurrentDateTime.ToString("yyyy/MM/dd HH:mm");
      }
    }

    public void ResetStatus()
    {
      StartPressed = false;
    }

    public override bool ButtonClicked(ButtonBase buttonPressed)
    {
      switch (buttonPressed.ButtonID)
      {
        // スタート
        case EButtonID.Title_Start:
        {
          // An early press is swallowed: it returns true without playing a sound or setting
          // StartPressed.
          if (!IsAnimDone)
            return true;

          EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0010_OK, false);
          StartPressed = true;
          return true;
        }
        // 引き継ぎ
        case EButtonID.Title_TakeOver:
        {
          if (!StartPressed)
          {
            // Requires the active scene to be a TitleScene; otherwise the cast yields null and the
            // call throws.
            TitleScene scene = Engine.SceneBase as TitleScene;
            scene.ShowTakeOverWindow();
          }

          return true;
        }
        // 問い合わせ
        case EButtonID.Title_Contact:
        {
          if (!StartPressed)
          {
            TitleScene scene = Engine.SceneBase as TitleScene;
            scene.ShowContactWindow();
          }
          return true;
        }
        // 再ダウンロード
        case EButtonID.Title_Cache:
        {
          if (!StartPressed)
          {
            TitleScene scene = Engine.SceneBase as TitleScene;
            scene.ShowCacheWindow();
          }
          return true;
        }
      }
      // Unlisted IDs return false, while the four handled ones return true.
      return false;
    }

    public void ShowLoading(bool set)
    {
      LoadingRoot.SetActive(set);
    }

    public void SocialButtonReady()
    {
      // Lets SocialButton's Update begin showing the button. SocialButton must be assigned before
      // this is called.
      this.SocialButton.IsReady = true;
    }
  }
}
