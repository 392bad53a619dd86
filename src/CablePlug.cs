/*
 * Manages a cable plug that sits in a socket, can be pulled out by hand, carried to a compatible
 * plug and released there to connect. Grabbing makes the socket spawn a replacement plug; for a
 * free socket a cable is stretched between the held plug and that replacement. Trigger overlaps
 * record a matching plug, and releasing over it moves the held plug into that socket, links both
 * ends through connectedPlug and reports the connection to NetworkPlayer; releasing elsewhere
 * destroys the plug on the next Update. A second, button-driven path in Update uses static
 * selection arrays to choose plugs and a target, drawing a Bézier hint line before connecting. AV
 * connections also set or clear a game system's Screen.
 */
using System;
using System.Collections.Generic;
using MelreRa;
using MelreRa.InputManager;
using Mirror;
using UnityEngine;

public class CablePlug : MonoBehaviour
{
    /// <summary>
    /// Starts true because a new plug sits in its socket; OnGrabbed clears it, and OnReleased or
    /// ManualConnect sets it again.
    /// </summary>
    [NonSerialized]
    public bool isPlugged = true;

    /// <summary>
    /// Set in OnGrabbed to the replacement plug that the socket creates; OnReleased clears the link
    /// on both plugs once this plug is inserted elsewhere.
    /// </summary>
    private CablePlug originPlug;
    /// <summary>
    /// Far end of a completed connection, set on both plugs together in OnReleased and
    /// ManualConnect, and cleared on both in ManualDisconnect.
    /// </summary>
    private CablePlug connectedPlug;
    /// <summary>
    /// Compatible plugged-in plug that this held plug is overlapping; OnTriggerEnter sets it on
    /// both plugs, OnTriggerExit clears both, and OnReleased inserts into its socket.
    /// </summary>
    private CablePlug matchingPlug;
    private HandGrabbable handGrabbable;
    private Cable cable;
    private Rigidbody rigidbody;
    /// <summary>
    /// Set by OnReleased when there was no match; the next Update destroys the object, unless
    /// OnGrabbed clears the flag first.
    /// </summary>
    private bool shouldDestroy = false;
    private int originalLayer;

    public bool isLoadingManual = false;
    private bool isLoadingMaterialSet = false;
    /// <summary>
    /// Shared by every plug, because each plug's Update sees the same button press; the first plug
    /// to handle it records the frame and the socket owner, and the other plugs on that owner
    /// ignore the press.
    /// </summary>
    private static int lastPressedFrame = -1;
    private static GameObject lastPressedObject;

    private LineRenderer lineRenderer;

    private const float hintAlpha = 0.04f;
    /// <summary>
    /// Index 0 is the male hint shown while the plug is held; index 1 is the female hint shown at
    /// the socket.
    /// </summary>
    private Renderer[] hintPlugs = new Renderer[2];
    private HintState[] hintStates = new HintState[2];
    /// <summary>
    /// The states applied last frame. Update activates and recolours a hint only when its new state
    /// differs from this value.
    /// </summary>
    private HintState[] lastHintStates = new HintState[2];
    private Color maleColor = new Color(0, 0.5f, 1, hintAlpha);
    private Color femaleColor = new Color(1, 0, 0.6f, hintAlpha);
    private Color maleMatchingColor = new Color(0, 0.83f, 0.15f, hintAlpha);
    /// <summary>
    /// The four cubic Bézier control points of the hint line. Update fills them and GetPathPoint
    /// reads them.
    /// </summary>
    private Vector3[] hintControlPoints = new Vector3[4];
    /// <summary>
    /// The two end points used at the last redraw. Update rebuilds the line only when one of them
    /// moves.
    /// </summary>
    private Vector3[] previousHintControlPoints = new Vector3[2];

    [NonSerialized]
    public CableSocket socket;
    [NonSerialized]
    public CableSocket.SocketType socketType;
    [NonSerialized]
    public List<string> systemNames;

