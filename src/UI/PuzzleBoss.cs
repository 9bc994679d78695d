/*
 * Enemy state for a puzzle stage. Setup loads the life and the attack patterns. Damage lowers life
 * through SetLife, which clamps it and updates the gauge. TickAttack counts the attack timer down
 * by a caller's tick and walks through EnemyData.AttackPatterns in a loop, firing each pattern its
 * RepeatCount times, at least once, before moving on.
 */
using UnityEngine;

namespace UI
{
	/// <summary>
	/// The enemy of a puzzle stage: its life, its models and the timing of its attacks on the board
	/// </summary>
	public class PuzzleBoss : MonoBehaviour
	{
		public ModelControl Model1;
		public ModelControl Model2;
		public Transform DisplayPos;
		public CommonGauge LifeGauge;
		public Sprite BossIcon1;
		public Sprite BossIcon2;

		public EnemyData EnemyData { get; private set; }
		public ulong Life { get; private set; }
		public ulong MaxLife { get; private set; }
		public bool IsBoss { get; private set; }
		public float AttackTimer { get; private set; }
		public int ErasedPieceCount { get; private set; }

		private int patternIndex;
		private int repeatCount;

		public void Setup(StageInfo info, bool isBoss)
		{
			EnemyData = info.EnemyData;
			MaxLife = info.BossHP;
			IsBoss = isBoss;
			SetLife(MaxLife);
			patternIndex = 0;
			repeatCount = 0;
			AttackTimer = NextDelay();
		}

		public void SetLife(ulong life)
		{
			// A MaxLife of 0 shows an empty gauge instead of dividing by zero.
			Life = life > MaxLife ? MaxLife : life;
			if (LifeGauge != null)
				LifeGauge.SetGaugeRate(MaxLife == 0 ? 0 : (float)Life / MaxLife);
		}

		public void Damage(ulong damage)
		{
			// Life is unsigned, so damage at or above it gives 0: life 100 with damage 150 ends at
			// 0.
			SetLife(damage >= Life ? 0 : Life - damage);
		}

		public Vector3 GetDisplayPos()
		{
			return DisplayPos != null ? DisplayPos.position : transform.position;
		}

		public void CheckPieceEraseCondition(PieceTypeData data)
		{
			if (data != null)
				ErasedPieceCount++;
		}

		public void DelayAttack(float seconds)
		{
			AttackTimer += seconds;
		}

		// counts down by the game's time; true when an attack is due
		public bool TickAttack(float tick)
		{
			if (EnemyData == null || EnemyData.AttackPatterns == null || EnemyData.AttackPatterns.Length == 0)
				return false;
			AttackTimer -= tick;
			if (AttackTimer > 0)
				return false;

			var pattern = EnemyData.AttackPatterns[patternIndex];
			// RepeatCount 2 fires twice before the next pattern; 0 or less counts as 1.
			if (++repeatCount >= Mathf.Max(1, pattern.RepeatCount))
			{
				repeatCount = 0;
				patternIndex = (patternIndex + 1) % EnemyData.AttackPatterns.Length;
			}
			// Added, not set, so overshoot carries over, and the delay is read from the pattern
			// just moved to: a timer of -0.2 with a next delay of 1.0 gives 0.8.
			AttackTimer += NextDelay();
			return true;
		}

		private float NextDelay()
		{
			if (EnemyData == null || EnemyData.AttackPatterns == null || EnemyData.AttackPatterns.Length == 0)
				return 0;
			// Every delay is at least 0.5.
			return Mathf.Max(0.5f, EnemyData.AttackPatterns[patternIndex].fDelay);
		}
	}
}
