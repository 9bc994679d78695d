/*
 * Derives a virtual coordinate space from EngineConfig and the device resolution, fixing either
 * height or width and clamping the other. It then converts between screen, virtual-screen and
 * virtual-game positions and yields a camera viewport rect. calcScreenSize runs in Awake and every
 * Update, so all sizes follow the current resolution. When the resolution changes, Update also
 * tells every CanvasResizer in the scene to rescale.
 */
using UnityEngine;

/// <summary>
/// 画面管理
/// </summary>
public class ScreenManager : EngineSingleton<ScreenManager>
{
    // 現在の設定
    private float virtualGameWidth = 0.0f;
    private float virtualGameHeight = 0.0f;
    private float virtualScreenWidth = 0.0f;
    private float virtualScreenHeight = 0.0f;
    /// <summary>
    /// Set from outside; in portrait it is subtracted from the game height each time sizes are
    /// recalculated.
    /// </summary>
    public float ReduceVirtualGameHeightByStatusBar;
    /// <summary>
    /// Stays zero unless portrait mode has set its y to the negated status-bar reduction.
    /// </summary>
    private Vector2 virtualGameOffset;
    private Rect viewportRect = new Rect();

    /// <summary>
    /// Start at zero, so the first Update always sees a size change and rescales the canvases.
    /// </summary>
    private int lastScreenWidth = 0;
    private int lastScreenHeight = 0;

    #region 公開変数

    /// <summary>
    /// Half the virtual game height, the value an orthographic camera takes as its size.
    /// </summary>
    public float OrthographicSize { get { return virtualGameHeight * 0.5f; } }  // カメラのサイズのためのフィールドなので、public.

    public Rect ViewportRect { get { return viewportRect; } }       // カメラのビューポートを設定するための、public.

    #endregion 公開変数

    #region 公開プロパティ

    /// <summary>
    /// True only during the frame in which Update saw the resolution differ from the previous
    /// frame.
    /// </summary>
    public bool IsScreenSizeChanged { get; private set; }

    #endregion 公開プロパティ

    #region 公開メソッド

    /// <summary>
    /// アスペクトが16:9より上かどうかを判定する
    /// </summary>
    public static bool IsOver_16_9()
    {
        // Example: 1080x1920 gives 1.777… × 640 = 1137 after truncation, so false; 1080x2340 gives
        // 1386, so true.
        float aspect = (float)Screen.height / (float)Screen.width;
        int screenOffsetY = (int)(aspect * 640);
        return (screenOffsetY > 1138);
    }

    /// <summary>
    /// 物理画面幅
    /// </summary>
    public float BaseGameWidth
    {
        get { return 640f; }
    }

    /// <summary>
    /// 物理画面長さ
    /// </summary>
    public float BaseGameHeight
    {
        get { return 1138f; }
    }

    /// <summary>
    /// 画面領域が可変長のとき、UIの配置が崩れるので、ある程度画面幅が広がったら出現数を増やすといった処理をUIに伝える、という仕組みに対して母体とする数値を返します
    /// </summary>
    public float ScreenAdjusterRate    // 960 -> 0 ... 1260 -> 1
    {
        get
        {
            if (EngineConfig.IsFixedHeight) // 長さ固定モードなら、もう最大にしましょう
            {
                return 1;
            }
            // Example: a game height of 1110 gives (1110 − 960) / 300 = 0.5; heights of 960 or
            // less give 0, and 1260 or more give 1.
            return Mathf.Clamp((virtualGameHeight - 960f) / 300f, 0f, 1f);
        }
    }

    /// <summary>
    /// バーチャル画面から物理画面へ。幅や高さを拡張する数。
    /// </summary>
    /// <value>The virtual screen scale.</value>
    public float VirtualScreenScale
    {
        get
        {
            // Divides by whichever axis was fixed; in the clamped cases calcScreenSize rescales
            // the other virtual-screen axis so the ratio still holds.
            return EngineConfig.IsFixedHeight? (float)Screen.height / virtualScreenHeight : Screen.width / virtualScreenWidth;
        }
    }

