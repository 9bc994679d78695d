// Stands in for UnityEngine.Profiling (imported by the game, nothing in it called).
namespace UnityEngine.Profiling
{
	public static class Profiler
	{
	}
}
