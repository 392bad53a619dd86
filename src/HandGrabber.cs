using System;
using System.Collections.Generic;
using MelreRa.InputManager;
using UnityEngine;

/// <summary>
/// Grabbing with one VR hand. The grab points of HandGrabbables that enter the hand's trigger
/// volume are the candidates; the nearest one is hovered and the grab button takes it. A held
/// object follows the grip (moved as a kinematic body, or pushed by velocity in the
/// Settings.AltHandPhysics mode) and is thrown with the hand's recent motion on release. Grabbing
/// an object the other hand holds passes it over (off-handing).
/// </summary>
public class HandGrabber : MonoBehaviour
{
	/// <summary>
	/// [0] the left hand, [1] the right; an entry is null while that hand does not exist.
	/// </summary>
	public static HandGrabber[] HandGrabbers = new HandGrabber[2];

	/// <summary>
	/// How many physics steps of hand motion a throw averages.
	/// </summary>
	private const int VelocitySamples = 5;

	/// <summary>
	/// A grip that moves farther than this in one physics step was teleported, not swung.
	/// </summary>
	private const float TeleportDistance = 0.5f;

	[SerializeField]
	private HandType handType;

	[SerializeField]
	private Transform grip;

	[SerializeField]
	private GameObject meshContainer;

	private HandGrabbable grabbedObject;
	private Rigidbody grabbedBody;
	private Quaternion heldRotation;
	// The grabbed body's position in the grip's frame, used when it is held where it was taken.
	private Vector3 heldPosition;
	// A point of the body, in its local frame, held at the grip instead (snapping, inventory and
	// distant grabs). Being local, it stays the same point while the body's scale changes.
	private bool holdByPoint;
	private Vector3 holdLocalPoint;
	private bool offhanding;

	private readonly List<Collider> touching = new List<Collider>();
	private HandGrabbable hovered;
	private Collider hoveredPoint;

	private readonly Vector3[] linearSamples = new Vector3[VelocitySamples];
	private readonly Vector3[] angularSamples = new Vector3[VelocitySamples];
	private int sampleIndex;
	private bool hasLastGrip;
	private bool gripTeleported;
	private Vector3 lastGripPosition;
	private Quaternion lastGripRotation;

	private HandPointer handPointer;
	private LightgunController lightgunController;
	private bool meshShown = true;

	public HandType HandType => this.handType;

	/// <summary>
	/// The held object; null while the hand is empty.
	/// </summary>
	public HandGrabbable GrabbedObject => this.grabbedObject;

	public bool IsHoveringObject => this.hovered != null;

	/// <summary>
	/// True only while this hand lets go of an object because the other hand takes it.
	/// </summary>
	public bool IsOffhanding => this.offhanding;

	public HandGrabber OtherHandGrabber => HandGrabber.HandGrabbers[(this.handType == HandType.Left) ? 1 : 0];

	/// <summary>
	/// The hand model, hidden while the hand holds something.
	/// </summary>
	public GameObject MeshContainer => this.meshContainer;

	private Transform Grip => (this.grip != null) ? this.grip : base.transform;

