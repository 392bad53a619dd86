// Stand-in for UnityEngine.EventSystems.EventSystem and the input modules (the Unity engine is not on
// this machine). EventSystem.current is the first enabled event system; it keeps the selected
// object and sends OnDeselect/OnSelect to the handlers of the old and new selection. Once a frame
// the first active input module on its object processes, as in Unity from the frame after it
// became the current one. The mouse module points at the UI the main camera sees under the mouse
// position (Input.mousePosition, none while the cursor is locked; a RectMask2D clips it, and a
// graphic that is no raycast target is passed through; a canvas overriding sorting is on top by
// its order, then the nearest canvas), and sends the pointer's enter, exit, down, up, click and
// drag events, with the main camera as the press's camera; no keyboard navigation.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

		[NonSerialized] GameObject m_CurrentSelected;
		[NonSerialized] bool m_SelectionGuard;
		[NonSerialized] BaseInputModule m_CurrentInputModule;

		public static EventSystem current { get { return s_EventSystems.Count > 0 ? s_EventSystems[0] : null; } }

		public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }

		public void SetSelectedGameObject (GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }

		public void SetSelectedGameObject (GameObject selected, BaseEventData pointer)
		{
			if (m_SelectionGuard)
			{
				Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
				return;
			}
			m_SelectionGuard = true;
			try
			{
				if (selected == m_CurrentSelected) return;
				Send<IDeselectHandler>(m_CurrentSelected, h => h.OnDeselect(pointer));
				m_CurrentSelected = selected;
				Send<ISelectHandler>(m_CurrentSelected, h => h.OnSelect(pointer));
			}
			finally { m_SelectionGuard = false; }
		}

		// Calls each active handler of the type on the object; an exception is logged, as Unity does.
		internal static void Send<T> (GameObject target, Action<T> call) where T : IEventSystemHandler
		{
			if (target == null || !target.activeInHierarchy) return;
			foreach (T handler in target.GetComponents<T>())
			{
				if (handler is Behaviour b && !b.isActiveAndEnabled) continue;
				try { call(handler); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}

		protected override void OnEnable ()
		{
			base.OnEnable();
			s_EventSystems.Add(this);
		}

		protected override void OnDisable ()
		{
			m_CurrentInputModule = null;
			s_EventSystems.Remove(this);
			base.OnDisable();
		}

		protected virtual void Update ()
		{
			if (current != this) return;
			BaseInputModule module = Array.Find(GetComponents<BaseInputModule>(), m => m.IsActive());
			if (module == null) return;
			if (module != m_CurrentInputModule) m_CurrentInputModule = module;
			else module.Process();
		}
	}

	[RequireComponent(typeof(EventSystem))]
	public abstract class BaseInputModule : UIBehaviour
	{
		public abstract void Process ();

		// The input the module reads instead of Input, when set.
		public BaseInput inputOverride { get; set; }

		protected BaseInput input { get { return inputOverride ?? GetComponent<BaseInput>() ?? gameObject.AddComponent<BaseInput>(); } }
	}

	// The module's view of Input; a module may put a subclass in its place (inputOverride).
	public class BaseInput : UIBehaviour
	{
		public virtual Vector2 mousePosition { get { return Input.mousePosition; } }

		public virtual bool GetMouseButtonDown (int button) { return Input.GetMouseButtonDown(button); }

		public virtual bool GetMouseButtonUp (int button) { return Input.GetMouseButtonUp(button); }

		public virtual bool GetMouseButton (int button) { return Input.GetMouseButton(button); }
	}

	public abstract class PointerInputModule : BaseInputModule
	{
		public const int kMouseLeftId = -1;

		protected readonly Dictionary<int, PointerEventData> m_PointerData = new Dictionary<int, PointerEventData>();

		protected PointerEventData GetLastPointerEventData (int id)
		{
			m_PointerData.TryGetValue(id, out PointerEventData data);
			return data;
		}
	}

	// Unity's mouse and keyboard module: the left mouse button's pointer. A press goes to the
	// nearest down handler under the pointer (or click handler), its release to the same object,
	// and a click follows when the release is over that object again. Moving 10 pixels with the
	// button held begins a drag of the nearest drag handler under the press; it is sent each move
	// and ends at the release (a drag of another object than the pressed one releases the press
	// at once, with no click), as Unity does.
	public class StandaloneInputModule : PointerInputModule
	{
		const float k_DragThreshold = 10f;

		GameObject m_Pressed;
		GameObject m_Drag;
		bool m_Dragging;
		Vector2 m_PressPosition;
		Vector2 m_LastPosition;

		public override void Process ()
		{
			if (!m_PointerData.TryGetValue(kMouseLeftId, out PointerEventData data))
				m_PointerData[kMouseLeftId] = data = new PointerEventData(EventSystem.current);
			data.button = PointerEventData.InputButton.Left;
			data.pressEventCamera = Camera.main;
			data.position = Cursor.lockState == CursorLockMode.Locked ? new Vector2(-1f, -1f) : input.mousePosition;
			GameObject hovered = Raycast(data.position);
			if (hovered != data.pointerEnter) EnterAndExit(data, hovered);
			if (input.GetMouseButtonDown(0))
			{
				GameObject down = Handler<IPointerDownHandler>(hovered);
				EventSystem.Send<IPointerDownHandler>(down, h => h.OnPointerDown(data));
				m_Pressed = down ?? Handler<IPointerClickHandler>(hovered);
				m_Drag = Handler<IDragHandler>(hovered);
				m_Dragging = false;
				m_PressPosition = m_LastPosition = data.position;
			}
			if (input.GetMouseButtonUp(0))
			{
				EventSystem.Send<IPointerUpHandler>(m_Pressed, h => h.OnPointerUp(data));
				if (m_Pressed != null && m_Pressed == Handler<IPointerClickHandler>(hovered))
					EventSystem.Send<IPointerClickHandler>(m_Pressed, h => h.OnPointerClick(data));
				if (m_Dragging) EventSystem.Send<IEndDragHandler>(m_Drag, h => h.OnEndDrag(data));
				m_Pressed = m_Drag = null;
				m_Dragging = false;
			}
			if (m_Drag != null && data.position != m_LastPosition)
			{
				if (!m_Dragging && (data.position - m_PressPosition).sqrMagnitude >= k_DragThreshold * k_DragThreshold)
				{
					EventSystem.Send<IBeginDragHandler>(m_Drag, h => h.OnBeginDrag(data));
					m_Dragging = true;
				}
				if (m_Dragging)
				{
					if (m_Pressed != m_Drag)
					{
						EventSystem.Send<IPointerUpHandler>(m_Pressed, h => h.OnPointerUp(data));
						m_Pressed = null;
					}
					EventSystem.Send<IDragHandler>(m_Drag, h => h.OnDrag(data));
				}
				m_LastPosition = data.position;
			}
		}

		// The topmost graphic under the point, as the main camera sees the canvases: in the topmost
		// canvas that has one (by sorting order, then the nearest), the last of that canvas's own
		// graphics in hierarchy order (the last drawn) whose rect holds the point.
		static GameObject Raycast (Vector2 position)
		{
			Camera camera = Camera.main;
			if (camera == null || position.x < 0f) return null;
			GameObject hit = null;
			var corners = new Vector3[4];
			Canvas[] canvases = Object.FindObjectsOfType<Canvas>();
			Func<Canvas, int> order = c => c.overrideSorting ? c.sortingOrder : 0;
			Func<Canvas, float> distance = c => Vector3.Distance(c.transform.position, camera.transform.position);
			Array.Sort(canvases, (a, b) => order(a) != order(b) ? order(a).CompareTo(order(b)) : distance(b).CompareTo(distance(a)));
			foreach (Canvas canvas in canvases)
				foreach (Graphic graphic in canvas.GetComponentsInChildren<Graphic>())
				{
					if (!graphic.enabled || !graphic.raycastTarget || graphic.GetComponentInParent<Canvas>() != canvas) continue;
					graphic.rectTransform.GetWorldCorners(corners);
					if (Holds(corners, position, camera) && !Clipped(graphic, position, camera)) hit = graphic.gameObject;
				}
			return hit;
		}

		// Whether a RectMask2D above the graphic (below a canvas that overrides sorting) leaves the
		// point outside its rect.
		static bool Clipped (Graphic graphic, Vector2 position, Camera camera)
		{
			var corners = new Vector3[4];
			for (Transform t = graphic.transform.parent; t != null; t = t.parent)
			{
				if (t.GetComponent<Canvas>() is Canvas canvas && canvas.overrideSorting) return false;
				RectMask2D mask = t.GetComponent<RectMask2D>();
				if (mask == null || !mask.enabled) continue;
				((RectTransform)t).GetWorldCorners(corners);
				if (!Holds(corners, position, camera)) return true;
			}
			return false;
		}

		// Whether the screen point lies inside the rect's four corners seen through the camera.
		static bool Holds (Vector3[] corners, Vector2 point, Camera camera)
		{
			float side = 0f;
			for (int i = 0; i < 4; i++)
			{
				Vector3 a = camera.WorldToScreenPoint(corners[i]), b = camera.WorldToScreenPoint(corners[(i + 1) % 4]);
				if (a.z <= 0f) return false;
				float cross = (b.x - a.x) * (point.y - a.y) - (b.y - a.y) * (point.x - a.x);
				if (cross * side < 0f) return false;
				if (cross != 0f) side = cross;
			}
			return true;
		}

		// Exit to the old object and its parents, enter to the new one and its parents, up to the
		// parent the two share, as Unity sends them.
		static void EnterAndExit (PointerEventData data, GameObject hovered)
		{
			var entered = new HashSet<Transform>();
			for (Transform t = hovered != null ? hovered.transform : null; t != null; t = t.parent) entered.Add(t);
			Transform shared = null;
			for (Transform t = data.pointerEnter != null ? data.pointerEnter.transform : null; t != null; t = t.parent)
			{
				if (entered.Contains(t)) { shared = t; break; }
				EventSystem.Send<IPointerExitHandler>(t.gameObject, h => h.OnPointerExit(data));
			}
			data.pointerEnter = hovered;
			for (Transform t = hovered != null ? hovered.transform : null; t != null && t != shared; t = t.parent)
				EventSystem.Send<IPointerEnterHandler>(t.gameObject, h => h.OnPointerEnter(data));
		}

		// The object or nearest parent with a handler of the type.
		static GameObject Handler<T> (GameObject target) where T : IEventSystemHandler
		{
			for (Transform t = target != null ? target.transform : null; t != null; t = t.parent)
				if (t.GetComponent<T>() != null) return t.gameObject;
			return null;
		}
	}
}
