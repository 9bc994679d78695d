/*
 * Runs the leader skill of one puzzle character during a battle. SetData binds the stage and
 * character. The stage then calls the Trigger methods on game events and each frame. Each Trigger
 * method checks the skill's trigger condition and either applies the effect through ProcEffect or
 * ProcEffectForPiece, or reverses it through UnProcEffect. Effects either store bonus fractions
 * that the stage reads back later (ScoreBonus, CoinBonus, ShopPointBonus) or act on the stage
 * directly. Update counts down the timed score bonus and the on-screen message shown under Root.
 */
using UnityEngine;
using System.Collections.Generic;
using Random = UnityEngine.Random;
using UI;

public class LeaderSkill : EngineBehaviour 
{
	public GameObject Root;
	public UnityEngine.UI.Text SkillText;


	/// <summary>
	/// Seconds left on a timed score bonus; while it is above zero, ProcScoreBonus keeps ScoreBonus
	/// instead of clearing it.
	/// </summary>
	private float BonusTime = 0;
	/// <summary>
	/// Seconds until the message panel hides itself; zero means ShowRoot left the panel up with no
	/// timeout.
	/// </summary>
	public float showTime = 0;
	/// <summary>
	/// Seconds until the next RandomInterval activation; it can go below zero, and that overshoot
	/// is carried into the next delay.
	/// </summary>
	private float intervalTimer = 0;
	// ドロップカウント
	private int dropCounter = 0;

	// ステージ
	protected PuzzleStage	puzzleStage;


	/// <summary>
	/// Hides the message panel at startup, so it appears only once an effect fires.
	/// </summary>
	void Awake()
	{
		Root.SetActive(false);
	}

	// 初期化
	public PuzzleChara CharaInfo { get; private set; }
	/// <summary>
	/// Reads through CharaInfo, so SetData must run before any trigger or effect is used. A null
	/// skill gives Trigger None and Effect None, so no case matches and nothing fires.
	/// </summary>
	public LeaderSkillSet Skill { get { return CharaInfo.Chara.LeaderSkill; } }
	public ELeaderSkillTrigger Trigger { get { return Skill != null ? Skill.LSkillTrigger : ELeaderSkillTrigger.None; } }
	public ELeaderSkillType Effect { get { return Skill != null ? Skill.LSkillType : ELeaderSkillType.None; ;} }
	public PieceTypeData PieceType { get; private set; }
	/// <summary>
	/// Raw character parameters are stored in hundredths, so a raw 150 becomes 1.5 and a raw 25
	/// becomes 0.25.
	/// </summary>
	public float ParamA { get { return CharaInfo.Chara.LeaderSkillParamA / 100f; } }
	public float ParamB { get { return CharaInfo.Chara.LeaderSkillParamB / 100f; } }
	public float ParamC { get { return CharaInfo.Chara.LeaderSkillParamC / 100f; } }
	public Shape ShapeData { get; private set; }

	public void SetData(PuzzleStage stage, PuzzleChara info)
	{
		puzzleStage = stage;
		CharaInfo = info;
		ShapeData = ResourceManager.ShapeDatabase.GetShape(CharaInfo.Chara.LeaderSkillShape);
		if(Skill != null)
		{
			PieceType = ResourceManager.CharacterDatabase.GetPiece(Skill.PieceType);
		}
		// For RandomInterval, the first activation is scheduled at a random time between ParamA
		// and ParamC seconds.
		switch(Trigger)
		{
		case ELeaderSkillTrigger.RandomInterval:
			intervalTimer = Random.Range(ParamA, ParamC);
			break;
		}
	}

	// スコア上昇
	public float ScoreBonus { get; private set; }
	// コイン上昇
	public float CoinBonus { get; private set; }
	// ショップポイント上昇
	public float ShopPointBonus { get; private set; }

	// リセット
	public void CancelLeaderSkills()
	{
		// Clears the bonuses and the bonus timer only; the drop counter, the interval timer and
		// the panel's visibility are left as they are.
		ScoreBonus = 0;
		BonusTime = 0;
		CoinBonus = 0;
		ShopPointBonus = 0;
	}

