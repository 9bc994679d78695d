/*
 * Displays the mansion rank, its experience gauge and the experience still needed, and plays zoom
 * animations while the panel is pressed. Start waits for master data, draws the first values and
 * registers pointer down, up and exit handlers on an EventTrigger. Update compares the cached exp
 * with the client's value each frame and redraws only on a change. The zoom flag keeps ZoomIn and
 * ZoomOut from replaying an animation that is already in effect.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using TMPro;

//================================================================================
// 住人ランク
//================================================================================
namespace UI.Home
{
    public class UIRank : MonoBehaviour
    {
        public Text rankText;
        public CommonGauge expGauge;
        public TextMeshProUGUI expText;
        public Animator anim;

        // ズーム処理で基準とするトランスフォーム。本体と重なって非表示になるので別に作成する
        public Transform Center;

        const float ZOOM_SPEED = 1f;    // ズーム処理アニメーション速度

        bool zoom = false;
        /// <summary>
        /// Last exp drawn; Update and ForceUpdate redraw only when the client value differs from
        /// it.
        /// </summary>
        ulong exp = 0;

        IEnumerator Start()
        {
            yield return new WaitUntil(() => ResourceManager.IsMasterDataReady);

            updateExp(AppClient.GetMansionExp());
            updateLevel(AppClient.GetMansionLevelByExp(this.exp));

            // ズーム用
            var trigger = this.GetComponent<EventTrigger>();
            // An existing EventTrigger is reused, so these entries are added alongside any it
            // already holds.
            if(trigger == null)
            {
                trigger = gameObject.AddComponent<EventTrigger>();
            }
            var down = new EventTrigger.Entry();
            down.eventID = EventTriggerType.PointerDown;
            down.callback.AddListener(OnPointerDown);
            trigger.triggers.Add(down);

            var up = new EventTrigger.Entry();
            up.eventID = EventTriggerType.PointerUp;
            up.callback.AddListener(OnPointerUp);
            trigger.triggers.Add(up);

            var exit = new EventTrigger.Entry();
            exit.eventID = EventTriggerType.PointerExit;
            exit.callback.AddListener(OnPointerExit);
            trigger.triggers.Add(exit);
        }

        void Update()
        {
            if(exp != AppClient.GetMansionExp())
            {
                // 仲良し度が更新されたら
                updateExp(AppClient.GetMansionExp());
                // Reads this.exp just set by updateExp, so the two calls must stay in this order.
                updateLevel(AppClient.GetMansionLevelByExp(this.exp));
            }
        }

        void updateExp(ulong exp)
        {
            this.exp = exp;
            float rate = ResourceManager.MansionDatabase.GetMansionExpRate(exp);
            expGauge.SetGaugeRate(rate);
            var nextMansionExp = ResourceManager.MansionDatabase.GetMansionNextByExp(exp);
            // Shows the experience still needed: for example, a next threshold of 1200 with exp
            // 950 shows 250. Both values are ulong.
            expText.text = (nextMansionExp - exp).ToString();
        }

        void updateLevel(int level)
        {
            rankText.text = level.ToString();
        }

        /// <summary>
        /// 強制更新
        /// </summary>
        public void ForceUpdate()
        {
            // Runs the same change check as Update, so nothing is redrawn if exp matches the
            // cached value.
            this.Update();
        }

        // ズーム処理
        void OnPointerDown(BaseEventData eventData)
        {
            ZoomIn();
        }

        void OnPointerUp(BaseEventData eventData)
        {
            ZoomOut();
        }

        void OnPointerExit(BaseEventData eventData)
        {
            // Leaving the panel while pressed also zooms out, so it does not stay enlarged without
            // a pointer up.
            ZoomOut();
        }

        /// <summary>
        /// The speed is set on the whole Animator and stays in effect after the clip until the next
        /// zoom call changes it.
        /// </summary>
        public void ZoomIn(float speed = ZOOM_SPEED)
        {
            if(!zoom)
            {
                zoom = true;
                anim.speed = speed;
                anim.Play("ZoomIN");
            }
        }

        public void ZoomOut(float speed = ZOOM_SPEED)
        {
            if(zoom)
            {
                zoom = false;
                anim.speed = speed;
                anim.Play("ZoomOUT");
            }
        }
    }
}
