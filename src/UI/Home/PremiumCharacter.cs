/*
 * Drives one character in a home-screen room: it idles, walks between anchor points, shows speech
 * balloons, plays random special motions, and can keep a scaled-down stand model beside it. The
 * owner calls Setup with the room, an order id and a root whose children are the anchor positions.
 * Unity's Start then builds the controller array, and a coroutine waits for that array before
 * placing the model. With autoact on, Update runs a timer-driven state machine through SetState,
 * where entering a state sets the next wait and opens or closes balloons; TalkWait, TalkClose and
 * TalkEnd are only reached through the public setters. PremiumCharacterBalloon is the balloon
 * instantiated under the room's balloon root; it plays its own IN and OUT animations and destroys
 * itself after closing.
 */
namespace UI.Home
{
    public class PremiumCharacter : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Index 0 is this object's own CharaController, filled in Start. Index 1 is the stand
        /// model's controller, filled only by SetStand, so code must null-check it.
        /// </summary>
        private CharaController[] controller;

        // 自動行動フラグ
        private bool autoact;

        // 状態管理
        private PremiumCharacter.State state;

        // 方向
        private PremiumCharacter.Dir dir;

        private const float ofz = 0.01f;

        // トランスフォーム
        private UnityEngine.Transform[] trs;

        // 位置設定
        private int pos_idx;

        /// <summary>
        /// Walk endpoints: pos_a is the current or target anchor and pos_b the previous one. walk()
        /// interpolates between them as intr runs from 1 down to 0.
        /// </summary>
        private UnityEngine.Vector3 pos_a;

        private UnityEngine.Vector3 pos_b;

        /// <summary>
        /// Remaining walk interpolation, 1 at the start of a walk and 0 on arrival; one walk takes
        /// about one second of deltaTime.
        /// </summary>
        private float intr;

        /// <summary>
        /// Stand scales: index 0 is the resting size and index 1 the size at the peak of an attack,
        /// blended by setStandAttack.
        /// </summary>
        private UnityEngine.Vector3[] sca = new UnityEngine.Vector3[]
		{
			new UnityEngine.Vector3(0.4f, 0.4f, 1f),
			new UnityEngine.Vector3(1f, 1f, 1f)
		};

        /// <summary>
        /// Local offsets for stndNode and atckNode. SetDir rewrites their z sign on every turn, so
        /// these values change at runtime.
        /// </summary>
        private UnityEngine.Vector3[] ofs = new UnityEngine.Vector3[]
		{
			new UnityEngine.Vector3(0.5f, 0f, -0.01f),
			new UnityEngine.Vector3(0.5f, 0f, -0.01f)
		};

        // スタンドモデル
        private UnityEngine.GameObject stndNode;

        /// <summary>
        /// Child anchors that follow this transform's rotation. The stand model itself is not a
        /// child, so its position is copied from these nodes.
        /// </summary>
        private UnityEngine.GameObject atckNode;

        /// <summary>
        /// Instantiated under this object's parent rather than under this object. It is therefore
        /// moved by hand in Update and setStandAttack, and destroyed explicitly in OnDestroy.
        /// </summary>
        private UnityEngine.GameObject stnd;

        // 吹き出し
        private PremiumCharacterBalloon balloon;

        // 台詞
        private CharacterTalk talk;

        // コルーチン
        private System.Collections.IEnumerator coAction;

        /// <summary>
        /// Last motion requested through PlayAnim; Activate replays it when the model is shown
        /// again.
        /// </summary>
        private ECharaMotion currentMotion;

        // 待機時間
        private float wait;

        /// <summary>
        /// Looks the component up on every call, so unlike MainController it works before Start has
        /// run.
        /// </summary>
        public CharaController getController()
        {
            return base.GetComponent<CharaController>();
        }

        /// <summary>
        /// Only valid after Start has created the array; before that it throws.
        /// </summary>
        public CharaController MainController
        {
            get
            {
                return this.controller[0];
            }
        }

