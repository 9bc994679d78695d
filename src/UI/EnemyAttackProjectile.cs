/*
 * Moves an effect from a start point to a target HexSpace over TravelTime, then keeps it up for
 * PostArriveTime before hiding it. StartAttack and StartFlyTo share this flight. On arrival an
 * attack may change the target's piece through the stage, with shakes and a jamming sound, while a
 * fly-to only plays a charge sound. SetStage must be called before an attack arrives, since Arrive
 * reads the stage. IsDone tells callers when both phases are over.
 */
using UnityEngine;

namespace UI
{
    public class EnemyAttackProjectile : EngineBehaviour
    {
        public GameObject EffectPrefab;
        GameObject effect;
        public float TravelTime;
        float travelTimer;

        public float PostArriveTime;
        float postArriveTimer;

        PuzzleStage stage;

        Vector3 startPos;

        public HexSpace TargetSpace { get; private set; }
        public PuzzleChara ChangeChara { get; private set; }
        public PieceTypeData ChangeType { get; private set; }

        public bool IsFlyTo { get; private set; }

        public bool HasArrived { get;  private set; }

        public bool IsDone { get { return HasArrived && postArriveTimer <= 0; } }
        public bool IsVisible { get { return gameObject.activeSelf; } }

        void Awake()
        {
            // The effect is made once as a child and reused. It and this object stay hidden until
            // a Start call.
            effect = InstantiatePrefab(EffectPrefab, gameObject, false);

            effect.SetActive(false);
            gameObject.SetActive(false);
        }

        void Update()
        {
            if (!HasArrived)
            {
                // A timer already at zero before arrival does nothing here; the Start methods
                // handle zero travel time by calling Arrive at once.
                if (travelTimer > 0)
                {
                    travelTimer -= Engine.GameDeltaTime;
                    if (travelTimer <= 0)
                    {
                        Arrive();
                    }
                    else
                    {
                        var pos = transform.position;
                        // The fraction is elapsed over total time, e.g. TravelTime 0.5 with 0.2
                        // left gives 0.6. The target is read every frame, so a moving space is
                        // followed. Slerp turns between the two points as vectors, so the path
                        // bends rather than running straight.
                        pos = Vector3.Slerp(startPos, TargetSpace.transform.position, 1 - (travelTimer / TravelTime));
                        transform.position = pos;
                    }
                }
            }
            else
            {
                if (postArriveTimer > 0)
                {
                    // After arrival this counts down the linger time, then hides both the object
                    // and the effect.
                    postArriveTimer -= Engine.GameDeltaTime;
                    if (postArriveTimer <= 0)
                    {
                        gameObject.SetActive(false);
                        effect.SetActive(false);
                    }
                }
            }
        }

        void Arrive()
        {
            HasArrived = true;
            transform.position = TargetSpace.transform.position;
            if (!IsFlyTo)
            {
                // The piece is changed only if the space is empty or holds a standard-type piece,
                // is not in the stage's combo list, and is not holding the piece being touched.
                var beat = true;
                if (TargetSpace.AssignedPiece != null && !TargetSpace.AssignedPiece.IsStandardType) beat = false;
                if (stage.IsInComboList(TargetSpace)
                    || (stage.TouchPiece != null && TargetSpace.AssignedPiece == stage.TouchPiece)) 
                    beat = false;
                if (beat)
                {
                    stage.ReAssignPieceChara(TargetSpace.AssignedPiece, ChangeChara, ChangeType, true);
                    stage.Models[0].PlayShake();
                    EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0900_Jamming1, false);
                }
                // The stage shakes on every attack arrival, even when the piece was not changed.
                stage.PlayShake();
            }
            else
            {
                EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_1010_StandCharge, false);
            }
        }

        public void SetStage(PuzzleStage stage)
        {
            this.stage = stage;
        }

        public void StartFlyTo(Vector3 startPos, HexSpace space)
        {
            this.startPos = startPos;
            TargetSpace = space;

            // All timers and flags are reset so one object can be reused for many flights.
            travelTimer = TravelTime;
            postArriveTimer = PostArriveTime;
            HasArrived = false;

            transform.position = startPos;

            // StartFlyTo does not touch ChangeChara or ChangeType, so they keep earlier values.
            IsFlyTo = true;

            gameObject.SetActive(true);
            effect.SetActive(true);

            // A zero or negative TravelTime makes it arrive in the same call.
            if (travelTimer <= 0)
            {
                Arrive();
            }
        }

        public void StartAttack(Vector3 startPos, HexSpace space, PuzzleChara chara, PieceTypeData type)
        {
            this.startPos = startPos;
            TargetSpace = space;

            travelTimer = TravelTime;
            postArriveTimer = PostArriveTime;
            HasArrived = false;

            transform.position = startPos;

            ChangeChara = chara;
            ChangeType = type;

            IsFlyTo = false;

            gameObject.SetActive(true);
            effect.SetActive(true);

            if (travelTimer <= 0)
            {
                Arrive();
            }
        }
    }

}
