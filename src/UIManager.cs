/*
 * Builds and holds the shared UI roots and the fade, loading and connecting-indicator objects, and
 * exposes them through static properties on the singleton. Start creates the system and persistent
 * roots. InitializeUIPrefabs must be called separately to build the prefab-based widgets, so until
 * then those properties are null. Tap effects are spawned from screen positions and destroy
 * themselves once their particles finish.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UI;


/// <summary>
/// UIマネージャ
/// </summary>
public class UIManager : EngineSingleton<UIManager>
{
    #region フェード周り

    /// <summary>
    /// カメラ全体をフェードで覆うプレファブ
    /// </summary>
    [Header("カメラ全体をフェードで覆うプレファブ")]
    public GameObject FadePrefab;

    /// <summary>
    /// フェードコントローラ
    /// </summary>
    FadeController fadeController;

    public GameObject loadingPrefab;

    LoadingWindow loadingWindow;

    #endregion 画面周り

    public GameObject commonDialogPrefab;
    public GameObject rubyTextPrefab;
    public GameObject tapParticlePrefab;
    public GameObject connectingIconPrefab;
    ConnectingIcon connectingIcon;

    #region 公開プロパティ
    /// <summary>
    /// UIマネージャ上にあるUIのルート。カメラとか
    /// </summary>
    /// <value>UIマネージャ上にあるUIのルート</value>
    public GameObject SystemUIRoot { get; private set; }

    /// <summary>
    /// シーンをまたいで残るUIのルート
    /// </summary>
    /// <value>シーンをまたいで残るUIのルート</value>
    public GameObject PersistantUI { get; private set; }

    GameObject sceneUI;
    /// <summary>
    /// シーンUIルートオブジェクトプロパティ
    /// </summary>
    /// <value>シーンUIルートオブジェクト</value>
    public GameObject SceneUI
    {
        get
        {
            // Unity's null check also holds for a destroyed object, so a fresh root is made on
            // first access after the previous one was destroyed.
            if (sceneUI == null)
            {
                sceneUI = new GameObject("SceneUI");
            }
            return sceneUI;
        }
    }

    /// <summary>
    /// フェードコントローラ取得プロパティ
    /// </summary>
    /// <value>フェードコントローラ</value>
    public static FadeController FadeController
    {
        get { return Instance.fadeController; }
    }

    public static LoadingWindow LoadingWindow
    {
        get { return Instance.loadingWindow; }
    }

    public static ConnectingIcon ConnectingIcon
    {
        get { return Instance.connectingIcon; }
    }
    #endregion 公開プロパティ

    /// <summary>
    /// 生成後処理
    /// </summary>
    void Start()
    {
        SystemUIRoot = new GameObject("SystemUI");
        SetDontDestroyOnLoad(SystemUIRoot);

        ResetPersistentUi();
    }

    public void ResetPersistentUi()
    {
        // Persistant UI を 1つだけにするために縛りをいれる.
        // 1つのシーンに複数のシーンスクリプトがつながるパターンを意識すると、2回以上、作る可能性がある。
        // また、リペアで再起動するとき、Persistant UI を作り直したいパターンはあると思う。
        if (PersistantUI != null)
        {
            // The old root is destroyed before a new one is made, so no more than one persistent
            // root is held at a time.
            GameObject.DestroyObject(Instance.PersistantUI);
            PersistantUI = null;
        }

        PersistantUI = new GameObject("PersistantUI");
        SetDontDestroyOnLoad(PersistantUI);
    }

    /// <summary>
    /// UIのPrefabのインスタンスを作成
    /// この処理は外部から読んでください。
    /// そうしたほうがScreenManagerが画面サイズを決定した後に
    /// </summary>
    public void InitializeUIPrefabs()
    {
        // Each prefab is optional; when one is unassigned, its matching static property stays
        // null.
        if (FadePrefab != null)
        {
            GameObject fadeObj = InstantiateUiPrefab(FadePrefab, false);
            fadeController = fadeObj.GetComponent<FadeController>();
            fadeController.StartState(FadeController.EState.Black, false, 1f);
            // Reparented under this manager after it is instantiated.
            fadeObj.transform.SetParent(this.transform);
        }

        if (loadingPrefab != null)
        {
            GameObject obj = InstantiateUiPrefab(loadingPrefab, false);
            loadingWindow = obj.GetComponent<LoadingWindow>();
            loadingWindow.gameObject.SetActive(false);
            obj.transform.SetParent(this.transform);
        }

        if (connectingIconPrefab != null)
        {
            GameObject obj = InstantiateUiPrefab(connectingIconPrefab, false);
            connectingIcon = obj.GetComponent<ConnectingIcon>();
            connectingIcon.SetActive(false);
            obj.transform.SetParent(this.transform);
        }

    }

    public void ClearSceneUI()
    {
    }

    public void PlayTapParticle(Vector2 pos)
    {
        // Converts to virtual-screen units and moves the origin to the centre. Example: a touch at
        // the centre of the screen gives (0,0).
        pos = EngineSingleton<ScreenManager>.Instance.ScreenPosToVirtualScreenPos(pos) - new Vector2(Engine.ScreenManager.VirtualScreenWidth * 0.5f, Engine.ScreenManager.VirtualScreenHeight * 0.5f);
        // Instantiated under this manager with worldPositionStays false, so its local transform
        // comes from the prefab.
        GameObject obj = GameObject.Instantiate(tapParticlePrefab, this.transform, false);
        TapParticle component = obj.AddComponent<TapParticle>();
        component.Play(pos);
    }

    private class TapParticle : MonoBehaviour
    {
        /// <summary>
        /// The object is activated before StartCoroutine, because a coroutine cannot start on an
        /// inactive object; z is set to −2000 to fix the effect's depth.
        /// </summary>
        public void Play(Vector3 pos)
        {
            pos.z = -2000;
            transform.position = pos;
            gameObject.SetActive(true);
            StartCoroutine(play());
        }

        System.Collections.IEnumerator play()
        {
            ParticleSystem particle = GetComponentInChildren<ParticleSystem>();
            // IsAlive(true) also checks child systems, so the object is destroyed only after every
            // emitter has finished.
            yield return new WaitUntil(() => !particle.IsAlive(true));
            GameObject.Destroy(gameObject);
        }
    }
}