        /// <summary>
        /// The room supplies the balloon prefab and root, per-order talk waits and the IsReady /
        /// IsMansionExp flags read here.
        /// </summary>
        public PremiumRoom Room { get; set; }

        public int OrderId { get; set; }

        public ulong UnitId { get; set; }

        /// <summary>
        /// Also true while a balloon plays its closing animation; it becomes false only once Unity
        /// has destroyed the balloon object.
        /// </summary>
        public bool IsBalloonActive
        {
            get
            {
                return this.balloon != null;
            }
        }

        public bool IsStart
        {
            get
            {
                return this.state == PremiumCharacter.State.Start;
            }
        }

        public bool IsTalk
        {
            get
            {
                return this.state == PremiumCharacter.State.Talk;
            }
        }

        public bool IsTalkWait
        {
            get
            {
                return this.state == PremiumCharacter.State.TalkWait;
            }
        }

        public bool IsWait
        {
            get
            {
                return this.state == PremiumCharacter.State.Wait;
            }
        }

        public bool IsWalk
        {
            get
            {
                return this.state == PremiumCharacter.State.Walk;
            }
        }

        public bool IsAction
        {
            get
            {
                return this.state == PremiumCharacter.State.Action;
            }
        }

        protected virtual void Awake()
        {
        }

