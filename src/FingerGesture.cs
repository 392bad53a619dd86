/*
 * Turns a finger pushing through a trigger volume into a gesture message. Start makes this object
 * a kinematic Rigidbody with a trigger collider on the finger-listener layer. OnTriggerEnter
 * tracks one finger-layer collider from its local start point. Update measures that finger's
 * movement along the chosen direction and, past triggerDistance, sends a FingerGestureMessage up
 * the hierarchy. Only one receiver can accept a message through Validate, and a receiver that
 * calls Fail leaves the gesture armed. After a successful send, it fires again only once the
 * finger has left and re-entered and the cooldown has passed.
 */
using System;
using UnityEngine;

/// <summary>
/// The action a gesture asks of its receiver, matched through FingerGestureMessage.Validate.
/// </summary>
public enum GestureActionType { TogglePower, PowerOn, PowerOff, Reset, ToggleOpen, Open, Close, Remove, Insert, VolumeUp, VolumeDown }

public class FingerGesture : MonoBehaviour
{
    /// <summary>
    /// Values index the directions array by declaration order.
    /// </summary>
    public enum Direction { left, right, up, down, forward, back }
    /// <summary>
    /// Seconds after a successful trigger during which Update does no measuring.
    /// </summary>
    const float TRIGGER_COOLDOWN = 0.3f;

    public float triggerDistance = 0.03f;
    public Direction direction = Direction.forward;
    public bool twoWayMode = false;
    public GestureActionType actionType;
    public GameObject highlightObject;
    public string messageString;
    public float messageFloat;
    
    private Vector3 startFingerPosition = Vector3.zero;
    private Collider finger = null;
    private bool canTrigger = true;
    /// <summary>
    /// Starting one cooldown in the past keeps the first push from being held back.
    /// </summary>
    private float lastTriggerTime = -TRIGGER_COOLDOWN;
    /// <summary>
    /// Set true before each send and cleared by the first CheckMessage, so a message is consumed
    /// once.
    /// </summary>
    private bool messageIsAlive = true;
    private float lastDistance = 0;
    /// <summary>
    /// The Only sums collect just forward or just backward steps and decide resets; the Total sums
    /// collect every step and decide firing.
    /// </summary>
    private float forwardOnlyDistance = 0;
    private float forwardTotalDistance = 0;
    private float backOnlyDistance = 0;
    private float backTotalDistance = 0;

    /// <summary>
    /// Here Direction.forward reads Vector3.back and Direction.back reads Vector3.forward.
    /// </summary>
    private Vector3[] directions = new Vector3[]
    {
        Vector3.left,
        Vector3.right,
        Vector3.up,
        Vector3.down,
        Vector3.back,
        Vector3.forward
    };

    /// <summary>
    /// Reflecting across Vector3.forward negates only z, so forward's stored Vector3.back becomes
    /// Vector3.forward while left stays Vector3.left.
    /// </summary>
    public Vector3 DirectionVector { get { return Vector3.Reflect(directions[(int)direction], Vector3.forward); } }

    void Start()
    {
        //only for trigger
        var rb = GetComponent<Rigidbody>();
        if (rb != null)
        {
            // Any existing Rigidbody is replaced by a fresh kinematic one, with the Obi components
            // removed before it.
            DestroyImmediate(GetComponent<Obi.ObiRigidbody>());
            DestroyImmediate(GetComponent<Obi.ObiCollider>());
            DestroyImmediate(rb);
        }
        rb = gameObject.AddComponent<Rigidbody>();
        rb.isKinematic = true;
        var collider = GetComponent<Collider>();
        if (collider != null)
        {
            collider.isTrigger = true;

            //can't move layer to only finger collider on parent (e.g. hurt effect using parent mesh)
            Transform colliderParent;
            if (GetComponent<Renderer>())
            {
                //remove the collider from inline mesh and place to empty child
                colliderParent = new GameObject("finger_gesture_collider").transform;
                colliderParent.parent = transform;
                // Identity local pose and unit scale make the copied collider sit exactly where
                // the original did.
                colliderParent.localPosition = Vector3.zero;
                colliderParent.localRotation = Quaternion.identity;
                colliderParent.localScale = Vector3.one;
                Utils.CopyComponent(collider, colliderParent.gameObject, false);
                Destroy(collider);
            }
            else
            {
                colliderParent = transform;
            }
            colliderParent.gameObject.layer = LayerDatabase.Instance.FingerListener;
        }
        // rb is always set by AddComponent above, so this throws only when the object has no
        // Collider.
        if (collider == null || rb == null)
            throw new Exception("FingerGesture needs a kinematic Rigidbody and a trigger Collider!");

        // Without an explicit highlight, this object is highlighted if it or a child renders
        // anything.
        if (highlightObject == null && GetComponentInChildren<Renderer>())
            highlightObject = gameObject;
    }

