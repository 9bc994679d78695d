/*
 * Fades a full-screen black overlay in and out through a small state machine. Out, OutSlow,
 * OutDirect and In set the state, rate and starting progress. Update, which has to be called every
 * frame, moves the progress value, eases it into the overlay image's alpha, and sets OutCompleted
 * or InCompleted when it reaches its end. If the overlay is missing (or, for In, has no parent),
 * the fade is handed to UIManager.FadeController and Update only polls that controller's state.
 * The most recently constructed instance is kept in the static Instance, which SetFadeRoot uses to
 * move the overlay under a shared root.
 */
using UnityEngine;

public class TransitionCtl {

    /// <summary>
    /// Callers poll this through IsOut, IsOutCompleted, IsIn and IsInCompleted; it changes only in
    /// the start methods, Reset and Update.
    /// </summary>
    public enum State
    {
        None,
        Out,
        OutCompleted,
        In,
        InCompleted,
    };

    public State state;

    /// <summary>
    /// The constructor overwrites this, so a second TransitionCtl replaces the first for
    /// SetFadeRoot and Update.
    /// </summary>
    public static TransitionCtl Instance;
    /// <summary>
    /// This is shared by all instances; Update reattaches a detached overlay here during a
    /// fade-out.
    /// </summary>
    public static Transform fadeRoot;
    public Transform fade;
    public UnityEngine.UI.Image fadeImage;
    /// <summary>
    /// Only the alpha is ever changed, so the overlay stays black with varying opacity.
    /// </summary>
    Color fadeColor = new Color(0f, 0f, 0f, 0f);
    /// <summary>
    /// Fade progress from 0 to 1; the alpha is sin(intr·π/2), so intr 0.5 gives about 0.71.
    /// </summary>
    float intr;

    const float FadeSpeed = 2.5f;
    /// <summary>
    /// Progress per second; the start methods set it to the base speed times FadeSpeed.
    /// </summary>
    float speed;

    /// <summary>
    /// The overlay must have an Image component, because every local fade writes to fadeImage.
    /// </summary>
    public TransitionCtl( Transform fade )
	{
        Instance = this;
        this.fade = fade;
        fadeImage = fade.GetComponent<UnityEngine.UI.Image>();
	}

