/*
 * Loads and holds the game's static data and the signed-in player's data as a Unity singleton, and
 * offers lookups that try the downloaded asset bundles before the built-in Resources folder. Setup
 * runs as coroutines in a set order: CoSetupTextTable loads the built-in text, and
 * CoSetupMasterData waits for it. CoSetupMasterData then calls the master API, points
 * AssetBundleManager at the returned bundle URL, and fills every database from the API response or
 * from a text asset. It then publishes them and loads conversation text, and outside the title
 * scene it goes on to CoSetupPlayerData. Paired loading and ready flags stop duplicate runs, and
 * OnLogout clears them so the next login reloads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UI;
using UI.Home;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class ResourceManager : EngineSingleton<ResourceManager>
{
	/// <summary>
	/// Each member indexes the languages array through LangSuffix, so a new language needs a
	/// matching suffix entry at the same position.
	/// </summary>
	public enum ETextLanguage
	{
		Japanese
	}

	/// <summary>
	/// Member names are also the text asset names (name plus suffix) that SetupMasterDataAsync
	/// loads. Their positions are used as indexes into hasSetupList in CoSetupMasterData, including
	/// the literal indexes 3, 10, 11 and 12, which currently mean CharaExpTable, SkillSetDatabase,
	/// LeaderSkillSetDatabase and SkillExpTable. Reordering members changes which tables
	/// CharacterDatabase waits for.
	/// </summary>
	public enum MasterData
	{
		CharacterDatabase,
		CharaNameTable,
		CharaAttrTable,
		CharaExpTable,
		CharaTalkPattern,
		CharaBondsTalk,
		PremiumTalkPattern,
		PremiumBondsTalk,
		CharacterBattleTalk,
		EnemyBattleTalk,
		SkillSetDatabase,
		LeaderSkillSetDatabase,
		SkillExpTable,
		PieceTypeDatabase,
		EnemyDatabase,
		EnemyLvToHPTable,
		ScoreCoefficients,
		ScoreMatchNumBonusTable,
		ScoreSameSizeBonusTable,
		ScoreSizeBonusTable,
		CoinChainTable,
		CoinShapeBonusTable,
		ComboBonusTable,
		OverKillTimeTable,
		ShapeDatabase,
		MissionDatabase,
		StoryCardDatabase,
		ScoreAttackTable,
		BingoCardTable,
		BonusUnitTable,
		ChallengeDatabase,
		ChallengeEvent,
		ItemDatabase,
		TicketDatabase,
		ProductDatabase,
		GachaDatabase,
		PrizeDatabase,
		RewardDatabase,
		TreasureBoxDatabase,
		MansionExpTable,
		RankingTable,
		TextCommon,
		GlobalSettings
	}

	/// <summary>
	/// One row of a setup table: which master to load, the suffix added to its asset name, and how
	/// to parse it. Setup2 tries to fill the database from the master API response and returns true
	/// when it did, and the optional WaitUntil delays the row until the masters it depends on have
	/// finished.
	/// </summary>
	private class MasterDataSetupInfo
	{
		public MasterData Master;

		public string Suffix;

		public Action<object> Setup;

		public Func<WebApiManager.ApiMaster.Response, bool> Setup2;

		public WaitUntil WaitUntil;

		public MasterDataSetupInfo(MasterData master, string suffix, Action<object> setup, Func<WebApiManager.ApiMaster.Response, bool> setup2, WaitUntil waitUntil = null)
		{
			Master = master;
			Suffix = suffix;
			Setup = setup;
			Setup2 = setup2;
			WaitUntil = waitUntil;
		}

		/// <summary>
		/// Leaves Setup2 null, so rows built this way always read their text asset.
		/// </summary>
		public MasterDataSetupInfo(MasterData master, string suffix, Action<object> setup, WaitUntil waitUntil = null)
		{
			Master = master;
			Suffix = suffix;
			Setup = setup;
			WaitUntil = waitUntil;
		}
	}

	/// <summary>
	/// Each isXReady/isXLoading pair guards one setup coroutine: Loading makes a second caller
	/// wait, and Ready makes later calls skip unless forced.
	/// </summary>
	private bool isBuiltInAssetReady;

	private bool isBuiltInAssetLoading;

	private bool isTextTableReady;

	private bool isTextTableLoading;

	private bool isMasterDataReady;

	private bool isMasterDataLoading;

	private bool isPlayerDataReady;

	/// <summary>
	/// Kept from the last successful master API call and not cleared by OnLogout;
	/// SetupMasterDataAsync hands it to each row's Setup2.
	/// </summary>
	private WebApiManager.ApiMaster.Response masterResponse;

	private string assetbundleUrl;

	private string assetbundleVersion;

	/// <summary>
	/// Taken from the master API response and reset to false when that call fails; exposed through
	/// AssetBundleReboot.
	/// </summary>
	private bool assetbundleReboot;

	private ETextLanguage lang;

	private PlayerData playerData;

	private CharacterDatabase characterDatabase;

	private StoryCardDatabase storycardDatabase;

	private ChallengeDatabase challengeDatabase;

	private ItemDatabase itemDatabase;

	private ProductDatabase productDatabase;

	private GachaDatabase gachaDatabase;

	private RewardDatabase rewardDatabase;

	private MansionDatabase mansionDatabase;

	private RankingDatabase rankingDatabase;

	private TextDatabase textDatabase;

	private ShapeDatabase shapeDatabase;

	private BattleDatabase battleDatabase;

	private GlobalDatabase globalDatabase;

	/// <summary>
	/// For Japanese (0), LangSuffix gives "JPN", so TextCommon loads the asset "TextCommonJPN".
	/// </summary>
	private static string[] languages = new string[1] { "JPN" };

	/// <summary>
	/// Start times for the timer methods below; being static, they are shared across scenes and
	/// instances.
	/// </summary>
	private static DateTime sceneTimer;

	private static DateTime majorTimer;

	private static string majorName;

	private static DateTime minorTimer;

	private static DateTime etcTimer;

	public static bool IsBuiltInAssetReady => EngineSingleton<ResourceManager>.Instance.isBuiltInAssetReady;

	public static bool IsMasterDataReady => EngineSingleton<ResourceManager>.Instance.isMasterDataReady;

	public static bool IsPlayerDataReady => EngineSingleton<ResourceManager>.Instance.isPlayerDataReady;

	/// <summary>
	/// CoSetupMasterData sets this itself outside the title scene or when forced. In the title
	/// scene it stays false, and the load stalls until other code sets it true.
	/// </summary>
	public static bool IsReadyToSetupMaster
	{
		get;
		set;
	}

	public static bool AssetBundleReboot => EngineSingleton<ResourceManager>.Instance.assetbundleReboot;

	private string LangSuffix => languages[(int)lang];

	public static T LoadResource<T>(string resource) where T : UnityEngine.Object
	{
		return Resources.Load<T>(resource);
	}

	public static ResourceRequest LoadResourceAsync<T>(string resource) where T : UnityEngine.Object
	{
		return Resources.LoadAsync<T>(resource);
	}

	/// <summary>
	/// Returns null for a null or empty name. Otherwise it checks the asset bundles first, unless
	/// builtinOnly is set or the bundle manager is not ready, and falls back to Resources.Load when
	/// the bundle has no such asset.
	/// </summary>
	public static T LoadAsset<T>(string resource, bool builtinOnly = false) where T : UnityEngine.Object
	{
		if (string.IsNullOrEmpty(resource))
		{
			return null;
		}
		if (AssetBundleManager.IsReady && !builtinOnly)
		{
			T asset = AssetBundleManager.GetAsset<T>(resource);
			if (asset != null)
			{
				return asset;
			}
		}
		return LoadResource<T>(resource);
	}

	/// <summary>
	/// Same lookup order as LoadAsset, but wraps whichever async request is used in a
	/// ResourceWrapper, so callers poll IsDone and call GetAsset without knowing the source.
	/// </summary>
	public static ResourceWrapper LoadAssetAsync<T>(string resource, bool builtinOnly = false) where T : UnityEngine.Object
	{
		if (string.IsNullOrEmpty(resource))
		{
			return null;
		}
		if (AssetBundleManager.IsReady && !builtinOnly)
		{
			AssetBundleRequest assetAsync = AssetBundleManager.GetAssetAsync<T>(resource);
			if (assetAsync != null)
			{
				return new ResourceWrapper(assetAsync);
			}
		}
		ResourceRequest resourceRequest = LoadResourceAsync<T>(resource);
		if (resourceRequest != null)
		{
			return new ResourceWrapper(resourceRequest);
		}
		return null;
	}

	private void Start()
	{
		// Registers OnWebRequestError as the coroutine the bundle manager runs on a failed web
		// request.
		AssetBundleManager.Initialize(OnWebRequestError);
	}

	/// <summary>
	/// Loads one master and reports it through finished. Finished is called on both paths, even
	/// when no text asset is found, so rows waiting on this master never block forever.
	/// </summary>
	private IEnumerator SetupMasterDataAsync(MasterData masterData, string suffix, Action<object> setup, Func<WebApiManager.ApiMaster.Response, bool> setup2, Action<MasterData> finished, WaitUntil waitUntil = null)
	{
		if (waitUntil != null)
		{
			yield return waitUntil;
		}
		// Setup2 runs only when a master response exists; when it returns false, the text asset is
		// used as a fallback.
		if (setup2 != null && masterResponse != null && setup2(masterResponse))
		{
			finished(masterData);
		}
		else
		{
			// For example, MasterData.CharaTalkPattern with an empty suffix loads the asset
			// "CharaTalkPattern".
			string filename = masterData.ToString() + suffix;
			ResourceWrapper ret = LoadAssetAsync<TextAsset>(filename);
			yield return new WaitUntil(() => ret.IsDone);
			TextAsset textAsset = ret.GetAsset<TextAsset>();
			if (textAsset != null)
			{
				setup(textAsset.text);
			}
			finished(masterData);
		}
	}

	/// <summary>
	/// These accessors return null while CoSetupMasterData is reloading, because it clears the
	/// fields first and assigns the new objects only after every row has finished.
	/// </summary>
	public static PlayerData PlayerData => EngineSingleton<ResourceManager>.Instance.playerData;

	public static CharacterDatabase CharacterDatabase => EngineSingleton<ResourceManager>.Instance.characterDatabase;

	public static StoryCardDatabase StoryCardDatabase => EngineSingleton<ResourceManager>.Instance.storycardDatabase;

	public static ChallengeDatabase ChallengeDatabase => EngineSingleton<ResourceManager>.Instance.challengeDatabase;

	public static ItemDatabase ItemDatabase => EngineSingleton<ResourceManager>.Instance.itemDatabase;

	public static ProductDatabase ProductDatabase => EngineSingleton<ResourceManager>.Instance.productDatabase;

	public static GachaDatabase GachaDatabase => EngineSingleton<ResourceManager>.Instance.gachaDatabase;

	public static RewardDatabase RewardDatabase => EngineSingleton<ResourceManager>.Instance.rewardDatabase;

	public static MansionDatabase MansionDatabase => EngineSingleton<ResourceManager>.Instance.mansionDatabase;

	public static RankingDatabase RankingDatabase => EngineSingleton<ResourceManager>.Instance.rankingDatabase;

	public static TextDatabase TextDatabase => EngineSingleton<ResourceManager>.Instance.textDatabase;

	public static ShapeDatabase ShapeDatabase => EngineSingleton<ResourceManager>.Instance.shapeDatabase;

	public static BattleDatabase BattleDatabase => EngineSingleton<ResourceManager>.Instance.battleDatabase;

	public static GlobalDatabase GlobalDatabase => EngineSingleton<ResourceManager>.Instance.globalDatabase;

	public static string FontCharacters
	{
		get;
		private set;
	}

	/// <summary>
	/// Follows the same wait, check and flag sequence as the other setup coroutines; callers can
	/// yield on it more than once and only the first call, or a forced one, does the work.
	/// </summary>
	public IEnumerator CoSetupBuiltIn(bool force = false)
	{
		while (isBuiltInAssetLoading)
		{
			yield return null;
		}
		if (!isBuiltInAssetReady || force)
		{
			isBuiltInAssetLoading = true;
			isBuiltInAssetReady = false;
			Utils.CheckCoroutineReturnTimingSetup();
			isBuiltInAssetLoading = false;
			isBuiltInAssetReady = true;
		}
	}

	/// <summary>
	/// Clears the master data, player data and setup-permission flags, so the next
	/// CoSetupMasterData reloads everything. The text table and built-in flags are left as they
	/// are, so that text is not reloaded.
	/// </summary>
	public void OnLogout()
	{
		isMasterDataLoading = false;
		isMasterDataReady = false;
		isPlayerDataReady = false;
		IsReadyToSetupMaster = false;
		// Null-conditional, because logout can happen before the story card database has been
		// built.
		StoryCardDatabase?.ResetMissionProgress(false);
		AppClient.ReqWebApiDate = AppClient.ReqWebApiDateState.None;
		BattlePrepare.ResetCoinDiaSetting();
		UIBanner.ResetBanners();
	}

	/// <summary>
	/// Builds a new TextDatabase and assigns the field only once the built-in text has parsed, so
	/// readers keep the previous table while loading.
	/// </summary>
	public IEnumerator CoSetupTextTable(bool force = false)
	{
		while (isTextTableLoading)
		{
			yield return null;
		}
		if (!isTextTableReady || force)
		{
			isTextTableLoading = true;
			isTextTableReady = false;
			Utils.CheckCoroutineReturnTimingSetup();
			TextDatabase textDatabase = new TextDatabase();
			ResourceWrapper builtInTextResWrapper = LoadAssetAsync<TextAsset>("TextBuiltIn" + LangSuffix);
			yield return new WaitUntil(() => builtInTextResWrapper.IsDone);
			TextAsset textAsset = builtInTextResWrapper.GetAsset<TextAsset>();
			// Requires the built-in text asset for the current language to exist; GetAsset's
			// result is used without a null check.
			textDatabase.SetupBuiltIn(textAsset.text);
			this.textDatabase = textDatabase;
			isTextTableLoading = false;
			isTextTableReady = true;
		}
	}

	public IEnumerator CoSetupFontCharacters()
	{
		// The asset name is used exactly as written and must match the asset.
		ResourceWrapper res = LoadAssetAsync<TextAsset>("FontCharacaterSetR");
		yield return ( new WaitUntil( () => ( res.IsDone ) ) );
		TextAsset fonttext = res.GetAsset<TextAsset>();
		ResourceManager.FontCharacters = (fonttext.ToString());
	}
	
	/// <summary>
	/// Loads the current language's common text and the character talk tables. Every row here has
	/// no Setup2 and no dependencies, so all rows read text assets at once. The delegates write
	/// into the textDatabase and characterDatabase fields, so both must already be assigned before
	/// this runs; CoSetupMasterData calls it only after publishing them.
	/// </summary>
	public IEnumerator CoUpdateTextTable()
	{
		MasterDataSetupInfo[] setupTable = new MasterDataSetupInfo[7]
		{
			new MasterDataSetupInfo(MasterData.TextCommon, LangSuffix, delegate(object data)
			{
				textDatabase.SetupCommon(data as string);
			}),
			new MasterDataSetupInfo(MasterData.CharaTalkPattern, string.Empty, delegate(object data)
			{
				characterDatabase.SetupTalkPattern(data as string);
			}),
			new MasterDataSetupInfo(MasterData.CharaBondsTalk, string.Empty, delegate(object data)
			{
				characterDatabase.SetupBondsTalk(data as string);
			}),
			new MasterDataSetupInfo(MasterData.PremiumTalkPattern, string.Empty, delegate(object data)
			{
				characterDatabase.SetupPremiumTalkPattern(data as string);
			}),
			new MasterDataSetupInfo(MasterData.PremiumBondsTalk, string.Empty, delegate(object data)
			{
				characterDatabase.SetupPremiumBondsTalk(data as string);
			}),
			new MasterDataSetupInfo(MasterData.CharacterBattleTalk, string.Empty, delegate(object data)
			{
				characterDatabase.SetupBattleTalk(data as string);
			}),
			new MasterDataSetupInfo(MasterData.EnemyBattleTalk, string.Empty, delegate(object data)
			{
				characterDatabase.SetupEnemyBattleTalk(data as string);
			})
		};
		// All rows start in parallel. Yielding on each coroutine in turn means the loop ends only
		// after every one has finished, in whatever order they finish.
		List<Coroutine> coSetup = new List<Coroutine>();
		for (int j = 0; j < setupTable.Length; j++)
		{
			MasterDataSetupInfo info = setupTable[j];
			// The finished callback does nothing, because no row in this table waits on another.
			coSetup.Add(StartCoroutine(SetupMasterDataAsync(info.Master, info.Suffix, info.Setup, info.Setup2, delegate
			{
			}, info.WaitUntil)));
		}
		coSetup.Add(StartCoroutine(CoSetupFontCharacters()));
		int len = coSetup.Count;
		for (int i = 0; i < len; i++)
		{
			yield return coSetup[i];
		}
	}

	/// <summary>
	/// Has three phases: wait for the text table and for permission to start, call the master API
	/// until it succeeds, then run every table row and publish the results. New databases are built
	/// in locals, and the fields are nulled first so no caller sees a half-filled database through
	/// the static accessors.
	/// </summary>
	public IEnumerator CoSetupMasterData(bool force = false)
	{
		while (isMasterDataLoading)
		{
			yield return null;
		}
		if (!isMasterDataReady || force)
		{
			isMasterDataLoading = true;
			isMasterDataReady = false;
			isPlayerDataReady = false;
			Utils.CheckCoroutineReturnTimingSetup();
			// The text table must be ready first, because OnWebRequestError reads built-in text if
			// a bundle request fails during this load.
			yield return new WaitUntil(() => isTextTableReady);
			this.playerData = null;
			this.characterDatabase = null;
			this.shapeDatabase = null;
			this.battleDatabase = null;
			this.storycardDatabase = null;
			this.challengeDatabase = null;
			this.itemDatabase = null;
			this.productDatabase = null;
			this.gachaDatabase = null;
			this.rewardDatabase = null;
			this.mansionDatabase = null;
			this.rankingDatabase = null;
			this.globalDatabase = null;
			PlayerData playerData = new PlayerData();
			CharacterDatabase characterDatabase = new CharacterDatabase();
			PlayerDatabase playerDatabase = new PlayerDatabase();
			ShapeDatabase shapeDatabase = new ShapeDatabase();
			BattleDatabase battleDatabase = new BattleDatabase();
			StoryCardDatabase storycardDatabase = new StoryCardDatabase();
			ChallengeDatabase challengeDatabase = new ChallengeDatabase();
			ItemDatabase itemDatabase = new ItemDatabase();
			ProductDatabase productDatabase = new ProductDatabase();
			GachaDatabase gachaDatabase = new GachaDatabase();
			RewardDatabase rewardDatabase = new RewardDatabase();
			MansionDatabase mansionDatabase = new MansionDatabase();
			RankingDatabase rankingDatabase = new RankingDatabase();
			GlobalDatabase globalDatabase = new GlobalDatabase();
			// Indexed by (int)MasterData and set true by finishCallback; the WaitUntil conditions
			// in the table below poll it.
			int numMasterData = Utils.EnumLength<MasterData>();
			bool[] hasSetupList = new bool[numMasterData];
			AssetBundleManager.LoadFromCache();
			// Outside the title scene, or when forced, the load proceeds at once; in the title
			// scene it waits for IsReadyToSetupMaster.
			IsReadyToSetupMaster = (SceneManager.GetActiveScene().name != "TitleScene" || force);
			while (!IsReadyToSetupMaster)
			{
				yield return null;
			}
			WebApiManager.ApiMaster webApiMaster = null;
			// Retries the master API with no limit. Each failure clears the bundle URL and reboot
			// flag and waits a frame before the next try.
			while (webApiMaster == null)
			{
				webApiMaster = WebApiManager.StartApiMaster(false);
				yield return new WaitUntil(() => webApiMaster.IsDone);
				assetbundleVersion = string.Empty;
				if (webApiMaster.StatusCode != WebApiStatus.OK)
				{
					webApiMaster = null;
					assetbundleUrl = string.Empty;
					assetbundleReboot = false;
					yield return null;
				}
				else
				{
					masterResponse = webApiMaster.ResponseData;
					assetbundleUrl = masterResponse.base_url_assetbundle;
					assetbundleVersion = masterResponse.asset_bundle_version;
					assetbundleReboot = masterResponse.is_reboot;
				}
			}
			// A non-empty version puts it into the path, giving "AssetBundles/{version}/{platform
			// folder}/"; an empty version gives "AssetBundles/{platform folder}/".
			string subUrl = ((!string.IsNullOrEmpty(assetbundleVersion)) ? $"AssetBundles/{assetbundleVersion}/{AssetBundleManager.PlatformFolderForAssetBundles}/" : $"AssetBundles/{AssetBundleManager.PlatformFolderForAssetBundles}/");
			AssetBundleManager.SetURL(assetbundleUrl, subUrl, 1u);
			// Rows sharing a database (several fill characterDatabase, battleDatabase or
			// storycardDatabase) run side by side. Rows with a WaitUntil start only after their
			// listed masters are finished: CharacterDatabase waits for the exp, skill set, leader
			// skill set and skill exp tables, and the story card rows wait for MissionDatabase.
			// Any new dependency must name a master that has a row in this table, or its WaitUntil
			// never becomes true and the load hangs.
			MasterDataSetupInfo[] setupTable = new MasterDataSetupInfo[31]
			{
				new MasterDataSetupInfo(MasterData.CharacterDatabase, string.Empty, delegate(object data)
				{
					characterDatabase.SetupUnit(data as string);
				}, (WebApiManager.ApiMaster.Response data) => characterDatabase.SetupUnit(data), new WaitUntil(() => hasSetupList[3] && hasSetupList[10] && hasSetupList[11] && hasSetupList[12])),
				new MasterDataSetupInfo(MasterData.CharaNameTable, string.Empty, delegate(object data)
				{
					characterDatabase.SetupName(data as string);
				}, (WebApiManager.ApiMaster.Response data) => characterDatabase.SetupName(data)),
				new MasterDataSetupInfo(MasterData.CharaAttrTable, string.Empty, delegate(object data)
				{
					characterDatabase.SetupAttr(data as string);
				}, (WebApiManager.ApiMaster.Response data) => characterDatabase.SetupAttr(data)),
				new MasterDataSetupInfo(MasterData.CharaExpTable, string.Empty, delegate(object data)
				{
					characterDatabase.SetupExp(data as string);
				}, (WebApiManager.ApiMaster.Response data) => characterDatabase.SetupExp(data)),
				new MasterDataSetupInfo(MasterData.SkillSetDatabase, string.Empty, delegate(object data)
				{
					characterDatabase.SetupSkills(data as string);
				}, (WebApiManager.ApiMaster.Response data) => characterDatabase.SetupSkills(data)),
				new MasterDataSetupInfo(MasterData.LeaderSkillSetDatabase, string.Empty, delegate(object data)
				{
					characterDatabase.SetupLeaderSkills(data as string);
				}, (WebApiManager.ApiMaster.Response data) => characterDatabase.SetupLeaderSkills(data)),
				new MasterDataSetupInfo(MasterData.SkillExpTable, string.Empty, delegate(object data)
				{
					characterDatabase.SetupSkillExp(data as string);
				}, (WebApiManager.ApiMaster.Response data) => characterDatabase.SetupSkillExp(data)),
				new MasterDataSetupInfo(MasterData.PieceTypeDatabase, string.Empty, delegate(object data)
				{
					characterDatabase.SetupPieces(data as string);
				}, (WebApiManager.ApiMaster.Response data) => characterDatabase.SetupPieces(data)),
				new MasterDataSetupInfo(MasterData.EnemyDatabase, string.Empty, delegate(object data)
				{
					characterDatabase.SetupEnemy(data as string);
				}, (WebApiManager.ApiMaster.Response data) => characterDatabase.SetupEnemy(data)),
				new MasterDataSetupInfo(MasterData.EnemyLvToHPTable, string.Empty, delegate(object data)
				{
					characterDatabase.SetupEnemyHP(data as string);
				}, (WebApiManager.ApiMaster.Response data) => characterDatabase.SetupEnemyHP(data)),
				new MasterDataSetupInfo(MasterData.ShapeDatabase, string.Empty, delegate(object data)
				{
					shapeDatabase.SetupList(data as string);
				}, (WebApiManager.ApiMaster.Response data) => shapeDatabase.SetupList(data)),
				new MasterDataSetupInfo(MasterData.ScoreCoefficients, string.Empty, delegate(object data)
				{
					battleDatabase.SetupScore(data as string, string.Empty);
				}, (WebApiManager.ApiMaster.Response data) => battleDatabase.SetupScore(data)),
				new MasterDataSetupInfo(MasterData.ScoreMatchNumBonusTable, string.Empty, delegate(object data)
				{
					battleDatabase.SetupScore(data as string, string.Empty);
				}, (WebApiManager.ApiMaster.Response data) => battleDatabase.SetupScore(data)),
				new MasterDataSetupInfo(MasterData.ScoreSameSizeBonusTable, string.Empty, delegate(object data)
				{
					battleDatabase.SetupScore(data as string, string.Empty);
				}, (WebApiManager.ApiMaster.Response data) => battleDatabase.SetupScore(data)),
				new MasterDataSetupInfo(MasterData.ScoreSizeBonusTable, string.Empty, delegate(object data)
				{
					battleDatabase.SetupScore(data as string, string.Empty);
				}, (WebApiManager.ApiMaster.Response data) => battleDatabase.SetupScore(data)),
				new MasterDataSetupInfo(MasterData.CoinChainTable, string.Empty, delegate(object data)
				{
					battleDatabase.SetupScore(data as string, string.Empty);
				}, (WebApiManager.ApiMaster.Response data) => battleDatabase.SetupScore(data)),
				new MasterDataSetupInfo(MasterData.CoinShapeBonusTable, string.Empty, delegate(object data)
				{
					// Most score tables pass an empty second argument; the coin shape and combo
					// tables pass a named key instead.
					battleDatabase.SetupScore(data as string, "ShapeCoinBonus");
				}, (WebApiManager.ApiMaster.Response data) => battleDatabase.SetupScore(data)),
				new MasterDataSetupInfo(MasterData.ComboBonusTable, string.Empty, delegate(object data)
				{
					battleDatabase.SetupScore(data as string, "ComboBonusTable");
				}, (WebApiManager.ApiMaster.Response data) => battleDatabase.SetupScore(data)),
				new MasterDataSetupInfo(MasterData.OverKillTimeTable, string.Empty, delegate(object data)
				{
					battleDatabase.SetupScore(data as string, string.Empty);
				}, (WebApiManager.ApiMaster.Response data) => battleDatabase.SetupScore(data)),
				new MasterDataSetupInfo(MasterData.MissionDatabase, string.Empty, delegate(object data)
				{
					storycardDatabase.SetupMission(data as string);
				}, (WebApiManager.ApiMaster.Response data) => storycardDatabase.SetupMission(data)),
				new MasterDataSetupInfo(MasterData.StoryCardDatabase, string.Empty, delegate(object data)
				{
					storycardDatabase.SetupCard(data as string);
				}, (WebApiManager.ApiMaster.Response data) => storycardDatabase.SetupCard(data), new WaitUntil(() => hasSetupList[(int)MasterData.MissionDatabase])),
				new MasterDataSetupInfo(MasterData.BingoCardTable, string.Empty, delegate(object data)
				{
					storycardDatabase.SetupBingoCard(data as string);
				}, (WebApiManager.ApiMaster.Response data) => storycardDatabase.SetupBingoCard(data), new WaitUntil(() => hasSetupList[(int)MasterData.MissionDatabase])),
				new MasterDataSetupInfo(MasterData.ScoreAttackTable, string.Empty, delegate(object data)
				{
					storycardDatabase.SetupScoreAttack(data as string);
				}, (WebApiManager.ApiMaster.Response data) => storycardDatabase.SetupScoreAttack(data), new WaitUntil(() => hasSetupList[(int)MasterData.MissionDatabase])),
				new MasterDataSetupInfo(MasterData.BonusUnitTable, string.Empty, delegate(object data)
				{
					storycardDatabase.SetupBonusUnit(data as string);
				}, (WebApiManager.ApiMaster.Response data) => storycardDatabase.SetupBonusUnit(data), new WaitUntil(() => hasSetupList[(int)MasterData.MissionDatabase])),
				new MasterDataSetupInfo(MasterData.ItemDatabase, string.Empty, delegate(object data)
				{
					itemDatabase.SetupItems(data as string);
				}, (WebApiManager.ApiMaster.Response data) => itemDatabase.SetupItems(data)),
				new MasterDataSetupInfo(MasterData.TicketDatabase, string.Empty, delegate(object data)
				{
					itemDatabase.SetupTicket(data as string);
				}, (WebApiManager.ApiMaster.Response data) => itemDatabase.SetupTicket(data)),
				new MasterDataSetupInfo(MasterData.ProductDatabase, string.Empty, delegate(object data)
				{
					productDatabase.SetupProduct(data as string);
				}, (WebApiManager.ApiMaster.Response data) => productDatabase.SetupProduct(data)),
				new MasterDataSetupInfo(MasterData.RewardDatabase, string.Empty, delegate(object data)
				{
					rewardDatabase.SetupReward(data as string);
				}, (WebApiManager.ApiMaster.Response data) => rewardDatabase.SetupReward(data)),
				new MasterDataSetupInfo(MasterData.TreasureBoxDatabase, string.Empty, delegate(object data)
				{
					rewardDatabase.SetupTreasureBox(data as string);
				}, (WebApiManager.ApiMaster.Response data) => rewardDatabase.SetupTreasureBox(data)),
				new MasterDataSetupInfo(MasterData.MansionExpTable, string.Empty, delegate(object data)
				{
					mansionDatabase.SetupExp(data as string);
				}, (WebApiManager.ApiMaster.Response data) => mansionDatabase.SetupExp(data)),
				new MasterDataSetupInfo(MasterData.GlobalSettings, string.Empty, delegate(object data)
				{
					globalDatabase.SetupList(data as string);
				}, (WebApiManager.ApiMaster.Response data) => globalDatabase.SetupList(data))
			};
			// Marks a master as done by its enum position; this is what releases rows whose
			// WaitUntil depends on it.
			Action<MasterData> finishCallback = delegate(MasterData master)
			{
				hasSetupList[(int)master] = true;
			};
			List<Coroutine> coSetup = new List<Coroutine>();
			for (int j = 0; j < setupTable.Length; j++)
			{
				MasterDataSetupInfo info2 = setupTable[j];
				coSetup.Add(StartCoroutine(SetupMasterDataAsync(info2.Master, info2.Suffix, info2.Setup, info2.Setup2, finishCallback, info2.WaitUntil)));
			}
			int len = coSetup.Count;
			for (int i = 0; i < len; i++)
			{
				yield return coSetup[i];
			}
			// Publishes all databases together only after every row has finished.
			this.playerData = playerData;
			this.characterDatabase = characterDatabase;
			this.shapeDatabase = shapeDatabase;
			this.battleDatabase = battleDatabase;
			this.storycardDatabase = storycardDatabase;
			this.challengeDatabase = challengeDatabase;
			this.itemDatabase = itemDatabase;
			this.productDatabase = productDatabase;
			this.gachaDatabase = gachaDatabase;
			this.rewardDatabase = rewardDatabase;
			this.mansionDatabase = mansionDatabase;
			this.rankingDatabase = rankingDatabase;
			this.globalDatabase = globalDatabase;
			// Must run after the fields above are assigned, because its setup delegates write into
			// textDatabase and characterDatabase.
			yield return CoUpdateTextTable();
			isMasterDataLoading = false;
			// Ready is set before AssignSkills and player loading, so those steps can go through
			// the static accessors.
			isMasterDataReady = true;
			CharacterDatabase.AssignSkills();
			// Player data is loaded here only outside the title scene; in the title scene it has
			// to be started by other code.
			if (SceneManager.GetActiveScene().name != "TitleScene")
			{
				yield return CoSetupPlayerData();
			}
			Utils.CheckCoroutineReturnTiming(1f / 30f);
		}
	}

	/// <summary>
	/// Reads stored user data first, authenticates when a device id is stored, and fetches player
	/// data from the server only when authorized. UpdateUserData and the ready flag run even if
	/// these requests fail, so the player stays ready with only the locally loaded data.
	/// </summary>
	public IEnumerator CoSetupPlayerData()
	{
		AppClient.LoadUserData(null);
		if (!string.IsNullOrEmpty(AppClient.AppOptions.Uuid))
		{
			WebApiManager.ApiBase webApi = WebApiManager.StartApiAuth();
			yield return new WaitUntil(() => webApi.IsDone);
		}
		if (WebApiManager.IsAuthorized)
		{
			WebApiManager.ApiPlayer webApiPlayer = WebApiManager.StartApiPlayer();
			yield return new WaitUntil(() => webApiPlayer.IsDone);
			if (webApiPlayer.StatusCode == WebApiStatus.OK)
			{
				AppClient.LoadUserData(webApiPlayer.ResponseData);
				// Moves the request state from None to Start only; any later state is kept.
				if (AppClient.ReqWebApiDate == AppClient.ReqWebApiDateState.None)
				{
					AppClient.ReqWebApiDate = AppClient.ReqWebApiDateState.Start;
				}
			}
		}
		UpdateUserData();
		isPlayerDataReady = true;
	}

	/// <summary>
	/// Copies client-side user data into the published PlayerData and CharacterDatabase and
	/// rebuilds missions, so master data must already be published or the static accessors return
	/// null.
	/// </summary>
	public static void UpdateUserData()
	{
		AppClient.LoadPlayerData(PlayerData);
		AppClient.LoadCharacterData(CharacterDatabase);
		StoryCardDatabase.SetupMissions();
	}

	/// <summary>
	/// Shows a connection error dialog with the built-in message and the error text. It waits until
	/// the dialog closes, so the bundle manager can hold its next step until the user dismisses it.
	/// </summary>
	private IEnumerator OnWebRequestError(string error)
	{
		string desc = TextDatabase.GetBuiltInText("ConnectionError") + "\n\n" + error;
		DialogInfo dialogInfo = new DialogInfo(desc, DialogInfo.EDialogIconType.Check);
		EngineSingleton<AppClient>.Instance.OpenDialog(dialogInfo, -20f, false);
		yield return new WaitUntil(() => !EngineSingleton<AppClient>.Instance.IsDialogActive);
	}

	/// <summary>
	/// Records a label and start time for a major step; EndMajorTimer measures from here.
	/// </summary>
	public static void StartMajorTimer(string text)
	{
		majorName = text;
		majorTimer = DateTime.Now;
	}

	/// <summary>
	/// Measures the time since StartMajorTimer and since StartSceneTimer, and reads the current
	/// scene's name when a scene object exists.
	/// </summary>
	public static void EndMajorTimer()
	{
		DateTime now = DateTime.Now;
		double totalSeconds = (now - majorTimer).TotalSeconds;
		string text = string.Empty;
		double num = (now - sceneTimer).TotalSeconds;
		if (Engine.SceneBase != null)
		{
			text = Engine.SceneBase.SceneName;
		}
	}

	public static void StartMinorTimer()
	{
		minorTimer = DateTime.Now;
	}

	/// <summary>
	/// Measures the time since StartMinorTimer and since StartSceneTimer.
	/// </summary>
	public static void EndMinorTimer(string text)
	{
		DateTime now = DateTime.Now;
		double totalSeconds = (now - minorTimer).TotalSeconds;
		double num = (now - sceneTimer).TotalSeconds;
	}

	public static void StartSceneTimer()
	{
		sceneTimer = DateTime.Now;
	}

	/// <summary>
	/// Measures the time since StartSceneTimer and reads the current scene's name when a scene
	/// object exists.
	/// </summary>
	public static void EndSceneTimer()
	{
		DateTime now = DateTime.Now;
		double totalSeconds = (now - sceneTimer).TotalSeconds;
		string text = string.Empty;
		if (Engine.SceneBase != null)
		{
			text = Engine.SceneBase.SceneName;
		}
	}

	public static void StartEtcTimer()
	{
		etcTimer = DateTime.Now;
	}

	/// <summary>
	/// Measures the time since StartEtcTimer and since StartSceneTimer.
	/// </summary>
	public static void EndEtcTimer(string text)
	{
		DateTime now = DateTime.Now;
		double totalSeconds = (now - etcTimer).TotalSeconds;
		double num = (now - sceneTimer).TotalSeconds;
	}
}
