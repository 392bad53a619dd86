// Part of the Unity engine stand-in, not of Unity's API: lets a test press and release keys, move
// axes such as "Mouse X" and put the mouse at a screen position (the game itself never calls it; no
// keyboard or mouse is read). Like Unity, which samples input at the start of a frame, a change
// shows from the next frame on: Input.GetKey follows it from then, GetKeyDown/GetKeyUp are true for
// exactly that frame (Time.frameCount), and Input.GetAxis and Input.mousePosition read the value
// each frame until it is set again.
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
	public static class InputState
	{
		struct Key
		{
			public bool down;
			public bool wasDown;
			public int frame;
		}

		struct Value
		{
			public float value;
			public float was;
			public int frame;
		}

		static readonly Dictionary<KeyCode, Key> s_Keys = new Dictionary<KeyCode, Key>();
		static readonly Dictionary<string, Value> s_Axes = new Dictionary<string, Value>();
		static (Vector2 position, Vector2 was, int frame) s_Mouse;

		public static void SetKey (KeyCode key, bool down)
		{
			s_Keys[key] = new Key { down = down, wasDown = IsDown(key), frame = Time.frameCount + 1 };
		}

		internal static bool IsDown (KeyCode key)
		{
			if (!s_Keys.TryGetValue(key, out Key k)) return false;
			return Time.frameCount >= k.frame ? k.down : k.wasDown;
		}

		internal static bool WentDown (KeyCode key)
		{
			return s_Keys.TryGetValue(key, out Key k) && Time.frameCount == k.frame && k.down && !k.wasDown;
		}

		internal static bool WentUp (KeyCode key)
		{
			return s_Keys.TryGetValue(key, out Key k) && Time.frameCount == k.frame && !k.down && k.wasDown;
		}

		public static void SetAxis (string axisName, float value)
		{
			s_Axes[axisName] = new Value { value = value, was = Axis(axisName), frame = Time.frameCount + 1 };
		}

		internal static float Axis (string axisName)
		{
			if (!s_Axes.TryGetValue(axisName, out Value a)) return 0f;
			return Time.frameCount >= a.frame ? a.value : a.was;
		}

		public static void SetMousePosition (Vector2 position)
		{
			s_Mouse = (position, MousePosition(), Time.frameCount + 1);
		}

		internal static Vector2 MousePosition ()
		{
			return Time.frameCount >= s_Mouse.frame ? s_Mouse.position : s_Mouse.was;
		}

		internal static bool AnyWentDown ()
		{
			foreach (KeyCode key in s_Keys.Keys)
				if (WentDown(key)) return true;
			return false;
		}
	}
}
