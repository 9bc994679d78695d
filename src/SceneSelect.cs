/*
 * Builds a scrollable list of scene buttons from serialized entries, highlights the saved default
 * and centres it once layout has run. Visibility is switched through the x scale instead of
 * deactivation, so Update keeps running. A click saves the choice to AppClient options and latches
 * IsSelected.
 */
using UnityEngine;
using UnityEngine.UI;

public class SceneSelect : MonoBehaviour
{
  [SerializeField]
  private GameObject btnPrefab;
  [SerializeField]
  private string[] sceneNames;
  private int sceneId;
  private Transform scrollContent;
  private ScrollRect scrollRect;
  private Image[] btnImage;
  private Color cLight = Color.white;
  private Color cDark = new Color(1f, 1f, 1f, 0.5f);
  /// <summary>
  /// Counts Updates up to 2 so that the scroll adjustment runs exactly once, on the second Update.
  /// </summary>
  private int frameCount;

  public bool IsActive { get; private set; }
  public bool IsSelected { get; private set; }
  public string SelectedSceneName
  {
    get
    {
      return sceneNames[sceneId].Split('/')[0];
    }
  }
  
  private bool isReady
  {
    get
    {
      return frameCount > 1;
    }
  }

  private void Start()
  {
    sceneId = AppClient.AppOptions.DefaultSceneId;
    scrollContent = transform.Find("Viewport/Content");
    scrollRect = GetComponent<ScrollRect>();
    btnImage = new Image[sceneNames.Length];
      
    for (int i = 0; i < sceneNames.Length; i++)
    {
      GameObject go = Instantiate(btnPrefab);
      go.transform.SetParent(scrollContent, false);
      go.transform.GetComponentInChildren<Text>().text = sceneNames[i].Split('/')[1];
      // Copies the loop index so each listener keeps its own id instead of sharing the final value
      // of i.
      int targetId = i;
      go.transform.GetComponent<Button>().onClick.AddListener(() =>
        {
          onClicked(targetId);
        });
      btnImage[i] = go.GetComponent<Image>();
      btnImage[i].color = (i == sceneId) ? cLight : cDark;
    }
    
    this.gameObject.SetActive(true);
    transform.localScale = new Vector3(0f, 1f, 1f);
  }

  private void Update()
  {
    if (isReady)
    {
    }
    else if (frameCount++ > 0)
    {
      adjustScroll(sceneId);
      this.gameObject.SetActive(true);
    }
  }

  public void SetActive(bool active)
  {
    IsActive = active;
    transform.localScale = active ? Vector3.one : new Vector3(0f, 1f, 1f);
  }

  public void onClicked(int id)
  {
    sceneId = id;
    for (int i = 0; i < sceneNames.Length; i++)
    {
      btnImage[i].color = (i == sceneId) ? cLight : cDark;
    }
    
    AppClient.AppOptions.DefaultSceneId = sceneId;
    AppClient.SaveOptions();

    IsSelected = true;
  }

  private void adjustScroll(int id)
  {
    float obj_h = ((RectTransform)transform).rect.size.y;
    float content_h = ((RectTransform)scrollContent.transform).rect.size.y;
    // Content that fits the viewport cannot scroll, and the divisor 1 - obj_h/content_h below
    // would be zero or negative.
    if (content_h <= obj_h)
    {
      return;
    }
      
    int childCount = ((RectTransform)scrollContent.transform).childCount;
    // Centres button id, assuming children of equal height. Example: viewport 200, content 800, 8
    // children, id 5 gives 0.6875; minus 0.125 is 0.5625; divided by 0.75 is 0.75. Vertical
    // position 1 is the top, so 0.25 is set.
    float nml_pos = (id+0.5f)/(float)childCount;
    float canon_pos = nml_pos - 0.5f * (obj_h / content_h);
    float vnml_pos = canon_pos / (1-(obj_h / content_h));
    scrollRect.verticalNormalizedPosition = Mathf.Clamp(1f - vnml_pos, 0f, 1f);
  }
}
