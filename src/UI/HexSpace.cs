/*
 * A board cell at grid Position that pulls its assigned piece toward its own transform. SetPiece
 * links cell and piece both ways, unlinking the old piece, and can snap the piece's x or y. Update
 * then speeds the piece up each frame until it lands, plays a landing sound limited by the shared
 * SoundBuffer, and hides the piece model while it sits outside the stage's touch area. Setup must
 * give the stage before Update runs with a piece assigned.
 */
using UnityEngine;

namespace UI
{
    public class HexSpace : EngineBehaviour
    {
        public Vector2 Position;
        /// <summary>
        /// The getters cut the float grid position down to whole numbers.
        /// </summary>
        public int X { get { return (int)Position.x; } set { Position.x = value; } }
        public int Y { get { return (int)Position.y; } set { Position.y = value; } }

        public PieceBase AssignedPiece { get; private set; }

        /// <summary>
        /// Shared by all cells; speed and acceleration are units per second and per second squared.
        /// </summary>
        public static float MaxMoveSpeed = 60000;
        public static float MoveSpeedAcceleration = 7800;
        float currentMoveSpeed;

        public bool HasPieceReached { get; set; }

        bool playSound;
        bool checkSound;
        /// <summary>
        /// Shared by all cells: a landing sound plays only while it is zero or less, and playing
        /// one sets it to 0.1.
        /// </summary>
        public static float SoundBuffer;

        PuzzleStage stage;

        public bool IsPieceNearSpace()
        {
            if (HasPieceReached) return true;
            if (AssignedPiece == null) return false;
            // Counts as near within 150 units, or always once the piece has landed.
            return (transform.position - AssignedPiece.transform.position).magnitude < 150;
        }

        public void Setup(PuzzleStage stage)
        {
            this.stage = stage;
        }

        public void SetPiece(PieceBase piece, bool lockX = false, bool lockY = false)
        {
            if (AssignedPiece != null)
            {
                // The old piece is told it no longer belongs to this cell.
                AssignedPiece.SetAssignedSpace(null);
            }
            AssignedPiece = piece;
            currentMoveSpeed = 0;

            // A piece counts as landed only when both axes are snapped; otherwise Update moves it.
            // checkSound arms the landing sound for a piece that must travel.
            HasPieceReached = lockX && lockY;
            checkSound = !HasPieceReached;

            if (AssignedPiece != null)
            {
                AssignedPiece.SetAssignedSpace(this);
                
                var pos = AssignedPiece.transform.position;
                if (lockX)
                {
                    pos.x = transform.position.x;
                }
                if (lockY)
                {
                    pos.y = transform.position.y;
                }
                AssignedPiece.SetPosition(pos);
            }
            else
            {
                checkSound = false;
            }
        }

        public void SetMoveSpeed(float speed)
        {
            currentMoveSpeed = speed;
        }

        public void SetPieceToFollowUpCombo(bool set)
        {
            if (AssignedPiece == null) return;
            if (!set)
            {
                AssignedPiece.SetToFollowUpCombo(false);
            }
            else
            {
                AssignedPiece.SetToFollowUpCombo(true);
                // Turning this on snaps the piece onto the cell at once.
                AssignedPiece.SetPosition(transform.position);
            }
        }

        void Update()
        {
            CheckVisibleState();

            if (AssignedPiece != null && !HasPieceReached)
            {
                NormalMove();
            }
        }

        void NormalMove()
        {
            var piecePos = AssignedPiece.transform.position;
            var targetPos = transform.position;
            var delta = targetPos - piecePos;
            var move = MoveSpeedAcceleration * Engine.GameDeltaTime;
            // During rush time the acceleration doubles.
            if (stage.IsRushTime) move *= 2;
            // E.g. 7800 acceleration and a 0.02 s frame add 156 to the speed, capped at
            // MaxMoveSpeed.
            currentMoveSpeed = Mathf.Min(MaxMoveSpeed, currentMoveSpeed + move);

            // The piece lands when the distance left is shorter than this frame's step, so it
            // snaps in place instead of overshooting.
            if (delta.magnitude < currentMoveSpeed * Engine.GameDeltaTime)
            {
                piecePos = targetPos;
                currentMoveSpeed = 0;
                HasPieceReached = true;

                // playSound is set only after the piece has moved for at least one frame, so a
                // piece that lands on its first update makes no sound.
                if (SoundBuffer <= 0 && playSound)
                {
                    EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0800_PieceLanding, false);
                    SoundBuffer = 0.1f;
                    playSound = false;
                }
                checkSound = false;
                playSound = false;
            }
            else
            {
                if (checkSound) 
                {
                    playSound = true;
                    checkSound = false;
                }

                piecePos += delta.normalized * currentMoveSpeed * Engine.GameDeltaTime;
            }
            AssignedPiece.SetPosition(piecePos);
        }

        void CheckVisibleState()
        {
            if (AssignedPiece == null) return;
            // Landed pieces are always shown; moving ones are shown only inside the touch area.
            if (HasPieceReached)
            {
                AssignedPiece.PieceType.SetModelVisible(true);
                return;
            }
            var r = stage.TouchArea.rect;
            // The touch area's rect is moved to its position before testing the piece.
            r.position = stage.TouchArea.position;
            if (!r.Contains(AssignedPiece.transform.position))
            {
                AssignedPiece.PieceType.SetModelVisible(false);
            }
            else
            {
                AssignedPiece.PieceType.SetModelVisible(true);
            }
        }

        public float TouchDistance(Vector3 pos)
        {
            // z is copied from the cell so only x and y count in the distance.
            pos.z = transform.position.z;
            return (pos - transform.position).magnitude;
        }
    }

}