    public static CablePlug[] lastPointedPlugs;
    public static CablePlug[] currentPointedPlugs;
    public static CablePlug[] manualPointedPlugs;
    public static CablePlug[] _manualSelectedPlugs;
    /// <summary>
    /// Only when the array reference changes, the first plug's owner is removed from
    /// SelectableManager and the new first plug's owner is added; a null array is passed on as
    /// null.
    /// </summary>
    public static CablePlug[] ManualSelectedPlugs
    {
        get => _manualSelectedPlugs;

        set
        {
            if (_manualSelectedPlugs != value)
            {
                SelectableManager.RemoveSocket(_manualSelectedPlugs?[0]?.socket.ownerObject);
                SelectableManager.AddSocket(value?[0]?.socket.ownerObject);
                _manualSelectedPlugs = value;
            }
        }
    }

    public static CablePlug _manualMatchingPlug;
    /// <summary>
    /// Same bookkeeping as ManualSelectedPlugs, applied to the single chosen target plug.
    /// </summary>
    public static CablePlug ManualMatchingPlug
    {
        get => _manualMatchingPlug;

        set
        {
            if (_manualMatchingPlug != value)
            {
                SelectableManager.RemoveSocket(_manualMatchingPlug?.socket.ownerObject);
                SelectableManager.AddSocket(value?.socket.ownerObject);
                _manualMatchingPlug = value;
            }
        }
    }

    public bool HasCable => cable != null;
    /// <summary>
    /// The connected plug when there is one; otherwise the plug left in the origin socket while
    /// this one is held.
    /// </summary>
    public CablePlug OtherPlug => connectedPlug ?? originPlug;

    private void Start()
    {
        rigidbody = GetComponent<Rigidbody>();
        handGrabbable = GetComponent<HandGrabbable>();
        handGrabbable.OnGrabbed += OnGrabbed;
        handGrabbable.OnReleased += OnReleased;

        lineRenderer = GetComponent<LineRenderer>();
        lineRenderer.enabled = false;

        originalLayer = gameObject.layer;

        hintPlugs[0] = Instantiate(Resources.Load<GameObject>("PlugHintMale")).GetComponent<Renderer>();
        hintPlugs[0].transform.parent = transform;
        hintPlugs[0].transform.localPosition = Vector3.zero;
        hintPlugs[0].transform.localRotation = Quaternion.identity;
        hintPlugs[0].gameObject.SetActive(false);

        // The female hint is rotated 180 degrees about Y so that it faces the plug head-on. Its
        // colour is set once here, because Update recolours only index 0.
        hintPlugs[1] = Instantiate(Resources.Load<GameObject>("PlugHintFemale")).GetComponent<Renderer>();
        hintPlugs[1].transform.parent = transform;
        hintPlugs[1].transform.localPosition = Vector3.zero;
        hintPlugs[1].transform.localRotation = Quaternion.Euler(0, 180, 0);
        hintPlugs[1].gameObject.SetActive(false);
        SetHintColor(hintPlugs[1], femaleColor);
    }

