using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Raises onDragEnded once when the pointer lets go of the element it pressed or dragged, so a
/// slider applies its value on release rather than on every step.
/// </summary>
public class DragEventHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IEndDragHandler
{
    public UnityEvent onDragEnded = new UnityEvent();

    private bool pressed;

    public void OnPointerDown(PointerEventData eventData)
    {
        pressed = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        Release();
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        Release();
    }

    private void Release()
    {
        // A drag ends with both a pointer-up and an end-drag; the first one counts.
        if (!pressed) return;
        pressed = false;
        onDragEnded.Invoke();
    }
}
