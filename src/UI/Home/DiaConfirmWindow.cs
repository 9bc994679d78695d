/*
 * Runs a yes/no confirmation dialog that shows the diamond balance before and after a price, and
 * on yes restores stamina one heart at a time. Open fills the texts, plays the IN animation and
 * wires the buttons only after it finishes. A click starts one of two closing coroutines and sets
 * closing so that further clicks are ignored. Both coroutines play OUT, wait for it, destroy the
 * object and leave the outcome in the static Result: 1 after a successful stamina request, 0
 * otherwise.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace UI.Home {
    /// <summary>
    /// ダイアログウィンドウ
    /// </summary>
    public class DiaConfirmWindow : MonoBehaviour {
        public Transform root;
        public Canvas canvas;
        public TextMeshProUGUI descText;
        public Text[] priceText;
        public Image[] priceIcon;
        public Button[] button;
        public Animator anim;

        private int diac;
        private int heartc;
        private bool closing;
        /// <summary>
        /// Static, so it holds the outcome of the most recently closed dialog for all callers.
        /// </summary>
        public static int Result;

        private const float DIALOG_OZ = -20.0f;

        private void Start() {
            // 重なった時に不都合を生じないように、手前に持ってくる
            canvas.overrideSorting = true;
            Vector3 pos = transform.position;
            // z moves by DIALOG_OZ, so a dialog created at z 0 ends at -20.
            pos.z += DIALOG_OZ;
            transform.position = pos;
        }

        private void OnDestroy() {
        }

        public IEnumerator Open(string text, int diac, int heartc) {
            this.diac = diac;
            this.heartc = heartc;
            var player = ResourceManager.PlayerData;
            descText.text = text;
            var total = player.TotalDiamonds;
            priceText[0].text = total.ToString();
            // The second field shows the balance after paying diac. With 100 diamonds and diac 30
            // it reads 70, and it can go negative.
            priceText[1].text = (total - diac).ToString();
            HomeScene.PlaySound(SoundId.SE_0050_Open);
            anim.Play("IN");
            // Waits one frame so that the animator has entered IN before normalizedTime is read.
            yield return null;
            yield return new WaitUntil(() => { return(anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f); });
            // Listeners are added only after the animation, so clicks during IN do nothing. id
            // copies i so that each closure keeps its own index.
            for(int i = 0; i < button.Length; ++i) {
                int id = i;
                button[i].onClick.AddListener(() => { onClicked(id); });
            }
        }

        public IEnumerator Close() {
            yield return new WaitUntil(() => { return(anim != null); });
            HomeScene.PlaySound(SoundId.SE_0060_Close);
            anim.Play("OUT");
            yield return null;
            yield return new WaitUntil(() => { return(anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f); });
            Destroy(gameObject, 0);
            Result = 0;
        }
        private IEnumerator CloseAndRecover() {
            yield return new WaitUntil(() => { return(anim != null); });
            HomeScene.PlaySound(SoundId.SE_0060_Close);
            anim.Play("OUT");
            yield return null;
            yield return new WaitUntil(() => { return(anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f); });

            var player = ResourceManager.PlayerData;
            // The stamina from before the request is written back afterwards, so the hearts are
            // added one at a time on top of the old value.
            int left = player.Stamina;
            // The header's stamina display is paused while the request runs and resumed on both
            // outcomes.
            HomeScene.Instance.uiHeader.stamina.Pause = true;
            var webApi = WebApiManager.StartApiPlayerStamina();
            yield return new WaitUntil(() => { return(webApi.IsDone); });
            if(webApi.StatusCode != WebApiStatus.OK) {
                HomeScene.Instance.uiHeader.stamina.Pause = false;
                Destroy(gameObject, 0);
                Result = 0;
            }
            else {
                player.SetStamina(left);
                HomeScene.Instance.uiHeader.stamina.Pause = false;
                // Adds one stamina per heart every 0.1 seconds, with a sound each time; 3 hearts
                // take about 0.3 seconds.
                for(int i = 0; i < heartc; ++i) {
                    HomeScene.PlaySound(SoundId.SE_1280_GetHeart);
                    player.AddStamina(1);
                    yield return new WaitForSeconds(0.1f);
                }
                AppClient.SavePlayerSettings();
                Destroy(gameObject, 0);
                Result = 1;
            }
        }

        private void onClicked(int id) {
            // closing is set right after a coroutine starts, so a double tap cannot close the
            // dialog twice.
            if(closing) {
                return;
            }
            switch(id) {
                case 0: {
                    // YESを選択
                    HomeScene.PlaySound(SoundId.SE_0010_OK);
                    StartCoroutine(CloseAndRecover());
                    closing = true;
                    break;
                }
                case 1: {
                    // NOを選択
                    HomeScene.PlaySound(SoundId.SE_0030_Cancel);
                    StartCoroutine(Close());
                    closing = true;
                    break;
                }
            }
        }
    }
}
