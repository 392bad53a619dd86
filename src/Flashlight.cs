using Mirror;

/// <summary>
/// A hand-held light that Action1 switches on and off. As for Candle, the state is a SyncVar set
/// through a command that any client may send.
/// </summary>
public class Flashlight : LightEmitter, ISelectableMessage, ISwitchable
{
    [SyncVar(hook = nameof(OnSwitched))]
    private bool switched;

    public bool Switched
    {
        get { return switched; }
        set { CmdSwitch(value); }
    }

    protected override void Awake()
    {
        base.Awake();
        SetLightEnabled(switched);
    }

    [Command(ignoreAuthority = true)]
    private void CmdSwitch(bool newSwitched)
    {
        switched = newSwitched;
    }

    private void OnSwitched(bool oldSwitched, bool newSwitched)
    {
        SetLightEnabled(newSwitched);
    }

    public void Action1()
    {
        Switched = !Switched;
    }
}
