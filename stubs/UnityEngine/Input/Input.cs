// Stand-in for UnityEngine.Input, Cursor and CursorLockMode (the Unity engine is not on this
// machine): no keyboard, mouse or joystick is read, so no key or button is down, every axis reads 0
// and the mouse is at the screen's corner, unless a test presses a key, moves an axis or the mouse
// through StandIn.InputState.
using UnityEngine.StandIn;

namespace UnityEngine
{
	public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

	public static class Cursor
	{
		public static CursorLockMode lockState { get; set; }

		public static bool visible { get; set; } = true;
	}

	public static class Input
	{
		public static bool GetKey (KeyCode key) { return InputState.IsDown(key); }

		public static bool GetKeyDown (KeyCode key) { return InputState.WentDown(key); }

		public static bool GetKeyUp (KeyCode key) { return InputState.WentUp(key); }

		// Mouse button 0 is the left button, 1 the right, 2 the middle (KeyCode.Mouse0 ...).
		public static bool GetMouseButton (int button) { return GetKey(KeyCode.Mouse0 + button); }

		public static bool GetMouseButtonDown (int button) { return GetKeyDown(KeyCode.Mouse0 + button); }

		public static bool GetMouseButtonUp (int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

		public static bool anyKeyDown { get { return InputState.AnyWentDown(); } }

		// "Mouse X", "Mouse Y", "Mouse ScrollWheel" and the rest, as StandIn.InputState sets them.
		public static float GetAxis (string axisName) { return InputState.Axis(axisName); }

		public static Vector3 mousePosition { get { Vector2 p = InputState.MousePosition(); return new Vector3(p.x, p.y, 0f); } }
	}
}