        /// <summary>
        /// Start can run after Setup (for example in the same frame as instantiation), which is why
        /// the setup coroutine waits for the controller array. Shadows are switched off on every
        /// skinned mesh renderer under this object.
        /// </summary>
        protected virtual void Start()
        {
            this.controller = new CharaController[2];
            this.controller[0] = base.GetComponent<CharaController>();
            this.currentMotion = ECharaMotion.Wait;
            this.controller[0].PlayMotion(this.currentMotion, UnityEngine.Random.Range(0f, 1f));
            UnityEngine.SkinnedMeshRenderer[] componentsInChildren = base.GetComponentsInChildren<UnityEngine.SkinnedMeshRenderer>();
            for (int i = 0; i < componentsInChildren.Length; i++)
            {
                componentsInChildren[i].receiveShadows = false;
                componentsInChildren[i].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
            SortingLayerSetter sortingLayerSetter = base.gameObject.AddComponent<SortingLayerSetter>();
            sortingLayerSetter.SetSortingLayer(SortingLayerSetter.ESortingLayer.UI);
        }

        /// <summary>
        /// The root must have at least one child, because trs[0] is read here. SetWalk picks
        /// indices 0 to 3, so walking expects at least four children. Both nodes are created here,
        /// so SetStand and SetDir must not run before Setup.
        /// </summary>
        public void Setup(PremiumRoom room, int order_id, ulong unit_id, UnityEngine.Transform root, bool autoact = true)
        {
            this.Room = room;
            this.OrderId = order_id;
            this.UnitId = unit_id;
            this.autoact = autoact;
            this.trs = new UnityEngine.Transform[root.childCount];
            for (int i = 0; i < root.childCount; i++)
            {
                this.trs[i] = root.GetChild(i);
            }
            this.pos_idx = 0;
            this.pos_a = this.trs[this.pos_idx].localPosition;
            // pos_b equals pos_a, so the first frames place the model on anchor 0 without any
            // movement.
            this.pos_b = this.pos_a;
            // スタンドモデル
            this.stndNode = new UnityEngine.GameObject("stnd");
            this.stndNode.transform.SetParent(base.transform);
            this.atckNode = new UnityEngine.GameObject("atck");
            this.atckNode.transform.SetParent(base.transform);
            // Entering Start sets a 0.5 s wait that only starts counting once the room reports
            // IsReady.
            this.SetState(PremiumCharacter.State.Start);
            base.StartCoroutine(setup());
        }

        private System.Collections.IEnumerator setup()
        {
            // Waits for Start to have built the controller array. The position and facing below
            // are applied only after that.
            yield return new UnityEngine.WaitUntil(() => this.controller != null && this.controller[0] != null);
            this.transform.localPosition = this.pos_a;
            // Characters right of world x 0 face Right and those left of it face Left; exactly 0
            // keeps the default facing.
            if (this.transform.position.x > 0f)
            {
                this.SetDir(PremiumCharacter.Dir.Right);
            }
            else if (this.transform.position.x < 0f)
            {
                this.SetDir(PremiumCharacter.Dir.Left);
            }
            yield break;
        }

        /// <summary>
        /// モデル表示切替
        /// </summary>
        /// <param name="active"></param>
        public void Activate(bool active)
        {
            // Both models are shown or hidden together, and showing them replays currentMotion.
            this.controller[0].SetVisible(active);
            if (active)
            {
                this.controller[0].PlayMotion(this.currentMotion);
            }
            if (this.controller[1] != null)
            {
                this.controller[1].SetVisible(active);
                if (active)
                {
                    this.controller[1].PlayMotion(this.currentMotion);
                }
            }
        }

        /// <summary>
        /// Reports activeSelf, so it can be true while a parent is inactive.
        /// </summary>
        public bool IsActive()
        {
            return base.gameObject.activeSelf;
        }

        /// <summary>
        /// スタンドモデル設定
        /// </summary>
        /// <param name="src"></param>
        public void SetStand(UnityEngine.GameObject src)
        {
            // Parented to this object's parent, so the stand does not inherit this object's scale
            // or rotation; rotation is copied instead.
            this.stnd = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(src, base.transform.parent, false);
            this.stnd.transform.localScale = this.sca[0];
            this.stnd.transform.position = this.stndNode.transform.position;
            this.stnd.transform.localRotation = base.transform.localRotation;
            this.controller[1] = this.stnd.GetComponent<CharaController>();
            this.controller[1].SetVisible(this.controller[0].IsVisible);
            if (this.controller[1] != null)
            {
                // The Wait motion's ShowsStand flag decides whether the stand starts visible,
                // overriding the visibility set just above.
                this.controller[1].SetVisible(this.controller[1].GetMotionData(ECharaMotion.Wait).ShowsStand);
                this.controller[1].PlayMotion(ECharaMotion.Wait, UnityEngine.Random.Range(0f, 1f));
            }
            // The node offsets are applied before the stand's position is copied from stndNode
            // again, so the stand starts at the current offset.
            this.stndNode.transform.localPosition = this.ofs[0];
            this.atckNode.transform.localPosition = this.ofs[1];
            this.stnd.transform.position = this.stndNode.transform.position;
            SortingLayerSetter sortingLayerSetter = this.stnd.AddComponent<SortingLayerSetter>();
            sortingLayerSetter.SetSortingLayer(SortingLayerSetter.ESortingLayer.UI);
        }

        /// <summary>
        /// モーション指定
        /// </summary>
        /// <param name="motion"></param>
        public void PlayAnim(ECharaMotion motion)
        {
            // Stored first so Activate can replay it later even if neither controller exists yet.
            this.currentMotion = motion;
            if (this.controller[0] != null)
            {
                this.controller[0].PlayMotion(motion);
            }
            if (this.controller[1] != null)
            {
                // The stand's visibility follows the motion's ShowsStand flag only while the main
                // model is visible, so a hidden character keeps a hidden stand.
                if (this.controller[0].IsVisible)
                {
                    this.controller[1].SetVisible(this.controller[1].GetMotionData(motion).ShowsStand);
                }
                if (this.controller[1].IsVisible)
                {
                    this.controller[1].PlayMotion(motion);
                }
                // An attack starts the stand's grow-and-move animation whenever a stand controller
                // exists, whatever its visibility.
                if (motion == ECharaMotion.Atk)
                {
                    base.StartCoroutine(setStandAttack());
                }
            }
        }

        /// <summary>
        /// Called every frame in Walk. Lerp(pos_a, pos_b, intr) gives pos_b (the old anchor) at
        /// intr 1 and pos_a (the new one) at 0, so the model moves from old to new. Example at 60
        /// fps: intr drops by about 0.0167 per frame and reaches 0 after about 60 frames.
        /// </summary>
        private void walk()
        {
            if (this.intr > 0f)
            {
                this.intr -= UnityEngine.Time.deltaTime;
                if (this.intr <= 0f)
                {
                    this.intr = 0f;
                    // On arrival, facing is chosen again from the sign of world x, as in setup,
                    // before switching to Wait.
                    if (base.transform.position.x > 0f)
                    {
                        this.SetDir(PremiumCharacter.Dir.Right);
                    }
                    else if (base.transform.position.x < 0f)
                    {
                        this.SetDir(PremiumCharacter.Dir.Left);
                    }
                    this.SetWait();
                }
            }
            // Runs every frame even after intr reaches 0, which pins the model on pos_a.
            base.transform.localPosition = UnityEngine.Vector3.Lerp(this.pos_a, this.pos_b, this.intr);
        }

        /// <summary>
        /// Right is rotation 0 and Left is 180 degrees about the up axis. A 180-degree turn negates
        /// local x and z, so the x offset 0.5 mirrors to the other side. Flipping the z offset from
        /// -0.01 to +0.01 keeps the stand nodes at the same depth relative to the character in both
        /// facings.
        /// </summary>
        private void SetDir(PremiumCharacter.Dir dir)
        {
            this.dir = dir;
            float d;
            if (dir == PremiumCharacter.Dir.Right)
            {
                d = 0f;
                this.ofs[0].z = -0.01f;
                this.ofs[1].z = -0.01f;
            }
            else
            {
                d = 180f;
                this.ofs[0].z = 0.01f;
                this.ofs[1].z = 0.01f;
            }
            base.transform.localRotation = UnityEngine.Quaternion.AngleAxis(d, UnityEngine.Vector3.up);
            this.stndNode.transform.localPosition = this.ofs[0];
            this.atckNode.transform.localPosition = this.ofs[1];
        }

        /// <summary>
        /// Resumes the stored action iterator where it stopped in OnDisable, since Unity stops
        /// coroutines when a behaviour is disabled.
        /// </summary>
        private void OnEnable()
        {
            if (this.coAction != null)
            {
                base.StartCoroutine(this.coAction);
            }
        }

        private void OnDisable()
        {
            if (this.coAction != null)
            {
                base.StopCoroutine(this.coAction);
            }
        }

        #region 状態遷移

        /// <summary>
        /// The stand and balloon live outside this object's hierarchy, so destroying this object
        /// would leave them behind.
        /// </summary>
        private void OnDestroy()
        {
            base.StopAllCoroutines();
            if (this.stnd != null)
            {
                UnityEngine.Object.Destroy(this.stnd);
            }
            if (this.balloon != null)
            {
                UnityEngine.Object.Destroy(this.balloon.gameObject);
            }
        }

        /// <summary>
        /// If an action is still stored, the same iterator is started again rather than a new one
        /// being built.
        /// </summary>
        public void SetAction()
        {
            if (this.coAction == null)
            {
                this.coAction = setAction();
            }
            base.StartCoroutine(this.coAction);
        }

        private System.Collections.IEnumerator setAction()
        {
            // Assigned directly rather than through SetState, so the Action case there, which
            // closes the balloon, does not run on this path.
            this.state = PremiumCharacter.State.Action;
            ECharaMotion motion;
            // The integer range gives 0 to 4, one value per motion: 0 Happy, 1 Sad, 2 Unique, 3
            // Charge, 4 Win.
            int r = UnityEngine.Random.Range(0, 5);
            if (r != 0)
            {
                if (r != 1)
                {
                    if (r != 2)
                    {
                        if (r != 3)
                        {
                            if (r != 4)
                            {
                                yield break;
                            }
                            motion = ECharaMotion.Win;
                        }
                        else
                        {
                            motion = ECharaMotion.Charge;
                        }
                    }
                    else
                    {
                        motion = ECharaMotion.Unique;
                    }
                }
                else
                {
                    motion = ECharaMotion.Sad;
                }
            }
            else
            {
                motion = ECharaMotion.Happy;
            }
            CharaController ctl = null;
            // If the main model lacks the chosen motion, nothing plays and the character goes
            // straight back to Wait.
            if (this.controller[0].HasMotion(motion))
            {
                ctl = this.controller[0];
                ctl.LoadModelForMotion(motion);
                // Waits until the motion's model data has loaded before playing it.
                yield return new UnityEngine.WaitUntil(() => ctl.GetModelData(motion) != null);
            }
            if (ctl != null)
            {
                this.PlayAnim(motion);
                // One frame is skipped so IsMotionDone is checked against the newly started motion
                // rather than the previous one.
                yield return null;
                yield return new UnityEngine.WaitUntil(() => ctl.IsMotionDone());
                // After the motion the character holds for 2 to 3 seconds before returning to
                // Wait.
                yield return new UnityEngine.WaitForSeconds(2f + UnityEngine.Random.Range(0f, 1f));
            }
            this.SetState(PremiumCharacter.State.Wait);
            // Cleared so the next SetAction builds a fresh iterator instead of restarting a
            // finished one.
            this.coAction = null;
            yield break;
        }

        /// <summary>
        /// Node positions are captured once, so the stand does not follow the nodes if they move
        /// during the attack. The grow phase advances f by 4 per second (about 0.25 s) with a sine
        /// ease. At f = 0.5, sin(pi/4) ≈ 0.707 gives scale 0.4 + 0.6 × 0.707 ≈ 0.82. The stand
        /// stays enlarged until the main model leaves Atk, then shrinks linearly at 6 per second,
        /// about 0.17 s.
        /// </summary>
        private System.Collections.IEnumerator setStandAttack()
        {
            UnityEngine.Vector3 pos0 = this.stndNode.transform.position;
            UnityEngine.Vector3 pos1 = this.atckNode.transform.position;
            float f = 0f;
            while (f < 1f)
            {
                f += 4.0f * UnityEngine.Time.deltaTime;
                if (f > 1f)
                {
                    f = 1f;
                }
                this.stnd.transform.localScale = UnityEngine.Vector3.Lerp(this.sca[0], this.sca[1], UnityEngine.Mathf.Sin(f * 3.14159274f / 2f));
                this.stnd.transform.position = UnityEngine.Vector3.Lerp(pos0, pos1, UnityEngine.Mathf.Sin(f * 3.14159274f / 2f));
                yield return null;
            }
            yield return null;
            // Reads CurrentMotion of the main controller, not the stand's, to decide when the
            // attack is over.
            yield return new UnityEngine.WaitUntil(() => this.controller[0].CurrentMotion != ECharaMotion.Atk);
            while (f > 0f)
            {
                f -= 6.0f * UnityEngine.Time.deltaTime;
                if (f < 0f)
                {
                    f = 0f;
                }
                this.stnd.transform.localScale = UnityEngine.Vector3.Lerp(this.sca[0], this.sca[1], f);
                this.stnd.transform.position = UnityEngine.Vector3.Lerp(pos0, pos1, f);
                yield return null;
            }
            yield break;
        }

        /// <summary>
        /// Needs SetTalk(CharacterTalk) to have been called first, since the text, motion and
        /// window category come from talk.
        /// </summary>
        private void SetBalloon()
        {
            UnityEngine.GameObject gameObject = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(this.Room.balloonPrefab, this.Room.balloonRoot, false);
            this.balloon = gameObject.GetComponent<PremiumCharacterBalloon>();
            // BALLOON_OFFSET is added in world space to the character position. UpdateBalloon
            // repeats this to follow the character.
            this.balloon.transform.position = base.transform.position + this.balloon.BALLOON_OFFSET;
            this.balloon.transform.localScale = new UnityEngine.Vector3(this.balloon.BALLOON_SCALE, this.balloon.BALLOON_SCALE, 1f);
            this.balloon.SetText(this.talk.Text);
            this.PlayAnim(this.talk.Anim);
            HomeScene.PlaySound(SoundId.SE_1205_PremiumTalkWindow, false);
            int num = -1;
            // The extra window sound is played only for order ids below 2. A Window value other
            // than the listed ones leaves num at -1, so no extra sound plays.
            if (this.OrderId < 2)
            {
                if (this.talk.Window == "Neutral")
                {
                    num = 1210;
                }
                else if (this.talk.Window == "Positive" || this.talk.Window == "Ally")
                {
                    num = 1220;
                }
                else if (this.talk.Window == "Enemy" || this.talk.Window == "Negative")
                {
                    num = 1230;
                }
            }
            if (num >= 0)
            {
                HomeScene.PlaySound((SoundId)num, false);
            }
        }

        /// <summary>
        /// The balloon destroys itself after its closing animation, so the field is not cleared
        /// here. It reads as null once Unity has destroyed the object. The Wait motion is played
        /// even when there was no balloon.
        /// </summary>
        private void CloseBalloon()
        {
            if (this.balloon != null)
            {
                this.balloon.Close();
            }
            this.PlayAnim(ECharaMotion.Wait);
        }

        public void SetWait()
        {
            this.SetState(PremiumCharacter.State.Wait);
        }

        public void SetTalk()
        {
            this.SetState(PremiumCharacter.State.Talk);
        }

        public void SetTalkWait()
        {
            this.SetState(PremiumCharacter.State.TalkWait);
        }

        public void SetTalkClose()
        {
            this.SetState(PremiumCharacter.State.TalkClose);
        }

        public void SetTalkEnd()
        {
            this.SetState(PremiumCharacter.State.TalkEnd);
        }

        public void SetWalk()
        {
            this.SetState(PremiumCharacter.State.Walk);
            int num = UnityEngine.Random.Range(0, 4);
            if (num != this.pos_idx)
            {
                this.pos_idx = num;
                this.pos_b = this.pos_a;
                this.pos_a = this.trs[this.pos_idx].localPosition;
                if (this.pos_a.x != this.pos_b.x || this.pos_a.y != this.pos_b.y)
                {
                    this.intr = 1f;
                    if (this.pos_a.x < this.pos_b.x)
                    {
                        this.SetDir(PremiumCharacter.Dir.Right);
                    }
                    else if (this.pos_a.x > this.pos_b.x)
                    {
                        this.SetDir(PremiumCharacter.Dir.Left);
                    }
                }
                else
                {
                    this.SetWait();
                }
            }
            else
            {
                this.SetWait();
            }
        }

        /// <summary>
        /// Setting the current state again does nothing, so timers and balloon toggles are not
        /// reset by repeated calls.
        /// </summary>
        public void SetState(PremiumCharacter.State newState)
        {
            if (this.state == newState)
            {
                return;
            }
            this.state = newState;
            switch (this.state)
            {
                case PremiumCharacter.State.Start:
                    this.wait = 0.5f;
                    break;
                case PremiumCharacter.State.Talk:
                    // The talk delay is read per order id, so OrderId must be a valid index into
                    // the room's array.
                    this.wait = this.Room.charaTalkWait[this.OrderId];
                    break;
                case PremiumCharacter.State.TalkWait:
                    break;
                case PremiumCharacter.State.TalkClose:
                    if (this.balloon != null)
                    {
                        this.CloseBalloon();
                    }
                    // TalkEnd does not set a wait, so this 1–2 s value is what the TalkEnd
                    // countdown in Update consumes.
                    this.wait = UnityEngine.Random.Range(1f, 2f);
                    break;
                case PremiumCharacter.State.TalkEnd:
                    break;
                case PremiumCharacter.State.Wait:
                    this.PlayAnim(ECharaMotion.Wait);
                    // Entering Wait toggles the balloon: an open one is closed, otherwise one
                    // opens with 50% chance. Timer re-rolls inside Update bypass this.
                    this.wait = UnityEngine.Random.Range(4f, 6f);
                    if (this.balloon != null)
                    {
                        this.CloseBalloon();
                    }
                    else if (UnityEngine.Random.Range(0, 100) < 50)
                    {
                        this.SetBalloon();
                    }
                    break;
                case PremiumCharacter.State.Walk:
                    // CloseBalloon plays Wait, so Walk must be played after it to take effect.
                    this.CloseBalloon();
                    this.PlayAnim(ECharaMotion.Walk);
                    break;
                case PremiumCharacter.State.Action:
                    this.CloseBalloon();
                    break;
            }
        }

        /// <summary>
        /// 状態
        /// </summary>
        public enum State
        {
            None,

            /// <summary>
            /// 開始
            /// </summary>
            Start,

            /// <summary>
            /// 台詞
            /// </summary>
            Talk,

            /// <summary>
            /// 台詞待機
            /// </summary>
            TalkWait,

            /// <summary>
            /// 台詞終了
            /// </summary>
            TalkClose,

            /// <summary>
            /// 台詞終了
            /// </summary>
            TalkEnd,

            /// <summary>
            /// 待機
            /// </summary>
            Wait,

            /// <summary>
            /// 歩行
            /// </summary>
            Walk,

            /// <summary>
            /// 特殊行動
            /// </summary>
            Action,
        }

        /// <summary>
        /// 方向
        /// </summary>
        public enum Dir
        {
            Right,
            Left,
        }

        #endregion 状態遷移

        /// <summary>
        /// Nothing runs when autoact is off; the owner then drives states through the public
        /// setters.
        /// </summary>
        protected virtual void Update()
        {
            if (this.autoact)
            {
                if (this.IsStart || this.IsWait || this.IsWalk)
                {
                    if (this.stnd != null)
                    {
                        // Moves the stand 30% of the remaining gap each frame, so a gap of 1.0
                        // becomes 0.7, then 0.49. The speed depends on frame rate. It does not run
                        // during talk or action states.
                        this.stnd.transform.position = this.stnd.transform.position + (this.stndNode.transform.position - this.stnd.transform.position) * 0.3f;
                        this.stnd.transform.localRotation = base.transform.localRotation;
                    }
                }
                switch (this.state)
                {
                    case PremiumCharacter.State.Start:
                        if (this.Room.IsReady)
                        {
                            this.wait -= UnityEngine.Time.deltaTime;
                            if (this.wait <= 0f)
                            {
                                this.wait = 0f;
                                this.SetTalk();
                            }
                        }
                        break;
                    case PremiumCharacter.State.Talk:
                        this.wait -= UnityEngine.Time.deltaTime;
                        if (this.wait <= 0f)
                        {
                            // The first expiry opens the balloon and re-arms a 0.5 s wait; the
                            // next expiry, with a balloon present, moves to TalkWait.
                            if (this.balloon == null)
                            {
                                this.wait = 0.5f;
                                this.SetBalloon();
                            }
                            else
                            {
                                this.SetTalkWait();
                            }
                        }
                        break;
                    // TalkWait and TalkClose wait for external calls to SetTalkClose and
                    // SetTalkEnd.
                    case PremiumCharacter.State.TalkWait:
                        break;
                    case PremiumCharacter.State.TalkClose:
                        break;
                    case PremiumCharacter.State.TalkEnd:
                        // The countdown starts only after the balloon object has been destroyed
                        // and while the room is not in mansion-exp mode.
                        if (this.balloon == null && !this.Room.IsMansionExp)
                        {
                            this.wait -= UnityEngine.Time.deltaTime;
                            if (this.wait <= 0f)
                            {
                                this.wait = 0f;
                                if (UnityEngine.Random.Range(0, 100) < 50)
                                {
                                    this.SetWait();
                                }
                                else
                                {
                                    this.SetWalk();
                                }
                            }
                        }
                        break;
                    case PremiumCharacter.State.Wait:
                        this.wait -= UnityEngine.Time.deltaTime;
                        if (this.wait <= 0f)
                        {
                            this.wait = 0f;
                            // The integer range is 0 to 99: 0 starts an action (1%), 1 to 10 start
                            // a walk (10%), and the rest re-roll a 4–6 s wait (89%).
                            int num = UnityEngine.Random.Range(0, 100);
                            if (num == 0)
                            {
                                this.SetAction();
                            }
                            else if (num <= 10)
                            {
                                this.SetWalk();
                            }
                            else
                            {
                                this.wait = UnityEngine.Random.Range(4f, 6f);
                            }
                        }
                        break;
                    case PremiumCharacter.State.Walk:
                        this.walk();
                        break;
                    case PremiumCharacter.State.Action:
                        break;
                }
            }
        }

        /// <summary>
        /// Keeps the balloon over the character and sets its sibling index under the balloon root,
        /// which sets its draw order among the other UI children.
        /// </summary>
        public void UpdateBalloon(int idx)
        {
            if (this.balloon != null)
            {
                this.balloon.transform.position = base.transform.position + this.balloon.BALLOON_OFFSET;
                this.balloon.transform.SetSiblingIndex(idx);
            }
        }

        /// <summary>
        /// Only stores the line used by the next SetBalloon; unlike SetTalk() it does not change
        /// state.
        /// </summary>
        public void SetTalk(CharacterTalk talk)
        {
            this.talk = talk;
        }
    }
}

