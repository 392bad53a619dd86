// Stand-in for KlakSpout's plugin entry points (Spout texture sharing is a native Windows/D3D11
// plugin, not on this machine): made public for ScreenReceiver. No receiver can be made and no
// sender is ever found: CreateReceiver answers no handle, and every query answers nothing.
using System;

namespace Klak.Spout
{
	public static class PluginEntry
	{
		public enum Event { Update, Dispose }

		public static bool CheckValid (IntPtr ptr) { return false; }

		public static IntPtr CreateReceiver (string name) { return IntPtr.Zero; }

		public static IntPtr GetTexturePointer (IntPtr ptr) { return IntPtr.Zero; }

		public static int GetTextureWidth (IntPtr ptr) { return 0; }

		public static int GetTextureHeight (IntPtr ptr) { return 0; }
	}

	public static class Util
	{
		public static void IssuePluginEvent (PluginEntry.Event pluginEvent, IntPtr ptr) { }
	}
}
