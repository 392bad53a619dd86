/*
 * Gives a screen object a kinematic mesh collider on the Bezel layer and exposes emulator state
 * through its screen controller. Start builds a child object that holds the collider. retroarch
 * returns null unless both links in that chain are set, and aimMode is false in that case.
 */
using UnityEngine;

using Mirror;

public class LightgunTarget : MonoBehaviour
{
    [System.NonSerialized]
    public ScreenController screenController;
    public Retroarch retroarch
    {
        get
        {
            if (screenController != null && screenController.retroarch != null)
            {
                return screenController.retroarch;
            }
            return null;
        }
    }
    public bool aimMode => retroarch?.game?.aimMode == true;

    [System.NonSerialized]
    public Vector2Int lastAim = Vector2Int.zero;

    void Start()
    {
        // Identity local values keep the collider aligned with this object's mesh, which it reuses
        // below.
        var colliderTransform = new GameObject("screen_collider").transform;
        colliderTransform.parent = transform;
        colliderTransform.localPosition = Vector3.zero;
        colliderTransform.localRotation = Quaternion.identity;
        colliderTransform.localScale = Vector3.one;
        colliderTransform.gameObject.layer = LayerMask.NameToLayer("Bezel");

        // Kinematic and without gravity, so physics never moves the collider.
        var rigidbody = colliderTransform.gameObject.AddComponent<Rigidbody>();
        rigidbody.isKinematic = true;
        rigidbody.mass = 0.0001f;
        rigidbody.useGravity = false;

        var collider = colliderTransform.gameObject.AddComponent<MeshCollider>();
        collider.convex = false;
        collider.sharedMesh = GetComponent<MeshFilter>().sharedMesh;
    }
}
