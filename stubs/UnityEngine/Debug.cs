// Stand-in for UnityEngine.Debug (the Unity engine is not on this machine): messages go to the
// standard error stream and to Application.logMessageReceived; drawing calls draw nothing.
using System;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public enum StackTraceLogType { None = 0, ScriptOnly = 1, Full = 2 }

	public static class Debug
	{
		static readonly object s_Lock = new object();

		public static void Log (object message) { Write(LogType.Log, message); }

		public static void LogWarning (object message) { Write(LogType.Warning, message); }

		public static void LogError (object message) { Write(LogType.Error, message); }

		public static void LogException (Exception exception) { Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace); }

		public static void DrawLine (Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }

		public static void DrawRay (Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }

		static void Write (LogType type, object message, string stackTrace = null)
		{
			string text = message == null ? "Null" : message.ToString();
			// A plain Log gets an empty stack trace here unless one is passed, unlike Unity, where
			// logs carry a script stack trace by default.
			stackTrace ??= type == LogType.Log ? "" : Environment.StackTrace;
			lock (s_Lock)
			{
				Console.Error.WriteLine(type == LogType.Log ? text : type + ": " + text);
				if (type == LogType.Exception && !string.IsNullOrEmpty(stackTrace)) Console.Error.WriteLine(stackTrace);
			}
			Application.RaiseLog(text, stackTrace, type);
		}
	}
}
