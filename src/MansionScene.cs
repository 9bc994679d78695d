/*
 * Builds and drives the 3D mansion view. On Start it registers the singleton and, in a parallel
 * coroutine, hides the home scene's MainCamera object and disables the Light on EnvController.
 * Once app data is ready it creates one room per roomRoot slot, sets up the first room of each
 * floor, and waits for those rooms before setting IsReady. It then sets up the remaining rooms and
 * sets IsRoomsReady, which unlocks the per-frame visibility logic in Update. Rooms receive this
 * scene through SetupModels, and the Load/Get pairs keep one cached asset per id or name.
 * OnDestroy turns the hidden camera and light back on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mansion3d;
using UI.Home;

/// <summary>
/// 屋敷シーン
/// </summary>
public class MansionScene : SceneBase
{
    /// <summary>
    /// Gates CreateEfx: while false, no leaf effect is ever built, even when power saving is off.
    /// </summary>
    [SerializeField, Header("環境パーティクル")]
    public bool EnableEnvironmentParticle = false;

    /// <summary>
    /// 環境パーティクル
    /// </summary>
    [SerializeField]
    public GameObject[] environmentParticle;

    /// <summary>
    /// 3Dカメラ
    /// </summary>
    [SerializeField, Space(10)]
    public MansionCamera cam3d;

    /// <summary>
    /// 照明
    /// </summary>
    [SerializeField]
    public Light light;

    /// <summary>
    /// 背景
    /// </summary>
    [SerializeField]
    public GameObject bgPrefab;

    /// <summary>
    /// 部屋
    /// </summary>
    [SerializeField]
    public GameObject roomPrefab;

    /// <summary>
    /// 空の部屋
    /// </summary>
    [SerializeField]
    public Transform[] roomRoot;

    /// <summary>
    /// 廊下
    /// </summary>
    [SerializeField]
    public Transform[] floorRoot;

    /// <summary>
    /// 外装
    /// </summary>
    [SerializeField]
    public GameObject[] exteriors;

    /// <summary>
    /// [!]マーク
    /// </summary>
    [SerializeField]
    public GameObject eventMarkPrefab;

    /// <summary>
    /// 部屋の状態
    /// </summary>
    [SerializeField]
    public GameObject[] roomStatePrefab;

    /// <summary>
    /// HomeSceneで最初に使わていてるDefaultの情報
    /// </summary>
    private GameObject orgCamObj;

    /// <summary>
    /// HomeSceneで最初に使わていてるDefaultの情報
    /// </summary>
    private UnityEngine.Light orgLight;

    /// <summary>
    /// 葉っぱ
    /// </summary>
    private Efx efxLeaf;

    /// <summary>
    /// 環境パーティクルの親
    /// </summary>
    private GameObject efxRoot;

    /// <summary>
    /// 屋敷の部屋
    /// </summary>
    private MansionRoom[] rooms;

    /// <summary>
    /// 部屋の壁紙
    /// </summary>
    private Dictionary<int, Material> roomWallpapers;

    /// <summary>
    /// 部屋の家財
    /// </summary>
    private Dictionary<int, GameObject> roomFurnitures;

    /// <summary>
    /// 部屋の特殊家具
    /// </summary>
    private Dictionary<int, GameObject> roomSpecials;

    /// <summary>
    /// 部屋のキャラクターモデル
    /// </summary>
    private Dictionary<string, GameObject> roomCharacters;

    /// <summary>
    /// タッチが選択した部屋のindex
    /// </summary>
    private static int selectIdx = 0;

    /// <summary>
    /// チュートリアルデータ
    /// </summary>
    private UI.Home.UITutorial tutorial;

    /// <summary>
    /// 初期化を終了しているか
    /// </summary>
    public bool IsReady { get; private set; }

    /// <summary>
    /// 初期化を終了しているか
    /// </summary>
    public bool IsRoomsReady { get; set; }

    /// <summary>
    /// シングルトン用インスタンス
    /// </summary>  
    public static MansionScene Instance { get; private set; } = null;

   
    /// <summary>
    /// 初期化時の呼び出し
    /// </summary>
    protected override void Awake()
    {

    }

   
    /// <summary>
    /// 開始時の呼び出し
    /// </summary>
    protected override IEnumerator Start()
    {
        // Only the first scene to start becomes Instance; a later one keeps the existing
        // reference.
        if (Instance == null)
        {
            Instance = this;
        }

        // A non-null tutorial switches setupRoomOne to its tutorial branch, so HomeScene.Instance
        // must already exist when this runs.
        tutorial = HomeScene.Instance.Tutorial;
        var isFirstScene = !ResourceManager.IsBuiltInAssetReady;
        // Started as its own coroutine so room setup does not wait for the camera to appear.
        StartCoroutine(deactivateDefaultEnv());

        // PostInit runs only after setupRooms has returned, so efxRoot never exists before every
        // room has had setupRoomOne called.
        yield return setupRooms();

        PostInit();
    }

    /// <summary>
    /// HomeSceneで最初に使わている情報を非アクティベート
    /// </summary>
    private IEnumerator deactivateDefaultEnv()
    {
        // Polls once per frame until an object tagged MainCamera exists.
        yield return new WaitUntil(() => GameObject.FindWithTag("MainCamera") != null);

        // The reference is kept so OnDestroy and SetActive can turn the home camera back on.
        orgCamObj = GameObject.FindWithTag("MainCamera");
        if (orgCamObj != null)
        {
            orgCamObj.SetActive(false);
        }

        var obj = GameObject.Find("EnvController");
        if (obj != null)
        {
            orgLight = obj.GetComponent<Light>();
            if (orgLight != null)
            {
                orgLight.enabled = false;
            }
        }
    }

    /// <summary>
    /// 屋敷の部屋を準備
    /// </summary>
    private IEnumerator setupRooms()
    {
        // setupRoomOne reads AppClient.MansionStatus and character room data, so setup waits until
        // the client data is loaded.
        yield return new WaitUntil(() => AppClient.IsDataReady);

        // The caches are created only here, so a Get or Load call that comes before this point
        // finds no dictionary.
        roomWallpapers = new Dictionary<int, Material>();
        roomFurnitures = new Dictionary<int, GameObject>();
        roomSpecials = new Dictionary<int, GameObject>();
        roomCharacters = new Dictionary<string, GameObject>();

        // 屋外背景
        exteriors[2] = Instantiate(bgPrefab, transform, false);

        // 部屋作成
        var roomMax = roomRoot.Length;
        // rooms[i] always pairs with roomRoot[i]; FindRoom indexes into this array by that order.
        rooms = new MansionRoom[roomMax];

        for (int i = 0; i < roomMax; i++)
        {
            // worldPositionStays is false, so each room keeps its prefab-local transform under its
            // slot; setupRoomOne later reads the slot name as the room Id.
            var obj = Instantiate(roomPrefab, roomRoot[i], false);
            rooms[i] = obj.GetComponent<MansionRoom>();
        }

        // 各フロアの先頭の部屋
        var priorityRooms = new List<MansionRoom>();
        for (int i = 0; i < roomMax; i++)
        {
            // Slot names must be "room_" followed by a number, or int.Parse throws; for example
            // "room_201" gives 201, and 201 % 100 == 1 marks the first room on floor 2.
            var roomNo = int.Parse(roomRoot[i].name.Replace("room_", string.Empty));
            if (roomNo % 100 == 1)
            {
                priorityRooms.Add(rooms[i]);
                setupRoomOne(rooms[i]);
            }
        }

        // Polls once per frame until every first-of-floor room reports IsReady; with no such
        // rooms, pcnt is 0 and the loop exits after one frame.
        var pcnt = priorityRooms.Count;
        int done;
        do
        {
            done = 0;
            for (int i = 0; i < pcnt; i++)
            {
                if (priorityRooms[i].IsReady) { done++; }
            }
            yield return null;
        } while (done < pcnt);

        // IsReady becomes true once each floor's first room is ready, before the other rooms are
        // even set up.
        IsReady = true;

        // 残りの部屋
        for (int i = 0; i < rooms.Length; i++)
        {
            // setupRoomOne assigns Id from the slot name, so rooms handled in the first pass are
            // skipped here.
            if (rooms[i].Id == 0)
            {
                setupRoomOne(rooms[i]);
            }
        }

        // Set as soon as every setupRoomOne call has been made, not when the rooms report ready;
        // Update therefore still checks each room's own IsReady.
        IsRoomsReady = true;
    }

    /// <summary>
    /// 部屋のオブジェクトをセットアップ
    /// </summary>
    private void setupRoomOne(MansionRoom room)
    {
        room.Id = int.Parse(room.transform.parent.name.Replace("room_", string.Empty));

        // Both stay 0 when no owner is found, and then the block that writes OwnerId and GuestId
        // is skipped.
        var myOwnerId = 0UL;
        var waitOwnerId = 0UL;

        var mansionStatus = AppClient.MansionStatus;

        // During the tutorial, room 101 always gets the leader character as its owner. Every other
        // room only gets a lock or unlock state, with no guest.
        if (tutorial != null)
        {
            if (room.Id == 101) /* 101 */
            {
                myOwnerId = ResourceManager.PlayerData.LeaderCharaID;
            }
            else if (mansionStatus.IsUnlocked(room.Id))
            {
                StartCoroutine(room.CoSetState(MansionRoom.RoomState.Unlock));
            }
            else
            {
                StartCoroutine(room.CoSetState(MansionRoom.RoomState.Lock));
            }
        }
        else if (mansionStatus.IsOpened(room.Id))
        {
            // For an opened room, the stored owner is used only if that character id exists in the
            // character database.
            CharacterRoom characterRoom = AppClient.GetCharacterRoom(room.Id);
            if (characterRoom != null && characterRoom.Id > 0)
            {
                var unitInfo = ResourceManager.CharacterDatabase.GetUnitData(characterRoom.Id); // マスターにないキャラチェック
                if (unitInfo != null)
                {
                    myOwnerId = characterRoom.Id; // 屋敷オーナー
                }
            }

            if (myOwnerId > 0)
            {
                var unitInfo = ResourceManager.CharacterDatabase.GetUnitData(myOwnerId); // マスターにないキャラチェック
                if (unitInfo == null)
                {
                    myOwnerId = 0;
                }
                else if (characterRoom.Guest > 0)
                {
                    // A recorded guest is used as is, along with its fixed-placement flag. A
                    // positive Event also puts the room into the Event state.
                    waitOwnerId = characterRoom.Guest;  // ゲストを予約予約
                    // 固定配置ID取得
                    room.IsFixedGuest = characterRoom.IsFixed;

                    if (characterRoom.Event > 0)
                    {
                        StartCoroutine(room.CoSetState(MansionRoom.RoomState.Event));
                    }
                }
                else
                {
                    // Range(int, int) excludes its upper bound, so this draws 0, 1 or 2, a
                    // one-in-three chance of a random visitor.
                    if (UnityEngine.Random.Range(0, 3) == 0)
                    {
                        // 33% 部屋オーナー以外の誰かが来る
                        var units = AppClient.GetPlayerUnitAll();
                        var max = units.Length;
                        // The Exists check ensures at least one unit differs from the owner, so
                        // the retry loop below can end. An empty or owner-only unit list leaves
                        // waitOwnerId at 0.
                        if (Array.Exists(units, u => u != myOwnerId))
                        {
                            do
                            {
                                waitOwnerId = units[UnityEngine.Random.Range(0, max)];
                            } while (myOwnerId == waitOwnerId);
                        }
                    }
                }
            }
        }
        else if (mansionStatus.IsUnlocked(room.Id))
        {
            StartCoroutine(room.CoSetState(MansionRoom.RoomState.Unlock));
        }
        else
        {
            StartCoroutine(room.CoSetState(MansionRoom.RoomState.Lock));
        }

        // OwnerId and GuestId are written and saved only when this pass found an owner.
        if (myOwnerId > 0)
        {
            room.OwnerId = myOwnerId;
            room.GuestId = waitOwnerId;
            room.SaveOwner();
        }

        // Checked on room.OwnerId rather than myOwnerId, so whatever owner the room holds at this
        // point is recorded in AppClient.
        if (room.OwnerId > 0)
        {
            AppClient.SetCharacterRoom(room.Id, room.OwnerId);
        }

        // Called for every room, whether it is locked, unlocked or opened.
        room.SetupModels(this);
    }

    /// <summary>
    /// 初期化後の呼び出し
    /// </summary>
    protected override void PostInit()
    {
        // Efx生成
        efxRoot = new GameObject("EfxRoot");
        // Yaws the effect root to the camera's Y rotation plus 90 degrees; for example, a camera Y
        // of 30 gives a root yaw of 120. Update repeats this every frame.
        efxRoot.transform.localRotation = Quaternion.AngleAxis(cam3d.camera.transform.localRotation.eulerAngles.y + 90.0f, Vector3.up);
        // In power-saving mode no effect is created here, though CreateEfx can still be called
        // later.
        if (!AppClient.AppOptions.PowerSaving)
        {
            CreateEfx();
        }
    }

    /// <summary>
    /// 毎フレーム呼び出される
    /// </summary>
    protected override void Update()
    {
        // Does nothing until setupRooms has finished its second pass.
        if (!IsRoomsReady)
        {
            return;
        }
        var isCamRotating = cam3d.IsMoved;
        // A negative value is treated below as no room being zoomed.
        var roomNo = cam3d.CurrentZoomId;

        var rot = cam3d.transform.localRotation;
        var cnt = rooms.Length;

        // いらない部屋を非アクティベート
        for (int i = 0; i < cnt; i++)
        {
            var room = rooms[i];
            if (!room.IsReady) { continue; }
            // Rooms still loading, or rooms that manage their own activation, are left untouched.
            if (!room.IsAutoActivate) { continue; }

            //--- 角度の余弦で判定
            var deg = Quaternion.Angle(room.transform.parent.localRotation, rot) * Mathf.Deg2Rad;
            // Quaternion.Angle returns degrees, so the value is converted to radians first. A
            // cosine of -0.01 or more, an angle up to about 90.6 degrees, hides the room. For
            // example, 180 degrees gives cos -1, so the room is shown; 90 degrees gives cos 0, so
            // it is hidden.
            var icos = Mathf.Cos(deg);

            if (icos >= -0.01f)
            {
                // SetActive is called only when the state actually changes, not every frame.
                if (room.IsActive)
                {
                    room.SetActive(false);
                }
            }
            else if (!room.IsActive)
            {
                room.SetActive(true);
            }

            var me = false;
            // When zoomed, only the room whose Id matches gets its components. When not zoomed,
            // every processed room gets them while the camera is still and loses them while it
            // moves.
            if (roomNo >= 0)
            {
                me = room.Id == roomNo;
            }
            else
            {
                me = !isCamRotating;
            }

            if (me)
            {
                if (!room.IsActiveComponents)
                {
                    room.ActivateComponents(true);
                }
            }
            else if (room.IsActiveComponents)
            {
                room.ActivateComponents(false);
            }
        }

        if (efxRoot != null)
        {
            efxRoot.transform.localRotation = Quaternion.AngleAxis(cam3d.camera.transform.localRotation.eulerAngles.y + 90.0f, Vector3.up);

            if (efxLeaf != null)
            {
                // Keeps the leaves 5 units below the camera's height at x = 6; CreateEfx places
                // them at the camera's height.
                efxLeaf.SetPosition(new Vector3(6f, cam3d.camera.transform.localPosition.y - 5f, 0));
            }

            // Environment effects show only when no room is zoomed.
            efxRoot.SetActive(roomNo < 0);
        }
    }

    /// <summary>
    /// 破棄時の呼び出し
    /// </summary>
    protected override void OnDestroy()
    {
        // Undoes what deactivateDefaultEnv did to the home scene's camera and light.
        if (orgCamObj != null)
        {
            orgCamObj.SetActive(true);
        }
        if (orgLight != null)
        {
            orgLight.enabled = true;
        }
        Instance = null;
    }

    /// <summary>
    /// アクティベート
    /// </summary>
    public void SetActive(bool active, bool orgcam = true)
    {
        // Toggling this object also fires OnEnable or OnDisable, which resume or pause the leaf
        // effect.
        gameObject.SetActive(active);

        if (efxRoot != null)
        {
            efxRoot.SetActive(active);
        }

        // With orgcam true, the home camera is active exactly when the mansion is not; with false,
        // it is left as is.
        if (orgCamObj != null && orgcam)
        {
            orgCamObj.SetActive(!active);
        }
    }

    /// <summary>
    /// 葉っぱのエフェクト
    /// </summary>
    public void CreateEfx()
    {
        if (!EnableEnvironmentParticle)
        {
            return;
        }
        // A second call does not rebuild the effect; it only resumes it if it is paused.
        if (efxLeaf != null)
        {
            if (efxLeaf.IsPaused)
            {
                efxLeaf.Resume();
            }
            return;
        }
        // Needs efxRoot, so PostInit must have run first, and Instance must be set. Each index is
        // played, and parent and position are set again on every pass with the same values.
        efxLeaf = new Efx(Instance.environmentParticle);
        for (int i = 0; i < Instance.environmentParticle.Length; i++)
        {
            efxLeaf.Play(i);
            efxLeaf.SetParent(efxRoot.transform, false);
            efxLeaf.SetPosition(new Vector3(6f, cam3d.camera.transform.localPosition.y, 0));
        }
    }

    /// <summary>
    /// 葉っぱのエフェクト
    /// </summary>
    public void DestroyEfx()
    {
        if (efxLeaf != null)
        {
            efxLeaf.Destroy();
            // Clearing the field lets a later CreateEfx build a new effect.
            efxLeaf = null;
        }
    }

    private void OnEnable()
    {
        // Pairs with OnDisable, which pauses the leaves while the scene object is inactive.
        if (efxLeaf != null && efxLeaf.IsPaused)
        {
            efxLeaf.Resume();
        }
    }

    private void OnDisable()
    {
        if (efxLeaf != null && efxLeaf.IsPlaying)
        {
            efxLeaf.Pause();
        }
    }

    /// <summary>
    /// 部屋の壁紙（未ロードの場合はnullを返す）
    /// </summary>
    public Material GetRoomWallpaper(int id)
    {
        Material r;
        // Returns null both for ids that were never requested and for ids whose load is still
        // running.
        if (roomWallpapers.TryGetValue(id, out r))
        {
            return r;
        }
        return null;
    }

    /// <summary>
    /// 部屋の壁紙をロードする
    /// </summary>
    public IEnumerator LoadRoomWallpaper(int id)
    {
        // A null entry marks a load in progress, so a second caller for the same id waits frame by
        // frame until the first caller fills it.
        if (roomWallpapers.ContainsKey(id))
        {
            while (roomWallpapers[id] == null)
            {
                yield return null;
            }
            yield break;
        }

        // The placeholder goes in before the async load starts, so overlapping requests for the
        // same id never start a second load.
        roomWallpapers.Add(id, null);

        // ロード
        var filename = ResourceManager.ItemDatabase.GetFileName(id);
        // The item id is turned into an asset file name through the item database.
        var res = ResourceManager.LoadAssetAsync<Material>(filename);
        yield return new WaitUntil(() => res.IsDone);

        roomWallpapers[id] = res.GetAsset<Material>();
    }

    /// <summary>
    /// 部屋の家財（未ロードの場合はnullを返す）
    /// </summary>
    public GameObject GetRoomFurniture(int id)
    {
        GameObject r;
        if (roomFurnitures.TryGetValue(id, out r))
        {
            return r;
        }
        return null;
    }

    /// <summary>
    /// 部屋の家財をロードする
    /// </summary>
    public IEnumerator LoadRoomFurniture(int id)
    {
        // Same one-load-per-id scheme as LoadRoomWallpaper, for GameObject assets.
        if (roomFurnitures.ContainsKey(id))
        {
            while (roomFurnitures[id] == null)
            {
                yield return null;
            }
            yield break;
        }

        roomFurnitures.Add(id, null);

        // ロード
        var filename = ResourceManager.ItemDatabase.GetFileName(id);
        var res = ResourceManager.LoadAssetAsync<GameObject>(filename);
        yield return new WaitUntil(() => res.IsDone);

        roomFurnitures[id] = res.GetAsset<GameObject>();
    }

    /// <summary>
    /// 部屋の特殊家具（未ロードの場合はnullを返す）
    /// </summary>
    public GameObject GetRoomSpecial(int id)
    {
        GameObject r;
        if (roomSpecials.TryGetValue(id, out r))
        {
            return r;
        }
        return null;
    }

    /// <summary>
    /// 部屋の特殊家具をロードする
    /// </summary>
    public IEnumerator LoadRoomSpecial(int id)
    {
        // Same one-load-per-id scheme again, kept in a separate cache from furniture even when the
        // ids are the same.
        if (roomSpecials.ContainsKey(id))
        {
            while (roomSpecials[id] == null)
            {
                yield return null;
            }
            yield break;
        }

        roomSpecials.Add(id, null);

        // ロード
        var filename = ResourceManager.ItemDatabase.GetFileName(id);
        var res = ResourceManager.LoadAssetAsync<GameObject>(filename);
        yield return new WaitUntil(() => res.IsDone);

        roomSpecials[id] = res.GetAsset<GameObject>();
    }

    /// <summary>
    /// 部屋のキャラクターモデル（未ロードの場合はnullを返す）
    /// </summary>
    public GameObject GetRoomCharacter(string name)
    {
        GameObject r;
        if (roomCharacters.TryGetValue(name, out r))
        {
            return r;
        }
        return null;
    }

    /// <summary>
    /// 部屋のモデルをロードする
    /// </summary>
    public IEnumerator LoadRoomCharacter(string name)
    {
        // Keyed by name, and the name itself is used as the asset file name, with no database
        // lookup.
        if (roomCharacters.ContainsKey(name))
        {
            while (roomCharacters[name] == null)
            {
                yield return null;
            }
            yield break;
        }

        roomCharacters.Add(name, null);

        // ロード
        var filename = name;
        var res = ResourceManager.LoadAssetAsync<GameObject>(filename);
        yield return new WaitUntil(() => res.IsDone);

        roomCharacters[name] = res.GetAsset<GameObject>();
    }

    /// <summary>
    /// カメラが見ている位置の部屋を取得
    /// </summary>
    public MansionRoom GetCurrentTargetRoom()
    {
        // Maps the camera's current target room number to a room through FindRoom.
        var roomNo = cam3d.GetCurrentTargetRoomNo();
        return FindRoom(roomNo);
    }

    /// <summary>
    /// 屋敷の部屋を取得
    /// </summary>
    public MansionRoom FindRoom(int roomNo)
    {
        if (rooms != null)
        {
            // Room numbers read as floor * 100 + room, with 8 rooms per floor in the array; for
            // example, 203 gives fno 1, rno 2 and index 10. This relies on roomRoot being ordered
            // to match.
            int fno = (roomNo / 100) - 1; // フロア
            int rno = (roomNo % 100) - 1; // フロア内部屋
            int con = (fno * 8) + rno; // 連番

            return con < rooms.Length ? rooms[con] : null;
        }
        return null;
    }

    /// <summary>
    /// アクティベート
    /// </summary>
    public void ActivateMansion(bool active)
    {
        // Floors and exteriors are toggled together; exteriors includes the background that
        // setupRooms placed in slot 2.
        for (int i = 0; i < floorRoot.Length; i++)
        {
            floorRoot[i].gameObject.SetActive(active);
        }
        for (int i = 0; i < exteriors.Length; i++)
        {
            exteriors[i].SetActive(active);
        }
    }
}
