using System;
using UnityEngine;

/// <summary>
/// Tweens localScale from FromScale to the current scale over 0.2 s of unscaled time, then removes
/// itself.
/// </summary>
public class InventoryGrabScaler : MonoBehaviour
{
    const float DURATION = 0.2f;
 
    private Vector3 scaleBegin;
    [NonSerialized]
    public Vector3 scaleEnd;
    private float progress = -1;

    public Vector3 FromScale
    {
        set
        {
            scaleBegin = value;
            scaleEnd = transform.localScale;
            transform.localScale = value;
            progress = 0;
        }
    }

    void Update()
    {
        if (progress >= 0)
        {
            // Each frame adds at most 1, so the last frame lands on or past 1.
            progress += Mathf.Clamp01(Time.unscaledDeltaTime / DURATION);
            transform.localScale = Vector3.Lerp(scaleBegin, scaleEnd, progress);
            if (progress >= 1)
            {
                //V: must reset is progress to allow showing the delay again at destroy
                progress = -1;
                //shrinking the item-plug scales the collider wrong (#725), so disconnect
                foreach (var plug in GetComponentsInChildren<CableSocket>())
                {
                    // Plugs are rebuilt at the final scale so their colliders fit it.
                    plug.RecreatePlug();
                }
                Destroy(this);
            }
        }
    }
}
