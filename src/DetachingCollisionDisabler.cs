using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lets a piece detach from a parent item without being pushed away: collisions between them are
/// ignored until the piece has left the parent for 0.05 s.
/// </summary>
public class DetachingCollisionDisabler : MonoBehaviour
{
    static List<Collider> tempColliders = new List<Collider>();

    private List<Collider> childColliders = new List<Collider>();
    private List<Collider> childTriggers = new List<Collider>();
    private List<Collider> parentColliders = new List<Collider>();
    private float lastTouchingTime = -1f;

    private GameObject parent;

    public static void Add(GameObject child, GameObject parent)
    {
        //only apply to to selectables, made for pizza
        if (child?.GetComponent<Selectable>() == null || parent?.GetComponent<Selectable>() == null)
            return;

        //don't init twice
        child.GetComponent<DetachingCollisionDisabler>()?.RestoreCollision();

        child.AddComponent<DetachingCollisionDisabler>().DisableCollision(parent);
    }


    private void DisableCollision(GameObject parent)
    {
        //actually restored recursively because of parentColliders
        this.parent = parent;

        //store time to avoid destroy because of late trigger callback
        lastTouchingTime = Time.realtimeSinceStartup;

        //create copy triggers
        gameObject.GetComponentsInChildren(true, tempColliders);
        // Each solid collider gets a trigger copy, because ignored pairs raise no trigger events
        // and overlap has to be detected some other way.
        foreach (var childCollider in tempColliders)
        {
            if (!childCollider.isTrigger)
            {
                childColliders.Add(childCollider);
                var trigger = Utils.CopyComponent(childCollider, childCollider.gameObject, true);
                trigger.isTrigger = true;
                childTriggers.Add(trigger);
            }
        }

        //find colliders of pizza and lid
        parent.GetComponentsInChildren(true, tempColliders);
        foreach (var parentCollider in tempColliders)
        {
            if (!parentCollider.isTrigger)
            {
                parentColliders.Add(parentCollider);
            }
        }

        //ignore collision
        //W: Physics.IgnoreCollision IGNORES TRIGGERS
        foreach (var childCollider in childColliders)
        {
            foreach (var parentCollider in parentColliders)
            {
                Physics.IgnoreCollision(childCollider, parentCollider);
            }
        }
    }

    void OnTriggerStay(Collider otherCollider)
    {
        if (otherCollider.attachedRigidbody != null && otherCollider.attachedRigidbody.gameObject == parent)
        {
            lastTouchingTime = Time.realtimeSinceStartup;
        }
    }

    void Update()
    {
        //make sure we lose touch
        if (lastTouchingTime > 0f && Time.realtimeSinceStartup - lastTouchingTime > 0.05f)
        {
            RestoreCollision();
        }
    }

    public void RestoreCollision()
    {
        lastTouchingTime = -1f;
        foreach (var childCollider in childColliders)
        {
            foreach (var parentCollider in parentColliders)
            {
                // Either side may have been destroyed while the suppression lasted.
                if (childCollider != null && parentCollider != null)
                {
                    Physics.IgnoreCollision(childCollider, parentCollider, false);
                }
            }
        }
        //for sure destroy last
        foreach (var childTrigger in childTriggers)
        {
            Destroy(childTrigger);
        }
        Destroy(this);
    }

    /// Triggered when a gameobject returns to it's proper place in an inventory (Not when stored in hand).
    public void OnReleased_Message(HandType handType)
    {
        RestoreCollision();
    }
}
