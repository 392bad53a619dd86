// Stand-in for UnityEngine.Application (the Unity engine is not on this machine): a player build
// (not the editor), batch mode read from the command line like Unity does, paths from the working
// folder, Quit ending the frame loop of StandIn.Engine, and the log callback.
using System;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public static class Application
	{
		public delegate void LogCallback (string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static bool isBatchMode { get { return Array.IndexOf(Engine.commandLine, "-batchmode") >= 0; } }
		public static string productName { get; set; } = "MelreRa";
		public static int targetFrameRate { get; set; } = -1;

		// A player keeps its data beside the executable: <working folder>/<product>_Data.
		public static string dataPath { get { return Path.Combine(Directory.GetCurrentDirectory(), productName + "_Data").Replace('\\', '/'); } }

		public static void Quit () { Engine.RequestQuit(); }

		static readonly StackTraceLogType[] s_StackTraceTypes = { StackTraceLogType.ScriptOnly, StackTraceLogType.ScriptOnly, StackTraceLogType.ScriptOnly, StackTraceLogType.ScriptOnly, StackTraceLogType.ScriptOnly };

		public static void SetStackTraceLogType (LogType logType, StackTraceLogType stackTraceType) { s_StackTraceTypes[(int)logType] = stackTraceType; }

		internal static void RaiseLog (string condition, string stackTrace, LogType type)
		{
			if (s_StackTraceTypes[(int)type] == StackTraceLogType.None) stackTrace = "";
			logMessageReceived?.Invoke(condition, stackTrace, type);
		}
	}
}
