using Mirror;
using UnityEngine;

/// <summary>
/// The ceiling fan and the room light switch. The light belongs to the shared room, so its state
/// is a SyncVar that any client may switch through a command. The Clock dims with it, and a child
/// on the light-gun target layer lets the fan be shot.
/// </summary>
public class FanController : NetworkBehaviour
{
    public static FanController Instance;

    [SerializeField]
    private Light[] lights;
    [SerializeField]
    private Transform blades;
    [SerializeField]
    private float bladesSpeed = 180f;

    [SyncVar(hook = nameof(OnLightChanged))]
    private bool lightEnabled = true;

    public bool LightEnabled
    {
        get { return lightEnabled; }
        set { CmdSetLightEnabled(value); }
    }

    private void Awake()
    {
        Instance = this;
        SetLights(lightEnabled);
    }

    private void Update()
    {
        // Degrees per second about the fan's axis.
        blades.Rotate(0f, bladesSpeed * Time.deltaTime, 0f);
    }

    [Command(ignoreAuthority = true)]
    private void CmdSetLightEnabled(bool enabled)
    {
        lightEnabled = enabled;
    }

    private void OnLightChanged(bool oldEnabled, bool newEnabled)
    {
        SetLights(newEnabled);
        // The reflections change with the room light, except while a level has just loaded.
        if (!NetworkPlayer.JustLoadedLevel) ReflectionProbeManager.RenderProbeDelayed();
    }

    private void SetLights(bool enabled)
    {
        foreach (Light light in lights)
        {
            light.enabled = enabled;
        }
    }
}
