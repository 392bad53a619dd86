/*
 * Sizes a light from its object's world scale and seats that object on a bezel. Start polls the
 * scale twice a second. Align rescales and reparents the object, and the next poll updates the
 * range.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BezelLight : MonoBehaviour
{
    Vector3 previousScale = Vector3.one * -1f;
    WaitForSeconds wait = new WaitForSeconds(.5f);

    public new Light light;

    IEnumerator Start()
    {
        while (true)
        {
            var scale = transform.lossyScale;
            if (Mathf.Abs(previousScale.y - scale.y) > 0.001f || Mathf.Abs(previousScale.x - scale.x) > 0.001f)
            {
                previousScale = scale;
                light.range = Mathf.Max(scale.x, scale.y) * .73f;
            }
            yield return wait;
        }
    }

    public void Align(GameObject bezel, Transform lightSource)
    {
        var renderer = bezel.GetComponent<MeshRenderer>();
        
        var cachePosition = bezel.transform.position;
        var cacheRotation = bezel.transform.rotation;
        // The bezel is moved to the origin and turned into the light source's frame, so its
        // axis-aligned bounds are measured in that frame. Both position and rotation are restored
        // at the end.
        bezel.transform.position = Vector3.zero;
        bezel.transform.rotation = Quaternion.Inverse(lightSource.rotation) * bezel.transform.rotation;
        // Unparenting first makes localScale a world scale.
        transform.parent = null;
        transform.localScale = Vector3.one* Mathf.Max(renderer.bounds.size.x, renderer.bounds.size.y);
        transform.parent = bezel.transform;
        transform.position = renderer.bounds.center + new Vector3(0, 0, renderer.bounds.extents.z);
        transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        bezel.transform.position = cachePosition;
        bezel.transform.rotation = cacheRotation;
    }
}
