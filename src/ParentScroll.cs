/*
 * Lets drag and wheel input on a ScrollRect's items reach that ScrollRect. Placed on a container,
 * it copies itself onto each direct child, hands each copy the ScrollRect it found, and removes
 * itself; each copy then forwards the four pointer events to that ScrollRect.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ParentScroll : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
{
    [SerializeField]
    private bool forceChild;

    private ScrollRect scroll;
    private bool isContainer = true;

    public void Start()
    {
        // Copies added in Start have isContainer false, so they return here and keep the
        // ScrollRect they were given.
        if (!isContainer && !forceChild)
        {
            return;
        }

        scroll = transform.GetComponentInParent<ScrollRect>();

        if (scroll == null || forceChild)
        {
            return;
        }

        foreach (Transform t in transform)
        {
            ParentScroll ps = t.gameObject.AddComponent<ParentScroll>();
            ps.scroll = scroll;
            ps.isContainer = false;
        }

        Destroy(this);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        scroll.OnBeginDrag(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        scroll.OnDrag(eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        scroll.OnEndDrag(eventData);
    }

    public void OnScroll(PointerEventData data)
    {
        scroll.OnScroll(data);
    }
}
