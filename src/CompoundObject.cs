/*
 * Turns a group of child transforms into one networked object that can be swapped for a spawned
 * copy of a prefab. Awake picks a setup from replaceMode. OnRelease strips listed item components
 * from the children and keeps the root grabbable. The other modes strip the root's grab components
 * and give each child a FlexNetworkTransform, and OnLoad also deletes the children at once.
 * Replace runs on the server, from Start for OnLoad and on release, directly or through
 * CmdReplace. It spawns the prefab at this object's pose, scale and velocity, then destroys this
 * object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using Random = UnityEngine.Random;

[SelectionBase]
public class CompoundObject : NetworkBehaviour
{
    public enum ReplaceMode { Never, OnLoad, OnRelease }

    /// <summary>
    /// Shared scratch list that GetComponentsInChildren refills in Awake, so its contents hold only
    /// during that call.
    /// </summary>
    private static List<Component> childrenComponents = new List<Component>();

    public List<Transform> children;
    public GameObject prefab;
    [SyncVar] public ReplaceMode replaceMode;
    /// <summary>
    /// Indices into children of frozen children; flexList is built in the same order, so each index
    /// also picks that child's FlexNetworkTransform.
    /// </summary>
    private SyncListInt frozenChildren = new SyncListInt();
    private List<FlexNetworkTransform> flexList = new List<FlexNetworkTransform>();


    void Awake()
    {
        if (replaceMode == ReplaceMode.OnRelease)
        {
            //remove unnecessary components until release
            GetComponentsInChildren(true, childrenComponents);
            //IMPORTANT order by dependency
            foreach (var type in InventoryItem.types)
            {
                // Entries equal to Collider itself are skipped, so nothing is removed under that
                // entry.
                if (type == typeof(Collider))
                    continue;
                foreach (var component in childrenComponents)
                {
                    // Components removed in an earlier type's pass already compare equal to null,
                    // because DestroyImmediate acts at once.
                    if (component == null)
                        continue;

                    //determine if there is exact type match or subclass
                    var componentType = component.GetType();
                    if (componentType != type && !componentType.IsSubclassOf(type))
                        continue;

                    // Root components survive, except a root FlexNetworkTransform whose
                    // TargetTransform is some other transform.
                    if (component.transform != transform ||
                        (type == typeof(FlexNetworkTransform) && ((FlexNetworkTransform)component).TargetTransform != transform))
                    {
                        DestroyImmediate(component);
                    }
                }
            }
        }
        else
        {
            DestroyImmediate(GetComponent<Selectable>());
            DestroyImmediate(GetComponent<Rigidbody>());
            DestroyImmediate(GetComponent<HandGrabbable>());

            //might have already been destroyed by onload replace mode
            gameObject.SetActive(false);
            // Adding these while the object is inactive delays their Awake and OnEnable until it
            // is reactivated, after TargetTransform is set and the cache is rebuilt.
            foreach (var child in children)
            {
                var flexTransform = gameObject.AddComponent<FlexNetworkTransform>();
                flexTransform.TargetTransform = child;
                flexList.Add(flexTransform);
            }

            //needed to update networkTransforms
            netIdentity.CreateNetworkBehavioursCache();
            gameObject.SetActive(true);
        }

        if (replaceMode == ReplaceMode.OnLoad)
        {
            //destroy immediate and not waiting for server destroy in start
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                // Walking from the last child keeps the remaining child indices valid while each
                // one is removed.
                DestroyImmediate(transform.GetChild(i).gameObject);
            }
        }
    }

    void Start()
    {
        // Only the server replaces, since Replace spawns through NetworkServer.
        if (replaceMode == ReplaceMode.OnLoad && isServer)
        {
            Replace();
        }
    }

    public override void OnStartClient()
    {
        //instantiated itself parented to container on client broke spawn bobbing for new player
        if (isClientOnly && transform.parent == NetworkSpawner.SpawnContainer)
            transform.parent = null;

        for (int i = 0; i < flexList.Count; i++)
        {
            // The host sends the freeze as a command so it reaches the other clients; a pure
            // client only sets the local flag.
            if (frozenChildren.Contains(i))
            {
                if (NetworkServer.active)
                {
                    //to sync networkfrozen to clients when late join
                    flexList[i].CmdFreeze(true);
                }
                else
                {
                    flexList[i].frozen = true;
                }
            }
        }
    }

    void Update()
    {
        //check for delete in multi-options pizzabox or laptop
        foreach (var child in children)
        {
            // A child turning null, for example destroyed on its own, takes the whole compound
            // down.
            if (child == null)
                Destroy(gameObject);
        }
    }

    public void OnReleased_Message(HandType handType)
    {
        if (replaceMode == ReplaceMode.OnRelease)
        {
            if (isServer)
            {
                Replace();
            }
            else
            {
                // A client cannot spawn, so it hands its local Rigidbody velocity to the server.
                CmdReplace(GetComponent<Rigidbody>().velocity);
            }
        }
    }

    [Command(ignoreAuthority = true)]
    public void CmdReplace(Vector3 velocity)
    {
        Rigidbody rigidbody = GetComponent<Rigidbody>();
        if (rigidbody != null && velocity != Vector3.zero)
        {
            // The client's velocity is added to the server's: server (0,0,0) plus client (1,2,0)
            // gives (1,2,0), which Replace then copies to the new parts.
            rigidbody.velocity += velocity;
        }
        Replace();
    }

    public void Replace()
    {
        var newObj = Instantiate(prefab, NetworkSpawner.SpawnContainer);
        newObj.transform.localPosition = transform.localPosition;
        newObj.transform.localRotation = transform.localRotation;
        //take the bigger scale from spawner ending scale (happens itself?)
        newObj.transform.localScale = transform.localScale;
        var scaler = GetComponent<InventoryGrabScaler>();
        if (scaler)
        {
            // While an InventoryGrabScaler is still animating, the current scale is a midway
            // value, so its end scale is used instead.
            newObj.transform.localScale = scaler.scaleEnd;
        }

        //copy old rigidbody velocity to the sub objects (pizzabox + lid)
        var oldRb = GetComponent<Rigidbody>();
        if (oldRb)
        {
            var rbs = newObj.GetComponentsInChildren<Rigidbody>();
            foreach (var rb in rbs)
            {
                rb.velocity = oldRb.velocity;
            }
        }

        //avoid visual glitch when parenting player kills spawn bob animation of player
        newObj.transform.SetParent(transform.parent, false);

        // SetParent with false kept the copied local values under this object's parent, so the
        // spawn lands at this object's pose. Hiding this object first keeps it out of view until
        // the deferred Destroy takes effect.
        NetworkServer.Spawn(newObj);
        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    public void Freeze(Transform transform, bool frozen)
    {
        // The parameter hides the component's transform. A transform not in children gives -1 and
        // is ignored. Freezing twice stores the index once, and unfreezing removes it if present.
        int index = children.IndexOf(transform);
        if (index >= 0)
        {
            if (frozen && !frozenChildren.Contains(index))
            {
                frozenChildren.Add(index);
            }
            else if (!frozen)
            {
                frozenChildren.Remove(index);
            }
        }
    }
}
