/*
 * Reads per-frame touch input and exposes swipe, pinch and double-tap results as static properties
 * of a singleton. Each touch index gets a swipe record from start to end; when it ends, its
 * average qualifying move is added to a shared swipe vector that decays back toward length 1. A
 * separate shared state records where the latest swipe began and where it is now. Pinch compares
 * the distance between two touches with their distance when the second touch began. Update must
 * run each frame before these properties are read.
 */
using System.Collections.Generic;
using UnityEngine;

public class GestureManager : EngineSingleton<GestureManager>
{
    private Vector3 swipeVector = Vector3.zero;
    /// <summary>
    /// Per-touch swipe record: last position, direction of its first qualifying move, summed length
    /// and count of qualifying moves, and how many small moves may still pass before the sums
    /// reset.
    /// </summary>
    private struct SwipeInfo
    {
        public Vector3 position;
        public Vector3 swipeDir;
        public float totalSwipe;
        public int swipeCount;
        public int swipeResetFrame;
    }
    public int SwipeResetFrame = 3;
    public float SwipeThreashold = 2f;
	private const int minRange = 20;
	private const int normalRange = 40;
	private const int maxRange = 60;
    private Dictionary<int, SwipeInfo> swipeList = new Dictionary<int, SwipeInfo>();

	public static Vector3 SwipeVector{
        get{ return Instance.swipeVector; }
    }

	/// <summary>
	/// Clears the shared vector and state but keeps the per-touch records, so touches already held
	/// go on being tracked.
	/// </summary>
	public static void ResetSwipe(){
		EngineSingleton<GestureManager>.Instance.swipeVector = Vector3.zero;
		EngineSingleton<GestureManager>.Instance.swipeStartPos = Vector3.zero;
		EngineSingleton<GestureManager>.Instance.swipeCurrentPos = Vector3.zero;
		EngineSingleton<GestureManager>.Instance.swipeState = ESwipeState.Swipe_None;
	}

	enum ESwipeState{ Swipe_None, Swipe_Update };
	ESwipeState swipeState = ESwipeState.Swipe_None;
	Vector3 swipeStartPos = Vector3.zero;
	Vector3 swipeCurrentPos = Vector3.zero;

	public static bool IsSwiping
	{
		get{ return EngineSingleton<GestureManager>.Instance.swipeState != ESwipeState.Swipe_None; }
	}

	public static Vector3 SwipeStartPos
	{
		get{ return EngineSingleton<GestureManager>.Instance.swipeStartPos; }
	}

    int pinchAcceptCount = 0;
	float pinchRate = 1;
	public static float PinchRate
	{
		get{ return EngineSingleton<GestureManager>.Instance.pinchRate; }
	}

	enum EPinchState{ Pinch_None, Pinch_Standby, Pinch_Start, Pinch_Continue, Pinch_End };
	Vector3 pinchTouch1;
	Vector3 pinchTouch2;
	EPinchState pinchState = EPinchState.Pinch_None;

	public static bool IsPinching
	{
		get
		{
			return (EngineSingleton<GestureManager>.Instance.pinchState == EPinchState.Pinch_Start
				|| EngineSingleton<GestureManager>.Instance.pinchState == EPinchState.Pinch_Continue);
		}
	}

	public static bool IsPinchStart
	{
		get{ return EngineSingleton<GestureManager>.Instance.pinchState == EPinchState.Pinch_Start; }
	}

	public static bool IsPinchEnd
	{
		get{ return EngineSingleton<GestureManager>.Instance.pinchState == EPinchState.Pinch_End; }
	}

	bool isDoubleTap = false;
	public static bool IsDoubleTap
	{
		get{ return EngineSingleton<GestureManager>.Instance.isDoubleTap; }
	}

    void Update()
    {
        // Lengths above 1 shrink toward 1 at a rate set by frame time; length 3 with a delta of
        // 0.1 becomes 2.8. Lengths of 1 or less stay as they are.
        float mag = swipeVector.magnitude;
        if (mag > 1f)
        {
            mag = Mathf.Lerp(mag, 1f, Engine.GameDeltaTime * 1f);
            swipeVector.Normalize();
            swipeVector *= mag;
        }

        UpdateDoubleTap();
        UpdatePinch();

        // SWIPE
        for (int i = 0; i < InputManager.InputCount; i++)
        {
            // One branch per touch per frame, checked in the order began, moved, ended; a touch
            // already recorded is not registered again.
            if (InputManager.IsInputBegan(i, true))
            {
                if (!swipeList.ContainsKey(i))
                {
                    RegisterSwipe(i, InputManager.GetPosition(i));
                }
            }
            else if (InputManager.IsInputMoved(i, true))
            {
                if (swipeList.ContainsKey(i))
                {
                    UpdateSwipe(i, InputManager.GetPosition(i));
                }
            }
            else if (InputManager.IsInputEnded(i, true))
            {
                if (swipeList.ContainsKey(i))
                {
                    FinishSwipe(i);
                }
            }
        }
    }

