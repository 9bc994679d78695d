/*
 * Runs one puzzle skill, for a player or an enemy, as a state machine driven by Update: Cutin,
 * then Intro, then Active, then None. One of the SetPuzzleStage overloads must run first, because
 * SkillSet, the shapes and the piece types all come from it. StartCutIn then begins each use.
 * Activate builds the target list and starts the coroutine for the skill type. While Active,
 * effectTimer, inputTimer, IsSkillInputing and AllowNormalInput together decide when the outro
 * runs. Optional intro, during and ending effect objects are created once, reused across uses, and
 * toggled on and off.
 */
using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;

public partial class PuzzleSkillBase : EngineBehaviour
{
	/// <summary>
	/// Instantiated at most once, by Prepare or by StartIntro, whichever runs first. It is shown in
	/// the Intro state, and Update holds there until its SkillIntro reports IsDone.
	/// </summary>
	[Header("発動時の演出")]
	public GameObject IntroPrefab;

	/// <summary>
	/// Cached instance of IntroPrefab, reused on every later use instead of being created again.
	/// </summary>
	private SkillIntro IntroObj;

	/// <summary>
	/// Shown by Activate for the whole Active state and hidden again by StartOutro.
	/// </summary>
	[Header("発動中の演出")]
	public GameObject DuringPrefab;

	private SkillIntro DuringObj;

	/// <summary>
	/// Shown by ShowEndingEffect. IsEndingEffectDone treats a missing instance as already finished.
	/// </summary>
	[Header("発動後の演出")]
	public GameObject EndingPrefab;

	private SkillIntro EndingObj;

	[Header("マスに当てるエフェクト")]
	public GameObject SpaceEffect;

	private List<GameObject> spaceEffects = new List<GameObject>();

	[Header("範囲に当てるエフェクト")]
	public GameObject AreaEffect;

	/// <summary>
	/// Seven entries, each defaulting to a zero offset; AreaScale below also has seven entries,
	/// each defaulting to 1.
	/// </summary>
	public Vector3[] AreaOffset = new Vector3[]
	{
		Vector3.zero,
		Vector3.zero,
		Vector3.zero,
		Vector3.zero,
		Vector3.zero,
		Vector3.zero,
		Vector3.zero
	};

	public float[] AreaScale = new float[]
	{
		1f,
		1f,
		1f,
		1f,
		1f,
		1f,
		1f
	};

	private List<GameObject> areaEffects = new List<GameObject>();

	[Header("画面に当てるエフェクト")]
	public GameObject ScreenEffect;

	private List<GameObject> screenEffects = new List<GameObject>();

	[Header("プレイヤーに当てるエフェクト")]
	public GameObject PlayerEffect;

	private List<GameObject> playerEffects = new List<GameObject>();

	[Header("敵に当てるエフェクト")]
	public GameObject EnemyEffect;

	private List<GameObject> enemyEffects = new List<GameObject>();

	[Header("消去上書きエフェクト")]
	public GameObject DeleteEffect;

	[Header("変化上書きエフェクト")]
	public GameObject ChangeEffect;

	[Header("効果用テクスチャ")]
	public Sprite TextureEffect;

	[Header("エフェクトの汎用サウンド再生するか")]
	public bool PlayGenericSounds = true;

	/// <summary>
	/// Reset to 0 by StartCutIn at the start of every use.
	/// </summary>
	private int skillCounter;

	/// <summary>
	/// Counts down before effectTimer may move. It is only armed when InputOnTimer is true, which
	/// it never is here.
	/// </summary>
	private float inputTimer;

	/// <summary>
	/// Remaining Active time. Activate sets it to 1, UpdateInput lowers it, and once it is no
	/// longer above zero Update calls StartOutro.
	/// </summary>
	protected float effectTimer;

	protected PuzzleStage puzzleStage;

	private ComboData dioComboData;

	private float basePulseAdd = 0.25f;

	/// <summary>
	/// Length copied into inputTimer and the display values when the input timer is armed.
	/// </summary>
	private float inputTime = 3f;

	/// <summary>
	/// Reset to 0 by StartCutIn.
	/// </summary>
	private int subRoutineCounter;

	/// <summary>
	/// Starts true so that a skill never used reads as inactive. StartCutIn clears it; a cancelled
	/// StartIntro and the default branch of ProcessEffect set it again.
	/// </summary>
	private bool mainRoutineDone = true;

	[Header("OrderNoによって処理されるインターバル")]
	public float ShapeOrderInterval = 0.05f;

	[Header("ロックが起きるインターバル")]
	public float LockOnInterval = 0.1f;

	[Header("ロックから消去までのインターバル")]
	public float ClearLockInterval = 0.2f;

	public ECharaRank CharaRank { get; set; }

	/// <summary>
	/// Player and enemy are told apart only by whether the character overload of SetPuzzleStage set
	/// CharaInfo.
	/// </summary>
	public bool IsPlayerSkill
	{
		get
		{
			return !(this.CharaInfo == null);
		}
	}

	public PuzzleChara CharaInfo
	{
		get;
		private set;
	}

	public EnemyData EnemyInfo
	{
		get;
		private set;
	}

	public EnemySkillData EnemySkillInfo
	{
		get;
		private set;
	}