    void Update()
    {
        //make sure to reset the position
        if (finger && !finger.enabled)
            OnTriggerExit(null);

        if (canTrigger && finger && Time.time - lastTriggerTime > TRIGGER_COOLDOWN)
        {
            //check pressing
            Vector3 distance = startFingerPosition - transform.InverseTransformPoint(finger.transform.position);
            // For forward, LookRotation(Vector3.back) turns 180 degrees about y, so z becomes
            // current z minus start z and grows as the finger moves along local +z.
            float distanceInRightDirection = (Quaternion.LookRotation(directions[(int)direction]) * distance).z;
            float diff = distanceInRightDirection - lastDistance;
            lastDistance = distanceInRightDirection;
            forwardTotalDistance += diff;
            backTotalDistance += diff;
            if (diff > 0)
            {
                forwardOnlyDistance += diff;
            }
            else if (diff < 0)
            {
                backOnlyDistance += diff;
            }
            
            // With triggerDistance 0.03: push 0.02, then pull back 0.01 or more, and forwardTotal
            // is wiped, so a full 0.03 push is needed again; a smaller pull only lowers the total.
            if (backOnlyDistance <= -triggerDistance / 3)
            {
                //reset only when enough back distance (the third of front)
                forwardTotalDistance = 0;
                backOnlyDistance = 0;
            }
            else if (forwardOnlyDistance >= triggerDistance / 3)
            {
                // Likewise a forward move of a third clears the backward total used by two-way
                // mode.
                backTotalDistance = 0;
                forwardOnlyDistance = 0;
            }

            if (forwardTotalDistance >= triggerDistance)
            {
                if (SendMessage(true))
                {
                    // Only success disarms; a failed message leaves canTrigger set, so the next
                    // frame retries while forwardTotal is still past the threshold.
                    canTrigger = false;
                    lastTriggerTime = Time.time;
                }
            }
            else if (twoWayMode && backTotalDistance <= -triggerDistance)
            {
                if (SendMessage(false))
                {
                    canTrigger = false;
                    lastTriggerTime = Time.time;
                }
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // One finger at a time, and only colliders on the Finger layer.
        if (finger != null || other.gameObject.layer != LayerDatabase.Instance.Finger)
            return;

        canTrigger = true;
        finger = other;
        // The start point is in this object's local space, matching the per-frame measurement in
        // Update.
        startFingerPosition = transform.InverseTransformPoint(finger.transform.position);
        lastDistance = 0;
        forwardOnlyDistance = 0;
        forwardTotalDistance = 0;
        backOnlyDistance = 0;
        backTotalDistance = 0;

        if (highlightObject != null)
            //high chance this is a child so add the containing socket
            SelectableManager.AddSocket(highlightObject);
    }

    void OnTriggerExit(Collider other)
    {
        // Only the tracked finger leaving counts; Update passes null to end it when it is disabled.
        if (other != null && other != finger)
            return;

        // Clearing canTrigger stops measuring until the next finger enters.
        finger = null;
        canTrigger = false;
        
        if (highlightObject != null)
            SelectableManager.RemoveSocket(highlightObject);
    }

    //send message to the socket containing this gesture
    private bool SendMessage(bool forward)
    {
        // success starts true, so a send that nobody rejects counts as a trigger.
        var message = new FingerGestureMessage()
        {
            fingerGesture = this,
            actionType = actionType,
            forward = forward,
            stringValue = messageString,
            floatValue = messageFloat,
            success = true
        };

        //prepare the receiver
        messageIsAlive = true;

        // Reaches OnGestureMessage on this object and each ancestor; with no receiver nothing
        // fails, so the gesture still counts.
        SendMessageUpwards("OnGestureMessage", message, SendMessageOptions.DontRequireReceiver);
        return message.success;
    }

    //let the receiver check if the message came from this gesture
    public bool CheckMessage()
    {
        // The first caller gets true and each later caller false until the next send.
        bool alive = messageIsAlive;
        //kill the message so that others can't process it
        messageIsAlive = false;
        return alive;
    }
}

public class FingerGestureMessage
{
    public FingerGesture fingerGesture;
    public GestureActionType actionType;
    public bool forward;
    public string stringValue;
    public float floatValue;
    public bool success;

    //validate the message and prevent multiple usages
    public bool Validate(GestureActionType actionType)
    {
        // A wrong action type short-circuits before CheckMessage, so it does not use up the
        // message for the receiver that matches.
        return this.actionType == actionType && fingerGesture.CheckMessage();
    }

    //show that the target could not be changed
    public void Fail()
    {
        // SendMessage reads this back after the call and then leaves the gesture armed.
        success = false;
    }
}
