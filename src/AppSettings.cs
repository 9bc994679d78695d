/*
 * Persists game settings and player state as JSON files under Application.persistentDataPath, some
 * of them encrypted through one shared CryptManager. Each persisted section derives from
 * appSettingBase. Its Save writes through a temporary file. Its Load reads and decrypts the file,
 * overwrites the object, then runs the Fixup hooks, or runs Setup when the file is missing or
 * unreadable. AppSettings builds the sections in its constructor, and Load fills them either from
 * local files or from a server player response. Small list classes hold owned units, items,
 * tickets, boxes and products; they merge server arrays by id or fall back to built-in defaults.
 * MansionStatus tracks per-room state and raises the unlocked floor count stored in the options.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using UnityEngine;
using UI.Home;

/// <summary>
/// ゲームに必要な各種設定の永続化をする為のクラス
/// </summary>
public class AppSettings {

	/// <summary>
	/// PlayerPrefs key that DeleteLocalSaveData removes along with the local files.
	/// </summary>
	private static readonly string uuidkey = "jojopp_uuid";
	/// <summary>
	/// Extensions used to derive file names. A ".json" name is saved as ".dat" when encrypted, and
	/// ".$$$" names the temporary file written before it is moved into place.
	/// </summary>
	public static string orgext = ".json";
	public static string encext = ".dat";
	public static string tmpext = ".$$$";
	public static DefaultUnitInfo DefaultUnit = new DefaultUnitInfo();	// 初期おともキャラ

	#region クラス定義

	// JSONシリアライズ化対応基本クラス
	public class appSettingBase {
		public appSettingBase() { }

		// 変数名の取得
		protected string getName<T>(Expression<Func<T>> e) {
			// Reads the member name out of a lambda such as () => Volume, which yields "Volume".
			// The cast throws InvalidCastException when the lambda body is anything other than a
			// plain field or property access.
			MemberExpression body = (MemberExpression)e.Body;
			return body.Member.Name;
		}

		// ファイルの存在チェック
		protected bool Exist(string filename, bool encrypt = false) {
			// True when the stored file exists. A leftover temporary file is renamed into place
			// first, and that also counts as present. The method returns false only when neither
			// name exists or the rename throws.
			string path = Application.persistentDataPath + "/" + filename;
			// The temp name is taken before the encrypted extension is applied. So for
			// "AppOptions.json" with encrypt true, the two names checked are "AppOptions.dat" and
			// "AppOptions.$$$".
			string tmp = path.Replace(orgext, tmpext);
			if (encrypt) { path = path.Replace(orgext, encext); }
			if (File.Exists(path)) { return true; }
			// A temp file with no final file means a save stopped between writing and moving.
			// Promoting it here keeps the newest written data.
			if (File.Exists(tmp)) {
				try {
					File.Move(tmp, path);
					return true;
				} catch (Exception) {
				}
			}
			return false;
		}
		// Jsonの保存
		protected void Save(string filename, bool encrypt = false) {
			// JsonUtility writes public and [Serializable] fields, pretty-printed. Auto-properties
			// and private fields are not written, so file names and Count-style properties never
			// reach the file.
			string text = JsonUtility.ToJson(this, true);
			// Names without ".json", such as the "$TEMPRC$" temp stores, get the extensions
			// appended instead of substituted.
			bool is_org = (filename.IndexOf(orgext) >= 0);
			string path = Application.persistentDataPath + "/" + filename;
			// For example, "AppOptions.json" gives temp "AppOptions.$$$" and, when encrypted,
			// target "AppOptions.dat". "$TEMPRC$" gives "$TEMPRC$.$$$" and "$TEMPRC$.dat".
			string tmp = is_org ? path.Replace(orgext, tmpext) : path + tmpext;
			if (encrypt) {
				path = (is_org ? path.Replace(orgext, encext) : path + encext);
			}
			// Up to saveRetryCount (10) attempts. Any exception from writing, deleting or moving
			// starts the next attempt. If all ten throw, the method returns with the previous
			// final file, or the temp file, left as it was.
			for (int retry = 0; retry < saveRetryCount; retry++) {
				try {
					using (var fs = new FileStream(tmp, FileMode.Create, FileAccess.Write)) {
						using (var sw = new StreamWriter(fs)) {
							sw.WriteLine(encrypt ? crypt.Encrypt(text, true) : text);
							// Closing the writer flushes the text and releases the handle on the
							// temp file before it is renamed.
							sw.Close();
							// File.Move with two arguments throws when the destination exists, so
							// the old file is deleted first. Between these two calls only the temp
							// file holds the data, which is what Exist and Load recover from.
							if (File.Exists(path)) { File.Delete(path); }
							File.Move(tmp, path);
							// Leaves the retry loop after the first successful move.
							break;
						}
					}
				} catch (Exception e) {
				}
			}
		}
		// Jsonの読込
		protected void Load(string filename, bool decrypt = false) {
			bool is_org = (filename.IndexOf(orgext) >= 0);
			string path = Application.persistentDataPath + "/" + filename;
			string tmp = is_org ? path.Replace(orgext, tmpext) : path + tmpext;
			if (decrypt) {
				path = (is_org ? path.Replace(orgext, encext) : path + encext);
			}
			// Uses the same naming as Save so that a file written under encryption is looked up
			// under its ".dat" name.
			bool exist = File.Exists(path);
			// Recovers an interrupted save by promoting the temp file before reading. If the
			// rename throws, the load falls through to Setup.
			if (!exist && File.Exists(tmp)) {
				try {
					File.Move(tmp, path);
					exist = true;
				} catch (Exception e) {
				}
			}
			if (exist) {
				try {
					using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read)) {
						using (var sr = new StreamReader(fs)) {
							string text = sr.ReadToEnd();
							if (decrypt) { text = crypt.Decrypt(text, true); }
							// FromJsonOverwrite only assigns keys present in the text. Fields
							// missing from older files keep their current values, which is why the
							// raw text is passed on next.
							JsonUtility.FromJsonOverwrite(text, this);
							// Subclasses receive the raw text so they can tell a key that is
							// absent from one stored with a default value.
							Fixup(text);
						}
					}
					// Runs after the reader is disposed. Its own saves then write the file without
					// this method's handle still open on it.
					Fixup();
				} catch (Exception e) {
					// Any failure, whether decryption, parsing or an exception thrown inside a
					// Fixup, ends in Setup. Fields already overwritten before the failure keep
					// their loaded values.
					Setup();
				}
			} else {
				// No final or temp file: the section starts from Setup's defaults.
				Setup();
			}
		}

		// セットアップ
		protected virtual void Setup() { }
		// フィックスアップ
		protected virtual void Fixup() { }
		// フィックスアップ
		protected virtual void Fixup(string json) { }
	}


	/// <summary>
	/// Shared by every section for encrypting and decrypting. It is created once, by the first
	/// AppSettings constructor, and reused after that.
	/// </summary>
	public static CryptManager crypt = null;
	/// <summary>
	/// Number of write attempts Save makes before giving up.
	/// </summary>
	private const int saveRetryCount = 10;

	// コンストラクタ
	public AppSettings () {
		// Created only when still null, so building a second AppSettings keeps the existing
		// CryptManager.
		if (crypt == null) crypt = new CryptManager (EngineSingleton<AppClient>.Instance.hoge, EngineSingleton<AppClient>.Instance.fuga);
		
		// Every section starts as an empty instance. Nothing is read from disk until Load or the
		// per-section Load methods run.
		option = new Option ();
		player = new Player ();
		characters = new Characters();
		missionProgressTable = new MissionProgressTable ();
		storycardEnemyTable = new StoryCardEnemyTable ();
		storycardScoreTable = new StoryCardScoreTable ();
		charaItemTable = new CharaItemTable ();
		charaRoomTable = new CharaRoomTable ();
		prmRoomTable = new PrmRoomTable ();
		mansionStatus = new MansionStatus ();
		presentBox = new PresentBox();
		// tempReceipt and tempLoginBonus are static, so each new AppSettings replaces the
		// instances every other holder sees.
		tempReceipt = new TempReceipt();
		tempLoginBonus = new TempLoginBonus ();
	}

	public static AppSettings.TempReceipt tempReceipt { get; set; }
	public static AppSettings.TempLoginBonus tempLoginBonus { get; set; }
	/// <summary>
	/// Each read calls SaveData.Load and then returns the UUID held by SaveData.Access. It runs
	/// again on every access.
	/// </summary>
	private static string NewUUID {
		get {
			SaveData.Load();
			return SaveData.Access.UUID;
		}
	}
	#endregion

	#region プロパティ
	public Option option { get; set; }
	public Player player { get; set; }
	public Characters characters { get; set; }
	public MissionProgressTable missionProgressTable { get; set; }
	public StoryCardEnemyTable storycardEnemyTable { get; set; }
	public StoryCardScoreTable storycardScoreTable { get; set; }
	public CharaItemTable charaItemTable { get; set; }
	public CharaRoomTable charaRoomTable { get; set; }
	public PrmRoomTable prmRoomTable { get; set; }
	public MansionStatus mansionStatus { get; set; }
	public PresentBox presentBox { get; set; }
	#endregion


	//
	public void Save() {
		player.Save ();
		characters.Save ();
	}
	public void SaveCharaItems() {
		charaItemTable.Save ();
	}
	public void SaveCharaRooms() {
		charaRoomTable.Save ();
	}
	public void SavePrmRooms() {
		prmRoomTable.Save ();
	}
	public void SaveMissionProgress() {
		missionProgressTable.Save();
	}
	public void LoadStoryCardEnemy() {
		storycardEnemyTable.Load ();
	}
	public void SaveStoryCardEnemy() {
		storycardEnemyTable.Save ();
	}
	public void LoadStoryCardScore() {
		storycardScoreTable.Load ();
	}
	public void SaveStoryCardScore() {
		storycardScoreTable.Save();
	}
	public void SaveMansionStatus() {
		mansionStatus.Save();
	}
	/// <summary>
	/// reset true rebuilds options from the given UUID, public id and carried-over preferences.
	/// reset false reads the stored encrypted options file.
	/// </summary>
	public void LoadOptions(bool reset=false, string uuid=null, long public_id=0, appSettingOption opt=null) {
		option.Load (reset, uuid, public_id, opt);
	}
	public void SaveOptions() {
		option.Save ();
	}
	/// <summary>
	/// Removes local data: every .json file in the data folder, plus the .dat and .$$$ names
	/// derived from each one found.
	/// </summary>
	public void DeleteLocalSaveData() {
		var json_file = Directory.GetFiles(Application.persistentDataPath, "*.json");
		for (int i = 0; i < json_file.Length; i++) {
			var path = json_file[i];
			if (File.Exists(path)) { File.Delete(path); }
			path = json_file[i].Replace(orgext, encext);
			if (File.Exists(path)) { File.Delete(path); }
			path = json_file[i].Replace(orgext, tmpext);
			if (File.Exists(path)) { File.Delete(path); }
		}
		// The UUID entry in PlayerPrefs is cleared as well.
		if (PlayerPrefs.HasKey(uuidkey)) { PlayerPrefs.DeleteKey(uuidkey); }
		// An empty Uuid makes the next Option.Fixup fetch a new one through NewUUID.
		option.Uuid = string.Empty;
	}
	/// <summary>
	/// With no response, each section reads its own file. With a response, the sections are rebuilt
	/// from the server data instead.
	/// </summary>
	public void Load(WebApiManager.ApiPlayer.Response response=null) {
		if (response == null) {
			option.Load(false);
			// The temp receipt and login-bonus stores are only read on the local path. The
			// story-card enemy table is not loaded here; LoadStoryCardEnemy reads it.
			tempReceipt.Load();
			tempLoginBonus.Load();
			player.Load ();
			characters.Load ();
			missionProgressTable.Load ();
			storycardScoreTable.Load ();
			charaItemTable.Load ();
			charaRoomTable.Load ();
			prmRoomTable.Load ();
			mansionStatus.Load ();

		} else {
			// option is filled first, and its Load(response) saves the options file immediately.
			option.Load (response);
			player.Load (response);
			characters.Load (response.u_unit);
			// Story cards replace the progress list first. The bingo-card overload then appends to
			// that list, so these two calls must stay in this order.
			missionProgressTable.Load (response.u_story_card);
			missionProgressTable.Load (response.u_bingcard, false);
			storycardScoreTable.Load (response.u_story_card_highest_score);
			// charaItemTable sizes itself from AppClient.GetPlayerUnitAll, which is called after
			// player has been loaded from the same response.
			charaItemTable.Load (response.u_chara_item);
			charaRoomTable.Load (response.u_room);
			prmRoomTable.Load (response.u_prm_room);
			mansionStatus.Load (response);
		}
	}

	/// <summary>
	/// 端末で保持する各オプション用データ
	/// </summary>
	[Serializable]
	public class appSettingOption : appSettingBase {
		/// <summary>
		/// Three volume levels, each 1f by default.
		/// </summary>
		public float[] Volume;
		public int[] UnitSort;
		public bool PowerSaving;
		public int FrameRate;
		public bool ParallaxEffect;
		public bool StaminaMaxNotify;
		public bool FpsTicker;
		public string XDebugDate;
		public ulong EnemyOverrideID;
		public int EnemyOverrideLevel;
		public bool DebugFreeSkill;
		public bool DebugAllowSimpleKill;
		public bool DebugShowMemory;
		public ulong[] UnitOverrideID;
		public int[] UnitOverrideLevel;
		public int[] UnitOverrideSkill;
		public ulong GashaOverrideID;

		public appSettingOption() { }
		/// <summary>
		/// Copies each preference from an existing Option. The array fields share references with
		/// the source rather than copying elements.
		/// </summary>
		public appSettingOption(Option opt) {
			this.Volume = opt.Volume;
			this.UnitSort = opt.UnitSort;
			this.PowerSaving = opt.PowerSaving;
			this.FrameRate = opt.FrameRate;
			this.ParallaxEffect = opt.ParallaxEffect;
			this.StaminaMaxNotify = opt.StaminaMaxNotify;
			this.FpsTicker = opt.FpsTicker;
			this.XDebugDate = opt.XDebugDate;
			this.EnemyOverrideID = opt.EnemyOverrideID;
			this.EnemyOverrideLevel = opt.EnemyOverrideLevel;
			this.DebugFreeSkill = opt.DebugFreeSkill;
			this.DebugAllowSimpleKill = opt.DebugAllowSimpleKill;
			this.DebugShowMemory = opt.DebugShowMemory;
			this.UnitOverrideID = opt.UnitOverrideID;
			this.UnitOverrideLevel = opt.UnitOverrideLevel;
			this.UnitOverrideSkill = opt.UnitOverrideSkill;
			this.GashaOverrideID = opt.GashaOverrideID;
		}
	}
	/// <summary>
	/// 端末で保持する各オプション用データ
	/// </summary>
	[Serializable]
	public class Option : appSettingOption {
		/// <summary>
		/// An empty or null UUID is replaced in Fixup by NewUUID, followed by a save.
		/// </summary>
		public string Uuid = null;
		public long PublicId = 0;
		public bool AutoSignIn;
		public int[] CurrentStorycard;  // 最後に選択したストーリーカード
		public int[] FloorCount;        // フロア解放数
		public long BondsRenewedTicks;  // ボンド更新日をシステムTicksで保持
		public bool PuzzleEffect;
		public int TutorialStep;
		public SpotTutorial SpotTutorial = null;
		public int DefaultSceneId = 0;
		public bool RippleEffect = false;
		public int Outline = 0;
		public int Paper = 0;
		public int TapEfx = 0;

		/// <summary>
		/// Saved with encryption, so on disk it is "AppOptions.dat" with "AppOptions.$$$" as its
		/// temp name.
		/// </summary>
		private string file = "AppOptions.json";
		public Option() { }
		/// <summary>
		/// Checks for the encrypted options file or a recoverable temp copy.
		/// </summary>
		public bool IsExist { get { return Exist(file, true); } }
		public void Save() {
			Save(file, true);
		}
		/// <summary>
		/// reset true skips the file and writes fresh defaults. reset false loads the file and then
		/// patches fields that older or partial files may leave null or zero.
		/// </summary>
		public void Load(bool reset=false, string uuid=null, long public_id=0, appSettingOption opt=null) {
			if (reset) {
				setup(uuid, public_id, opt);
			} else {
				Load(file, true);

				// Default fill for fields that the load left null or zero.
				if (Volume == null) { Volume = new float[] { 1f, 1f, 1f }; }
				if (UnitSort == null) { UnitSort = new int[2]; }   // 0:デフォルト 1:逆順
				// An empty CurrentStorycard array is replaced too, since later code reads both the
				// card id and the mission id.
				if (CurrentStorycard == null || CurrentStorycard.Length == 0) { CurrentStorycard = new int[] { 1, 0 }; }
				if (FloorCount == null) { FloorCount = new int[] { 1, 1 }; }
				// A frame rate of 0 is treated as unset and becomes 60.
				if (FrameRate == 0) { FrameRate = 60; }
				if (SpotTutorial == null) SpotTutorial = new SpotTutorial();
			}
		}
		public void Load(WebApiManager.ApiPlayer.Response response) {
			//コマンド関連
			WebApiManager.U_StoryCardSet story_card = response.u_story_card_set;
			// The last selected story card and mission come from the server's unit set.
			CurrentStorycard = new int[] { story_card.story_card_id, story_card.mission_id };

			// 解放されている屋敷の個数確認
			WebApiManager.U_Room[] rooms = response.u_room;
			int rooms_num = rooms.Length;
			// フロア毎に解放対象の部屋の数をカウントし８部屋揃っていたらフロアは解放
			// フロア数のみAppOptions.jsonに保存されているため毎度の解放チェックが必要
			int[] rooms_count = new int[3]; // フロアの部屋数カウンタ
			for (int i = 0; i < rooms_num; i++) {
				if (rooms[i].is_release) {
					// A room number's hundreds digit gives its floor, so room 205 counts toward
					// floor index 1.
					int fn = (rooms[i].room_no / 100) - 1;
					// A floor needs eight released rooms to unlock the next floor.
					if (++rooms_count[fn] >= 8) {
						// Floor index fn fully released means floor fn + 2 is reachable. For
						// example, all eight rooms 101 to 108 released makes 2 floors available.
						int new_flr = fn + 1 + 1;
						if (new_flr > FloorCount[0]) {
							// The count only rises here and is capped at 3; a fully released third
							// floor would give 4, which becomes 3.
							FloorCount[0] = System.Math.Min(new_flr, 3);
						}
					}
				}
			}
			// The second FloorCount entry mirrors the first after every server refresh.
			FloorCount[1] = FloorCount[0];

			// Saves immediately, so the recomputed floor count persists even when later sections
			// fail to load.
			Save();
		}
		protected override void Setup() {
			// Runs when the options file is missing or unreadable. It starts a new identity with
			// public id 0 and no carried-over preferences.
			setup (
				NewUUID,
				0,
				null
			);
		}
		/// <summary>
		/// Resets every option. Device preferences come from opt when given; otherwise defaults are
		/// used, with parallax following gyroscope support. Tutorial, scene, effect and story-card
		/// progress always restart.
		/// </summary>
		private void setup(string uuid, long public_id, appSettingOption opt) {
			Uuid = uuid;
			PublicId = public_id;
			AutoSignIn = true;
			Volume = opt != null ? opt.Volume : new float[] { 1f, 1f, 1f };
			UnitSort = opt != null ? opt.UnitSort : new int[2];
			CurrentStorycard = new int[] { 1, 0 };  // Card ID, Mission ID
			FloorCount = new int[] { 1, 1 };
			PuzzleEffect = true;
			PowerSaving = opt != null ? opt.PowerSaving : false;
			FrameRate = opt != null ? opt.FrameRate : 60;
			ParallaxEffect = opt != null ? opt.ParallaxEffect : SystemInfo.supportsGyroscope;
			StaminaMaxNotify = opt != null ? opt.StaminaMaxNotify : true;
			TutorialStep = 1;
			SpotTutorial = new SpotTutorial();
			DefaultSceneId = 0;
			RippleEffect = false;
			FpsTicker = opt != null ? opt.FpsTicker : false;
			Outline = 0;
			Paper = 0;
			TapEfx = 0;
			XDebugDate = opt != null ? opt.XDebugDate : null;
			EnemyOverrideID = opt != null ? opt.EnemyOverrideID : 0;
			EnemyOverrideLevel = opt != null ? opt.EnemyOverrideLevel : 1;
			DebugFreeSkill = opt != null ? opt.DebugFreeSkill : false;
			DebugAllowSimpleKill = opt != null ? opt.DebugAllowSimpleKill : false;
			DebugShowMemory = opt != null ? opt.DebugShowMemory : false;
			UnitOverrideID = opt != null ? opt.UnitOverrideID : new ulong[6];
			UnitOverrideLevel = opt != null ? opt.UnitOverrideLevel : new int[6];
			UnitOverrideSkill = opt != null ? opt.UnitOverrideSkill : new int[6];
			// The new options are written before SaveData.Delete runs. NewUUID, used by Setup, has
			// already read the UUID from SaveData by then.
			Save();

			SaveData.Delete();
		}
		/// <summary>
		/// Keys absent from the stored JSON get their defaults here. FromJsonOverwrite would
		/// otherwise leave ParallaxEffect false and the override arrays null.
		/// </summary>
		protected override void Fixup(string json) {
			// Text search on the raw JSON, so only the key's presence matters, not its value.
			if (json.IndexOf("ParallaxEffect") < 0) { ParallaxEffect = SystemInfo.supportsGyroscope; }
			// The three unit override arrays default to six zeroed entries each.
			if (json.IndexOf("UnitOverrideID") < 0) { UnitOverrideID = new ulong[6]; }
			if (json.IndexOf("UnitOverrideLevel") < 0) { UnitOverrideLevel = new int[6]; }
			if (json.IndexOf("UnitOverrideSkill") < 0) { UnitOverrideSkill = new int[6]; }
		}
		protected override void Fixup() {
			// A file without a UUID is given one, saved again, and SaveData is deleted, the same
			// sequence as a fresh setup.
			if (string.IsNullOrEmpty(Uuid)) {
				Uuid = NewUUID;
				Save();

				SaveData.Delete();
			}
			// Older single-element CurrentStorycard arrays are padded to card id plus mission id
			// 0.
			if (CurrentStorycard.Length == 1) {
				CurrentStorycard = new int[] { CurrentStorycard[0], 0 };
			}
		}
	}
	/// <summary>
	/// プレイヤー用データ
	/// </summary>
	[Serializable]
	public class Player : appSettingBase {
		public string Name;     // プレイヤー名
		public ulong Exp;       // プレイヤー経験値
		public int Coins;       // 所有コイン
		public int Diamonds;    // ダイヤモンド（無償ダイヤのみ）
		public int PaidDiamonds;    // ダイヤモンド（有料ダイヤのみ）
		public int Stamina;     // スタミナ
		public long StaminaTimer;   // スタミナタイマー用時刻の保存バイナリ変換値
		public int ShoppingPoint;
		public int GoldTicket;
		public int SilverTicket;
		public int SkillTicket;
		public int LevelTicket;
		public int BondsTicket;
		public int BoostTicket1;
		public int BoostTicket2;
		public int BoostTicket3;
		public int BoostTicket4;
		public string Greetings;    // あいさつ
		public int Bene;        // おべんと（ガチャ回数ポイント）
		public ulong HighestScore;   // 最高スコア
		public int TutorialProgress;    // チュートリアルの進行状態
		public bool TutorialGashadecideFlag;    // チュートリアルガチャ確認フラグ
		public string Birthday;
		public ulong LeaderCharaID; // リーダーキャラのID
		public ulong SubCharaID;    // サブキャラのID
		public ulong FavoriteCharaID;    // お気に入り登録したキャラのID
		public UnitList Units;  // 所有キャラ
		public ItemList Items;  // 所有アイテム
		public PrmItemList PrmItems;    // 所有プレミアムアイテム
		public TicketList Tickets;  // 所有チケット
		public TreasureBoxList TreasureBox;	// 所有宝箱
		public UnitSkillTicketList UnitSkillTickets;	// 所有キャラスキル強化チケット
		public ProductList Products;	//商品購入数
		/// <summary>
		/// Read unencrypted, as "PlayerSettings.json".
		/// </summary>
		private string file = "PlayerSettings.json";
		public Player() { }
		public void Save() {
		}
		/// <summary>
		/// Loads the file, or Setup defaults, then runs each setup helper so that null lists and
		/// zero character ids are filled in.
		/// </summary>
		public void Load() {
			Load(file);
			setupCharaID();
			// setupUnits also drops unit ids unknown to the character database and re-sorts the
			// rest.
			setupUnits();
			setupItems();
			setupPrmItems();
			setupTickets();
			setupTreasureBox();
			setupUnitSkillTickets();
		}
		/// <summary>
		/// Each sub-list is replaced by the server array, since the helpers are called with _add
		/// false.
		/// </summary>
		public void Load(WebApiManager.ApiPlayer.Response response) {
			LoadPlayer(response.u_player, true);
			LoadUnitSet(response.u_unit_set);
			LoadUnitFavorite(response.u_unit_favorite);
			LoadUnits(response.u_unit);
			LoadUnitSkillTickets(response.u_unit_skill_ticket);
			LoadItems(response.u_item);
			LoadPrmItems(response.u_prm_item);
			LoadTickets(response.u_gasha_ticket);
			LoadTreasureBox(response.u_treasure_box);
			LoadProduct(response.u_product);
		}
		/// <summary>
		/// isUpdateCoin false keeps the locally held Coins value while every other field is taken
		/// from the server.
		/// </summary>
		public void LoadPlayer(WebApiManager.U_Player u_player, bool isUpdateCoin=true) {
			Name = u_player.player_name;
			if(isUpdateCoin){
				Coins = u_player.coin;
			}
			Diamonds = u_player.free_dia;
			PaidDiamonds = u_player.dia;
			// Stamina includes any overflow above the normal cap.
			Stamina = u_player.stamina + u_player.stamina_over;
			// Seconds already spent in the current recovery cycle. For example, a 300-second
			// recovery time with 120 seconds to the next point gives 180.
			long seconds = ResourceManager.GlobalDatabase.GetGlobalSettings().StaminaRecoveryTime - u_player.stamina_next_recovery_time;
			// Stored as the moment the cycle began, now minus those seconds, in DateTime.ToBinary
			// form.
			StaminaTimer = DateTime.Now.AddSeconds(-seconds).ToBinary();
			ShoppingPoint = u_player.shopping_point;
			GoldTicket = u_player.gold_ticket;
			SilverTicket = u_player.silver_ticket;
			SkillTicket = u_player.skill_ticket;
			LevelTicket = u_player.level_ticket;
			BondsTicket = u_player.bonds_ticket;
			BoostTicket1 = u_player.boost_ticket_1;
			BoostTicket2 = u_player.boost_ticket_2;
			BoostTicket3 = u_player.boost_ticket_3;
			BoostTicket4 = u_player.boost_ticket_4;
			Greetings = u_player.greetings;
			Bene = u_player.bene;
			HighestScore = u_player.highest_score;
			TutorialProgress = u_player.tutorial_progress;
			TutorialGashadecideFlag = u_player.tutorial_gashadecide_flag;
			Birthday = u_player.birthday;
		}
		public void LoadUnitSet(WebApiManager.U_UnitSet u_unit_set) {
			LeaderCharaID = u_unit_set.leader_unit_id;
			SubCharaID = u_unit_set.sub_unit_id;
		}
		public void LoadUnitFavorite(WebApiManager.U_UnitFavorite u_unit_favorite) {
			FavoriteCharaID = u_unit_favorite.unit_id;
		}
		public void LoadUnits(WebApiManager.U_Unit[] u_unit, bool _add=false) {
			setupUnits(u_unit, _add);
		}
		public void LoadItems(WebApiManager.U_Item[] u_item, bool _add=false) {
			setupItems(u_item, _add);
		}
		public void LoadPrmItems(WebApiManager.U_PrmItem[] u_prm_item, bool _add=false) {
			setupPrmItems(u_prm_item, _add);
		}
		public void LoadTickets(WebApiManager.U_GashaTicket[] u_gasha_ticket, bool _add=false) {
			setupTickets(u_gasha_ticket, _add);
		}
		public void LoadTreasureBox(WebApiManager.U_TreasureBox[] u_treasure_box, bool _add=false) {
			setupTreasureBox(u_treasure_box, _add);
		}
		public void LoadUnitSkillTickets(WebApiManager.U_UnitSkillTicket[] u_unit_skill_ticket, bool _add=false) {
			setupUnitSkillTickets(u_unit_skill_ticket, _add);
		}
		public void LoadProduct(WebApiManager.U_Product[] u_product) {
			setupProducts(u_product);
		}
		/// <summary>
		/// Fresh player defaults: every counter is zero and stamina starts at 5. The helpers then
		/// add the default unit, item and ticket sets.
		/// </summary>
		protected override void Setup() {
			Name = string.Empty;
			Exp = 0;
			Coins = 0;
			Diamonds = 0;
			PaidDiamonds = 0;
			Stamina = 5;
			StaminaTimer = 0;
			ShoppingPoint = 0;
			GoldTicket = 0;
			SilverTicket = 0;
			SkillTicket = 0;
			LevelTicket = 0;
			BondsTicket = 0;
			BoostTicket1 = 0;
			BoostTicket2 = 0;
			BoostTicket3 = 0;
			BoostTicket4 = 0;
			Greetings = string.Empty;
			Bene = 0;
			HighestScore = 0;
			TutorialProgress = 0;
			TutorialGashadecideFlag = false;
			Birthday = string.Empty;
			setupCharaID();
			setupUnits();
			setupItems();
			setupPrmItems();
			setupTickets();
			setupTreasureBox();
			setupUnitSkillTickets();
			setupProducts();
		}
		/// <summary>
		/// Called after a successful file load. It turns a null greeting into an empty string and
		/// filters the stored item ids.
		/// </summary>
		protected override void Fixup() {
			if (Greetings == null) {
				Greetings = string.Empty;
			}
			Items.Fixup();
		}
		// 名前セット
		public void SetName(string name) {
			Name = name;
		}
		// あいさつ文セット
		public void SetGreetings(string greetings) {
			Greetings = greetings;
		}
		// 誕生日セット
		public void SetBirthday(string birthday) {
			Birthday = birthday;
		}
		// PlayerDataを設定
		public void SetData(PlayerData data) {
			Exp = data.Exp;
			Coins = data.Coins;
			Diamonds = data.Diamonds;
			PaidDiamonds = data.PaidDiamonds;
			Stamina = data.Stamina;
			StaminaTimer = data.StaminaTimer.ToBinary();
			ShoppingPoint = data.ShoppingPoint;
			GoldTicket = data.GoldTicket;
			SilverTicket = data.SilverTicket;
			SkillTicket = data.SkillTicket;
			LevelTicket = data.LevelTicket;
			BondsTicket = data.BondsTicket;
			BoostTicket1 = data.BoostTicket1;
			BoostTicket2 = data.BoostTicket2;
			BoostTicket3 = data.BoostTicket3;
			BoostTicket4 = data.BoostTicket4;
			Bene = data.Bene;
			HighestScore = data.HighestScore;
			TutorialProgress = data.TutorialProgress;
			TutorialGashadecideFlag = data.TutorialGashadecideFlag;
			LeaderCharaID = data.LeaderCharaID;
			SubCharaID = data.SubCharaID;
		}

		// キャラIDのセットアップ
		private void setupCharaID() {
			// A zero id means unset and falls back to the default companion units. The favourite
			// defaults to the leader.
			if (LeaderCharaID == 0) { LeaderCharaID = DefaultUnit.Leader; }
			if (SubCharaID == 0) { SubCharaID = DefaultUnit.Sub; }
			if (FavoriteCharaID == 0) { FavoriteCharaID = DefaultUnit.Leader; }
		}
		// 所有ユニットのセットアップ
		private void setupUnits(WebApiManager.U_Unit[] u_unit=null, bool _add=false) {
			if (Units == null) {
				Units = new UnitList();
			}
			if (u_unit!=null) {
				Units.Setup(u_unit, _add);
			} else {
				Units.Setup();
			}
			Units.Fixup();
		}
		// 所有ユニットの検索
		public ulong FindUnit(ulong unit_id) {
			// Returns the id when owned, or 0 when not, since 0 is the default ulong.
			return Units.Find(unit_id);
		}
		// 所有ユニットの追加
		public void SetUnit(ulong unit_id) {
			Units.Set(unit_id);
		}
		// 所有ユニットの削除
		public void RemoveUnit(ulong unit_id) {
			Units.Remove(unit_id);
		}
		// 最小セットに戻す
		public void ResetToMinimumUnit() {
			Units.ResetToMinimum();
		}
		// 所有アイテムのセットアップ
		private void setupItems(WebApiManager.U_Item[] u_item=null, bool _add=false){
			if (Items == null) {
				Items = new ItemList ();
			}
			if (u_item!=null) {
				Items.Setup (u_item, _add);
			}
			if (Items.Ids == null) {
				Items.Setup();
			}
		}
		// 所有アイテムの検索
		public int FindItem(int item_id) {
			return Items.Find (item_id);
		}
		// 所有アイテムの作成
		public void SetItem(int item_id) {
			Items.Set (item_id);
		}
		// 所有プレミアムアイテムのセットアップ
		private void setupPrmItems(WebApiManager.U_PrmItem[] u_prm_item=null, bool _add=false){
			if (PrmItems == null) {
				PrmItems = new PrmItemList ();
			}
			if (u_prm_item!=null) {
				PrmItems.Setup (u_prm_item, _add);
			}
			if (PrmItems.Ids == null) {
				PrmItems.Setup ();
			}
		}
		// 所有プレミアムアイテムの検索
		public int FindPrmItem(int item_id) {
			return PrmItems.Find (item_id);
		}
		// 所有プレミアムアイテムの作成
		public void SetPrmItem(int item_id) {
			PrmItems.Set (item_id);
		}
		// チケットのセットアップ
		private void setupTickets(WebApiManager.U_GashaTicket[] u_gasha_ticket=null, bool _add=false){
			if (Tickets == null) {
				Tickets = new TicketList ();
			}
			if (u_gasha_ticket!=null) {
				Tickets.Setup (u_gasha_ticket, _add);
			}
			if (Tickets.ticket == null) {
				Tickets.Setup ();
			}
		}
		// チケットの検索
		public TicketList.Ticket FindTicket(int ticket_id) {
			return Tickets.Find (ticket_id);
		}
		// チケットを消費
		public void SetTicket(int ticket_id, int num) {
			// Adds num to an existing ticket's count, or creates the ticket with num as its count.
			Tickets.Set (ticket_id, num);
		}
		// 宝箱のセットアップ
		private void setupTreasureBox(WebApiManager.U_TreasureBox[] u_treasure_box=null, bool _add=false){
			if (TreasureBox == null) {
				TreasureBox = new TreasureBoxList ();
			}
			if (u_treasure_box!=null) {
				TreasureBox.Setup (u_treasure_box, _add);
			}
			if (TreasureBox.TreasureBox == null) {
				TreasureBox.Setup ();
			}
		}
		// 宝箱の検索
		public WebApiManager.U_TreasureBox FindTreasureBox(int treasure_box_id) {
			return TreasureBox.Find (treasure_box_id);
		}
		// 宝箱を設定
		public void SetTreasureBox(int treasure_box_id, int num) {
			TreasureBox.Set (treasure_box_id, num);
		}
		// キャラスキル強化チケットのセットアップ
		private void setupUnitSkillTickets(WebApiManager.U_UnitSkillTicket[] u_unit_skill_ticket=null, bool _add=false){
			if (UnitSkillTickets == null) {
				UnitSkillTickets = new UnitSkillTicketList ();
			}
			if (u_unit_skill_ticket!=null) {
				UnitSkillTickets.Setup (u_unit_skill_ticket, _add);
			}
			if (UnitSkillTickets.ticket == null) {
				UnitSkillTickets.Setup ();
			}
		}
		// キャラスキル強化チケットの検索
		public UnitSkillTicketList.Ticket FindTicket(ulong unit_skill_ticket_id) {
			return UnitSkillTickets.Find (unit_skill_ticket_id);
		}
		// キャラスキル強化チケットを設定
		public void SetUnitSkillTicket(ulong unit_skill_ticket_id, int num) {
			UnitSkillTickets.Set (unit_skill_ticket_id, num);
		}
		// 商品のセットアップ
		private void setupProducts(WebApiManager.U_Product[] u_product=null, bool _add=false){
			if (Products == null) {
				Products = new ProductList ();
			}
			if (Products!=null) {
				Products.Setup (u_product);
			}
		}
		// 商品の検索
		public WebApiManager.U_Product FindProduct(int product_id) {
			return Products.Find (product_id);
		}

	}
	/// <summary>
	/// Purchase counts per product, merged by product_id.
	/// </summary>
	[Serializable]
	public class ProductList {
		public WebApiManager.U_Product[] product;
		/// <summary>
		/// Starts from an empty array when none is stored. A null or empty input leaves the list
		/// unchanged.
		/// </summary>
		public void Setup(WebApiManager.U_Product[] u_product=null) {
			if (product == null) {
				product = new WebApiManager.U_Product[0];
			}
			if (u_product != null && u_product.Length > 0) {
				List<WebApiManager.U_Product> list = new List<WebApiManager.U_Product>(product);
				for (var i = 0; i < u_product.Length; i++) {
					// Existing entries have their purchase_num overwritten. Unknown products are
					// appended as new U_Product objects, so the list never shares the server's
					// instances.
					int v = list.FindIndex (c => c.product_id == u_product [i].product_id);
					if (v < 0) {
						list.Add(new WebApiManager.U_Product() {
							product_id = u_product [i].product_id,
							purchase_num = u_product [i].purchase_num
						});
					} else {
						list [v].purchase_num = u_product[i].purchase_num;
					}
				}
				product = list.ToArray ();
			}
		}
		public WebApiManager.U_Product Find(int product_id) {
			// Returns null when the product is not in the list.
			return Array.Find (product, c => c.product_id == product_id);
		}
	}
	/// <summary>
	/// Ids of owned units, kept in the database's OrderNo order once Fixup or a change has run.
	/// </summary>
	[Serializable]
	public class UnitList {
		/// <summary>
		/// The minimum set of two default units, leader then sub, used when nothing is stored and
		/// by ResetToMinimum.
		/// </summary>
		static ulong[] ids = new ulong[] {
			DefaultUnit.Leader,
			DefaultUnit.Sub
		};
		public ulong[] Ids;
		/// <summary>
		/// _add true merges server ids into Ids without duplicates, and Ids must already be
		/// non-null. _add false replaces Ids with the server ids in their given order.
		/// </summary>
		public void Setup(WebApiManager.U_Unit[] u_unit=null, bool _add=false) {
			if (u_unit != null) {
				if (_add) {
					if (u_unit.Length > 0) {
						List<ulong> list = new List<ulong>(Ids);
						for (var i = 0; i < u_unit.Length; i++) {
							if (list.IndexOf (u_unit [i].unit_id) < 0) {
								list.Add (u_unit [i].unit_id);
							}
						}
						Ids = list.ToArray ();
					}
				} else {
					Ids = new ulong[u_unit.Length];
					for (var i = 0; i < Ids.Length; i++) {
						Ids [i] = u_unit [i].unit_id;
					}
				}
			}
			// Falls back to a copy of the two default ids, so the static array is never handed
			// out.
			if (Ids == null) {
				Ids = new ulong[ids.Length];
				for (var i = 0; i < Ids.Length; i++) {
					Ids [i] = ids[i];
				}
			}
		}
		/// <summary>
		/// Compacts Ids in place, keeping only ids the character database returns data for. For
		/// example, [A, X, B] with X unknown becomes [A, B].
		/// </summary>
		public void Fixup() {
			int c = 0;
			for (int i = 0; i < Ids.Length; i++) {
				UnitInfo unit = ResourceManager.CharacterDatabase.GetUnitData(Ids[i]);
				if (unit != null) {
					Ids[c++] = Ids[i];
				}
			}
			// Shrinks the array only when something was dropped.
			if (c != Ids.Length) {
				Array.Resize(ref Ids, c);
			}
			// Sorting after filtering means the comparer only meets ids that have database
			// entries.
			sort();
		}
		public ulong Find(ulong unit_id) {
			return Array.Find (Ids, c => c == unit_id);
		}
		public void Set(ulong unit_id) {
			var id = Find (unit_id);
			// A Find result of 0 means not owned, so adding an id that is already present does
			// nothing.
			if (id == 0) {
				var len = Ids.Length;
				Array.Resize (ref Ids, len+1);
				Ids [len] = unit_id;
				sort();
			}
		}
		public void Remove(ulong unit_id) {
			if (Array.IndexOf (Ids, unit_id) < 0) {
				return;
			}
			// The new array is one shorter, so the id must appear exactly once for the copy to
			// fit.
			var ids = new ulong[Ids.Length-1];
			int new_i = 0;
			for (int i = 0; i < Ids.Length; i++) {
				if (Ids[i] != unit_id) {
					ids [new_i] = Ids [i];
					new_i++;
				}
			}
			Ids = ids;
			sort();
		}
		/// <summary>
		/// Resets to the two default units without re-sorting.
		/// </summary>
		public void ResetToMinimum() {
			Ids = new ulong[2];
			for (int i = 0; i < Ids.Length; i++) {
				Ids [i] = ids[i];
			}
		}

		// 図鑑Noでソート
		private void sort() {
			// Orders by the database OrderNo, ascending. Every id must resolve to a UnitInfo for
			// the comparer to run.
			Array.Sort(Ids, (a, b) => {
				UnitInfo a_info = ResourceManager.CharacterDatabase.GetUnitData(a);
				UnitInfo b_info = ResourceManager.CharacterDatabase.GetUnitData(b);
				var ao = a_info.OrderNo;
				var bo = b_info.OrderNo;
				return ao == bo ? 0 : (ao > bo ? 1 : -1);
			});
		}
	}
	/// <summary>
	/// Ids of owned items, merged from the server or seeded from the built-in list.
	/// </summary>
	[Serializable]
	public class ItemList {
		/// <summary>
		/// Default item ids given to a new player.
		/// </summary>
		static int[] ids = new int[] {
			100100,
			100110,
			100120,
			100130,
			100140,
			100400,
			100410,
			100420,
			100430,
			100440,
			100500,
			100510,
			100520,
			100530,
			100540,
			100700,
			100710,
			100720,
			100730,
			100740
		};
		public int[] Ids;
		/// <summary>
		/// Same merge rules as UnitList.Setup: add mode appends unseen ids to a non-null Ids, and
		/// replace mode copies the server ids.
		/// </summary>
		public void Setup(WebApiManager.U_Item[] u_item=null, bool _add=false) {
			if (u_item != null) {
				if (_add) {
					if (u_item.Length > 0) {
						List<int> list = new List<int>(Ids);
						for (var i = 0; i < u_item.Length; i++) {
							if (list.IndexOf (u_item [i].item_id) < 0) {
								list.Add (u_item [i].item_id);
							}
						}
						Ids = list.ToArray ();
					}
				} else {
					Ids = new int[u_item.Length];
					for (var i = 0; i < Ids.Length; i++) {
						Ids [i] = u_item [i].item_id;
					}
				}
			}
			if (Ids == null) {
				Ids = new int[ids.Length];
				for (var i = 0; i < Ids.Length; i++) {
					Ids [i] = ids[i];
				}
			}
		}
		public void Fixup() {
			if (Ids != null) {
				List<int> list = new List<int>();
				for (var i = 0; i < Ids.Length; i++) {
					// Keeps only ids above 100000. For example, [5, 100000, 100110] becomes
					// [100110].
					if (Ids[i] >= 100000 && Ids[i] != 100000) {
						list.Add(Ids[i]);
					}
				}
				Ids = list.ToArray();
				// If filtering leaves nothing, the list is rebuilt from the default ids.
				if (Ids.Length == 0) {
					Ids = null;
					Setup();
				}
			}
		}
		public int[] GetAll() {
			return Ids;
		}
		/// <summary>
		/// Returns the id when owned, or 0 when not.
		/// </summary>
		public int Find(int item_id) {
			return Array.Find (Ids, c => c == item_id);
		}
		public void Set(int item_id) {
			var id = Find (item_id);
			// Appends only when Find returns 0, so existing ids are not duplicated.
			if (id == 0) {
				var len = Ids.Length;
				Array.Resize (ref Ids, len+1);
				Ids [len] = item_id;
			}
		}
		/// <summary>
		/// Picks one owned wallpaper uniformly at random. Random.Range with integer bounds never
		/// returns num itself.
		/// </summary>
		public int GetRandomWallpaper() {
			List<int> item = new List<int>();
			for(var j=0; j<Ids.Length; j++) {
				var item_info= ResourceManager.ItemDatabase.GetInfo(Ids[j]);
				if(item_info!=null && item_info.IsWallpaper)
				{
					item.Add(Ids[j]);
				}
			}
			var num = item.Count;
			if (num == 0) {
				// With no owned wallpaper the result is 100000.
				return 100000;
			}
			var id = UnityEngine.Random.Range(0, num);
			return item[id];
		}
		public int GetRandomFurniture() {
			List<int> item = new List<int>();
			for(var j=0; j<Ids.Length; j++) {
				var item_info= ResourceManager.ItemDatabase.GetInfo(Ids[j]);
				if(item_info!=null && item_info.IsFurniture)
				{
					item.Add(Ids[j]);
				}
			}
			var num = item.Count;
			if (num == 0) {
				// With no owned furniture the result is 0.
				return 0;
			}
			var id = UnityEngine.Random.Range(0, num);
			return item[id];
		}
	}
	[Serializable]
	public class PrmItemList {
		/// <summary>
		/// Premium items start with no default ids.
		/// </summary>
		static int[] ids = new int[] { };
		public int[] Ids;
		public void Setup(WebApiManager.U_PrmItem[] u_prm_item=null, bool _add=false) {
			if (u_prm_item != null) {
				if (_add) {
					if (u_prm_item.Length > 0) {
						List<int> list = new List<int>(Ids);
						for (var i = 0; i < u_prm_item.Length; i++) {
							if (list.IndexOf (u_prm_item [i].prm_item_id) < 0) {
								list.Add (u_prm_item [i].prm_item_id);
							}
						}
						Ids = list.ToArray ();
					}
				} else {
					Ids = new int[u_prm_item.Length];
					for (var i = 0; i < Ids.Length; i++) {
						Ids [i] = u_prm_item [i].prm_item_id;
					}
				}
			}
			if (Ids == null) {
				Ids = new int[ids.Length];
				for (var i = 0; i < Ids.Length; i++) {
					Ids [i] = ids[i];
				}
			}
		}
		/// <summary>
		/// An empty array is replaced with a fresh empty default through Setup.
		/// </summary>
		public void Fixup() {
			if (Ids != null) {
				if (Ids.Length == 0) {
					Ids = null;
					Setup();
				}
			}
		}
		public int[] GetAll() {
			return Ids;
		}
		public int Find(int item_id) {
			return Array.Find (Ids, c => c == item_id);
		}
		public void Set(int item_id) {
			var id = Find (item_id);
			if (id == 0) {
				var len = Ids.Length;
				Array.Resize (ref Ids, len+1);
				Ids [len] = item_id;
			}
		}
	}
	[Serializable]
	public class TicketList {
		/// <summary>
		/// Default gasha ticket id. It is created with a count of 1 by the Ticket constructor's
		/// default.
		/// </summary>
		static int[] ids = new int[] {
			1009
		};
		public Ticket[] ticket;
		/// <summary>
		/// Add mode overwrites the count of a known ticket with the server value and appends
		/// unknown tickets. Replace mode rebuilds the array from the server list.
		/// </summary>
		public void Setup(WebApiManager.U_GashaTicket[] u_gasha_ticket=null, bool _add=false) {
			if (u_gasha_ticket != null) {
				if (_add) {
					if (u_gasha_ticket.Length > 0) {
						List<Ticket> list = new List<Ticket>(ticket);
						for (var i = 0; i < u_gasha_ticket.Length; i++) {
							var v = list.Find (c => c.id == u_gasha_ticket [i].gasha_ticket_id);
							if (v == null) {
								list.Add (new Ticket (u_gasha_ticket [i]));
							} else {
								v.num = u_gasha_ticket [i].gasha_ticket_num;
							}
						}
						ticket = list.ToArray ();
					}
				} else {
					ticket = new Ticket[u_gasha_ticket.Length];
					for (var i = 0; i < ticket.Length; i++) {
						ticket [i] = new Ticket (u_gasha_ticket [i]);
					}
				}
			}
			if (ticket == null) {
				ticket = new Ticket[ids.Length];
				for (var i = 0; i < ticket.Length; i++) {
					ticket [i] = new Ticket (ids [i]);
				}
			}
		}
		/// <summary>
		/// Guarantees a non-null array for Find and Set.
		/// </summary>
		public void Fixup() {
			if (ticket == null) {
				ticket = new Ticket[0];
			}
		}
		public Ticket Find(int ticket_id) {
			return Array.Find (ticket, c => c.id == ticket_id);
		}
		/// <summary>
		/// Unlike Setup, which overwrites counts, Set adds num to an existing ticket. A negative
		/// num lowers the count.
		/// </summary>
		public void Set(int ticket_id, int num) {
			var t = Find (ticket_id);
			if (t == null) {
				var l = ticket.Length;
				Array.Resize (ref ticket, l+1);
				ticket [l] = new Ticket ();
				ticket [l].id = ticket_id;
				ticket [l].num = num;
			} else {
				t.num += num;
			}
		}
		[Serializable]
		public class Ticket {
			public int id;
			public int num;
			public Ticket() { }
			/// <summary>
			/// _num defaults to 1, which is what the default ticket list relies on.
			/// </summary>
			public Ticket(int _id, int _num=1) {
				id = _id;
				num = _num;
			}
			public Ticket(WebApiManager.U_GashaTicket ticket) {
				id = ticket.gasha_ticket_id;
				num = ticket.gasha_ticket_num;
			}
		}
	}
	/// <summary>
	/// Skill-upgrade tickets keyed by ulong id, using the same merge and add rules as TicketList,
	/// with no default tickets.
	/// </summary>
	[Serializable]
	public class UnitSkillTicketList {
		static ulong[] ids = new ulong[] { };
		public Ticket[] ticket;
		public void Setup(WebApiManager.U_UnitSkillTicket[] u_unit_skill_ticket=null, bool _add=false) {
			if (u_unit_skill_ticket != null) {
				if (_add) {
					if (u_unit_skill_ticket.Length > 0) {
						List<Ticket> list = new List<Ticket>(ticket);
						for (var i = 0; i < u_unit_skill_ticket.Length; i++) {
							var v = list.Find (c => c.id == u_unit_skill_ticket [i].unit_skill_ticket_id);
							if (v == null) {
								list.Add (new Ticket (u_unit_skill_ticket [i]));
							} else {
								v.num = u_unit_skill_ticket [i].unit_skill_ticket_num;
							}
						}
						ticket = list.ToArray ();
					}
				} else {
					ticket = new Ticket[u_unit_skill_ticket.Length];
					for (var i = 0; i < ticket.Length; i++) {
						ticket [i] = new Ticket (u_unit_skill_ticket [i]);
					}
				}
			}
			if (ticket == null) {
				ticket = new Ticket[ids.Length];
				for (var i = 0; i < ticket.Length; i++) {
					ticket [i] = new Ticket (ids [i]);
				}
			}
		}
		public void Fixup() {
			if (ticket == null) {
				ticket = new Ticket[0];
			}
		}
		/// <summary>
		/// Returns null when no ticket has this id.
		/// </summary>
		public Ticket Find(ulong unit_skill_ticket_id) {
			return Array.Find (ticket, c => c.id == unit_skill_ticket_id);
		}
		/// <summary>
		/// Adds num to an existing ticket's count, or appends a new ticket holding num.
		/// </summary>
		public void Set(ulong unit_skill_ticket_id, int num) {
			var t = Find (unit_skill_ticket_id);
			if (t == null) {
				var l = ticket.Length;
				Array.Resize (ref ticket, l+1);
				ticket [l] = new Ticket ();
				ticket [l].id = unit_skill_ticket_id;
				ticket [l].num = num;
			} else {
				t.num += num;
			}
		}
		[Serializable]
		public class Ticket {
			public ulong id;
			public int num;
			public Ticket() { }
			public Ticket(ulong _id, int _num=1) {
				id = _id;
				num = _num;
			}
			public Ticket(WebApiManager.U_UnitSkillTicket u_unit_skill_ticket) {
				id = u_unit_skill_ticket.unit_skill_ticket_id;
				num = u_unit_skill_ticket.unit_skill_ticket_num;
			}
		}
	}
	/// <summary>
	/// Treasure boxes keyed by treasure_box_id.
	/// </summary>
	[Serializable]
	public class TreasureBoxList {
		/// <summary>
		/// Empty default set used when nothing is stored.
		/// </summary>
		static WebApiManager.U_TreasureBox[] treasurebox = new WebApiManager.U_TreasureBox[] { };
		public WebApiManager.U_TreasureBox[] TreasureBox;
		/// <summary>
		/// Add mode updates counts of known boxes and appends unknown ones. Appended boxes and
		/// replace-mode entries are the server's own U_TreasureBox objects, not copies.
		/// </summary>
		public void Setup(WebApiManager.U_TreasureBox[] u_treasure_box=null, bool _add=false) {
			if (u_treasure_box != null) {
				if (_add) {
					if (u_treasure_box.Length > 0) {
						List<WebApiManager.U_TreasureBox> list = new List<WebApiManager.U_TreasureBox>(TreasureBox);
						for (var i = 0; i < u_treasure_box.Length; i++) {
							var v = list.Find (c => c.treasure_box_id == u_treasure_box [i].treasure_box_id);
							if (v == null) {
								list.Add (u_treasure_box [i]);
							} else {
								v.treasure_box_num = u_treasure_box [i].treasure_box_num;
							}
						}
						TreasureBox = list.ToArray ();
					}
				} else {
					TreasureBox = new WebApiManager.U_TreasureBox[u_treasure_box.Length];
					for (int i = 0; i < TreasureBox.Length; i++) {
						TreasureBox [i] = u_treasure_box [i];
					}
				}
			}
			if (TreasureBox == null) {
				TreasureBox = new WebApiManager.U_TreasureBox[treasurebox.Length];
				for (int i = 0; i < TreasureBox.Length; i++) {
					TreasureBox [i] = treasurebox [i];
				}
			}
		}
		public void Fixup() {
			if (TreasureBox == null) {
				TreasureBox = new WebApiManager.U_TreasureBox[0];
			}
		}
		public WebApiManager.U_TreasureBox Find(int treasure_box_id) {
			return Array.Find (TreasureBox, c => c.treasure_box_id == treasure_box_id);
		}
		/// <summary>
		/// Total number of boxes across all ids.
		/// </summary>
		public int GetCount() {
			var cnt = 0;
			for (int i = 0; i < TreasureBox.Length; i++) {
				cnt += TreasureBox [i].treasure_box_num;
			}
			return cnt;
		}
		/// <summary>
		/// Only creates an entry for an unknown id. An existing entry keeps its count.
		/// </summary>
		public void Set(int treasure_box_id, int num) {
			var t = Find (treasure_box_id);
			if (t == null) {
				var l = TreasureBox.Length;
				Array.Resize (ref TreasureBox, l + 1);
				TreasureBox [l] = new WebApiManager.U_TreasureBox ();
				TreasureBox [l].treasure_box_id = treasure_box_id;
				TreasureBox [l].treasure_box_num = num;
			}
		}
	}
	/// <summary>
	/// キャラクター
	/// </summary>
	[Serializable]
	public class Characters : appSettingBase {
		/// <summary>
		/// One Info per character, holding release level, experience and skill experience.
		/// </summary>
		public Info[] list; // All character

		[Serializable]
		public class Info {
			public ulong Id;
			public int MaxLevel;
			public ulong Exp;
			public int SkillExp;

			public Info() { }
			public Info(ulong id) {
				Id = id;
			}
			/// <summary>
			/// Reads the level and experience values from the unit's variant.
			/// </summary>
			public Info(UnitInfo unit) {
				Id = unit.Id;
				MaxLevel = unit.variant.MaxLevel;
				Exp = unit.variant.Exp;
				SkillExp = unit.variant.SkillExp;
			}
			public Info(WebApiManager.U_Unit u_unit) {
				Id = u_unit.unit_id;
				MaxLevel = u_unit.max_release_level;
				Exp = u_unit.unit_exp;
				SkillExp = u_unit.skill_exp;
			}
		}

		private string file = "CharacterData.json";
		public Characters() { }
		public void Save() {
		}
		/// <summary>
		/// Read unencrypted, as "CharacterData.json".
		/// </summary>
		public void Load() {
			Load(file);
		}
		/// <summary>
		/// Replaces the whole list with the server units, one Info each.
		/// </summary>
		public void Load(WebApiManager.U_Unit[] u_unit) {
			var num = u_unit.Length;
			list = new Info[num];
			for (var i = 0; i < num; i++) {
				list [i] = new Info(u_unit [i]);
			}
		}
		protected override void Setup() {
		}
		/// <summary>
		/// False until a file load, server load or InitializeData has set the list.
		/// </summary>
		public bool IsInitialized { get { return list != null; } }

		/// <summary>
		/// Builds an entry for every unit in the database, holding only its id. Level and
		/// experience stay at zero until SetData.
		/// </summary>
		public void InitializeData(CharacterDatabase data) {
			CharacterDatabase.units units = data.GetUnitList();
			list = new Info[units.info.Length];
			for (int i = 0; i < list.Length; i++) {
				list [i] = new Info(units.info [i].Id);
			}
		}

		/// <summary>
		/// Copies each listed unit's variant values from the given database, then appends any units
		/// the current database has that the list lacks.
		/// </summary>
		public void SetData(CharacterDatabase data) {
			for (int i = 0; i < list.Length; i++) {
				UnitInfo unit = data.GetUnitData(list [i].Id);
				if (unit != null) {
					list [i].MaxLevel = unit.variant.MaxLevel;
					list [i].Exp = unit.variant.Exp;
					list [i].SkillExp = unit.variant.SkillExp;
				}
			}
			CheckMissing ();
		}

		private void CheckMissing() {
			var db = ResourceManager.CharacterDatabase;
			// Nothing to compare without a database or a list.
			if (db == null || list == null) return;
			CharacterDatabase.units units = db.GetUnitList();
			// When the counts already match, no id comparison is made.
			if (units.info.Length == list.Length) return;
			List<Info> add_list = new List<Info>();
			for (int i = 0; i < units.info.Length; i++) {
				// Each database unit not present by id is added with its variant values.
				Info add_info = Array.Find<Info>(list, c => c.Id == units.info[i].Id);
				if (add_info == null) {
					add_info = new Info(units.info [i]);
					add_list.Add(add_info);
				}
			}
			// Appended entries go after the existing ones, so the existing order is kept.
			Info[] new_list = new Info[list.Length + add_list.Count];
			list.CopyTo(new_list, 0);
			add_list.CopyTo(new_list, list.Length);
			list = new_list;
		}
	}

	/// <summary>
	/// ミッション進捗用データ
	/// </summary>
	[Serializable]
	public class MissionProgressTable : appSettingBase {
		/// <summary>
		/// Mission progress per card and mission.
		/// </summary>
		public MissionProgress[] progress;
		private string file = "MissionProgress.json";
		public MissionProgressTable() { }
		public void Save() {
		}
		public void Load() {
			Load(file);
		}
		/// <summary>
		/// Replaces all progress with the server's story-card entries.
		/// </summary>
		public void Load(WebApiManager.U_StoryCard[] u_story_card) {
			var num = u_story_card.Length;
			progress = new MissionProgress[num];
			for (var i = 0; i < num; i++) {
				progress[i] = new MissionProgress(u_story_card[i]);
			}
		}
		/// <summary>
		/// Starts from the current progress array, which must be non-null. Add mode updates
		/// matching bingo masses and appends new ones. Otherwise every resolvable bingo entry is
		/// appended without checking for duplicates.
		/// </summary>
		public void Load(WebApiManager.U_BingCard[] u_bingcard, bool _add=false) {
			List<MissionProgress> list = new List<MissionProgress>(progress);
			var num = u_bingcard.Length;
			if (_add) {
				for (var i = 0; i < num; i++) {
					var matching = list.Find(c=>c.MassId == u_bingcard[i].bing_mass_id);
					if (matching != null) {
						// プログレスが前に取得した物と一致している場合があるので
						// リダンボーナスを受け取った時などはデータを更新する。
						matching.MissionClear = u_bingcard[i].mission_clear_flag;
						// Both clear flags take the server's mission_clear_flag.
						matching.EnemyClear = u_bingcard[i].mission_clear_flag;
						// Every Param slot receives the same progress value.
						for (int j = 0; j < matching.Param.Length; j++) {
							matching.Param [j] = u_bingcard [i].progress;
						}
					} else {
						StoryCardInfo card = ResourceManager.StoryCardDatabase.GetCardById(u_bingcard[i].bingcard_id);
						// Masses whose card or mass id the story-card database does not know are
						// skipped.
						BingMassIds mass = card != null ? Array.Find(card.BingMassIds, c => c.BingMassId == u_bingcard[i].bing_mass_id) : null;
						if (mass != null) {
							list.Add(new MissionProgress(u_bingcard[i], mass.MissionId));
						}
					}
				}
			} else {
				for (var i = 0; i < num; i++) {
					StoryCardInfo card = ResourceManager.StoryCardDatabase.GetCardById(u_bingcard[i].bingcard_id);
					if (card != null) {
						BingMassIds mass = Array.Find(card.BingMassIds, c => c.BingMassId == u_bingcard[i].bing_mass_id);
						if (mass != null) {
							list.Add(new MissionProgress(u_bingcard[i], mass.MissionId));
						}
					}
				}
			}
			progress = list.ToArray();
		}
		/// <summary>
		/// Only ensures an empty array when nothing was loaded.
		/// </summary>
		protected override void Setup() {
			if (progress == null) {
				progress = new MissionProgress[0];
			}
		}
		public MissionProgress[] FindDataAll(int card_id) {
			return Array.FindAll(progress, c => c.CardId == card_id);
		}
		public MissionProgress FindData(int card_id, int mission_id) {
			return Array.Find(progress, c => c.CardId == card_id && c.MissionId == mission_id);
		}
		public MissionProgress FindData(MissionProgress progress) {
			return FindData(progress.CardId, progress.MissionId);
		}
		/// <summary>
		/// Upsert keyed by card and mission. New progress is stored as the given object, and an
		/// update replaces Param with the given array reference.
		/// </summary>
		public void SetData(MissionProgress progress) {
			MissionProgress data = FindData(progress);
			if (data == null) {
				int len = this.progress.Length;
				Array.Resize(ref this.progress, len + 1);
				this.progress[len] = progress;
			} else {
				data.Param = progress.Param;
			}
		}
		/// <summary>
		/// Empties the list in place without touching the file.
		/// </summary>
		public void ResetData() {
			Array.Resize(ref progress, 0);
		}
	}

	/// <summary>
	/// ストーリーカード用条件達成状態
	/// </summary>
	[Serializable]
	public class StoryCardEnemyTable : appSettingBase {
		public StoryCardEnemy[] enemy;
		private string file = "StoryCardEnemy.json";
		public StoryCardEnemyTable() { }
		public void Save() {
		}
		/// <summary>
		/// Loaded with decryption, from "StoryCardEnemy.dat" or its temp file.
		/// </summary>
		public void Load() {
			Load(file, true);
		}
		protected override void Setup() {
			if (enemy == null) {
				enemy = new StoryCardEnemy[0];
			}
		}
		public StoryCardEnemy FindData(int card_id) {
			return Array.Find(enemy, c => c.card_id == card_id);
		}
		/// <summary>
		/// Upsert keyed by card id. A new card is appended with its enemy, and a known card has its
		/// enemy id replaced.
		/// </summary>
		public void SetData(int card_id, ulong enemy_id) {
			StoryCardEnemy data = FindData(card_id);
			if (data == null) {
				int len = enemy.Length;
				Array.Resize(ref enemy, len + 1);
				enemy[len] = new StoryCardEnemy(card_id, enemy_id);
			} else {
				data.enemy_id = enemy_id;
			}
		}
		public void ResetData() {
			Array.Resize(ref enemy, 0);
		}
	}

	/// <summary>
	/// ストーリーカード用条件達成状態
	/// </summary>
	[Serializable]
	public class StoryCardScoreTable : appSettingBase {
		public StoryCardScoreInfo[] score;
		private string file = "StoryCardScore.json";
		public StoryCardScoreTable() { }
		public void Save() {
		}
		public void Load() {
			// Read unencrypted, as "StoryCardScore.json".
			Load(file, false);
		}
		protected override void Setup() {
			if (score == null) {
				score = new StoryCardScoreInfo[0];
			}
		}
		/// <summary>
		/// Merges server high scores keyed by story card id alone. A null array changes nothing,
		/// but score must already be non-null.
		/// </summary>
		public void Load(WebApiManager.U_StoryCardScore[] u_story_card_highest_score) {
			if (u_story_card_highest_score == null) return;
			List<StoryCardScoreInfo> list = new List<StoryCardScoreInfo>(score);
			var num = u_story_card_highest_score.Length;
			for (var i = 0; i < num; i++) {
				// The match ignores mission id, so an entry with the same card but a different
				// mission is overwritten, mission included.
				int index = list.FindIndex(c => c.story_card_id == u_story_card_highest_score[i].story_card_id);
				if (index >= 0) {
					list[index].story_card_id = u_story_card_highest_score[i].story_card_id;
					list[index].mission_id = u_story_card_highest_score[i].mission_id;
					// The old best moves to prev_score, and the server value becomes the best even
					// when it is lower.
					list[index].prev_score = list[index].highest_score;
					list[index].highest_score = u_story_card_highest_score[i].highest_score;
				} else {
					StoryCardScoreInfo info = new StoryCardScoreInfo();
					info.story_card_id = u_story_card_highest_score[i].story_card_id;
					info.mission_id = u_story_card_highest_score[i].mission_id;
					// prev_score copies the fresh object's highest_score before the server value
					// is assigned.
					info.prev_score = info.highest_score;
					info.highest_score = u_story_card_highest_score[i].highest_score;
					list.Add(info);
				}
			}
			score = list.ToArray();
		}
		public StoryCardScoreInfo FindData(int card_id, int mission_id) {
			return Array.Find(score, c => c.story_card_id == card_id && c.mission_id == mission_id);
		}
		/// <summary>
		/// Upsert keyed by card and mission that only raises the best score. For example, with 500
		/// stored, 800 makes prev 500 and best 800, while 300 changes nothing.
		/// </summary>
		public void SetData(int card_id, int mission_id, ulong score) {
			StoryCardScoreInfo info = FindData(card_id, mission_id);
			if (info == null) {
				int len = this.score.Length;
				Array.Resize(ref this.score, len + 1);
				this.score[len] = new StoryCardScoreInfo();
				this.score[len].story_card_id = card_id;
				this.score[len].mission_id = mission_id;
				this.score[len].prev_score = this.score[len].highest_score;
				this.score[len].highest_score = score;
			} else if (info.highest_score < score) {
				info.prev_score = info.highest_score;
				info.highest_score = score;
			}
		}
	}

	/// <summary>
	/// キャラ用衣装
	/// </summary>
	[Serializable]
	public class CharaItemTable : appSettingBase {
		public CharacterItem[] items;
		private string file = "CharacterItems.json";
		public CharaItemTable() { }
		public void Save() {
		}
		public void Load() {
			Load(file);
		}
		/// <summary>
		/// Builds one CharacterItem per unit from AppClient.GetPlayerUnitAll, passing each the
		/// whole server item array.
		/// </summary>
		public void Load(WebApiManager.U_CharaItem[] u_chara_item) {
			ulong[] unit_list = AppClient.GetPlayerUnitAll();
			int unit_num = unit_list.Length;
			items = new CharacterItem[unit_num];
			for (int i = 0; i < unit_num; i++) {
				items [i] = new CharacterItem (unit_list [i], u_chara_item);
			}
		}
		protected override void Setup() {
			if (items == null) {
				items = new CharacterItem[0];
			}
		}
		/// <summary>
		/// Drops item ids below 100000 from every character's list. If no ids remain across all
		/// characters, the table is reset to empty.
		/// </summary>
		protected override void Fixup() {
			if (items != null) {
				int total = 0;
				List<int> filters = new List<int>();
				for (int i = 0; i < items.Length; i++) {
					filters.Clear();
					if (items[i].Items != null) {
						for (int j = 0; j < items[i].Items.Length; j++) {
							if (items[i].Items[j] >= 100000) {
								filters.Add(items[i].Items[j]);
							}
						}
					}
					items[i].Items = filters.ToArray();
					total += items[i].Items.Length;
				}
				if (total == 0) {
					items = null;
					Setup();
				}
			}
		}
		public CharacterItem FindData(ulong id) {
			// Ids of 10000 or more are reduced to the character id by integer division. For
			// example, 12340001 becomes 1234.
			if (id >= 10000) id /= 10000;
			return Array.Find(items, c => c.Cid == id);
		}
		public void SetData(ulong id, List<Mansion3d.MansionRoom.ObjInfo> list) {
			CharacterItem data = FindData(id);
			if (data == null) {
				int len = this.items.Length;
				Array.Resize(ref this.items, len + 1);
				// New entries store id / 10000 as the character id.
				this.items[len] = new CharacterItem(id / 10000, list);
			} else {
				data.Set(list);
			}
		}
		public void SetData(ulong id, List<int> list) {
			CharacterItem data = FindData(id);
			if (data == null) {
				int len = this.items.Length;
				Array.Resize(ref this.items, len + 1);
				this.items[len] = new CharacterItem(id / 10000, list);
			} else {
				data.Set(list);
			}
		}
		/// <summary>
		/// Deletes the unencrypted file by its .json name and clears the table to an empty array.
		/// </summary>
		public void Reset() {
			string path = Application.persistentDataPath + "/" + file;
			if (File.Exists(path)) { File.Delete(path); }
			items = null;
			Setup();
		}
	}

	/// <summary>
	/// キャラ用部屋
	/// </summary>
	[Serializable]
	public class CharaRoomTable : appSettingBase {
		public CharacterRoom[] rooms;
		private string file = "CharacterRooms.json";
		public CharaRoomTable() { }
		public void Save() {
		}
		public void Load() {
			Load(file);
		}
		/// <summary>
		/// Merges server rooms into the current rooms array, which must be non-null.
		/// </summary>
		public void Load(WebApiManager.U_Room[] u_room) {
			List<CharacterRoom> list = new List<CharacterRoom>(rooms);
			var num = u_room.Length;
			for (var i = 0; i < num; i++) {
				// Only released rooms with an assigned unit are recorded. Others leave any stored
				// entry untouched.
				if (u_room[i].is_release && u_room[i].unit_id > 0) {
					int index = list.FindIndex(c => c.Room == u_room[i].room_no);
					if (index >= 0) {
						list[index].Set(u_room[i]);
					} else {
						list.Add(new CharacterRoom(u_room[i]));
					}
				}
			}
			rooms = list.ToArray();
		}
		protected override void Setup() {
			if (rooms == null) {
				rooms = new CharacterRoom[0];
			}
		}
		public CharacterRoom FindData(int room) {
			return Array.Find(rooms, c => c.Room == room);
		}
		/// <summary>
		/// Upsert keyed by room number.
		/// </summary>
		public void SetData(int room, ulong id) {
			CharacterRoom data = FindData(room);
			if (data == null) {
				int len = this.rooms.Length;
				Array.Resize(ref this.rooms, len + 1);
				this.rooms[len] = new CharacterRoom(room, id);
			} else {
				data.Set(id);
			}
		}
		public void SetData(int room, ulong id, ulong guest_id) {
			CharacterRoom data = FindData(room);
			if (data == null) {
				int len = this.rooms.Length;
				Array.Resize(ref this.rooms, len + 1);
				this.rooms[len] = new CharacterRoom(room, id, guest_id);
			} else {
				data.Set(id, guest_id);
			}
		}
		/// <summary>
		/// Sets a guest only on a room that already has an entry.
		/// </summary>
		public void SetGuest(int room, ulong guest_id, bool is_fixed=false) {
			CharacterRoom data = FindData(room);
			if (data != null) {
				data.SetGuest(guest_id, is_fixed);
			}
		}
		public void Reset() {
			string path = Application.persistentDataPath + "/" + file;
			if (File.Exists(path)) { File.Delete(path); }
			rooms = null;
			Setup();
		}
	}

	/// <summary>
	/// プレミアム屋敷用部屋
	/// </summary>
	[Serializable]
	public class PrmRoomTable : appSettingBase {
		public PremiumRoomInfo[] rooms;
		private string file = "PrmRooms.json";
		public PrmRoomTable() { }
		public void Save() {
		}
		public void Load() {
			Load(file);
		}
		/// <summary>
		/// With no stored rooms, the table is built straight from the server array, which must then
		/// be non-null. Otherwise a non-null array is merged by room number.
		/// </summary>
		public void Load(WebApiManager.U_PrmRoom[] u_prm_room) {
			if (rooms == null) {
				rooms = new PremiumRoomInfo [u_prm_room.Length];
				for (var i = 0; i < u_prm_room.Length; i++) {
					rooms [i] = new PremiumRoomInfo (u_prm_room [i]);
				}
			} else {
				if (u_prm_room != null) {
					List<PremiumRoomInfo> list = new List<PremiumRoomInfo> (rooms);
					var num = u_prm_room.Length;
					for (var i = 0; i < num; i++) {
						int index = list.FindIndex (c => c.prm_room_no == u_prm_room [i].prm_room_no);
						if (index >= 0) {
							list [index].Set (u_prm_room [i]);
						} else {
							list.Add (new PremiumRoomInfo (u_prm_room [i]));
						}
					}
					rooms = list.ToArray ();
				}
			}
			// Every room with a bonds event id above 0 has its talk pattern reset in the home UI.
			if (rooms != null) {
				for (var i = 0; i < rooms.Length; i++) {
					if (rooms [i].prm_bonds_event_id > 0) {
						UI.Home.PremiumRoom.ResetTalkPattern (rooms [i].prm_room_no);
					}
				}
			}
		}
		/// <summary>
		/// Puts each server item into its room's slot by category, so category 1 fills items[0].
		/// Unknown rooms or items are skipped.
		/// </summary>
		public void Load(WebApiManager.U_PrmRoomItem[] u_prm_room_item) {
			if (rooms != null && u_prm_room_item != null) {
				for (var i = 0; i < u_prm_room_item.Length; i++) {
					int index = Array.FindIndex (rooms, c => c.prm_room_no == u_prm_room_item [i].prm_room_no);
					if (index >= 0) {
						ItemInfo item = ResourceManager.ItemDatabase.GetInfo (u_prm_room_item [i].prm_item_id);
						if (item != null) {
							rooms [index].items [(int)item.Cate - 1] = item.Id;
						}
					}
				}
			}
		}
		protected override void Setup() {
			if (rooms == null) {
				rooms = new PremiumRoomInfo[0];
			}
		}
		public PremiumRoomInfo FindData(int room) {
			return Array.Find(rooms, c => c.prm_room_no == room);
		}
		public void Reset() {
			string path = Application.persistentDataPath + "/" + file;
			if (File.Exists(path)) { File.Delete(path); }
			rooms = null;
			Setup();
		}
	}

	/// <summary>
	/// メインシーン屋敷用
	/// </summary>
	[Serializable]
	public class MansionStatus : appSettingBase {
		/// <summary>
		/// A value of 0, with no name, means locked. Comparisons such as Rooms[i] &lt; Unlocked
		/// rely on the order 0, 1, 2.
		/// </summary>
		public enum RoomStatus {
			Unlocked = 1,
			Opened = 2
		}
		public ulong Exp;
		public int Level;
		public int Floor;
		/// <summary>
		/// One entry per room: floor index times MAX_ROOMS_PER_FLOOR plus room index.
		/// </summary>
		public RoomStatus[] Rooms;

		/// <summary>
		/// Upper bound applied to Exp in SetExp.
		/// </summary>
		public const int MAX_EXP = 99999999;
		public const int MAX_FLOORS = 3;
		public const int MAX_ROOMS_PER_FLOOR = 8;
		private string file = "MansionRooms.json";

		public MansionStatus() { }
		public void Save() {
		}
		public void Load() {
			Load(file);
		}
		#region Setup
		/// <summary>
		/// Takes mansion experience, level and room states from the player response.
		/// </summary>
		public void Load(WebApiManager.ApiPlayer.Response response) {
			var u_player = response.u_player;
			var u_rooms = response.u_room;
			Load(u_player, u_rooms);
		}
		/// <summary>
		/// Rooms must already be allocated, which the file load ensures through Fixup or Setup.
		/// Released rooms become Opened and listed unreleased ones Unlocked.
		/// </summary>
		public void Load(WebApiManager.U_Player u_player, WebApiManager.U_Room[] u_room) {
			Exp = u_player.mansion_exp;
			Level = u_player.mansion_level;
			if (u_room != null) {
				for (int i = 0; i < u_room.Length; i++) {
					Rooms[RoomIndex(u_room[i].room_no)] = u_room[i].is_release ? RoomStatus.Opened : RoomStatus.Unlocked;
				}
			}
		}
		/// <summary>
		/// A missing or unreadable file gets the same normalisation as a loaded one.
		/// </summary>
		protected override void Setup() {
			Fixup();
		}
		/// <summary>
		/// Enforces level at least 1 and allocates the 24 room slots. Room 101 is always opened,
		/// rooms are unlocked for the current experience, and the result is saved.
		/// </summary>
		protected override void Fixup() {
			if (Level < 1) {
				Level = 1;
			}
			if (Rooms == null) {
				Rooms = new RoomStatus[MAX_FLOORS * MAX_ROOMS_PER_FLOOR];
			}
			Open(101);
			CheckUnlock();
			Save();
		}
		#endregion
		/// <summary>
		/// Room number to array index. For example, 203 gives floor 1 and number 2, so index 1 * 8
		/// + 2 = 10.
		/// </summary>
		private int RoomIndex(int room_no) {
			int floor = (room_no / 100) - 1;
			int num = (room_no % 100) - 1;
			return floor * MAX_ROOMS_PER_FLOOR + num;
		}
		public RoomStatus Room(int room_no) {
			return Rooms[RoomIndex(room_no)];
		}
		/// <summary>
		/// Only moves a locked room to Unlocked; an already opened room is not demoted. The 3D room
		/// is updated when present.
		/// </summary>
		public void Unlock(int room_no) {
			int index = RoomIndex(room_no);
			if (Rooms[index] < RoomStatus.Unlocked) {
				Rooms[index] = RoomStatus.Unlocked;
				SetMansionState(room_no, Mansion3d.MansionRoom.RoomState.Unlock);
			}
		}
		/// <summary>
		/// Only raises the state, then recomputes the floor since an opened room may complete a
		/// floor.
		/// </summary>
		public void Open(int room_no) {
			int index = RoomIndex(room_no);
			if (Rooms[index] < RoomStatus.Opened) {
				Rooms[index] = RoomStatus.Opened;
				SetMansionState(room_no, Mansion3d.MansionRoom.RoomState.None);
				CheckFloor();
			}
		}
		public bool IsLocked(int room_no) {
			return Room(room_no) < RoomStatus.Unlocked;
		}
		public bool IsUnlocked(int room_no) {
			return Room(room_no) == RoomStatus.Unlocked;
		}
		public bool IsOpened(int room_no) {
			return Room(room_no) >= RoomStatus.Opened;
		}
		/// <summary>
		/// Adds to the current experience through SetExp, so the cap and unlock checks apply.
		/// </summary>
		public void AddExp(int exp) {
			SetExp(Exp + (ulong)exp);
		}
		/// <summary>
		/// Clamps to MAX_EXP, derives the level from the clamped value, then unlocks rooms for it.
		/// </summary>
		public void SetExp(ulong exp) {
			Exp = exp;
			Exp = Math.Min(Exp, MAX_EXP);
			Level = AppClient.GetMansionLevelByExp(Exp);
			CheckUnlock();
		}
		/// <summary>
		/// Walks the experience table in order, unlocking each row's room, and stops at the first
		/// row whose Next is above Exp. That row's room is unlocked before the check. For example,
		/// with Next values 100 and 300 and Exp 150, both rows' rooms unlock.
		/// </summary>
		private void CheckUnlock() {
			var table = ResourceManager.MansionDatabase.GetMansionExpTable();
			foreach(var rec in table) {
				if (rec.RoomNo > 0) {
					Unlock(rec.RoomNo);
				}
				if (Exp < rec.Next) {
					break;
				}
			}
			CheckFloor();
		}
		/// <summary>
		/// Counts opened rooms on floors 1 and 2 only. Eight opened on floor 2 gives Floor 3, else
		/// eight on floor 1 gives 2, else 1.
		/// </summary>
		private void CheckFloor() {
			int[] count = new int[2];
			for (int i = 0; i < 2; i++) {
				count[i] = 0;
				for (int j = 0; j < MAX_ROOMS_PER_FLOOR; j++) {
					if (Rooms[i * MAX_ROOMS_PER_FLOOR + j] >= RoomStatus.Opened) {
						count[i]++;
					}
				}
			}
			if (count[1] >= MAX_ROOMS_PER_FLOOR) {
				Floor = 3;
			} else if (count[0] >= MAX_ROOMS_PER_FLOOR) {
				Floor = 2;
			} else {
				Floor = 1;
			}
			// Raises the floor count stored in the shared options and never lowers it.
			if (Floor > AppClient.AppOptions.FloorCount[0]) {
				AppClient.AppOptions.FloorCount[0] = Floor;
			}
		}
		/// <summary>
		/// Sets experience to the last table row's Next, opens all 24 rooms, updates the 3D rooms
		/// and saves.
		/// </summary>
		public void ToMax() {
			var table = ResourceManager.MansionDatabase.GetMansionExpTable();
			var data = table[table.Length - 1];
			Exp = data.Next;
			Level = AppClient.GetMansionLevelByExp(Exp);
			for(int i=0; i<Rooms.Length; i++) {
				Rooms[i] = RoomStatus.Opened;
				// Converts the index back to a room number. For example, index 10 gives floor 2,
				// number 3, room 203.
				int floor = (i / MAX_ROOMS_PER_FLOOR) + 1;
				int num = (i % MAX_ROOMS_PER_FLOOR) + 1;
				int room_no = floor * 100 + num;
				SetMansionState(room_no, Mansion3d.MansionRoom.RoomState.None);
			}
			CheckFloor();
			Save();
		}
		/// <summary>
		/// Has an effect only while the home scene's mansion exists and contains the room.
		/// </summary>
		private void SetMansionState(int room_no, Mansion3d.MansionRoom.RoomState state) {
			var mansion3d = HomeScene.Mansion3d;
			if (mansion3d != null) {
				var room = mansion3d.FindRoom(room_no);
				if (room != null) {
					room.SetState(state);
				}
			}
		}
	}

	/// <summary>
	/// プレゼントボックスの何箇所も使うので
	/// </summary>
	[Serializable]
	public class PresentBox : appSettingBase {
		/// <summary>
		/// An auto-property, so JsonUtility does not serialise it. Load recomputes it.
		/// </summary>
		public int Count { get; set; }
		public WebApiManager.U_Box[] u_box;
		public PresentBox(){	}
		/// <summary>
		/// Stores the list as given and counts it, with 0 for null.
		/// </summary>
		public void Load(WebApiManager.U_Box[] box_list) {
			u_box	= box_list;
			Count	= (u_box!= null) ? u_box.Length : 0;
		}
	}

	/// <summary>
	/// PC再起動用の一時データ
	/// </summary>
	[Serializable]
	public class TempReceipt : appSettingBase {
		public string[] receipt;
		/// <summary>
		/// Has no ".json" extension, so it is saved encrypted as "$TEMPRC$.dat" via "$TEMPRC$.$$$".
		/// </summary>
		private string file = "$TEMPRC$";
		public TempReceipt() { }
		public void Save() {
			Save(file, true);
		}
		public void Load() {
			Load(file, true);
		}
		protected override void Setup() {
			if (receipt == null) { receipt = new string[0]; }
		}
	}

	/// <summary>
	/// PC再起動用の一時データ
	/// </summary>
	[Serializable]
	public class TempLoginBonus : appSettingBase {
		public WebApiManager.U_LoginBonus[] LoginBonusState;
		private string file = "$TEMPLB$";
		public TempLoginBonus() { }
		public void Save() {
			Save(file, true);
		}
		public void Load() {
			Load(file, true);
		}
		/// <summary>
		/// Ensures an empty array when nothing was stored.
		/// </summary>
		protected override void Setup() {
			if (LoginBonusState == null) { LoginBonusState = new WebApiManager.U_LoginBonus[0]; }
		}
		/// <summary>
		/// Removes every entry with this id and then writes the store immediately.
		/// </summary>
		public void Remove(int login_bonus_id) {
			List<WebApiManager.U_LoginBonus> list = new List<WebApiManager.U_LoginBonus>(LoginBonusState);
			list.RemoveAll(c => c.login_bonus_id == login_bonus_id);
			LoginBonusState = list.ToArray();
			Save();
		}
	}
}
