// Stand-in for the handler interfaces of UnityEngine.EventSystems (the Unity engine is not on this
// machine). A component implementing one receives that event when an input module or the event
// system sends it; the mouse pointer (StandaloneInputModule) sends the pointer ones.
namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }

	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter (PointerEventData eventData); }

	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit (PointerEventData eventData); }

	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick (PointerEventData eventData); }

	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown (PointerEventData eventData); }

	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp (PointerEventData eventData); }

	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag (PointerEventData eventData); }

	public interface IDragHandler : IEventSystemHandler { void OnDrag (PointerEventData eventData); }

	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag (PointerEventData eventData); }

	public interface IScrollHandler : IEventSystemHandler { void OnScroll (PointerEventData eventData); }

	public interface ISelectHandler : IEventSystemHandler { void OnSelect (BaseEventData eventData); }

	public interface IDeselectHandler : IEventSystemHandler { void OnDeselect (BaseEventData eventData); }
}
