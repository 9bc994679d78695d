/*
 * Drives one character in a mansion room: it walks the character between two anchor points, plays
 * its motions through a CharaController, and keeps an optional second model, the stand, following
 * a child node. Setup must be called to store the room, id, anchors and child nodes, while Start
 * fills controller[0] from this object, and the setup coroutine waits for that before placing the
 * character. State changes go through SetState, which plays the matching motion via PlayAnim;
 * PlayAnim also drives controller[1] and starts the stand's attack animation. Each frame Update
 * eases the stand toward its node and runs walk, and SetAction plays a random action motion as a
 * resumable coroutine.
 */
using System.Collections;
using UnityEngine;

namespace Mansion3d
{
    public class Character : MonoBehaviour
    {
        public enum Type
        {
            Owner,
            Guest
        }
        public enum State
        {
            Wait,
            Walk,
            Action
        }
        public enum Dir
        {
            Right,
            Left
        }

        /// <summary>
        /// Slot 0 is this object's controller, filled in Start; slot 1 is the stand's controller,
        /// filled only by SetStand and otherwise null, which is why most uses of slot 1 check for
        /// null.
        /// </summary>
        CharaController[] controller;

        MansionRoom room;

        State state;

        Dir dir;

        /// <summary>
        /// Index 0 is the stand's resting scale and index 1 the scale it grows to in
        /// setStandAttack.
        /// </summary>
        Vector3[] sca = new Vector3[2] { new Vector3(0.4f, 0.4f, 1f), new Vector3(1f, 1f, 1f) };
        /// <summary>
        /// Local positions of stndNode (index 0) and atckNode (index 1); SetDir rewrites their z to
        /// plus or minus ofz and SetStand adds the stand's MansionOffset to them.
        /// </summary>
        Vector3[] ofs = new Vector3[2] { new Vector3(0.5f, 0f, -0.01f), new Vector3(0.5f, 0f, -0.01f) };
        const float ofz = 0.01f;

        //! 開始点
        public Vector3 posa;

        //! 終点
        public Vector3 posb;

        /// <summary>
        /// Walk progress from posa (0) to posb (1); walk adds or subtracts Time.deltaTime, so one
        /// full crossing takes about one second.
        /// </summary>
        float intr = 0;

        GameObject stndNode;
        GameObject atckNode;
        GameObject stnd;

        /// <summary>
        /// Kept so OnDisable can stop the action and OnEnable can resume the same iterator;
        /// setAction sets it back to null when it finishes.
        /// </summary>
        IEnumerator coAction;

        //! 再生中のモーション
        ECharaMotion currentMotion;

        //! このコンポーネントに格納されている CharaController の取得
        public CharaController getController()
        {
            return GetComponent<CharaController>();
        }

        //! メインキャラクターのコントローラー
        public CharaController MainController
        {
            get { return controller[0]; }
        }

        //! 待機モーション再生中か
        public bool IsWait
        {
            get { return state == State.Wait; }
        }

        //! 右方向を向いているか
        public bool IsRight
        {
            get { return dir == Dir.Right; }
        }

        //! 左方向を向いているか
        public bool IsLeft
        {
            get { return dir == Dir.Left; }
        }

        //! 横移動モーション中か
        public bool IsWalk
        {
            get { return state == State.Walk; }
        }

        //! アクションモーション中か
        public bool IsAction
        {
            get { return state == State.Action; }
        }

        public bool HasWaitAnim { get; private set; }

        public bool HasWalkAnim { get; private set; }

        //! キャラクターのユニットID
        public ulong Id { get; set; }

        //! キャラのタイプ(オーナー・ゲスト)
        public Type type { get; set; }

        //! スタンド表示をするか
        public bool HasStand { get; set; }

        protected virtual void Awake() { }

