/*
 * Acts as a trash drop zone: when an object carried by ObjectGrabber or HandGrabber enters its
 * trigger, it becomes TrashingObject and the button swaps to a pulsing hover icon. Trash then
 * hands that object to ObjectDestroyer at the button's position. A static dictionary counts how
 * many of an object's colliders are inside the trigger, so an object with several colliders stays
 * a candidate until its last one leaves. Setting TrashingObject keeps SelectableManager sockets in
 * step, removing the old object and adding the new one.
 */
using UnityEngine;
using System.Collections.Generic;

public class TrashItemButton : MonoBehaviour
{

    /// <summary>
    /// Maps each carried object to the number of its colliders currently inside the trigger.
    /// </summary>
    private static Dictionary<GameObject, int> candidates = new Dictionary<GameObject, int>();
    private static Dictionary<GameObject, float> toDestroy = new Dictionary<GameObject, float>();
    private static Dictionary<Collider, int> toDestroyColliders = new Dictionary<Collider, int>();

    public RectTransform normal;
    public RectTransform hover;
    /// <summary>
    /// Set from normal in Awake and used by Trash as the position objects are destroyed at.
    /// </summary>
    public static RectTransform trashButton;

    public static GameObject _trashingObject;
    public static GameObject TrashingObject
    {
        get
        {
            return _trashingObject;
        }
        set
        {
            // Sockets change only when the object actually changes, so reassigning the same object
            // does nothing.
            if(_trashingObject != value)
            {
                if(_trashingObject != null)
                {
                    SelectableManager.RemoveSocket(_trashingObject);
                }
                if(value != null)
                {
                    SelectableManager.AddSocket(value);
                }
                _trashingObject = value;
            }
        }
    }

    private static float scaleTime = 0;

    private void Awake()
    {
        trashButton = normal;
    }

    private void Update()
    {
        // True only when the icons are out of step, with a target while the normal icon still
        // shows or with none while the hover icon shows; the swap also restarts the pulse.
        if ((TrashingObject != null) == normal.gameObject.activeSelf)
        {
            hover.gameObject.SetActive(normal.gameObject.activeSelf);
            normal.gameObject.SetActive(!normal.gameObject.activeSelf);
            scaleTime = 0;
        }
        if (TrashingObject)
        {
            scaleTime += Time.unscaledDeltaTime;
            // The sine is mapped into 0..1, so the scale pulses between 1 and 1.3, one cycle about
            // every 0.79 s of unscaled time.
            float pulse = Mathf.Sin(scaleTime * 8) * 0.5f + 0.5f;
            hover.localScale = Vector3.one * Mathf.Lerp(1f, 1.3f, pulse);
        }
    }

    public static void Trash()
    {
        if (TrashingObject)
        {
            // Removed before destruction so a destroyed object is never left as a candidate.
            if (candidates.ContainsKey(TrashingObject))
            {
                candidates.Remove(TrashingObject);
            }
            ObjectDestroyer.Destroy(TrashingObject, trashButton.transform.position);
            TrashingObject = null;
        }
    }

    private void OnDisable()
    {
        // Disabling drops the target and all counts, since exit events will not arrive while
        // disabled.
        if (TrashingObject)
        {
            TrashingObject = null;
        }
        if (candidates.Count > 0)
        {
            candidates.Clear();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // Selectable is looked up on the attached rigidbody, so several child colliders of one
        // body count toward the same object.
        Selectable objectSelectable = other.attachedRigidbody?.GetComponent<Selectable>();
        if (objectSelectable)
        {
            // Only objects currently held are counted; something merely passing through is
            // ignored.
            if (ObjectGrabber.carriedObject == objectSelectable.gameObject
                || HandGrabber.IsGrabbed(objectSelectable.gameObject))
            {
                GameObject candidate = objectSelectable.gameObject;
                if (candidates.ContainsKey(candidate))
                {
                    candidates[candidate]++;
                }
                else
                {
                    candidates.Add(candidate, 1);
                }
                // The most recently entered object becomes the target.
                TrashingObject = candidate;
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        Selectable objectSelectable = other.attachedRigidbody?.GetComponent<Selectable>();
        // Exits are handled only for objects already counted, so uncounted objects never go
        // negative.
        if (objectSelectable && candidates.ContainsKey(objectSelectable.gameObject))
        {
            GameObject candidate = objectSelectable.gameObject;

            candidates[candidate]--;
            // An object with two colliders counts 1 then 2 on entry; the first exit leaves 1 and
            // it stays the target, the second removes it.
            if (candidates[candidate] <= 0)
            {
                candidates.Remove(candidate);
                if (candidates.Count > 0)
                {
                    // Falls back to whichever remaining candidate the dictionary yields first; the
                    // return ends the loop after one entry.
                    foreach (var firstCandidate in candidates)
                    {
                        TrashingObject = firstCandidate.Key;
                        return;
                    }
                }
                else
                {
                    TrashingObject = null;
                }
            }
        }
    }
}
