// Stand-in for UnityEngine.Application (the Unity engine is not on this machine): a player build
// (not the editor), batch mode read from the command line like Unity does, paths from the working
// folder, Quit ending the frame loop of StandIn.Engine, and the log callback.
using System;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public enum RuntimePlatform { WindowsPlayer = 2, LinuxPlayer = 13 }

	public static class Application
	{
		public delegate void LogCallback (string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;
		public static event LogCallback logMessageReceivedThreaded;

		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static bool isFocused { get { return true; } }
		public static bool isBatchMode { get { return Array.IndexOf(Engine.commandLine, "-batchmode") >= 0; } }
		public static bool runInBackground { get; set; } = true;
		public static RuntimePlatform platform { get { return OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : RuntimePlatform.LinuxPlayer; } }
		public static string productName { get; set; } = "MelreRa";
		public static string companyName { get; set; } = "MelreRa";
		public static string version { get; set; } = "1.0";
		public static string unityVersion { get { return "2019.4"; } }
		public static int targetFrameRate { get; set; } = -1;

		// A player keeps its data beside the executable: <working folder>/<product>_Data.
		public static string dataPath { get { return Path.Combine(Directory.GetCurrentDirectory(), productName + "_Data").Replace('\\', '/'); } }
		public static string streamingAssetsPath { get { return dataPath + "/StreamingAssets"; } }
		public static string persistentDataPath
		{
			get
			{
				string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity3d", companyName, productName);
				return path.Replace('\\', '/');
			}
		}

		public static void Quit () { Engine.RequestQuit(0); }

		public static void Quit (int exitCode) { Engine.RequestQuit(exitCode); }

		static readonly StackTraceLogType[] s_StackTraceTypes = { StackTraceLogType.ScriptOnly, StackTraceLogType.ScriptOnly, StackTraceLogType.ScriptOnly, StackTraceLogType.ScriptOnly, StackTraceLogType.ScriptOnly };

		public static void SetStackTraceLogType (LogType logType, StackTraceLogType stackTraceType) { s_StackTraceTypes[(int)logType] = stackTraceType; }

		public static StackTraceLogType GetStackTraceLogType (LogType logType) { return s_StackTraceTypes[(int)logType]; }

		internal static void RaiseLog (string condition, string stackTrace, LogType type)
		{
			if (GetStackTraceLogType(type) == StackTraceLogType.None) stackTrace = "";
			logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
			logMessageReceived?.Invoke(condition, stackTrace, type);
		}
	}
}
