/*
 * Drives a sign-in/achievements button for the platform social service. It stays hidden at zero
 * scale until IsReady is set and the service is idle, then shows a sign-in sprite or an
 * achievements sprite each frame according to sign-in state. A click while signed out starts
 * sign-in and defers opening achievements to the Update that finds the service idle again.
 */
using UnityEngine;
using UnityEngine.UI;

public class SocialButton : MonoBehaviour
{
  private Button btn;
  private Sprite[] spr;
  private bool showAchievement;
  private Color cLight = Color.white;
  private Color cDark = new Color(1f, 1f, 1f, 0.5f);
  public bool IsReady { get; set; }

  /// <summary>
  /// Enabling or disabling the Button also tints its image, so a disabled button is drawn at half
  /// alpha.
  /// </summary>
  public bool IsActive
  {
    get
    {
      return btn.enabled;
    }
    set
    {
      btn.enabled = value;
      btn.GetComponent<Image>().color = value ? cLight : cDark;
    }
  }

  private void Awake()
  {
    transform.localScale = Vector3.zero;
  }

  private void Start()
  {
    btn = GetComponent<Button>();
    btn.onClick.RemoveAllListeners();
    btn.onClick.AddListener(() =>
      {
        onClicked();
      });

    // Sprites are loaded only when the service is enabled, and Update reads them only under the
    // same check.
    if (SocialPlatform.IsEnable)
    {
      spr = new Sprite[2];
      if (SocialPlatform.IsGooglePlay)
      {
        spr[0] = ResourceManager.LoadResource<Sprite>("games_controller");
        spr[1] = ResourceManager.LoadResource<Sprite>("games_achievements");
      }
      else if (SocialPlatform.IsGameCenter)
      {
        spr[0] = ResourceManager.LoadResource<Sprite>("gamecenter");
        spr[1] = ResourceManager.LoadResource<Sprite>("gamecenter");
      }
    }
  }

  private void Update()
  {
    if (!IsReady)
    {
    }
    else if (SocialPlatform.IsEnable)
    {
      if (SocialPlatform.IsBusy)
      {
        btn.GetComponent<Image>().sprite = spr[0];
        IsActive = false;
      }
      else
      {
        if (SocialPlatform.IsSignedIn)
        {
          if (btn.GetComponent<Image>().sprite != spr[1])
          {
            btn.GetComponent<Image>().sprite = spr[1];
          }
        }
        else
        {
          if (btn.GetComponent<Image>().sprite != spr[0])
          {
            // Going from the achievements sprite back to the sign-in sprite while shown means the
            // player is no longer signed in, so automatic sign-in is turned off.
            if (btn.gameObject.activeSelf && btn.GetComponent<Image>().sprite == spr[1])
            {
              SocialPlatform.IsAutoSignIn = false;
            }
            btn.GetComponent<Image>().sprite = spr[0];
          }
        }
        
        if (!IsActive)
        {
          IsActive = true;
        }

        if (transform.localScale == Vector3.zero)
        {
          transform.localScale = Vector3.one;
        }

        // Set by a click that started sign-in and cleared on the first idle frame. Achievements
        // open only if that sign-in succeeded.
        if (showAchievement)
        {
          showAchievement = false;
          if (SocialPlatform.IsSignedIn)
          {
            SocialPlatform.Achievement.ShowUI();
          }
        }
      }
    }
  }
    
  private void onClicked()
  {
    if (SocialPlatform.IsEnable && SocialPlatform.IsBusy == false)
    {
      if (SocialPlatform.IsSignedIn)
      {
        SocialPlatform.Achievement.ShowUI();
      }
      else
      {
        SocialPlatform.SignIn();
        showAchievement = true;
        IsActive = false;
      }
    }
  }
}