	// 更新
	void Update()
	{
		// When a timed score bonus runs out, the bonus is cleared and the panel that showed it
		// with no timeout is hidden.
		if(BonusTime > 0)
		{
			BonusTime -= Engine.GameDeltaTime;
			if(BonusTime <= 0)
			{
				ScoreBonus = 0;
				Root.SetActive(false);
			}
		}
		// 表示
		if(showTime > 0)
		{
			showTime -= Engine.GameDeltaTime;
			if(showTime <= 0)
			{
				Root.SetActive(false);
			}
		}
	}

	// 表示
	public void ShowRoot(string text, float time)
	{
		SkillText.text = text;
		showTime = time;
		Root.SetActive(true);
	}

	// スコアボーナスを取得
	public float ProcScoreBonus()
	{
		// Returns the bonus as it stood before this call. With no timer running the bonus is then
		// cleared, so a per-match bonus counts once. A running bonus of -100% or lower is reported
		// as 0.
		float score = ScoreBonus;
		if(BonusTime <= 0)
			ScoreBonus = 0;
		if(ScoreBonus <= -1.0f)
			return 0.0f;
		return score;
	}

	// コイン補正
	public int CheckCoinBonus(int coin)
	{
		// Adds the bonus fraction and truncates it toward zero, e.g. coin 100 with CoinBonus 0.25
		// gives 125, and coin 3 with 0.25 gives 3.
		int bonus = (int)((float)coin * CoinBonus);
		return coin + bonus;
	}
	// ショップポイント補正
	public int CheckShopPointBonus(int point)
	{
		int bonus = (int)((float)point * ShopPointBonus);
		return point + bonus;
	}

