// Stand-in for UnityEngine.EventSystems.EventSystem and the input modules (the Unity engine is not on
// this machine). EventSystem.current is the first enabled event system; it keeps the selected
// object and sends OnDeselect/OnSelect to the handlers of the old and new selection. Once a frame
// the first active input module on its object processes, as in Unity from the frame after it
// became the current one; no pointer or keyboard device feeds a module here.
using System;
using System.Collections.Generic;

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

	// Unity's mouse and keyboard module. No UI is drawn here, so no raycaster finds anything under
	// a pointer and it sends no pointer event.
	public class StandaloneInputModule : PointerInputModule
	{
		public override void Process () { }
	}
}