    public float VirtualGameWidth
    {
        get { return virtualGameWidth; }
    }

    public float VirtualGameHeight
    {
        get { return virtualGameHeight; }
    }

    public float VirtualScreenWidth
    {
        get { return virtualScreenWidth; }
    }

    public float VirtualScreenHeight
    {
        get { return virtualScreenHeight; }
    }

    // スクリーン座標からバーチャルスクリーン座標へ変換
    public Vector2 ScreenPosToVirtualScreenPos(Vector2 pos)
    {
        Vector2 ret;
        // Proportional scaling only: (0,0) stays the origin, and the full screen maps to the full
        // virtual screen.
        ret.x = (pos.x / Screen.width) * VirtualScreenWidth;
        ret.y = (pos.y / Screen.height) * VirtualScreenHeight;
        return ret;
    }

    // バーチャルスクリーン座標からスクリーン座標へ変換
    public Vector2 VirtualScreenPosToScreenPos(Vector2 virtualScreenPos)
    {
        Vector2 ret;
        ret.x = virtualScreenPos.x * Screen.width / VirtualScreenWidth;
        ret.y = virtualScreenPos.y * Screen.height / VirtualScreenHeight;
        return ret;
    }

    // ウィンドウの表示位置に修正(VirtualGameSizeで設定されたバーチャルスクリーンで座標管理する場合これを使うと座標が表示位置調整される)
    public Vector2 VirtualScreenPosToVirtualGamePos(Vector2 pos)
    {
        Vector2 ret;
        // Shifts by half the size difference between game area and screen, then takes back half
        // the status-bar offset. Example: game height 1098, screen height 1138, offset −40 gives
        // −20 + 20 = 0.
        ret.x = (VirtualGameWidth - VirtualScreenWidth) * 0.5f;
        ret.y = (VirtualGameHeight - VirtualScreenHeight) * 0.5f;
        ret -= virtualGameOffset*0.5f;
        return pos + ret;
    }

    // ウィンドウの表示位置修正を逆にする
    public Vector2 VirtualGamePosToVirtualScreenPos(Vector2 pos)
    {
        // Subtracts the same shift that VirtualScreenPosToVirtualGamePos adds, so the two are
        // exact inverses.
        Vector2 ret;
        ret.x = (VirtualGameWidth - VirtualScreenWidth) * 0.5f;
        ret.y = (VirtualGameHeight - VirtualScreenHeight) * 0.5f;
        ret -= virtualGameOffset*0.5f;
        return pos - ret;
    }

    /// <summary>
    /// スクリーン座標からバーチャルゲーム座標へ変換
    /// </summary>
    public Vector2 ScreenPosToVirtualGamePos(Vector2 pos)
    {
        return VirtualScreenPosToVirtualGamePos(ScreenPosToVirtualScreenPos(pos));
    }

    /// <summary>
    /// バーチャルゲーム座標からスクリーン座標へ変換
    /// </summary>
    public Vector2 VirtualGamePosToScreenPos(Vector2 pos)
    {
        return VirtualScreenPosToScreenPos(VirtualGamePosToVirtualScreenPos(pos));
    }
    #endregion 公開メソッド

    private void Awake()
    {
        calcScreenSize();
    }

    private void Update()
    {
        // Recalculated every frame, before the size check, so sizes are current even in frames
        // with no change.
        calcScreenSize();

        // 画面サイズの変化
        IsScreenSizeChanged = (lastScreenWidth != Screen.width || lastScreenHeight != Screen.height);
        // The last size is stored at once, so the flag drops back to false on the next frame.
        if (IsScreenSizeChanged)
        {
            lastScreenWidth = Screen.width;
            lastScreenHeight = Screen.height;
        }

        if (IsScreenSizeChanged)
        {
            // Searches the whole scene, and only in frames where the size changed.
            CanvasResizer[] canvasResizers = GameObject.FindObjectsOfType<CanvasResizer>();
            foreach (var it in canvasResizers)
            {
                it.UpdateScaler();
            }
        }
    }

