using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// Base of the objects that carry a light of their own (Candle, Flashlight). Every emitter is
/// registered, so that all their lights can be switched off while a reflection probe renders and
/// put back afterwards.
/// </summary>
public abstract class LightEmitter : NetworkBehaviour
{
    private static readonly List<LightEmitter> emitters = new List<LightEmitter>();
    // SaveAndDisableLights and RestoreLights work as a pair; repeating either does nothing.
    private static bool lightsSaved;

    protected new Light light;
    // The state asked for through SetLightEnabled, put back by RestoreLights.
    private bool lightEnabled;

    protected virtual void Awake()
    {
        light = GetComponentInChildren<Light>(true);
        lightEnabled = light.enabled;
        emitters.Add(this);
    }

    protected virtual void OnDestroy()
    {
        emitters.Remove(this);
    }

    public void SetLightEnabled(bool enabled)
    {
        lightEnabled = enabled;
        // While the lights are off for a probe render, the new state waits for RestoreLights.
        if (!lightsSaved)
        {
            light.enabled = enabled;
        }
    }

    public static void SaveAndDisableLights()
    {
        if (lightsSaved) return;
        foreach (LightEmitter emitter in emitters)
        {
            emitter.light.enabled = false;
        }
        lightsSaved = true;
    }

    public static void RestoreLights()
    {
        if (!lightsSaved) return;
        foreach (LightEmitter emitter in emitters)
        {
            emitter.light.enabled = emitter.lightEnabled;
        }
        lightsSaved = false;
    }
}
