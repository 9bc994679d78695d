/*
 * Moves a projectile along a curved path from a start point to a target over TravelTime of game
 * time, then enlarges the target model's aura and stand scale. SetChara supplies the target model
 * that arrival uses and tints the aura particles made in Awake. StartEffect resets the position,
 * timer and arrival flag and shows the object again. SetSize sets the scale, which also decides
 * how much the aura grows. On the next Update after arrival, the object and its aura are hidden.
 */
using UnityEngine;

namespace UI
{
	// 攻撃中に飛んでいく弾
	public class AttackProjectile : EngineBehaviour
	{
		public PuzzleChara CharaInfo { get; private set; }
		public Vector3 TargetLocation { get; private set; }
		public ModelControl TargetModel { get; private set; }
		public GameObject AureEffectPrefab;
		private GameObject auraObj;
		private ParticleSystem[] auraParticles;
		public bool HasArrived { get; private set; }
		public bool IsDone
		{
			get { return HasArrived; }
		}
		public float TravelTime;
		private float travelTimer;

		private Vector3 startPos;

		public float CurrentSize { get; private set; }

		public bool IsVisible { get { return gameObject.activeSelf; } }

		private bool PlaySound;

		// -------- Unity -------------------------

		private void Awake()
		{
			// エフェクトインスタンス
			auraObj = InstantiatePrefab(AureEffectPrefab, gameObject, false);
			auraObj.SetActive(false);
			auraParticles = auraObj.GetComponentsInChildren<ParticleSystem>();
		}

		private void Update()
		{
			// If TravelTime is zero or less, the timer never runs and the projectile never
			// arrives.
			if (!HasArrived)
			{
				if (travelTimer > 0)
				{
					travelTimer -= Engine.GameDeltaTime;
					if (travelTimer <= 0)
					{
						// 到着した
						HasArrived = true;
						if (PlaySound)   // バレットが飛んでくる間は鳴らさない
						{
							CriAudioManager.Instance.PlaySound(SoundId.SE_1010_StandCharge, false);
						}
						transform.position = TargetLocation; // 終点修正
															 // オーラを出す
						if (!TargetModel.IsAuraVisible)
						{
							TargetModel.ShowAura();
						}
						// オーラサイズ変更
						TargetModel.SetAuraSize(TargetModel.AuraSize + (CurrentSize * CurrentSize * 0.1f + (CurrentSize - 1) * 0.5f));
						// 魔法陣サイズ変更
						TargetModel.SetStandScale(TargetModel.StandScale + (CurrentSize * CurrentSize * 0.01f + (CurrentSize - 1) * 0.05f));
					}
					else
					{
						// 移動
						Vector3 pos = transform.position;
						// 球面
						pos = Vector3.Slerp(startPos, TargetLocation, 1f - travelTimer / TravelTime);

						// The fraction runs from 0 toward 1 as the timer falls, e.g. 0.125 left of
						// 0.5 gives 0.75.
						transform.position = pos;
					}
				}
			}
			else if (IsDone)
			{
				// 非アクティブにすると次回の攻撃まで何度も呼ばれなくなる
				gameObject.SetActive(false);
				auraObj.SetActive(false);
			}
		}

		// -------- public ----------------

		// 攻撃開始
		public void StartEffect(Vector3 startPos, Vector3 target, PuzzleBoss boss, bool playSound)
		{
			this.startPos = startPos;
			transform.position = startPos;
			HasArrived = false;
			TargetLocation = target;
			travelTimer = TravelTime;
			gameObject.SetActive(true);
			auraObj.SetActive(false);
			// Turning the aura off and then on forces a disable/enable cycle even when it was
			// already active.
			auraObj.SetActive(true);
			PlaySound = playSound;
		}

		public void SetChara(PuzzleChara charaInfo, PieceBase tempOrb, ModelControl targetModel)
		{
			CharaInfo = charaInfo;
			TargetModel = targetModel;

			// Every aura particle system gets the same start color, taken from the orb's colour
			// lists by the character's colour type.
			for (int i = 0; i < auraParticles.Length; i++)
			{
				ParticleSystem.MainModule em = auraParticles[i].main;
				if (!charaInfo.UseSecondaryColor)   // 通常色
				{
					em.startColor = tempOrb.PieceType.PieceVisual.AuraColorList[(int)charaInfo.ColorType];
				}
				else
				{
					em.startColor = tempOrb.PieceType.PieceVisual.AuraColorList2[(int)charaInfo.ColorType];
				}
			}
		}

		// バレットのサイズを変更する
		public void SetSize(float size)
		{
			CurrentSize = size;
			// The scale is uniform, and this same size value is used for the growth on arrival.
			transform.localScale = new Vector3(CurrentSize, CurrentSize, CurrentSize);
		}
	}
}