    // マスタデータロード直後。バナー表示まで見えない様にしたい。
    public static void SetFadeRoot(Transform t)
    {
        // The overlay is given local position zero and scale one so it sits on the root at its
        // natural size.
        fadeRoot = t;
        fadeRoot.localPosition = Vector3.zero;

        if (Instance != null && Instance.fade != null)
        {
            Instance.fade.SetParent(fadeRoot);
            Instance.fade.localPosition = Vector3.zero;
            Instance.fade.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Unlike SetFadeRoot, this keeps the overlay's current local position and scale.
    /// </summary>
    public void ChangeParent()
    {
        fade.SetParent(fadeRoot);
    }

    /// <summary>
    /// With withColor false the alpha stays as it is, and the overlay stays visible until the next
    /// fade changes it.
    /// </summary>
    public void Reset( bool withColor = false )
    {
        state = State.None;

        if (withColor == true)
        {
            fadeColor.a = 0f;
            fadeImage.color = fadeColor;
        }
    }

    /// <summary>
    /// This reads only the overlay's own active flag, not its parents'.
    /// </summary>
    public bool IsFadeActive { get { return fade.gameObject.activeSelf; } }
    public bool IsNone { get { return state == State.None; } }

    /// <summary>
    /// A base speed of 1 gives 1 × 2.5 = 2.5 progress per second, so a fade-out takes about 0.4 s.
    /// </summary>
    public void OutSlow(bool enableFadeController = true)
    {
        _out(1f, enableFadeController);
    }

    public void Out(bool enableFadeController = true)
    {
        _out(2f, enableFadeController);
    }

    /// <summary>
    /// Jumps straight to an opaque, active overlay and skips the Out state entirely.
    /// </summary>
    public void OutDirect()
    {
        fadeColor.a = 1f;
        fadeImage.color = fadeColor;
        fade.gameObject.SetActive(true);
        state = State.OutCompleted;
    }

    /// <summary>
    /// The controller receives the unscaled speed; only the local rate is multiplied by FadeSpeed.
    /// </summary>
    void _out(float speed, bool enableFadeController)
    {
        state = State.Out;
        this.speed = speed;


        if (fade != null)
        {
            if(enableFadeController)
            {
                UIManager.FadeController.StartState(UI.FadeController.EState.None, forceReset: true, speed:speed);
            }

            // Example: Out passes 2, so 2 × 2.5 = 5 per second and the fade takes about 0.2 s.
            this.speed *= FadeSpeed;
            // The image keeps its old alpha until the first Update writes the new one.
            intr = 0f;

        }
        else
        {
            // Without an overlay, the controller's own FadeOut animates the screen, and Update
            // waits for it to report Black.
            UIManager.FadeController.StartState(UI.FadeController.EState.FadeOut, true, speed);
        }
    }

    public bool IsOut { get { return state == State.Out; } }
    public bool IsOutCompleted { get { return state == State.OutCompleted; } }

    public void In(bool enableFadeController = true)
    {
        _in(2f, enableFadeController);
    }

    void _in(float speed, bool enableFadeController = true)
    {
        state = State.In;
        this.speed = speed;

        // A detached overlay also falls back to the controller here, because In does not reattach
        // it the way Out does.
        if (fade != null && fade.parent != null)
        {
            if (enableFadeController == true)
            {
                UIManager.FadeController.StartState(UI.FadeController.EState.None, forceReset: true, speed: speed);
            }

            this.speed *= FadeSpeed;
            // Progress starts at 1 (fully opaque) and Update counts it down.
            intr = 1f;
        }
        else
        {
            UIManager.FadeController.StartState(UI.FadeController.EState.FadeIn, true, speed: speed);
        }
    }

    public bool IsIn { get { return state == State.In; } }
    public bool IsInCompleted { get { return state == State.InCompleted; } }

    public void Update()
    {
        switch (state)
        {
            case State.Out:
                if (fade != null)
                {
                    if (fade.gameObject.activeSelf == false)
                    {
                        fade.gameObject.SetActive(true);
                    }
                    // Before animating, a detached overlay is moved back under fadeRoot so the
                    // fade is visible.
                    if (Instance.fade.parent == null)
                    {
                        Instance.fade.SetParent(fadeRoot);
                        Instance.fade.localPosition = Vector3.zero;
                        Instance.fade.localScale = Vector3.one;
                    }
                    // Progress is clamped so it lands exactly on 1. At speed 5 and 0.016 s per
                    // frame, it takes about 13 frames.
                    if (intr < 1f)
                    {
                        intr += speed * Time.deltaTime;
                        if (intr > 1f)
                        {
                            intr = 1f;
                        }
                        fadeColor.a = Mathf.Sin(intr * 3.1415927f / 2);
                        fadeImage.color = fadeColor;
                    }
                    // An exact comparison is reliable here because the clamp assigns exactly 1f.
                    if (intr == 1f)
                    {
                        state = State.OutCompleted;
                    }
                }
                else
                {
                    if (UIManager.FadeController.CurrentState == UI.FadeController.EState.Black)
                    {
                        state = State.OutCompleted;
                    }
                }
                break;
            case State.In:
                if (fade != null && fade.parent != null)
                {
                    if (intr > 0f)
                    {
                        intr -= speed * Time.deltaTime;
                        if (intr < 0f)
                        {
                            intr = 0f;
                        }
                        fadeColor.a = Mathf.Sin(intr * 3.1415927f / 2);
                        fadeImage.color = fadeColor;
                    }
                    // The clamp makes progress exactly 0. The overlay is then deactivated so a
                    // transparent image is not left in the hierarchy.
                    if (intr == 0f)
                    {
                        state = State.InCompleted;
                        if (fadeColor.a == 0f && fade.gameObject.activeSelf == true)
                        {
                            fade.gameObject.SetActive(false);
                        }
                    }
                }
                else
                {
                    // In fallback mode, completion is when the controller's state has the integer
                    // value zero.
                    if ((int)UIManager.FadeController.CurrentState == 0)
                    {
                        state = State.InCompleted;
                    }
                }
                break;
            case State.None:
                // While idle, a fully transparent overlay that is still active gets hidden.
                if (fade != null && fadeColor.a == 0f && fade.gameObject.activeSelf == true)
                {
                    fade.gameObject.SetActive(false);
                }
                break;
        }
    }
}