namespace UI.Home
{
    /// <summary>
    /// Speech balloon placed and filled by PremiumCharacter. The two public tuning fields are read
    /// by that class when positioning and scaling the balloon.
    /// </summary>
    public class PremiumCharacterBalloon : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// アニメーション用Animatorコンポーネント
        /// </summary>
        [UnityEngine.Space(10f)]
        public UnityEngine.Animator anim;

        /// <summary>
        /// テキストUI
        /// </summary>
        public TMPro.TextMeshProUGUI text;

        /// <summary>
        /// フキダシオフセット
        /// </summary>
        [UnityEngine.Header("フキダシオフセット")]
        public UnityEngine.Vector3 BALLOON_OFFSET = new UnityEngine.Vector3(0f, 1.3f, -0.02f);

        /// <summary>
        /// フキダシスケール
        /// </summary>
        [UnityEngine.Header("フキダシスケール")]
        public float BALLOON_SCALE = 1.5f;

        /// <summary>
        /// Kept so OnDisable/OnEnable can stop and resume the same closing sequence. It is never
        /// cleared, and a second Close replaces it with a new iterator.
        /// </summary>
        private System.Collections.IEnumerator coClose;

        public bool IsClosing { get; private set; }

        private void Start()
        {
        }

        /// <summary>
        /// 開く
        /// </summary>
        public void Open()
        {
            base.StartCoroutine(open());
        }