	/// <summary>
	/// Whether either hand holds the object.
	/// </summary>
	public static bool IsGrabbed(GameObject obj)
	{
		if (obj == null)
		{
			return false;
		}
		foreach (HandGrabber handGrabber in HandGrabber.HandGrabbers)
		{
			if (handGrabber != null && handGrabber.grabbedObject != null && handGrabber.grabbedObject.gameObject == obj)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Moves an item spawned from the inventory so that the centre of what it draws lies where its
	/// pivot was put (the point it was taken from), rather than its pivot.
	/// </summary>
	public static void OffsetInventoryItem(GameObject item)
	{
		Bounds bounds = Utils.GetRendererBounds(item);
		if (bounds.size != Vector3.zero)
		{
			item.transform.position += item.transform.position - bounds.center;
		}
	}

	/// <summary>
	/// Puts an item taken from the inventory into the given hand (0 left, 1 right), held by its
	/// centre, and grows it from its preview size to its real size while it is held. assetOffset is
	/// the pivot's offset from the centre as the menu measured it at the item's unit size; it
	/// stands in for the centre when the item draws nothing.
	/// </summary>
	public static void InventoryGrab(int hand, GameObject item, Vector3 fromScale, Vector3 toScale, Vector3 assetOffset)
	{
		if (hand < 0 || hand >= HandGrabber.HandGrabbers.Length || item == null)
		{
			return;
		}
		HandGrabber handGrabber = HandGrabber.HandGrabbers[hand];
		HandGrabbable grabbable = item.GetComponent<HandGrabbable>();
		if (handGrabber == null || grabbable == null || grabbable.GrabPoints == null || grabbable.GrabPoints.Length == 0)
		{
			return;
		}
		// A preview under 90% of the real size grows in the hand, as the desktop grab does.
		if (fromScale != Vector3.zero && toScale.z != 0f && fromScale.z / toScale.z < 0.9f && item.GetComponent<InventoryGrabScaler>() == null)
		{
			item.transform.localScale = toScale;
			item.AddComponent<InventoryGrabScaler>().FromScale = fromScale;
		}
		Collider grabPoint = grabbable.GrabPoints[0];
		Rigidbody body = (grabPoint.attachedRigidbody != null) ? grabPoint.attachedRigidbody : item.GetComponent<Rigidbody>();
		Bounds bounds = Utils.GetRendererBounds(item);
		Vector3 scale = item.transform.lossyScale;
		Vector3 centre = (bounds.size != Vector3.zero) ? bounds.center : (item.transform.position - assetOffset * Mathf.Max(scale.x, scale.y, scale.z));
		if (handGrabber.grabbedObject != null)
		{
			handGrabber.Release(false);
		}
		handGrabber.Grab(grabbable, grabPoint, body.transform.InverseTransformPoint(centre));
	}

	/// <summary>
	/// Applies the Settings.AltHandPhysics mode to the objects held now: normally a held body is
	/// kinematic and ignores the hands; in the alternative mode it stays dynamic and keeps hitting
	/// them.
	/// </summary>
	public static void RefreshHandPhysicsMode()
	{
		foreach (HandGrabber handGrabber in HandGrabber.HandGrabbers)
		{
			if (handGrabber == null || handGrabber.grabbedObject == null || handGrabber.grabbedBody == null)
			{
				continue;
			}
			if (Settings.AltHandPhysics)
			{
				handGrabber.grabbedBody.isKinematic = false;
				// HandGrabbable leaves the hand collisions alone in this mode, so they are restored
				// here.
				foreach (Collider objectCollider in handGrabber.grabbedBody.GetComponentsInChildren<Collider>(true))
				{
					foreach (Collider handCollider in HandController.HandColliders)
					{
						Physics.IgnoreCollision(objectCollider, handCollider, false);
					}
				}
			}
			else
			{
				handGrabber.grabbedBody.isKinematic = true;
				handGrabber.grabbedObject.IgnoreHandCollision(true);
			}
		}
	}

	/// <summary>
	/// Forgets a grabbable that is going away (its trigger exits are never sent), so neither hand
	/// keeps hovering or grabbing it.
	/// </summary>
	public static void ClearGrabCandidate(HandGrabbable grabbable)
	{
		foreach (HandGrabber handGrabber in HandGrabber.HandGrabbers)
		{
			if (handGrabber == null)
			{
				continue;
			}
			handGrabber.touching.RemoveAll((Collider collider) => collider == null || (grabbable.GrabPoints != null && Array.IndexOf(grabbable.GrabPoints, collider) >= 0));
			if (handGrabber.hovered == grabbable)
			{
				handGrabber.EndHover();
			}
		}
	}

	/// <summary>
	/// Lets go of the grabbable if this hand holds it, as a release with a still hand.
	/// </summary>
	public void ForceGrabEnd(HandGrabbable grabbable)
	{
		if (grabbable != null && grabbable == this.grabbedObject)
		{
			this.Release(false, true);
		}
	}

	private void Awake()
	{
		HandGrabber.HandGrabbers[(int)this.handType] = this;
		this.handPointer = base.GetComponentInChildren<HandPointer>(true);
	}

	private void OnDisable()
	{
		if (this.grabbedObject != null)
		{
			this.Release(false, true);
		}
		this.EndHover();
		this.touching.Clear();
		this.hasLastGrip = false;
	}

	private void OnDestroy()
	{
		if (HandGrabber.HandGrabbers[(int)this.handType] == this)
		{
			HandGrabber.HandGrabbers[(int)this.handType] = null;
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		if (HandGrabber.GrabbableOf(other) != null && !this.touching.Contains(other))
		{
			this.touching.Add(other);
		}
	}

	private void OnTriggerExit(Collider other)
	{
		this.touching.Remove(other);
	}

	private void Update()
	{
		bool left = this.handType == HandType.Left;
		Button grabButton = left ? Button.GrabObjectLeft : Button.GrabObjectRight;
		if (this.grabbedObject == null)
		{
			this.UpdateHover();
			if (this.hovered != null)
			{
				if (InputManager.GetButtonDown(grabButton))
				{
					this.Grab(this.hovered, this.hoveredPoint, null);
				}
			}
			else if (InputManager.GetButtonDown(left ? Button.DistantGrabLeft : Button.DistantGrabRight))
			{
				this.DistantGrab();
			}
		}
		// The object is dropped once the grab button is up, but not while input focus is away (a
		// system overlay), when every button reads up.
		else if (PlayerVRSetup.HasInputFocus && !InputManager.GetButton(grabButton))
		{
			this.Release(false);
		}
		this.UpdateMesh();
	}

	private void FixedUpdate()
	{
		this.TrackGrip();
		if (this.grabbedObject == null)
		{
			return;
		}
		if (this.grabbedBody == null)
		{
			// The body went away without the grabbable: nothing is left to hold.
			this.grabbedObject = null;
			return;
		}
		Vector3 position;
		Quaternion rotation;
		this.GetTarget(out position, out rotation);
		if (this.gripTeleported)
		{
			// A teleported hand takes the object along in one jump, without sweeping it through
			// everything in between.
			this.grabbedObject.StartCoroutine(this.grabbedObject.StartTeleportModeCollision());
			this.grabbedBody.position = position;
			this.grabbedBody.rotation = rotation;
		}
		else if (this.grabbedBody.isKinematic)
		{
			this.grabbedBody.MovePosition(position);
			this.grabbedBody.MoveRotation(rotation);
		}
		else
		{
			// Alternative hand physics: the dynamic body is given the velocities that reach the
			// target in one step, so it still collides on the way.
			this.grabbedBody.velocity = (position - this.grabbedBody.position) / Time.fixedDeltaTime;
			this.grabbedBody.angularVelocity = HandGrabber.AngularVelocity(this.grabbedBody.rotation, rotation, Time.fixedDeltaTime);
		}
		if (NetworkPlayer.IsClientOnly)
		{
			NetworkPlayer.SetGrabData((int)this.handType, position, rotation, false);
		}
	}

	/// <summary>
	/// Takes the object by the given grab point. With a hold point (local to the body) that point
	/// is brought to the grip; otherwise the object is held where it is, unless the grabbable asks
	/// to snap to its snap offset (or to the grab point).
	/// </summary>
	private void Grab(HandGrabbable grabbable, Collider grabPoint, Vector3? holdPoint)
	{
		if (grabbable.IsGrabbed)
		{
			if (grabbable.GrabbedBy == this || !grabbable.AllowOffhandGrab)
			{
				return;
			}
			grabbable.GrabbedBy.Release(true);
		}
		this.EndHover();
		this.grabbedObject = grabbable;
		this.grabbedBody = (grabPoint.attachedRigidbody != null) ? grabPoint.attachedRigidbody : grabbable.GetComponent<Rigidbody>();
		Transform body = this.grabbedBody.transform;
		Quaternion gripRotation = this.Grip.rotation;
		this.heldRotation = Quaternion.Inverse(gripRotation) * this.grabbedBody.rotation;
		this.heldPosition = Quaternion.Inverse(gripRotation) * (this.grabbedBody.position - this.Grip.position);
		this.holdByPoint = false;
		Transform snapAnchor = (grabbable.SnapOffset != null) ? grabbable.SnapOffset : grabPoint.transform;
		if (holdPoint != null)
		{
			this.holdByPoint = true;
			this.holdLocalPoint = holdPoint.Value;
		}
		else if (grabbable.SnapPosition)
		{
			this.holdByPoint = true;
			this.holdLocalPoint = body.InverseTransformPoint(snapAnchor.position);
		}
		if (holdPoint == null && grabbable.SnapOrientation)
		{
			// The body turns so that the anchor's rotation matches the grip's.
			this.heldRotation = Quaternion.Inverse(Quaternion.Inverse(this.grabbedBody.rotation) * snapAnchor.rotation);
		}
		grabbable.GrabBegin(this, grabPoint);
		if (NetworkPlayer.IsClientOnly)
		{
			Vector3 position;
			Quaternion rotation;
			this.GetTarget(out position, out rotation);
			NetworkPlayer.SetGrabData((int)this.handType, position, rotation, true);
			NetworkPlayer.Grab((int)this.handType, grabbable.gameObject);
			NetworkPlayer.SetFlexGrabbed(grabbable.gameObject, true);
		}
		else
		{
			NetworkPlayer.ForceOthersToRelease(grabbable.gameObject, false);
		}
	}

	/// <summary>
	/// Pulls the object this hand's pointer has selected into the hand, held by its centre.
	/// </summary>
	private void DistantGrab()
	{
		if (this.handPointer == null || HandPointer.PointingHand != this.handPointer.gameObject || HandPointer.PointerSelected == null)
		{
			return;
		}
		HandGrabbable grabbable = HandPointer.PointerSelected.GetComponent<HandGrabbable>();
		if (grabbable == null || !HandGrabber.CanTake(grabbable, this) || grabbable.GrabPoints == null || grabbable.GrabPoints.Length == 0)
		{
			return;
		}
		Collider grabPoint = grabbable.GrabPoints[0];
		Rigidbody body = (grabPoint.attachedRigidbody != null) ? grabPoint.attachedRigidbody : grabbable.GetComponent<Rigidbody>();
		Bounds bounds = Utils.GetRendererBounds(grabbable.gameObject);
		Vector3 centre = (bounds.size != Vector3.zero) ? bounds.center : body.worldCenterOfMass;
		this.Grab(grabbable, grabPoint, body.transform.InverseTransformPoint(centre));
		if (this.grabbedObject == grabbable)
		{
			// It jumps to the hand in one step, so it must not sweep through what lies between.
			grabbable.StartCoroutine(grabbable.StartTeleportModeCollision());
		}
	}

	/// <summary>
	/// Lets go of the held object with the hand's averaged recent velocity (none when the object
	/// goes to the other hand or the release is forced).
	/// </summary>
	private void Release(bool toOtherHand, bool still = false)
	{
		HandGrabbable released = this.grabbedObject;
		Rigidbody body = this.grabbedBody;
		Vector3 linearVelocity = Vector3.zero;
		Vector3 angularVelocity = Vector3.zero;
		if (!toOtherHand && !still)
		{
			for (int i = 0; i < VelocitySamples; i++)
			{
				linearVelocity += this.linearSamples[i] / VelocitySamples;
				angularVelocity += this.angularSamples[i] / VelocitySamples;
			}
		}
		// Cleared first, so the release listeners already see the hand empty.
		this.grabbedObject = null;
		this.grabbedBody = null;
		this.offhanding = toOtherHand;
		try
		{
			released.GrabEnd(linearVelocity, angularVelocity);
		}
		finally
		{
			this.offhanding = false;
		}
		if (NetworkPlayer.IsClientOnly && body != null)
		{
			NetworkPlayer.Release((int)this.handType, linearVelocity, angularVelocity);
			NetworkPlayer.SetFlexGrabbed(body.gameObject, false);
		}
	}

	/// <summary>
	/// Hovers the grab point in reach, nearest by its centre, that this hand may take; a small part
	/// lying on a large one is the nearer by that measure.
	/// </summary>
	private void UpdateHover()
	{
		// Colliders that were destroyed, disabled or deactivated send no trigger exit.
		this.touching.RemoveAll((Collider collider) => collider == null || !collider.enabled || !collider.gameObject.activeInHierarchy);
		Vector3 gripPosition = this.Grip.position;
		HandGrabbable nearest = null;
		Collider nearestPoint = null;
		float nearestDistance = float.MaxValue;
		foreach (Collider collider in this.touching)
		{
			HandGrabbable grabbable = HandGrabber.GrabbableOf(collider);
			if (grabbable == null || !HandGrabber.CanTake(grabbable, this))
			{
				continue;
			}
			float distance = (collider.bounds.center - gripPosition).sqrMagnitude;
			if (distance < nearestDistance)
			{
				nearest = grabbable;
				nearestPoint = collider;
				nearestDistance = distance;
			}
		}
		if (nearest != this.hovered)
		{
			this.EndHover();
			if (nearest != null)
			{
				this.hovered = nearest;
				nearest.HoverBegin(this);
			}
		}
		this.hoveredPoint = nearestPoint;
	}

	private void EndHover()
	{
		HandGrabbable wasHovered = this.hovered;
		this.hovered = null;
		this.hoveredPoint = null;
		// A grabbable that is being destroyed still ends its hover here (it is not gone until its
		// OnDestroy has run), which takes its highlight away.
		if (wasHovered != null)
		{
			wasHovered.HoverEnd(this);
		}
	}

	/// <summary>
	/// Shows the hand model unless it holds something, input came from elsewhere lately or the
	/// light gun is out, as the hand is shown to the other players. Changed only when the rule
	/// changes, so code that hides the model for a moment is not undone.
	/// </summary>
	private void UpdateMesh()
	{
		if (this.meshContainer == null)
		{
			return;
		}
		if (this.lightgunController == null)
		{
			HandController handController = HandController.HandControllers[(int)this.handType];
			this.lightgunController = (handController != null) ? handController.GetComponentInChildren<LightgunController>(true) : null;
		}
		bool show = this.grabbedObject == null && !ActiveInputManager.ShouldHideHand && (this.lightgunController == null || this.lightgunController.LightgunMode == 0);
		if (show != this.meshShown)
		{
			this.meshShown = show;
			this.meshContainer.SetActive(show);
		}
	}

	/// <summary>
	/// Keeps the last physics steps of grip motion for throws, and notes a teleported grip.
	/// </summary>
	private void TrackGrip()
	{
		Vector3 position = this.Grip.position;
		Quaternion rotation = this.Grip.rotation;
		this.gripTeleported = false;
		if (this.hasLastGrip)
		{
			if ((position - this.lastGripPosition).magnitude > TeleportDistance)
			{
				// A teleport is no swing: the samples start again from rest.
				this.gripTeleported = true;
				Array.Clear(this.linearSamples, 0, VelocitySamples);
				Array.Clear(this.angularSamples, 0, VelocitySamples);
			}
			else
			{
				this.linearSamples[this.sampleIndex] = (position - this.lastGripPosition) / Time.fixedDeltaTime;
				this.angularSamples[this.sampleIndex] = HandGrabber.AngularVelocity(this.lastGripRotation, rotation, Time.fixedDeltaTime);
				this.sampleIndex = (this.sampleIndex + 1) % VelocitySamples;
			}
		}
		this.lastGripPosition = position;
		this.lastGripRotation = rotation;
		this.hasLastGrip = true;
	}

	/// <summary>
	/// Where the held body belongs now, from the grip's pose.
	/// </summary>
	private void GetTarget(out Vector3 position, out Quaternion rotation)
	{
		Transform grip = this.Grip;
		rotation = grip.rotation * this.heldRotation;
		if (this.holdByPoint)
		{
			// The point's offset follows the body's current scale (an inventory item grows).
			position = grip.position - rotation * Vector3.Scale(this.holdLocalPoint, this.grabbedBody.transform.lossyScale);
		}
		else
		{
			position = grip.position + grip.rotation * this.heldPosition;
		}
	}

	/// <summary>
	/// The enabled grabbable whose grab point the collider is, or null.
	/// </summary>
	private static HandGrabbable GrabbableOf(Collider collider)
	{
		if (collider == null || collider.attachedRigidbody == null)
		{
			return null;
		}
		HandGrabbable grabbable = collider.attachedRigidbody.GetComponent<HandGrabbable>();
		if (grabbable == null || !grabbable.enabled || grabbable.GrabPoints == null || Array.IndexOf(grabbable.GrabPoints, collider) < 0)
		{
			return null;
		}
		return grabbable;
	}

	/// <summary>
	/// A hand may take an object that may be grabbed and that no hand holds, or that the other
	/// hand holds and allows to be passed over.
	/// </summary>
	private static bool CanTake(HandGrabbable grabbable, HandGrabber handGrabber)
	{
		if (grabbable.Selectable != null && !grabbable.Selectable.CanGrab)
		{
			return false;
		}
		return !grabbable.IsGrabbed || (grabbable.GrabbedBy != handGrabber && grabbable.AllowOffhandGrab);
	}

	/// <summary>
	/// The angular velocity (radians per second) that turns from one rotation to the other in the
	/// given time, the short way round: Utils.RotationDelta (degrees) over the time.
	/// </summary>
	private static Vector3 AngularVelocity(Quaternion from, Quaternion to, float deltaTime)
	{
		if (deltaTime <= 0f)
		{
			return Vector3.zero;
		}
		return Utils.RotationDelta(from, to) * (Mathf.PI / 180f / deltaTime);
	}
}
