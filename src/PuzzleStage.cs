/*
 * Runs a match-the-pieces battle on a grid of spaces laid out as offset hex columns, with pieces
 * and combo records drawn from pools and reused. Setup builds the spaces, pools and chara skills,
 * and SetBossInfo reads the enemy and the time limits; IsGameReady turns true only after both have
 * run. Matching floods out from each settled piece to gather same-type neighbours into ComboData
 * records, and each record pulses for a while. Erasing a combo scores it, damages the boss,
 * charges the skill and fever gauges and empties its spaces, which DropPieces then refills by
 * gravity and new spawns. When boss life reaches zero the clear begins and, unless a tutorial
 * forbids it, a timed rush in which damage also earns coins.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UI;

/// <summary>
/// The puzzle battle's board: spaces and pieces, the player's drag, matches and combos,
/// score and damage, skill gauges, fever (follow-up), rush, enemy attacks and the battle timer
/// </summary>
public partial class PuzzleStage : EngineBehaviour
{
	/// <summary>
	/// StartClear moves from Playing to ClearPrepare and StartLost to LostPrepare. DamageBoss still
	/// accepts hits in ClearPrepare, so rush damage keeps landing after the boss reaches zero life.
	/// </summary>
	public enum EClearState
	{
		None,
		Playing,
		ClearPrepare,
		ClearWait,
		LostPrepare,
		LostWait,
	}

	public enum ETouchState
	{
		None,
		Drag,
	}

	/// <summary>
	/// DropPieces reports Stop while stopSpawnTimer runs, Drop when any piece fell or spawned in
	/// that pass, and Wait when nothing moved.
	/// </summary>
	public enum ESpawnState
	{
		Wait,
		Stop,
		Drop,
	}

	[Header("Board")]
	public int GridWidth = 7;
	public int GridHeight = 7;
	public float SpaceSize = 100f;
	/// <summary>
	/// A new group needs at least this many pieces to start its own combo, but a smaller group can
	/// still join a pulsing combo it touches.
	/// </summary>
	public int MinMatchCount = 4;
	public int BombMatchCount = 7;
	public Transform BoardRoot;
	public RectTransform TouchArea;
	public GameObject PieceBasePrefab;

	[Header("Timing")]
	public float PulseTime = 1.0f;
	public float ChainPulseAdd = 0.3f;
	public float ComboEndTime = 2.0f;
	public float PostSkillSpawnPause = 0.3f;
	public float MidSkillDropDelay = 0.1f;
	public float SkillBGMRate = 0.5f;
	public float CutinTime = 1.0f;
	public float FlyinTime = 0.5f;
	public float FeverStartShowTime = 1.0f;
	public float RushDuration = 5.0f;
	public float DefaultBattleTime = 60f;

	[Header("Fever")]
	public int FollowUpActiveCount = 30;
	public float FollowUpActiveTime = 8f;

	[Header("UI")]
	public PuzzleBoss BossPortrait;
	public GameObject BossPortraitRoot;
	public GameObject BossHPRoot;
	public ModelControl[] Models = new ModelControl[2];
	public CommonGauge TimeGauge;
	public CommonGauge[] SkillGauge = new CommonGauge[2];
	public CommonGauge FollowUpGauge;
	public SkillGaugeLv[] SkillGaugeLevels = new SkillGaugeLv[2];
	public ComboPopup ComboPopup;
	public DamagePopup DamagePopup;
	public RushTimeEffect RushTime;
	public PuzzleTutorial Tutorial;
	public GameObject LeaderSkillPrefab;

	// -------- state --------

	public PuzzleChara[] CharaList { get; private set; }
	/// <summary>
	/// Both properties index CharaList by ECharaRank, so they need an entry at that index to exist.
	/// </summary>
	public PuzzleChara MainCharaInfo { get { return CharaList[(int)ECharaRank.Main]; } }
	public PuzzleChara SubCharaInfo { get { return CharaList[(int)ECharaRank.Sub]; } }
	public HexSpace[] HexList { get; private set; }
	public bool IsTutorial { get; private set; }
	public StageInfo StageInfo { get; private set; }
	public BattleResultData BattleResult { get; private set; }

	public EClearState ClearState { get; private set; }
	public ETouchState TouchState { get; private set; }
	public ESpawnState SpawnState { get; private set; }
	public PieceBase TouchPiece { get; private set; }

	public float MaxBattleTime { get; private set; }
	public float RemainingTime { get; private set; }
	public int ComboCount { get; private set; }
	public Vector3 ComboPos { get; private set; }
	public int[] SkillCount { get; private set; }
	public bool BanLeaderSkill { get; private set; }

	public float FollowUpCounter { get; private set; }
	public float FollowUpTimer { get; private set; }
	/// <summary>
	/// Fever runs while its timer is above zero; CountFollowUpGauge refuses to charge the counter
	/// during fever or rush.
	/// </summary>
	public bool IsFollowUpTime { get { return FollowUpTimer > 0; } }
	public bool IsFollowUpCharged { get { return FollowUpCounter >= FollowUpActiveCount; } }
	public bool IsFeverStartShowing { get { return feverShowTimer > 0; } }
	public bool IsWaitFollowUpEnd { get; private set; }
	public bool IsRushTime { get; private set; }

	public bool IsSettingUpGame { get; private set; }
	public bool IsFlyinDone { get; private set; }
	public bool IsPlayerCutinActive { get { return playerCutinTimer > 0; } }
	public bool IsEnemyCutinActive { get { return enemyCutinTimer > 0; } }
	public bool IsQueuedSpawnDelay { get { return spawnDelay > 0; } }

	/// <summary>
	/// Per-frame time for game logic. It is zero while paused by SetGameTimePause or by the
	/// tutorial, so any timer driven by it stands still.
	/// </summary>
	public float GameTick { get { return IsGamePaused ? 0f : Engine.GameDeltaTime; } }

	private bool IsGamePaused
	{
		get { return gameTimePaused || (IsTutorial && Tutorial != null && Tutorial.PauseGame); }
	}

	private bool isSetup;
	private bool gameTimePaused;
	private bool blockMatching;
	private bool blockOtherSkills;
	private bool blockSkillCharge;
	private bool blockStandGauge;
	/// <summary>
	/// While false, DropPieces still moves pieces down but creates no new ones; StartSpawnMode sets
	/// it back to true.
	/// </summary>
	private bool spawnMode = true;
	/// <summary>
	/// A stopSpawnTimer above zero also stops spawning and makes DropPieces report Stop.
	/// </summary>
	private float stopSpawnTimer;
	private float spawnDelay;
	private float comboTimer;
	private float feverShowTimer;
	private float rushTimer;
	private float flyinTimer;
	private float playerCutinTimer;
	private float enemyCutinTimer;
	private float shakeTimer;
	private float autoAttackWait;
	/// <summary>
	/// Per-rank skill charge counted in popped pieces, indexed by ECharaRank; skillBan blocks
	/// activation for the same index.
	/// </summary>
	private float[] skillGauge = new float[2];
	private bool[] skillBan = new bool[2];

	/// <summary>
	/// A piece is free when it has no space and is hidden; a combo record is free when InUse is
	/// false.
	/// </summary>
	private List<PieceBase> piecePool = new List<PieceBase>();
	private List<ComboData> comboPool = new List<ComboData>();
	private List<PuzzleChara> spawnList = new List<PuzzleChara>();
	private List<PuzzleChara> bannedCharas = new List<PuzzleChara>();
	/// <summary>
	/// A fixed spawn order of CharaList indexes, read in a cycle by NextSpawnChara. Null means
	/// charas are chosen at random.
	/// </summary>
	private int[] respawnList;
	private int respawnIndex;
	private List<LeaderSkill> leaderSkills = new List<LeaderSkill>();
	private List<PuzzleSkillBase> enemySkills = new List<PuzzleSkillBase>();
	private PieceTypeData enemyAttackType;
	private PieceTypeData bombType;
	private ScoreConfig scoreConfig;

	/// <summary>
	/// Four orthogonal steps in grid coordinates, used by the flood fills and the neighbour checks.
	/// Because odd columns are shifted half a space, these are not all of a hex's neighbours.
	/// </summary>
	private static readonly Vector2[] Adjacent = new Vector2[]
	{
		new Vector2(-1, 0),
		new Vector2(1, 0),
		new Vector2(0, -1),
		new Vector2(0, 1),
	};

	// -------- setup --------

	public void Setup(PuzzleChara[] charas, bool isTutorial)
	{
		// Setup has to run before SetBossInfo, because it fills CharaList, the spaces and the
		// pools that the later steps read. Missing scene objects are replaced with blank ones, so
		// the board also runs without prefabs or UI wired in.
		gameObject.SetActive(true);
		CharaList = charas;
		IsTutorial = isTutorial;
		BattleResult = new BattleResultData();
		SkillCount = new int[2];
		ClearState = EClearState.None;
		// With no battle database, scoreConfig stays null and scoring falls back to multipliers of
		// 1, with no extra damage and no coin table.
		scoreConfig = ResourceManager.BattleDatabase != null ? ResourceManager.BattleDatabase.GetScoreConfig() : null;

		if (BoardRoot == null)
			BoardRoot = transform;
		if (TouchArea == null)
		{
			var area = new GameObject("TouchArea", typeof(RectTransform));
			area.transform.SetParent(BoardRoot, false);
			TouchArea = area.GetComponent<RectTransform>();
			// The touch area spans one extra row to cover the half-space drop of the odd columns.
			// For 7 x 7 spaces of size 100 it is 700 x 800, centred at (300, -300) under
			// BoardRoot.
			TouchArea.sizeDelta = new Vector2(GridWidth * SpaceSize, (GridHeight + 1) * SpaceSize);
			TouchArea.localPosition = new Vector3((GridWidth - 1) * SpaceSize / 2, -(GridHeight - 1) * SpaceSize / 2, 0);
		}
		if (BossPortrait == null)
			BossPortrait = new GameObject("BossPortrait").AddComponent<PuzzleBoss>();
		if (BossPortrait.Model1 == null)
		{
			BossPortrait.Model1 = BlankModel("BossModel1", BossPortrait.transform);
			BossPortrait.Model1.BaseModel = BossPortrait.Model1.gameObject.AddComponent<CharaController>();
		}
		if (BossPortrait.Model2 == null)
		{
			BossPortrait.Model2 = BlankModel("BossModel2", BossPortrait.transform);
			BossPortrait.Model2.BaseModel = BossPortrait.Model2.gameObject.AddComponent<CharaController>();
		}
		for (int i = 0; i < Models.Length; i++)
		{
			if (Models[i] == null)
			{
				Models[i] = BlankModel("Model" + i, transform);
				// Placeholder models are stacked to the left of the board, two spaces apart
				// vertically.
				Models[i].transform.localPosition = new Vector3(-2 * SpaceSize, -2 * i * SpaceSize, 0);
			}
		}

		// the spaces
		HexList = new HexSpace[GridWidth * GridHeight];
		for (int y = 0; y < GridHeight; y++)
		{
			for (int x = 0; x < GridWidth; x++)
			{
				var obj = new GameObject("Space" + x + "_" + y);
				obj.transform.SetParent(BoardRoot, false);
				obj.transform.localPosition = SpaceLocalPos(x, y);
				var space = obj.AddComponent<HexSpace>();
				space.Position = new Vector2(x, y);
				space.Setup(this);
				// The index y * GridWidth + x matches the one GetSpaceAt computes.
				HexList[y * GridWidth + x] = space;
			}
		}

		// the pieces: one for each space and a spare row for spawning
		for (int i = 0; i < GridWidth * (GridHeight + 2); i++)
			piecePool.Add(CreatePiece(i));

		// The starting combo pool holds as many disjoint minimum groups as the board can fit, plus
		// four. For 7 x 7 with MinMatchCount 4 that is 49 / 4 = 12 in integer division, so 16
		// records. GetAvailableComboData grows the pool if it runs out.
		for (int i = 0; i < GridWidth * GridHeight / MinMatchCount + 4; i++)
			comboPool.Add(new ComboData(this));

		// spawnList starts with every chara; SetSpawnList replaces it and BanCharaSpawn filters
		// it.
		spawnList.AddRange(CharaList);

		// skills of the main and sub chara, leader skill of the main chara
		for (int i = 0; i < 2 && i < CharaList.Length; i++)
			SetupSkill(CharaList[i], (ECharaRank)i);
		// Skills are set up for at most the first two charas, and a leader skill only for the main
		// chara.
		SetupLeaderSkill(MainCharaInfo);

		for (int i = 0; i < CharaList.Length; i++)
		{
			// PopCount restarts at zero in Setup; ProcessComboScore adds one for each popped piece
			// of that chara.
			CharaList[i].PopCount = 0;
			// blank art for charas whose icons are missing
			if (CharaList[i].CharaSprite == null)
				CharaList[i].CharaSprite = BlankSprite();
			if (CharaList[i].StandSprite == null)
				CharaList[i].StandSprite = BlankSprite();
		}

		// IsGameReady needs this flag plus a StageInfo from SetBossInfo.
		isSetup = true;
	}

	/// <summary>
	/// With SpaceSize 100, space (1, 0) sits at (100, -50) and space (2, 0) at (200, 0); y grows
	/// downward on screen.
	/// </summary>
	private Vector3 SpaceLocalPos(int x, int y)
	{
		// hex columns: odd columns sit half a space lower
		return new Vector3(x * SpaceSize, -y * SpaceSize - ((x & 1) == 1 ? SpaceSize / 2 : 0), 0);
	}

	private static Sprite BlankSprite()
	{
		// A sprite made from a 1 x 1 texture, used when a chara lacks art.
		return Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
	}

	private static ModelControl BlankModel(string name, Transform parent)
	{
		var obj = new GameObject(name);
		obj.transform.SetParent(parent, false);
		return obj.AddComponent<ModelControl>();
	}

	private PieceBase CreatePiece(int index)
	{
		GameObject obj;
		if (PieceBasePrefab != null)
			obj = InstantiatePrefab(PieceBasePrefab, BoardRoot.gameObject);
		else
		{
			obj = new GameObject("Piece");
			obj.transform.SetParent(BoardRoot, false);
			obj.AddComponent<PieceBase>();
		}
		obj.name = "Piece" + index;
		var piece = obj.GetComponent<PieceBase>();
		// The piece receives its pool index modulo GridWidth, so the values cycle from 0 to
		// GridWidth - 1. Setup builds GridWidth * (GridHeight + 2) pieces, which is 63 for a 7 x 7
		// board.
		piece.Setup(this, index % GridWidth);
		// Starting hidden, with no space assigned, makes the piece free for GetFreePiece.
		piece.StartHide();
		return piece;
	}

	private void SetupSkill(PuzzleChara chara, ECharaRank rank)
	{
		// A chara without skill data gets no Skill object, and later loops skip it through their
		// null checks.
		if (chara == null || chara.Chara == null || chara.Chara.SkillSet == null)
			return;
		GameObject obj;
		if (chara.SkillPrefab != null)
			obj = InstantiatePrefab(chara.SkillPrefab, gameObject);
		else
		{
			obj = new GameObject("Skill" + rank);
			obj.transform.SetParent(transform, false);
			obj.AddComponent<PuzzleSkillBase>();
		}
		chara.Skill = obj.GetComponent<PuzzleSkillBase>();
		chara.Skill.CharaRank = rank;
		// Gauge level art is attached only when a SkillGaugeLv exists for this rank.
		if ((int)rank < SkillGaugeLevels.Length && SkillGaugeLevels[(int)rank] != null)
			chara.Skill.SetSkillGaugeLv(SkillGaugeLevels[(int)rank]);
		chara.Skill.SetPuzzleStage(this, chara);
	}

	private void SetupLeaderSkill(PuzzleChara chara)
	{
		if (chara == null || chara.Chara == null || chara.Chara.LeaderSkill == null)
			return;
		GameObject obj;
		if (LeaderSkillPrefab != null)
			obj = InstantiatePrefab(LeaderSkillPrefab, gameObject);
		else
		{
			// blank stand-in: the skill's text window is a plain object
			obj = new GameObject("LeaderSkill");
			// The object stays inactive while its Root and Text are attached and is only then
			// activated, so the LeaderSkill component's Unity activation callbacks run after these
			// parts exist.
			obj.SetActive(false);
			obj.transform.SetParent(transform, false);
			var blank = obj.AddComponent<LeaderSkill>();
			blank.Root = new GameObject("Root");
			blank.Root.transform.SetParent(obj.transform, false);
			blank.SkillText = blank.Root.AddComponent<UnityEngine.UI.Text>();
			obj.SetActive(true);
		}
		var skill = obj.GetComponent<LeaderSkill>();
		skill.SetData(this, chara);
		// Each entry in leaderSkills receives trigger calls for matches, attacks, drops, enemy
		// actions, coins and score bonuses during the battle.
		leaderSkills.Add(skill);
	}

	public void SetBossInfo(StageInfo info)
	{
		StageInfo = info;
		if (IsTutorial && Tutorial != null)
			Tutorial.Setup(this, info);

		BossPortrait.Setup(info, ResourceManager.StoryCardDatabase.IsCurrentEnemyBoss());

		var global = ResourceManager.GlobalDatabase.GetGlobalSettings();
		// The time limit is the enemy's own limit if it is positive, else the global battle time
		// if positive, else DefaultBattleTime; with both at zero, the default battle lasts 60
		// seconds.
		MaxBattleTime = info.EnemyData.TimeLimit > 0 ? info.EnemyData.TimeLimit : (global.fBattleTime > 0 ? global.fBattleTime : DefaultBattleTime);
		// The first boost item adds the global boost time on top of the chosen limit.
		if (ResourceManager.PlayerData != null && ResourceManager.PlayerData.BoostItem1)
			MaxBattleTime += global.fBattleBoostTime;
		RemainingTime = MaxBattleTime;
		// A positive global cut-off time replaces the inspector's RushDuration.
		RushDuration = global.fBattleOverKillCutOffTime > 0 ? global.fBattleOverKillCutOffTime : RushDuration;

		var charaDb = ResourceManager.CharacterDatabase;
		enemyAttackType = charaDb.GetPiece(info.EnemyData.AttackPieceType);
		bombType = charaDb.GetPiece(global.StandardBombPieceId);

		// the enemy's skills
		if (info.EnemyData.SkillData != null)
		{
			for (int i = 0; i < info.EnemyData.SkillData.Length; i++)
			{
				var obj = new GameObject("EnemySkill" + i);
				obj.transform.SetParent(transform, false);
				var skill = obj.AddComponent<PuzzleSkillBase>();
				// Each enemy skill entry gets its own PuzzleSkillBase object, tracked in
				// enemySkills so that IsAnySkillActive and TryActivateSkill can check and notify
				// them.
				skill.SetPuzzleStage(this, info.EnemyData, info.EnemyData.SkillData[i]);
				enemySkills.Add(skill);
			}
		}
		// The gauges are refreshed now that MaxBattleTime is known.
		UpdateGauges();
	}

	public bool IsGameReady()
	{
		return isSetup && StageInfo != null;
	}

	public void PlayCharaFlyin()
	{
		flyinTimer = FlyinTime;
		IsFlyinDone = false;
	}

	public void StartFirstSpawn()
	{
		// The first fill goes through RePopulateBlocks, which tries to avoid placing starting
		// matches.
		IsSettingUpGame = true;
		RePopulateBlocks();
	}

	public void StartGame()
	{
		ClearState = EClearState.Playing;
		// The time is reset again here, so any change made to it between SetBossInfo and the start
		// is discarded.
		RemainingTime = MaxBattleTime;
		for (int i = 0; i < leaderSkills.Count; i++)
			leaderSkills[i].TriggerBattleStart();
	}

	public void RestartBattle()
	{
		// Every in-use combo is cancelled before the stats reset, so no pending combo scores
		// against the restored boss life.
		for (int i = 0; i < comboPool.Count; i++)
		{
			if (comboPool[i].InUse)
				comboPool[i].CancelCombo();
		}
		CancelDrag();
		BossPortrait.SetLife(BossPortrait.MaxLife);
		RemainingTime = MaxBattleTime;
		ComboCount = 0;
		FollowUpCounter = 0;
		FollowUpTimer = 0;
		IsRushTime = false;
		// A fresh BattleResultData drops the previous attempt's stats; the skill gauges and
		// SkillCount are not reset here.
		BattleResult = new BattleResultData();
		ClearState = EClearState.Playing;
	}

	// -------- spaces and pieces --------

	public HexSpace GetSpaceAt(Vector2 pos, bool onBoardOnly = true)
	{
		// Coordinates are rounded, so (2.4, 3.6) maps to space (2, 4), and anything outside the
		// grid gives null.
		int x = Mathf.RoundToInt(pos.x);
		int y = Mathf.RoundToInt(pos.y);
		if (x < 0 || y < 0 || x >= GridWidth || y >= GridHeight)
			return null;
		return HexList[y * GridWidth + x];
	}

	private HexSpace GetSpaceAt(int x, int y)
	{
		return GetSpaceAt(new Vector2(x, y));
	}

	// spaces from the given one onward in a direction, up to the board's edge
	public List<HexSpace> GetRowList(HexSpace space, Vector3 dir)
	{
		var list = new List<HexSpace>();
		// Walks from the given space in steps of dir's x and y until a step leaves the board. For
		// example, from (3, 3) with dir (1, 0) on a width of 7, it returns spaces (3, 3) through
		// (6, 3).
		var pos = space.Position;
		var step = new Vector2(dir.x, dir.y);
		for (var s = space; s != null; s = GetSpaceAt(pos))
		{
			list.Add(s);
			pos += step;
		}
		return list;
	}

	public PieceBase GetFreePiece()
	{
		// A linear scan of the pool that returns null when every piece is on a space or still
		// visible; callers then skip spawning.
		for (int i = 0; i < piecePool.Count; i++)
		{
			if (piecePool[i].AssignedSpace == null && !piecePool[i].IsVisible)
				return piecePool[i];
		}
		return null;
	}

	public void GetPieceList(List<PieceBase> list, bool visibleOnly = true)
	{
		list.Clear();
		for (int i = 0; i < HexList.Length; i++)
		{
			var piece = HexList[i].AssignedPiece;
			// With visibleOnly, hidden pieces and void types are left out.
			if (piece == null || (visibleOnly && (!piece.IsVisible || piece.PieceType.IsVoid)))
				continue;
			list.Add(piece);
		}
	}

	public void HexToPieceList(List<PieceBase> pieces, List<HexSpace> spaces)
	{
		for (int i = 0; i < spaces.Count; i++)
		{
			// Pieces already in the list are skipped, so each piece appears once even when spaces
			// repeat.
			if (spaces[i] != null && spaces[i].AssignedPiece != null && !pieces.Contains(spaces[i].AssignedPiece))
				pieces.Add(spaces[i].AssignedPiece);
		}
	}

	public void PieceToHexList(List<HexSpace> spaces, List<PieceBase> pieces)
	{
		for (int i = 0; i < pieces.Count; i++)
		{
			if (pieces[i] != null && pieces[i].AssignedSpace != null && !spaces.Contains(pieces[i].AssignedSpace))
				spaces.Add(pieces[i].AssignedSpace);
		}
	}

	public int GetCharaPieceCount(PuzzleChara chara)
	{
		int count = 0;
		for (int i = 0; i < HexList.Length; i++)
		{
			var piece = HexList[i].AssignedPiece;
			if (piece != null && piece.IsVisible && piece.CharaInfo == chara)
				count++;
		}
		return count;
	}

	public bool IsMainChara(PuzzleChara chara)
	{
		return chara != null && chara == MainCharaInfo;
	}

	public bool IsOtherChara(PuzzleChara chara)
	{
		// Any chara other than main and sub counts as other; null counts as neither.
		return chara != null && chara != MainCharaInfo && chara != SubCharaInfo;
	}

	// the chara a piece of the given type carries
	public PuzzleChara GetCharaPieceType(PuzzleChara chara, PieceTypeData type)
	{
		// A type without colour carries no chara. A coloured type, or no type at all, keeps the
		// chara passed in.
		if (type != null && !type.HasColor)
			return null;
		return chara;
	}

	public void ReAssignPieceChara(PieceBase piece, PuzzleChara chara, PieceTypeData type, bool noEffect = false)
	{
		if (piece == null)
			return;
		// Setting the panel and then showing the piece makes a hidden piece visible again;
		// noEffect skips the change effect, as EnemyAttack does.
		piece.SetPanel(chara, type);
		piece.StartShow();
		if (!noEffect)
			piece.PlayChangeEffect();
	}

	public void ReAssignPieceChara(List<PieceBase> pieces, PuzzleChara chara, PieceTypeData type, bool noEffect = false)
	{
		for (int i = 0; i < pieces.Count; i++)
			ReAssignPieceChara(pieces[i], chara, type, noEffect);
	}

	public bool CanMoveSpace(HexSpace space, bool checkCombo = true)
	{
		if (space == null || space.AssignedPiece == null)
			return false;
		var piece = space.AssignedPiece;
		// A piece can be dragged only if it is visible and of a draggable, non-void type. With
		// checkCombo it also must not already belong to a combo.
		if (!piece.IsVisible || !piece.PieceType.CanDrag || piece.PieceType.IsVoid)
			return false;
		return !checkCombo || !IsInComboList(space);
	}

	public bool AllPiecesStable()
	{
		for (int i = 0; i < HexList.Length; i++)
		{
			var space = HexList[i];
			// Any empty space, or any piece that has not reached its space, means the board is
			// unsettled. The dragged piece counts as settled even though it is off its space.
			if (space.AssignedPiece == null)
				return false;
			if (!space.HasPieceReached && space.AssignedPiece != TouchPiece)
				return false;
		}
		return true;
	}

	// -------- shapes --------

	// the spaces a shape covers around a centre; with findBest the mirrored shapes are tried
	// and the one covering the most pieces (not already of the given chara and type) is kept
	public List<HexSpace> GetBestShapeList(HexSpace center, Shape shape, bool findBest, bool includeVoids = false, PuzzleChara chara = null, PieceTypeData type = null)
	{
		var best = new List<HexSpace>();
		if (center == null)
			return best;
		// With no shape, only the centre is returned.
		if (shape == null || shape.List == null || shape.List.Length == 0)
		{
			best.Add(center);
			return best;
		}

		int bestScore = -1;
		// The mirror variants are: v = 0 keeps the offsets, 1 flips x, 2 flips y, 3 flips both.
		// Without findBest, only the unflipped shape is used.
		int variants = findBest ? 4 : 1;
		for (int v = 0; v < variants; v++)
		{
			var mirror = new Vector2((v & 1) == 0 ? 1 : -1, (v & 2) == 0 ? 1 : -1);
			var list = new List<HexSpace>();
			int score = 0;
			for (int i = 0; i < shape.List.Length; i++)
			{
				var offset = new Vector2(shape.List[i].x * mirror.x, shape.List[i].y * mirror.y);
				var space = GetSpaceAt(center.Position + offset);
				// Off-board offsets and repeated spaces are skipped, so a shape near an edge
				// covers fewer spaces.
				if (space == null || list.Contains(space))
					continue;
				var piece = space.AssignedPiece;
				bool isVoid = piece == null || piece.PieceType.IsVoid;
				if (isVoid && !includeVoids)
					continue;
				list.Add(space);
				// A covered piece scores when no chara and type are given, or when it is not
				// already the same as them. With includeVoids, voids are listed but never score.
				if (!isVoid && (chara == null && type == null || !piece.PieceType.IsSameAs(chara, type)))
					score++;
				if (piece != null)
					piece.SetShapeOrder(shape.OrderNo != null && i < shape.OrderNo.Length ? shape.OrderNo[i] : i);
			}
			// On a tie the earlier variant is kept, because the score must be strictly higher to
			// replace it.
			if (score > bestScore)
			{
				bestScore = score;
				best = list;
			}
		}
		return best;
	}

	// true when the spaces hold the shape (in any mirroring) somewhere among them
	public bool FitsComboShape(Shape shape, List<HexSpace> spaces, bool mirror, bool exact)
	{
		if (shape == null || shape.List == null || shape.List.Length == 0)
			return false;
		// Each space is tried as the anchor in all four mirrorings, and every offset must land on
		// a space inside the list. With exact, the list must also have as many spaces as the shape
		// has offsets; for example, a 4-offset shape in a 5-space combo fits only when exact is
		// false.
		for (int s = 0; s < spaces.Count; s++)
		{
			for (int v = 0; v < 4; v++)
			{
				var m = new Vector2((v & 1) == 0 ? 1 : -1, (v & 2) == 0 ? 1 : -1);
				bool fits = true;
				for (int i = 0; i < shape.List.Length && fits; i++)
				{
					var space = GetSpaceAt(spaces[s].Position + new Vector2(shape.List[i].x * m.x, shape.List[i].y * m.y));
					fits = space != null && spaces.Contains(space);
				}
				if (fits && (!exact || spaces.Count == shape.List.Length))
					return true;
			}
		}
		return false;
	}

	// -------- combos --------

	public ComboData GetAvailableComboData()
	{
		// The first free record is reset before reuse. When none is free a new one is added, so
		// the pool only grows.
		for (int i = 0; i < comboPool.Count; i++)
		{
			if (!comboPool[i].InUse)
			{
				comboPool[i].Reset();
				comboPool[i].InUse = true;
				return comboPool[i];
			}
		}
		var combo = new ComboData(this);
		combo.InUse = true;
		comboPool.Add(combo);
		return combo;
	}

	public List<ComboData> GetAllActiveCombos()
	{
		var list = new List<ComboData>();
		GetAllActiveCombos(list);
		return list;
	}

	public void GetAllActiveCombos(List<ComboData> list)
	{
		list.Clear();
		for (int i = 0; i < comboPool.Count; i++)
		{
			// Records that are done or hold no spaces are left out.
			if (comboPool[i].InUse && !comboPool[i].IsDone && comboPool[i].BlockList.Count > 0)
				list.Add(comboPool[i]);
		}
	}

	public ComboData GetAssignedCombo(HexSpace space)
	{
		for (int i = 0; i < comboPool.Count; i++)
		{
			// A space is reported as belonging to the first in-use, unfinished combo found in pool
			// order.
			if (comboPool[i].InUse && !comboPool[i].IsDone && comboPool[i].ContainsBlock(space))
				return comboPool[i];
		}
		return null;
	}

	public ComboData GetAssignedFollowUpCombo(HexSpace space)
	{
		var combo = GetAssignedCombo(space);
		return combo != null && combo.IsFollowUpCombo ? combo : null;
	}

	public bool IsInComboList(HexSpace space)
	{
		return space != null && GetAssignedCombo(space) != null;
	}

	public bool IsInComboList(PieceBase piece)
	{
		return piece != null && IsInComboList(piece.AssignedSpace);
	}

	public bool IsInNormalComboList(HexSpace space)
	{
		var combo = GetAssignedCombo(space);
		return combo != null && !combo.IsFollowUpCombo;
	}

	public bool IsInNormalComboList(PieceBase piece)
	{
		return piece != null && IsInNormalComboList(piece.AssignedSpace);
	}

	public bool IsInFollowUpCombo(HexSpace space)
	{
		return GetAssignedFollowUpCombo(space) != null;
	}

	public void ResetFollowUpCombo(ComboData combo)
	{
		combo.SetFollowUpCombo(false);
		for (int i = 0; i < combo.BlockList.Count; i++)
			combo.BlockList[i].SetPieceToFollowUpCombo(false);
	}

	public void RegisterCombo(ComboData combo)
	{
		combo.InUse = true;
		// A combo that is already pulsing keeps its timer; pieces not yet pulsing are synced to
		// the combo's remaining time.
		if (!combo.IsPulsing)
		{
			combo.SetPulseTimer(PulseTime);
			combo.SetPulsing(true);
		}
		for (int i = 0; i < combo.BlockList.Count; i++)
		{
			var piece = combo.BlockList[i].AssignedPiece;
			if (piece != null && !piece.IsPulsing)
				piece.ShowPulse(true, combo.PulseTimer);
		}
	}

	public void RegisterCombos()
	{
		FindMatches();
	}

	public void CheckPulseStart()
	{
		for (int i = 0; i < comboPool.Count; i++)
		{
			// Starts the pulse for in-use combos that hold spaces but are not pulsing yet.
			if (comboPool[i].InUse && !comboPool[i].IsPulsing && comboPool[i].BlockList.Count > 0)
				RegisterCombo(comboPool[i]);
		}
	}

	// the spaces connected to this one (4 ways) whose pieces match it
	public List<HexSpace> GetConnectedSameHexList(HexSpace start)
	{
		if (start == null || start.AssignedPiece == null)
			return new List<HexSpace>();
		// The accept function takes every neighbour, so only CanMatchWith between neighbours
		// limits the group.
		return Flood(start, next => true);
	}

	// the spaces reached from start through neighbours whose pieces match, that accept takes
	private List<HexSpace> Flood(HexSpace start, System.Func<HexSpace, bool> accept)
	{
		var list = new List<HexSpace>();
		var open = new Queue<HexSpace>();
		// A breadth-first fill. Each new space is compared with the space it was reached from, not
		// with start, so the group is held together by pairwise CanMatchWith links.
		list.Add(start);
		open.Enqueue(start);
		while (open.Count > 0)
		{
			var space = open.Dequeue();
			for (int i = 0; i < Adjacent.Length; i++)
			{
				var next = GetSpaceAt(space.Position + Adjacent[i]);
				// Empty neighbours and spaces already listed are skipped, and accept is asked only
				// after the type test passes.
				if (next == null || list.Contains(next) || next.AssignedPiece == null)
					continue;
				if (!space.AssignedPiece.PieceType.CanMatchWith(next.AssignedPiece.PieceType) || !accept(next))
					continue;
				list.Add(next);
				open.Enqueue(next);
			}
		}
		return list;
	}

	private bool IsMatchable(HexSpace space)
	{
		var piece = space.AssignedPiece;
		// A space can match only once its piece has arrived, is visible and is neither void nor
		// CantMatch, so falling pieces wait until they land.
		return piece != null && piece.IsVisible && space.HasPieceReached
			&& !piece.PieceType.IsVoid && !piece.PieceType.CantMatch;
	}

	// finds new groups of matching pieces: a group joins an active combo it touches,
	// a group of MinMatchCount or more starts a new combo
	private void FindMatches()
	{
		// done marks every space already flooded in this pass, so each group is built only once.
		var done = new HashSet<HexSpace>();
		for (int i = 0; i < HexList.Length; i++)
		{
			var start = HexList[i];
			// Spaces already in a combo never start a group; the accept test below deals with them
			// as neighbours.
			if (done.Contains(start) || !IsMatchable(start) || IsInComboList(start))
				continue;

			ComboData touching = null;
			done.Add(start);
			// The accept function stops at combo spaces but remembers the first touching combo
			// that is pulsing, is not a skill combo and still has time left. done.Add always
			// succeeds after the Contains check, so here it only records the space.
			var group = Flood(start, next =>
			{
				var combo = GetAssignedCombo(next);
				if (combo != null)
				{
					if (touching == null && combo.IsPulsing && !combo.IsSkillCombo && combo.PulseTimer > 0)
						touching = combo;
					return false;
				}
				return !done.Contains(next) && IsMatchable(next) && done.Add(next);
			});

			// A group touching a live combo joins it whatever its size, even a single piece.
			// Otherwise the group needs MinMatchCount spaces, and smaller groups are not rescanned
			// in this pass.
			if (touching != null)
				AddToCombo(touching, group);
			else if (group.Count >= MinMatchCount)
				StartCombo(group);
		}
	}

	private void StartCombo(List<HexSpace> group)
	{
		var combo = GetAvailableComboData();
		combo.AddToBlockList(group);
		// During fever the combo pulses for the rest of the fever plus PulseTime, for example 5 +
		// 1 = 6 seconds, and is marked as a follow-up so AttackAllFollowUp clears it.
		if (IsFollowUpTime)
		{
			combo.SetFollowUpCombo(true);
			combo.SetPulseTimer(FollowUpTimer + PulseTime);
		}
		else
			combo.SetPulseTimer(PulseTime);
		combo.SetPulsing(true);
		for (int i = 0; i < group.Count; i++)
		{
			group[i].AssignedPiece.ShowPulse(true, combo.PulseTimer);
			if (combo.IsFollowUpCombo)
				group[i].AssignedPiece.SetToFollowUpCombo(true);
		}
		// The bomb is reserved on the last space of the group in flood order; EraseCombo later
		// turns that piece into the bomb type.
		if (combo.CanCreateBomb() && !(IsTutorial && Tutorial != null && Tutorial.NoBombs))
			group[group.Count - 1].AssignedPiece.SetBombReserve(true);

		OnMatch(combo);
	}

	private void AddToCombo(ComboData combo, List<HexSpace> group)
	{
		combo.AddToBlockList(group);
		// Each join extends the pulse, for example 0.6 seconds left plus a ChainPulseAdd of 0.3
		// gives 0.9, and every piece, old and new, is resynced to it.
		combo.SetPulseTimer(combo.PulseTimer + ChainPulseAdd);
		for (int i = 0; i < combo.BlockList.Count; i++)
		{
			var piece = combo.BlockList[i].AssignedPiece;
			if (piece != null)
				piece.ShowPulse(true, combo.PulseTimer);
		}
		if (combo.IsFollowUpCombo)
			combo.MergeVisualPieces();
		OnMatch(combo);
	}

	private void OnMatch(ComboData combo)
	{
		// a dragged piece that joins a match leaves the finger
		if (TouchPiece != null && combo.ContainsBlock(TouchPiece.AssignedSpace))
			CancelDrag();
		if (IsTutorial && Tutorial != null)
			Tutorial.AddMatchCount(combo.BlockList.Count);
		// Only the unfinished skills of the first two charas see the match.
		for (int i = 0; i < CharaList.Length && i < 2; i++)
		{
			if (CharaList[i].Skill != null && !CharaList[i].Skill.IsSkillDone)
				CharaList[i].Skill.ProcessMatchData(combo);
		}
		for (int i = 0; i < leaderSkills.Count; i++)
		{
			leaderSkills[i].TriggerOnMatch(combo);
			leaderSkills[i].TriggerOnAllMatch(combo);
		}
	}

	public void ResetComboTimer(bool set)
	{
		comboTimer = set ? ComboEndTime : 0;
	}

	public void AddComboCount(int count, Vector3 pos)
	{
		ComboCount += count;
		ComboPos = pos;
		comboTimer = ComboEndTime;
		// Each call adds to the battle total and raises MaxCombo when the running count passes it.
		BattleResult.TotalCobmo += count;
		if (ComboCount > BattleResult.MaxCombo)
			BattleResult.MaxCombo = ComboCount;
		if (ComboPopup != null)
			ComboPopup.ShowCombo(ComboCount, pos);
	}

	private void EndCombo()
	{
		// A run of a single combo is not recorded as a chain.
		if (ComboCount > 1)
			BattleResult.AddChain(ComboCount);
		ComboCount = 0;
		if (ComboPopup != null)
			ComboPopup.StartHide(0);
	}

	// erases a combo whose pulse has ended
	private void EraseCombo(ComboData combo)
	{
		// Skill and enemy combos skip the combo count, the score call and the size and shape
		// stats.
		if (!combo.IsSkillCombo && !combo.IsEnemyCombo)
		{
			AddComboCount(1, combo.GetCenterPos());
			combo.ProcessScoreAndCoins(1f, BossPortrait.GetDisplayPos());
			BattleResult.AddSize(combo.BlockList.Count);
			for (int i = 0; i < leaderSkills.Count; i++)
			{
				// Each leader skill that has a shape records it when the combo's spaces contain
				// that shape in any mirroring, exact or not.
				if (leaderSkills[i].ShapeData != null && FitsComboShape(leaderSkills[i].ShapeData, combo.BlockList, false, false))
					BattleResult.AddShape(leaderSkills[i].ShapeData.ShapeId);
			}
			for (int i = 0; i < leaderSkills.Count; i++)
				leaderSkills[i].TriggerOnAttackNormal();
		}
		for (int i = 0; i < CharaList.Length && i < 2; i++)
		{
			if (CharaList[i].Skill != null && !CharaList[i].Skill.IsSkillDone)
				CharaList[i].Skill.ProcessComboData(combo);
		}

		// A bomb is made only if the combo qualifies, a bomb type was loaded and the tutorial
		// allows bombs.
		bool makeBomb = combo.CanCreateBomb() && bombType != null && !(IsTutorial && Tutorial != null && Tutorial.NoBombs);
		for (int i = 0; i < combo.BlockList.Count; i++)
		{
			var space = combo.BlockList[i];
			var piece = space.AssignedPiece;
			if (piece == null || !piece.IsVisible)	// a skill that hid its pieces before the pulse ended keeps them
				continue;
			// The reserved piece stays on its space and becomes the bomb. Every other visible
			// piece leaves its space and hides, which returns it to the free pool.
			if (makeBomb && piece.IsBombReserved)
			{
				piece.ShowPulse(false);
				piece.SetPanel(null, bombType);
				piece.SetBombReserve(false);
				continue;
			}
			if (piece.IsBombType)
				BattleResult.BombPopCount++;
			space.SetPiece(null, false, false);
			piece.StartHide();
		}
		combo.MarkDone();
		// A short spawn delay follows the erase, unless a delay is already pending.
		if (spawnDelay <= 0)
			SetSpawnDelay(0.05f);
	}

	// score, damage and pop counts of a combo's pieces
	public void ProcessComboScore(ComboData combo, float scale, Vector3 position)
	{
		ulong total = 0;
		// Bonus pieces raise the size used for the multiplier but add no per-piece damage.
		int count = combo.BlockList.Count + combo.BonusScoreCount;
		float sizeMult = 1f;
		if (scoreConfig != null && scoreConfig.MatchPieceNumMultiplier != null && scoreConfig.MatchPieceNumMultiplier.Length > 0)
			sizeMult = scoreConfig.fMatchPieceNumMultiplier(Mathf.Clamp(count, 0, scoreConfig.MatchPieceNumMultiplier.Length - 1));
		float leaderBonus = 0;
		for (int i = 0; i < leaderSkills.Count; i++)
			leaderBonus += leaderSkills[i].ProcScoreBonus();

		for (int i = 0; i < combo.BlockList.Count; i++)
		{
			var piece = combo.BlockList[i].AssignedPiece;
			if (piece == null || piece.PieceType.IsVoid)
				continue;
			BattleResult.TotalPopCount++;
			BattleResult.AddPiece(piece.PieceTypeData);
			// Skill combos credit the damage to the skill's chara, but pop counts and skill charge
			// still go to each piece's own chara.
			var chara = combo.IsSkillCombo && combo.SkillChara != null ? combo.SkillChara : piece.CharaInfo;
			if (piece.CharaInfo != null)
			{
				piece.CharaInfo.PopCount++;
				BattleResult.CharaPopCount++;
				if (piece.CharaInfo == MainCharaInfo)
					BattleResult.MainPopCount++;
				else if (piece.CharaInfo == SubCharaInfo)
					BattleResult.SubPopCount++;
				ChargeSkill(piece.CharaInfo, 1f);
			}
			if (chara == null)
				continue;
			// Per-piece damage is BaseAttack times (1 + AttackMultiplier) times the rank
			// multiplier. Negative results count as zero, and the ulong cast drops any fraction.
			float damage = chara.BaseAttack * (1f + chara.AttackMultiplier) * CharaMultiplier(chara);
			total += (ulong)Mathf.Max(0, damage);
		}
		// Enemy combos count pops and charge skill gauges but deal no damage and give no score.
		if (combo.IsEnemyCombo)
			return;

		// Worked example: a total of 300 with a size multiplier of 1.5, skill multiplier 1, scale
		// 1 and leader bonus 0.2 gives 300 * 1.8 = 540. The fever and rush multipliers then apply,
		// and BaseDamageAdd is added.
		float mult = sizeMult * combo.SkillMultiplier * scale * (1f + leaderBonus);
		if (combo.IsFollowUpCombo && scoreConfig != null && scoreConfig.FeverDamageMultiplier > 0)
			mult *= scoreConfig.fFeverDamageMultiplier;
		if (IsRushTime && scoreConfig != null && scoreConfig.RushDamageMultiplier > 0)
			mult *= scoreConfig.fRushDamageMultiplier;
		ulong damageTotal = (ulong)(total * mult) + (scoreConfig != null ? scoreConfig.BaseDamageAdd : 0);

		BattleResult.Score += damageTotal;
		if (IsRushTime)
		{
			int coin = 1;
			// Rush coins come from the chain table indexed by the current combo count, clamped to
			// its last entry, and each leader skill may then change the amount.
			if (scoreConfig != null && scoreConfig.ChainCoin != null && scoreConfig.ChainCoin.Length > 0)
				coin = scoreConfig.ChainCoin[Mathf.Clamp(ComboCount, 0, scoreConfig.ChainCoin.Length - 1)];
			for (int i = 0; i < leaderSkills.Count; i++)
				coin = leaderSkills[i].CheckCoinBonus(coin);
			BattleResult.RushCoin += coin;
		}
		// The fever gauge grows by the combo's space count unless stand gauge charging is blocked.
		if (!blockStandGauge)
			CountFollowUpGauge(combo.BlockList.Count);
		DamageBoss(damageTotal);
		if (DamagePopup != null)
		{
			DamagePopup.SetBasePos(position);
			DamagePopup.ShowYellow(damageTotal);
		}
	}

	private float CharaMultiplier(PuzzleChara chara)
	{
		// Without a score config every chara counts with 1; a config field of zero or less also
		// means 1.
		if (scoreConfig == null)
			return 1f;
		if (chara == MainCharaInfo)
			return scoreConfig.LeaderCharaMultiplier > 0 ? scoreConfig.fLeaderCharaMultiplier : 1f;
		if (chara == SubCharaInfo)
			return scoreConfig.SubCharaMultiplier > 0 ? scoreConfig.fSubCharaMultiplier : 1f;
		return scoreConfig.OtherCharaMultiplier > 0 ? scoreConfig.fOtherCharaMultiplier : 1f;
	}

	private void DamageBoss(ulong damage)
	{
		// Damage counts only while playing or preparing the clear, so rush hits after zero life
		// still go through.
		if (ClearState != EClearState.Playing && ClearState != EClearState.ClearPrepare)
			return;
		// With tutorial boss immunity, a hit that would finish the boss leaves it at 1 life
		// instead.
		if (IsTutorial && Tutorial != null && Tutorial.BossImmunity && damage >= BossPortrait.Life)
			damage = BossPortrait.Life > 0 ? BossPortrait.Life - 1 : 0;
		BossPortrait.Damage(damage);
		// Only the first drop to zero while Playing starts the clear.
		if (BossPortrait.Life == 0 && ClearState == EClearState.Playing)
			StartClear();
	}

	public void HealBoss(ulong heal)
	{
		BossPortrait.SetLife(BossPortrait.Life + heal);
	}

	// -------- skill gauges and skills --------

	private void ChargeSkill(PuzzleChara chara, float count)
	{
		if (blockSkillCharge)
			return;
		// Only the main and sub charas charge a gauge; pieces of other charas add nothing.
		if (chara == MainCharaInfo)
			AddSkillGauge(ECharaRank.Main, count);
		else if (chara == SubCharaInfo)
			AddSkillGauge(ECharaRank.Sub, count);
	}

	// the gauge counts popped pieces; it is full at the skill's activate count
	public void AddSkillGauge(ECharaRank rank, float count)
	{
		int i = (int)rank;
		float max = SkillGaugeMax(i);
		// The gauge is clamped to the range 0 to max. For example, with an activate count of 20,
		// 18 + 3 gives 20 and a rate of exactly 1.
		skillGauge[i] = Mathf.Clamp(skillGauge[i] + count, 0, max);
		UpdateGauges();
	}

	public void AddAllSkillGauge(PuzzleChara chara, float count)
	{
		// Adds the same amount to both rank gauges.
		for (int i = 0; i < skillGauge.Length; i++)
			AddSkillGauge((ECharaRank)i, count);
	}

	private float SkillGaugeMax(int i)
	{
		var skill = i < CharaList.Length ? CharaList[i].Skill : null;
		// Without a skill, or with an activate count of zero, the max is 1, which keeps the rate
		// division defined.
		return skill != null && skill.SkillActivateCount > 0 ? skill.SkillActivateCount : 1f;
	}

	private float GetSkillGaugeRate(ECharaRank rank)
	{
		return skillGauge[(int)rank] / SkillGaugeMax((int)rank);
	}

	public bool IsAnySkillActive()
	{
		for (int i = 0; i < CharaList.Length && i < 2; i++)
		{
			if (CharaList[i].Skill != null && !CharaList[i].Skill.IsSkillDone)
				return true;
		}
		for (int i = 0; i < enemySkills.Count; i++)
		{
			if (!enemySkills[i].IsSkillDone)
				return true;
		}
		return false;
	}

	public bool IsPlayingSkillIntro()
	{
		for (int i = 0; i < CharaList.Length && i < 2; i++)
		{
			if (CharaList[i].Skill != null && CharaList[i].Skill.IsIntroPlaying)
				return true;
		}
		return IsPlayerCutinActive || IsEnemyCutinActive;
	}

	// a full gauge fires its chara's skill
	private bool TryActivateSkill(int i)
	{
		// A skill fires only while playing, when skills are not blocked or banned, no skill is
		// already running, the tutorial allows skills and the gauge rate has reached 1.
		if (ClearState != EClearState.Playing || blockOtherSkills || skillBan[i] || IsAnySkillActive())
			return false;
		if (IsTutorial && Tutorial != null && (Tutorial.NoSkills || Tutorial.BlockSkills))
			return false;
		var skill = CharaList[i].Skill;
		if (skill == null || GetSkillGaugeRate((ECharaRank)i) < 1f)
			return false;

		// The gauge empties before the cut-in. Each unfinished enemy skill and every leader skill
		// then gets to react to the activation.
		skillGauge[i] = 0;
		SkillCount[i]++;
		if (i == (int)ECharaRank.Main)
			BattleResult.MainSkillCount++;
		else
			BattleResult.SubSkillCount++;
		UpdateGauges();
		skill.StartCutIn();
		for (int s = 0; s < enemySkills.Count; s++)
		{
			if (!enemySkills[s].IsSkillDone)
				enemySkills[s].ProcessSkillData(skill);
		}
		for (int l = 0; l < leaderSkills.Count; l++)
			leaderSkills[l].TriggerOnAttackSkill((ECharaRank)i);
		return true;
	}

	public void BanSkill(PuzzleChara chara, bool set)
	{
		// Bans are stored by rank index, so only charas in the first two slots can be banned.
		for (int i = 0; i < skillBan.Length && i < CharaList.Length; i++)
		{
			if (CharaList[i] == chara)
				skillBan[i] = set;
		}
	}

	public void SetLeaderSkillBan(bool set)
	{
		BanLeaderSkill = set;
	}

	public void ShowPlayerCutin(PuzzleChara chara)
	{
		playerCutinTimer = CutinTime;
	}

	public void ShowEnemyCutin(EnemyData enemy, EnemySkillData skill)
	{
		enemyCutinTimer = CutinTime;
		for (int i = 0; i < leaderSkills.Count; i++)
			leaderSkills[i].TriggerOnEnemySkill();
	}

	public void SetBlockMatching(bool set) { blockMatching = set; }
	public void SetBlockOtherSkills(bool set) { blockOtherSkills = set; }
	public void SetBlockSkillCharge(bool set) { blockSkillCharge = set; }
	public void SetBlockStandGauge(bool set) { blockStandGauge = set; }
	public void SetGameTimePause(bool set) { gameTimePaused = set; }

	public IEnumerator WaitForGameTime(float seconds, PuzzleSkillBase skill = null, bool realTime = false)
	{
		float timer = seconds;
		while (timer > 0)
		{
			// The wait ends early once the given skill is cancelled.
			if (skill != null && skill.IsCancelSkill)
				yield break;
			// With realTime the countdown uses the engine delta, so it keeps running while the
			// game is paused; otherwise GameTick stops it.
			timer -= realTime ? Engine.GameDeltaTime : GameTick;
			yield return null;
		}
	}

	// -------- fever (follow-up) and rush --------

	public void CountFollowUpGauge(float count, PieceBase piece = null, Vector3 pos = default(Vector3), int index = 0, bool playSound = true, bool showEffect = true)
	{
		// The counter does not charge during fever or rush.
		if (IsFollowUpTime || IsRushTime)
			return;
		float mult = IsTutorial && Tutorial != null ? Tutorial.FollowUpMult : 1f;
		// The counter is capped at the activate count. For example, 28 + 5 with a multiplier of 1
		// gives 30, which makes IsFollowUpCharged true.
		FollowUpCounter = Mathf.Min(FollowUpActiveCount, FollowUpCounter + count * mult);
		UpdateGauges();
	}

	public void TryStartFollowUp()
	{
		// A fever starts only with a full counter, outside a running fever and while playing.
		if (!IsFollowUpCharged || IsFollowUpTime || ClearState != EClearState.Playing)
			return;
		FollowUpCounter = 0;
		FollowUpTimer = FollowUpActiveTime;
		feverShowTimer = FeverStartShowTime;
		BattleResult.FeverCount++;
		// the combos pulsing now join the fever
		for (int i = 0; i < comboPool.Count; i++)
		{
			var combo = comboPool[i];
			if (combo.InUse && !combo.IsDone && combo.IsPulsing && !combo.IsSkillCombo)
			{
				// Combos already pulsing join the fever with the same timer a new fever combo
				// gets, so they last until the fever ends plus PulseTime.
				combo.SetPulseTimer(FollowUpTimer + PulseTime);
				combo.StartFollowUpPulse();
			}
		}
		UpdateGauges();
	}

	public void SetFollowUpTime(float time)
	{
		FollowUpTimer = time;
	}

	// at the fever's end every stand combo attacks
	public void AttackAllFollowUp()
	{
		for (int i = 0; i < comboPool.Count; i++)
		{
			var combo = comboPool[i];
			// Every in-use, unfinished follow-up combo is cleared at once.
			if (combo.InUse && !combo.IsDone && combo.IsFollowUpCombo)
				combo.ClearCombo();
		}
	}

	public void WaitAutoAttack(float wait)
	{
		// Keeps the longest wait requested so far.
		autoAttackWait = Mathf.Max(autoAttackWait, wait);
	}

	public void AddAttackTime(float time)
	{
		// Added time never pushes the remaining time past MaxBattleTime.
		RemainingTime = Mathf.Min(MaxBattleTime, RemainingTime + time);
	}

	public void SetBattleTime(float time)
	{
		RemainingTime = time;
	}

	private void StartClear()
	{
		ClearState = EClearState.ClearPrepare;
		BattleResult.IsVictory = true;
		CancelDrag();
		// Rush runs unless a tutorial disallows it, and a positive tutorial override replaces
		// RushDuration.
		bool rush = !IsTutorial || Tutorial == null || Tutorial.AllowRush;
		if (rush)
		{
			IsRushTime = true;
			BattleResult.EnteredRush = true;
			rushTimer = IsTutorial && Tutorial != null && Tutorial.OverrideRushTime > 0 ? Tutorial.OverrideRushTime : RushDuration;
			if (RushTime != null)
				RushTime.Play(MainCharaInfo);
		}
		else
			rushTimer = 0;
	}

	private void StartLost()
	{
		ClearState = EClearState.LostPrepare;
		BattleResult.IsVictory = false;
		CancelDrag();
	}

	// -------- spawning and gravity --------

	public void SetStopSpawnTimer(float time) { stopSpawnTimer = time; }
	public void SetSpawnDelay(float time) { spawnDelay = time; }
	/// <summary>
	/// The index restarts at zero; passing null falls back to the tutorial list or to random
	/// choice.
	/// </summary>
	public void SetRespawnList(int[] list) { respawnList = list; respawnIndex = 0; }
	public void StartSpawnMode() { spawnMode = true; }

	public void SetSpawnList(List<PuzzleChara> list)
	{
		spawnList.Clear();
		spawnList.AddRange(list);
	}

	public void BanCharaSpawn(PuzzleChara chara)
	{
		// Each chara is listed at most once.
		if (!bannedCharas.Contains(chara))
			bannedCharas.Add(chara);
	}

	public void UnBanCharaSpawn(PuzzleChara chara)
	{
		bannedCharas.Remove(chara);
	}

	private PuzzleChara NextSpawnChara()
	{
		// A respawn list that has been set takes priority. Otherwise a tutorial spawn list is
		// adopted into respawnList, so its index keeps advancing across calls.
		int[] order = respawnList ?? (IsTutorial && Tutorial != null ? Tutorial.SpawnList : null);
		if (order != null && order.Length > 0)
		{
			if (respawnList == null)
				respawnList = order;
			// Both the position and the chara index wrap around. With order {0, 1, 2} and two
			// charas, the third spawn reads 2 and takes CharaList[0].
			var chara = CharaList[order[respawnIndex % order.Length] % CharaList.Length];
			respawnIndex++;
			return chara;
		}
		var list = new List<PuzzleChara>();
		for (int i = 0; i < spawnList.Count; i++)
		{
			if (!bannedCharas.Contains(spawnList[i]))
				list.Add(spawnList[i]);
		}
		// If every listed chara is banned, the ban is ignored and the whole list is used.
		if (list.Count == 0)
			list.AddRange(spawnList);
		return list[Random.Range(0, list.Count)];
	}

	// fills every empty space at once with pieces that make no match
	public void RePopulateBlocks()
	{
		for (int i = 0; i < HexList.Length; i++)
		{
			var space = HexList[i];
			if (space.AssignedPiece != null)
				continue;
			var piece = GetFreePiece();
			// An empty pool ends the fill and leaves the remaining spaces empty.
			if (piece == null)
				return;
			piece.SetPanel(NextSpawnChara(), null);
			// Up to ten rerolls try to avoid a starting match; after that the last roll is kept
			// even if it matches.
			for (int tries = 0; tries < 10 && WouldMatch(space, piece); tries++)
				piece.SetPanel(NextSpawnChara(), null);
			// Pieces start one board height above their space and fall into place.
			piece.SetPosition(space.transform.position + new Vector3(0, SpaceSize * GridHeight, 0));
			piece.StartShow();
			space.SetPiece(piece, true, false);
		}
	}

	private bool WouldMatch(HexSpace space, PieceBase piece)
	{
		// Counts the new piece plus the connected group of each neighbour with the same chara. For
		// example, neighbours in groups of 2 and 1 give 1 + 2 + 1 = 4, which is a match with
		// MinMatchCount 4.
		int same = 1;
		for (int i = 0; i < Adjacent.Length; i++)
		{
			var next = GetSpaceAt(space.Position + Adjacent[i]);
			if (next != null && next.AssignedPiece != null && next.AssignedPiece.CharaInfo == piece.CharaInfo)
				same += GetConnectedSameHexList(next).Count;
		}
		return same >= MinMatchCount;
	}

	// pieces fall into empty spaces below them; the top spaces get new pieces
	private void DropPieces()
	{
		bool spawned = false;
		bool dropped = false;
		for (int x = 0; x < GridWidth; x++)
		{
			// Each column is scanned from the bottom row up. A piece pulled down empties the space
			// above it, and a later iteration of the same column fills that space, so one pass can
			// settle a whole column.
			for (int y = GridHeight - 1; y >= 0; y--)
			{
				var space = GetSpaceAt(x, y);
				if (space.AssignedPiece != null)
					continue;

				HexSpace from = null;
				bool blocked = false;
				for (int above = y - 1; above >= 0; above--)
				{
					var s = GetSpaceAt(x, above);
					var piece = s.AssignedPiece;
					if (piece == null)
						continue;
					// The dragged piece, pieces in combos and pieces without gravity are not
					// pulled down. The first two, and types that block gravity, also end the
					// search, while other non-falling types are skipped over.
					if (piece == TouchPiece || IsInComboList(s) || !piece.PieceType.HasGravity)
					{
						blocked = piece.PieceType.BlocksGravity || IsInComboList(s) || piece == TouchPiece;
						if (blocked)
							break;
						continue;
					}
					from = s;
					break;
				}
				if (from != null)
				{
					var piece = from.AssignedPiece;
					from.SetPiece(null, false, false);
					space.SetPiece(piece, true, false);
					dropped = true;
				}
				else if (!blocked && spawnMode && stopSpawnTimer <= 0)
				{
					var piece = GetFreePiece();
					if (piece == null)
						continue;
					var top = GetSpaceAt(x, 0);
					piece.SetPanel(NextSpawnChara(), null);
					// The new piece starts GridHeight - y spaces above the top space; for example,
					// on a 7-high board a piece for y = 6 starts one space above the top.
					piece.SetPosition(top.transform.position + new Vector3(0, SpaceSize * (GridHeight - y), 0));
					piece.StartShow();
					space.SetPiece(piece, true, false);
					spawned = true;
					for (int l = 0; l < leaderSkills.Count; l++)
						leaderSkills[l].TriggerOnPieceDrop(piece);
					for (int c = 0; c < CharaList.Length && c < 2; c++)
					{
						if (CharaList[c].Skill != null && !CharaList[c].Skill.IsSkillDone)
							CharaList[c].Skill.ProcessNewPieceData(piece);
					}
				}
			}
		}
		SpawnState = stopSpawnTimer > 0 ? ESpawnState.Stop : (spawned || dropped ? ESpawnState.Drop : ESpawnState.Wait);
	}

	// -------- enemy --------

	// the enemy turns standard pieces into its attack pieces
	private void EnemyAttack()
	{
		var type = enemyAttackType;
		// With no attack type loaded nothing is converted; otherwise at least one piece is, even
		// with zero attack power.
		int count = type == null ? 0 : Mathf.Max(1, StageInfo.EnemyData.AttackPower);
		var targets = new List<PieceBase>();
		for (int i = 0; i < HexList.Length; i++)
		{
			var piece = HexList[i].AssignedPiece;
			// Only visible standard pieces that are outside combos and not being dragged can be
			// converted.
			if (piece == null || !piece.IsVisible || !piece.IsStandardType || IsInComboList(HexList[i]) || piece == TouchPiece)
				continue;
			targets.Add(piece);
		}
		for (int i = 0; i < count && targets.Count > 0; i++)
		{
			// Targets are chosen at random without repeats, so a short list caps how many pieces
			// change.
			int index = Random.Range(0, targets.Count);
			ReAssignPieceChara(targets[index], GetCharaPieceType(null, type), type, true);
			targets.RemoveAt(index);
		}
		// The shakes and the leader triggers run even when no piece was converted.
		Models[0].PlayShake();
		PlayShake();
		for (int i = 0; i < leaderSkills.Count; i++)
			leaderSkills[i].TriggerOnEnemyAttack();
	}

	/// <summary>
	/// Shake lengths in seconds; IsShakeComplete reports true once the timer is at or below zero.
	/// </summary>
	public void PlayShake() { shakeTimer = 0.3f; }
	public void PlayShakeWeak() { shakeTimer = 0.15f; }
	public void PlayShakeStrong() { shakeTimer = 0.5f; }
	public bool IsShakeComplete() { return shakeTimer <= 0; }

	public void HideHint(bool set)
	{
		for (int i = 0; i < HexList.Length; i++)
		{
			// Calls ShowHint(false) on the type of every assigned piece.
			if (HexList[i].AssignedPiece != null)
				HexList[i].AssignedPiece.PieceType.ShowHint(false);
		}
	}

	public void ShowPopupTutorial(PieceTypeData data)
	{
		// Stores 1 under the type's help key in PlayerPrefs.
		PlayerPrefs.SetInt(data.HelpSaveKey, 1);
	}

	public void AddBombPopCount()
	{
		BattleResult.BombPopCount++;
	}

	// a move that makes a match: a piece and a neighbouring space to swap it with
	public void GetAutoMatchSuggestion(out HexSpace from, out HexSpace to)
	{
		// Returns the first pair in board order whose swap would make a match, or null for both
		// when no such pair exists.
		for (int i = 0; i < HexList.Length; i++)
		{
			if (!CanMoveSpace(HexList[i]))
				continue;
			for (int a = 0; a < Adjacent.Length; a++)
			{
				var next = GetSpaceAt(HexList[i].Position + Adjacent[a]);
				if (!CanMoveSpace(next))
					continue;
				if (SwapMakesMatch(HexList[i], next))
				{
					from = HexList[i];
					to = next;
					return;
				}
			}
		}
		from = null;
		to = null;
	}

	private bool SwapMakesMatch(HexSpace a, HexSpace b)
	{
		var pa = a.AssignedPiece;
		var pb = b.AssignedPiece;
		// Swapping two pieces that already match each other changes nothing, so such pairs are
		// rejected.
		if (pa.PieceType.CanMatchWith(pb.PieceType))
			return false;
		var group = new HashSet<HexSpace>();
		for (int i = 0; i < Adjacent.Length; i++)
		{
			var next = GetSpaceAt(b.Position + Adjacent[i]);
			// Looks at b's neighbours other than a, skipping combo spaces, and unites the groups
			// that would match a's piece once it moves into b.
			if (next == null || next == a || next.AssignedPiece == null || IsInComboList(next))
				continue;
			if (pa.PieceType.CanMatchWith(next.AssignedPiece.PieceType))
				group.UnionWith(GetConnectedSameHexList(next));
		}
		// a's own space is removed from the union, and the moved piece counts as one. For example,
		// three matching pieces around b give 3 + 1 = 4, enough for MinMatchCount 4.
		group.Remove(a);
		return group.Count + 1 >= MinMatchCount;
	}

	// -------- gauges --------

	private void UpdateGauges()
	{
		if (TimeGauge != null && MaxBattleTime > 0)
			TimeGauge.SetGaugeRate(RemainingTime / MaxBattleTime);
		for (int i = 0; i < SkillGauge.Length && i < skillGauge.Length; i++)
		{
			if (SkillGauge[i] != null && CharaList != null)
				SkillGauge[i].SetGaugeRate(GetSkillGaugeRate((ECharaRank)i));
		}
		if (FollowUpGauge != null)
			FollowUpGauge.SetGaugeRate(IsFollowUpTime ? FollowUpTimer / FollowUpActiveTime : FollowUpCounter / FollowUpActiveCount);
	}
}
