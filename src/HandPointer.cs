/*
 * Drives one hand's two rays each frame: a short UI ray that shows a line and cursor when it hits
 * the single UI layer, and a longer pointer ray, shown while the pointer button is held, that
 * selects the rigidbody it hits through SelectableManager. Both hands register in a shared static
 * array in Awake and find each other in Start. Static fields record which hand last claimed the UI
 * ray, which last started pointing and what was selected. When the UI ray hits, the pointer line
 * is switched off.
 */
using System;
using MelreRa.InputManager;
using UnityEngine;

public class HandPointer : MonoBehaviour
{
	public bool IsPointing
	{
		get
		{
			return this.raycasting || this.pointerTrigger;
		}
	}

	public static bool LeftIsPointing
	{
		get
		{
			return HandPointer.handPointers[0] != null && HandPointer.handPointers[0].IsPointing;
		}
	}

	public static bool RightIsPointing
	{
		get
		{
			return HandPointer.handPointers[1] != null && HandPointer.handPointers[1].IsPointing;
		}
	}

	private void Awake()
	{
		this.handType = base.GetComponentInParent<HandController>().HandType;
		// The slot index is the HandType value, the same index LeftIsPointing and RightIsPointing
		// read.
		HandPointer.handPointers[(int)this.handType] = this;
		this.handGrabber = base.GetComponentInParent<HandGrabber>();
		this.lineRendererUI.enabled = false;
		this.cursor.enabled = false;
		// The right hand is the default owner of both static roles until the left hand claims one.
		if (this.handType == HandType.Right)
		{
			HandPointer.LastTriggeredHand = this;
			HandPointer.LastPointingHand = this;
		}
	}

	private void Start()
	{
		// This runs in Start rather than Awake so the other hand has already registered itself.
		this.otherHandPointer = HandPointer.handPointers[(this.handType != HandType.Left) ? 0 : 1];
	}

	private void Update()
	{
		bool uiHit = false;
		if (ActiveInputManager.IsHandActive)
		{
			if (this.handGrabber.GrabbedObject == null && !this.handGrabber.IsHoveringObject)
			{
				// The hit counts only if the collider's layer equals raycastMask, so other
				// geometry within collisionMask blocks the ray without showing a cursor.
				uiHit = (Physics.Raycast(this.lineRendererUI.transform.position, this.lineRendererUI.transform.TransformDirection(Vector3.forward), out this.hitInfo, 10f, this.collisionMask) && this.hitInfo.collider.gameObject.layer == this.raycastMask);
			}
		}
		if (uiHit)
		{
			// Dividing by lossyScale.z turns the world distance into local units; for example, a
			// distance of 2 at a scale of 0.5 gives 4, so the line's z scale becomes 3.975 and it
			// stops just short of the surface.
			float uiLineLength = this.hitInfo.distance / base.transform.lossyScale.z;
			this.lineRendererUI.transform.localScale = new Vector3(1f, 1f, uiLineLength - 0.025f);
			this.cursor.transform.localPosition = new Vector3(0f, 0f, uiLineLength + this.lineRendererUI.transform.localPosition.z);
			if (this.raycasting != uiHit || this.GetMenuOKDown() || this.GetGrabObjectDown())
			{
				// The other hand keeps the UI role while it is also aiming at the UI and holding
				// menu OK.
				if (!this.otherHandPointer.raycasting || !this.otherHandPointer.GetMenuOK())
				{
					HandPointer.LastTriggeredHand = this;
					if (!this.lineRendererUI.enabled)
					{
						this.lineRendererUI.enabled = true;
					}
				}
			}
			// A hand that does not own the UI role hides its line but still shows its cursor.
			if (HandPointer.LastTriggeredHand != this && this.lineRendererUI.enabled)
			{
				this.lineRendererUI.enabled = false;
			}
			if (!this.cursor.enabled)
			{
				this.cursor.enabled = true;
			}
			this.raycasting = uiHit;
		}
		else if (this.raycasting != uiHit && (!this.GetMenuOK() || this.GetGrabObject()))
		{
			// The UI role passes to the other hand if it is still aiming at the UI.
			if (this.otherHandPointer.raycasting)
			{
				HandPointer.LastTriggeredHand = this.otherHandPointer;
				if (!this.otherHandPointer.lineRendererUI.enabled)
				{
					this.otherHandPointer.lineRendererUI.enabled = true;
				}
			}
			if (this.lineRendererUI.enabled)
			{
				this.lineRendererUI.enabled = false;
			}
			if (this.cursor.enabled)
			{
				this.cursor.enabled = false;
			}
			this.raycasting = uiHit;
		}
		if (this.GetGrabObject())
		{
			this.grabPressedTime += Time.deltaTime;
		}
		else
		{
			this.grabPressedTime = 0f;
		}
		// Holding grab for 0.03 s or longer blocks the pointer, so a grab press is not taken as
		// pointing.
		bool pointerOn = this.GetPointerModifier() && this.grabPressedTime < 0.03f && this.handGrabber.GrabbedObject == null && !this.handGrabber.IsHoveringObject && GameSystem.ControlledSystem == null;
		if (pointerOn)
		{
			this.pointerPressedTime += Time.deltaTime;
		}
		else
		{
			this.pointerPressedTime = 0f;
		}
		// The pointer must be held for 0.08 s before it turns on.
		if (this.pointerPressedTime < 0.08f)
		{
			pointerOn = false;
		}
		if (this.pointerTrigger != pointerOn)
		{
			// While the other hand holds its pointer button, this hand cannot turn its pointer on,
			// and an active pointer turns off.
			if (this.otherHandPointer.GetPointerModifier())
			{
				pointerOn = false;
			}
			if (this.pointerTrigger != pointerOn)
			{
				if (!pointerOn && HandPointer.PointerSelected != null)
				{
					HandPointer.PointerSelected = null;
					SelectableManager.SelectedObject = null;
				}
				if (pointerOn)
				{
					HandPointer.LastPointingHand = this;
				}
				this.pointerTrigger = pointerOn;
			}
		}
		if (this.pointerTrigger && this.handGrabber.GrabbedObject == null && !this.handGrabber.IsHoveringObject && Physics.Raycast(this.lineRenderer.transform.position, this.lineRenderer.transform.TransformDirection(Vector3.forward), out this.hitInfo, 20f, this.collisionMask))
		{
			float pointerLength = this.hitInfo.distance / base.transform.lossyScale.z;
			this.lineRenderer.transform.localScale = new Vector3(1f, 1f, pointerLength - 0.025f);
			// A UI hit turns the pointer off, so the UI ray takes priority.
			this.pointerTrigger = !this.raycasting;
			GameObject pointedObject = null;
			// Only colliders with an attached rigidbody are selectable; anything else clears the
			// selection.
			if (this.hitInfo.collider.attachedRigidbody != null && !this.raycasting)
			{
				pointedObject = this.hitInfo.collider.attachedRigidbody.gameObject;
			}
			if (SelectableManager.SelectedObject != pointedObject)
			{
				HandPointer.PointerSelected = pointedObject;
				SelectableManager.SelectedObject = pointedObject;
			}
		}
		if (this.lineRenderer.enabled != this.pointerTrigger)
		{
			this.lineRenderer.enabled = this.pointerTrigger;
			if (this.pointerTrigger)
			{
				HandPointer.PointingHand = base.gameObject;
				return;
			}
			// Only this hand's own claim is cleared, so a PointingHand set by the other hand is
			// kept.
			if (HandPointer.PointingHand == base.gameObject)
			{
				HandPointer.PointingHand = null;
			}
		}
	}

