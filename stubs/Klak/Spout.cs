// Stand-in for KlakSpout's plugin entry points (Spout texture sharing is a native Windows/D3D11
// plugin, not on this machine): made public for ScreenReceiver. A sender is a file named after it
// in the "spout-senders" folder of the system's temp folder, holding "<pid> <width> <height>" (the
// emulator stand-in writes one under its spout_sender_name while it runs); it counts as gone once
// the file is deleted or its process has ended. CreateReceiver gives a handle when the sender
// exists, CheckValid is true while it still does, and the texture pointer (the handle itself; no
// picture is drawn) and size are the sender's.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Klak.Spout
{
	public static class PluginEntry
	{
		public enum Event { Update, Dispose }

		internal static readonly Dictionary<IntPtr, string> receivers = new Dictionary<IntPtr, string>();
		static int lastHandle;

		// The sender's width and height, or null when it is gone.
		static int[] FindSender (string name)
		{
			try
			{
				string[] fields = File.ReadAllText(Path.Combine(Path.GetTempPath(), "spout-senders", name)).Split(' ');
				using (Process owner = Process.GetProcessById(int.Parse(fields[0])))
					if (owner.HasExited) return null;
				return new[] { int.Parse(fields[1]), int.Parse(fields[2]) };
			}
			catch (Exception)
			{
				return null;
			}
		}

		static int[] FindSender (IntPtr ptr)
		{
			return receivers.TryGetValue(ptr, out string name) ? FindSender(name) : null;
		}

		public static bool CheckValid (IntPtr ptr) { return FindSender(ptr) != null; }

		public static IntPtr CreateReceiver (string name)
		{
			if (FindSender(name) == null) return IntPtr.Zero;
			var handle = new IntPtr(++lastHandle);
			receivers[handle] = name;
			return handle;
		}

		public static IntPtr GetTexturePointer (IntPtr ptr) { return CheckValid(ptr) ? ptr : IntPtr.Zero; }

		public static int GetTextureWidth (IntPtr ptr) { return FindSender(ptr)?[0] ?? 0; }

		public static int GetTextureHeight (IntPtr ptr) { return FindSender(ptr)?[1] ?? 0; }
	}

	public static class Util
	{
		// Dispose lets go of the receiver's handle.
		public static void IssuePluginEvent (PluginEntry.Event pluginEvent, IntPtr ptr)
		{
			if (pluginEvent == PluginEntry.Event.Dispose)
				PluginEntry.receivers.Remove(ptr);
		}
	}
}
