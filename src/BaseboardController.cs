/*
 * Shows or hides a list of baseboard objects through a networked flag. The server writes the flag
 * via the static SetHidden, which uses the most recently awakened instance, and the change hook
 * toggles every listed object.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class BaseboardController : NetworkBehaviour
{
    private static BaseboardController Instance;

    public List<GameObject> baseboards = new List<GameObject>();

    [SyncVar(hook = "OnHiddenChanged")]
    bool hidden;

    void Awake()
    {
        Instance = this;
    }

    public override void OnStartClient()
    {
        SetHidden(Settings.HideBaseboard);
    }

    public static void SetHidden(bool hidden)
    {
        // On a client that is not the server this does nothing; the value arrives there by sync.
        if (Instance.isServer)
        {
            Instance.hidden = hidden;
        }
    }

    void OnHiddenChanged(bool oldHidden, bool newHidden)
    {
        foreach (GameObject baseboard in baseboards)
        {
            baseboard.SetActive(!hidden);
        }
    }
}
