using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static AppClient;

/// <summary>
/// 入力マネージャ
/// </summary>
public class InputManager : EngineSingleton<InputManager>
{
    public enum EInputState
    {
        Input_None,
        Input_Began,
        Input_Moved,
        Input_Stationary,
        Input_Ended,
        Input_Canceled,
    }

    public struct InputInfo
    {
        public Vector2 position;
        public Vector2 deltaPosition;
        public Vector2 prevPosition;
        public float deltaTime;  // 一つ前のタッチからの経過時間
        public float touchDuration; // タッチを始めてからの経過時間
        public int tapCount; // 連続タップしている回数
        public EInputState inputState;
        public float tapDeltaTime;
        public bool isRightClick;   // 右クリックなのか.
        public bool obstructedByUI;
    }

    public static bool IsEnabledForDebug
    {
        get { return Instance.isEnableForDebug; }
        set { Instance.isEnableForDebug = value; }
    }

    public static bool IsEnabled
    {
        get { return Instance.isEnabled && IsEnabledForDebug; }
        set { Instance.isEnabled = value; }
    }

    public static bool ActivatesDebugMenu
    {
        get { return Instance.activatesDebugMenu; }
    }

    public static bool GetKey(KeyCode key)
    {
        return IsEnabled && Input.GetKey(key);
    }

    public static bool GetKeyDown(KeyCode key)
    {
        return IsEnabled && Input.GetKeyDown(key);
    }

    public static bool GetKeyUp(KeyCode key)
    {
        return IsEnabled && Input.GetKeyUp(key);
    }

    public static Vector2 GetGamePosition(Vector2 touchPos)
    {
        Vector2 offset = new Vector2(Engine.ScreenManager.VirtualScreenWidth * 0.5f, Engine.ScreenManager.VirtualScreenHeight * 0.5f);
        return EngineSingleton<ScreenManager>.Instance.ScreenPosToVirtualScreenPos(touchPos) - offset;
    }

    public static int InputCount { get { return Instance.inputCount; } }

    public static InputInfo GetInputInfo(int index)
    {
        return Instance.inputInfo[index];
    }

    public static Vector2 GetPosition(int index)
    {
        return Instance.inputInfo[index].position;
    }

    public static Vector2 GetDeltaPosition(int index)
    {
        return Instance.inputInfo[index].deltaPosition;
    }

    public static Vector2 GetVirtualPosition(int index)
    {
        return Engine.ScreenManager.ScreenPosToVirtualGamePos(GetPosition(index));
    }

    public static Vector2 GetVirtualDeltaPosition(int index)
    {
        return Engine.ScreenManager.ScreenPosToVirtualScreenPos(GetDeltaPosition(index));
    }

    public static float GetDeltaTime(int index)
    {
        return Instance.inputInfo[index].deltaTime;
    }

    public static int GetTapCount(int index)
    {
        return Instance.inputInfo[index].tapCount;
    }

    /// <summary>
    /// タッチを始めてからの経過時間を取得(秒単位)
    /// </summary>        
    public static float GetTouchDuration(int index)
    {
        return Instance.inputInfo[index].touchDuration;
    }

    /// <summary>
    /// 右クリックかどうか.
    /// </summary>
    public static bool IsRightClick(int index)
    {
        return Instance.inputInfo[index].isRightClick;
    }

    public static bool IsInputNone(int index, bool forUI = false)
    {
        if (!forUI && IsObstructedByUI(index))
        {
            return true;
        }

        if (index < 0 || index >= Instance.inputInfo.Length)
        {
            return true;
        }
        return Instance.inputInfo[index].inputState == EInputState.Input_None;
    }

    public static bool IsInputBegan(int index, bool forUI = false)
    {
        if (!forUI && IsObstructedByUI(index))
        {
            return false;
        }

        if (index < 0 || index >= Instance.inputInfo.Length)
        {
            return false;
        }
        return Instance.inputInfo[index].inputState == EInputState.Input_Began;
    }

