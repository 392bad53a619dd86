using System.Collections.Generic;
using MelreRa.InputManager;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The UI pointer for VR and desktop. In VR it is the ray of the hand that last took the menus
/// (HandPointer.LastTriggeredHand, while that ray is on a menu), seen from the player camera;
/// otherwise the mouse. MenuOK (or the pointing hand's) presses, clicks and drags what it points
/// at, and the mouse wheel scrolls it. Selected is the UI element under the pointer; pointing into
/// the room is suspended while it is set.
/// </summary>
public class VRInputModule : BaseInputModule
{
    // How far the hand ray reaches for a menu, as HandPointer's UI ray.
    private const float HAND_RAY_LENGTH = 10f;

    public static GameObject Selected { get; private set; }

    private readonly List<RaycastResult> raycastResults = new List<RaycastResult>();
    private PointerEventData pointer;

    public override void Process()
    {
        if (pointer == null)
        {
            pointer = new PointerEventData(eventSystem);
        }

        HandPointer hand = HandPointer.LastTriggeredHand;
        if (hand != null && !hand.raycasting)
        {
            hand = null;
        }
        bool pressed = hand != null ? hand.GetMenuOKDown() : InputManager.GetButtonDown(Button.MenuOK);
        bool released = hand != null ? hand.GetMenuOKUp() : InputManager.GetButtonUp(Button.MenuOK);

        Vector2 position = hand != null ? HandScreenPosition(hand) : (Vector2)Input.mousePosition;
        pointer.delta = position - pointer.position;
        pointer.position = position;
        eventSystem.RaycastAll(pointer, raycastResults);
        pointer.pointerCurrentRaycast = FindFirstRaycast(raycastResults);
        raycastResults.Clear();
        GameObject hovered = pointer.pointerCurrentRaycast.gameObject;
        HandlePointerExitAndEnter(pointer, hovered);

        if (pressed)
        {
            Press(hovered);
        }
        if (pointer.pointerDrag != null)
        {
            Drag();
        }
        if (released)
        {
            Release(hovered);
        }
        if (hovered != null && Input.mouseScrollDelta != Vector2.zero)
        {
            pointer.scrollDelta = Input.mouseScrollDelta;
            ExecuteEvents.ExecuteHierarchy(hovered, pointer, ExecuteEvents.scrollHandler);
        }

        var selectable = hovered != null ? hovered.GetComponentInParent<UnityEngine.UI.Selectable>() : null;
        Selected = selectable != null ? selectable.gameObject : hovered;
    }

    // Where the hand ray meets a menu, in the player camera's screen; off screen on a miss.
    private static Vector2 HandScreenPosition(HandPointer hand)
    {
        Transform ray = hand.lineRendererUI.transform;
        if (!Physics.Raycast(ray.position, ray.forward, out RaycastHit hit, HAND_RAY_LENGTH))
        {
            return new Vector2(-1f, -1f);
        }
        return PlayerVRSetup.PlayerCameraRenderer.WorldToScreenPoint(hit.point);
    }

    private void Press(GameObject hovered)
    {
        pointer.eligibleForClick = true;
        pointer.pressPosition = pointer.position;
        pointer.pointerPressRaycast = pointer.pointerCurrentRaycast;
        pointer.rawPointerPress = hovered;
        if (hovered == null)
        {
            eventSystem.SetSelectedGameObject(null, pointer);
            return;
        }
        GameObject press = ExecuteEvents.ExecuteHierarchy(hovered, pointer, ExecuteEvents.pointerDownHandler);
        pointer.pointerPress = press != null ? press : ExecuteEvents.GetEventHandler<IPointerClickHandler>(hovered);
        pointer.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(hovered);
        if (pointer.pointerDrag != null)
        {
            ExecuteEvents.Execute(pointer.pointerDrag, pointer, ExecuteEvents.initializePotentialDrag);
        }
    }

    private void Drag()
    {
        if (!pointer.dragging)
        {
            float threshold = eventSystem.pixelDragThreshold;
            if ((pointer.position - pointer.pressPosition).sqrMagnitude < threshold * threshold) return;
            ExecuteEvents.Execute(pointer.pointerDrag, pointer, ExecuteEvents.beginDragHandler);
            pointer.dragging = true;
            // Dragging something other than what was pressed (the list under a button) lets go
            // of the press without a click.
            if (pointer.pointerPress != pointer.pointerDrag)
            {
                ExecuteEvents.Execute(pointer.pointerPress, pointer, ExecuteEvents.pointerUpHandler);
                pointer.eligibleForClick = false;
                pointer.pointerPress = null;
                pointer.rawPointerPress = null;
            }
        }
        ExecuteEvents.Execute(pointer.pointerDrag, pointer, ExecuteEvents.dragHandler);
    }

    private void Release(GameObject hovered)
    {
        if (pointer.pointerPress != null)
        {
            ExecuteEvents.Execute(pointer.pointerPress, pointer, ExecuteEvents.pointerUpHandler);
            if (pointer.eligibleForClick && pointer.pointerPress == ExecuteEvents.GetEventHandler<IPointerClickHandler>(hovered))
            {
                ExecuteEvents.Execute(pointer.pointerPress, pointer, ExecuteEvents.pointerClickHandler);
            }
        }
        if (pointer.dragging)
        {
            ExecuteEvents.Execute(pointer.pointerDrag, pointer, ExecuteEvents.endDragHandler);
        }
        pointer.eligibleForClick = false;
        pointer.dragging = false;
        pointer.pointerPress = null;
        pointer.rawPointerPress = null;
        pointer.pointerDrag = null;
    }
}
