// Stand-in for UnityEngine.Profiling (the Unity engine is not on this machine): the namespace is
// imported by the code but nothing in it is called, so the profiler class is empty.
namespace UnityEngine.Profiling
{
	public static class Profiler { }
}
