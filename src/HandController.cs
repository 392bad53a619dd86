using System.Collections.Generic;
using MelreRa.InputManager;
using UnityEngine;

/// <summary>
/// One VR hand of the local rig: which hand it is, the hand model's pose animator and the hand's
/// physical (non-trigger) colliders with their collision mode. The HandGrabber, HandPointer and
/// light gun of the hand sit below it.
/// </summary>
public class HandController : MonoBehaviour
{
	/// <summary>
	/// Indexed by HandType: [0] the left hand, [1] the right; null while that hand does not exist.
	/// </summary>
	public static HandController[] HandControllers = new HandController[2];

	private static readonly int GripParameter = Animator.StringToHash("Grip");
	private static readonly int PointParameter = Animator.StringToHash("Point");

	[SerializeField]
	private HandType handType;

	[SerializeField]
	private Animator animator;

	private Collider[] colliders = new Collider[0];

	/// <summary>
	/// The physical colliders of both hands, the ones a held object must not hit.
	/// </summary>
	public static IEnumerable<Collider> HandColliders
	{
		get
		{
			foreach (HandController handController in HandControllers)
			{
				if (handController == null)
				{
					continue;
				}
				foreach (Collider collider in handController.colliders)
				{
					// Skips colliders destroyed since Awake.
					if (collider != null)
					{
						yield return collider;
					}
				}
			}
		}
	}

	public HandType HandType => this.handType;

	public Animator Animator => this.animator;

	/// <summary>
	/// Whether the hand pushes the world: only while it is shown, holds nothing and is not over
	/// something it could grab, so reaching for an object never knocks it away and a released
	/// object is not shoved while the hand is still inside it.
	/// </summary>
	public bool IsColliding { get; private set; }

	private void Awake()
	{
		HandController.HandControllers[(int)this.handType] = this;
		if (this.animator == null)
		{
			this.animator = base.GetComponentInChildren<Animator>(true);
		}
		List<Collider> physical = new List<Collider>();
		foreach (Collider collider in base.GetComponentsInChildren<Collider>(true))
		{
			// Trigger colliders are the grab and pointer volumes, not part of the hand's body.
			if (!collider.isTrigger)
			{
				physical.Add(collider);
			}
		}
		this.colliders = physical.ToArray();
		this.SetColliding(false);
	}

	private void Update()
	{
		HandGrabber handGrabber = HandGrabber.HandGrabbers[(int)this.handType];
		bool colliding = handGrabber != null && handGrabber.GrabbedObject == null && !handGrabber.IsHoveringObject && !ActiveInputManager.ShouldHideHand;
		if (colliding != this.IsColliding)
		{
			this.SetColliding(colliding);
		}
		if (this.animator != null && this.animator.isActiveAndEnabled)
		{
			// The hand closes while the grab button is held or something is held, and points while
			// the pointer button is held.
			bool left = this.handType == HandType.Left;
			bool grip = InputManager.GetButton(left ? Button.GrabObjectLeft : Button.GrabObjectRight) || (handGrabber != null && handGrabber.GrabbedObject != null);
			bool point = InputManager.GetButton(left ? Button.HandPointerLeft : Button.HandPointerRight);
			this.animator.SetFloat(GripParameter, grip ? 1f : 0f);
			this.animator.SetFloat(PointParameter, point ? 1f : 0f);
		}
	}

	private void SetColliding(bool colliding)
	{
		this.IsColliding = colliding;
		foreach (Collider collider in this.colliders)
		{
			if (collider != null)
			{
				collider.enabled = colliding;
			}
		}
	}

	private void OnDestroy()
	{
		if (HandController.HandControllers[(int)this.handType] == this)
		{
			HandController.HandControllers[(int)this.handType] = null;
		}
	}
}
