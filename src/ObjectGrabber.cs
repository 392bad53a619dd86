/*
 * Lets the local player pick up the selected object and carry it in front of the camera, steering
 * its Rigidbody toward a hand transform through velocities set every physics step. Update reads
 * input: the grab button grabs, releases or resets rotation, and other buttons throw, toggle a
 * networked flex freeze, or move the hand nearer or farther. Grab sets up the body with no
 * gravity, high fixed inertia and no-bounce materials, picks a hand distance that fits the object
 * in view, and informs sockets and the network; Release undoes those steps. FixedUpdate turns
 * rotation input into a camera-relative target rotation and releases the object if it lags too far
 * behind. The carried object and its body are static fields shared by all instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MelreRa.InputManager;
using Mirror;
using UnityEngine;
using UnityEngine.XR;

public class ObjectGrabber : MonoBehaviour
{
	/// <summary>
	/// Finds the scene's ObjectGrabber on first access and caches it; stays null while none exists.
	/// </summary>
	public static ObjectGrabber Instance
	{
		get
		{
			if (ObjectGrabber._instance == null)
			{
				ObjectGrabber._instance = UnityEngine.Object.FindObjectOfType<ObjectGrabber>();
			}
			return ObjectGrabber._instance;
		}
	}

	/// <summary>
	/// World distance of the hand along the camera's forward axis: local z times the camera's lossy
	/// z scale, so local z 0.5 under scale 2 reads as 1.0, and the setter divides back.
	/// </summary>
	private float HandDistance
	{
		get
		{
			return this.hand.transform.localPosition.z * this.playerCameraTransform.lossyScale.z;
		}
		set
		{
			Vector3 localPosition = this.hand.transform.localPosition;
			localPosition.z = value / this.playerCameraTransform.lossyScale.z;
			this.hand.transform.localPosition = localPosition;
		}
	}

	private void Start()
	{
		this.playerCameraTransform = PlayerVRSetup.PlayerCamera.transform;
		this.grabBounds = new ObjectGrabber.GrabBounds();
		this.longPressControl = new LongPressControl(this);
		ObjectGrabber.noBounceMaterial = Resources.Load<PhysicMaterial>("Physic Materials/No Bounce");
		// VR keeps carried objects farther from the eye: 0.16 versus 0.1, used as the minimum in
		// LimitHandDistance.
		if (PlayerVRSetup.VREnabled)
		{
			this.closestDistance = 0.16f;
			return;
		}
		this.closestDistance = 0.1f;
	}

	private void Update()
	{
		if (GameSystem.ControlledSystem == null)
		{
			// The 0.3 s timer only starts when there is something to act on. A press that ends
			// early (Canceled) grabs or releases. One that reaches Triggered grabs keeping the
			// current orientation, or resets rotation if already carrying.
			if (this.longPressControl.GetLongPress(Button.GrabObject, LongPressMode.Begin, 1f) && (carriedObject || SelectableManager.SelectedIsGrabbable))
			{
				this.longPressControl.GetLongPress(Button.GrabObject, LongPressMode.StartTimer, 0.3f);
			}
			if (this.longPressControl.GetLongPress(Button.GrabObject, LongPressMode.Canceled, 1f))
			{
				if (carriedObject)
				{
					this.Release();
				}
				else if (SelectableManager.SelectedIsGrabbable)
				{
					this.Grab(false, false, null);
				}
			}
			if (this.longPressControl.GetLongPress(Button.GrabObject, LongPressMode.Triggered, 1f))
			{
				if (carriedObject)
				{
					this.ResetRotation();
				}
				else if (SelectableManager.SelectedIsGrabbable)
				{
					this.Grab(true, false, null);
				}
			}
			if (carriedObject && InputManager.GetButtonDown(Button.ThrowObject))
			{
				// Adds 5 units/s along the camera's forward to the current velocity before
				// releasing; Release leaves linear velocity untouched, so the throw survives.
				carriedRigidbody.velocity += playerCameraTransform.rotation * Vector3.forward * 5f;
				Release();
			}
			// Holding the change-cable button for 0.5 s toggles the freeze of the flex transform
			// on whatever is held, either here or by hand grabber index 1.
			if (carriedObject || HandGrabber.HandGrabbers[1]?.GrabbedObject)
			{
				this.longPressControl.GetLongPress(Button.ChangeCable, LongPressMode.BeginAndStartTimer, 0.5f);
				if (this.longPressControl.GetLongPress(Button.ChangeCable, LongPressMode.Triggered, 1f))
				{
					Transform heldTransform = carriedObject?.transform;
					if (heldTransform == null)
					{
						heldTransform = HandGrabber.HandGrabbers[1]?.GrabbedObject?.transform;
					}
					FlexNetworkTransform flexNetworkTransform;
					if (FlexNetworkTransform.FindFlex(heldTransform, out flexNetworkTransform) && flexNetworkTransform.enabled)
					{
						flexNetworkTransform.CmdFreeze(!flexNetworkTransform.frozen);
					}
				}
			}
		}
		if (carriedObject)
		{
			float y = InputManager.GetAnalog(Analog.ApproximateObject).y;
			// Distance input is ignored while the mouse is outside the game window; each unit of
			// input moves the hand 0.75.
			if (y != 0f && Input.mousePosition.x >= 0f && Input.mousePosition.x <= Screen.width && Input.mousePosition.y >= 0f && Input.mousePosition.y <= Screen.height)
			{
				this.HandDistance += y * 0.75f;
			}
			// Recomputed every frame so LimitHandDistance clamps against the current front extent.
			this.UpdateBounds(false, false);
		}
	}

	public void Grab(bool keepRotation = false, bool forceDisableColliders = false, GameObject target = null)
	{
		// Calls within 0.2 s of the previous attempt are dropped. The time is recorded even when
		// the grab then fails.
		if (Time.unscaledTime < this.lastGrabTime + 0.2f)
		{
			return;
		}
		this.lastGrabTime = Time.unscaledTime;
		carriedObject = (target ?? SelectableManager.SelectedObject);
		if (carriedObject == null)
		{
			return;
		}
		FlexNetworkTransform flexNetworkTransform;
		// A frozen flex object can only be taken by a rotation-keeping grab, which unfreezes it; a
		// plain grab is refused and carriedObject is cleared again.
		if (FlexNetworkTransform.FindFlex(carriedObject.transform, out flexNetworkTransform) && flexNetworkTransform.enabled && flexNetworkTransform.frozen)
		{
			if (keepRotation)
			{
				flexNetworkTransform.CmdFreeze(false);
			}
			else
			{
				carriedObject = null;
				return;
			}
		}
		if (target)
		{
			SelectableManager.SelectedObject = target;
		}
		carriedRigidbody = carriedObject.GetComponent<Rigidbody>();
		SetupCarriedRigidbody(carriedRigidbody, true);
		faceCameraY = carriedObject.GetComponent<Selectable>().faceCameraY;
		// Looks from the object's centre of mass toward the camera; rotations are stored relative
		// to this frame.
		Quaternion towardCamera = Quaternion.LookRotation(playerCameraTransform.position - carriedRigidbody.worldCenterOfMass);
		if (keepRotation)
		{
			// Stores the current orientation relative to the look frame, so FixedUpdate's first
			// target matches it. Without faceCameraY only yaw and roll are removed, matching the
			// yaw-only reapplication in FixedUpdate.
			if (faceCameraY)
			{
				rotation = Quaternion.Inverse(towardCamera) * carriedRigidbody.rotation;
			}
			else
			{
				rotation = Quaternion.Euler(0f, -towardCamera.eulerAngles.y, -towardCamera.eulerAngles.z) * carriedRigidbody.rotation;
			}
			HandDistance = Vector3.Distance(carriedRigidbody.worldCenterOfMass, playerCameraTransform.position);
		}
		else
		{
			ResetRotation();
			UpdateBounds(true, false);
			float viewFill = 0.8f;
			// At distance d the view is 2·d·tan(fov/2) tall, so filling 80% needs d =
			// h·0.5/tan(fov/2)/0.8. With fov 60° that is about 1.08 per unit height; a 0.3 tall
			// object sits about 0.33 plus its front extent away. Width divided by aspect becomes
			// an equivalent height.
			float distancePerHeight = 0.5f / Mathf.Tan(Camera.main.fieldOfView * 0.5f * Mathf.Deg2Rad) / viewFill;
			Vector2 fitDistance;
			fitDistance.y = grabBounds.height * distancePerHeight;
			fitDistance.x = grabBounds.width / Camera.main.aspect * distancePerHeight;
			HandDistance = Mathf.Max(fitDistance.y, fitDistance.x) + grabBounds.front;
			// Never starts the hand farther away than the object already is.
			HandDistance = Mathf.Min(HandDistance, Vector3.Distance(carriedRigidbody.worldCenterOfMass, playerCameraTransform.position));
		}
		Socket.OnGrabbedMessage(carriedObject, (HandType)(-1));
		Bounds colliderBounds = Utils.GetColliderBounds(carriedRigidbody);
		float extent = colliderBounds.extents.magnitude;
		Vector3 handOffset = hand.position - carriedRigidbody.worldCenterOfMass;
		// Positive z means the hand lies on the camera's side of the object, so it will be pulled
		// toward the player. Small objects (extent under 0.2) pulled that way get nearby
		// collisions disabled within four times their extent.
		float z = (Quaternion.Inverse(towardCamera) * handOffset).z;
		if (forceDisableColliders || (!keepRotation && z > 0.1f && extent < 0.2f))
		{
			NetworkPlayer.DisableCloseCollision(carriedObject, colliderBounds.center, extent * 4f);
		}
		// The socket helpers are built one frame later by the coroutine.
		StartCoroutine(CreateSocketHelper());
		// On a client, the grab is reported to the network and the body made non-kinematic so
		// local physics drives it; Release makes it kinematic again. The host instead makes other
		// holders let go.
		if (NetworkPlayer.IsClientOnly)
		{
			NetworkPlayer.SetGrabData(0, hand.position, new Quaternion(0f, 0f, 0f, -999f), true);
			NetworkPlayer.Grab(0, carriedObject);
			NetworkPlayer.SetFlexGrabbed(carriedObject, true);
			carriedRigidbody.isKinematic = false;
			return;
		}
		NetworkPlayer.ForceOthersToRelease(carriedObject, false);
	}

	/// <summary>
	/// Grabbing turns gravity off and sets a large uniform inertia of 100 with identity tensor
	/// rotation. Releasing restores gravity unless the Selectable is zero-gravity, resets the
	/// inertia tensor and leaves constraints at None.
	/// </summary>
	public static void SetupCarriedRigidbody(Rigidbody carriedRigidbody, bool grabbing)
	{
		if (!carriedRigidbody)
		{
			return;
		}
		if (grabbing)
		{
			carriedRigidbody.useGravity = false;
			carriedRigidbody.inertiaTensor = Vector3.one * 100f;
			carriedRigidbody.inertiaTensorRotation = Quaternion.identity;
			carriedRigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
		}
		else
		{
			if (!carriedRigidbody.GetComponent<Selectable>().zeroGravity)
			{
				carriedRigidbody.useGravity = true;
			}
			carriedRigidbody.constraints = (RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezeRotationX);
			carriedRigidbody.ResetInertiaTensor();
			carriedRigidbody.constraints = RigidbodyConstraints.None;
			carriedRigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
		}
		ObjectGrabber.SetupBounciness(carriedRigidbody, grabbing);
	}

	private static void SetupBounciness(Rigidbody carriedRigidbody, bool grabbing)
	{
		if (grabbing)
		{
			// The backup holds only the most recent grab's colliders. The restore loop skips
			// colliders destroyed in the meantime.
			ObjectGrabber.physicMaterialsBackup.Clear();
			carriedRigidbody.GetComponentsInChildren<Collider>(ObjectGrabber.grabbedColliders);
			foreach (Collider collider in ObjectGrabber.grabbedColliders)
			{
				ObjectGrabber.physicMaterialsBackup.Add(collider, collider.sharedMaterial);
				collider.sharedMaterial = ObjectGrabber.noBounceMaterial;
			}
			return;
		}
		foreach (KeyValuePair<Collider, PhysicMaterial> keyValuePair in ObjectGrabber.physicMaterialsBackup)
		{
			if (keyValuePair.Key != null)
			{
				keyValuePair.Key.sharedMaterial = keyValuePair.Value;
			}
		}
	}

	/// <summary>
	/// For each male socket, adds a trigger sphere child centred on the collider bounds, covering
	/// the whole object plus 1 cm, on the socket's layer. Release destroys them.
	/// </summary>
	private IEnumerator CreateSocketHelper()
	{
		yield return null;
		if (carriedObject == null)
		{
			yield break;
		}
		Bounds colliderBounds = Utils.GetColliderBounds(carriedRigidbody);
		socketHelperList.Clear();
		Socket[] sockets = carriedObject.GetComponentsInChildren<Socket>();
		for (int i = 0; i < sockets.Length; i++)
		{
			if (!sockets[i].isFemale)
			{
				GameObject socketHelper = new GameObject("socket_helper");
				socketHelper.transform.SetParent(sockets[i].transform);
				socketHelper.transform.position = colliderBounds.center;
				socketHelper.transform.localScale = Vector3.one;
				socketHelper.layer = sockets[i].gameObject.layer;
				SphereCollider sphereCollider = socketHelper.AddComponent<SphereCollider>();
				sphereCollider.isTrigger = true;
				sphereCollider.radius = colliderBounds.extents.magnitude + 0.01f;
				this.socketHelperList.Add(socketHelper);
			}
		}
		yield break;
	}

	public void Release()
	{
		foreach (GameObject socketHelper in this.socketHelperList)
		{
			UnityEngine.Object.Destroy(socketHelper);
		}
		this.socketHelperList.Clear();
		// An object being trashed is trashed instead, skipping the physics restore and the socket
		// release message.
		if (carriedObject == TrashItemButton.TrashingObject)
		{
			TrashItemButton.Trash();
			carriedObject = null;
			return;
		}
		ObjectGrabber.SetupCarriedRigidbody(carriedRigidbody, false);
		// Spin at release is 75% of the per-step rotation change last measured in FixedUpdate.
		carriedRigidbody.angularVelocity = angularVelocity * 0.75f;
		NearCollisionsDisabler.Remove(carriedObject);
		Socket.OnReleasedMessage(carriedObject, (HandType)(-1));
		carriedObject = null;
		// carriedRigidbody keeps pointing at the released body, which the client uses here to
		// report velocities and return it to kinematic.
		if (NetworkPlayer.IsClientOnly)
		{
			NetworkPlayer.Release(0, carriedRigidbody.velocity, carriedRigidbody.angularVelocity);
			carriedRigidbody.isKinematic = true;
			NetworkPlayer.SetFlexGrabbed(carriedRigidbody.gameObject, false);
		}
	}

	private void ResetRotation()
	{
		// The Selectable's grabRotation, in Euler degrees, is inverted to give the default carried
		// orientation.
		this.rotation = Quaternion.Inverse(Quaternion.Euler(carriedObject.GetComponent<Selectable>().grabRotation));
	}

	/// <summary>
	/// The target becomes offset applied to the body's current rotation. It lasts until 0.15 s pass
	/// without another call.
	/// </summary>
	public static void SetRotationOverrideOffset(Quaternion offset)
	{
		Instance.rotationOverride = offset * carriedRigidbody.rotation;
		ObjectGrabber.lastRotationOverrideTime = Time.realtimeSinceStartup;
	}

	private void FixedUpdate()
	{
		if (carriedObject && carriedRigidbody)
		{
			Vector3 worldCenterOfMass = carriedRigidbody.worldCenterOfMass;
			// On a client the look frame uses the hand position rather than the body's centre of
			// mass.
			Quaternion towardCamera = Quaternion.LookRotation(playerCameraTransform.position - (NetworkPlayer.IsClientOnly ? this.hand.position : worldCenterOfMass));
			Quaternion previousRotation = this.rotation;
			Vector2 rotationInput = Vector2.zero;
			// Moves rotation into the look frame so input turns the object about view axes; undone
			// after the input is applied.
			this.rotation *= towardCamera;
			// Modifier B alone means roll only, with mouse x rolling about the view axis.
			bool rollOnly = InputManager.GetButton(Button.RotateObjectModifierB) && !InputManager.GetButton(Button.RotateObjectModifierA);
			if (rollOnly)
			{
				rotationInput.x += InputManager.GetAnalog(Analog.RotateObjectMouse).x;
			}
			else if (InputManager.GetButton(Button.RotateObjectModifierA) || PlayerVRSetup.VREnabled)
			{
				rotationInput += InputManager.GetAnalog(Analog.RotateObjectMouse);
			}
			if (!GameSystem.ControlledSystem)
			{
				if (rollOnly)
				{
					// Stick input scaled by deltaTime·60 matches its per-frame effect at 60 fps.
					// In roll mode the dominant axis wins: x rolls, y moves the hand 0.02 per
					// unit.
					Vector2 stickInput = InputManager.GetAnalog(Analog.RotateObjectController) * Time.deltaTime * 60f;
					if (Mathf.Abs(stickInput.x) > Mathf.Abs(stickInput.y))
					{
						rotationInput.x += stickInput.x;
					}
					else
					{
						this.HandDistance += stickInput.y * 0.02f;
					}
				}
				else if ((PlayerVRSetup.VREnabled && !Settings.SmoothRotation && !InputManager.GetButton(Button.UberModifier)) || (InputManager.GetButton(Button.RotateObjectModifierB) && InputManager.GetButton(Button.RotateObjectModifierA)))
				{
					rotationInput += InputManager.GetAnalog(Analog.RotateObjectController) * Time.deltaTime * 60f;
				}
			}
			if (rollOnly)
			{
				// Each unit of input is 10 degrees.
				this.rotation = Quaternion.Euler(0f, 0f, rotationInput.x * 10f) * this.rotation;
			}
			else
			{
				this.rotation = Quaternion.Euler(-rotationInput.y * 10f, -rotationInput.x * 10f, 0f) * this.rotation;
			}
			this.rotation *= Quaternion.Inverse(towardCamera);
			if (faceCameraY)
			{
				this.rotateTo = towardCamera * this.rotation;
			}
			else
			{
				this.rotateTo = Quaternion.Euler(0f, towardCamera.eulerAngles.y, 0f) * this.rotation;
			}
			// While an override is active its target wins, and this step's rotation input is
			// discarded by restoring previousRotation.
			if (rotationOverride != null)
			{
				this.rotateTo = rotationOverride.Value;
				this.rotation = previousRotation;
				if (Time.realtimeSinceStartup > ObjectGrabber.lastRotationOverrideTime + 0.15f)
				{
					rotationOverride = null;
				}
			}
			// Each step covers a Lerp fraction of fixedDeltaTime·10 toward rotateTo, 0.2 at a 0.02
			// s step.
			carriedRigidbody.angularVelocity = Utils.RotationDelta(carriedRigidbody.rotation, Quaternion.Lerp(carriedRigidbody.rotation, this.rotateTo, Time.fixedDeltaTime * 10f));
			this.angularVelocity = (carriedRigidbody.rotation * Quaternion.Inverse(this.lastRotation)).ToEulerAnglesLoop();
			this.lastRotation = carriedRigidbody.rotation;
			carriedRigidbody.MovePosition(carriedRigidbody.position + worldCenterOfMass - carriedRigidbody.worldCenterOfMass);
			this.LimitHandDistance();
			Vector3 gap = this.hand.position - carriedRigidbody.worldCenterOfMass;
			// Velocity closes 20% of the gap to the hand per step, or 15% on a client. The host
			// adds the player's velocity so the object keeps pace while walking.
			carriedRigidbody.velocity = gap / Time.fixedDeltaTime * (NetworkPlayer.IsClientOnly ? 0.15f : 0.2f);
			if (!NetworkPlayer.IsClientOnly)
			{
				carriedRigidbody.velocity += PlayerController.Rigidbody.velocity;
			}
			// Once the object has been over 1.3 behind the hand for more than 0.3 s, it is stopped
			// and released. Closing the gap resets the timer.
			if (gap.magnitude > 1.3f)
			{
				this.stuckTimer += Time.fixedDeltaTime;
				if (this.stuckTimer > 0.3f)
				{
					this.stuckTimer = 0f;
					carriedRigidbody.velocity = Vector3.zero;
					this.Release();
				}
			}
			else if (this.stuckTimer > 0f)
			{
				this.stuckTimer = 0f;
			}
			if (NetworkPlayer.IsClientOnly)
			{
				// The client sends the hand position and target rotation every physics step.
				NetworkPlayer.SetGrabData(0, this.hand.position, this.rotateTo, false);
			}
		}
	}

	/// <summary>
	/// Three clamps in order. First, the hand is pulled back to 0.1 past the item when more than
	/// 0.25 ahead, e.g. item at 0.5 and hand at 0.9 gives 0.6. Then a 1.62 maximum. Last, a minimum
	/// of closestDistance plus front extent, which wins over the maximum for deep objects.
	/// </summary>
	private void LimitHandDistance()
	{
		float itemDistance = Vector3.Distance(playerCameraTransform.position, carriedRigidbody.worldCenterOfMass);
		if (this.HandDistance - itemDistance > 0.25f)
		{
			this.HandDistance = itemDistance + 0.1f;
		}
		if (this.HandDistance > 1.62f)
		{
			this.HandDistance = 1.62f;
		}
		if (this.HandDistance < this.closestDistance + this.grabBounds.front)
		{
			this.HandDistance = this.closestDistance + this.grabBounds.front;
		}
	}

	/// <summary>
	/// Temporarily poses the object in camera space with its centre of mass at the origin, measures
	/// renderer bounds, then restores the transform. With no renderers grabBounds keeps its old
	/// values.
	/// </summary>
	private void UpdateBounds(bool previewRotation = false, bool debugMode = false)
	{
		if (carriedObject && carriedRigidbody)
		{
			carriedObject.GetComponentsInChildren<Renderer>(childRenderers);
			if (childRenderers.Count <= 0)
			{
				return;
			}
			Vector3 position = carriedObject.transform.position;
			Quaternion rotation = carriedObject.transform.rotation;
			Vector3 worldCenterOfMass = carriedRigidbody.worldCenterOfMass;
			if (debugMode)
			{
				carriedObject.transform.position = Vector3.zero;
				carriedObject.transform.rotation = Quaternion.identity;
				this.debugBounds = new Bounds(carriedRigidbody.worldCenterOfMass, Vector3.zero);
				foreach (Renderer renderer in this.childRenderers)
				{
					if (renderer is MeshRenderer || renderer is SkinnedMeshRenderer)
					{
						this.debugBounds.Encapsulate(renderer.bounds);
					}
				}
				carriedObject.transform.position = position;
				carriedObject.transform.rotation = rotation;
			}
			// Expresses the object's rotation relative to the camera so bounds axes line up with
			// the view.
			carriedObject.transform.rotation = Quaternion.Inverse(playerCameraTransform.rotation) * carriedObject.transform.rotation;
			if (previewRotation)
			{
				// Previews the rotation a new grab will use. The 180° yaw turns the
				// look-toward-camera frame into the camera's own facing.
				carriedObject.transform.rotation = Quaternion.Euler(0f, 180f, 0f) * this.rotation;
				if (!this.faceCameraY)
				{
					carriedObject.transform.rotation = Quaternion.Euler(-playerCameraTransform.rotation.ToEulerAnglesLoop().x, 0f, 0f) * carriedObject.transform.rotation;
				}
			}
			// Centres the centre of mass at the origin so the bounds are measured around it.
			carriedObject.transform.position -= carriedRigidbody.worldCenterOfMass;
			Bounds rendererBounds = Utils.GetRendererBounds(this.childRenderers);
			// Front is half the depth along the view axis; width and height are full sizes.
			this.grabBounds.front = rendererBounds.extents.z;
			this.grabBounds.width = rendererBounds.size.x;
			this.grabBounds.height = rendererBounds.size.y;
			this.grabBounds.distance = Vector3.Distance(worldCenterOfMass, playerCameraTransform.position) - this.grabBounds.front;
			if (debugMode)
			{
				// Two transparent cubes are created once: a green one showing the camera-aligned
				// bounds and a red one showing bounds in the object's own axes.
				if (debugCube1 == null)
				{
					debugCube1 = GameObject.CreatePrimitive(PrimitiveType.Cube).transform;
					debugCube2 = GameObject.CreatePrimitive(PrimitiveType.Cube).transform;
					debugCube1.name = "DebugCube1";
					debugCube2.name = "DebugCube2";
					debugCube1.GetComponent<Collider>().enabled = false;
					debugCube2.GetComponent<Collider>().enabled = false;
					Material material = debugCube1.GetComponent<Renderer>().material;
					Material material2 = debugCube2.GetComponent<Renderer>().material;
					material.SetOverrideTag("RenderType", "Transparent");
					material.SetInt("_SrcBlend", 1);
					material.SetInt("_DstBlend", 10);
					material.SetInt("_ZWrite", 0);
					material.DisableKeyword("_ALPHATEST_ON");
					material.DisableKeyword("_ALPHABLEND_ON");
					material.EnableKeyword("_ALPHAPREMULTIPLY_ON");
					material.renderQueue = 3000;
					material.EnableKeyword("_EMISSION");
					material.SetFloat("_Glossiness", 0f);
					material.color = new Color(0f, 1f, 0.392f, 0.098f);
					material.SetColor("_EmissionColor", new Color(0f, 0.23f, 0f));
					material2.CopyPropertiesFromMaterial(material);
					material2.color = new Color(1f, 0f, 0.392f, 0.098f);
					material2.SetColor("_EmissionColor", new Color(0.23f, 0f, 0f));
				}
				this.debugCube1.position = position - playerCameraTransform.rotation * (carriedObject.transform.position - rendererBounds.center);
				this.debugCube1.rotation = playerCameraTransform.rotation;
				this.debugCube1.localScale = rendererBounds.size;
				this.debugCube2.position = position + rotation * this.debugBounds.center;
				this.debugCube2.rotation = rotation;
				this.debugCube2.localScale = this.debugBounds.size;
			}
			// Restores the pose saved at the start; skipping it would leave the object moved to
			// the origin.
			carriedObject.transform.position = position;
			carriedObject.transform.rotation = rotation;
		}
	}

	private static ObjectGrabber _instance;
	[SerializeField]
	private Transform hand;
	/// <summary>
	/// Null when nothing is carried; the Update and FixedUpdate branches key off it.
	/// </summary>
	public static GameObject carriedObject;
	public static Rigidbody carriedRigidbody;
	private List<GameObject> socketHelperList = new List<GameObject>();
	private LongPressControl longPressControl;
	private Transform playerCameraTransform;
	/// <summary>
	/// Carried orientation relative to the look-toward-camera frame, or its yaw only without
	/// faceCameraY.
	/// </summary>
	private Quaternion rotation;
	private Quaternion rotateTo;
	/// <summary>
	/// Last per-step rotation change as Euler angles, reused as spin at release.
	/// </summary>
	private Vector3 angularVelocity;
	private Quaternion lastRotation;
	private Quaternion? rotationOverride;
	private bool faceCameraY;
	private float closestDistance;
	private float stuckTimer;
	private float lastGrabTime;
	private static List<Collider> grabbedColliders = new List<Collider>();
	private static Dictionary<Collider, PhysicMaterial> physicMaterialsBackup = new Dictionary<Collider, PhysicMaterial>();
	private static PhysicMaterial noBounceMaterial;
	private ObjectGrabber.GrabBounds grabBounds;
	private static float lastRotationOverrideTime = -1f;
	private Transform debugCube1;
	private Transform debugCube2;
	private Bounds debugBounds;
	private List<Renderer> childRenderers = new List<Renderer>();

	/// <summary>
	/// Camera-aligned size of the carried object's renderers around its centre of mass, filled by
	/// UpdateBounds.
	/// </summary>
	private class GrabBounds
	{
		public float distance;
		public float front;
		public float height;
		public float width;
	}
}
