using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Home
{
    //! キャラクター一意情報表示パネル切り替え
    public class CharacterListPanel : MonoBehaviour
    {
        //! 選択されたアイコンを取得
        public CharacterIcon SelectedIcon { get; private set; }

        //! フォルダ内キャラクターUI
        CharacterSelect characterSelect;
        
        //! キャラ一覧画面
        CharacterTable characterTable;

        //! フォルダ画面
        CharacterFolder characterFolder;

        //! 詳細画面
        CharacterDetail characterDetail;

        //! 着せ替え画面
        CharacterChange characterChange;
        Mansion3d.MansionRoom room;
        CharacterRoom[] chrRooms;
        PremiumRoom prm_room;
        PremiumRoomInfo prm_room_info;

        //! bg指定時の表示色
        public Image bgImage;

        //! bg指定時の表示色
        Color bgColor;

        //! キャラアイコンの配置座標
        public Transform[] trs;

        //! キャラ一覧画像の格納リスト
        List<CharacterIcon> listIcons;

        //! キャラアイコン選択時の表示枠
        public GameObject frameObj;

        //! キャラアイコン固定オブジェクト表示時の表示枠
        public GameObject frameObj2;

        //! キャラアイコンのユニットID一覧
        ulong[][] unitIdTable;

        string iconName;

        bool isReady = false;

        /// <summary>
        /// データ読み込み完了判定
        /// </summary>
        public bool IsReady { get => isReady; private set => isReady = value; }
        ulong ownerId;

        private void Start()
        {
            if (bgImage != null)
            {
                bgColor = bgImage.color;
                if (characterTable == null)
                {
                    bgImage.color = Color.clear;
                }
            }

            if(frameObj != null)
            {
                frameObj.SetActive(false);
#if UNITY_ANDROID
                var image = frameObj.GetComponentInChildren<Image>();

                if(image != null)
                {
                    image.raycastTarget = false;
                }
#endif
            }

            if(frameObj2 != null)
            {
                frameObj2.SetActive(false);
#if UNITY_ANDROID
                var image = frameObj2.GetComponentInChildren<Image>();

                if(image != null)
                {
                    image.raycastTarget = false;
                }
#endif
            }

            listIcons = new List<CharacterIcon>();
        }

        public void SetActive(bool active)
        {
            if (active)
            {
                if (!gameObject.activeSelf)
                {
                    gameObject.SetActive(true);
                }
            }
            else
            {
                if (gameObject.activeSelf)
                {
                    gameObject.SetActive(false);
                }
            }
        }

        private void OnEnable()
        {
            StartCoroutine(loadIcons());
        }

        private void OnDisable()
        {
            StopAllCoroutines();
            IsReady = false;
            if (listIcons != null)
            {
                for (int i = 0, icount = listIcons.Count; i < icount; ++i)
                {
                    Destroy(listIcons[i].gameObject);
                }
                listIcons.Clear();
            }
        }

        //! キャラ一覧画面
        public void Setup(CharacterSelect _characterSelect, CharacterTable _characterTable, ulong[][] unitIds, string iconName)
        {
            characterSelect = _characterSelect;
            characterTable = _characterTable;
            unitIdTable = unitIds;

            this.iconName = iconName;

            if (bgImage != null)
            {
                bgImage.color = bgColor;
            }
        }

        //! フォルダ内キャラクター一覧用
        public void Setup(CharacterSelect _characterSelect, CharacterFolder _characterFolder, ulong[][] unitIds, string iconName)
        {
            characterSelect = _characterSelect;
            characterFolder = _characterFolder;
            unitIdTable = unitIds;

            this.iconName = iconName;
        }

        //! 詳細画面
        public void Setup(CharacterSelect _characterSelect, CharacterDetail _characterDetail, ulong[][] unitIds, string iconName)
        {
            characterSelect = _characterSelect;
            characterDetail = _characterDetail;
            unitIdTable = unitIds;

            this.iconName = iconName;
        }

        //! 着せ替え画面
        public void Setup(CharacterChange _characterChange, ulong[][] unitIds, string iconName, Mansion3d.MansionRoom room, CharacterRoom[] chrRooms)
        {
            characterChange = _characterChange;

            unitIdTable = unitIds;

            this.iconName = iconName;

            ownerId = room != null ? room.OwnerId : 0;
            this.room = room;

            this.chrRooms = chrRooms;
        }

        //! PRM着せ替え画面
        public void Setup(CharacterChange _characterChange, ulong[][] unitIds, string iconName, PremiumRoom prm_room ,PremiumRoomInfo prm_room_info)
        {
            characterChange = _characterChange;

            unitIdTable = unitIds;

            this.iconName = iconName;
            
            this.prm_room = prm_room;

            this.prm_room_info = prm_room_info;
        }

        //! キャラアイコンの読み込み
        IEnumerator loadIcons()
        {
            if (unitIdTable == null) yield break;

            yield return new WaitUntil(() => listIcons != null);

            // 表示枠は非表示にしておく
            if (frameObj != null)
            {
                frameObj.SetActive(false);
            }

            if (frameObj2 != null)
            {
                frameObj2.SetActive(false);
            }

            int len = unitIdTable.Length;
            // キャラアイコンのインスタンス生成
            var iconObj = HomeScene.Instance.GetCharacterIconObj(iconName);
            for (int i = 0; i < len; i++)
            {
                GameObject go = Instantiate(iconObj, trs[i], false);

                listIcons.Add(go.GetComponent<CharacterIcon>());
            }

            len = listIcons.Count;
            var coLoad = new List<Coroutine>();
            for (int i = 0; i < len; i++)
            {
                if (characterTable   != null)
                    coLoad.Add(StartCoroutine(listIcons[i].Setup(characterSelect, characterTable,   unitIdTable[i][0], (unitIdTable[i].Length > 1))));
                else if (characterFolder != null)
                    coLoad.Add(StartCoroutine(listIcons[i].Setup(characterSelect, characterFolder, unitIdTable[i][0])));
                else if (characterDetail != null)
                    coLoad.Add(StartCoroutine(listIcons[i].Setup(characterSelect, characterDetail, unitIdTable[i][0])));
                else if (characterChange != null)
                {
                    if (room != null)
                    {
                        coLoad.Add(StartCoroutine(listIcons[i].Setup(characterChange, unitIdTable[i][0], unitIdTable[i].Length > 1, ownerId, chrRooms, room)));                        
                    }
                    else
                    {
                        coLoad.Add(StartCoroutine(listIcons[i].Setup(characterChange, unitIdTable[i][0], unitIdTable[i].Length > 1, prm_room, prm_room_info)));
                    }
                }
            }

            // 全てのロード処理を待つ
            len = coLoad.Count;
            for(int i = 0; i < len; ++i)
            {
                yield return coLoad[i];
            }

            // 部屋に設定されているキャラクターを表示
            if (characterChange != null)
            {
                if (room != null && room.Owner != null)
                {
                    int index = listIcons.FindIndex(c => c.Id == room.Owner.Id);
                    if (index >= 0 && index < listIcons.Count)
                    {
                        frameObj.transform.position = listIcons[index].transform.position;
                        if (!frameObj.activeSelf)
                        {
                            frameObj.SetActive(true);
                        }

                        SelectedIcon = listIcons[index];
                    }
                    else
                    {
                        if (frameObj.activeSelf)
                        {
                            frameObj.SetActive(false);
                        }
                    }
                }
            }

            IsReady = true;
        }

        //! タグの再設定
        public void ResetTags()
        {
            StartCoroutine(resetTags());
        }

        IEnumerator resetTags()
        {
            if (listIcons != null)
            {
                yield return new WaitUntil(() => IsReady);
                for (int i = 0, max = unitIdTable.Length; i < max; i++)
                {
                    listIcons[i].ResetTags(unitIdTable[i][0], (room != null ? room.OwnerId : 0), room, chrRooms, prm_room, prm_room_info);
                }
            }
        }

        //! 指定したユニットIDを選択済みにする
        public void SetSelected(ulong unit_id)
        {
            if (listIcons == null)
            {
                return;
            }

            int index = listIcons.FindIndex(c => c.Id == unit_id);

            if (index >= 0 && index < listIcons.Count)
            {
                // キャラアイコン選択枠表示
                if (frameObj != null && characterSelect == null)
                {
                    frameObj.transform.position = listIcons[index].transform.position;
                    if (!frameObj.activeSelf)
                    {
                        frameObj.SetActive(true);
                    }
                }

                SelectedIcon = listIcons[index];
            }
            else
            {
                SelectedIcon = null;
                if (frameObj != null && characterSelect == null && frameObj.activeSelf)
                {
                    frameObj.SetActive(false);
                }
            }
        }

        //! ゲスト化したキャラのフォーカスを合わせる
        public void SetFixedGuestFrame(ulong guest_id)
        {
            // ゲスト情報があったらフォーカス枠を表示する
            int index = listIcons.FindIndex(c => c.Id == guest_id);

            if (index >= 0 && index < listIcons.Count)
            {
                frameObj2.transform.position = listIcons[index].transform.position;
                if(!frameObj2.activeSelf)
                {
                    frameObj2.SetActive(true);
                }
            }
            else
            {
                if (frameObj2.activeSelf)
                {
                    frameObj2.SetActive(false);
                }
            }
        }
    

        //! キャラダイアログ表示
        public void onClickedPlus()
        {
        }
    }
}
