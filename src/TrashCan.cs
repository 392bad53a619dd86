/*
 * On the server, destroys grabbable objects that stay inside this trigger for over 0.1 seconds.
 * OnTriggerStay collects the non-kinematic rigidbodies touching the trigger. Update filters out
 * carried, grabbed or non-grabbable objects and accumulates how long each remaining one has
 * stayed. An object's timer resets when it leaves or is picked up.
 */
using System.Collections.Generic;
using UnityEngine;

using Mirror;

public class TrashCan : MonoBehaviour
{
    /// <summary>
    /// Rebuilt each physics step by OnTriggerStay and cleared in FixedUpdate before it, so a frame
    /// with no physics step keeps the last step's contacts.
    /// </summary>
    private List<GameObject> intersectingObjects = new List<GameObject>();
    private List<GameObject> trashableObjects = new List<GameObject>();
    private List<GameObject> canceledObjects = new List<GameObject>();
    /// <summary>
    /// Objects without a Selectable, remembered so the lookup is not repeated. Entries are never
    /// removed.
    /// </summary>
    private List<GameObject> notSelectableObjects = new List<GameObject>();
    /// <summary>
    /// Seconds each trashable object has stayed continuously. An entry is removed as soon as the
    /// object drops out of a frame's trashable list.
    /// </summary>
    private Dictionary<GameObject, float> intersectionTimes = new Dictionary<GameObject, float>();

    private void Update()
    {
        if (!NetworkServer.active)
            return;

        trashableObjects.Clear();
        foreach (var intersectingObject in intersectingObjects)
        {
            // An object destroyed since the last physics step is still listed until the next one.
            if (intersectingObject == null || notSelectableObjects.Contains(intersectingObject))
                continue;
            if (ObjectGrabber.carriedObject == intersectingObject)
                continue;
            if (HandGrabber.IsGrabbed(intersectingObject) || NetworkPlayer.IsGrabbed(intersectingObject))
                continue;
            if (intersectingObject.GetComponent<Selectable>(out var selectable))
            {
                if (selectable.CanGrab)
                {
                    trashableObjects.Add(intersectingObject);
                    // Adds this frame's time, starting from 0 for a new object. At 60 fps the
                    // total passes 0.1 s around the seventh consecutive frame.
                    intersectionTimes[intersectingObject] = (intersectionTimes.ContainsKey(intersectingObject) ? intersectionTimes[intersectingObject] : 0f) + Time.deltaTime;
                }
            }
            else
            {
                notSelectableObjects.Add(intersectingObject);
            }
        }

        // Removal goes through a separate list because the dictionary can't be changed while it is
        // being enumerated.
        canceledObjects.Clear();
        foreach (var pair in intersectionTimes)
        {
            if (!trashableObjects.Contains(pair.Key))
            {
                canceledObjects.Add(pair.Key);
            }
        }

        foreach(var canceledObject in canceledObjects)
        {
            intersectionTimes.Remove(canceledObject);
        }

        foreach (var pair in intersectionTimes)
        {
            if (pair.Value > 0.1f)
            {
                ObjectDestroyer.Destroy(pair.Key, transform.position);
            }
        }
    }

    private void FixedUpdate()
    {
        intersectingObjects.Clear();
    }

    void OnTriggerStay(Collider other)
    {
        if (!NetworkServer.active)
            return;

        // Objects are keyed by their rigidbody's GameObject, so several colliders on one body
        // count once. Colliders with no rigidbody or a kinematic one are ignored.
        if (other.attachedRigidbody?.isKinematic == false && !intersectingObjects.Contains(other.attachedRigidbody.gameObject))
        {
            intersectingObjects.Add(other.attachedRigidbody.gameObject);
        }
    }
}
