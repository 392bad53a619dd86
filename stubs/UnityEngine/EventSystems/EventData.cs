// Stand-in for the event data classes of UnityEngine.EventSystems (the Unity engine is not on this
// machine): plain holders of what the sender fills in.
namespace UnityEngine.EventSystems
{
	public abstract class AbstractEventData
	{
		protected bool m_Used;

		public virtual bool used { get { return m_Used; } }

		public virtual void Reset () { m_Used = false; }

		public virtual void Use () { m_Used = true; }
	}

	public class BaseEventData : AbstractEventData
	{
		protected readonly EventSystem m_EventSystem;

		public BaseEventData (EventSystem eventSystem) { m_EventSystem = eventSystem; }
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left = 0, Right = 1, Middle = 2 }

		public PointerEventData (EventSystem eventSystem) : base(eventSystem) { }

		// Set by the input module that sends the event (Unity reads it from the press raycast).
		public Camera pressEventCamera { get; set; }

		public Vector2 position { get; set; }

		public Vector2 delta { get; set; }

		public Vector2 scrollDelta { get; set; }

		public InputButton button { get; set; }

		public GameObject pointerEnter { get; set; }

		public GameObject pointerPress { get; set; }
	}

	public enum MoveDirection { Left = 0, Up = 1, Right = 2, Down = 3, None = 4 }

	public class AxisEventData : BaseEventData
	{
		public AxisEventData (EventSystem eventSystem) : base(eventSystem) { }

		public Vector2 moveVector { get; set; }

		public MoveDirection moveDir { get; set; }
	}
}
