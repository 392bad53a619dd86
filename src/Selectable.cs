/*
 * Marks an object as selectable and, if grabbable, adds hand-grab and compound-collider components
 * on wake, plus a network transform for networked objects that lack one. Unless running
 * client-only, a loop checks every ten seconds and destroys the object once it leaves a height
 * band. Message routes a named call up the parent chain to the first active handler defining it.
 */
using System;
using System.Collections;
using System.Reflection;
using Mirror;
using UnityEngine;

[SelectionBase]
public class Selectable : MonoBehaviour
{
    public bool faceCameraY;
    public bool customUiRotation;

    public Vector3 UIRotation => customUiRotation ? uiRotation : grabRotation;

    public bool Selected => gameObject == SelectableManager.SelectedObject;

    [NonSerialized] public bool zeroGravity;

    public bool isGrabbable = true;

    /// <summary>
    /// Grabbing needs both the runtime flag set through this setter and the inspector flag
    /// isGrabbable, so setting true cannot override isGrabbable being false.
    /// </summary>
    public bool CanGrab
    {
        get => _canGrab && isGrabbable;
        set => _canGrab = value;
    }

    public float grabbableDistance = 2f;
    public Vector3 grabRotation = new Vector3(0f, 180f, 0f);
    public Vector3 uiRotation = new Vector3(0f, 180f, 0f);

    WaitForSeconds infiniteFallKillWait = new WaitForSeconds(10f);

    bool _canGrab = true;

    void Awake()
    {
        if (isGrabbable)
        {
            var handGrabbable = gameObject.AddComponent<HandGrabbable>();
            handGrabbable.Selectable = this;
            gameObject.AddComponent<ObiCompoundCollider>();

            NetworkIdentity networkIdentity;

            if (gameObject.GetComponent(out networkIdentity))
            {
                if (!gameObject.GetComponent<FlexNetworkTransform>())
                {
                    gameObject.AddComponent<FlexNetworkTransform>();
                    networkIdentity.CreateNetworkBehavioursCache();
                }
            }
        }
    }

    IEnumerator Start()
    {
        while (true)
        {
            yield return infiniteFallKillWait;

            if (NetworkPlayer.IsClientOnly)
            {
                continue;
            }

            // Only heights outside -20 to 6 fall through to destruction: y = -25 or y = 7 destroys
            // the object, while y = 3 keeps waiting.
            if (!(transform.position.y < -20) && !(transform.position.y > 6))
            {
                continue;
            }

            Destroy(gameObject);
        }
    }

    // object can only have one message

    public bool Message(string message)
    {
        for (Transform currentTransform = transform;
            currentTransform != null;
            currentTransform = currentTransform.parent)
        {
            var script = currentTransform.GetComponent<ISelectableMessage>();
            if (script == null || !(script as MonoBehaviour).isActiveAndEnabled) continue;

            var method = script.GetType().GetMethod(message);
            if (method == null) continue;

            // Handlers take either no arguments or one, which receives this object; returning
            // after the first match means at most one handler runs per message.
            if (method.GetParameters().Length == 0)
            {
                method.Invoke(script, new object[] { });
            }
            else
            {
                method.Invoke(script, new object[] { gameObject });
            }

            return true;
        }

        return false;
    }

    void OnDestroy()
    {
        SelectableManager.RemoveHovered(gameObject);
    }
}
