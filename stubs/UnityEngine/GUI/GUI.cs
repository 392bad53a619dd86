// Stand-in for Unity's immediate-mode GUI (GUI, GUIStyle, GUIStyleState, TextAnchor, Event) (the
// Unity engine is not on this machine): OnGUI is never called and nothing is drawn; styles keep
// their settings, and a keyboard event keeps what is set on it.
namespace UnityEngine
{
	public enum TextAnchor
	{
		UpperLeft = 0,
		UpperCenter = 1,
		UpperRight = 2,
		MiddleLeft = 3,
		MiddleCenter = 4,
		MiddleRight = 5,
		LowerLeft = 6,
		LowerCenter = 7,
		LowerRight = 8
	}

	public class GUIStyleState
	{
		public Color textColor { get; set; } = Color.black;
	}

	public class GUIStyle
	{
		public GUIStyle () { }

		// A copy with its own style states.
		public GUIStyle (GUIStyle other)
		{
			alignment = other.alignment;
			fontSize = other.fontSize;
			normal.textColor = other.normal.textColor;
		}

		public TextAnchor alignment { get; set; }

		public int fontSize { get; set; }

		public GUIStyleState normal { get; set; } = new GUIStyleState();
	}

	public class GUI
	{
		public static void Label (Rect position, string text, GUIStyle style) { }

		// Never clicked.
		public static bool Button (Rect position, string text) { return false; }

		// Nothing is typed: the text comes back unchanged.
		public static string TextArea (Rect position, string text) { return text; }
	}

	public sealed class Event
	{
		// Set only while OnGUI runs, and nothing calls OnGUI.
		public static Event current { get; private set; }

		public bool shift { get; set; }

		public bool control { get; set; }

		public char character { get; set; }

		public KeyCode keyCode { get; set; }

		// A key-down event for a key description such as "a" or "#F1"; only a blank event is asked
		// for here, and the description is not read.
		public static Event KeyboardEvent (string key) { return new Event(); }
	}
}