	public bool GetPointerModifier()
	{
		if (this.handType == HandType.Left)
		{
			return InputManager.GetButton(Button.HandPointerLeft);
		}
		return InputManager.GetButton(Button.HandPointerRight);
	}

	public bool GetMenuOKDown()
	{
		if (this.handType == HandType.Left)
		{
			return InputManager.GetButtonDown(Button.MenuOKLeft);
		}
		return InputManager.GetButtonDown(Button.MenuOKRight);
	}

	public bool GetMenuOK()
	{
		if (this.handType == HandType.Left)
		{
			return InputManager.GetButton(Button.MenuOKLeft);
		}
		return InputManager.GetButton(Button.MenuOKRight);
	}

	public bool GetMenuOKUp()
	{
		if (this.handType == HandType.Left)
		{
			return InputManager.GetButtonUp(Button.MenuOKLeft);
		}
		return InputManager.GetButtonUp(Button.MenuOKRight);
	}

	public bool GetGrabObjectDown()
	{
		if (this.handType == HandType.Left)
		{
			return InputManager.GetButtonDown(Button.GrabObjectLeft);
		}
		return InputManager.GetButtonDown(Button.GrabObjectRight);
	}

	public bool GetGrabObject()
	{
		if (this.handType == HandType.Left)
		{
			return InputManager.GetButton(Button.GrabObjectLeft);
		}
		return InputManager.GetButton(Button.GrabObjectRight);
	}

	public static bool GetPointingHandGrabDown()
	{
		// This is true only when the hand owning the UI role is aiming at the UI and its grab
		// button went down this frame.
		return HandPointer.LastTriggeredHand != null && HandPointer.LastTriggeredHand.raycasting && HandPointer.LastTriggeredHand.GetGrabObjectDown();
	}

	public static HandPointer[] handPointers = new HandPointer[2];

	public static HandPointer LastTriggeredHand;

	public static HandPointer LastPointingHand;

	public static GameObject PointerSelected;

	public static GameObject PointingHand;

	public LineRenderer lineRenderer;

	public LineRenderer lineRendererUI;

	[SerializeField]
	private LineRenderer cursor;

	[SerializeField]
	[SingleLayer]
	private int raycastMask;

	[SerializeField]
	private LayerMask collisionMask;

	[NonSerialized]
	public HandType handType;

	[NonSerialized]
	public bool raycasting;

	[NonSerialized]
	public HandGrabber handGrabber;

	private RaycastHit hitInfo;

	private HandPointer otherHandPointer;

	private bool pointerTrigger;

	private float pointerPressedTime;

	private float grabPressedTime;
}