        protected virtual void Start()
        {
            // 使用しているコンポーネント数に応じて配列の容量を指定
            controller = new CharaController[2];

            //コントローラーの取得
            controller[0] = GetComponent<CharaController>();

            var moti = ECharaMotion.Wait;

            currentMotion = ECharaMotion.Wait;

            // Starting at a random normalized time in [0,1) puts this character's wait loop out of
            // step with other characters.
            controller[0].PlayMotion(moti, UnityEngine.Random.Range(0, 1f));

            // Shadow casting and receiving are switched off on every skinned mesh found under this
            // object at Start.
            var renderers = GetComponentsInChildren<SkinnedMeshRenderer>();
            for (int i = 0; i < renderers.Length; ++i)
            {
                renderers[i].receiveShadows = false;
                renderers[i].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
        }

        //! 初期設定
        public void Setup(MansionRoom room, ulong unit_id, bool isOwner, Transform[] trs)
        {
            this.room = room;

            this.Id = unit_id;

            // trs must hold at least two transforms; the first two positions become the walk's
            // start and end points.
            posa = trs[0].position;
            posb = trs[1].position;

            // These child nodes mark where the stand rests and where it moves during an attack;
            // SetDir positions them, so they must exist before it is called below.
            stndNode = new GameObject("stnd");
            stndNode.transform.SetParent(transform);

            atckNode = new GameObject("atck");
            atckNode.transform.SetParent(transform);

            if (isOwner)
            {
                type = Type.Owner;
                SetDir(Dir.Right);
            }
            else
            {
                type = Type.Guest;
                SetDir(Dir.Left);
            }
            // On a fresh component state already holds Wait, its default value, so SetState
            // returns early here and plays nothing; the wait motion comes from Start.
            SetState(State.Wait);

            // Placement is deferred because controller is only created in Start, which may not
            // have run when Setup is called.
            StartCoroutine(setup());
        }

        IEnumerator setup()
        {
            // コントローラ取得待ち
            yield return new WaitUntil(() => controller != null && controller[0] != null);

            // オーナーもゲストも動くので最初の立ち位置を決める
            transform.position = (type == Type.Owner ? posa : posb) + controller[0].Info.MansionOffset;
        }

        /// <summary>
        /// Puts the character back at its start point, facing its default way and waiting; unlike
        /// setup it reads controller[0] at once, so Start must already have run.
        /// </summary>
        public void Reset()
        {
            // オーナーもゲストも動くので最初の立ち位置を決める
            transform.position = (type == Type.Owner ? posa : posb) + controller[0].Info.MansionOffset;

            if (type == Type.Owner)
            {
                SetDir(Dir.Right);
            }
            else
            {
                SetDir(Dir.Left);
            }
            SetState(State.Wait);

            // Walk progress restarts at posa's end even for a guest placed at posb.
            intr = 0;

            if(stnd != null)
            {
                stnd.transform.localRotation = transform.localRotation;
            }
        }

        /// <summary>
        /// Does nothing while either model plays Atk, leaving the stand to setStandAttack.
        /// </summary>
        protected virtual void Update()
        {
            //攻撃中は実行しない
            if ((controller[0] != null && controller[0].CurrentMotion == ECharaMotion.Atk) ||
                (controller[1] != null && controller[1].CurrentMotion == ECharaMotion.Atk))
            {
                return;
            }

            if (IsWait || IsWalk)
            {
                if (stnd != null)
                {
                    // 移動していいるときだけリアルタイムで位置を合わせてあげる
                    stnd.transform.position += (stndNode.transform.position - stnd.transform.position) * 0.3f;
                    stnd.transform.localRotation = transform.localRotation;
                }
            }

            if (IsWalk)
            {
                walk();
            }
        }

        /// <summary>
        /// When showing, the stand is first made visible and then set to its current motion's
        /// ShowsStand flag, and both models replay currentMotion.
        /// </summary>
        public void Activate(bool active)
        {
            controller[0].SetVisible(active);
            if (active) controller[0].PlayMotion(currentMotion);

            if (controller[1] != null)
            {
                controller[1].SetVisible(active);

                if (active) {
                    controller[1].SetVisible(controller[1].GetMotionData(currentMotion).ShowsStand);
                    controller[1].PlayMotion(currentMotion);
                }
            }
        }

        public bool IsActive()
        {
            return gameObject.activeSelf;
        }

        //! 立ち絵表示をつける
        public void SetStand(GameObject src)
        {
            // The stand is created as a sibling under this object's parent, so it does not follow
            // this transform by itself and Update moves it.
            stnd = Instantiate(src, transform.parent, false);
            stnd.transform.localScale = sca[0];
            stnd.transform.position = stndNode.transform.position;
            stnd.transform.localRotation = transform.localRotation;

            var chc = stnd.GetComponent<CharaController>(); controller[1] = chc;
            controller[1].SetVisible(controller[0].IsVisible);

            if (controller[1] != null)
            {
                controller[1].SetVisible(controller[1].GetMotionData(ECharaMotion.Wait).ShowsStand);
                controller[1].PlayMotion(ECharaMotion.Wait, UnityEngine.Random.Range(0f, 1f));
            }

            // オフセット読み込んで、立ち絵の表示位置設定
            ofs[0] += controller[1].Info.MansionOffset;
            ofs[1] += controller[1].Info.MansionOffset;

            stndNode.transform.localPosition = ofs[0];
            atckNode.transform.localPosition = ofs[1];

            stnd.transform.position = stndNode.transform.position;
        }

        /// <summary>
        /// Records the motion so Activate can replay it; the stand is shown only if the main model
        /// is visible and the motion's data sets ShowsStand.
        /// </summary>
        public void PlayAnim(ECharaMotion motion)
        {
            currentMotion = motion;
            if (controller[0] != null) controller[0].PlayMotion(motion);

            if (controller[1] != null)
            {
                if (controller[0].IsVisible)
                {
                    controller[1].SetVisible(controller[1].GetMotionData(motion).ShowsStand);
                }

                if(controller[1].IsVisible)
                {
                    controller[1].PlayMotion(motion);
                }

                // An attack starts the stand's grow-and-move animation, and Update stays idle
                // until the main model leaves Atk.
                if(motion == ECharaMotion.Atk)
                {
                    StartCoroutine(setStandAttack());
                }
            }
        }

        //! ステートを変更
        public void SetState(State newState)
        {
            // Re-entering the current state is ignored, so a running motion is not restarted; the
            // Action case plays nothing because setAction chooses the motion itself.
            if (state == newState) return;

            state = newState;

            switch (state)
            {
                case State.Wait:
                    PlayAnim(ECharaMotion.Wait);
                    break;
                case State.Walk:
                    PlayAnim(ECharaMotion.Walk);
                    break;
                case State.Action:
                    break;

            }
        }

        /// <summary>
        /// With no guest in the room, 0.5 is also passed to room.SetWait.
        /// </summary>
        public void SetWait()
        {
            SetState(State.Wait);
            if (room != null)
            {
                if (!room.HasGuest)
                {
                    room.SetWait(0.5f);
                }
            }
        }

        //! 移動アニメのセットアップ
        public void SetWalk()
        {
            // With a guest present the character does not walk: it stays waiting and is snapped to
            // posa.
            if (room != null)
            {
                if (room.HasGuest)
                {
                    SetState(State.Wait);
                    transform.position = posa + controller[0].Info.MansionOffset;
                    return;
                }
            }
            SetState(State.Walk);
        }

        //! オーナーが移動する
        void walk()
        {
            if (dir == Dir.Right)
            {
                if (room != null)
                {
                    // With a guest, progress does not advance; it is only reset to 0 if it exceeds
                    // 1, and the position is still applied below.
                    if (room.HasGuest)
                    {
                        if (intr > 1f)
                        {
                            intr = 0;
                        }
                    }
                    else
                    {
                        if (intr < 1f)
                        {
                            intr += Time.deltaTime;

                            if (intr >= 1f)
                            {
                                intr = 1f;

                                // 向きを回転させる
                                SetDir(Dir.Left);

                                SetWait();
                            }
                        }
                    }
                }
                // With no room intr never changes, so the character holds its current point on the
                // line.
                transform.position = Vector3.Lerp(posa, posb, intr) + controller[0].Info.MansionOffset;
            }
            else if (dir == Dir.Left)
            {
                if (room != null)
                {
                    if (room.HasGuest)
                    {
                        if (intr > 1f)
                        {
                            intr = 0;
                        }
                    }
                    else
                    {
                        if (intr > 0)
                        {
                            intr -= Time.deltaTime;

                            if (intr <= 0f)
                            {
                                intr = 0;

                                // 向きを回転させる
                                SetDir(Dir.Right);
                                SetWait();
                            }
                        }
                    }
                }
                transform.position = Vector3.Lerp(posa, posb, intr) + controller[0].Info.MansionOffset;
            }
        }

        //! 向きをセット
        void SetDir(Dir dir)
        {
            this.dir = dir;
            var rot = 0f;
            if (dir == Dir.Right)
            {
                rot = 0;
                ofs[0].z = -ofz;
                ofs[1].z = -ofz;
            }
            else
            {
                rot = 180;
                ofs[0].z = ofz;
                ofs[1].z = ofz;
            }
            transform.localRotation = Quaternion.AngleAxis(rot, Vector3.up);
            stndNode.transform.localPosition = ofs[0];
            atckNode.transform.localPosition = ofs[1];
        }

        //! アクティブ化
        void OnEnable()
        {
            // Starting the stored iterator again continues it from where OnDisable stopped it,
            // rather than beginning a new action.
            if (coAction != null)
            {
                StartCoroutine(coAction);
            }
        }

        //! 非アクティブ化
        void OnDisable()
        {
            if (coAction != null)
            {
                StopCoroutine(coAction);
            }
        }

        /// <summary>
        /// The stand is a sibling, not a child, so it has to be destroyed explicitly along with
        /// this character.
        /// </summary>
        private void OnDestroy()
        {
            StopAllCoroutines();

            if(stnd != null)
            {
                Destroy(stnd);
            }
        }

        //! アクションモーション
        public void SetAction()
        {
            // A pending iterator is reused rather than replaced by a new one.
            if (coAction == null)
            {
                coAction = setAction();
            }
            StartCoroutine(coAction);
        }

        IEnumerator setAction()
        {
            // アクション中へ移行
            state = State.Action;

            // モーションタイプ指定
            ECharaMotion motion;
            // The integer Range excludes 5, so idx is 0 to 4 and one of the five motions is always
            // picked.
            int idx = UnityEngine.Random.Range(0, 5);
            switch (idx)
            {
                case 0: motion = ECharaMotion.Happy; break;
                case 1: motion = ECharaMotion.Sad; break;
                case 2: motion = ECharaMotion.Unique; break;
                case 3: motion = ECharaMotion.Charge; break;
                case 4: motion = ECharaMotion.Win; break;

                // 無し
                default: yield break;
            }

            // モデルデータ読み込み
            CharaController ctl = null;
            // If the main model lacks the motion, ctl stays null and the action ends at once in
            // Wait.
            if (controller[0].HasMotion(motion))
            {
                ctl = controller[0];
                ctl.LoadModelForMotion(motion);

                // Holds until the model data for this motion has finished loading.
                yield return new WaitUntil(() => ctl.GetModelData(motion) != null);
            }

            // 演出開始
            if (ctl != null)
            {
                // 再生開始
                PlayAnim(motion);

                // Skips a frame so IsMotionDone is not polled in the same frame PlayAnim started
                // the motion.
                yield return null;

                // モーション終了待ち
                yield return new WaitUntil(() => ctl.IsMotionDone());

                // ちょっと待って
                yield return new WaitForSeconds(2f + UnityEngine.Random.Range(0f, 1f));
            }

            // 待機状態へ移行
            SetState(State.Wait);
            // Clearing the field lets the next SetAction build a fresh iterator with a new random
            // motion.
            coAction = null;
        }

        /// <summary>
        /// Grows the stand from sca[0] to sca[1] and moves it from stndNode to atckNode over about
        /// 0.25 s with a sine ease-out, then, once the main model leaves Atk, returns it linearly
        /// over about 0.17 s; the two positions are read once at the start. Its local intr is
        /// separate from the walk progress field.
        /// </summary>
        IEnumerator setStandAttack()
        {
            var st = stndNode.transform.position;
            var at = atckNode.transform.position;

            float intr = 0f;

            while (intr < 1f)
            {
                intr += 4f * Time.deltaTime;

                if (intr > 1f) intr = 1f;

                stnd.transform.localScale = Vector3.Lerp(sca[0], sca[1], Mathf.Sin(intr * Mathf.PI / 2f));
                stnd.transform.position = Vector3.Lerp(st, at, Mathf.Sin(intr * Mathf.PI / 2f));

                yield return null;
            }

            yield return null;

            yield return new WaitUntil(() => controller[0].CurrentMotion != ECharaMotion.Atk);

            while (intr > 0f)
            {
                intr -= 6f * Time.deltaTime;

                if (intr < 0f) intr = 0f;

                stnd.transform.localScale = Vector3.Lerp(sca[0], sca[1], intr);
                stnd.transform.position = Vector3.Lerp(st, at, intr);

                yield return null;
            }
        }
    }
}
