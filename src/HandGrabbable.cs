/*
 * Makes a rigidbody object grabbable and hoverable by HandGrabber hands. GrabBegin records the
 * hand and the grabbed collider, turns gravity off, makes the body kinematic unless AltHandPhysics
 * is set, and stops collisions with the hands and with the other hand's held object. It then
 * notifies Socket, the OnGrabbed subscribers and SelectableManager. GrabEnd undoes this, with
 * kinematic and gravity restored only on the server, applies the release velocities and clears the
 * grab state. Awake must run before any grab, since it caches the rigidbody and fills grabPoints
 * when none are assigned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class HandGrabbable : MonoBehaviour
{
	public event EventHandler OnGrabbed;

	public event EventHandler OnReleased;

	[SerializeField]
	protected bool allowOffhandGrab = true;

	[SerializeField]
	protected bool snapPosition;

	[SerializeField]
	protected bool snapOrientation;

	[SerializeField]
	protected Transform snapOffset;

	[SerializeField]
	protected Collider[] grabPoints;

	/// <summary>
	/// Own non-trigger colliders set to ignore the hand colliders by IgnoreHandCollision(true);
	/// emptied when collisions are restored.
	/// </summary>
	protected List<Collider> ignoredColliders = new List<Collider>();

	/// <summary>
	/// Colliders of the other hand's held object that were ignored. One entry is added per own
	/// collider processed, so the same collider can appear several times.
	/// </summary>
	protected List<Collider> ignoredOtherHandObjectColliders = new List<Collider>();

	/// <summary>
	/// Hands currently hovering. HoverBegin rejects duplicates, so each hand appears at most once.
	/// </summary>
	protected List<HandGrabber> hoveredBy = new List<HandGrabber>();

	protected Selectable selectable;

	protected Rigidbody rigidBody;

	protected Collider grabbedCollider;

	protected HandGrabber grabbedBy;

    public bool AllowOffhandGrab => this.allowOffhandGrab;

    public bool IsGrabbed => this.grabbedBy != null;

    public bool IsHovered => this.hoveredBy.Count > 0;

    public bool SnapPosition => this.snapPosition;

    public bool SnapOrientation => this.snapOrientation;

    public Transform SnapOffset => this.snapOffset;

    public HandGrabber GrabbedBy => this.grabbedBy;

    /// <summary>
    /// Valid only while grabbed, because grabbedCollider is null otherwise and reading it would
    /// throw.
    /// </summary>
    public Transform GrabbedTransform => this.grabbedCollider.transform;

    public Rigidbody GrabbedRigidbody => this.grabbedCollider.attachedRigidbody;

    public Collider[] GrabPoints => this.grabPoints;

    public Selectable Selectable { set => this.selectable = value; get => this.selectable; }

    public virtual void GrabBegin(HandGrabber hand, Collider grabPoint)
    {
      // grabbedBy must be set before IgnoreHandCollision, which reads GrabbedBy.OtherHandGrabber.
      grabbedBy = hand;
      grabbedCollider = grabPoint;

      rigidBody.useGravity = false;
      rigidBody.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
      // Under AltHandPhysics the held body stays dynamic; otherwise it becomes kinematic.
      if (!Settings.AltHandPhysics)
      {
        rigidBody.isKinematic = true;
      }

      IgnoreHandCollision(true);
      Socket.OnGrabbedMessage(rigidBody.gameObject, GrabbedBy.HandType);
      EventHandler onGrabbed = this.OnGrabbed;
      if (onGrabbed != null)
      {
        onGrabbed(this, null);
      }
      // While the object is held, highlight objects of child FingerGestures are removed from
      // SelectableManager's sockets.
      foreach (FingerGesture fingerGesture in GetComponentsInChildren<FingerGesture>())
      {
        if (fingerGesture.highlightObject != null)
        {
          SelectableManager.RemoveSocket(fingerGesture.highlightObject);
        }
      }
    }

    public virtual void GrabEnd(Vector3 linearVelocity, Vector3 angularVelocity)
    {
      // Kinematic and gravity are restored only where the server is active, while collision mode
      // and velocities are set on every instance.
      if (NetworkServer.active == true)
      {
        if (!Settings.AltHandPhysics)
        {
          rigidBody.isKinematic = false;
        }
        // Reads the Selectable on the rigidbody's object rather than the cached selectable field.
        // When zeroGravity is set, gravity stays off after release.
        if (!rigidBody.GetComponent<Selectable>().zeroGravity)
        {
          rigidBody.useGravity = true;
        }
      }

      rigidBody.collisionDetectionMode = CollisionDetectionMode.Discrete;
      rigidBody.velocity = linearVelocity;
      rigidBody.angularVelocity = angularVelocity;
      IgnoreHandCollision(false);
      // An offhanding hand skips the release message and OnReleased, but the grab state below is
      // still cleared.
      if (!grabbedBy.IsOffhanding)
      {
        Socket.OnReleasedMessage(rigidBody.gameObject, GrabbedBy.HandType);
        EventHandler onReleased = this.OnReleased;
        if (onReleased != null)
        {
          onReleased(this, null);
        }
      }
      grabbedBy = null;
      grabbedCollider = null;
    }

    public virtual void HoverBegin(HandGrabber hand)
    {
      if (hoveredBy.Contains(hand))
      {
        return;
      }

      hoveredBy.Add(hand);

      if (gameObject.GetComponentInChildren<Renderer>() != null)
      {
        SelectableManager.AddHovered(gameObject);
      }
    }

    public virtual void HoverEnd(HandGrabber hand)
    {
      if (hoveredBy.Contains(hand))
      {
        hoveredBy.Remove(hand);
      }

      // This also runs when the hand was never in the list, so SelectableManager.RemoveHovered is
      // called whenever no hands remain.
      if (!IsHovered)
      {
        SelectableManager.RemoveHovered(gameObject);
      }
    }

    public void IgnoreHandCollision(bool ignore)
    {
      if (Settings.AltHandPhysics == true)
      {
        return;
      }
      if (ignore)
      {
        // Restores any earlier ignores and clears both lists first, so pairs from a previous grab
        // are not left ignored.
        IgnoreHandCollision(false);
        // The true argument includes colliders on inactive children.
        foreach (Collider objectCol in rigidBody.GetComponentsInChildren<Collider>(true))
        {
          if (!objectCol.isTrigger)
          {
            foreach (Collider handCol in HandController.HandColliders)
            {
              Physics.IgnoreCollision(objectCol, handCol);
            }
            // For example, with 2 solid colliders here and 3 on the other held object, 6 pairs are
            // ignored and 6 entries are added to ignoredOtherHandObjectColliders.
            if (GrabbedBy.OtherHandGrabber.GrabbedObject != null)
            {
              foreach (Collider otherObjectCol in GrabbedBy.OtherHandGrabber.GrabbedObject.GetComponentsInChildren<Collider>())
              {
                if (!otherObjectCol.isTrigger)
                {
                  Physics.IgnoreCollision(objectCol, otherObjectCol);
                  ignoredOtherHandObjectColliders.Add(otherObjectCol);
                }
              }
            }
            ignoredColliders.Add(objectCol);
          }
        }
      }
      else
      {
        foreach (Collider ignoredColl in ignoredColliders)
        {
          // Colliders destroyed since the ignore compare equal to null and are skipped.
          if (ignoredColl != null)
          {
            foreach (Collider handCol in HandController.HandColliders)
            {
              Physics.IgnoreCollision(ignoredColl, handCol, false);
            }
            foreach (Collider otherObjectCol in ignoredOtherHandObjectColliders)
            {
              if (otherObjectCol != null)
              {
                Physics.IgnoreCollision(ignoredColl, otherObjectCol, false);
              }
            }
          }
        }
        ignoredColliders.Clear();
        ignoredOtherHandObjectColliders.Clear();
      }
    }

    /// <summary>
    /// Static, so one list is shared by all instances and refilled in each Awake.
    /// </summary>
    protected static List<Collider> colliders = new List<Collider>();

    private void Awake()
    {
      rigidBody = GetComponent<Rigidbody>();

      // With no assigned grab points, the first child collider whose attached rigidbody has
      // neither a FingerGesture nor a Socket is used.
      if (grabPoints == null || grabPoints.Length == 0)
      {
        Collider validCollider = null;
        GetComponentsInChildren(colliders);
        foreach (Collider col in colliders)
        {
          if (col.attachedRigidbody.GetComponent<FingerGesture>() == null && col.attachedRigidbody.GetComponent<Socket>() == null)
          {
            validCollider = col;
            break;
          }
        }
        if (validCollider == null)
        {
          throw new ArgumentException("Grabbables cannot have zero grab points and no collider -- please add a grab point or collider.");
        }
        grabPoints = new Collider[] { validCollider };
      }
    }

    protected virtual void Start()
    {
      // Lifts the angular velocity cap so the spin set in GrabEnd is not clamped.
      rigidBody.maxAngularVelocity = float.MaxValue;
    }

    public IEnumerator StartTeleportModeCollision()
    {
      // The mode is saved so it can be restored after three end-of-frame waits. This only runs as
      // a coroutine.
      CollisionDetectionMode originalMode = rigidBody.collisionDetectionMode;
      rigidBody.collisionDetectionMode = CollisionDetectionMode.Discrete;
      // Wait for several frames to give you time to be out of everything's collider
      for (var i = 0; i < 3; i++)
      {
        yield return new WaitForEndOfFrame();
      }
      rigidBody.collisionDetectionMode = originalMode;
    }

    private void OnDestroy()
    {
      if (grabbedBy != null)
      {
        // Makes the holding hand release this object before it goes away.
        grabbedBy.ForceGrabEnd(this);
      }

      // The grab candidate is cleared only when VR is enabled.
      if (PlayerVRSetup.VREnabled)
      {
        HandGrabber.ClearGrabCandidate(this);
      }
    }
}