	public SkillSet SkillSet
	{
		get;
		private set;
	}

	/// <summary>
	/// Null for enemy skills, which is why every Param getter checks IsPlayerSkill before reading
	/// it.
	/// </summary>
	public SkillData SkillData
	{
		get
		{
			return this.IsPlayerSkill ? this.CharaInfo.Chara.CurrentSkill : null;
		}
	}

	public ESkillType SkillType
	{
		get
		{
			return this.SkillSet.SkillType;
		}
	}

	public ESkillTargetType TargetType
	{
		get
		{
			return this.SkillSet.SkillTargetType;
		}
	}

	public PieceTypeData TargetPieceType
	{
		get;
		private set;
	}

	public ESkillRangeType RangeType
	{
		get
		{
			return this.SkillSet.SkillRangeType;
		}
	}

	public PieceTypeData ChangePieceType
	{
		get;
		private set;
	}

	public PieceTypeData EffectPieceType
	{
		get;
		private set;
	}

	public ESkillStyleType SkillStyle
	{
		get
		{
			return this.SkillSet.SkillStyleId;
		}
	}

	/// <summary>
	/// True unless the skill set says to ignore blank cells.
	/// </summary>
	public bool FillVoids
	{
		get
		{
			return !this.SkillSet.IgnoreBlank;
		}
	}

	/// <summary>
	/// Values are stored as integer hundredths, for example a stored 150 reads as 1.5f. The enemy
	/// path reads EnemySkillInfo instead.
	/// </summary>
	public float ParamA
	{
		get
		{
			return this.IsPlayerSkill ? ((float)this.SkillData.ParamA / 100f) : ((float)this.EnemySkillInfo.ParamA / 100f);
		}
	}

	public float ParamB
	{
		get
		{
			return this.IsPlayerSkill ? ((float)this.SkillData.ParamB / 100f) : ((float)this.EnemySkillInfo.ParamB / 100f);
		}
	}

	public float ParamC
	{
		get
		{
			return this.IsPlayerSkill ? ((float)this.SkillData.ParamC / 100f) : ((float)this.EnemySkillInfo.ParamC / 100f);
		}
	}

	public float ParamD
	{
		get
		{
			return this.IsPlayerSkill ? ((float)this.SkillData.ParamD / 100f) : ((float)this.EnemySkillInfo.ParamD / 100f);
		}
	}

	public float ParamE
	{
		get
		{
			return this.IsPlayerSkill ? ((float)this.SkillData.ParamE / 100f) : ((float)this.EnemySkillInfo.ParamE / 100f);
		}
	}

	/// <summary>
	/// Enemy skills always report 0.
	/// </summary>
	public int SkillActivateCount
	{
		get
		{
			return this.IsPlayerSkill ? (this.SkillData.ActivateCount) : 0;
		}
	}

	public Shape ShapeDataA
	{
		get;
		private set;
	}

	public Shape ShapeDataB
	{
		get;
		private set;
	}

	public Shape ShapeDataC
	{
		get;
		private set;
	}

	public Shape ShapeDataD
	{
		get;
		private set;
	}

	public Shape ShapeDataE
	{
		get;
		private set;
	}

	/// <summary>
	/// Depends on enum order: every value declared from Tap_Piece through Tap_EnemyPlayer counts as
	/// a tap skill, so inserting values into that span changes the result.
	/// </summary>
	public bool RequiresTap
	{
		get
		{
			return this.RangeType >= ESkillRangeType.Tap_Piece && this.RangeType <= ESkillRangeType.Tap_EnemyPlayer;
		}
	}

	/// <summary>
	/// Same order rule for the Flick_Piece through Flick_Area span.
	/// </summary>
	public bool RequiresFlick
	{
		get
		{
			return this.RangeType >= ESkillRangeType.Flick_Piece && this.RangeType <= ESkillRangeType.Flick_Area;
		}
	}

	public bool RequiresInput
	{
		get
		{
			return this.RequiresTap || this.RequiresFlick;
		}
	}

	/// <summary>
	/// Always false, so Activate never arms inputTimer and UpdateInput goes straight to its later
	/// branches.
	/// </summary>
	public bool InputOnTimer
	{
		get
		{
			return false;
		}
	}

	public bool IsSkillInputing
	{
		get;
		private set;
	}

	public bool AllowNormalInput
	{
		get;
		private set;
	}

	public bool PoolMatchData
	{
		get;
		private set;
	}

	public bool PoolComboData
	{
		get;
		private set;
	}

	public bool PoolSkillActivation
	{
		get;
		private set;
	}

	public bool PoolNewPieceData
	{
		get;
		private set;
	}

	/// <summary>
	/// True for the whole Cutin state, and afterwards for as long as the intro object is still
	/// active.
	/// </summary>
	public bool IsIntroPlaying
	{
		get
		{
			return this.State == PuzzleSkillBase.ESkillState.Cutin || (this.IntroObj != null && this.IntroObj.gameObject.activeInHierarchy);
		}
	}

	/// <summary>
	/// Only StartIntro reads this flag. A cancel therefore takes effect only if it arrives after
	/// StartCutIn, which resets it, and before Update leaves Cutin.
	/// </summary>
	public bool IsCancelSkill
	{
		get;
		private set;
	}

