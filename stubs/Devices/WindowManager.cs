// Stand-in for the game's window wrapper (its source and the Windows window API are not on this
// machine): the window counts as active, never maximized, Caps Lock is off, and the calls that
// would move the window, the cursor or the mouse do nothing.
public static class WindowManager
{
	public static void ActivateWindow () { }

	public static bool IsActive () { return true; }

	public static bool IsCapsLockOn () { return false; }

	public static bool IsMaximized () { return false; }

	public static void KeepAlive () { }

	public static void Maximize (bool maximize = true) { }

	public static void RecenterCursor () { }

	public static void SendMouseUp () { }
}
