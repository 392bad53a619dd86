/*
 * Lets a medium snap into a matching socket on a game system. Male sockets sit on a medium and
 * female sockets on a system. A female socket collects matching male trigger colliders. Each frame
 * it checks whether the newest one is being held and is turned close enough, then links both
 * sockets through ReadyCollider and shows a ghost preview. Releasing the medium asks NetworkPlayer
 * to attach it, which leads to Attach; grabbing an attached medium leads to Detach. AttachedSocket
 * and readySocket are kept as two-way links, so either side can reach its partner.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using Debug = UnityEngine.Debug;

[RequireComponent(typeof(Rigidbody))]
public class Socket : MonoBehaviour
{
    /// <summary>
    /// Largest allowed difference on each axis that is not free-rotating, compared against each
    /// component of the rotation delta in Update.
    /// </summary>
    private const float ROTATION_TOLERANCE = 18f;

    /// <summary>
    /// Shared by all sockets so that one grab or release broadcast is handled by only one receiver;
    /// see StopBroadcast.
    /// </summary>
    private static bool stopBroadcast;

    public enum Direction
    {
        X, Y, Z,
        NegativeX, NegativeY, NegativeZ
    }

    public enum SocketType
    {
        Media, Power, AV, Controller, Custom
    }

    public SocketType socketType;
    public string typeData;
    public bool isFemale;
    public Transform ghostOverride;
    public Direction direction = Direction.NegativeY;
    public bool freeRotationX;
    public bool freeRotationY;
    public bool freeRotationZ;
    public GameSystem gameSystem;
    public GameMedium gameMedium;

    /// <summary>
    /// Bit 0 is X, bit 1 is Y and bit 2 is Z, built in Start from the freeRotation flags; a set bit
    /// skips that axis in the tolerance check.
    /// </summary>
    private int freeRotationMask;
    private Socket readySocket;
    /// <summary>
    /// Passed to GameSystemState.Insert; ManualAttach turns it off for one Attach call and then
    /// sets it back to true.
    /// </summary>
    private bool animateAttachment = true;
    /// <summary>
    /// Holds collider clones made by Attach, or null when none were made; Detach destroys it.
    /// </summary>
    private Transform attachedColliderCopy;
    private Transform ghost;
    private GameObject _ownerObject;
    /// <summary>
    /// Matching colliders in the order they entered; the last entry is treated as the current
    /// candidate.
    /// </summary>
    private List<Collider> matchingColliders = new List<Collider>();
    private List<Collider> attachedColliders = new List<Collider>();

    /// <summary>
    /// Resolved lazily from gameSystem first, then gameMedium, and cached once found.
    /// </summary>
    public GameObject OwnerObject
    {
        get
        {
            if (!_ownerObject)
                _ownerObject = gameSystem?.gameObject ?? gameMedium?.gameObject;
            return _ownerObject;
        }
    }

    private Selectable lastSelectable;
    private Collider _lastMatchingCollider;
    /// <summary>
    /// Setting this also caches the Selectable above the collider, so Update can test whether that
    /// object is held.
    /// </summary>
    private Collider LastMatchingCollider
    {
        get { return _lastMatchingCollider; }
        set
        {
            _lastMatchingCollider = value;
            if (_lastMatchingCollider != null)
            {
                lastSelectable = LastMatchingCollider.GetComponentInParent<Selectable>();
            }
            else
            {
                lastSelectable = null;
            }
        }
    }

    private Selectable attachedSelectable;
    private Socket _attachedSocket;
    /// <summary>
    /// On a female socket, a non-null value also links the male back to this one, so only the
    /// female side should assign it. Setting null unlinks the male.
    /// </summary>
    private Socket AttachedSocket
    {
        get { return _attachedSocket; }
        set
        {
            if (value != null)
            {
                if (isFemale)
                {
                    // Assigning the male's property runs its setter with isFemale false, which
                    // only stores the link and clears its ReadyCollider.
                    value.AttachedSocket = this;
                    attachedSelectable = value.OwnerObject.GetComponent<Selectable>();
                    GameSystemState systemState;
                    if (gameSystem != null && gameSystem.TryGetComponent(out systemState))
                    {
                        systemState.Insert(animateAttachment);
                    }
                }

                // Once attached, the ready pairing and its ghost are no longer needed.
                ReadyCollider = null;
            }
            else if (isFemale && _attachedSocket != null)
            {
                _attachedSocket.AttachedSocket = null;
                attachedSelectable = null;
            }

            _attachedSocket = value;
        }
    }

    public bool IsAvailable
    {
        get { return AttachedSocket == null; }
    }

    private Collider readyCollider;
    /// <summary>
    /// Pairs this socket with the male socket above the collider in both directions, and shows or
    /// hides the ghost. Assigning the current value again does nothing.
    /// </summary>
    public Collider ReadyCollider
    {
        get { return readyCollider; }
        set
        {
            if (value != readyCollider)
            {
                if (readySocket != null)
                {
                    readySocket.readySocket = null;
                }

                if (value == null)
                {
                    if (readyCollider != null)
                    {
                        SelectableManager.RemoveSocket(ghost.gameObject);
                    }

                    readySocket = null;
                    ClearGhost();
                }
                else
                {
                    readySocket = value.GetComponentInParent<Socket>();
                    readySocket.readySocket = this;

                    // The ghost is rebuilt only when the new collider sits on a different
                    // transform from the old one.
                    if (readyCollider == null || readyCollider.transform != value.transform)
                    {
                        SetGhost();
                        SelectableManager.AddSocket(ghost.gameObject);
                    }
                }

                readyCollider = value;
            }
        }
    }

    void Awake()
    {
        if (!isFemale)
        {
            gameMedium = GetComponentInParent<GameMedium>();
        }
    }

    /// <summary>
    /// Runs as a coroutine so a male socket can wait over several frames for its medium's data.
    /// </summary>
    IEnumerator Start()
    {
        SetSocketLayer();

        if (freeRotationX)
        {
            freeRotationMask |= 1 << 0;
        }

        if (freeRotationY)
        {
            freeRotationMask |= 1 << 1;
        }

        if (freeRotationZ)
        {
            freeRotationMask |= 1 << 2;
        }

        if (isFemale)
        {
            ghost = new GameObject("ghost_socket_hint").transform;
            ghost.gameObject.SetActive(false);
            // The ghost hangs under the nearest Rigidbody above this socket's parent, so it moves
            // with the system body.
            ghost.parent = transform.parent.GetComponentInParent<Rigidbody>().transform;
            ghost.localPosition = Vector3.zero;
            ghost.localRotation = Quaternion.identity;
            ghost.localScale = Vector3.one;

            if (gameSystem)
            {
                typeData = gameSystem.systemName;
            }
        }
        else
        {
            // Wait for typedata to be populated
            while (true)
            {
                // The loop ends only once the media string is filled in and is not the placeholder
                // "Generic".
                typeData = gameMedium.game.media;
                if (!string.IsNullOrEmpty(typeData) && typeData != "Generic")
                    break;

                yield return null;
            }
        }
    }

    void Update()
    {
        if (isFemale)
        {
            #region Attachment

            if (matchingColliders.Count > 0)
            {
                // Destroyed colliders compare equal to null in Unity, so they are pruned before a
                // candidate is picked.
                matchingColliders.RemoveAll(item => item == null);

                if (matchingColliders.Count > 0 && LastMatchingCollider == null)
                {
                    LastMatchingCollider = matchingColliders[matchingColliders.Count - 1];
                }
            }

            // Any check below that fails leaves clear set, so the pairing and ghost are dropped in
            // the same frame.
            bool clear = true;
            if (IsAvailable && LastMatchingCollider != null)
            {
                if (lastSelectable.gameObject == ObjectGrabber.carriedObject
                    || HandGrabber.IsGrabbed(lastSelectable.gameObject))
                {
                    if (gameSystem == null || gameSystem.SystemState.IsSocketAvailable)
                    {
                        // Each of the first three delta components is compared per axis below; for
                        // example, with only freeRotationY set, components 0 and 2 must each stay
                        // within 18.
                        var deltaRotation = Quaternion.Inverse(transform.rotation) * Utils.RotationDelta(LastMatchingCollider.transform.rotation, transform.rotation);
                        bool allowedRotation = true;
                        for (int i = 0; i < 3; i++)
                        {
                            // A medium carried by ObjectGrabber skips the rotation test, because
                            // the rotation override set below turns it to fit.
                            if (lastSelectable.gameObject != ObjectGrabber.carriedObject && ((freeRotationMask & (1 << i)) == 0) && Mathf.Abs(deltaRotation[i]) > ROTATION_TOLERANCE)
                            {
                                allowedRotation = false;
                            }
                        }

                        if (allowedRotation)
                        {
                            clear = false;
                            ReadyCollider = LastMatchingCollider;

                            if (lastSelectable.gameObject == ObjectGrabber.carriedObject)
                            {
                                // The offset turns the carried medium so that its male socket
                                // lines up with this socket's rotation.
                                ObjectGrabber.SetRotationOverrideOffset(transform.rotation * Quaternion.Inverse(readySocket.transform.rotation));
                            }
                        }
                    }
                }
            }

            if (clear)
            {
                ReadyCollider = null;
            }

            #endregion

            // Grabbing the attached medium is allowed only while the system state reports the
            // socket as available.
            if (attachedSelectable != null && gameSystem != null)
            {
                attachedSelectable.CanGrab = gameSystem.SystemState.IsSocketAvailable;
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // Female sockets always collect colliders; male sockets collect them only while already
        // attached.
        if (!isFemale && IsAvailable)
        {
            return;
        }

        Socket socket = other.GetComponentInParent<Socket>();
        if (socket != null
            && socket.socketType == socketType
            && !matchingColliders.Contains(other)
            && Regex.IsMatch(typeData, @"(^|\|)" + Regex.Escape(socket.typeData) + @"($|\|)"))
        {
            matchingColliders.Add(other);
            LastMatchingCollider = other;
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (!isFemale)
        {
            return;
        }

        // When the current candidate leaves, the most recent remaining collider takes its place.
        if (matchingColliders.Contains(other))
        {
            matchingColliders.Remove(other);
            if (matchingColliders.Count > 0)
            {
                LastMatchingCollider = matchingColliders[matchingColliders.Count - 1];
            }
            else
            {
                LastMatchingCollider = null;
            }
        }
    }

    public void OnReleased_Message(HandType handType)
    {
        // Only the first Socket reached by a broadcast goes on; every later one returns here.
        if (StopBroadcast()) return;

        if (!isFemale && readySocket != null)
        {
            NetworkPlayer.AttachMedium(readySocket.OwnerObject, OwnerObject);
        }
        else
        {
            // Also reached by female sockets; there gameMedium is usually null, so the lifted
            // comparison with 1 is false and nothing is thrown.
            if (Settings.ThrowInsert && gameMedium?.GetComponent<Rigidbody>()?.velocity.magnitude >= 1)
            {
                NetworkPlayer.Instance.CmdAddThrowInserter(gameMedium.gameObject);
            }
        }
    }

    public void OnGrabbed_Message(HandType handType)
    {
        if (StopBroadcast()) return;

        // Grabbing an attached medium asks the network layer to detach it by passing a null
        // target.
        if (!isFemale && !IsAvailable)
        {
            NetworkPlayer.AttachMedium(AttachedSocket.OwnerObject, null, false);
        }
    }

    /// <summary>
    /// Expects readySocket to be a male socket on a medium; Update or ManualAttach sets it.
    /// </summary>
    void Attach()
    {
        Transform medium = readySocket.GetComponentInParent<Selectable>().transform;
        medium.GetComponent<Rigidbody>().isKinematic = true;

        if (medium.TryGetComponent(out FlexNetworkTransform flexNt))
        {
            flexNt.enabled = false;
        }

        // Snap graphics
        var mediumAnchor = new GameObject("anchor").transform;
        // The anchor starts at the male socket's pose, so moving it to this socket drags the
        // medium until both sockets coincide.
        mediumAnchor.position = readySocket.transform.position;
        mediumAnchor.rotation = readySocket.transform.rotation;
        medium.parent = mediumAnchor;
        mediumAnchor.position = transform.position;
        mediumAnchor.rotation = transform.rotation;
        // Once the anchor is placed, the medium is parented to this socket so it follows it.
        medium.parent = base.transform;
        Destroy(mediumAnchor.gameObject);

        // Collider clones are made only when there is no system or it has no spindle.
        if (gameSystem?.SystemState.HasSpindle != true)
        {
            // Clones prevent collision issues with snapped socket
            attachedColliderCopy = new GameObject("attached_colliders").transform;
            attachedColliderCopy.localScale = medium.lossyScale;
            attachedColliderCopy.parent = transform.parent;
            attachedColliderCopy.position = medium.position;
            attachedColliderCopy.rotation = medium.rotation;
            // The copies keep the medium's collision shape at the snapped pose, on a separate
            // layer.
            Utils.CloneComponentHierarchy<Collider>(medium.transform, attachedColliderCopy);
            foreach (var t in attachedColliderCopy.GetComponentsInChildren<Transform>(true))
            {
                t.gameObject.layer = LayerDatabase.Instance.GhostSocketColliders;
            }
        }

        // Only colliders switched to triggers here are recorded, so Detach turns back exactly
        // those.
        attachedColliders.Clear();
        foreach (Collider col in medium.gameObject.GetComponentsInChildren<Collider>())
        {
            if (col.enabled && !col.isTrigger)
            {
                col.isTrigger = true;
                attachedColliders.Add(col);
            }
        }

        gameSystem.GameMedium = readySocket.gameMedium;
        // This must come after the colliders are set up, because the setter links the male socket
        // and calls Insert.
        AttachedSocket = readySocket;

        HandGrabbable grabbable = GetComponentInParent<HandGrabbable>();
        if (grabbable != null && grabbable.IsGrabbed)
        {
            grabbable.IgnoreHandCollision(true);
        }
    }

    /// <summary>
    /// Skips the proximity and rotation checks in Update by pairing with otherSocket directly.
    /// </summary>
    public void ManualAttach(Socket otherSocket, bool animate = false)
    {
        readySocket = otherSocket;
        animateAttachment = animate;
        Attach();
        animateAttachment = true;
    }

    public void Detach()
    {
        GameObject medium = AttachedSocket.GetComponentInParent<Selectable>().gameObject;

        // Physics comes back only on the active server, and only if the medium is not hand-held
        // unless AltHandPhysics is set.
        if (Settings.AltHandPhysics || !HandGrabber.IsGrabbed(medium))
        {
            if (Mirror.NetworkServer.active)
                medium.GetComponent<Rigidbody>().isKinematic = false;
        }

        if (medium.TryGetComponent(out FlexNetworkTransform flexNt))
        {
            flexNt.enabled = true;
        }

        AttachedSocket.GetComponentInParent<Selectable>().transform.parent = null;

        if (attachedColliderCopy != null)
        {
            Destroy(attachedColliderCopy.gameObject);
            attachedColliderCopy = null;
        }

        foreach (Collider col in attachedColliders)
        {
            col.isTrigger = false;
        }
        attachedColliders.Clear();

        // Keeps the released medium and the system from colliding right after separation.
        DetachingCollisionDisabler.Add(medium, gameSystem.gameObject);

        // The male side is cleared first; the female setter then also clears its own link and
        // attachedSelectable.
        AttachedSocket.AttachedSocket = null;
        AttachedSocket = null;

        gameSystem.SystemState.CancelSpindle();
        gameSystem.SystemState.Remove();
        gameSystem.GameMedium = null;
    }

    /// <summary>
    /// Uses the same anchor method as Attach to place the ghost where the medium would snap, then
    /// copies its renderers and meshes.
    /// </summary>
    void SetGhost()
    {
        Transform mediumTransform = readySocket.GetComponentInParent<Selectable>().transform;
        var originalParent = ghost.parent;

        var anchorChild = new GameObject("anchor_child").transform;
        anchorChild.position = readySocket.transform.position;
        anchorChild.rotation = readySocket.transform.rotation;
        ghost.parent = null;
        // While unparented, the local scale is the world scale, so the ghost matches the medium's
        // size.
        ghost.localScale = mediumTransform.lossyScale;
        ghost.position = mediumTransform.position;
        ghost.rotation = mediumTransform.rotation;
        ghost.parent = anchorChild;

        if (ghostOverride)
        {
            anchorChild.position = ghostOverride.position;
            anchorChild.rotation = ghostOverride.rotation;
        }
        else
        {
            anchorChild.position = transform.position;
            anchorChild.rotation = transform.rotation;
        }

        // Reparenting keeps the world pose that the anchor move produced.
        ghost.parent = originalParent;
        Destroy(anchorChild.gameObject);

        Utils.CloneComponentHierarchy<Renderer>(mediumTransform, ghost);
        Utils.CloneComponentHierarchy<MeshFilter>(mediumTransform, ghost);
    }

    void ClearGhost()
    {
        // Destroy waits until the end of the frame, so childCount stays fixed while this loop
        // runs.
        for (int i = 0; i < ghost.childCount; i++)
        {
            Destroy(ghost.GetChild(i).gameObject);
        }

        foreach (var component in ghost.GetComponents<Component>())
        {
            if(!(component is Transform))
            {
                Destroy(component);
            }
        }
    }

    void SetSocketLayer()
    {
        // Female sockets set only their own object's layer; male sockets set the layer on their
        // whole hierarchy.
        int layer = isFemale ? LayerDatabase.Instance.SocketFemale : LayerDatabase.Instance.SocketMale;

        // Keep layer of direct collider objects like on colliders on media cases
        if (isFemale)
        {
            gameObject.layer = layer;
        }
        else
        {
            foreach (var t in GetComponentsInChildren<Transform>(true))
            {
                t.gameObject.layer = layer;
            }
        }
    }

    public static void OnGrabbedMessage(GameObject gameObject, HandType handType = HandType.Last)
    {
        // Resetting the flag before the broadcast lets exactly one receiving socket act on this
        // event.
        stopBroadcast = false;
        gameObject.BroadcastMessage("OnGrabbed_Message", handType, SendMessageOptions.DontRequireReceiver);
    }

    public static void OnReleasedMessage(GameObject gameObject, HandType handType = HandType.Last)
    {
        stopBroadcast = false;
        gameObject.BroadcastMessage("OnReleased_Message", handType, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Prevents recursively calling Grab/Release more than once.
    /// Returns true if the method should be stopped.
    /// Does not stop across stacks, which is how the recursive loop occurs.
    /// </summary>
    public static bool StopBroadcast()
    {
        bool oldVal = stopBroadcast;
        stopBroadcast = true;
        return oldVal;
    }
}
