/*
 * Runs one mansion room: its wallpaper and furniture items, up to two characters (owner in slot 0,
 * guest in slot 1), a state marker object and an idle action loop for the owner. SetupModels
 * snapshots the owner, guest and fixed flag, waits for master data, then setupModels builds
 * orgItems from the owner's saved items and starts every item and character load as parallel
 * coroutines. Edits go through ChangeOwner, ChangeGuest and ChangeFurniture, which keep curItems
 * and the live ids apart from the org* snapshot, so the Is*Changed, Save* and Restore* methods can
 * compare, persist or revert. Update randomly starts walks or the shared coAction coroutine, which
 * OnEnable, OnDisable and ActivateComponents resume or pause.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using hr = UnityEngine.Rendering;
using UI.Home;

namespace Mansion3d
{
public class MansionRoom : MonoBehaviour
{
	/// <summary>
	/// Pairs an item id with the object spawned for it; wallpaper entries carry a null obj because
	/// changeWallpaper records them with null.
	/// </summary>
	public class ObjInfo
	{
		public int id;			// item
		public GameObject obj;	
		public ObjInfo( int id, GameObject obj )
		{
			this.id = id;
			this.obj = obj;
		}
	}

	/// <summary>
	/// Item id added whenever the owner has no wallpaper, and filtered out of the web API payload
	/// in saveFurnitures.
	/// </summary>
	const int DEFAULT_WALLPAPER = 100000;

	/// <summary>
	/// Anchors used by index: 0 holds the owner model, 1 the guest model, and 2 is the parent for
	/// special items and state markers; the whole array is also handed to Character.Setup.
	/// </summary>
	public Transform[] trs;
	public Character[] chr;		// 部屋に最大２人
	Renderer roomRenderer;		// 壁紙renderer
	/// <summary>
	/// Behaviours that were enabled when the room was last deactivated, so reactivation re-enables
	/// only those.
	/// </summary>
	Behaviour[] components;
	MansionScene mansionScene;
	GameObject rootObj;

	//----------------------------------------------------------------
	// アクションイベント
	//----------------------------------------------------------------
	public enum RoomState
	{
		None,
		Lock,
		Unlock,
		Event,
	}
	public bool IsLock { get { return ( state == RoomState.Lock ); } }
	public bool IsUnlock { get { return ( state == RoomState.Unlock ); } }
	public bool IsEvent { get { return ( state == RoomState.Event ); } }
	public RoomState state;
	/// <summary>
	/// Indexed by (int)RoomState; SetState destroys the old marker before spawning a new one, so at
	/// most one entry is live.
	/// </summary>
	GameObject[] stateObj;

	//----------------------------------------------------------------
	// オリジナル部屋
	//----------------------------------------------------------------
	public int Id {	get; set; }
	public bool IsReady { get; private set; }
	public ulong OwnerId { get; set; }
	public ulong GuestId { get; set; }
	public Character Owner { get { return chr[0]; } }
	public Character Guest { get { return chr[1]; } }
	public bool HasGuest { get { return ( GuestId > 0 ); } }
	public bool IsFixedGuest { get; set; }	// 住人グループに属するゲストを常駐させる（コネクティッドで会ったときもけんかさせない）
	public bool IsDisableEvent { get; private set; }

	/// <summary>
	/// Snapshot values compared by IsOwnerChanged and IsGuestChanged and used by RestoreOwner and
	/// RestoreGuest; set in setupModels_ and refreshed by SaveOwner and SaveGuest.
	/// </summary>
	ulong orgOwner;
	ulong orgGuest;		// original
	bool orgFixed;
	List<int> orgItems;	// 初期アイテム
	/// <summary>
	/// Filled by updateFurnitureList as each load finishes and trimmed when items are replaced or
	/// removed, so it can lag the models that are still loading.
	/// </summary>
	List<int> curItems;	// アイテム変更用キャッシュ

	public ulong OrgOwnerId { get { return orgOwner; } }
	public ulong OrgGuestId { get { return orgGuest; } }
	public bool OrgFixed { get { return orgFixed; } }

	public List<ObjInfo> furnitureList { get; private set; }

	public bool IsAutoActivate { get; set; }

	void Awake()
	{
		furnitureList = new List<ObjInfo>();
	}
	/// <summary>
	/// The state fields are only set after master data is ready, so until then stateObj is null and
	/// SetState would fail; CoSetState waits for this.
	/// </summary>
	IEnumerator Start()
	{
		roomRenderer = GetComponentInChildren<Renderer>();
		yield return new WaitUntil( () => ResourceManager.IsMasterDataReady && ResourceManager.ItemDatabase.IsItemReady );

		// ShadowCastingMode off
		roomRenderer.shadowCastingMode = hr.ShadowCastingMode.Off;
		// 状態
		state = RoomState.None;
		// Four slots, one per RoomState value.
		stateObj = new GameObject[4];
		IsAutoActivate = true;
		IsActiveComponents = true;
		tutorial = HomeScene.Instance.Tutorial;
	}

	//----------------------------------------------------------------
	// キャラクター生成関係
	//----------------------------------------------------------------
	public void SetupModels( MansionScene scene )
	{
		mansionScene = scene;
		// The parent object is what SetActive, IsActive and ActivateComponents act on.
		rootObj = this.transform.parent.gameObject;
		StartCoroutine( setupModels_() );
	}
	IEnumerator setupModels_()
	{
		// 差分チェック用にキャラを記憶する ※キャラ交換しないときはそのまま使われる
		orgOwner = OwnerId;
		orgGuest = GuestId;
		orgFixed = IsFixedGuest;

		yield return new WaitUntil( () => ResourceManager.IsMasterDataReady && ResourceManager.ItemDatabase.IsItemReady );

		yield return setupModels();

		IsReady = true;
	}
	/// <summary>
	/// Starts every item and character load before waiting on any, so they run concurrently.
	/// Example: an owner whose saved items are two furniture ids and no wallpaper gets orgItems =
	/// {A, B, 100000}.
	/// </summary>
	IEnumerator setupModels()
	{
		// 初期アイテムを取得する
		orgItems = new List<int>();
		curItems = new List<int>();

		// アイテムを取得
		if ( OwnerId == 0 ) {
			orgItems.Add( DEFAULT_WALLPAPER ); // デフォルトの壁紙
		} else {
			CharacterItem d = AppClient.GetCharacterItem( OwnerId );
			if ( d != null ) {
				if ( d.Items.Length > 0 ) {
					orgItems.AddRange( d.Items );
					// 壁紙がないときはデフォルトに変更
					if ( orgItems.FindIndex( c => ResourceManager.ItemDatabase.GetCategory( c ) == ItemCategory.Wallpaper ) < 0 ) {
						orgItems.Add( DEFAULT_WALLPAPER );
					}
				} else {
					orgItems.Add( DEFAULT_WALLPAPER );
				}
			} else {
				orgItems.Add( DEFAULT_WALLPAPER );
			}
		}

		// アイテムのロード
		var coLoad = new List<Coroutine>();
		int len = orgItems.Count;
		for ( int i = 0; i < len; i++ ) {
			// ChangeFurniture toggles ids that are already placed, so this relies on furnitureList
			// not holding them yet; ChangeOwner and RestoreFurnitures call ResetFurnitures first.
			coLoad.Add( StartCoroutine( ChangeFurniture( orgItems[i] ) ) );
		}

		// 住人
		if ( OwnerId > 0 ) {
			coLoad.Add( StartCoroutine( loadModel( OwnerId ) ) );
			// ゲスト
			if ( HasGuest ) {
				coLoad.Add( StartCoroutine( loadModel( GuestId ) ) );
			}
		}

		len = coLoad.Count;
		for ( int i = 0; i < len; i++ ) {
			yield return coLoad[i];
		}
	}

	/// <summary>
	/// Swaps only the characters, leaving furniture untouched and saving nothing. Passing the
	/// current owner id clears the owner: OwnerId 5 with unit_id 5 gives OwnerId 0, so neither
	/// model loads.
	/// </summary>
	public IEnumerator ChangeCharacter( ulong unit_id, ulong guest_id )
	{
		// 部屋のメイン変更
		IsModelLoading = true;
		destroyCharacters();
		OwnerId = ( unit_id == OwnerId ) ? 0 : unit_id;
		GuestId = guest_id;

		// 住人ロード
		var coLoad = new List<Coroutine>();
		if ( OwnerId > 0 ) {
			coLoad.Add( StartCoroutine( loadModel( OwnerId ) ) );
			// ゲストロード
			if ( HasGuest ) {
				coLoad.Add( StartCoroutine( loadModel( GuestId ) ) );
			}
		}
		int len = coLoad.Count;
		for ( int i = 0; i < len; i++ ) {
			yield return coLoad[i];
		}
		IsModelLoading = false;
	}
	/// <summary>
	/// Stops the action coroutine before destroying the models so it no longer polls the Character
	/// it waits on.
	/// </summary>
	void destroyCharacters()
	{
		if ( coAction != null ) {
			StopCoroutine( coAction );
			coAction = null;
		}
		IsAction = false;
		for ( int i = 0; i < chr.Length; i++ ) {
			if ( chr[i] != null ) {
				UnityEngine.Object.Destroy( chr[i].gameObject );
				chr[i] = null;
			}
		}
	}
	/// <summary>
	/// StopAllCoroutines cancels every coroutine this component started, including pending loads
	/// and coAction, before the owner is swapped with the same toggle rule as ChangeCharacter.
	/// </summary>
	public IEnumerator ChangeOwner( ulong unit_id, ulong guest_id=0, bool save=true, Action callback=null )
	{
		IsModelLoading = true;
		StopAllCoroutines();
		destroyCharacters();
		// 部屋のメイン変更
		OwnerId = ( unit_id == OwnerId ) ? 0 : unit_id;
		GuestId = guest_id;
		// ゲスト可否
		if ( GuestId == 0 ) {
			IsFixedGuest = false;
		} else {
			// The fixed flag is restored only when both owner and guest match the snapshot;
			// otherwise IsFixedGuest keeps its current value.
			if ( OwnerId > 0 && OwnerId == OrgOwnerId && GuestId > 0 && GuestId == OrgGuestId ) {
				// メインを切り替える前とゲストが同じであれば、元の住人でゲスト常駐タグがあれば部屋に残す
				IsFixedGuest = OrgFixed;
			}
		}

		if ( save ) {
			AppClient.SaveCharacterRoom( Id, OwnerId );
			AppClient.SaveCharacterRoomGuest( Id, GuestId, IsFixedGuest );
		}

		// 家具リセット
		yield return ResetFurnitures();

		// キャラロード
		yield return setupModels();

		if ( this == HomeScene.Instance.CurrentRoom ) {
			UpdateLivingTogetherButton();
		}

		// The state marker is cleared only on saving calls.
		if ( save ) {
			SetState( RoomState.None );
		}

		if ( callback != null ) {
			callback();
		}

		IsModelLoading = false;
	}
	/// <summary>
	/// With a new guest id it sets the guest and fixed flag. With the same id it toggles: a
	/// non-original guest reverts to the snapshot, and an original guest that is fixed is sent
	/// away. Example: orgGuest 7 fixed and GuestId 7, called with 7, leaves GuestId 0.
	/// </summary>
	public IEnumerator ChangeGuest( ulong guest_id, bool is_fixed, bool save=true, Action callback=null )
	{
		IsModelLoading = true;
		StopAllCoroutines();
		// The reference is dropped here because StopAllCoroutines has already halted it.
		coAction = null;

		if ( IsAction ) {
			IsAction = false;
		}

		if ( Guest != null ) {
			UnityEngine.Object.Destroy( Guest.gameObject );
			chr[1] = null;
		}

		if ( guest_id != GuestId ) {
			// ゲスト変更
			GuestId = guest_id;
			IsFixedGuest = ( is_fixed && GuestId > 0 );
			IsDisableEvent = IsFixedGuest;
		} else {
			// ゲスト状態変更
			if ( GuestId != orgGuest ) {
				// 元状態に戻す
				GuestId = orgGuest;
				IsFixedGuest = orgFixed;
			} else {
				// ゲストおやすみ
				if ( IsFixedGuest ) {
					// 固定ゲストのままごまかしてしまう
					GuestId = 0;
					IsFixedGuest = false;
				} else {
					// ゲスト変更
					IsFixedGuest = is_fixed;
					IsDisableEvent = IsFixedGuest;
				}
			}
		}

		if ( save ) {
			// ゲスト状態
			AppClient.SaveCharacterRoomGuest( Id, guest_id, IsFixedGuest );
		}

		// ゲスト読み込み
		yield return loadModel( GuestId );

		// 警戒状態解除のためにオーナーもリセットする
		if ( Owner != null ) {
			Owner.Reset();
		}

		UI.Home.Mansion.ResetTalkPattern();

		if ( save ) {
			SetState( RoomState.None );
		}

		if ( callback != null ) {
			callback();
		}

		IsModelLoading = false;
	}

	/// <summary>
	/// With no owner, or no unit data for the owner, the button is disabled; otherwise skill level
	/// 5 or higher enables it.
	/// </summary>
	public void UpdateLivingTogetherButton()
	{
		// 選択中の住人が同棲可能かはスキルレベルで判定
		bool enable;
		if ( OwnerId > 0 ) {
			UnitInfo unitInfo = ResourceManager.CharacterDatabase.GetUnitData( OwnerId );
			enable = ( unitInfo != null && unitInfo.variant.SkillLevel >= 5 );
		} else {
			enable = false;
		}
		// 同棲ボタン有効化
		UI.Home.HomeScene.Instance.EnableLivingTogetherButton( enable );
	}

	//----------------------------------------------------------------
	// 家具関係
	//----------------------------------------------------------------
	public IEnumerator ChangeFurniture( int id, bool reset=false )
	{
		if ( reset ) {
			yield return ResetFurnitures();
		}

		ItemInfo item = ResourceManager.ItemDatabase.GetInfo( id );
		if ( item == null ) {
			yield break;
		}
		// 壁紙変更
		if ( item.IsWallpaper ) {
			ObjInfo info = furnitureList.Find( c => c.id == id );
			if ( info != null ) {
				yield return changeWallpaper( DEFAULT_WALLPAPER );	// デフォルトに戻す
			} else {
				yield return changeWallpaper( item.Id );
			}
		} else {
			ObjInfo info = furnitureList.Find( c => c.id == id );
			if ( info != null ) {
				// 配置してある場合は回収する
				GameObject.Destroy( info.obj );
				furnitureList.RemoveAll( c => c.id == id );
				curItems.RemoveAll( c => c == id );
			} else
			// 家具変更
			if ( item.IsFurniture ) {
				// 配置しない場合は配置する
				yield return changeFurniture( item.Id );
			} else
			// 特殊変更
			if ( item.IsSpecial ) {
				// 配置しない場合は配置する
				yield return changeSpecial( item.Id );
			}
		}
	}
	/// <summary>
	/// Does nothing until SetupModels has supplied mansionScene; the wallpaper is listed with a
	/// null object.
	/// </summary>
	IEnumerator changeWallpaper( int id )
	{
		if ( mansionScene != null ) {
			yield return mansionScene.LoadRoomWallpaper( id );
			roomRenderer.material = mansionScene.GetRoomWallpaper( id );
			updateFurnitureList( id, null );
		}
	}
	IEnumerator changeFurniture( int id )
	{
		if ( mansionScene != null ) {
			yield return mansionScene.LoadRoomFurniture( id );
			// Spawned under the room itself, with shadow casting and receiving turned off.
			GameObject obj = UnityEngine.Object.Instantiate( mansionScene.GetRoomFurniture( id ), transform, false ) as GameObject;

			var renderer = obj.GetComponent<Renderer>();
			renderer.shadowCastingMode = hr.ShadowCastingMode.Off;
			renderer.receiveShadows = false;

			updateFurnitureList( id, obj );
		}
	}
	IEnumerator changeSpecial( int id )
	{
		if ( mansionScene != null ) {
			yield return mansionScene.LoadRoomSpecial( id );
			GameObject obj = UnityEngine.Object.Instantiate( mansionScene.GetRoomSpecial( id ), trs[2] /*Specialルート*/, false ) as GameObject;
			updateFurnitureList( id, obj );
		}
	}
	/// <summary>
	/// Adds the new item after removing every entry it replaces: wallpaper replaces wallpaper,
	/// specials replace specials, furniture replaces furniture whose Place bits overlap, and
	/// failing that wall items replace wall items and small floor items replace small floor items.
	/// </summary>
	void updateFurnitureList( int id, GameObject obj )
	{
		List<int> cancelList = new List<int>(); // リストキャンセル用

		ItemInfo item1 = ResourceManager.ItemDatabase.GetInfo( id );
		uint place1 = item1.Place;

		int len = furnitureList.Count;
		for ( int i = 0; i < len; i++ ) {
			ItemInfo item2 = ResourceManager.ItemDatabase.GetInfo( furnitureList[i].id );
			if ( item1.IsWallpaper ) {
				// 壁紙はカテゴリ一致したら置き換えてしまう
				if ( item2.IsWallpaper ) {
					cancelList.Add( i );
				}
			} else
			if ( item1.IsFurniture ) {
				// 置き場指定の家具はカテゴリ一致で置き場が一致したら置き換えてしまう
				if ( item2.IsFurniture && (place1 & item2.Place)>0 ) {
					cancelList.Add( i );
				} else
				if ( item1.IsWall ) {
					// スペシャル以外の壁家具（窓/かべかけ）はカテゴリ一致したら置き換えてしまう
					if ( item2.IsWall ) {
						cancelList.Add( i );
					}
				} else
				if ( item1.IsFloorS && item2.IsFloorS ) {
					// 小物床家具はカテゴリ一致したら置き換えてしまう
					cancelList.Add( i );
				}
			} else
			if ( item1.IsSpecial ) {
				// スペシャルはカテゴリ一致したら置き換えてしまう
				if ( item2.IsSpecial ) {
					cancelList.Add( i );
				}
			}
		}
		len = cancelList.Count;
		// Removes from the highest index down so earlier indices in cancelList stay valid.
		for ( int i = len - 1; i >= 0; i-- ) {
			int idx = cancelList[i];
			int rmvId = furnitureList[idx].id;
			GameObject.Destroy( furnitureList[idx].obj );
			furnitureList.RemoveAt( idx );
			curItems.RemoveAll( c => c == rmvId );
		}
		furnitureList.Add( new ObjInfo( id, obj ) );
		curItems.Add( id );
	}

	// アイテムの変更キャッシュから情報を取得（ロードされたモデルとはずれていることがある）
	public int[] GetFurnitureList()
	{
		// Returns a copy, so callers cannot alter the cache.
		return curItems.ToArray();
	}
	// アイテムの変更を保存
	public void SaveFurnitures()
	{
		if ( IsFurnitureChanged() ) {
			StartCoroutine( saveFurnitures() );
		}
	}
	/// <summary>
	/// Saves locally and moves orgItems to curItems before the web call, so IsFurnitureChanged
	/// reads false whatever the API returns.
	/// </summary>
	IEnumerator saveFurnitures()
	{
		// WebApiを使わないセーブ
		AppClient.SaveCharacterItem( OwnerId, furnitureList );

		// 現在の家具リストを更新（リセットの準備）
		orgItems = new List<int>( curItems );
	
		WebApiManager.ApiBase webApi = WebApiManager.StartApiRoomItem( OwnerId, curItems.FindAll( c => (c != DEFAULT_WALLPAPER) ).ToArray() );
		yield return new WaitUntil( () => webApi.IsDone );
		if ( webApi.StatusCode != WebApiStatus.OK ) {
			yield break;
		}
	}
	/// <summary>
	/// Order is ignored and only membership is checked: org {1,2} against cur {2,1} reports no
	/// change.
	/// </summary>
	public bool IsFurnitureChanged()
	{
		// 変更あるかどうか比較
		if ( curItems.Count != orgItems.Count ) {
			return true;
		} else {
			int len = curItems.Count;
			for ( int i = 0; i < len; i++ ) {
				if ( orgItems.FindIndex( c => c == curItems[i] ) < 0 ) {
					return true;
				}
			}
		}
		return false;
	}
	/// <summary>
	/// Loading the default wallpaper lists it, but the clear below drops that entry too; the
	/// material stays default. curItems may still be null before setupModels has run.
	/// </summary>
	public IEnumerator ResetFurnitures()
	{
		// 壁紙をちゃんとデフォルトのやつに戻す
		yield return changeWallpaper( DEFAULT_WALLPAPER );

		// 家具を消す
		int len = furnitureList.Count;
		for ( int i = 0; i < len; i++ ) {
			UnityEngine.Object.Destroy( furnitureList[i].obj );
		}
		furnitureList.Clear();
		curItems?.Clear();
	}
	/// <summary>
	/// Also destroys the characters, because setupModels reloads them along with the owner's saved
	/// items.
	/// </summary>
	public IEnumerator RestoreFurnitures()
	{
		// 家具リセット
		yield return ResetFurnitures();

		// 初期アイテム適用
		destroyCharacters();
		yield return setupModels();
		yield return null;	// モデルロードされるように少し待ちを入れてから処理させる
	}

	//----------------------------------------------------------------
	// キャラクター情報の変更関係
	//----------------------------------------------------------------
	public void SaveOwner()
	{
		if ( IsOwnerChanged() ) {
			AppClient.SaveCharacterRoom( Id, OwnerId );
			orgOwner = OwnerId;
			orgGuest = GuestId;
			// ゲスト状態変更
			orgFixed = IsFixedGuest;
		}
	}
	public bool IsOwnerChanged()
	{
		// 変更あるかどうか比較
		return ( OwnerId != orgOwner );
	}
	public IEnumerator RestoreOwner( bool save=true )
	{
		// ChangeOwner's toggle still applies: if orgOwner equals the current OwnerId, the room
		// ends with no owner.
		yield return ChangeOwner( orgOwner, orgGuest, save );
	}


	/// <summary>
	/// Persists only when the guest id or fixed flag differs from the snapshot.
	/// </summary>
	public void SaveGuest( bool is_fixed )
	{
		if ( IsGuestChanged() ) {
			AppClient.SaveCharacterRoomGuest( Id, GuestId, is_fixed );
			orgGuest = GuestId;
			// ゲスト状態変更
			orgFixed = IsFixedGuest;
		}
	}
	public bool IsGuestChanged()
	{
		// 変更あるかどうか比較
		return ( GuestId != orgGuest || IsFixedGuest != orgFixed );
	}
	public IEnumerator RestoreGuest( bool save=true )
	{
		yield return ChangeGuest( orgGuest, orgFixed, save );
	}

	/// <summary>
	/// Waits for SetupModels (mansionScene) and Start (stateObj) before changing state.
	/// </summary>
	public IEnumerator CoSetState( RoomState _state )
	{
		yield return new WaitUntil( () => ( mansionScene != null && stateObj != null ) );
		SetState( _state );
	}
	/// <summary>
	/// No-op when the state is unchanged. Otherwise it destroys the old marker and spawns the new
	/// state's prefab, if any, under trs[2], raised one unit and at double scale.
	/// </summary>
	public void SetState( RoomState _state )
	{
		if ( state != _state ) {
			if ( stateObj[(int)state] != null ) {
				UnityEngine.Object.Destroy( stateObj[(int)state] );
				stateObj[(int)state] = null;
			}
			state = _state;
			if ( mansionScene.roomStatePrefab[(int)state] != null ) {
				stateObj[(int)state] = UnityEngine.Object.Instantiate<GameObject>( mansionScene.roomStatePrefab[(int)state], trs[2], false );
				stateObj[(int)state].transform.localPosition += new Vector3( 0, 1, 0 );
				stateObj[(int)state].transform.localScale *= 2;
			}
		}
	}

	//----------------------------------------------------------------
	// 部屋状態
	//----------------------------------------------------------------
	public bool IsActive { get { return rootObj.activeSelf; } }
	
	public void SetActive( bool activate )
	{
		rootObj.gameObject.SetActive( activate );
	}
	public bool IsActiveComponents { get; private set; }
	public bool IgnoreActivateControll { get; set; }

	/// <summary>
	/// Deactivating records the behaviours enabled under the root, inactive children included, and
	/// disables them; activating re-enables that recorded set, so anything disabled beforehand
	/// stays off. Activating before any deactivation only updates the flag. coAction is paused or
	/// resumed to match.
	/// </summary>
	public void ActivateComponents( bool active )
	{
		if ( IgnoreActivateControll || rootObj==null ) {
			return;
		}

		if ( !active ) {
			components = Array.FindAll( rootObj.GetComponentsInChildren<Behaviour>(true), com => com.enabled );
		}
		if ( components != null ) {
			int len = components.Length;
			for ( int i = 0; i < len; i++ ) {
				if ( components[i] != null ) {
					components[i].enabled = active;
				}
			}
		}

		IsActiveComponents = active;

		// コルーチンが動いている途中で停止させると、終了フラグがたたねえから抜けられなくなるぞ気をつけろ
		if ( IsActive && coAction != null && gameObject.activeSelf ) {
			if ( active ) {
				StartCoroutine( coAction );
			} else {
				StopCoroutine( coAction );
			}
		}
	}

	//----------------------------------------------------------------
	// キャラクターのアクション関係
	//----------------------------------------------------------------
	// 管理
	void Update()
	{
		// プレートダウンロード待ち項目があるので、そのチェックが終了してからアクションする
		if ( MansionScene.Instance != null && MansionScene.Instance.IsReady ) {
			// Per frame, rnd 0 (about 1 in 100) walks when there is no guest, and rnd 1 starts an
			// action when the owner faces right, the cooldown is zero and no guest is loaded.
			if ( Owner != null && !IsCutIn && tutorial==null && Owner.IsWait && !IsAction ) {
				int rnd = UnityEngine.Random.Range( 0, 100 );
				if ( rnd == 0 ) {
					if ( !HasGuest ) {
						SetWalk();
					}
				} else
				if ( rnd <= 1 ) {
					if ( chr[0].IsRight ) {
						if ( wait == 0 ) {
							if ( !IsAction ) {
								if ( Guest == null ) {
									SetAction();
								}
							}
						}
					}
				}
			}

			// Cooldown counts down by frame time and is clamped at zero; setAction sets it to 2 to
			// 3 seconds.
			if ( wait > 0 ) {
				wait -= Time.deltaTime;
				if ( wait < 0 ) {
					wait = 0;
				}
			}
		}
	}

	void SetWalk()
	{
		Owner.SetWalk();
	}

	// 管理
	float wait;
	int stateQueue;

	/// <summary>
	/// Sets the action cooldown directly.
	/// </summary>
	public void SetWait( float w )
	{
		wait = w;
	}

	/// <summary>
	/// coAction is one IEnumerator instance, so restarting it continues from where it was stopped.
	/// </summary>
	void OnEnable()
	{
		if ( coAction != null ) {
			StartCoroutine( coAction );
		}
	}
	void OnDisable()
	{
		if ( coAction != null ) {
			StopCoroutine( coAction );
		}
	}

	/// <summary>
	/// Slot is chosen by comparing with OwnerId; the guest is turned 180 degrees about Y. Id 0
	/// loads nothing, and HasStand is false when unit data is missing or has no stand.
	/// </summary>
	IEnumerator loadModel( ulong unit_id )
	{
		// モデルロード
		bool isOwner = ( unit_id == OwnerId );
		string modelName = ( unit_id !=0 ) ? ResourceManager.CharacterDatabase.GetCharaModelName( unit_id ) : null;
		string standName = ( unit_id !=0 ) ? ResourceManager.CharacterDatabase.GetUnitData( unit_id )?.HasStand ?? false ? ResourceManager.CharacterDatabase.GetStandModelName( unit_id ) : null : null;

		if ( modelName != null ) {
			int idx = isOwner ? 0 : 1;

			yield return mansionScene.LoadRoomCharacter( modelName );
			GameObject obj = UnityEngine.Object.Instantiate( mansionScene.GetRoomCharacter( modelName ), trs[idx], false ) as GameObject;
			if ( !isOwner ) {
				obj.transform.localRotation = Quaternion.AngleAxis( 180, Vector3.up );
			}

			chr[idx] = obj.AddComponent<Character>();
			chr[idx].Setup( this, unit_id, isOwner, trs );

			// スタンドロード
			if ( standName != null ) {
				yield return mansionScene.LoadRoomCharacter( standName );
				GameObject std = mansionScene.GetRoomCharacter( standName );	// getした瞬間に消えるのでobjectに入れない
				if ( std != null ) {
					chr[idx].SetStand( std );
					chr[idx].HasStand = true;
				} else {
					chr[idx].HasStand = false;
				}
			} else {
				chr[idx].HasStand = false;
			}
		}
	}

	// coではないので、注意。SetAction→自動でスタートされる。
	UI.Home.UITutorial tutorial;	// cacheing

	/// <summary>
	/// Reuses a paused coAction if one exists, otherwise creates one; skipped while the owner is
	/// inactive.
	/// </summary>
	void SetAction()
	{
		if ( !Owner.IsActive() ) {
			return;
		}

		if ( coAction == null ) {
			coAction = setAction();
		}
		StartCoroutine( coAction );
	}
	static Predicate<Behaviour> bun = delegate(Behaviour c) { return c.enabled; };

	IEnumerator coAction;
	public bool IsAction { get; private set; }
	public bool IsCutIn { get; private set; }

	/// <summary>
	/// The guest joins only if it has a stand. Once all actors finish, it sets a 2 to 3 second
	/// cooldown and clears coAction so Update can start another.
	/// </summary>
	IEnumerator setAction()
	{
		IsAction = true;
		Owner.SetAction();
		if ( Guest != null && Guest.HasStand ) {
			Guest.SetAction();
			// 二人ともアクションしているときは全員待つ
			yield return new WaitUntil( () => { return !Owner.IsAction && !Guest.IsAction; } );
		} else {
			// Ownerが一人でアクションしているとき
			yield return new WaitUntil( () => { return !Owner.IsAction; } );
		}

		wait = UnityEngine.Random.Range( 2.0f, 3.0f );

		IsAction = false;

		coAction = null;
	}

	// 外部受付
	public void ActivateCharacter( bool active )
	{
		for ( int i = 0; i < chr.Length; i++ ) {
			if ( chr[i] != null ) {
				chr[i].Activate( active );
			}
		}
	}

	// カットイン再生中フラグ
	public void CutIn( bool cutin )
	{
		// While set, Update starts no walk or action.
		IsCutIn = cutin;
	}

	/// <summary>
	/// True while ChangeCharacter, ChangeOwner or ChangeGuest is running.
	/// </summary>
	public bool IsModelLoading { get; private set; }
}
}
