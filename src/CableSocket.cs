/*
 * Owns the current plug of one socket. Awake resolves the owning system, screen controller and
 * selectable owner, parses the '|'-separated system names and spawns a first plug from a prefab
 * shared by all sockets. CablePlug calls CreateNewPlug when a plug is pulled out and InsertPlug
 * when one is released here. Both calls rebind the plug to this socket through ResetPlug.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CableSocket : MonoBehaviour
{
    public static GameObject plugPrefab;

    public SocketType socketType;
    public GameObject plugObject;
    public string systemName;

    [NonSerialized]
    public GameSystem gameSystem;
    [NonSerialized]
    public ScreenController screenController;
    [NonSerialized]
    public GameObject ownerObject;
    [NonSerialized]
    public CablePlug plug;

    public bool isSystem = true;

    private List<string> systemNames;

    /// <summary>
    /// Since ?? binds tighter than ?:, this returns the far end's owner only while the current plug
    /// is plugged in, and null otherwise.
    /// </summary>
    public GameObject ConnectedObject => plug?.isPlugged ?? false ? plug.OtherPlug?.socket.ownerObject : null;

    private void Awake()
    {
        if (isSystem)
        {
            gameSystem = GetComponentInParent<GameSystem>();
            systemName = gameSystem.systemName;
            // A generic system whose name is still "Generic" gets its names parsed again later by
            // the coroutine.
            if (gameSystem.GetComponent<GenericSystem>() && gameSystem.systemName == "Generic")
            {
                StartCoroutine(LoadGenericName());
            }
        }

        // For example, "A|B" becomes ["A","B"]. Every plug of this socket shares this list
        // instance.
        systemNames = new List<string>(systemName.Split(new[] { '|' }));
        screenController = GetComponentInParent<ScreenController>();
        ownerObject = GetComponentInParent<Selectable>().gameObject;
        if (plugPrefab == null)
        {
            plugPrefab = Resources.Load<GameObject>("CablePlug");
        }

        CreateNewPlug();
    }

    private IEnumerator LoadGenericName()
    {
        // Polls once per frame until the system's name changes from "Generic".
        while (true)
        {
            if (gameSystem.systemName != "Generic")
            {
                break;
            }

            yield return null;
        }

        // Copies the real name from gameSystem again, as Awake does, before parsing it.
        systemName = gameSystem.systemName;
        systemNames = new List<string>(systemName.Split(new[] { '|' }));
        if (plug)
        {
            plug.systemNames = systemNames;
        }
    }

    private void Update()
    {
        // The plugObject is shown only while the current plug has a cable.
        if (plug != null && plugObject != null && (plug.HasCable != plugObject.activeInHierarchy))
        {
            plugObject.SetActive(plug.HasCable);
        }
    }

    /// <summary>
    /// The plug reference is replaced without destroying the old plug, which stays with the caller
    /// as the grabbed plug.
    /// </summary>
    public CablePlug CreateNewPlug()
    {
        plug = Instantiate(plugPrefab).GetComponent<CablePlug>();
        ResetPlug();
        return plug;
    }

    public void RecreatePlug()
    {
        DestroyImmediate(plug.gameObject);
        plug = Instantiate(plugPrefab).GetComponent<CablePlug>();
        ResetPlug();
    }

    private void ResetPlug()
    {
        plug.transform.parent = transform;
        plug.transform.localPosition = Vector3.zero;
        plug.transform.localRotation = Quaternion.identity;
        plug.socket = this;
        plug.socketType = socketType;
        plug.systemNames = systemNames;
    }

    public void InsertPlug(CablePlug newPlug)
    {
        // The spare plug is destroyed at once, so the arriving plug takes its place in the same
        // frame.
        DestroyImmediate(plug.gameObject);
        plug = newPlug;
        ResetPlug();
    }

    public void ManualConnect(CableSocket otherSocket)
    {
        if (otherSocket)
        {
            plug.ManualConnect(otherSocket.plug);
        }
    }

    public enum SocketType
    {
        AV,
        Power,
        Peripheral,
        Controller
    }
}