    private void RegisterSwipe(int index, Vector3 pos)
    {
        SwipeInfo info = new SwipeInfo();
        info.position = pos;
        swipeList.Add(index, info);
    }

    private void UpdateSwipe(int index, Vector3 pos)
    {
        SwipeInfo info = swipeList[index];
        // Old position minus new, so swipeDir points opposite to the finger's motion.
        Vector3 moved = info.position - pos;
        if (moved.magnitude >= SwipeThreashold)
        {
            // The direction is taken only from the first qualifying move after a start or reset.
            if (info.swipeCount == 0)
            {
                info.swipeDir = moved.normalized;
            }
            info.totalSwipe += moved.magnitude;
            info.swipeCount++;
            info.swipeResetFrame = SwipeResetFrame;
        }
        else
        {
            // A move below the threshold uses up one grace frame; once SwipeResetFrame of them are
            // used, the sums reset and the next qualifying move sets a new direction.
            if (info.swipeResetFrame > 0)
            {
                info.swipeResetFrame--;
            }
            else
            {
                info.totalSwipe = 0;
                info.swipeCount = 0;
            }
        }
        info.position = pos;
        // SwipeInfo is a struct, so the changed copy must be written back or the changes are lost.
        swipeList[index] = info;

		// Shared across touches: the first move of any touch after Swipe_None sets the start
		// position.
		if(swipeState == ESwipeState.Swipe_None){
			swipeStartPos = pos;
			swipeState = ESwipeState.Swipe_Update;
		}
		swipeCurrentPos = pos;
    }

    private void FinishSwipe(int index)
    {
        SwipeInfo info = swipeList[index];
        if (info.swipeCount > 0)
        {
            // With threshold 2 and qualifying moves of 6 and 4: total 10, count 2, average 5, so
            // 2.5 times swipeDir is added to swipeVector.
            float avgMove = info.totalSwipe / info.swipeCount;
            float hoge = (avgMove / SwipeThreashold);
            Vector3 moveTemp = (info.swipeDir * hoge);
            Vector3 tempVec = swipeVector;
            swipeVector = moveTemp + tempVec;
        }
        swipeList.Remove(index);

		// Ending any tracked touch clears the shared state, even if another touch is still held.
		swipeState = ESwipeState.Swipe_None;
    }

	public static float GetSwipeRange()
	{
		return Vector3.Distance(EngineSingleton<GestureManager>.Instance.swipeStartPos, EngineSingleton<GestureManager>.Instance.swipeCurrentPos);
	}

	private void UpdateDoubleTap()
	{
		isDoubleTap = false;
		if(InputManager.InputCount >= 1)
		{
			// True only in the frame where touch 0 begins as a second tap.
			if (InputManager.GetTapCount(0) == 2 && InputManager.IsInputBegan(0, false))
			{
				isDoubleTap = true;
			}
		}
	}

    private void UpdatePinch()
    {
        if (pinchAcceptCount > 0)
        {
            // The acceptance window counts down on each Update without exactly two touches.
            if (InputManager.InputCount != 2)
            {
                pinchAcceptCount--;
            }
        }
        if (InputManager.InputCount == 1)
        {
            if (InputManager.IsInputBegan(0, false))
            {
                pinchTouch1 = InputManager.GetPosition(0);
                // A second touch must begin within the next 10 such Updates to enter Standby.
                pinchAcceptCount = 10;
            }
        }
        else if (InputManager.InputCount == 2)
        {
            if (InputManager.IsInputBegan(1, false) && (pinchAcceptCount > 0))
            {
				pinchState = EPinchState.Pinch_Standby;
                pinchTouch2 = InputManager.GetPosition(1);
                pinchAcceptCount = 0;
            }
            // The enum order puts Standby, Start, Continue and End at or above Standby.
            if (pinchState >= EPinchState.Pinch_Standby)
            {
                if (InputManager.IsInputMoved(0, false) || InputManager.IsInputMoved(1, false))
                {
                    float dist1 = Vector2.Distance(pinchTouch1, pinchTouch2);
                    float dist2 = Vector2.Distance(InputManager.GetPosition(0), InputManager.GetPosition(1));
                    // A zero starting distance is skipped to avoid dividing by zero.
                    if (dist1 > 0)
                    {
						if(!IsPinching){
							pinchState = EPinchState.Pinch_Start;
						}else{
							pinchState = EPinchState.Pinch_Continue;
						}
                        pinchRate = dist2 / dist1;
						// Moves the rate 10% back toward 1; a distance going from 100 to 150 gives
						// 1.5, then 1.45.
						pinchRate = Mathf.Lerp(pinchRate, 1.0f, 0.1f);
                    }
                }
            }
        }
        else
        {
			// Reached with no touches or three or more; End lasts one Update, then None. With
			// exactly one touch the state is left unchanged.
			if (IsPinching)
			{
				pinchState = EPinchState.Pinch_End;
			}
			else
			{
				pinchState = EPinchState.Pinch_None;
			}
            pinchRate = 1;
        }
    }
}
