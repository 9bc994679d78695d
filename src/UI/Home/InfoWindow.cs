/*
 * Runs the info window that lists maintenance and update banners. Start ties each button's click
 * to onClicked with its index, builds three maintenance and five update entries without
 * descriptions, pauses the menu window and sets IsReady; OnDestroy resumes the menu window. Open
 * plays the IN animation, waits for IsReady and then shows the maintenance list. The Maintenance
 * and Update buttons rebuild the list from their own array. Close plays OUT and destroys the
 * window once the clip has played through.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One banner entry; type is used as an index into InfoWindow.bannerTextures, so it must be within
/// that array.
/// </summary>
[Serializable]
public class InfoInfo
{
    public int id;
    public int type;
    public string desc;
}

namespace UI.Home
{
    public class InfoWindow : MonoBehaviour
    {
        public bool IsReady { get; private set; }

        public Transform contentRoot;
        public GameObject bannerObj;
        public Sprite[] bannerTextures;
        // 0: HomeButton
        // 1: MaintenanceButton
        // 2: UpdateInfoButton
        // 3: ArrowRight
        // 4: ArrowLeft
        public Button[] buttons;
        public Animator	anim;

        private InfoBanner[][]	banners;
        private InfoInfo[] maintenance;
        private InfoInfo[] update;

        private void Start () {
            for(var i = 0; i < buttons.Length; i++){
                // Copies i so that each listener captures its own index instead of the shared loop
                // variable.
                var id = i;
                buttons[i].onClick.AddListener(() => onClicked(id));
            }
            // Slot 0 holds the maintenance banners and slot 1 the update banners, as filled by
            // Open and onClicked.
            banners = new InfoBanner[2][];
            maintenance = setMaintenanceInfo();
            update = setUpdateInfo();

            AppClient.Instance.PauseMenuWindow();
            IsReady = true;
        }

        private void OnDestroy(){
            AppClient.Instance.ResumeMenuWindow();
        }

        private InfoInfo[] setMaintenanceInfo(){
            return setBox(3, 0);
        }

        private InfoInfo[] setUpdateInfo(){
            return setBox(5, 1);
        }

        /// <summary>
        /// Builds len entries numbered 0 to len-1, all of one type and with no description; for
        /// example setBox(3, 0) gives ids 0, 1 and 2, each of type 0.
        /// </summary>
        private InfoInfo[] setBox(int len, int type){
            var info = new InfoInfo[len];
            for(var i = 0; i < len; i++){
                info[i] = new InfoInfo();
                info[i].id = i;
                info[i].type = type;
                info[i].desc = null;
            }
            return info;
        }

        public IEnumerator Open(){
            // 開く
            anim.Play("IN");

            // Open can start before Start has run, so this wait keeps setupBanner from reading the
            // maintenance array while it is still null.
            yield return new WaitUntil(() => IsReady);
            banners[0] = setupBanner(maintenance);
        }

        /// <summary>
        /// Clears every child under contentRoot, then creates one bannerObj per entry and sets it
        /// up. Destroy takes effect at the end of the frame, so the index loop sees a stable
        /// childCount. An instance without an InfoBanner component stays in the returned array as
        /// null.
        /// </summary>
        private InfoBanner[] setupBanner(InfoInfo[] info){
            // 破棄
            for(var i = 0; i < contentRoot.childCount; i++){
                Destroy(contentRoot.GetChild(i).gameObject);
            }

            var n = info.Length;
            var banners = new InfoBanner[n];
            for(var i = 0; i < n; i++){
                var obj = Instantiate(bannerObj, contentRoot, false);
                banners[i] = obj.GetComponent<InfoBanner>();
                if(banners[i] != null){
                    banners[i].Setup(this, info[i]);
                }
            }
            return banners;
        }

        public IEnumerator Close(){
            HomeScene.PlaySound(SoundId.SE_0060_Close);
            // 閉じる
            anim.Play("OUT");
            // Checks once per frame until layer 0's current state reaches normalizedTime 1, so the
            // window is destroyed only after the OUT clip has played through.
            while(true){
                yield return null;
                var state = anim.GetCurrentAnimatorStateInfo(0);
                // normalizedTime になっているが、経過時間で良い
                if(state.normalizedTime >= 1f){
					// 終了
					break;
				}
            }
            Destroy(gameObject);
        }

        /// <summary>
        /// Case numbers follow the order of the buttons array given in the comment above it.
        /// </summary>
        private void onClicked(int id){
            switch(id){
            case 0: // HomeButton
                HomeScene.Instance.CloseInfoWindow();
                break;
            case 1: // MaintenanceButton
                banners[0] = setupBanner(maintenance);
                break;
            case 2: // UpdateInfoButton
                banners[1] = setupBanner(update);
                break;
            case 3: // ArrowRight
                break;
            case 4: // ArrowLeft
                break;
            }
        }
    }
}