    public static bool IsInputMoved(int index, bool forUI = false)
    {
        if (!forUI && IsObstructedByUI(index))
        {
            return false;
        }

        if (index < 0 || index >= Instance.inputInfo.Length)
        {
            return false;
        }
        return Instance.inputInfo[index].inputState == EInputState.Input_Moved;
    }

    public static bool IsInputStationary(int index, bool forUI = false)
    {
        if (!forUI && IsObstructedByUI(index))
        {
            return false;
        }

        if (index < 0 || index >= Instance.inputInfo.Length)
        {
            return false;
        }
        return Instance.inputInfo[index].inputState == EInputState.Input_Stationary;
    }

    public static bool IsInputEnded(int index, bool forUI = false)
    {
        if (!forUI && IsObstructedByUI(index))
        {
            return false;
        }

        if (index < 0 || index >= Instance.inputInfo.Length)
        {
            return false;
        }
        return Instance.inputInfo[index].inputState == EInputState.Input_Ended;
    }

    public static bool IsInputCanceled(int index, bool forUI = false)
    {
        if (!forUI && IsObstructedByUI(index))
        {
            return false;
        }

        if (index < 0 || index >= Instance.inputInfo.Length)
        {
            return false;
        }
        return Instance.inputInfo[index].inputState == EInputState.Input_Canceled;
    }

    public static bool IsObstructedByUI(int index)
    {
        if (index < 0 || index >= Instance.inputInfo.Length)
        {
            return false;
        }
        return Instance.inputInfo[index].obstructedByUI;
    }

    private const float assumedTimePressedAtOnce = 0.5f;
    private const float ignoreDebugMenuInputTime = 3f;      // シーン中とか再開中とか。
    private float sinceNoTouchForDebugMenu = 0f;
    private bool isEnableForDebug = true;
    private bool isEnabled = false;                 // InputManagerの有効性フラグ. 有効でないとき、一切の入力要求に対して、返り値を「無」とみなします.
    private bool activatesDebugMenu = false;
    private int activateDebugCounter = 0;
    private float ignoreDebugMenuInputTimer = ignoreDebugMenuInputTime;

    private InputInfo[] inputInfo = new InputInfo[5];
    private InputInfo[] prevInputInfo = new InputInfo[5];
    private int[] fingerIds = new int[5];
    private int[] prevFingerIds = new int[5];
    private const float DoubleTapTime = 0.3f;     // ダブルタップとみなす時間

    private int inputCount = 0;

    private void Awake()
    {

    }

    private void Update()
    {
        if(updateDebug())
        {
            return;
        }

        int prevCount = inputCount;
        System.Array.Copy(inputInfo, prevInputInfo, inputInfo.Length);
        System.Array.Copy(fingerIds, prevFingerIds, fingerIds.Length);
        inputCount = Input.touchCount;
        for (int i = 0; i < inputCount; ++i)
        {
            if (i >= inputInfo.Length) { continue; }

            Touch touch = Input.GetTouch(i);

            if (touch.phase != TouchPhase.Began && (i >= prevCount || prevFingerIds[i] != touch.fingerId))
            {
                for (int j = 0; j < prevCount && j < inputInfo.Length; ++j)
                {
                    if (prevFingerIds[j] == touch.fingerId) { inputInfo[i] = prevInputInfo[j]; break; }
                }
            }
            fingerIds[i] = touch.fingerId;

            if (EventSystem.current != null && touch.phase == TouchPhase.Began)
            {
                inputInfo[i].obstructedByUI = EventSystem.current.IsPointerOverGameObject(touch.fingerId);
            }

            switch (touch.phase)
            {
                case TouchPhase.Began:
                    inputInfo[i].inputState = EInputState.Input_Began;
                    inputInfo[i].deltaPosition = Vector2.zero;
                    inputInfo[i].touchDuration = 0.0f;
                    #if !LIB_DEBUG_MENU
                    if (AppOptions.TapEfx == 0)
                    {
                        UIManager.Instance.PlayTapParticle(touch.position);
                    }
                    #endif
                    break;

                case TouchPhase.Moved:
                    inputInfo[i].inputState = EInputState.Input_Moved;
                    inputInfo[i].deltaPosition = touch.position - inputInfo[i].position;
                    inputInfo[i].touchDuration += Engine.GameDeltaTime;
                    break;

                case TouchPhase.Stationary:
                    inputInfo[i].inputState = EInputState.Input_Stationary;
                    inputInfo[i].deltaPosition = Vector2.zero;
                    inputInfo[i].touchDuration += Engine.GameDeltaTime;
                    break;

                case TouchPhase.Ended:
                    inputInfo[i].inputState = EInputState.Input_Ended;
                    inputInfo[i].deltaPosition = Vector2.zero;
                    inputInfo[i].touchDuration += Engine.GameDeltaTime;
                    #if !LIB_DEBUG_MENU
                    if (AppOptions.TapEfx == 1)
                    {
                        UIManager.Instance.PlayTapParticle(touch.position);
                    }
                    #endif
                    break;

                case TouchPhase.Canceled:
                    inputInfo[i].inputState = EInputState.Input_Canceled;
                    inputInfo[i].deltaPosition = Vector2.zero;
                    inputInfo[i].touchDuration += Engine.GameDeltaTime;
                    break;
            }

            inputInfo[i].position = touch.position;
            inputInfo[i].deltaTime = touch.deltaTime;
            inputInfo[i].tapCount = touch.tapCount;
        }

        for (int i = inputCount; i < inputInfo.Length; ++i)
        {
            inputInfo[i].inputState = EInputState.Input_None;
            inputInfo[i].obstructedByUI = false;
            inputInfo[i].touchDuration = 0f;
        }
    }

