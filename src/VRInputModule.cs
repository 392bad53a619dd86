using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The UI pointer for VR and desktop: Unity's standalone module, with the hand that last took the
/// menus standing in for the mouse while its ray is on a menu (HandPointer.LastTriggeredHand):
/// where the ray meets the menu, seen from the player camera, is the pointer position, and the
/// hand's MenuOK is the left button. Selected is the UI element under the pointer; pointing into
/// the room is suspended while it is set.
/// </summary>
public class VRInputModule : StandaloneInputModule
{
    public static GameObject Selected { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        inputOverride = gameObject.AddComponent<HandInput>();
    }

    public override void Process()
    {
        base.Process();
        // The Selectable under the pointer, or the UI object itself where it is no control.
        PointerEventData pointer = GetLastPointerEventData(kMouseLeftId);
        GameObject hovered = pointer != null ? pointer.pointerEnter : null;
        var selectable = hovered != null ? hovered.GetComponentInParent<UnityEngine.UI.Selectable>() : null;
        Selected = selectable != null ? selectable.gameObject : hovered;
    }

    private class HandInput : BaseInput
    {
        // How far the hand's UI ray reaches, as in HandPointer.
        private const float RAY_LENGTH = 10f;

        private static HandPointer Hand
        {
            get
            {
                HandPointer hand = HandPointer.LastTriggeredHand;
                return hand != null && hand.raycasting ? hand : null;
            }
        }

        public override Vector2 mousePosition
        {
            get
            {
                HandPointer hand = Hand;
                if (hand == null) return base.mousePosition;
                Transform ray = hand.lineRendererUI.transform;
                if (!Physics.Raycast(ray.position, ray.forward, out RaycastHit hit, RAY_LENGTH))
                {
                    return new Vector2(-1f, -1f);
                }
                return PlayerVRSetup.PlayerCameraRenderer.WorldToScreenPoint(hit.point);
            }
        }

        public override bool GetMouseButtonDown(int button)
        {
            HandPointer hand = Hand;
            return hand != null ? button == 0 && hand.GetMenuOKDown() : base.GetMouseButtonDown(button);
        }

        public override bool GetMouseButtonUp(int button)
        {
            HandPointer hand = Hand;
            return hand != null ? button == 0 && hand.GetMenuOKUp() : base.GetMouseButtonUp(button);
        }

        public override bool GetMouseButton(int button)
        {
            HandPointer hand = Hand;
            return hand != null ? button == 0 && hand.GetMenuOK() : base.GetMouseButton(button);
        }
    }
}