    private void calcScreenSize()
    {
        if (EngineConfig.IsFixedHeight)
        {
            virtualGameHeight = EngineConfig.VirtualGameHeight;
            // Example: with a height of 1138 on a 1080x1920 screen, width = 1138 / 1920 × 1080 ≈
            // 640.1.
            virtualGameWidth = (EngineConfig.VirtualGameHeight / Screen.height) * Screen.width;

            virtualScreenWidth = virtualGameWidth;
            virtualScreenHeight = virtualGameHeight;

            // Too narrow: the game width is raised to the minimum and the screen height grows to
            // keep the device aspect. The game height no longer fills the screen, so the viewport
            // height drops below 1.
            if (virtualScreenWidth < EngineConfig.VirtualGameMinWidth)
            {
                virtualGameWidth = EngineConfig.VirtualGameMinWidth;
                virtualScreenWidth = virtualGameWidth;
                virtualScreenHeight = virtualScreenWidth / Screen.width * Screen.height;
            }
            else if(virtualScreenWidth > EngineConfig.VirtualGameMaxWidth)
            {
                // Too wide: only the game width is cut, and the screen width stays, so the
                // viewport width drops below 1 and the view is centred horizontally.
                virtualGameWidth = EngineConfig.VirtualGameMaxWidth;
            }

            if(EngineConfig.IsPortrait)
            {
                virtualGameOffset.x = 0;
                virtualGameOffset.y = -ReduceVirtualGameHeightByStatusBar;
                // The status-bar height comes out of the game area but not the virtual screen, so
                // the viewport shrinks by that amount.
                virtualGameHeight -= ReduceVirtualGameHeightByStatusBar;
            }

            float oneRateH = (VirtualGameHeight / VirtualScreenHeight);
            float errorRateH = (virtualGameOffset.y / VirtualScreenHeight);
            // Centres the game area, then shifts it by the offset. Example: 1138 screen, 40
            // reduction gives oneRateH ≈ 0.965 and errorRateH ≈ −0.035, so y = 0: the viewport
            // sits at the bottom and the gap is at the top.
            viewportRect.y = (1.0f - oneRateH + errorRateH) * 0.5f;
            viewportRect.height = oneRateH;
            float oneRateW = (VirtualGameWidth / VirtualScreenWidth);
            float errorRateW = (virtualGameOffset.x / VirtualScreenWidth);
            viewportRect.x = (1.0f - oneRateW + errorRateW) * 0.5f;
            viewportRect.width = oneRateW;
        }
        else
        {
            virtualGameWidth = EngineConfig.VirtualGameWidth;
            // Width is fixed here and the height follows the device aspect, mirroring the
            // fixed-height branch.
            virtualGameHeight = EngineConfig.VirtualGameWidth / Screen.width * Screen.height;

            virtualScreenWidth = virtualGameWidth;
            virtualScreenHeight = virtualGameHeight;

            // There is no maximum-height clamp in this branch; only a short screen is corrected,
            // by growing the screen width instead.
            if (virtualGameHeight < EngineConfig.VirtualGameMinHeight)
            {
                virtualGameHeight = EngineConfig.VirtualGameMinHeight;
                virtualScreenHeight = virtualGameHeight;
                virtualScreenWidth = virtualScreenHeight / Screen.height * Screen.width;
            }

            if(EngineConfig.IsPortrait)
            {
                virtualGameOffset.x = 0;
                virtualGameOffset.y = -ReduceVirtualGameHeightByStatusBar;
                virtualGameHeight -= ReduceVirtualGameHeightByStatusBar;
            }

            float oneRateH = (virtualGameHeight / virtualScreenHeight);
            float errorRateH = (virtualGameOffset.y / virtualScreenHeight);
            viewportRect.y = (1.0f - oneRateH + errorRateH) * 0.5f;
            viewportRect.height = oneRateH;
            float oneRateW = (virtualGameWidth / virtualScreenWidth);
            float errorRateW = (virtualGameOffset.x / virtualScreenWidth);
            viewportRect.x = (1.0f - oneRateW + errorRateW) * 0.5f;
            viewportRect.width = oneRateW;
        }
    }
};
