// Part of the Unity engine stand-in, not of Unity's API: lets a test press and release keys (the
// game itself never calls it; no keyboard is read). Like Unity, which samples input at the start of
// a frame, a change shows from the next frame on: Input.GetKey follows it from then, and
// GetKeyDown/GetKeyUp are true for exactly that frame (Time.frameCount).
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

		static readonly Dictionary<KeyCode, Key> s_Keys = new Dictionary<KeyCode, Key>();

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

		internal static bool AnyWentDown ()
		{
			foreach (KeyCode key in s_Keys.Keys)
				if (WentDown(key)) return true;
			return false;
		}
	}
}
