using System;
using System.Diagnostics;

/// <summary>
/// Small helpers of the engine.
/// </summary>
public static class Utils
{
	private static Stopwatch coroutineTimer = new Stopwatch();

	public static int EnumLength<T>()
	{
		return Enum.GetValues(typeof(T)).Length;
	}

	/// <summary>
	/// Starts measuring how long a coroutine runs before it returns (development builds only).
	/// </summary>
	[Conditional("DEVELOPMENT_BUILD")]
	public static void CheckCoroutineReturnTimingSetup()
	{
		coroutineTimer.Reset();
		coroutineTimer.Start();
	}

	[Conditional("DEVELOPMENT_BUILD")]
	public static void CheckCoroutineReturnTiming(float limit)
	{
		double elapsed = coroutineTimer.Elapsed.TotalSeconds;
		if (elapsed > limit)
		{
			UnityEngine.Debug.LogWarning(string.Format("coroutine took {0:F3}s (limit {1:F3}s)", elapsed, limit));
		}
	}
}