    private void Update()
    {
        // Deferred destruction requested by OnReleased; OnDestroy then deletes the cable.
        if (shouldDestroy)
        {
            Destroy(gameObject);
            return;
        }

        // The press is skipped if the same owner was handled within the last two frames. For
        // example, with a press recorded at frame 100, another plug on that owner at frame 102
        // fails the test 102 < 102 and skips, while frame 103 passes.
        if (!GameManager.isHeadless
            && PlayerController.AttachCablePressed
            && !MelreRa.InputManager.InputManager.GetButton(Button.UberModifier)
            && (lastPressedFrame + 2 < Time.frameCount || lastPressedObject != socket.ownerObject))
        {
            lastPressedFrame = Time.frameCount;
            lastPressedObject = socket.ownerObject;
            // If the array is null, IndexOf yields null and the comparison is false. A press on a
            // pointed set, while nothing is selected, selects that whole set.
            if (manualPointedPlugs?.IndexOf(this) > -1 && ManualSelectedPlugs == null)
            {
                ManualSelectedPlugs = manualPointedPlugs;
            }
            else
            {
                // Only plugs in the current selection handle the press. With a target chosen, the
                // selected plug paired by MatchPlugs is connected, unless it is already connected
                // to the target. Without a target, pressing on a selected plug disconnects every
                // connected plug in the selection, and pressing elsewhere only clears the
                // selection.
                if (ManualSelectedPlugs?.IndexOf(this) > -1)
                {
                    if (ManualMatchingPlug)
                    {
                        CablePlug selectedPlug = MatchPlugs(ManualSelectedPlugs, new[] { ManualMatchingPlug }).Item1;
                        if (ManualMatchingPlug != selectedPlug.connectedPlug)
                        {
                            NetworkPlayer.ConnectPlug(selectedPlug, ManualMatchingPlug, true, false);
                        }

                        ManualSelectedPlugs = null;
                        ManualMatchingPlug = null;
                    }
                    else
                    {
                        if (currentPointedPlugs?.IndexOf(this) > -1)
                        {
                            foreach (var plug in ManualSelectedPlugs)
                            {
                                if (plug.connectedPlug)
                                {
                                    NetworkPlayer.ConnectPlug(plug, null, false, false);
                                }
                            }

                            ManualSelectedPlugs = null;
                        }
                        else
                        {
                            ManualSelectedPlugs = null;
                        }
                    }
                }
            }
        }

        // Because && binds tighter than ||, isLoadingManual alone enables the line, which then
        // runs to connectedPlug. Otherwise the line is drawn only from the selected plug that
        // MatchPlugs pairs with the chosen target.
        if (ManualMatchingPlug != null
            && ManualSelectedPlugs?.IndexOf(this) > -1
            && MatchPlugs(ManualSelectedPlugs, new[] { ManualMatchingPlug }).Item1 == this
            || isLoadingManual)
        {
            // When the line is enabled, 32 points are allocated. The stored end point is zeroed so
            // the first frame always redraws, and a LOADING_MODE keyword left from an earlier run
            // is removed.
            if (!lineRenderer.enabled)
            {
                lineRenderer.positionCount = 32;
                lineRenderer.enabled = true;
                previousHintControlPoints[0] = Vector3.zero;
                if (isLoadingMaterialSet)
                {
                    isLoadingMaterialSet = false;
                    lineRenderer.material.DisableKeyword("LOADING_MODE");
                }
            }

            if (isLoadingManual && !isLoadingMaterialSet)
            {
                isLoadingMaterialSet = true;
                lineRenderer.material.EnableKeyword("LOADING_MODE");
            }

            var other = isLoadingManual ? connectedPlug : ManualMatchingPlug;
            var thisTransform = transform;
            var otherTransform = other.transform;
            // Each end is pulled back 0.05 units along -forward unless that plug is connected, and
            // the inner control points lie 0.15 units ahead, so the curve leaves and enters along
            // each plug's forward axis.
            hintControlPoints[0] = thisTransform.position - thisTransform.forward * (connectedPlug ? 0.0f : 0.05f);
            hintControlPoints[3] = otherTransform.position - otherTransform.forward
                * (other.connectedPlug ? 0.0f : 0.05f);
            hintControlPoints[1] = thisTransform.position + thisTransform.forward * 0.15f;
            hintControlPoints[2] = otherTransform.position + otherTransform.forward * 0.15f;
            // The samples are t = i/32 for i from 0 to 31, so the last point is at t = 31/32, just
            // short of the far end.
            if (previousHintControlPoints[0] != hintControlPoints[0] ||
                previousHintControlPoints[1] != hintControlPoints[3])
            {
                previousHintControlPoints[0] = hintControlPoints[0];
                previousHintControlPoints[1] = hintControlPoints[3];
                for (int i = 0; i < lineRenderer.positionCount; ++i)
                {
                    lineRenderer.SetPosition(i, GetPathPoint(i / (float)lineRenderer.positionCount));
                }
            }
        }
        else if (lineRenderer.enabled)
        {
            lineRenderer.enabled = false;
            lineRenderer.positionCount = 0;
        }

        // A plugged plug shows its female hint only while matched or hovered. A held plug always
        // shows its male hint, in the Matching colour while it overlaps a compatible plug.
        if (isPlugged)
        {
            hintStates[0] = HintState.Disabled;
            hintStates[1] = matchingPlug || handGrabbable.IsHovered ? HintState.Enabled : HintState.Disabled;
        }
        else
        {
            hintStates[1] = HintState.Disabled;
            hintStates[0] = matchingPlug ? HintState.Matching : HintState.Enabled;
        }

        CablePlug otherPlug = connectedPlug ?? originPlug;
        // A plugged plug whose other end is being held moves to layer 1. OnTriggerEnter's
        // same-layer test then no longer pairs the held plug with it, unless originalLayer is
        // itself 1.
        int newLayer = isPlugged && otherPlug != null && !otherPlug.isPlugged ? 1 : originalLayer;
        if (gameObject.layer != newLayer)
        {
            gameObject.layer = newLayer;
        }

        for (int i = 0; i < 2; ++i)
        {
            if (hintStates[i] != lastHintStates[i])
            {
                if (lastHintStates[i] == HintState.Disabled)
                {
                    hintPlugs[i].gameObject.SetActive(true);
                }
                else if (hintStates[i] == HintState.Disabled)
                {
                    hintPlugs[i].gameObject.SetActive(false);
                }

                if (i == 0)
                {
                    if (hintStates[i] == HintState.Enabled)
                    {
                        SetHintColor(hintPlugs[i], maleColor);
                    }
                    else if (hintStates[i] == HintState.Matching)
                    {
                        SetHintColor(hintPlugs[i], maleMatchingColor);
                    }
                }

                lastHintStates[i] = hintStates[i];
            }
        }
    }

