// Stand-in for UnityEngine.EventSystems.EventTrigger (the Unity engine is not on this machine): a
// list of entries, each an event type with a UnityEvent<BaseEventData>; the pointer's enter and
// exit run the entries of their type.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
	public enum EventTriggerType
	{
		PointerEnter = 0, PointerExit = 1, PointerDown = 2, PointerUp = 3, PointerClick = 4, Drag = 5, Drop = 6,
		Scroll = 7, UpdateSelected = 8, Select = 9, Deselect = 10, Move = 11, InitializePotentialDrag = 12,
		BeginDrag = 13, EndDrag = 14, Submit = 15, Cancel = 16
	}

	public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		[Serializable]
		public class TriggerEvent : UnityEvent<BaseEventData> { }

		[Serializable]
		public class Entry
		{
			public EventTriggerType eventID = EventTriggerType.PointerClick;
			public TriggerEvent callback = new TriggerEvent();
		}

		[SerializeField] List<Entry> m_Delegates;

		public List<Entry> triggers { get { return m_Delegates ??= new List<Entry>(); } }

		public void OnPointerEnter (PointerEventData eventData) { Execute(EventTriggerType.PointerEnter, eventData); }

		public void OnPointerExit (PointerEventData eventData) { Execute(EventTriggerType.PointerExit, eventData); }

		void Execute (EventTriggerType id, BaseEventData eventData)
		{
			foreach (Entry entry in triggers.ToArray())
				if (entry.eventID == id) entry.callback.Invoke(eventData);
		}
	}
}
