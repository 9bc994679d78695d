/*
 * Detects a flick on the first touch. A touch start makes it active, moves add up until their
 * total passes MoveThreshold, and from then on moves keep adding while a timer runs. The gesture
 * is cleared when the timer reaches FlickTimeOutTime or the touch ends. Update must be called once
 * per frame, and FlickedAmount is read between calls.
 */
using UnityEngine;

public class FlickGesture
{
    // タイムアウトになる入力時間の上限。
    public float FlickTimeOutTime = 0.1f;

    // 処理を開始する最低移動量。
    public float MoveThreshold = 10.0f;

    public Vector2 FlickedAmount { get; private set; }
    public bool IsActive { get; private set; }
    public bool IsMoving { get; private set; }
    public float FlickTimer { get; private set; }

    public FlickGesture()
    {
    }

    public void Setup(float flickTime, float moveThreshold)
    {
        FlickTimeOutTime = flickTime;
        MoveThreshold = moveThreshold;
        // Clears any gesture in progress so the new limits apply from the next touch.
        Reset();
    }

    public void Reset()
    {
        FlickedAmount = Vector2.zero;
        IsActive = false;
        IsMoving = false;
        FlickTimer = 0.0f;
    }

    public override string ToString()
    {
        return FlickedAmount + ", IsActive:" + IsActive
            + ", IsMoving:" + IsMoving
            + ", FlickTimer: " + FlickTimer;
    }

    public void Update()
    {
        if (InputManager.IsInputBegan(0, true))
        {
            Reset();
            IsActive = true;
        }

        if (IsMoving)
        {
            FlickTimer += Engine.GameDeltaTime;
            // After the timeout, Reset also clears IsActive, so later moves of the same touch add
            // nothing until a new touch begins.
            if (FlickTimer >= FlickTimeOutTime)
                Reset();
        }

        if (InputManager.IsInputMoved(0, true))
        {
            if (IsActive && !IsMoving)
            {
                FlickedAmount += InputManager.GetVirtualDeltaPosition(0);
                // Compares squared lengths to avoid a square root; with a threshold of 10, moving
                // starts once the squared total reaches 100.
                if (FlickedAmount.sqrMagnitude >= MoveThreshold*MoveThreshold)
                    IsMoving = true;
            }
            else if (IsMoving)
                FlickedAmount += InputManager.GetVirtualDeltaPosition(0);
        }

        if (InputManager.IsInputEnded(0, true))
        {
            // Runs last, so a release clears FlickedAmount within the same Update; the amount must
            // be read before the releasing frame's call.
            Reset();
        }
    }
}
