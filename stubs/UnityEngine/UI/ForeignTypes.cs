// Part of the stand-in for Unity's UI (the Unity engine is not on this machine): the members that
// need types other stand-ins declare (Camera and Texture from the rendering stand-in, Event and
// KeyCode from the input stand-in).
namespace UnityEngine.EventSystems
{
	public partial class PointerEventData
	{
		// Set by the input module that sends the event (Unity reads it from the press raycast).
		public Camera pressEventCamera
		{
			get { return m_PressEventCamera as Camera; }
			set { m_PressEventCamera = value; }
		}
	}
}

namespace UnityEngine
{
	public static partial class RectTransformUtility
	{
		public static bool ScreenPointToLocalPointInRectangle (RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			return ScreenPointToLocalPoint(rect, screenPoint, cam, out localPoint);
		}
	}

	public sealed partial class Canvas
	{
		public Camera worldCamera { get; set; }
	}
}

namespace UnityEngine.UI
{
	public partial class RawImage
	{
		public Texture texture
		{
			get { return m_Texture as Texture; }
			set { m_Texture = value; }
		}
	}

	public partial class InputField
	{
		// One key press, as Unity's InputField handles it (Return, Escape and Tab end nothing here:
		// ProcessEvent ignores the end of the edit, as in Unity).
		public void ProcessEvent (Event e)
		{
			bool shift = e.shift;
			switch (e.keyCode)
			{
				case KeyCode.Backspace: Backspace(); return;
				case KeyCode.Delete: ForwardSpace(); return;
				case KeyCode.Home: MoveTo(0, shift); return;
				case KeyCode.End: MoveTo(m_Text.Length, shift); return;
				case KeyCode.LeftArrow:
					if (hasSelection && !shift) MoveTo(Mathf.Min(m_CaretPosition, m_CaretSelectPosition), false);
					else MoveTo(m_CaretSelectPosition - 1, shift);
					return;
				case KeyCode.RightArrow:
					if (hasSelection && !shift) MoveTo(Mathf.Max(m_CaretPosition, m_CaretSelectPosition), false);
					else MoveTo(m_CaretSelectPosition + 1, shift);
					return;
				case KeyCode.A:
					if (e.control) { SelectAll(); return; }
					break;
				case KeyCode.Escape: m_WasCanceled = true; return;
				case KeyCode.Return:
				case KeyCode.KeypadEnter:
					return;
			}
			char c = e.character;
			if (c == '\t' || c == '\r' || c == '\n' || c == 0 || c == 127) return;
			Insert(c);
		}
	}
}
