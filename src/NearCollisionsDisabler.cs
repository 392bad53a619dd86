using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

//V: made up to solve collider overlap collisions on game start, e.g. on opening pizza lid
// because ignore collision doesn't apply yet, so we do it for a time
public class NearCollisionsDisabler : MonoBehaviour
{
    /// <summary>
    /// Briefly ignores collisions between a rigidbody's colliders and moving bodies overlapping a
    /// sphere, for about 0.1 s after it is added.
    /// </summary>
    private List<Collider> ownColliders = new List<Collider>();
    private List<Collider> otherColliders = new List<Collider>();
    [NonSerialized] public float initTime = -1;

    void Update()
    {
        if (initTime > -1 && Time.time - initTime > 0.1f)
        {
            EnableColliders();
            Destroy(this);
        }
    }


    public static void Add(GameObject target, Vector3 center, float radius)
    {
        // must add ourselves to splinter gameobject.dontdestroy because they are destroyed on spawn
        var targetRigidbody = target?.GetComponent<Rigidbody>();
        // A zero center or a radius of 0 or less disables it entirely.
        if (targetRigidbody != null && center != Vector3.zero && radius > 0)
        {
            targetRigidbody.gameObject.AddComponent<NearCollisionsDisabler>().DisableColliders(targetRigidbody, center, radius);
        }
    }

    public static void Remove(GameObject target)
    {
        var targetRigidbody = target.GetComponent<Rigidbody>();
        if (targetRigidbody)
        {
            foreach (var disabler in targetRigidbody.GetComponents<NearCollisionsDisabler>())
            {
                //terminate initializing even if not initialized yet
                disabler.initTime = 0;
            }
        }
    }


    private void DisableColliders(Rigidbody rigidbody, Vector3 center, float radius)
    {
        initTime = Time.time;

        //obi colliders are always rigidbodyless >_<
        foreach (var ownCollider in rigidbody.GetComponentsInChildren<Collider>())
        {
            ownColliders.Add(ownCollider);
        }

        // Zero-length cast in any direction works as an overlap test; triggers are skipped.
        foreach (var hit in Physics.SphereCastAll(center, radius, Vector3.one, 0, ~0, QueryTriggerInteraction.Ignore))
        {
            if (!ownColliders.Contains(hit.collider) && hit.rigidbody != null)
            {
                //ignore non-kinematic but also kinematic players and kinematic carried items on client
                if (!hit.rigidbody.isKinematic || (NetworkPlayer.IsClientOnly && hit.rigidbody.GetComponent<Selectable>()))
                    otherColliders.Add(hit.collider);
            }
        }

        foreach (var ownCollider in ownColliders)
            foreach (var otherCollider in otherColliders)
                Physics.IgnoreCollision(ownCollider, otherCollider);
    }

    private void EnableColliders()
    {
        foreach (var ownCollider in ownColliders)
            foreach (var otherCollider in otherColliders)
                if (ownCollider != null && otherCollider != null)
                    Physics.IgnoreCollision(ownCollider, otherCollider, false);
    }
}
