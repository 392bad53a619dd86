/*
 * Shows a volume overlay on a screen material. SetVolume renders the readout into this
 * controller's 512x512 texture and enables OVERLAY_MODE. Update disables the keyword once 2
 * real-time seconds pass without another SetVolume. Init must run first.
 */
using System;
using UnityEngine;

public class ScreenOverlayController : MonoBehaviour
{
    [NonSerialized] public float volume = 1f;
    [NonSerialized] public RenderTexture renderTexture;
    private Material material;
    private float lastVolumeTime = -1f;

    public void Init(Material material)
    {
        this.material = material;
        renderTexture = RenderTexture.GetTemporary(512, 512, 0, RenderTextureFormat.ARGB32);
        material.SetTexture("_OverlayMap", renderTexture);
    }

    void Update()
    {
        // -1 means no overlay is showing; real time keeps the timeout running regardless of time
        // scale.
        if (lastVolumeTime > -1f && Time.realtimeSinceStartup - lastVolumeTime > 2f)
        {
            lastVolumeTime = -1f;
            material.DisableKeyword("OVERLAY_MODE");
        }
    }

    public void SetVolume(float volume)
    {
        this.volume = volume;
        // don't render in headless
        ScreenOverlayRenderer.Render(this);
        material.EnableKeyword("OVERLAY_MODE");
        lastVolumeTime = Time.realtimeSinceStartup;
    }
}
