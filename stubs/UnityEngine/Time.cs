// Stand-in for UnityEngine.Time (the Unity engine is not on this machine): the clocks kept by the
// frame loop of StandIn.Engine.
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		internal static readonly Stopwatch s_Clock = Stopwatch.StartNew();
		internal static float s_LevelLoadTime;

		static float s_Time, s_DeltaTime;

		// Read inside FixedUpdate, time and deltaTime are the fixed step's, as Unity documents.
		public static float time { get { return inFixedTimeStep ? fixedTime : s_Time; } internal set { s_Time = value; } }
		public static float deltaTime { get { return inFixedTimeStep ? fixedDeltaTime : s_DeltaTime; } internal set { s_DeltaTime = value; } }
		public static float unscaledTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float fixedTime { get; internal set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float maximumDeltaTime { get; set; } = 0.3333333f;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; internal set; }
		public static float realtimeSinceStartup { get { return (float)s_Clock.Elapsed.TotalSeconds; } }
		public static double realtimeSinceStartupAsDouble { get { return s_Clock.Elapsed.TotalSeconds; } }
		public static float timeSinceLevelLoad { get { return time - s_LevelLoadTime; } }
		public static bool inFixedTimeStep { get; internal set; }
	}
}