    /// <summary>
    /// デバッグメニューの有効化、無効化処理.
    /// Update()の処理を中断すべきかを返します。
    /// </summary>
    private bool updateDebug()
    {
        activatesDebugMenu = false;

        // デバッグメニューで画面をいじることが多く、その時に入力管理がそのたびに誤動作するのを防止するには、どうすればよいだろうか...
        ignoreDebugMenuInputTimer = Mathf.Max(ignoreDebugMenuInputTimer - Engine.GameDeltaTime, 0);

        if (Input.touchCount == 0)
        {
            sinceNoTouchForDebugMenu = 0f;
            activateDebugCounter = 0;
        }
        else if (ignoreDebugMenuInputTimer <= 0f)
        {
            const int ACTIVATE_DEBUG_TOUCH_COUNT = 4;    // デバッグを有効化するために必要なタッチ数
            const int DUMMY_FRAME_COUNT = 10;

            // debug menu が有効かどうかを、指の登録数だけで判定するのではない.
            // なぜなら、5本以上の指で触ると、グーグルプレイ版が入力の認識に失敗するからだ。
            if (Input.touchCount >= ACTIVATE_DEBUG_TOUCH_COUNT)
            {
                int activatesCount = 0;
                for (int i = 0; i < Input.touchCount; ++i)
                {
                    TouchPhase phase = Input.GetTouch(i).phase;
                    switch (phase)
                    {
                        case TouchPhase.Began:
                        case TouchPhase.Moved:
                        case TouchPhase.Stationary:
                            ++activatesCount;
                            break;

                        default:
                            break;
                    }
                }

                if (activatesCount >= ACTIVATE_DEBUG_TOUCH_COUNT)
                {
                    if (activateDebugCounter < DUMMY_FRAME_COUNT)
                    {
                        ++activateDebugCounter;
                    }
                    else
                    {
                        activatesDebugMenu = true;
                        activateDebugCounter = 0;
                    }
                }
                else
                {
                    // デバッグメニューを無効化...
                    activateDebugCounter = 0;
                }
            }
        }

        // ここを通過するかどうかで、入力受付を無効化する.
        if(!isEnabled)
        {
            inputCount = 0;
            for (int i = 0; i < inputInfo.Length; ++i)
            {
                inputInfo[i].inputState = EInputState.Input_None;
            }
        }
        return !isEnabled;
    }

    /// <summary>
    /// シーン開始時に呼ばれるメソッド
    /// </summary>
    public void OnSceneWasLoaded(int level)
    {
        ignoreDebugMenuInputTimer = ignoreDebugMenuInputTime;
    }
}