        private System.Collections.IEnumerator open()
        {
            this.anim.Play("IN");
            this.anim.speed = 1f;
            yield break;
        }

        /// <summary>
        /// 閉じる
        /// </summary>
        public void Close()
        {
            this.coClose = close();
            base.StartCoroutine(this.coClose);
        }

        /// <summary>
        /// IsClosing is set before the OUT animation starts and stays true until the object is
        /// destroyed.
        /// </summary>
        private System.Collections.IEnumerator close()
        {
            this.IsClosing = true;
            this.anim.Play("OUT");
            this.anim.speed = 1f;
            // One frame is skipped so the animator state info reflects the OUT state rather than
            // the previous one.
            yield return null;
            // normalizedTime reaches 1 at the end of the clip's first play on layer 0; only then
            // is the object destroyed.
            yield return new UnityEngine.WaitUntil(() => this.anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f);
            UnityEngine.Object.Destroy(base.gameObject);
            yield break;
        }

        /// <summary>
        /// Restarts the stored close sequence if the balloon was disabled while closing, so it
        /// still destroys itself.
        /// </summary>
        private void OnEnable()
        {
            if (this.coClose != null)
            {
                base.StartCoroutine(this.coClose);
            }
        }

        private void OnDisable()
        {
            if (this.coClose != null)
            {
                base.StopCoroutine(this.coClose);
            }
        }

        /// <summary>
        /// テキスト設定
        /// </summary>
        /// <param name="str"></param>
        public void SetText(string str)
        {
            this.text.text = str;
        }
    }
}
