// Stand-in for the event data classes of UnityEngine.EventSystems (the Unity engine is not on this
// machine): plain holders of what the sender fills in.
namespace UnityEngine.EventSystems
{
	public class BaseEventData
	{
		public BaseEventData (EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left = 0, Right = 1, Middle = 2 }

		public PointerEventData (EventSystem eventSystem) : base(eventSystem) { }

		// Set by the input module that sends the event (Unity reads it from the press raycast).
		public Camera pressEventCamera { get; set; }

		public Vector2 position { get; set; }

		public Vector2 scrollDelta { get; set; }

		public InputButton button { get; set; }

		public GameObject pointerEnter { get; set; }
	}
}
