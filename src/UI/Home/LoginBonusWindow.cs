/*
 * Shows a login bonus window with reward icons, a title, a date range, an optional banner
 * background and two randomly chosen player characters. Start connects the buttons, hides every
 * icon layout, pauses the mansion and sets IsReady, and OnDestroy resumes the mansion. The Open
 * coroutine waits for IsReady, then builds the contents while the IN animation is frozen. It then
 * plays the intro, plays the receive animation when the state asks for it, and waits for a touch
 * before asking HomeScene to close. Close removes the character shadows, plays OUT and destroys
 * the window.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Home
{
    /// <summary>
    /// ログインボーナスウィンドウ.
    /// </summary>
    public class LoginBonusWindow : MonoBehaviour
    {
        //==============================
        // Public - Member (Inspector)
        //==============================

        /// <summary>アイテム表示ルート.</summary>
        public Transform[] iconRoot7;

        /// <summary>アイテム表示ルート.</summary>
        public Transform[] iconRoot1;

        /// <summary>アイテム表示ルート.</summary>
        public Transform[] iconRoot4;

        /// <summary>アイテム表示ルート.</summary>
        public Transform[] iconRoot12;

        /// <summary>アイコン表示用プレハブ.</summary>
        public GameObject iconObj;

        /// <summary>モデル表示ルート.</summary>
        public Transform[] modelRoot;

        /// <summary>タップボタン配列.</summary>
        public Button[] buttons;

        /// <summary>アニメーター.</summary>
        public Animator anim;

        /// <summary>タイトルテキスト.</summary>
        public TMPro.TextMeshProUGUI titleText;

        /// <summary>日付範囲表示テキスト.</summary>
        public TMPro.TextMeshProUGUI dateRange;

        /// <summary>バナー背景.</summary>
        public Image bgImage;
        
        //==============================
        // Public - Member
        //==============================

        /// <summary>True if ready.</summary>
        public bool IsReady { get; private set; }

        //==============================
        // Private - Member
        //==============================

        /// <summary>Icons.</summary>
        LoginBonusIcon[] icons;
        /// <summary>Controller.</summary>
        CharaController[] controller;
        /// <summary>Shadow character.</summary>
        UIShadowCharacter[] shadowCharacter;
        /// <summary>Bonus.</summary>
        LoginBonusInfo bonus;

        //==============================
        // MonoBehaviour
        //==============================

        /// <summary>Start.</summary>
        void Start()
        {
            // Each button routes to onClicked with its own index; the local copy id gives each
            // lambda its own value, since the for loop variable is shared by all iterations.
            for (int i = 0; i < buttons.Length; ++i)
            {
                int id = i;
                buttons[i].onClick.AddListener(() => onClicked(id));
            }
            // The container of every layout starts hidden, and Open re-enables only the one it
            // picks; a layout with no roots is skipped.
            var roots = new Transform[][] { iconRoot7, iconRoot1, iconRoot4, iconRoot12 };
            for (int i = 0; i < roots.Length; ++i)
            {
                if (roots[i].Length > 0)
                {
                    roots[i][0].parent.gameObject.SetActive(false);
                }
            }

            // Stays paused for the window's whole lifetime, until OnDestroy resumes it.
            AppClient.Instance.PauseMansion();

            // Open waits on this flag, so it can be started before Start has run.
            IsReady = true;
        }

        /// <summary>This function is called when the MonoBehaviour will be destroyed.</summary>
        void OnDestroy()
        {
            AppClient.Instance.ResumeMansion();
        }

        //==============================
        // Public - Method
        //==============================

        /// <summary>
        /// Open the specified login_bonus_id.
        /// </summary>
        /// <param name="login_bonus_id">Login bonus identifier.</param>
        public IEnumerator Open(int login_bonus_id)
        {
            // The IN state is entered but frozen at speed 0 while the contents load; it resumes
            // when speed returns to 1 below.
            anim.Play("IN");
            anim.speed = 0f;

            yield return new WaitUntil(() => IsReady);
            
            // The layout follows the reward count: 0 or 1 use iconRoot1, 2–4 iconRoot4, 5–7
            // iconRoot7 and 8 or more iconRoot12, so 5 rewards use iconRoot7. setupIcons puts
            // reward i under root i, so the chosen layout needs at least that many roots.
            bonus = setupBonus(login_bonus_id);
            var len = bonus.rewards.Length;
            Transform[] iconRoot;
            if (len <= 1)
            {
                iconRoot = iconRoot1;
            }
            else if (len <= 4)
            {
                iconRoot = iconRoot4;
            }
            else if (len <= 7)
            {
                iconRoot = iconRoot7;
            }
            else
            {
                iconRoot = iconRoot12;
            }

            // Shows the container of the chosen layout, which Start hid.
            iconRoot[0].parent.gameObject.SetActive(true);

            //背景セットアップ
            yield return setupBG(login_bonus_id);
            
            //アイコンのセットアップ
            icons = setupIcons(bonus, iconRoot);
            
            //モデルのセットアップ
            if (modelRoot.Length > 0)
            {
                yield return setupModels();
            }
            HomeScene.PlaySound(SoundId.SE_0050_Open);
            anim.speed = 1f;
            // Yields one frame after resuming the animator, before the IN state's normalizedTime
            // is first polled.
            yield return null;
            
            //in終了待ち
            yield return new WaitUntil(()=> anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f);

            // setupModels placed both models 10000 units back on z; adding the 10000 back here
            // makes them appear only once the intro has finished.
            if (controller != null)
            {
                for (int i = 0; i < 2; ++i)
                {
                    GameObject obj = controller[i].gameObject;
                    Vector3 pos = obj.transform.localPosition;
                    pos.z += 10000f;
                    obj.transform.localPosition = pos;
                }
            }

            //ボーナス受け取りアニメーション
            if (bonus.state != null && bonus.state.pop_up_flag)
            {
                // The flag is cleared before the animation plays, so this state object shows it
                // only once. login_cnt is 1-based: a count of 3 animates icons[2].
                bonus.state.pop_up_flag = false;
                yield return icons[bonus.state.login_cnt - 1].Get();
            }

            if (controller != null)
            {
                controller[0].PlayMotion(ECharaMotion.Happy);
                controller[1].PlayMotion(ECharaMotion.Happy);
            }

            //画面タップ待ち
            bool done = false;
            // Polls every frame and ends the wait on the first touch whose phase is Ended; buttons
            // can close the window independently through onClicked.
            while (!done)
            {
                for (int i = 0; i < Input.touchCount; ++i)
                {
                    if (Input.touches[i].phase == TouchPhase.Ended)
                    {
                        done = true;
                        break;
                    }
                }
                yield return null;
            }

            // Takes the same close path as button 0.
            onClicked(0);
        }

        //==============================
        // Private - Method
        //==============================

        /// <summary>
        /// ログインボーナスの情報取得とテキストの設定.
        /// </summary>
        /// <returns></returns>
        /// <param name="login_bonus_id">Login bonus identifier.</param>
        private LoginBonusInfo setupBonus(int login_bonus_id)
        {
            // Both lookups use the same id; the rewards stay null when no table is found.
            var table = WebApiManager.GetLoginBonusTable(login_bonus_id);
            var state = WebApiManager.GetLoginBonusState(login_bonus_id);

            var info = new LoginBonusInfo();
            info.rewards = table != null ? table.reward : null;
            info.state = state;
            
            if (titleText != null)
            {
                titleText.text = table.login_bonus_name;
            }
            if (dateRange != null)
            {
                // The start and end dates are parsed, formatted with the common
                // "LoginBonusDateFormat" text, and passed as the first and second arguments of the
                // "LoginBonusDateRange" template.
                var op = System.DateTime.Parse(table.op_date);
                var ed = System.DateTime.Parse(table.ed_date);
                var fmt = ResourceManager.TextDatabase.GetCommonText("LoginBonusDateFormat");
                dateRange.text = string.Format(
                    ResourceManager.TextDatabase.GetCommonText("LoginBonusDateRange"),
                    op.ToString(fmt),
                    ed.ToString(fmt));
            }

            return info;
        }
        
        /// <summary>
        /// アイコンの設定.
        /// </summary>
        /// <returns></returns>
        /// <param name="bonus">Bonus.</param>
        /// <param name="iconRoot">Icon root.</param>
        private LoginBonusIcon[] setupIcons(LoginBonusInfo bonus, Transform[] iconRoot)
        {
            // Removes any children left under every root of the layout; Destroy takes effect at
            // the end of the frame.
            for (int i = 0; i < iconRoot.Length; ++i)
            {
                for (int j = 0; j < iconRoot[i].childCount; ++j)
                {
                    Destroy(iconRoot[i].GetChild(j).gameObject);
                }
            }
            if (bonus.rewards != null)
            {
                int num = bonus.rewards.Length;
                LoginBonusIcon[] tmpIcons = new LoginBonusIcon[num];
                for (int i = 0; i < num; ++i)
                {
                    // The icon is parented to root i with its local transform kept, since
                    // worldPositionStays is false.
                    var obj = GameObject.Instantiate(iconObj, iconRoot[i], false);
                    tmpIcons[i] = obj.GetComponent<LoginBonusIcon>();
                    if (tmpIcons[i] != null)
                    {
                        tmpIcons[i].Setup(this, bonus, i);
                    }
                }
                // An entry stays null where the prefab has no LoginBonusIcon, and Setup is skipped
                // for it.
                return tmpIcons;
            }
            return null;
        }

        /// <summary>
        /// ウィンドウを閉じる.
        /// </summary>
        /// <returns></returns>
        public IEnumerator Close()
        {
            // A non-null controller means setupModels ran, so both shadow objects are removed
            // before OUT plays.
            if (controller != null)
            {
                for (int i = 0; i < 2; ++i)
                {
                    Destroy(shadowCharacter[i].gameObject);
                }
            }
            HomeScene.PlaySound(SoundId.SE_0060_Close);
            anim.Play("OUT");
            // Yields before each check, so the state is read after Play has taken effect.
            // Destroying the window afterwards triggers OnDestroy, which resumes the mansion.
            while (true)
            {
                yield return null;
                var state = anim.GetCurrentAnimatorStateInfo(0);
                if (state.normalizedTime >= 1f)
                {
                    break;
                }
            }
            Destroy(gameObject);
        }

        /// <summary>
        /// 背景を設定
        /// </summary>
        /// <returns></returns>
        /// <param name="login_bonus_id">Login bonus identifier.</param>
        private IEnumerator setupBG(int login_bonus_id)
        {
            if (bgImage != null)
            {
                var bonusTable = WebApiManager.GetLoginBonusTable(login_bonus_id);
                // An id of 0 or less keeps the image's current sprite. The name is zero-padded to
                // three digits, so id 7 loads "ui_bg_specialbonus_007".
                var id = bonusTable.banner_name_id;
                if (id > 0)
                {
                    var name = "ui_bg_specialbonus_" + bonusTable.banner_name_id.ToString("000");
                    ResourceWrapper res = ResourceManager.LoadAssetAsync<Sprite>(name);
                    yield return new WaitUntil(() => res.IsDone);

                    // アイコンの背景を設定
                    bgImage.sprite = res.GetAsset<Sprite>();
                }
            }
        }
        
        /// <summary>
        /// モデルのセットアップ.
        /// </summary>
        /// <returns></returns>
        private IEnumerator setupModels()
        {
            // Only the first model root is turned 180 degrees around Y.
            modelRoot[0].transform.rotation = Quaternion.AngleAxis(180f, Vector3.up);
            controller = new CharaController[2];
            shadowCharacter = new UIShadowCharacter[2];
            ulong[] units = AppClient.GetPlayerUnitAll();
            // The horizontal shadow offset scales with the virtual-to-base height ratio; a ratio
            // of 1.5 gives sx = 30.
            float sx = 20f * (Engine.ScreenManager.VirtualGameHeight / Engine.ScreenManager.BaseGameHeight);
            float sy = -5f;
            float sz = -10f;
            ulong unit_id = 0;
            for (int i = 0; i < 2; ++i)
            {
                // Makes up to 99 random draws for a unit that differs from the previous pick.
                // unit_id starts at 0, so the first pick only has to be nonzero. If every draw
                // matches, the previous unit is kept and both characters can be the same.
                for (int j = 1; j < 100; ++j)
                {
                    int a = UnityEngine.Random.Range(0, units.Length);
                    if (unit_id != units[a])
                    {
                        unit_id = units[a];
                        break;
                    }
                }
                // sd mirrors the shadow: with sx = 20, model 0 gets an offset of (-20, -5, 10) and
                // model 1 gets (20, -5, -10).
                float sd = i == 0 ? 1f : -1f;
                string modelName = ResourceManager.CharacterDatabase.GetCharaModelName(unit_id);
                ResourceWrapper res = ResourceManager.LoadAssetAsync<GameObject>(modelName);
                yield return new WaitUntil(() => res.IsDone);
                GameObject src = res.GetAsset<GameObject>();
                GameObject obj = GameObject.Instantiate(src, modelRoot[i], false);
                {
                    // The model is pushed 10000 units back on z to keep it out of view during the
                    // intro; Open moves it back.
                    Vector3 pos = obj.transform.localPosition;
                    pos.z -= 10000f;
                    obj.transform.localPosition = pos;
                }
                controller[i] = obj.GetComponent<CharaController>();

                {
                    //Wait読み込み待ち
                    ECharaMotion motion = ECharaMotion.Wait;
                    // Loads the Wait motion model and waits until its data exists; a shadow is
                    // added and offset only when the model has none.
                    controller[i].LoadModelForMotion(motion);
                    yield return new WaitUntil(() => controller[i].GetModelData(motion) != null);
                    obj = controller[i].GetModelData(motion).gameObject;
                    shadowCharacter[i] = obj.GetComponent<UIShadowCharacter>();
                    if (shadowCharacter[i] == null)
                    {
                        shadowCharacter[i] = obj.AddComponent<UIShadowCharacter>();
                        shadowCharacter[i].SetSortingLayerId(1716700315);
                        shadowCharacter[i].SetOffset(-sx * sd, sy, -sz * sd);
                    }
                }

                {
                    //Happy読み込み待ち
                    ECharaMotion motion = ECharaMotion.Happy;
                    controller[i].LoadModelForMotion(motion);
                    yield return new WaitUntil(() => controller[i].GetModelData(motion) != null);
                    obj = controller[i].GetModelData(motion).gameObject;
                    // This shadow replaces the Wait model's shadow in the array, so Close destroys
                    // this Happy shadow.
                    shadowCharacter[i] = obj.GetComponent<UIShadowCharacter>();
                    if (shadowCharacter[i] == null)
                    {
                        shadowCharacter[i] = obj.AddComponent<UIShadowCharacter>();
                        shadowCharacter[i].SetSortingLayerId(1716700315);
                        //1フレーム影の位置が変になるのでscaleで縮めて、Stopしてやり過ごす
                        shadowCharacter[i].transform.localScale = Vector3.zero;
                        shadowCharacter[i].gameObject.SetActive(true);
                        yield return new WaitUntil(() => shadowCharacter[i].IsReady);
                        shadowCharacter[i].SetOffset(-sx * sd, sy, -sz * sd);
                        yield return null;
                        // The shadow is left inactive at full scale, and the character starts in
                        // Wait.
                        shadowCharacter[i].gameObject.SetActive(false);
                        shadowCharacter[i].transform.localScale = Vector3.one;
                    }
                }
                // Open switches both characters to Happy after the receive animation.
                controller[i].PlayMotion(ECharaMotion.Wait);
            }
        }

        /// <summary>
        /// ボタン押した時.
        /// </summary>
        /// <returns></returns>
        private void onClicked(int id)
        {
            // Only id 0 closes the window; every other button index does nothing.
            switch (id)
            {
                case 0:
                    StartCoroutine(HomeScene.Instance.CloseLoginBonus());
                    break;
            }
        }
    }
}
