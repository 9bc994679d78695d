/*
 * Turns horizontal touch drags into a page offset that snaps to whole pages, for screens that
 * scroll several pages side by side. A shared pointer-down entry is added to each given object, so
 * pressing one sets began. Update, called each frame by the owner, starts a flick when a touch is
 * found while began is set, moves offset with the finger, and on release picks a target page and
 * eases offset toward it. The owner reads Offset and CurrentPage when Update returns true, and
 * calls Cancel or ChangeCurrentPage to interrupt or redirect the flick. Page k rests at offset.x =
 * -k * pageWidth_.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using EventTriggerType  = UnityEngine.EventSystems.EventTriggerType;
using EventTrigger      = UnityEngine.EventSystems.EventTrigger;


namespace UI.Home {
    /// <summary>
    /// フリック入力
    /// </summary>
    public class FlickCtl {
        private Camera cam;
        // メニューページ数
        private int maxPage;
        // 現在のページ
        private int curPage;
        // ページ移動起点の座標
        private Vector3 offset;
        // フリック対象の設定
        private EventTrigger.Entry entry;
        // テキストを押した状態かどうか
        public bool began;
        // フリック中かどうか
        private int phase;
        // フリック中かどうか
        private bool flick;
        // フリック開始位置
        private Vector2 touchPos;
        /// <summary>
        /// The last finger position used for incremental movement; touchPos instead marks where a
        /// release flick is measured from.
        /// </summary>
        private Vector2 swipePos;
        // ページ送り補正支援
        private float intr;
        private float ax;
        private float bx;
        // フリックでのページ移動のスピード
        private const float FLICK_SLIDE_SPEED = 6.0f;
        // 横幅
        private float pageWidth_;

        public FlickCtl(Camera cam, int maxPage, float pageWidth = 0.0f) {
            setup(cam, maxPage, pageWidth);
        }

        /// <summary>
        /// メニューページ用
        /// </summary>
        public FlickCtl(Camera cam, int maxPage, List<GameObject> objs, float pageWidth = 0.0f) {
            setup(cam, maxPage, pageWidth);
            for(int i = 0, n = objs.Count; i < n; ++i) {
                SetPointerDownTrigger(objs[i]);
            }
        }

        /// <summary>
        /// インベントリーページ用
        /// </summary>
        public FlickCtl(Camera cam, int maxPage, List<ItemListPanel> panels, float pageWidth = 0.0f) {
            setup(cam, maxPage, pageWidth);
            for(int i = 0, n = panels.Count; i < n; ++i) {
                SetPointerDownTrigger(panels[i].gameObject);
            }
        }

        /// <summary>
        /// キャラ選択用
        /// </summary>
        public FlickCtl(Camera cam, int maxPage, List<CharacterListPanel> panels, float pageWidth = 0.0f) {
            setup(cam, maxPage, pageWidth);
            for(int i = 0, n = panels.Count; i < n; ++i) {
                SetPointerDownTrigger(panels[i].gameObject);
            }
        }

        /// <summary>
        /// The page width used when a constructor is given none.
        /// </summary>
        private float PAGE_WIDTH { get { return EngineConfig.VirtualGameMaxWidth; } }
        public Vector3 Offset { get { return offset; } }
        public int CurrentPage { get { return curPage; } }
        /// <summary>
        /// 半端な位置にいるかの判定。
        /// </summary>
        public float CurrentXOdd { get {
            // Gives the distance from the current page's resting point. On page 2 with width 100
            // and offset -180, it returns 20, meaning a drag toward the previous page.
            float p = offset.x + curPage * pageWidth_;
            return(p);
        } }
        // フリック中に見切りを付けてシーン移行できないように、移動したかどうかの状態を持っておく。
        public bool IsMoved { get; private set; }
        // スワイプによるフリック自体を停止したい時に指定してください
        public bool DisableFlick { get; set; }
        public bool IsInterpolating { get { return(intr > 0.0f); } }

        private void setup(Camera cam, int maxPage, float pageWidth) {
            this.cam = cam;
            this.maxPage = maxPage;
            // A width of zero or less falls back to PAGE_WIDTH.
            this.pageWidth_ = pageWidth > 0.0f ? pageWidth : PAGE_WIDTH;
            entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerDown;
            entry.callback.AddListener(OnPointerDown);
        }

        /// <summary>
        /// アイコンに対してフリックのタッチダウンを設定する
        /// </summary>
        public void SetPointerDownTrigger(GameObject obj) {
            var trigger = obj.GetComponent<EventTrigger>();
            if(trigger == null) {
                trigger = obj.AddComponent<EventTrigger>();
            }
            // The same entry is added to every trigger, so every object calls this controller's
            // OnPointerDown.
            trigger.triggers.Add(entry);
        }

        /// <summary>
        /// フリック開始
        /// </summary>
        public void OnPointerDown(BaseEventData eventData) {
            began = true;
        }

        /// <summary>
        /// フリック中止
        /// </summary>
        public void Cancel() {
            if(began) {
                began = false;
            }
            if(flick) {
                flick = false;
            }
        }

        /// <summary>
        /// フリック更新
        /// </summary>
        public bool Update() {
            // The touch count decides whether a finger is down, but the position is read from the
            // mouse position.
            bool touched = UnityEngine.Input.touchCount > 0 && !DisableFlick;
            bool condiff = false;
            // No input is processed while an ease is running.
            if(intr > 0.0f) {
            }
            else if(touched) {
                if(!flick) {
                    touchPos = swipePos = cam.ScreenToViewportPoint(UnityEngine.Input.mousePosition);
                    // The first touched frame only records positions; the flick begins only if a
                    // pointer-down has set began.
                    flick = began;
                }
                else {
                    Vector2 vec = cam.ScreenToViewportPoint(UnityEngine.Input.mousePosition);
                    float dx = vec.x - swipePos.x;
                    float abs = UnityEngine.Mathf.Abs(dx);
                    // Viewport moves under 0.01 are ignored but reset touchPos, so pausing before
                    // release weakens the flick. A move of 0.02 shifts the offset by 12.
                    if(abs >= 0.01f) {
                        offset.x += dx * 600.0f;
                        condiff = true;
                        IsMoved = true;
                        swipePos = vec;
                    }
                    else {
                        touchPos = vec;
                    }
                }
            }
            else {
                if(began) {
                    began = false;
                }
                if(flick) {
                    flick = false;
                    // Measured from touchPos, the point where the finger last held still.
                    float dx = cam.ScreenToViewportPoint(UnityEngine.Input.mousePosition).x - touchPos.x;
                    float abs = UnityEngine.Mathf.Abs(dx);
                    int page;
                    // A move of at least 0.05 of the viewport width turns one page in its
                    // direction, clamped to the first and last page.
                    if(abs >= 0.05f) {
                        int mp = maxPage;
                        // フリックされた方向にページを補正
                        if(dx > 0) {
                            page = curPage > 0 ? curPage - 1 : 0;
                        }
                        else {
                            page = curPage < mp - 1 ? curPage + 1 : curPage;
                        }
                    }
                    else {
                        // A slow release snaps by offset. With width 100 and offset -260, quotient
                        // is -2 and remainder -60, which is past half a page, so it snaps to page
                        // 3.
                        int quotient = (int)(offset.x / pageWidth_);
                        int remainder = (int)(offset.x % pageWidth_);
                        int mp = maxPage;
                        // A positive remainder means the list was dragged past the first page, so
                        // it snaps to page 0.
                        if(remainder > 0) {
                            // 左側に寄り過ぎていたら、スワイプに更新
                            page = 0;
                        }
                        else if(quotient - 1 <= -mp) {
                            // 右側に寄り過ぎていたら、スワイプに更新
                            page = mp - 1;
                        }
                        else if(remainder < -pageWidth_ / 2) {
                            page = -(quotient - 1);
                        }
                        else {
                            page = -quotient;
                        }
                    }
                    // Sets up the ease from the current offset to the target page's resting point.
                    ax = offset.x;
                    bx = page * -pageWidth_;
                    intr = 1.0f;
                    curPage = System.Math.Abs(page);
                }
                // Cleared only once no finger is down, so IsMoved stays true through the whole
                // drag until release.
                IsMoved = false;
            }
            if(intr > 0.0f) {
                // At speed 6 the ease lasts about one sixth of a second.
                intr -= FLICK_SLIDE_SPEED * UnityEngine.Time.deltaTime;
                if(intr < 0.0f) {
                    intr = 0.0f;
                }
                float v = 1.0f - intr;
                // Sine easing moves fast at first and slows toward bx; at v = 0.5 the offset is
                // about 71 percent of the way there.
                offset.x = ax + (bx - ax) * UnityEngine.Mathf.Sin(v * Mathf.PI / 2);
                condiff = true;
            }
            return(condiff);
        }
        public void ChangeCurrentPage(int page, bool immediate = false) {
            if(immediate) {
                // immediate jumps straight to the page; otherwise the same ease as after a release
                // is started.
                offset.x = page * -pageWidth_;
            }
            else {
                ax = offset.x;
                bx = page * -pageWidth_;
                intr = 1.0f;
            }
            curPage = page;
        }
    }
}