	public void CancelSkill()
	{
		this.IsCancelSkill = true;
	}

	/// <summary>
	/// Incremented once per StartCutIn. LevelUpdateUseCountMaxC derives the boost level from it.
	/// </summary>
	public int SkillUseCount
	{
		get;
		private set;
	}

	/// <summary>
	/// DisplayTimeMax and DisplayTime form a countdown pair: 1 at cutin, 1 again on Activate, and 0
	/// on a cancel.
	/// </summary>
	public float DisplayTimeMax
	{
		get;
		protected set;
	}

	public float DisplayTime
	{
		get;
		protected set;
	}

	/// <summary>
	/// State returns to None only through EndSkill.
	/// </summary>
	public bool IsSkillDone
	{
		get
		{
			return this.State == PuzzleSkillBase.ESkillState.None;
		}
	}

	/// <summary>
	/// Set by StartCutIn and never cleared here; the public setter lets callers reset it.
	/// </summary>
	public bool WasActive
	{
		get;
		set;
	}

	/// <summary>
	/// Tracks mainRoutineDone, not State. The skill can be back in None while its coroutine is
	/// still running, or the reverse.
	/// </summary>
	public bool IsInactive
	{
		get
		{
			return this.mainRoutineDone;
		}
	}

	/// <summary>
	/// Optional gauge. Every level update returns early when it is null.
	/// </summary>
	public SkillGaugeLv SkillLevel;

	public void SetSkillGaugeLv(SkillGaugeLv lv)
	{
		this.SkillLevel = lv;
	}

	public bool IsBoostSkill
	{
		get
		{
			return this.SkillStyle == ESkillStyleType.Boost;
		}
	}

	public PuzzleSkillBase.ESkillState State
	{
		get;
		private set;
	}

	/// <summary>
	/// Effect objects are created in a coroutine so that the work can be spread over several
	/// frames.
	/// </summary>
	public void Start()
	{
		base.StartCoroutine(this.Prepare());
	}

	/// <summary>
	/// Waits two frames, then builds each configured effect object hidden, one per frame, so that
	/// the first use does not pay for instantiation. The null checks mean that if a use has already
	/// created an object, no duplicate is made here.
	/// </summary>
	private IEnumerator Prepare()
	{
		yield return null;
		yield return null;
		if (this.IntroPrefab != null)
		{
			if (this.IntroObj == null)
			{
				GameObject gameObject = EngineBehaviour.InstantiatePrefab(this.IntroPrefab, base.gameObject, true);
				gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
				Vector3 localPosition = gameObject.transform.localPosition;
				// The intro is pushed to local z -500; StartIntro applies the same value, so
				// change both together.
				localPosition.z = -500f;
				gameObject.transform.localPosition = localPosition;
				this.IntroObj = gameObject.GetComponent<SkillIntro>();
			}
			this.IntroObj.gameObject.SetActive(false);
			yield return null;
		}
		if (this.DuringPrefab != null)
		{
			if (this.DuringObj == null)
			{
				GameObject gameObject2 = EngineBehaviour.InstantiatePrefab(this.DuringPrefab, base.gameObject, true);
				gameObject2.transform.localScale = new Vector3(1f, 1f, 1f);
				this.DuringObj = gameObject2.GetComponent<SkillIntro>();
			}
			this.DuringObj.gameObject.SetActive(false);
			yield return null;
		}
		if (this.EndingPrefab != null)
		{
			if (this.EndingObj == null)
			{
				GameObject gameObject3 = EngineBehaviour.InstantiatePrefab(this.EndingPrefab, base.gameObject, true);
				gameObject3.transform.localScale = new Vector3(1f, 1f, 1f);
				this.EndingObj = gameObject3.GetComponent<SkillIntro>();
			}
			this.EndingObj.gameObject.SetActive(false);
			yield return null;
		}
		yield break;
	}

	/// <summary>
	/// Reads the skill set from the character and the shape ids from its current SkillData. The
	/// gauge is shown only for boost-style skills and reset to level 1. Every getter backed by
	/// SkillSet, including IsBoostSkill, which Update reads each frame, needs this overload or the
	/// enemy one to have run first.
	/// </summary>
	public void SetPuzzleStage(PuzzleStage stage, PuzzleChara info)
	{
		this.puzzleStage = stage;
		this.CharaInfo = info;
		this.SkillSet = info.Chara.SkillSet;
		this.ShapeDataA = ResourceManager.ShapeDatabase.GetShape(this.SkillData.ShapeIdA);
		this.ShapeDataB = ResourceManager.ShapeDatabase.GetShape(this.SkillData.ShapeIdB);
		this.ShapeDataC = ResourceManager.ShapeDatabase.GetShape(this.SkillData.ShapeIdC);
		this.ShapeDataD = ResourceManager.ShapeDatabase.GetShape(this.SkillData.ShapeIdD);
		this.ShapeDataE = ResourceManager.ShapeDatabase.GetShape(this.SkillData.ShapeIdE);
		this.TargetPieceType = ResourceManager.CharacterDatabase.GetPiece(this.SkillSet.SkillTargetPieceType);
		this.ChangePieceType = ResourceManager.CharacterDatabase.GetPiece(this.SkillSet.PieceType);
		this.EffectPieceType = ResourceManager.CharacterDatabase.GetPiece(this.SkillSet.EffectPieceType);
		if (this.SkillLevel != null)
		{
			this.SkillLevel.SetVisible(this.IsBoostSkill);
			this.SkillLevel.SetLevel(1);
		}
	}