    /// <summary>
    /// A fresh property block replaces the renderer's previous block, so only _Color is overridden
    /// and the shared material is left unchanged.
    /// </summary>
    private void SetHintColor(Renderer hint, Color color)
    {
        MaterialPropertyBlock props = new MaterialPropertyBlock();
        props.SetColor("_Color", color);
        hint.SetPropertyBlock(props);
    }

    private void OnTriggerEnter(Collider other)
    {
        // Only a held plug looks for matches, and only among colliders on its own layer.
        if (!isPlugged && other.gameObject.layer == gameObject.layer)
        {
            CablePlug otherPlug = other.GetComponent<CablePlug>();
            // The target must be plugged in, free and of the same socket type. A cable without a
            // far end (connectedPlug null) must join opposite sides: for example, a plug pulled
            // from a system socket matches only a non-system socket. A plug moved off an existing
            // connection must land on the same side it left. Controller and Peripheral plugs also
            // need overlapping system names.
            if (otherPlug.isPlugged && otherPlug.connectedPlug == null
                && otherPlug.socketType == socketType
                &&
                (connectedPlug == null && socket.isSystem != otherPlug.socket.isSystem ||
                 connectedPlug != null && socket.isSystem == otherPlug.socket.isSystem)
                &&
                ((socketType != CableSocket.SocketType.Controller && socketType != CableSocket.SocketType.Peripheral)
                 || CompareNames(systemNames, otherPlug.systemNames)))
            {
                matchingPlug = otherPlug;
                otherPlug.matchingPlug = this;
                VibrationManager.Vibrate(handGrabbable.GrabbedBy.HandType, 0.3f, VibrationDuration.Shot);
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.layer == gameObject.layer)
        {
            CablePlug otherPlug = other.GetComponent<CablePlug>();
            // Both links are cleared only if the departing plug is the current match, so leaving
            // another plug keeps the match.
            if (matchingPlug == otherPlug)
            {
                matchingPlug = otherPlug.matchingPlug = null;
            }
        }
    }

    public void OnGrabbed(object sender, EventArgs e)
    {
        if (!shouldDestroy)
        {
            // Only a plugged plug can be pulled out. Grabbing a plug that is already held changes
            // nothing.
            if (!isPlugged)
            {
                return;
            }

            transform.parent = null;
            rigidbody.isKinematic = false;
            isPlugged = false;
            // CreateNewPlug also makes the replacement the socket's current plug, while this plug
            // keeps socket pointing at the old socket.
            originPlug = socket.CreateNewPlug();
            if (!connectedPlug)
            {
                cable = Cable.CreateCable(transform, originPlug.transform);
                originPlug.cable = cable;
                originPlug.originPlug = this;
            }
            else
            {
                NetworkPlayer.ConnectPlug(this, null, false, true);
            }

            NetworkCable.Create(this);

            // Pulling an AV plug clears the Screen of the system on either end.
            if (socketType == CableSocket.SocketType.AV)
            {
                if (socket.isSystem)
                {
                    if (socket.gameSystem.Screen)
                    {
                        socket.gameSystem.Screen = null;
                    }
                }
                else if (connectedPlug != null
                         && connectedPlug.socket.isSystem
                         && connectedPlug.socket.gameSystem.Screen != null)
                {
                    connectedPlug.socket.gameSystem.Screen = null;
                }
            }
        }

        // Cleared even when the block above was skipped, so grabbing a plug again before Update
        // runs cancels its pending destruction.
        shouldDestroy = false;
    }

    public void OnReleased(object sender, EventArgs e)
    {
        if (matchingPlug)
        {
            // InsertPlug destroys the target socket's spare plug and rebinds this plug to that
            // socket, replacing socket and systemNames.
            matchingPlug.socket.InsertPlug(this);
            rigidbody.isKinematic = true;
            isPlugged = true;
            // For a new cable, the replacement left in the origin socket becomes the far end and
            // takes over the cable reference.
            if (!connectedPlug)
            {
                connectedPlug = originPlug;
                connectedPlug.connectedPlug = this;
                connectedPlug.cable = cable;
            }

            if (originPlug)
            {
                originPlug.originPlug = null;
                originPlug = null;
            }

            UpdateConnection();
            NetworkPlayer.ConnectPlug(connectedPlug, connectedPlug.connectedPlug, true);
        }
        else
        {
            shouldDestroy = true;
        }
    }

    /// <summary>
    /// If both plugs are on the same side, the call is handed to this plug's far end. After that,
    /// both plugs are cleared, linked to each other, joined by a new cable and synced, and the
    /// screen is updated.
    /// </summary>
    public void ManualConnect(CablePlug otherPlug)
    {
        if (socket.isSystem == otherPlug.socket.isSystem)
        {
            connectedPlug.ManualConnect(otherPlug);
            return;
        }
        otherPlug.ManualDisconnect();
        ManualDisconnect();
        isPlugged = true;
        connectedPlug = otherPlug;
        connectedPlug.isPlugged = true;
        connectedPlug.connectedPlug = this;
        cable = Cable.CreateCable(transform, connectedPlug.transform, true);
        connectedPlug.cable = cable;

        SyncSocket(true);

        UpdateConnection();
    }

    public void ManualDisconnect()
    {
        // Runs before connectedPlug is cleared, so that SyncSocket can still report the far end's
        // socket.
        SyncSocket(false);
        if (connectedPlug)
        {
            DisconnectScreen(connectedPlug);
            connectedPlug.cable.DeleteCable();
            connectedPlug.isLoadingManual = false;
            connectedPlug.connectedPlug = null;
            connectedPlug = null;
            isLoadingManual = false;
        }

        DisconnectScreen(this);
        if (cable != null) cable.DeleteCable();
    }

    /// <summary>
    /// Only for AV: clears the screen of the plug's own system and of any system that the plug's
    /// screen controller is connected to.
    /// </summary>
    private void DisconnectScreen(CablePlug plug)
    {
        if (plug.socketType == CableSocket.SocketType.AV)
        {
            if (plug.socket.gameSystem)
            {
                plug.socket.gameSystem.Screen = null;
            }

            if (plug.socket.screenController != null && plug.socket.screenController.connectedGameSystem != null)
            {
                plug.socket.screenController.connectedGameSystem.Screen = null;
            }
        }
    }

    private void UpdateConnection()
    {
        // An AV link between two sockets on the same owner is undone at once. Otherwise, a
        // system-to-screen link sets that system's Screen, in whichever direction the link runs.
        // connectedPlug must be set.
        if (socketType == CableSocket.SocketType.AV)
        {
            if (socket.ownerObject == connectedPlug.socket.ownerObject)
            {
                ManualDisconnect();
                return;
            }

            if (socket.isSystem && connectedPlug.socket.screenController != null)
            {
                socket.gameSystem.Screen = connectedPlug.socket.screenController.gameObject;
            }
            else if (connectedPlug.socket.isSystem && socket.screenController != null)
            {
                connectedPlug.socket.gameSystem.Screen = socket.screenController.gameObject;
            }
        }
    }

    private void SyncSocket(bool connected)
    {
        // Runs only on an active server, which reports this socket and, if plugged, a system on
        // the far end.
        if (NetworkServer.active)
        {
            if (socket.isSystem)
            {
                socket.gameSystem.SyncSocket(socket, connected);
            }

            if (isPlugged)
            {
                if (connectedPlug?.socket.isSystem ?? false)
                {
                    connectedPlug.socket.gameSystem.SyncSocket(connectedPlug.socket, connected);
                }
            }
        }
    }

    private void OnDestroy()
    {
        // Also runs when a socket destroys its plug with DestroyImmediate.
        if (cable != null) cable.DeleteCable();
    }

    /// <summary>
    /// Returns the first compatible pair, scanning plugs in the outer loop and otherPlugs in the
    /// inner loop, or (null, null) when nothing matches or an array is null. Sides must differ
    /// unless the plug already has a cable, and the owners must differ.
    /// </summary>
    public static (CablePlug, CablePlug) MatchPlugs(CablePlug[] plugs, CablePlug[] otherPlugs)
    {
        if (plugs != null && otherPlugs != null)
        {
            foreach (var plug in plugs)
            {
                foreach (var otherPlug in otherPlugs)
                {
                    if (plug.socketType == otherPlug.socketType
                        && plug.socket.ownerObject != otherPlug.socket.ownerObject
                        && (plug.socket.isSystem != otherPlug.socket.isSystem || plug.HasCable)
                        && ((plug.socketType != CableSocket.SocketType.Controller
                             && plug.socketType != CableSocket.SocketType.Peripheral)
                            || CompareNames(plug.systemNames, otherPlug.systemNames)))
                    {
                        return (plug, otherPlug);
                    }
                }
            }
        }

        return (null, null);
    }

    /// <summary>
    /// Returns false if either list is null, and true if either list holds "*". Otherwise it
    /// returns true when the lists share a name: ["A","B"] and ["B"] match, while ["A"] and ["C"]
    /// do not.
    /// </summary>
    private static bool CompareNames(List<string> left, List<string> right)
    {
        if (left == null || right == null)
        {
            return false;
        }

        if (left.Contains("*") || right.Contains("*"))
        {
            return true;
        }

        foreach (string elem in left)
        {
            if (right.Contains(elem))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Cubic Bézier in Bernstein form: t = 0 gives point 0 and t = 1 gives point 3. At t = 0.5 the
    /// weights are 0.125, 0.375, 0.375 and 0.125.
    /// </summary>
    public Vector3 GetPathPoint(float t)
    {
        float u = 1f - t;
        float b1 = u * u * u;
        float b2 = 3f * t * u * u;
        float b3 = 3f * t * t * u;
        float b4 = t * t * t;
        return hintControlPoints[0] * b1 + hintControlPoints[1] * b2 + hintControlPoints[2] * b3
               + hintControlPoints[3] * b4;
    }

    private enum HintState
    {
        /// <summary>
        /// Disabled is the enum's default value, so a new lastHintStates already matches the hints
        /// that Start leaves inactive.
        /// </summary>
        Disabled,
        Enabled,
        Matching
    }
}