	// トリガー発動
	public void TriggerBattleStart()
	{
		switch(Trigger)
		{
		case ELeaderSkillTrigger.StartOnly:
			ProcEffect();
			break;
		}
	}
	public void TriggerEveryFrame()
	{
		switch(Trigger)
		{
		case ELeaderSkillTrigger.Always:
			ProcEffect();
			break;
		case ELeaderSkillTrigger.ScoreHigherThan:
			// ParamA is truncated to a whole score, e.g. a raw 500000 gives a threshold of 5000.
			if(puzzleStage.BattleResult.Score >= (ulong)ParamA)
				ProcEffect();
			else
				UnProcEffect();
			break;
		case ELeaderSkillTrigger.ScoreLessThan:
			if(puzzleStage.BattleResult.Score < (ulong)ParamA)
				ProcEffect();
			else
				UnProcEffect();
			break;
		case ELeaderSkillTrigger.EnemyHPMoreThan:
			float hp = (float)(puzzleStage.BossPortrait.Life / puzzleStage.BossPortrait.MaxLife);
			if(hp >= ParamA)
				ProcEffect();
			else
				UnProcEffect();
			break;
		case ELeaderSkillTrigger.EnemyHPLessThan:
			float hp2 = (float)(puzzleStage.BossPortrait.Life / puzzleStage.BossPortrait.MaxLife);
			if(hp2 < ParamA)
				ProcEffect();
			else
				UnProcEffect();
			break;
		case ELeaderSkillTrigger.ComboGreaterThan:
			if(puzzleStage.ComboCount >= ParamA)
				ProcEffect();
			else
				UnProcEffect();
			break;
		case ELeaderSkillTrigger.ComboLessThan:
			if(puzzleStage.ComboCount < ParamA)
				ProcEffect();
			else
				UnProcEffect();
			break;
		case ELeaderSkillTrigger.DuringStandMode:
			if(puzzleStage.IsFollowUpTime)
				ProcEffect();
			else
				UnProcEffect();
			break;
		case ELeaderSkillTrigger.SubColorIs:
			// Compares the sub character's color enum as an integer against ParamA, e.g. a raw 200
			// matches color value 2.
			if((int)puzzleStage.SubCharaInfo.Chara.UnitPanelColorType == ParamA)
				ProcEffect();
			else
				UnProcEffect();
			break;
		case ELeaderSkillTrigger.RandomInterval:
			intervalTimer -= Engine.GameDeltaTime;
			if(intervalTimer <= 0)
			{
				ProcEffect();
				float old = intervalTimer;
				// Adding the negative remainder keeps later activations from drifting by the frame
				// overshoot, e.g. a timer at -0.02 with a roll of 3 gives 2.98.
				intervalTimer = Random.Range(ParamA, ParamC) + old;
			}
			break;
		}
	}
	public void TriggerOnAttackSkill(ECharaRank type)
	{
		switch(Trigger)
		{
		// AttackEvery fires on skill attacks here and on normal attacks in TriggerOnAttackNormal.
		case ELeaderSkillTrigger.AttackEvery:
			ProcEffect();
			break;
		case ELeaderSkillTrigger.SkillEvery:
			ProcEffect();
			break;
		case ELeaderSkillTrigger.SkillSelf:
			if(type == ECharaRank.Main)
				ProcEffect();
			else
				UnProcEffect();
			break;
		case ELeaderSkillTrigger.SkillOther:
			if(type == ECharaRank.Sub)
				ProcEffect();
			else
				UnProcEffect();
			break;
		}
	}
	public void TriggerOnAttackNormal()
	{
		switch(Trigger)
		{
		case ELeaderSkillTrigger.AttackEvery:
			ProcEffect();
			break;
		}
	}
	public void TriggerOnEnemySkill()
	{
		switch(Trigger)
		{
		// ActionEnemy also fires from TriggerOnEnemyAttack, so it covers both kinds of enemy
		// action.
		case ELeaderSkillTrigger.ActionEnemy:
			ProcEffect();
			break;
		case ELeaderSkillTrigger.SkillEnemy:
			ProcEffect();
			break;
		}
	}
	public void TriggerOnEnemyAttack()
	{
		switch(Trigger)
		{
		case ELeaderSkillTrigger.ActionEnemy:
			ProcEffect();
			break;
		case ELeaderSkillTrigger.BaseAttackEnemy:
			ProcEffect();
			break;
		}
	}
	public void TriggerOnAllMatch(ComboData data)
	{
		switch(Trigger)
		{
		case ELeaderSkillTrigger.AllMatchNumGreaterThan:
			if(data.BlockList.Count >= ParamA)
				ProcEffect();
			else
				UnProcEffect();
			break;
		case ELeaderSkillTrigger.AllMatchNumLessThan:
			if(data.BlockList.Count < ParamA)
				ProcEffect();
			else
				UnProcEffect();
			break;
		case ELeaderSkillTrigger.AllMatchNumEqual:
			if(data.BlockList.Count == ParamA)
				ProcEffect();
			else
				UnProcEffect();
			break;
		}
	}
	public void TriggerOnMatch(ComboData data)
	{
		switch(Trigger)
		{
		case ELeaderSkillTrigger.MatchNumGreaterThan:
			if(data.BlockList.Count >= ParamA)
				ProcEffect();
			else
				UnProcEffect();
			break;
		case ELeaderSkillTrigger.MatchNumLessThan:
			if(data.BlockList.Count < ParamA)
				ProcEffect();
			else
				UnProcEffect();
			break;
		case ELeaderSkillTrigger.MatchNumEqual:
			if(data.BlockList.Count == ParamA)
				ProcEffect();
			else
				UnProcEffect();
			break;
		case ELeaderSkillTrigger.MatchShape:
			if(puzzleStage.FitsComboShape(ShapeData, data.BlockList, false, false))
				ProcEffect();
			else
				UnProcEffect();
			break;
		case ELeaderSkillTrigger.StandSizeGreaterThan:
			// Stand-size triggers count only follow-up combos; any other combo reverses the
			// effect.
			if(data.IsFollowUpCombo && data.MaxStandSize >= ParamA)
				ProcEffect();
			else
				UnProcEffect();
			break;
		case ELeaderSkillTrigger.StandSizeLessThan:
			if(data.IsFollowUpCombo && data.MaxStandSize < ParamA)
				ProcEffect();
			else
				UnProcEffect();
			break;
		case ELeaderSkillTrigger.StandSizeEqual:
			if(data.IsFollowUpCombo && data.MaxStandSize == ParamA)
				ProcEffect();
			else
				UnProcEffect();
			break;
		}
	}
	public void TriggerOnPieceDrop(PieceBase piece)
	{
		switch(Trigger)
		{
		case ELeaderSkillTrigger.DropCount:
			// Fires on every ParamA-th drop, e.g. a raw 500 fires on the fifth drop and then
			// restarts the count.
			dropCounter++;
			if(dropCounter >= ParamA)
			{
				dropCounter = 0;
				ProcEffectForPiece(piece);
			}
			break;
		}
	}