	/// <summary>
	/// Looks the skill set up by the enemy's skill set id. Shapes come from EnemySkillInfo, and no
	/// gauge is set up.
	/// </summary>
	public void SetPuzzleStage(PuzzleStage stage, EnemyData enemy, EnemySkillData info)
	{
		this.puzzleStage = stage;
		this.EnemyInfo = enemy;
		this.EnemySkillInfo = info;
		this.SkillSet = ResourceManager.CharacterDatabase.GetSkill(info.EnemySkillSetId);
		this.ShapeDataA = ResourceManager.ShapeDatabase.GetShape(this.EnemySkillInfo.ShapeIdA);
		this.ShapeDataB = ResourceManager.ShapeDatabase.GetShape(this.EnemySkillInfo.ShapeIdB);
		this.ShapeDataC = ResourceManager.ShapeDatabase.GetShape(this.EnemySkillInfo.ShapeIdC);
		this.ShapeDataD = ResourceManager.ShapeDatabase.GetShape(this.EnemySkillInfo.ShapeIdD);
		this.ShapeDataE = ResourceManager.ShapeDatabase.GetShape(this.EnemySkillInfo.ShapeIdE);
		this.TargetPieceType = ResourceManager.CharacterDatabase.GetPiece(this.SkillSet.SkillTargetPieceType);
		this.ChangePieceType = ResourceManager.CharacterDatabase.GetPiece(this.SkillSet.PieceType);
		this.EffectPieceType = ResourceManager.CharacterDatabase.GetPiece(this.SkillSet.EffectPieceType);
	}

