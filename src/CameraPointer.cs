/*
 * Each frame, finds what the player is aiming at and publishes it through shared static state:
 * SelectableManager.SelectedObject and CablePlug's current, manual-pointed and matching plugs. A
 * ray is cast from the player camera, or from a pointing hand. Three flags start true each frame
 * and are cleared only by the branches that refresh a value, so anything not refreshed is cleared
 * after the hit handling. Last, both crosshairs are shown or hidden based on selection, control,
 * carrying, hand input and the HUD setting. Start reads PlayerVRSetup's camera, so that camera
 * must exist by then.
 */
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class CameraPointer : MonoBehaviour
{
    [System.NonSerialized]
    public float distance;
    [SerializeField]
    GameObject crosshair2D;
    [SerializeField]
    GameObject crosshair3D;
    [SerializeField]
    LayerMask mask;
    [SerializeField]
    LayerMask triggerMask;

    /// <summary>
    /// Filled by whichever raycast in Update last succeeded, and read for the rest of the frame.
    /// </summary>
    RaycastHit hit;
    /// <summary>
    /// Caches the last hit object so component lookups run only when the hit changes. It is not
    /// cleared on a miss, so re-aiming at the same object reuses the cached selectable and plugs.
    /// </summary>
    GameObject lastHit;
    Selectable lastSelected;

    Transform playerCameraTransform;

    // Start is called before the first frame update
    void Start()
    {
        playerCameraTransform = PlayerVRSetup.PlayerCamera.transform;
        crosshair3D.GetComponentInChildren<SpriteRenderer>().enabled = PlayerVRSetup.VREnabled;
    }

    // Update is called once per frame
    void Update()
    {
        // Each flag stays true unless the matching value is refreshed this frame. A true flag
        // clears that value further down.
        bool reset = true;
        bool resetPlugs = true;
        bool resetPlugMatching = true;
        
        // First case: nothing is controlled, carried or selected in the VR UI, and either the
        // camera ray (up to 30, when no hand is active) or the pointing hand's ray (up to 20) hits
        // the mask. Second case: the camera ray hits triggerMask, trigger colliders included, with
        // none of the first case's gates.
        if ((!GameSystem.ControlledSystem && !ObjectGrabber.carriedObject && !VRInputModule.Selected && ((!ActiveInputManager.IsHandActive && Physics.Raycast(playerCameraTransform.position, playerCameraTransform.TransformDirection(Vector3.forward), out hit, 30, mask)) || (HandPointer.PointingHand != null && Physics.Raycast(HandPointer.PointingHand.transform.position, HandPointer.PointingHand.transform.TransformDirection(Vector3.forward), out hit, 20, mask)))) || (!ActiveInputManager.IsHandActive && Physics.Raycast(playerCameraTransform.position, playerCameraTransform.TransformDirection(Vector3.forward), out hit, 30, triggerMask, QueryTriggerInteraction.Collide))){
            if (PlayerVRSetup.VREnabled)
            {
                // The crosshair sits at the hit distance in unscaled units, and its scale grows
                // with distance so it looks the same size. Example: distance 10 at scale 1 gives z
                // 10 and scale 0.1.
                crosshair3D.transform.localPosition = new Vector3(0, 0, hit.distance / PlayerVRSetup.PlayerScale);
                crosshair3D.transform.localScale = Vector3.one * hit.distance * 0.01f / PlayerVRSetup.PlayerScale;
            }

            if (lastHit != hit.transform.gameObject)
            {
                lastHit = hit.transform.gameObject;
                lastSelected = hit.transform.gameObject.GetComponent<Selectable>();
                // Plugs come from the hit object's children. If there are none, they come from the
                // GameSystem above a GameMedium on the hit. An empty result is stored as null.
                var plugs = hit.transform.gameObject.GetComponentsInChildren<CablePlug>();
                if (plugs == null || plugs.Length < 1)
                {
                    plugs = hit.transform.gameObject.GetComponent<GameMedium>()?.GetComponentInParent<GameSystem>()?.GetComponentsInChildren<CablePlug>();
                }
                if (plugs != null && plugs.Length > 0)
                {
                    CablePlug.currentPointedPlugs = plugs;
                }
                else
                {
                    CablePlug.currentPointedPlugs = null;
                }
            }

            // Selection and plug pointing only happen within the selectable's grabbableDistance.
            if (lastSelected && hit.distance <= lastSelected.grabbableDistance)
            {
                // While plugs are manually selected, selection is not refreshed. That lets the
                // reset below clear it, unless HandPointer.PointerSelected is set.
                if (CablePlug.ManualSelectedPlugs == null)
                {
                    reset = false;
                    if(SelectableManager.SelectedObject != lastSelected.gameObject) {
                        SelectableManager.SelectedObject = lastSelected.gameObject;
                    }
                }

                if (CablePlug.currentPointedPlugs != null)
                {
                    if (CablePlug.ManualSelectedPlugs != null)
                    {
                        // Matching is only tried between plugs on different owners whose owners
                        // are less than 2.3 apart.
                        if (CablePlug.ManualSelectedPlugs[0].socket.ownerObject != CablePlug.currentPointedPlugs[0].socket.ownerObject && Vector3.Distance(CablePlug.ManualSelectedPlugs[0].socket.ownerObject.transform.position, CablePlug.currentPointedPlugs[0].socket.ownerObject.transform.position) < 2.3f)
                        {
                            resetPlugMatching = false;
                            // This is a reference comparison, so MatchPlugs runs once each time
                            // the pointed plug array changes, not every frame.
                            if (CablePlug.lastPointedPlugs != CablePlug.currentPointedPlugs)
                            {
                                CablePlug.lastPointedPlugs = CablePlug.currentPointedPlugs;
                                var match = CablePlug.MatchPlugs(CablePlug.ManualSelectedPlugs, CablePlug.currentPointedPlugs);
                                // If there is no usable match, the previous ManualMatchingPlug is
                                // kept, because resetPlugMatching is already false.
                                if (match.Item2 != null && match.Item2 != CablePlug.ManualSelectedPlugs[0])
                                {
                                    CablePlug.ManualMatchingPlug = match.Item2;
                                }
                            }  
                            

                        }
                    }
                    else
                    {
                        resetPlugs = false;
                        CablePlug.manualPointedPlugs = CablePlug.currentPointedPlugs;
                    }
                }
            }
        }

        // A selection made through HandPointer is left alone, even when the camera found nothing.
        if(reset && SelectableManager.SelectedObject != null && HandPointer.PointerSelected == null) {
            SelectableManager.SelectedObject = null;
        }

        if (resetPlugs && CablePlug.manualPointedPlugs != null)
        {
            CablePlug.manualPointedPlugs = null;
        }
        if (resetPlugMatching && CablePlug.ManualMatchingPlug != null)
        {
            CablePlug.ManualMatchingPlug = null;
        }

        // The activeSelf checks skip redundant SetActive calls every frame.
        if (SelectableManager.SelectedObject || GameSystem.ControlledSystem || ObjectGrabber.carriedObject || ActiveInputManager.IsHandActive || Settings.HideHUD)
        {
            if (crosshair3D.activeSelf)
                crosshair3D.SetActive(false);
            if (crosshair2D.activeSelf)
                crosshair2D.SetActive(false);
        }
        else 
        {
            if (!crosshair3D.activeSelf)
                crosshair3D.SetActive(true);
            if (!crosshair2D.activeSelf)
                crosshair2D.SetActive(true);
        }
    }
}
