/*
 * Registers each non-trigger collider under this object that is on a cable-collision layer with
 * the Obi physics, then removes the component. AddCollider reuses an existing ObiCollider for the
 * same source collider, so repeated calls add no duplicates. Headless runs keep the Obi colliders
 * but disable them.
 */
using Obi;
using UnityEngine;

public class ObiCompoundCollider : MonoBehaviour
{
    public ObiCollisionMaterial material;
    public int phase;
    public float thickness;
    public bool useDistanceFields;

    private void Awake()
    {
        foreach (Collider collider in GetComponentsInChildren<Collider>())
        {
            AddCollider(collider, this);
        }

        // The component only configures the colliders at load, so it removes itself after that one
        // pass.
        Destroy(this);
    }

    public static void AddCollider(Collider collider, ObiCompoundCollider obiCompoundCollider)
    {
        AddCollider(collider, obiCompoundCollider.material, obiCompoundCollider.phase, obiCompoundCollider.thickness,
                    obiCompoundCollider.useDistanceFields);
    }

    public static void AddCollider(Collider collider,
                                   ObiCollisionMaterial material = null,
                                   int phase = 0,
                                   float thickness = 0,
                                   bool useDistanceFields = false)
    {
        if (collider.isTrigger || !LayerDatabase.Instance.CableCollision.Contains(collider.gameObject.layer))
            return;

        var obiCollider = System.Array.Find(collider.GetComponents<ObiCollider>(), c => c.SourceCollider == collider);
        if (obiCollider == null)
        {
            // AddComponent on an inactive object defers the new component's OnEnable until the
            // object is reactivated, so the collider's source and settings are already in place at
            // that point.
            collider.gameObject.SetActive(false);
            obiCollider = collider.gameObject.AddComponent<ObiCollider>();
            obiCollider.SetSourceCollider(collider);
            obiCollider.CollisionMaterial = material;
            obiCollider.Phase = phase;
            obiCollider.Thickness = thickness;
            obiCollider.UseDistanceFields = useDistanceFields;
            collider.gameObject.SetActive(true);
        }

        if (GameManager.isHeadless)
        {
            obiCollider.enabled = false;
        }
    }
}