	/// <summary>
	/// Resets per-use state, counts the use and cancels any board drag in progress. For player
	/// skills it lowers the BGM, which EndSkill restores, and plays a voice keyed by "Chara" plus
	/// the character Id, for example Id 12 gives "Chara12". It finishes in Cutin, where Update
	/// waits for the stage's cutin to end.
	/// </summary>
	public virtual void StartCutIn()
	{
		this.WasActive = true;
		this.IsCancelSkill = false;
		this.IsSkillInputing = false;
		this.AllowNormalInput = false;
		this.mainRoutineDone = false;
		this.subRoutineCounter = 0;
		this.skillCounter = 0;
		this.SkillUseCount++;
		this.DisplayTimeMax = (this.DisplayTime = 1f);
		this.puzzleStage.CancelDrag();
		if (this.IsPlayerSkill)
		{
			this.puzzleStage.ShowPlayerCutin(this.CharaInfo);
			EngineSingleton<CriAudioManager>.Instance.SetBGMVolumeRate(this.puzzleStage.SkillBGMRate, 0.5f);
			if (this.CharaInfo.Chara.HasVoice)
			{
				string path = "Chara" + this.CharaInfo.Chara.Id;
				EngineSingleton<CriAudioManager>.Instance.PlayVoice(path, SoundId.V_TalkSkill, false);
			}
		}
		else
		{
			this.puzzleStage.ShowEnemyCutin(this.EnemyInfo, this.EnemySkillInfo);
		}
		EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0841_SkillStart, false);
		this.State = PuzzleSkillBase.ESkillState.Cutin;
	}

	/// <summary>
	/// A cancelled skill zeroes its display, marks its routine done and ends at once, skipping
	/// intro, Active and outro. Otherwise it enters Intro. With no intro prefab, Update finds
	/// IntroObj null on the next frame and calls Activate straight away. The skill sound and voice
	/// play only when an intro prefab exists.
	/// </summary>
	public virtual void StartIntro()
	{
		if (this.IsCancelSkill)
		{
			this.DisplayTimeMax = (this.DisplayTime = 0f);
			this.mainRoutineDone = true;
			this.EndSkill();
			return;
		}
		this.State = PuzzleSkillBase.ESkillState.Intro;
		if (this.IntroPrefab != null)
		{
			if (this.IntroObj == null)
			{
				GameObject gameObject = EngineBehaviour.InstantiatePrefab(this.IntroPrefab, base.gameObject, true);
				gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
				Vector3 localPosition = gameObject.transform.localPosition;
				localPosition.z = -500f;
				gameObject.transform.localPosition = localPosition;
				this.IntroObj = gameObject.GetComponent<SkillIntro>();
			}
			this.IntroObj.gameObject.SetActive(true);
			if (this.IsPlayerSkill)
			{
				string path = "Chara" + this.CharaInfo.Chara.Id;
				EngineSingleton<CriAudioManager>.Instance.PlaySound(path, SoundId.SE_Skill, false);
				if (this.CharaInfo.Chara.HasVoice)
				{
					EngineSingleton<CriAudioManager>.Instance.PlayVoice(path, SoundId.V_Skill, false);
				}
			}
		}
	}

	/// <summary>
	/// Hides the during effect and ends the skill. It does not show the ending effect.
	/// </summary>
	private void StartOutro()
	{
		if (this.DuringObj != null)
		{
			this.DuringObj.gameObject.SetActive(false);
		}
		this.EndSkill();
	}

	/// <summary>
	/// Creates the ending object on demand, in the same way Prepare does, and plays the end sound
	/// only for player skills.
	/// </summary>
	private void ShowEndingEffect()
	{
		if (this.EndingPrefab != null)
		{
			if (this.EndingObj == null)
			{
				GameObject gameObject = EngineBehaviour.InstantiatePrefab(this.EndingPrefab, base.gameObject, true);
				gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
				this.EndingObj = gameObject.GetComponent<SkillIntro>();
			}
			this.EndingObj.gameObject.SetActive(true);
			if (this.IsPlayerSkill)
			{
				string path = "Chara" + this.CharaInfo.Chara.Id;
				EngineSingleton<CriAudioManager>.Instance.PlaySound(path, SoundId.SE_Skill_end, false);
			}
		}
	}

	/// <summary>
	/// Reports true when no ending object exists, so polling callers never wait on a skill that has
	/// none.
	/// </summary>
	private bool IsEndingEffectDone()
	{
		if (this.EndingObj == null)
		{
			return true;
		}
		return this.EndingObj.IsDone;
	}

	private void ClearEndingEffect()
	{
		if (this.EndingObj == null)
		{
			return;
		}
		this.EndingObj.gameObject.SetActive(false);
	}

	/// <summary>
	/// Brings the BGM back to full volume over 0.2, clears both input flags and returns to None.
	/// mainRoutineDone is left alone, so the type coroutine may still be running.
	/// </summary>
	private void EndSkill()
	{
		EngineSingleton<CriAudioManager>.Instance.SetBGMVolumeRate(1f, 0.2f);
		this.IsSkillInputing = false;
		this.AllowNormalInput = false;
		this.State = PuzzleSkillBase.ESkillState.None;
	}

	/// <summary>
	/// Boost levels are refreshed only while the skill is idle. Each state waits on one condition:
	/// the stage cutin for its side, the intro's IsDone, or the effect timer. The None state does
	/// nothing.
	/// </summary>
	private void Update()
	{
		if (this.IsBoostSkill && this.IsSkillDone)
		{
			this.TickBoostLevel();
		}
		switch (this.State)
		{
		case PuzzleSkillBase.ESkillState.Cutin:
			// Player skills wait on the player cutin and enemy skills on the enemy cutin.
			if ((this.IsPlayerSkill && this.puzzleStage.IsPlayerCutinActive) || (!this.IsPlayerSkill && this.puzzleStage.IsEnemyCutinActive))
			{
				return;
			}
			this.StartIntro();
			break;
		case PuzzleSkillBase.ESkillState.Intro:
			if (this.IntroObj != null)
			{
				if (!this.IntroObj.IsDone)
				{
					return;
				}
				this.IntroObj.gameObject.SetActive(false);
			}
			// Activate runs on the same frame the intro is found done, after the intro has been
			// hidden.
			this.Activate();
			break;
		case PuzzleSkillBase.ESkillState.Active:
			if (this.effectTimer > 0f)
			{
				this.UpdateInput();
			}
			else
			{
				this.StartOutro();
			}
			break;
		}
	}

	/// <summary>
	/// While inputTimer is positive, only it counts down. While IsSkillInputing is true, no timer
	/// moves, so Active lasts until that flag is cleared. With AllowNormalInput, the stage's
	/// GameTick drives the countdown and it is shown; otherwise GameDeltaTime drives it and the
	/// display is zeroed. For example, effectTimer 1 with deltas of 0.25 reaches 0 on the fourth
	/// frame, and the fifth Update calls StartOutro.
	/// </summary>
	public virtual void UpdateInput()
	{
		if (this.inputTimer > 0f)
		{
			this.inputTimer -= Engine.GameDeltaTime;
			this.DisplayTime = this.inputTimer;
			return;
		}
		if (!this.IsSkillInputing)
		{
			if (this.AllowNormalInput)
			{
				this.effectTimer -= this.puzzleStage.GameTick;
				this.DisplayTime = this.effectTimer;
				return;
			}
			this.effectTimer -= Engine.GameDeltaTime;
			this.DisplayTime = 0f;
		}
	}

	/// <summary>
	/// targetList holds the candidates searched by GatherTap and GatherFlick.
	/// </summary>
	private List<PieceBase> targetListAll = new List<PieceBase>();

	private List<PieceBase> targetList = new List<PieceBase>();

	private List<PieceBase> processList = new List<PieceBase>();

	/// <summary>
	/// Returns null until touch 0 has ended; after that it returns the touched piece, limited to
	/// targetList.
	/// </summary>
	private PieceBase GatherTap()
	{
		if (!InputManager.IsInputEnded(0, true))
		{
			return null;
		}
		return this.puzzleStage.FindTouchPiece(this.targetList, 0);
	}

	private FlickData GatherFlick()
	{
		return this.puzzleStage.FindFlickList(this.targetList, EDragDir.None);
	}

	/// <summary>
	/// Enters Active with one unit of effect time, rebuilds targetList from the target type and
	/// piece, and marks the skill as waiting for input when tap or flick is required. It shows the
	/// during effect and only then starts the type coroutine, so that coroutine sees the new list
	/// and flags.
	/// </summary>
	public virtual void Activate()
	{
		this.State = PuzzleSkillBase.ESkillState.Active;
		this.DisplayTimeMax = (this.DisplayTime = (this.effectTimer = 1f));
		this.targetListAll.Clear();
		// Replaces the list reference with a fresh result rather than refilling the old list.
		this.targetList = this.GetTargetList(this.TargetType, this.TargetPieceType);
		if (this.InputOnTimer)
		{
			this.DisplayTimeMax = (this.DisplayTime = (this.inputTimer = this.inputTime));
		}
		this.IsSkillInputing = this.RequiresInput;
		if (this.DuringPrefab != null)
		{
			if (this.DuringObj == null)
			{
				GameObject gameObject = EngineBehaviour.InstantiatePrefab(this.DuringPrefab, base.gameObject, true);
				gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
				this.DuringObj = gameObject.GetComponent<SkillIntro>();
			}
			this.DuringObj.gameObject.SetActive(true);
		}
		this.ProcessEffect();
	}

	/// <summary>
	/// Only the listed increment types have a gauge to refresh; every other type is ignored.
	/// </summary>
	private void TickBoostLevel()
	{
		switch (this.SkillType)
		{
		case ESkillType.Erase_Time_Increment:
			this.LevelUpdateEraseTimeIncrement();
			break;
		case ESkillType.Erase_Count_Increment:
		case ESkillType.Erase_Area_Increment:
		case ESkillType.Transfer_Count_Increment:
		case ESkillType.Transfer_Area_Increment:
		case ESkillType.Transfer_Count_Increment_Priority:
			this.LevelUpdateUseCountMaxC();
			break;
		}
	}

	/// <summary>
	/// Levels step up every ParamA share of the battle time. For example, MaxBattleTime 90 with
	/// ParamA 0.3 gives a step of 27 and a top level of floor(90/27) = 3. Elapsed time 20 gives
	/// level 1, and elapsed time 60 gives min(3, 3), so the gauge is set to max.
	/// </summary>
	private void LevelUpdateEraseTimeIncrement()
	{
		if (this.SkillLevel == null)
		{
			return;
		}
		float levelTime = this.puzzleStage.MaxBattleTime * this.ParamA;
		float elapsed = this.puzzleStage.MaxBattleTime - this.puzzleStage.RemainingTime;
		int maxLevel = Mathf.FloorToInt(this.puzzleStage.MaxBattleTime / levelTime);
		int level = Mathf.Min(Mathf.FloorToInt(elapsed / levelTime) + 1, maxLevel);
		if (level == maxLevel)
		{
			this.SkillLevel.SetMaxLevel();
		}
		else
		{
			this.SkillLevel.SetLevel(level);
		}
	}

	/// <summary>
	/// The level is the use count plus one, capped at ParamC. For example, a stored 300 gives
	/// ParamC 3: with no uses the level is 1, and after two uses min(3, 3) = 3 sets the gauge to
	/// max.
	/// </summary>
	private void LevelUpdateUseCountMaxC()
	{
		if (this.SkillLevel == null)
		{
			return;
		}
		int level = (int)Mathf.Min(this.SkillUseCount + 1, this.ParamC);
		if (level == this.ParamC)
		{
			this.SkillLevel.SetMaxLevel();
		}
		else
		{
			this.SkillLevel.SetLevel(level);
		}
	}

	/// <summary>
	/// Starts exactly one coroutine chosen by SkillType. An unlisted type marks the routine done at
	/// once, while Active still runs until effectTimer runs out.
	/// </summary>
	private void ProcessEffect()
	{
		switch (this.SkillType)
		{
		case ESkillType.Erase:
			base.StartCoroutine(this.ProcessErase());
			break;
		case ESkillType.Erase_With_Drop:
			base.StartCoroutine(this.ProcessEraseWithDrop());
			break;
		case ESkillType.Erase_And_Blank_Left:
			base.StartCoroutine(this.ProcessEraseAndBlankLeft());
			break;
		case ESkillType.Erase_And_Blank_Up:
			base.StartCoroutine(this.ProcessEraseAndBlankUp());
			break;
		case ESkillType.Erase_Repeat:
			base.StartCoroutine(this.ProcessEraseRepeat());
			break;
		case ESkillType.Erase_Repeat_Singular_Overlap:
			base.StartCoroutine(this.ProcessEraseRepeatSingularOverlap());
			break;
		case ESkillType.Erase_Restore:
			base.StartCoroutine(this.ProcessEraseRestore());
			break;
		case ESkillType.Erase_Stop_Spawn:
			base.StartCoroutine(this.ProcessEraseStopSpawn());
			break;
		case ESkillType.Erase_Priority_Piece:
			base.StartCoroutine(this.ProcessErasePriorityPiece());
			break;
		case ESkillType.Erase_And_Populate:
			base.StartCoroutine(this.ProcessEraseAndPopulate());
			break;
		case ESkillType.Erase_Stop_Spawn_AllOthers:
			base.StartCoroutine(this.ProcessEraseStopSpawnAllOthers());
			break;
		case ESkillType.PoolEnemyPiece_Erase:
			base.StartCoroutine(this.ProcessPoolEnemyPieceErase());
			break;
		case ESkillType.AddEnemyPiece_Erase:
			base.StartCoroutine(this.ProcessAddEnemyPieceErase());
			break;
		case ESkillType.Erase_Time_Increment:
			base.StartCoroutine(this.ProcessEraseTimeIncrement());
			break;
		case ESkillType.Erase_Count_Increment:
			base.StartCoroutine(this.ProcessEraseCountIncrement());
			break;
		case ESkillType.Erase_Area_Increment:
			base.StartCoroutine(this.ProcessEraseAreaIncrement());
			break;
		case ESkillType.Erase_Add_From_OtherPieces:
			base.StartCoroutine(this.ProcessEraseAddFromOtherPieces());
			break;
		case ESkillType.Become_Target_Piece:
			base.StartCoroutine(this.ProcessBecomeTargetPiece());
			break;
		case ESkillType.Transfer_RepickArea:
			base.StartCoroutine(this.ProcessTransferRepickArea());
			break;
		case ESkillType.TransferAreaA_TransferAreaB:
			base.StartCoroutine(this.ProcessTransferAreaATransferAreaB());
			break;
		case ESkillType.TransferAreaPanelTwice:
			base.StartCoroutine(this.ProcessTransferAreaPanelTwice());
			break;
		case ESkillType.TransferToPiece_ExplodePiece:
			base.StartCoroutine(this.ProcessTransferToPieceExplodePiece());
			break;
		case ESkillType.TransferToPiece_TargetPieceArea:
			base.StartCoroutine(this.ProcessTransferToPieceTargetPieceArea());
			break;
		case ESkillType.TransferToPiece_ChangePieceArea:
			base.StartCoroutine(this.ProcessTransferToPieceChangePieceArea());
			break;
		case ESkillType.TransferToPiece_PriorityArea:
			base.StartCoroutine(this.ProcessTransferToPiecePriorityArea());
			break;
		case ESkillType.TransferToPiece_Erase_SingleUse:
			base.StartCoroutine(this.ProcessTransferToPieceEraseSingleUse());
			break;
		case ESkillType.TransferArea_JammerAndSelf_OtherToSelf:
			base.StartCoroutine(this.ProcessTransferAreaJammerAndSelfOtherToSelf());
			break;
		case ESkillType.TransferToPiece_EraseArea:
			base.StartCoroutine(this.ProcessTransferToPieceEraseArea());
			break;
		case ESkillType.PoolEnemyPiece_Transfer:
			base.StartCoroutine(this.ProcessPoolEnemyPieceTransfer());
			break;
		case ESkillType.AddEnemyPiece_Transfer:
			base.StartCoroutine(this.ProcessAddEnemyPieceTransfer());
			break;
		case ESkillType.Transfer_Count_Increment:
			base.StartCoroutine(this.ProcessTransferCountIncrement());
			break;
		case ESkillType.Transfer_Area_Increment:
			base.StartCoroutine(this.ProcessTransferAreaIncrement());
			break;
		case ESkillType.TransferToPiece_EraseArea_Num:
			base.StartCoroutine(this.ProcessTransferToPieceEraseAreaNum());
			break;
		case ESkillType.Transfer_Count_Increment_Priority:
			base.StartCoroutine(this.ProcessTransferCountIncrementPriority());
			break;
		case ESkillType.Arrange_Lower_Change:
			base.StartCoroutine(this.ProcessArrangeLowerChange());
			break;
		case ESkillType.Change_Then_Lower:
			base.StartCoroutine(this.ProcessChangeThenLower());
			break;
		case ESkillType.Transfer_Then_OrderToLower:
			base.StartCoroutine(this.ProcessTransferThenOrderToLower());
			break;
		case ESkillType.TransferLeft_Then_Change:
			base.StartCoroutine(this.ProcessTransferLeftThenChange());
			break;
		case ESkillType.Change_Then_Raise:
			base.StartCoroutine(this.ProcessChangeThenRaise());
			break;
		case ESkillType.Atk_Up:
			base.StartCoroutine(this.ProcessAtkUp());
			break;
		case ESkillType.Atk_Up_Leader:
			base.StartCoroutine(this.ProcessAtkUpLeader());
			break;
		case ESkillType.Atk_Up_Sub:
			base.StartCoroutine(this.ProcessAtkUpSub());
			break;
		case ESkillType.Atk_Up_Other:
			base.StartCoroutine(this.ProcessAtkUpOther());
			break;
		case ESkillType.Heal_Enemy:
			base.StartCoroutine(this.ProcessHealEnemy());
			break;
		case ESkillType.Paralyze_To_Enemy:
			base.StartCoroutine(this.ProcessParalyzeToEnemy());
			break;
		case ESkillType.Destroy_Adjacent_Pieces:
			base.StartCoroutine(this.ProcessDestroyAdjacentPieces());
			break;
		case ESkillType.Destroy_Return_Pieces:
			base.StartCoroutine(this.ProcessDestroyReturnPieces());
			break;
		case ESkillType.Shoot_Bullet:
			base.StartCoroutine(this.ProcessShootBullet());
			break;
		case ESkillType.Shake_Screen:
			base.StartCoroutine(this.ProcessShakeScreen());
			break;
		case ESkillType.Leader_Skill_Ban:
			base.StartCoroutine(this.ProcessLeaderSkillBan());
			break;
		case ESkillType.Cancel_Player_Skill:
			base.StartCoroutine(this.ProcessCancelPlayerSkill());
			break;
		case ESkillType.Remove_Positive_Buff:
			base.StartCoroutine(this.ProcessRemovePositiveBuff());
			break;
		case ESkillType.Skill_Gauge_Change:
			base.StartCoroutine(this.ProcessSkillGaugeChange());
			break;
		case ESkillType.Skill_Gauge_Change_Leader:
			base.StartCoroutine(this.ProcessSkillGaugeChangeLeader());
			break;
		case ESkillType.Skill_Gauge_Change_Sub:
			base.StartCoroutine(this.ProcessSkillGaugeChangeSub());
			break;
		case ESkillType.Move_Spaces:
			base.StartCoroutine(this.ProcessMoveSpaces());
			break;
		case ESkillType.Boost_Stand:
			base.StartCoroutine(this.ProcessBoostStand());
			break;
		case ESkillType.Cover_With_Texture:
			base.StartCoroutine(this.ProcessCoverWithTexture());
			break;
		case ESkillType.Stop_Time_DIO:
			base.StartCoroutine(this.ProcessStopTimeDIO());
			break;
		case ESkillType.Stop_Time_DIO_2:
			base.StartCoroutine(this.ProcessStopTimeDIO2());
			break;
		case ESkillType.Stop_Time_ActiveMatch:
			base.StartCoroutine(this.ProcessStopTimeActiveMatch());
			break;
		case ESkillType.Copy_Panels_AtoB:
			base.StartCoroutine(this.ProcessCopyPanelsAtoB());
			break;
		case ESkillType.Stop_Time_ActiveMatch_NoSkill:
			base.StartCoroutine(this.ProcessStopTimeActiveMatchNoSkill());
			break;
		case ESkillType.Stop_Time_ActiveMatch_NoStand:
			base.StartCoroutine(this.ProcessStopTimeActiveMatchNoStand());
			break;
		default:
			this.mainRoutineDone = true;
			break;
		}
	}

	/// <summary>
	/// Only the stop-time types react to match data; every other type ignores it.
	/// </summary>
	public void ProcessMatchData(ComboData data)
	{
		ESkillType skillType = this.SkillType;
		switch (skillType)
		{
		case ESkillType.Stop_Time_DIO:
			base.StartCoroutine(this.MatchProcessStopTimeDIO(data, true));
			break;
		case ESkillType.Stop_Time_DIO_2:
			base.StartCoroutine(this.MatchProcessStopTimeDIO2(data, true));
			break;
		case ESkillType.Stop_Time_ActiveMatch:
			base.StartCoroutine(this.MatchProcessStopTimeActiveMatch(data, true));
			break;
		case ESkillType.Stop_Time_ActiveMatch_NoSkill:
			base.StartCoroutine(this.MatchProcessStopTimeActiveMatchNoSkill(data, true));
			break;
		case ESkillType.Stop_Time_ActiveMatch_NoStand:
			base.StartCoroutine(this.MatchProcessStopTimeActiveMatchNoStand(data, true));
			break;
		}
	}

	/// <summary>
	/// Only the destroy and boost-stand types react to combo data.
	/// </summary>
	public void ProcessComboData(ComboData data)
	{
		ESkillType skillType = this.SkillType;
		switch (skillType)
		{
		case ESkillType.Destroy_Adjacent_Pieces:
			base.StartCoroutine(this.ComboProcessDestroyAdjacentPieces(data));
			break;
		case ESkillType.Destroy_Return_Pieces:
			base.StartCoroutine(this.ComboProcessDestroyReturnPieces(data));
			break;
		case ESkillType.Boost_Stand:
			base.StartCoroutine(this.ComboProcessBoostStand(data));
			break;
		}
	}

	/// <summary>
	/// Only Cancel_Player_Skill reacts; it receives the other skill that is being activated.
	/// </summary>
	public void ProcessSkillData(PuzzleSkillBase skill)
	{
		ESkillType skillType = this.SkillType;
		if (skillType == ESkillType.Cancel_Player_Skill)
		{
			base.StartCoroutine(this.SkillProcessCancelPlayerSkill(skill));
		}
	}

	/// <summary>
	/// Only the pooled-enemy-piece types react to newly spawned pieces.
	/// </summary>
	public void ProcessNewPieceData(PieceBase piece)
	{
		ESkillType skillType = this.SkillType;
		switch (skillType)
		{
		case ESkillType.PoolEnemyPiece_Erase:
			base.StartCoroutine(this.PieceProcessPoolEnemyPieceErase(piece));
			break;
		case ESkillType.PoolEnemyPiece_Transfer:
			base.StartCoroutine(this.PieceProcessPoolEnemyPieceTransfer(piece));
			break;
		}
	}

	/// <summary>
	/// The coroutine is started by name, and Unity resolves that string at run time, so it must
	/// match the method name exactly as written. A start by name can also be stopped by name with
	/// StopCoroutine.
	/// </summary>
	private void RespawnWhilePossible()
	{
		base.StartCoroutine("ResapwnCoroutine");
	}
}