	// 効果を発動
	private void ProcEffectForPiece(PieceBase piece)
	{
		// While leader skills are banned or a tutorial is running, nothing is applied, including
		// the drop-piece change.
		if(puzzleStage.BanLeaderSkill || puzzleStage.IsTutorial)
			return;

		switch(Effect)
		{
		// Only DropPiece acts on the dropped piece itself; every other effect falls back to the
		// general ProcEffect.
		case ELeaderSkillType.DropPiece:
			var type = puzzleStage.GetCharaPieceType(CharaInfo, PieceType);
			puzzleStage.ReAssignPieceChara(piece, type, PieceType);

				// 表示
				ShowRoot(string.Format("ドロップパネル変化"), 2.0f);
			break;
		default:
			ProcEffect();
			break;
		}
	}

	// 効果を発動
	private void ProcEffect()
	{
		if(puzzleStage.BanLeaderSkill || puzzleStage.IsTutorial)
			return;

		switch(Effect)
		{
		case ELeaderSkillType.AttackUpOverTime:
				// スコアアップ
				ScoreBonus = ParamB;
				// When ParamC is zero or less there is no timer, so ProcScoreBonus uses the bonus
				// once and then clears it.
				BonusTime = ParamC;

				// 表示
				if(BonusTime > 0)
				{
					var text = string.Format("{0}秒間スコア+{1}%アップ", BonusTime, Mathf.FloorToInt(ScoreBonus * 100));
					// A time of 0 leaves the panel up until Update hides it when BonusTime runs
					// out.
					ShowRoot(text, 0);
				}
				else
				{
					var text = string.Format("スコア+{0}%アップ", Mathf.FloorToInt(ScoreBonus * 100));
					ShowRoot(text, 2.0f);
				}
			break;
		case ELeaderSkillType.AttackUpForMatch:
				// スコアアップ
				ScoreBonus = ParamB;
				// A zero timer makes this a one-shot bonus that ProcScoreBonus clears after its
				// first read.
				BonusTime = 0;

				// 表示
				{
					var text = string.Format("スコア+{0}%アップ", Mathf.FloorToInt(ScoreBonus * 100));
					ShowRoot(text, 2.0f);
				}
			break;
		case ELeaderSkillType.AdditionalCombo:
				// コンボアップ
				puzzleStage.AddComboCount((int)ParamB, puzzleStage.ComboPos);

				// 表示
				{
					var text = string.Format("コンボアップ");
					ShowRoot(text, 2.0f);
				}
			break;
		case ELeaderSkillType.LeaderSubSkillCharge:
				// ゲージアップ
				float val = ParamB;
				puzzleStage.AddSkillGauge(ECharaRank.Main, val);
				puzzleStage.AddSkillGauge(ECharaRank.Sub, val);

				// 表示
				{
					var text = string.Format("リーダーサブスキルチャージ+{0}", val);
					ShowRoot(text, 2.0f);
				}
			break;
		case ELeaderSkillType.LeaderSkillCharge:
				// ゲージアップ
				float val2 = ParamB;
				puzzleStage.AddSkillGauge(ECharaRank.Main, val2);

				// 表示
				{
					var text = string.Format("リーダースキルチャージ+{0}", val2);
					ShowRoot(text, 2.0f);
				}
			break;
		case ELeaderSkillType.SubSkillCharge:
				// ゲージアップ
				float val3 = ParamB;
				puzzleStage.AddSkillGauge(ECharaRank.Sub, val3);
				// 表示
				{
					var text = string.Format("サブスキルチャージ+{0}", val3);
					ShowRoot(text, 2.0f);
				}
			break;
		case ELeaderSkillType.StandGaugeCharge:
				// ゲージアップ
				float val4 = ParamB;
				puzzleStage.CountFollowUpGauge(val4);
				// 表示
				{
					var text = string.Format("スタンドチャージ+{0}", val4);
					ShowRoot(text, 2.0f);
				}
			break;
		case ELeaderSkillType.RandomCharaPieceChange:
				// ピース
				var type = puzzleStage.GetCharaPieceType(CharaInfo, PieceType);
				var pieces = new List<PieceBase>();
				puzzleStage.GetPieceList(pieces);
				// Walks backward so that RemoveAt doesn't skip entries. Only enemy-type and
				// standard-type pieces are kept as candidates.
				for(int i = pieces.Count - 1; i >= 0; --i)
				{
					if(pieces[i].IsEnemyType || pieces[i].IsStandardType)
						continue;
					pieces.RemoveAt(i);
				}

				// ピース入れ替え処理
				int count = (int)ParamB;
				for(int i = 0; i < count; ++i)
				{
					if(pieces.Count <= 0)
						break;
					// The integer Random.Range excludes its upper bound, so the index is always
					// valid. Each chosen piece is removed so it can't be picked twice, and the
					// loop stops early when candidates run out.
					int index = Random.Range(0, pieces.Count);
					puzzleStage.ReAssignPieceChara(pieces[index], type, PieceType);
					pieces.RemoveAt(index);
				}

				// 表示
				{
					var text = string.Format("ランダムキャラピース{0}個入れ替え", count);
					ShowRoot(text, 2.0f);
				}
			break;
		case ELeaderSkillType.RandomPieceChange:
				// ピース
				var type2 = puzzleStage.GetCharaPieceType(CharaInfo, PieceType);
				var pieces2 = new List<PieceBase>();
				// Unlike the case above, every piece on the board is a candidate here.
				puzzleStage.GetPieceList(pieces2);

				// ピース入れ替え処理
				int count2 = (int)ParamB;
				for(int i = 0; i < count2; ++i)
				{
					if(pieces2.Count <= 0)
						break;
					int index = Random.Range(0, pieces2.Count);
					puzzleStage.ReAssignPieceChara(pieces2[index], type2, PieceType);
					pieces2.RemoveAt(index);
				}

				// 表示
				{
					var text = string.Format("ランダムピース{0}個入れ替え", count2);
					ShowRoot(text, 2.0f);
				}
			break;
		case ELeaderSkillType.CoinUp:
				// コインアップ
				CoinBonus = ParamB;

				// 表示
				{
					var text = string.Format("コインアップ+{0}%", Mathf.FloorToInt(CoinBonus * 100));
					// Coin and shop bonuses stay in force, with the panel showing, until
					// UnProcEffect clears them.
					ShowRoot(text, 0);
				}
			break;
		case ELeaderSkillType.ShoppingPointUp:
				// ショップポイントアップ
				ShopPointBonus = ParamB;

				// 表示
				{
					var text = string.Format("家具ポイントアップ+{0}%", Mathf.FloorToInt(ShopPointBonus * 100));
					ShowRoot(text, 0);
				}
			break;
		case ELeaderSkillType.AddTime:
				// タイムアップ
				float val5 = ParamB;
				puzzleStage.AddAttackTime(val5);
				// 表示
				{
					var text = string.Format("タイム+{0}", val5);
					ShowRoot(text, 2.0f);
				}
			break;
		}
	}

	/// <summary>
	/// Reverses only the coin, shop-point and per-match score bonuses; every other effect stays as
	/// it was applied.
	/// </summary>
	private void UnProcEffect()
	{
		switch(Effect)
		{
		case ELeaderSkillType.CoinUp:
			// コインアップ
			CoinBonus = 0;
			// 非表示
			Root.SetActive(false);
			break;
		case ELeaderSkillType.ShoppingPointUp:
			// ショップポイントアップ
			ShopPointBonus = 0;
			// 非表示
			Root.SetActive(false);
			break;
		case ELeaderSkillType.AttackUpForMatch:
			// スコアアップ
			ScoreBonus = 0;
			BonusTime = 0;
			// 非表示
			Root.SetActive(false);
			break;
		}
	}
}
