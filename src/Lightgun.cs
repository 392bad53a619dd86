/*
 * Spawns gun prefabs from InventoryDatabase by index, and lines a spawned gun up so its grip
 * matches a target transform.
 */
using System;
using UnityEngine;

public class Lightgun : MonoBehaviour
{
    [NonSerialized]
    public int id;

    public Transform trigger;
    public Transform grip;
    public Transform pivot;
    public Transform aim;
    public Transform sight;
    public Vector3 triggerStart;
    public Vector3 triggerEnd;

    public static Lightgun Load(int id, Transform parent = null)
    {
        // Valid ids run from 1 to Count - 1, and anything else falls back to 1. With 4 guns, ids 1
        // to 3 load.
        if (id < 1 || id > InventoryDatabase.Instance.Guns.Count - 1)
        {
            id = 1;
        }
        var gunObject = Instantiate(InventoryDatabase.Instance.Guns[id], parent);
        var lightgun = gunObject.GetComponent<Lightgun>();
        lightgun.id = id;
        return lightgun;
    }

    public void SnapGrip(Transform target)
    {
        transform.localScale = Vector3.one;
        // Rotation is set before the position shift, because the grip's world position depends on
        // that rotation.
        transform.rotation = target.rotation * Quaternion.Inverse(grip.localRotation);
        transform.position += target.position - grip.position;
    }
}
