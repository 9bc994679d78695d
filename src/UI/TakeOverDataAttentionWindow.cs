/*
 * An explanatory window that starts hidden, opens with Show and closes with Hide, each playing a
 * sound and an animator state. Hide deactivates the object only after the OUT animation finishes,
 * so IsVisible stays true until then. Because Update runs only while the object is active, the
 * back key closes the window only while it is shown.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace UI
{
  /// <summary>
  /// 引き継ぎに関する説明ウィンドウ
  /// </summary>
  public class TakeOverDataAttentionWindow : EngineBehaviour
  {
    /// <summary>
    /// アニメーター.
    /// </summary>
    public Animator Anim;

    /// <summary>
    /// タイトルテキスト.
    /// </summary>
    public TextMeshProUGUI Title;

    /// <summary>
    /// 説明文テキスト.
    /// </summary>
    public TextMeshProUGUI Content;

    /// <summary>
    /// 戻るボタン.
    /// </summary>
    public ButtonBase BackButton;

    public bool IsVisible => gameObject.activeSelf;

    private void Awake()
    {
    }

    private void Start()
    {
      RegisterButtons(gameObject);
      gameObject.SetActive(false);
    }

    private void Update()
    {
      // 戻るキー
      if (AppClient.IsBackButton())
      {
        // Routes the back key through the same handler as the on-screen button, so BackButton's
        // ButtonID must be Common_Back for the key to close the window.
        ButtonClicked(BackButton);
      }
    }

    /// <summary>
    /// 説明文を設定
    /// </summary>
    /// <param name="text">説明文</param>
    public void SetContent(string text)
    {
      Content.text = text;
    }

    /// <summary>
    /// タイトルを設定
    /// </summary>
    /// <param name="text">タイトル</param>
    public void SetTitle(string text)
    {
      Title.text = text;
    }

    /// <summary>
    /// UIを表示
    /// </summary>
    public void Show()
    {
      gameObject.SetActive(true);
      EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0050_Open, false);

      Anim.Play("IN");
    }

    /// <summary>
    /// UIを非表示
    /// </summary>
    public void Hide()
    {
      Anim.Play("OUT");
      EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0060_Close, false);
      StartCoroutine(HideMenu());
    }

    private IEnumerator HideMenu()
    {
      yield return null; // アニメ終了判定が誤判定するため1フレ待つ
      // Layer 0 normalizedTime reaches 1 when the OUT state has played through once.
      yield return new WaitUntil(() => Anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f);
      gameObject.SetActive(false);
    }

    /// <inheritdoc />
    public override bool ButtonClicked(ButtonBase buttonPressed)
    {
      // Returns false for every ID, including after Back has been handled.
      switch (buttonPressed.ButtonID)
      {
        // 戻る
        case EButtonID.Common_Back:
        {
          EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0010_OK, false);
          Hide();
          break;
        }
        default:
          return false;
      }
      return false;
    }
  }
}
