/*
 * Drives one light gun, held either in a VR hand (when handController is set) or as a desktop gun
 * aimed from this transform, and turns its trigger and buttons into text commands sent to an
 * emulator through the attached target's retroarch object. Each Update reads the trigger and
 * buttons from the active VR SDK (Oculus, SteamVR touch or OpenVR) or from XInput, keyboard and
 * mouse. It then raycasts from the gun's aim transform against light gun targets and converts the
 * hit texture coordinate into a screen UV for shot and aim commands. Static fields are shared by
 * every instance: which hand fired last, rapid fire mode and a pending two-step cheat input.
 * virtualButtons maps grip and pointing-up/down gestures to emulator buttons; it is filled by
 * RefreshVirtualButtons, which Start calls in VR and Update calls when a newly controlled system
 * has light gun input. FixedUpdate and Spin drive a hinge-jointed rigidbody that lets the held gun
 * twirl around its pivot.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

public class LightgunController : MonoBehaviour
{
	/// <summary>
	/// Gesture sources for virtual buttons. Their integer values 0, 1 and 2 are used directly as
	/// indices into virtualButtons and are compared against the loop index in Update, so the order
	/// must stay as it is.
	/// </summary>
	private enum ActionTrigger
	{
		Grip,
		PointUp,
		PointDown,
	}
	/// <summary>
	/// Values are the numbers written into "BINPUT DOWN n" and "BINPUT UP n" commands; Null (-1)
	/// means no button. Values above 90 are handled here and never sent, because Update only sends
	/// buttons between Null and 90.
	/// </summary>
	private enum Button
	{
		Null = -1,

		AuxA = 2,
		AuxB = 1,
		AuxC = 3,

		Select = 7,
		Start = 6,

		DpadUp = 14,
		DpadDown = 13,
		DpadLeft = 12,
		DpadRight = 11,

		// Non-standard buttons
		Spin = 91,
		Reload = 92,
	}
	/// <summary>
	/// One gesture's button mapping and its state for the current frame. isDown and isUp are true
	/// only in the frame where isPressed changes; invert flips the raw gesture before edges are
	/// computed.
	/// </summary>
	private class VirtualButton
	{
		public ActionTrigger trigger;
		public Button button;
		public bool invert;

		public bool isDown;
		public bool isUp;
		public bool isPressed;
	}

	/// <summary>
	/// An off-screen coordinate. It is sent as a shot position to reload, and it is also the
	/// starting uv each frame, so a uv still equal to it means the ray found no usable screen hit
	/// and aim updates are skipped.
	/// </summary>
	private static Vector2 RELOAD_UV = new Vector2(-2f, -2f);
	/// <summary>
	/// Point about which the target screen's UVScale is applied, so scaling grows or shrinks the
	/// image around the screen centre.
	/// </summary>
	private static Vector2 SCALE_CENTER = new Vector2(0.5f, 0.5f);
	/// <summary>
	/// Buttons that the thumbstick produces in one grip state but not the other (Select/Start
	/// without grip, d-pad with grip). Pressing one sets shouldReleaseGripModifiers, so a later
	/// grip change can release a button whose release would otherwise be read as a different
	/// button.
	/// </summary>
	private static List<Button> gripModifierButtons = new List<Button>()
	{
		Button.Select,
		Button.Start,
		Button.DpadLeft,
		Button.DpadRight,
		Button.DpadUp,
		Button.DpadDown,
	};

	/// <summary>
	/// Realtime timestamp set outside this class. While it is under 3 s old and the main menu is
	/// visible, hand guns are shown even without light gun input; -1 means inactive.
	/// </summary>
	public static float ForceShowHandsTime = -1f;
	/// <summary>
	/// Shared by both hands; -1 cast to HandType means no gun has fired yet. Only the instance
	/// whose handType matches it raycasts and sends shots and aim.
	/// </summary>
	public static HandType LastActiveGun = (HandType)(-1);

	[SerializeField] private HandController handController;
	[SerializeField] private Transform[] handMeshes;
	[SerializeField] private Transform crosshair;
	[SerializeField] private Transform sightGrip;
	[SerializeField] private Transform grip;
	[SerializeField] private Transform spinPivot;
	[SerializeField] private HingeJoint spinHinge;
	[SerializeField] private Rigidbody spinFixedJoint;

	private Lightgun lightgun;
	private Transform aim;

	/// <summary>
	/// Model index passed to Lightgun.Load. lastLightgunId starts at -999 so the first SetupGun
	/// call always loads a model.
	/// </summary>
	private int lightgunId = 0;
	private int lastLightgunId = -999;

	private HandType handType;
	private bool IsLeftHand
	{
		get
		{
			return this.handType == HandType.Left;
		}
	}

	private LightgunTarget attachedTarget;
	private bool lastTriggerPressed;
	private bool isReloading;
	private float lastAimTime;

	/// <summary>
	/// Indexed by ActionTrigger; entries stay null until RefreshVirtualButtons runs.
	/// </summary>
	private VirtualButton[] virtualButtons = new VirtualButton[3];
	/// <summary>
	/// Remaining recoil yaw in degrees, decayed at 100 per second in Update; -1 means no recoil is
	/// playing.
	/// </summary>
	private float recoilRotation = -1f;

	/// <summary>
	/// Compared against GameSystem.ControlledSystem each Update to detect a change of controlled
	/// system.
	/// </summary>
	private GameSystem lastControlledSystem;
	/// <summary>
	/// Target and hit transform of the latest shot. Attaching and aim updates happen only while the
	/// ray keeps hitting this same transform.
	/// </summary>
	private LightgunTarget lastShotTarget;
	private Transform lastShotTransform;

	private Rigidbody spinHingeRigidbody;
	private Rigidbody spinConnectedBody;
	/// <summary>
	/// lastSpinTime is when the current spin started; spinDirection is the local x angular velocity
	/// (clamped to ±100) applied as torque while spinning.
	/// </summary>
	private float lastSpinTime;
	private float spinDirection;
	private Transform recoilPivot;
	/// <summary>
	/// Set when a grip-dependent button was pressed; cleared once the grip changes and the matching
	/// BINPUT UP commands are sent.
	/// </summary>
	private bool shouldReleaseGripModifiers;

	/// <summary>
	/// 0 when idle, 1 when a d-pad-up press must be sent, -1 when its release must be sent; each
	/// step happens in one Update of an instance attached to a running fceumm core.
	/// </summary>
	private static int cheatTrigger = 0;
	/// <summary>
	/// Rapid fire state is static so both hands share one mode and one timing cycle.
	/// lastUpdateRapidFireToggleFrame makes the toggle hold timer advance once per frame even
	/// though every instance runs Update.
	/// </summary>
	private static bool rapidFireMode = false;
	private static bool rapidFireTriggerWasDown = false;
	private static float lastRapidFireTriggerTime = -1f;
	private static float rapidFireTogglePressedTime = -1f;
	private static int lastUpdateRapidFireToggleFrame = -1;

	/// <summary>
	/// True when hands are the active input; in one-handed mode, also requires this hand to be
	/// LastActiveGun, so the other hand's gun is hidden and its virtual buttons are cleared.
	/// </summary>
	private bool IsHandActive
	{
		get
		{
			return ActiveInputManager.IsHandActive && (!Settings.GunOneHanded || LastActiveGun == this.handType);
		}
	}

	public Transform LightgunGrip
	{
		get
		{
			return this.lightgun?.grip;
		}
	}
	/// <summary>
	/// Returns 0 while no gun is loaded or the gun object is inactive, otherwise the loaded model
	/// id.
	/// </summary>
	public int LightgunMode
	{
		get
		{
			if (!(lightgun?.gameObject.activeSelf ?? false))
				return 0;

			return this.lightgunId;
		}
	}
	/// <summary>
	/// With a hand controller, caches both spin rigidbodies and removes the angular velocity cap so
	/// spin torque is not limited; the parent transform becomes the recoil pivot. Without one, the
	/// spin objects are destroyed because FixedUpdate and Spin only use them for hands.
	/// </summary>
	private void Awake()
	{
		if (this.handController)
		{
			this.handType = this.handController.HandType;
			this.spinHingeRigidbody = this.spinHinge.GetComponent<Rigidbody>();
			this.spinHingeRigidbody.maxAngularVelocity = float.PositiveInfinity;
			this.spinConnectedBody = this.spinFixedJoint.GetComponent<Rigidbody>();
			recoilPivot = this.transform.parent;
		}
		else
		{
			Destroy(this.spinHinge.gameObject);
			Destroy(this.spinFixedJoint.gameObject);
		}

		if (this.crosshair)
		{
			// Unparented so LateUpdate can place the crosshair in world space at the hit point.
			this.crosshair.SetParent(null);
		}

		// Barrel direction used for raycasts and pointing gestures until SetupGun replaces it with
		// the loaded gun's aim.
		this.aim = this.transform;
	}
	/// <summary>
	/// Coroutine that waits 0.2 s before moving the spin hinge and fixed joint under the hand
	/// controller's parent, keeping their world pose. The existing comment explains why the button
	/// refresh is delayed.
	/// </summary>
	private IEnumerator Start()
	{
		if (PlayerVRSetup.VREnabled && this.handController)
		{
			yield return new WaitForSeconds(0.2f);

			Transform handParent = this.handController.transform.parent;
			this.spinHinge.transform.SetParent(handParent, true);
			this.spinFixedJoint.transform.SetParent(handParent, true);

			this.spinHinge.GetComponent<Collider>().isTrigger = false;
			// Defer calling these methods until after movement controller's RefreshSettings has been called
			// Otherwise Settings.GunGripAction will not be read correctly
			this.RefreshVirtualButtons();
		}
	}
	/// <summary>
	/// The spin objects are moved under the hand's parent in Start, so their active state is
	/// toggled here along with this component's.
	/// </summary>
	private void OnEnable()
	{
		if (PlayerVRSetup.VREnabled && this.handController)
		{
			this.spinHinge.gameObject.SetActive(true);
			this.spinFixedJoint.gameObject.SetActive(true);
		}
	}
	private void OnDisable()
	{
		if (PlayerVRSetup.VREnabled && this.handController)
		{
			this.spinHinge.gameObject.SetActive(false);
			this.spinFixedJoint.gameObject.SetActive(false);
			// Clears any recoil still in progress so the hand is not left rotated while disabled.
			recoilPivot.localRotation = Quaternion.identity;
		}
	}

	/// <summary>
	/// Per-frame input handling: attach to a newly controlled system, read the trigger and
	/// gestures, apply rapid fire, raycast and send shot or aim, then send button, reload and cheat
	/// commands. Without light gun input, hand instances only handle the forced show of guns from
	/// the menu.
	/// </summary>
	private void Update()
	{
		if (this.lastControlledSystem != GameSystem.ControlledSystem)
		{
			// Attaches when nothing was controlled before or in one-handed mode.
			// lastTriggerPressed is set to true so a trigger already held during the switch is not
			// counted as a new shot.
			if (this.lastControlledSystem == null || Settings.GunOneHanded)
			{
				if (GameSystem.ControlledHasLightgunInput)
				{
					this.attachedTarget = GameSystem.ControlledSystem.LightgunTarget;
					this.lastTriggerPressed = true;
					this.isReloading = false;
					RefreshVirtualButtons();
				}
			}

			if (GameSystem.ControlledSystem == null)
			{
				this.attachedTarget = null;
				LastActiveGun = (HandType)(-1);
				ShowGun(false);
			}

			// The gun model comes from the game only on the first attach; later system changes
			// keep the current model.
			if (this.lastControlledSystem == null && this.attachedTarget)
			{
				this.lightgunId = GameSystem.ControlledSystem.Game.lightgun;
			}

			this.lastControlledSystem = GameSystem.ControlledSystem;
		}

		if (GameSystem.ControlledHasLightgunInput)
		{
			// A hand instance shows its gun while its hand is active; the desktop instance shows
			// its gun only while hands are not the active input.
			ShowGun(this.handController != null ? this.IsHandActive : !ActiveInputManager.IsHandActive);

			float trigger = 0f;

			if (ActiveInputManager.IsHandActive)
			{
				if (this.handController)
				{
					bool grip = false;
					if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.Oculus)
					{
						trigger = OVRInput.Get(this.IsLeftHand ? OVRInput.RawAxis1D.LIndexTrigger : OVRInput.RawAxis1D.RIndexTrigger, OVRInput.Controller.Touch);
						grip = OVRInput.Get(this.IsLeftHand ? OVRInput.RawButton.LHandTrigger : OVRInput.RawButton.RHandTrigger, OVRInput.Controller.Touch);
					}
					else if (SteamVRInput.TouchMode)
					{
						trigger = SteamVRInput.GetAxis(SteamVRInput.TouchAxis.Trigger, this.handType);
						grip = SteamVRInput.Get(this.IsLeftHand ? SteamVRInput.TouchButton.LHandTrigger : SteamVRInput.TouchButton.RHandTrigger);
					}
					else if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.OpenVR)
					{
						trigger = SteamVRInput.GetTriggerValue(this.handType);
						grip = SteamVRInput.Get(this.IsLeftHand ? SteamVRInput.Button.Grip : SteamVRInput.Button.RGrip);
					}
					// Cosine of the angle between the barrel and world up. 0.65 is reached about
					// 40° above horizontal and -0.4 about 24° below horizontal; these thresholds
					// drive the PointUp and PointDown gestures.
					float pointingUpFactor = Vector3.Dot(this.aim.TransformDirection(Vector3.forward), Vector3.up);

					// Entries mapped to Button.Null are skipped and keep their last state. When
					// this hand is not active, every mapped entry is cleared so no button stays
					// held.
					for (int i = 0; i < 3; i++)
					{
						if (this.virtualButtons[i].button != Button.Null)
						{
							if (!this.IsHandActive)
							{
								this.virtualButtons[i].isDown = false;
								this.virtualButtons[i].isUp = false;
								this.virtualButtons[i].isPressed = false;
							}
							else
							{
								bool isButtonPressed;
								if (i == (int)ActionTrigger.Grip)
									isButtonPressed = grip;
								else if (i == (int)ActionTrigger.PointUp)
									isButtonPressed = pointingUpFactor >= 0.65f;
								else
									isButtonPressed = pointingUpFactor <= -0.4f;

								isButtonPressed ^= this.virtualButtons[i].invert;

								// Edges are cleared every frame so isDown and isUp last for
								// exactly one frame after a change.
								this.virtualButtons[i].isDown = false;
								this.virtualButtons[i].isUp = false;
								if (this.virtualButtons[i].isPressed != isButtonPressed)
								{
									this.virtualButtons[i].isPressed = isButtonPressed;
									if (isButtonPressed)
										this.virtualButtons[i].isDown = true;
									else
										this.virtualButtons[i].isUp = true;
								}
							}
						}
					}

					// Example: GunRecoil 20 decays to 0 in 0.2 s at 100°/s. The yaw sign is
					// mirrored for the left hand, and the pivot is reset to identity when recoil
					// ends.
					if (this.recoilRotation > 0)
					{
						this.recoilRotation -= Time.deltaTime * 100;
						if (this.recoilRotation <= 0)
						{
							this.recoilRotation = -1;
							recoilPivot.localRotation = Quaternion.identity;
						}
						else
						{
							recoilPivot.localRotation = Quaternion.Euler(0f, this.recoilRotation * (this.handType == HandType.Left ? 1 : -1), 0);
						}
					}

					// The gun spins for as long as the gesture mapped to Spin is held (mode 2
					// reads isPressed).
					this.Spin(this.IsHandActive && this.GetVirtualButton(Button.Spin, 2));
				}
			}
			else if (this.handController == null)
			{
				// Desktop and gamepad input is digital, so any of these inputs counts as a fully
				// pulled trigger.
				if (XInput.Get(XInput.Button.A) || XInput.Get(XInput.Button.RIndexTrigger) || Input.GetKey(KeyCode.Space) || Input.GetMouseButton(0))
				{
					trigger = 1f;
				}
			}

			// An analog trigger counts as pressed above 0.3; edges are derived from the change
			// against the previous frame.
			bool triggerPressed = trigger > 0.3f;
			bool triggerDown = false;
			bool triggerUp = false;

			if (this.lastTriggerPressed != triggerPressed)
			{
				this.lastTriggerPressed = triggerPressed;
				if (triggerPressed)
					triggerDown = true;
				else
					triggerUp = true;
			}

			// Rapid fire runs on a 0.1333 s cycle: about 0.0666 s pressed, then about 0.0666 s
			// released, giving roughly 7.5 synthetic shots per second while the trigger is held. A
			// real press restarts the cycle.
			if (rapidFireMode)
			{
				// The cycle restarts on a real press or after 0.1333 s has passed since the last
				// restart.
				if (triggerDown || Time.realtimeSinceStartup - lastRapidFireTriggerTime > 0.1333f)
				{
					lastRapidFireTriggerTime = Time.realtimeSinceStartup;
				}

				if (triggerDown)
					rapidFireTriggerWasDown = true;

				if (triggerPressed)
				{
					// Example while held: a press at t=0 gives down, t=0.07 gives up, and at
					// t=0.134 the cycle restarts and gives down again.
					bool isRapidFireDown = Time.realtimeSinceStartup - lastRapidFireTriggerTime < 0.0666;
					if (rapidFireTriggerWasDown != isRapidFireDown)
					{
						rapidFireTriggerWasDown = isRapidFireDown;
						if (isRapidFireDown)
							triggerDown = true;
						else
							triggerUp = true;
					}

					// Zeroing trigger also makes the animated trigger mesh return during the
					// released half of the cycle.
					if (!isRapidFireDown)
						trigger = 0f;
				}
			}

			if (lightgun?.trigger)
			{
				// Moves the trigger mesh between its rest and pulled positions in proportion to
				// the trigger value (0 to 1).
				lightgun.trigger.localPosition = Vector3.Lerp(lightgun.triggerStart, lightgun.triggerEnd, trigger);
			}

			// Take over as the active gun on the first press or on any shot
			if ((LastActiveGun == (HandType)(-1) && triggerPressed) || triggerDown)
			{
				LastActiveGun = this.handType;
			}

			// Reloading blocks all shots and aim; only the last active gun sends positions.
			if (!this.isReloading && LastActiveGun == this.handType)
			{
				Vector2 uv = RELOAD_UV;

				if (triggerDown && Settings.GunVibration && this.handController != null && ActiveInputManager.IsHandActive)
				{
					VibrationManager.Vibrate(this.handType, 0.5f, 40);
				}

				RaycastHit hit;
				// Hits only the light gun target layer within 30 units, ignoring trigger
				// colliders.
				if (Physics.Raycast(this.aim.position, this.aim.TransformDirection(Vector3.forward), out hit, 30f, LayerDatabase.Instance.LightGunTarget, QueryTriggerInteraction.Ignore))
				{
					// A shot on an fceumm core that hits an object whose parent has a
					// FanController with its light enabled queues the two-step d-pad-up input
					// handled in the cheats block.
					if (triggerDown && (this.attachedTarget?.retroarch.game?.core == "fceumm_libretro") && hit.transform.parent != null && hit.transform.parent.GetComponent<FanController>(out var fanController) && fanController.LightEnabled)
					{
						cheatTrigger = 1;
					}

					if (triggerDown)
					{
						// Remembered only on a shot, so aiming alone never changes which target is
						// followed.
						lastShotTransform = hit.transform.parent;
						lastShotTarget = hit.transform.parent.GetComponent<LightgunTarget>();
					}

					// Accepts the hit only on the last shot object, with a running light gun game,
					// and only when the target is in aim mode or this frame is a shot. Shooting a
					// different screen makes it the attached target and the controlled system.
					if (lastShotTransform == hit.transform.parent && lastShotTarget?.retroarch?.isRunning == true && lastShotTarget.retroarch.HasLightgunGame && (lastShotTarget.aimMode || triggerDown))
					{
						if (this.attachedTarget != lastShotTarget)
						{
							this.attachedTarget = lastShotTarget;
							GameSystem.ControlledSystem = this.attachedTarget.screenController.connectedGameSystem;
						}

						// Flips V so 0 is the top edge. Example: textureCoord (0.5, 0.75) gives
						// (0.5, 0.25), and UVScale 1.1 then gives (0.5, 0.225).
						uv = new Vector2(hit.textureCoord.x, 1 - hit.textureCoord.y);
						uv -= SCALE_CENTER;
						uv *= this.attachedTarget.screenController.UVScale;
						uv += SCALE_CENTER;

						// PlayStation cores need a different scaling and offset
						bool isPlayStation = this.attachedTarget.retroarch.game.core == "mednafen_psx_libretro" || this.attachedTarget.retroarch.game.core == "mednafen_psx_hw_libretro";
						bool isDuckstation = this.attachedTarget.retroarch.game.core == "duckstation_libretro" || this.attachedTarget.retroarch.game.core == "swanstation_libretro";
						// Example: x 0.5 becomes (0.5 − 0.36) × 0.95 + 0.36 ≈ 0.493; for
						// duckstation/swanstation, y 0.225 becomes (0.225 − 0.5) × 0.88 + 0.5 ≈
						// 0.258.
						if (isPlayStation || isDuckstation)
						{
							var playStationScaleCenter = new Vector2(0.36f, 0.50f);
							uv -= playStationScaleCenter;
							uv *= new Vector2(0.95f, isPlayStation ? 1f : 0.88f);
							uv += playStationScaleCenter;
						}

						if (triggerDown)
						{
							// Recoil starts only for shots that landed on an accepted screen.
							this.recoilRotation = Settings.GunRecoil;
						}
					}
				}

				if (this.attachedTarget?.retroarch?.isRunning == true)
				{
					// UV should be between (0, 0) and (1, 1) on screen
					if (triggerDown)
					{
						// A shot with no accepted hit still sends RELOAD_UV, so it lands
						// off-screen.
						this.attachedTarget.retroarch.SendCommand(string.Format("VRCMD GUN {0} {1}", uv.x, uv.y), false, false);
					}
					else if (this.attachedTarget.aimMode && uv != RELOAD_UV)
					{
						// Aim updates are limited to one per 0.03 s while networked (listening or
						// client only) and one per 0.015 s otherwise.
						float minAimTime = NetworkManager.Listening || NetworkPlayer.IsClientOnly ? 0.03f /* 33.3 Hz */ : 0.015f /* 66.6 Hz */;
						if (Time.realtimeSinceStartup - lastAimTime > minAimTime)
						{
							// Don't bother sending the position if it hasn't changed
							Vector2Int currentAim = Vector2Int.RoundToInt(uv * 10000);
							if (this.attachedTarget.lastAim != currentAim)
							{
								this.attachedTarget.lastAim = currentAim;
								lastAimTime = Time.realtimeSinceStartup;

								// Clamped after the change check so the aim sent always stays just
								// inside the screen edges.
								uv.x = Mathf.Clamp(uv.x, 0.01f, 0.99f);
								uv.y = Mathf.Clamp(uv.y, 0.01f, 0.99f);
								this.attachedTarget.retroarch.SendCommand("VRCMD GUN AIM " + uv.x.ToString("f4") + " " + uv.y.ToString("f4"), false, false);
							}
						}
					}
				}
			}

			if (this.attachedTarget?.retroarch?.isRunning == true)
			{
				if (triggerUp)
				{
					// Sent on trigger release by every attached instance, not only the last active
					// gun.
					this.attachedTarget.retroarch.SendCommand("GUN UP", true, false);
				}

				// XInput
				if (this.handController == null)
				{
					// Desktop reload: sends an off-screen shot and sets isReloading so aim and
					// shots stop until release. Setting lastAim to (1, 1) makes the next aim
					// position count as changed and be sent.
					if (XInput.GetDown(XInput.Button.LIndexTrigger) || Input.GetKeyDown(KeyCode.LeftShift) || Input.GetMouseButtonDown(1))
					{
						this.isReloading = true;
						this.attachedTarget.retroarch.SendCommand(string.Format("GUN {0} {1}", RELOAD_UV.x, RELOAD_UV.y), true, false);
					}
					else if (XInput.GetUp(XInput.Button.LIndexTrigger) || Input.GetKeyUp(KeyCode.LeftShift) || Input.GetMouseButtonUp(1))
					{
						this.isReloading = false;
						this.attachedTarget.lastAim = Vector2Int.one;
						this.attachedTarget.retroarch.SendCommand("GUN UP", true, false);
					}
				}
				else
				{
					// For each SDK, the first matching press or release in the if/else chain wins.
					// While the grip is held, the d-pad mapping is checked afterwards and
					// overrides the same frame's result.
					Button downButton = Button.Null;
					Button upButton = Button.Null;
					bool isGripPressed = false;
					bool isGripDown = false;
					bool isGripUp = false;
					if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.Oculus)
					{
						isGripPressed = OVRInput.Get(this.IsLeftHand ? OVRInput.RawButton.LHandTrigger : OVRInput.RawButton.RHandTrigger, OVRInput.Controller.Touch);
						isGripDown = OVRInput.GetDown(this.IsLeftHand ? OVRInput.RawButton.LHandTrigger : OVRInput.RawButton.RHandTrigger, OVRInput.Controller.Touch);
						isGripUp = OVRInput.GetUp(this.IsLeftHand ? OVRInput.RawButton.LHandTrigger : OVRInput.RawButton.RHandTrigger, OVRInput.Controller.Touch);
					}
					else if (SteamVRInput.TouchMode)
					{
						isGripPressed = SteamVRInput.Get(this.IsLeftHand ? SteamVRInput.TouchButton.LHandTrigger : SteamVRInput.TouchButton.RHandTrigger);
						isGripDown = SteamVRInput.GetDown(this.IsLeftHand ? SteamVRInput.TouchButton.LHandTrigger : SteamVRInput.TouchButton.RHandTrigger);
						isGripUp = SteamVRInput.GetUp(this.IsLeftHand ? SteamVRInput.TouchButton.LHandTrigger : SteamVRInput.TouchButton.RHandTrigger);
					}
					else if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.OpenVR)
					{
						isGripPressed = SteamVRInput.Get(this.IsLeftHand ? SteamVRInput.Button.Grip : SteamVRInput.Button.RGrip);
						isGripDown = SteamVRInput.GetDown(this.IsLeftHand ? SteamVRInput.Button.Grip : SteamVRInput.Button.RGrip);
						isGripUp = SteamVRInput.GetUp(this.IsLeftHand ? SteamVRInput.Button.Grip : SteamVRInput.Button.RGrip);
					}

					if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.Oculus)
					{
						if (OVRInput.GetDown(this.IsLeftHand ? OVRInput.RawButton.X : OVRInput.RawButton.A, OVRInput.Controller.Touch))
						{
							downButton = Button.AuxA;
						}
						else if (OVRInput.GetDown(this.IsLeftHand ? OVRInput.RawButton.Y : OVRInput.RawButton.B, OVRInput.Controller.Touch))
						{
							downButton = Button.AuxB;
						}
						else if (OVRInput.GetDown(this.IsLeftHand ? OVRInput.RawButton.LThumbstickUp : OVRInput.RawButton.RThumbstickUp, OVRInput.Controller.Touch))
						{
							downButton = Button.AuxC;
						}
						else if (OVRInput.GetDown(this.IsLeftHand ? OVRInput.RawButton.LThumbstickLeft : OVRInput.RawButton.RThumbstickLeft, OVRInput.Controller.Touch))
						{
							downButton = Button.Select;
						}
						else if (OVRInput.GetDown(this.IsLeftHand ? OVRInput.RawButton.LThumbstickRight : OVRInput.RawButton.RThumbstickRight, OVRInput.Controller.Touch))
						{
							downButton = Button.Start;
						}

						if (OVRInput.GetUp(this.IsLeftHand ? OVRInput.RawButton.X : OVRInput.RawButton.A, OVRInput.Controller.Touch))
						{
							upButton = Button.AuxA;
						}
						else if (OVRInput.GetUp(this.IsLeftHand ? OVRInput.RawButton.Y : OVRInput.RawButton.B, OVRInput.Controller.Touch))
						{
							upButton = Button.AuxB;
						}
						else if (OVRInput.GetUp(this.IsLeftHand ? OVRInput.RawButton.LThumbstickUp : OVRInput.RawButton.RThumbstickUp, OVRInput.Controller.Touch))
						{
							upButton = Button.AuxC;
						}
						else if (OVRInput.GetUp(this.IsLeftHand ? OVRInput.RawButton.LThumbstickLeft : OVRInput.RawButton.RThumbstickLeft, OVRInput.Controller.Touch))
						{
							upButton = Button.Select;
						}
						else if (OVRInput.GetUp(this.IsLeftHand ? OVRInput.RawButton.LThumbstickRight : OVRInput.RawButton.RThumbstickRight, OVRInput.Controller.Touch))
						{
							upButton = Button.Start;
						}

						if (isGripPressed)
						{
							if (OVRInput.GetDown(this.IsLeftHand ? OVRInput.RawButton.LThumbstickLeft : OVRInput.RawButton.RThumbstickLeft, OVRInput.Controller.Touch))
							{
								downButton = Button.DpadLeft;
							}
							else if (OVRInput.GetDown(this.IsLeftHand ? OVRInput.RawButton.LThumbstickRight : OVRInput.RawButton.RThumbstickRight, OVRInput.Controller.Touch))
							{
								downButton = Button.DpadRight;
							}
							else if (OVRInput.GetDown(this.IsLeftHand ? OVRInput.RawButton.LThumbstickUp : OVRInput.RawButton.RThumbstickUp, OVRInput.Controller.Touch))
							{
								downButton = Button.DpadUp;
							}
							else if (OVRInput.GetDown(this.IsLeftHand ? OVRInput.RawButton.LThumbstickDown : OVRInput.RawButton.RThumbstickDown, OVRInput.Controller.Touch))
							{
								downButton = Button.DpadDown;
							}

							if (OVRInput.GetUp(this.IsLeftHand ? OVRInput.RawButton.LThumbstickLeft : OVRInput.RawButton.RThumbstickLeft, OVRInput.Controller.Touch))
							{
								upButton = Button.DpadLeft;
							}
							else if (OVRInput.GetUp(this.IsLeftHand ? OVRInput.RawButton.LThumbstickRight : OVRInput.RawButton.RThumbstickRight, OVRInput.Controller.Touch))
							{
								upButton = Button.DpadRight;
							}
							else if (OVRInput.GetUp(this.IsLeftHand ? OVRInput.RawButton.LThumbstickUp : OVRInput.RawButton.RThumbstickUp, OVRInput.Controller.Touch))
							{
								upButton = Button.DpadUp;
							}
							else if (OVRInput.GetUp(this.IsLeftHand ? OVRInput.RawButton.LThumbstickDown : OVRInput.RawButton.RThumbstickDown, OVRInput.Controller.Touch))
							{
								upButton = Button.DpadDown;
							}
						}
					}
					else if (SteamVRInput.TouchMode)
					{
						if (SteamVRInput.GetDown(this.IsLeftHand ? SteamVRInput.TouchButton.LButtonA : SteamVRInput.TouchButton.RButtonA))
						{
							downButton = Button.AuxA;
						}
						else if (SteamVRInput.GetDown(this.IsLeftHand ? SteamVRInput.TouchButton.LButtonB : SteamVRInput.TouchButton.RButtonB))
						{
							downButton = Button.AuxB;
						}
						else if (SteamVRInput.GetDown(this.IsLeftHand ? SteamVRInput.TouchButton.LDpadUp : SteamVRInput.TouchButton.RDpadUp))
						{
							downButton = Button.AuxC;
						}
						else if (SteamVRInput.GetDown(this.IsLeftHand ? SteamVRInput.TouchButton.LDpadLeft : SteamVRInput.TouchButton.RDpadLeft))
						{
							downButton = Button.Select;
						}
						else if (SteamVRInput.GetDown(this.IsLeftHand ? SteamVRInput.TouchButton.LDpadRight : SteamVRInput.TouchButton.RDpadRight))
						{
							downButton = Button.Start;
						}

						if (SteamVRInput.GetUp(this.IsLeftHand ? SteamVRInput.TouchButton.LButtonA : SteamVRInput.TouchButton.RButtonA))
						{
							upButton = Button.AuxA;
						}
						else if (SteamVRInput.GetUp(this.IsLeftHand ? SteamVRInput.TouchButton.LButtonB : SteamVRInput.TouchButton.RButtonB))
						{
							upButton = Button.AuxB;
						}
						else if (SteamVRInput.GetUp(this.IsLeftHand ? SteamVRInput.TouchButton.LDpadUp : SteamVRInput.TouchButton.RDpadUp))
						{
							upButton = Button.AuxC;
						}
						else if (SteamVRInput.GetUp(this.IsLeftHand ? SteamVRInput.TouchButton.LDpadLeft : SteamVRInput.TouchButton.RDpadLeft))
						{
							upButton = Button.Select;
						}
						else if (SteamVRInput.GetUp(this.IsLeftHand ? SteamVRInput.TouchButton.LDpadRight : SteamVRInput.TouchButton.RDpadRight))
						{
							upButton = Button.Start;
						}

						if (isGripPressed)
						{
							if (SteamVRInput.GetDown(this.IsLeftHand ? SteamVRInput.TouchButton.LDpadLeft : SteamVRInput.TouchButton.RDpadLeft))
							{
								downButton = Button.DpadLeft;
							}
							else if (SteamVRInput.GetDown(this.IsLeftHand ? SteamVRInput.TouchButton.LDpadRight : SteamVRInput.TouchButton.RDpadRight))
							{
								downButton = Button.DpadRight;
							}
							else if (SteamVRInput.GetDown(this.IsLeftHand ? SteamVRInput.TouchButton.LDpadUp : SteamVRInput.TouchButton.RDpadUp))
							{
								downButton = Button.DpadUp;
							}
							else if (SteamVRInput.GetDown(this.IsLeftHand ? SteamVRInput.TouchButton.LDpadDown : SteamVRInput.TouchButton.RDpadDown))
							{
								downButton = Button.DpadDown;
							}

							if (SteamVRInput.GetUp(this.IsLeftHand ? SteamVRInput.TouchButton.LDpadLeft : SteamVRInput.TouchButton.RDpadLeft))
							{
								upButton = Button.DpadLeft;
							}
							else if (SteamVRInput.GetUp(this.IsLeftHand ? SteamVRInput.TouchButton.LDpadRight : SteamVRInput.TouchButton.RDpadRight))
							{
								upButton = Button.DpadRight;
							}
							else if (SteamVRInput.GetUp(this.IsLeftHand ? SteamVRInput.TouchButton.LDpadUp : SteamVRInput.TouchButton.RDpadUp))
							{
								upButton = Button.DpadUp;
							}
							else if (SteamVRInput.GetUp(this.IsLeftHand ? SteamVRInput.TouchButton.LDpadDown : SteamVRInput.TouchButton.RDpadDown))
							{
								upButton = Button.DpadDown;
							}
						}
					}
					else if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.OpenVR)
					{
						if (SteamVRInput.GetDown(this.IsLeftHand ? SteamVRInput.Button.AX : SteamVRInput.Button.BY))
						{
							downButton = Button.AuxA;
						}
						else if (SteamVRInput.GetDown(this.IsLeftHand ? SteamVRInput.Button.AY : SteamVRInput.Button.BX))
						{
							downButton = Button.AuxB;
						}
						else if (SteamVRInput.GetDown(this.IsLeftHand ? SteamVRInput.Button.Trigger : SteamVRInput.Button.RTrigger))
						{
							downButton = Button.AuxC;
						}
						else if (SteamVRInput.GetDown(this.IsLeftHand ? SteamVRInput.Button.JSButton : SteamVRInput.Button.RJSButton))
						{
							downButton = Button.Select;
						}
						else if (SteamVRInput.GetDown(this.IsLeftHand ? SteamVRInput.Button.JSRight : SteamVRInput.Button.RJSRight))
						{
							downButton = Button.Start;
						}

						if (SteamVRInput.GetUp(this.IsLeftHand ? SteamVRInput.Button.AX : SteamVRInput.Button.BY))
						{
							upButton = Button.AuxA;
						}
						else if (SteamVRInput.GetUp(this.IsLeftHand ? SteamVRInput.Button.AY : SteamVRInput.Button.BX))
						{
							upButton = Button.AuxB;
						}
						else if (SteamVRInput.GetUp(this.IsLeftHand ? SteamVRInput.Button.Trigger : SteamVRInput.Button.RTrigger))
						{
							upButton = Button.AuxC;
						}
						else if (SteamVRInput.GetUp(this.IsLeftHand ? SteamVRInput.Button.JSButton : SteamVRInput.Button.RJSButton))
						{
							upButton = Button.Select;
						}
						else if (SteamVRInput.GetUp(this.IsLeftHand ? SteamVRInput.Button.JSRight : SteamVRInput.Button.RJSRight))
						{
							upButton = Button.Start;
						}

						if (isGripPressed)
						{
							if (SteamVRInput.GetDown(this.IsLeftHand ? SteamVRInput.Button.JSButton : SteamVRInput.Button.RJSButton))
							{
								downButton = Button.DpadLeft;
							}
							else if (SteamVRInput.GetDown(this.IsLeftHand ? SteamVRInput.Button.JSRight : SteamVRInput.Button.RJSRight))
							{
								downButton = Button.DpadRight;
							}
							else if (SteamVRInput.GetDown(this.IsLeftHand ? SteamVRInput.Button.AY : SteamVRInput.Button.BX))
							{
								downButton = Button.DpadUp;
							}
							else if (SteamVRInput.GetDown(this.IsLeftHand ? SteamVRInput.Button.AX : SteamVRInput.Button.BY))
							{
								downButton = Button.DpadDown;
							}

							if (SteamVRInput.GetUp(this.IsLeftHand ? SteamVRInput.Button.JSButton : SteamVRInput.Button.RJSButton))
							{
								upButton = Button.DpadLeft;
							}
							else if (SteamVRInput.GetUp(this.IsLeftHand ? SteamVRInput.Button.JSRight : SteamVRInput.Button.RJSRight))
							{
								upButton = Button.DpadRight;
							}
							else if (SteamVRInput.GetUp(this.IsLeftHand ? SteamVRInput.Button.AY : SteamVRInput.Button.BX))
							{
								upButton = Button.DpadUp;
							}
							else if (SteamVRInput.GetUp(this.IsLeftHand ? SteamVRInput.Button.AX : SteamVRInput.Button.BY))
							{
								upButton = Button.DpadDown;
							}
						}
					}

					// Virtual gesture edges are checked last, so they override physical buttons
					// read in the same frame.
					if (this.GetVirtualButton(Button.AuxA, 0))
					{
						downButton = Button.AuxA;
					}
					else if (this.GetVirtualButton(Button.AuxB, 0))
					{
						downButton = Button.AuxB;
					}
					else if (this.GetVirtualButton(Button.AuxC, 0))
					{
						downButton = Button.AuxC;
					}
					else if (this.GetVirtualButton(Button.Select, 0))
					{
						downButton = Button.Select;
					}
					else if (this.GetVirtualButton(Button.Start, 0))
					{
						downButton = Button.Start;
					}

					if (this.GetVirtualButton(Button.AuxA, 1))
					{
						upButton = Button.AuxA;
					}
					else if (this.GetVirtualButton(Button.AuxB, 1))
					{
						upButton = Button.AuxB;
					}
					else if (this.GetVirtualButton(Button.AuxC, 1))
					{
						upButton = Button.AuxC;
					}
					else if (this.GetVirtualButton(Button.Select, 1))
					{
						upButton = Button.Select;
					}
					else if (this.GetVirtualButton(Button.Start, 1))
					{
						upButton = Button.Start;
					}

					// When the grip changes after a grip-dependent button was pressed, this
					// releases the buttons the stick could have held in the other grip state: grip
					// down releases Select and Start, grip up releases the d-pad.
					if (shouldReleaseGripModifiers)
					{
						if (isGripDown)
						{
							attachedTarget.retroarch.SendCommand("BINPUT UP " + (int)Button.Select, true, false);
							attachedTarget.retroarch.SendCommand("BINPUT UP " + (int)Button.Start, true, false);
							shouldReleaseGripModifiers = false;
						}
						else if (isGripUp)
						{
							attachedTarget.retroarch.SendCommand("BINPUT UP " + (int)Button.DpadLeft, true, false);
							attachedTarget.retroarch.SendCommand("BINPUT UP " + (int)Button.DpadRight, true, false);
							attachedTarget.retroarch.SendCommand("BINPUT UP " + (int)Button.DpadUp, true, false);
							attachedTarget.retroarch.SendCommand("BINPUT UP " + (int)Button.DpadDown, true, false);
							shouldReleaseGripModifiers = false;
						}
					}
					if (gripModifierButtons.Contains(downButton))
						shouldReleaseGripModifiers = true;

					// Sends only real emulator buttons; Null and the local buttons Spin and Reload
					// are excluded by the range check.
					if (downButton > Button.Null && downButton < (Button)90)
					{
						this.attachedTarget.retroarch.SendCommand("BINPUT DOWN " + (int)downButton, true, false);
					}

					if (upButton > Button.Null && upButton < (Button)90)
					{
						this.attachedTarget.retroarch.SendCommand("BINPUT UP " + (int)upButton, true, false);
					}

					// A Reload gesture sends the same off-screen shot as the desktop reload.
					// Releasing it clears isReloading and forces the next aim update to be sent.
					if (GetVirtualButton(Button.Reload, 0))
					{
						this.isReloading = true;
						this.attachedTarget.retroarch.SendCommand(string.Format("GUN {0} {1}", RELOAD_UV.x, RELOAD_UV.y), true, false);
					}
					else if (GetVirtualButton(Button.Reload, 1))
					{
						this.isReloading = false;
						this.attachedTarget.lastAim = Vector2Int.one;
						this.attachedTarget.retroarch.SendCommand("GUN UP", true, false);
					}
				}

				// Cheats
				if (cheatTrigger != 0)
				{
					// The press and release are sent in two successive Updates. If the core is not
					// fceumm, cheatTrigger stays pending.
					if (this.attachedTarget.retroarch.game?.core == "fceumm_libretro")
					{
						if (cheatTrigger == 1)
						{
							this.attachedTarget.retroarch.SendCommand("BINPUT DOWN " + (int)Button.DpadUp, true, false);
							cheatTrigger = -1;
							// Set in the same step that sends the press.
							Analytics.zapperCheater = true;
						}
						else if (cheatTrigger == -1)
						{
							this.attachedTarget.retroarch.SendCommand("BINPUT UP " + (int)Button.DpadUp, true, false);
							cheatTrigger = 0;
						}
					}
				}
			}

			// Both hands call this, so the frame check keeps the hold timer advancing once per
			// frame.
			if (lastUpdateRapidFireToggleFrame != Time.frameCount)
			{
				lastUpdateRapidFireToggleFrame = Time.frameCount;
				if (
					(Input.GetKey(KeyCode.Q) && Input.GetKey(KeyCode.W)) || // W to the left of Q on azerty, to the right on qwerty
					(XInput.Get(XInput.Button.LShoulder) && XInput.Get(XInput.Button.RShoulder)) ||
					(PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.Oculus && OVRInput.Get(OVRInput.RawButton.LThumbstickUp, OVRInput.Controller.Touch) && OVRInput.Get(OVRInput.RawButton.RThumbstickUp, OVRInput.Controller.Touch)) ||
					(SteamVRInput.TouchMode && SteamVRInput.Get(SteamVRInput.TouchButton.LDpadUp) && SteamVRInput.Get(SteamVRInput.TouchButton.RDpadUp)) ||
					(PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.OpenVR && SteamVRInput.Get(SteamVRInput.Button.LMenu) && SteamVRInput.Get(SteamVRInput.Button.RMenu))
				)
				{
					// Starts timing at 0 on the first held frame and accumulates frame time while
					// every key of a combination stays held.
					if (rapidFireTogglePressedTime < 0f)
						rapidFireTogglePressedTime = 0f;

					rapidFireTogglePressedTime += Time.deltaTime;
					// Toggles once after 1 s of holding; jumping to 10 blocks further toggles
					// until release resets the timer to -1. Both controllers vibrate to confirm
					// when hands are active.
					if (rapidFireTogglePressedTime > 1f && rapidFireTogglePressedTime < 10f)
					{
						rapidFireTogglePressedTime = 10f;
						rapidFireMode = !rapidFireMode;

						if (ActiveInputManager.IsHandActive)
						{
							VibrationManager.Vibrate(HandType.Left, 0.6f, 60);
							VibrationManager.Vibrate(HandType.Right, 0.6f, 60);
						}
					}
				}
				else
				{
					rapidFireTogglePressedTime = -1f;
				}
			}
		}
		// Special case where we need SELECT to show guns
		else if (this.handController != null)
		{
			// Force Show Hands using F9 or SELECT menu item
			if (ForceShowHandsTime > 0f && (Time.realtimeSinceStartup - ForceShowHandsTime <= 3f) && MainMenu.Instance.GetVisible())
			{
				// No model has been chosen yet, so model 1 is used for the forced display.
				if (this.lightgunId == 0)
				{
					this.lightgunId = 1;
				}
				ShowGun(ActiveInputManager.IsHandActive);
				this.ResetPosition();
			}
			else
			{
				// Also resets when the 3 s window has passed or the menu is hidden, which lets the
				// block below hide the gun.
				ForceShowHandsTime = -1f;
			}

			// If time delay or pause menu closes
			if (ForceShowHandsTime < 0f)
			{
				if (lightgun?.gameObject.activeSelf ?? false)
					ShowGun(false);
			}
		}
	}
	/// <summary>
	/// Moves the kinematic fixed-joint body to follow spinPivot. During the first 0.75 s of a spin,
	/// torque is added to the hinge every physics step; after that the gun swings freely until Spin
	/// locks it again.
	/// </summary>
	private void FixedUpdate()
	{
		// Only run if VR is active
		if (this.handController)
		{
			if (lightgun?.gameObject.activeSelf ?? false)
			{
				this.spinFixedJoint.MovePosition(this.spinPivot.transform.position);
				this.spinFixedJoint.MoveRotation(this.spinPivot.transform.rotation);

				// Spinning mechanism is loose when it's positioned in a relaxed position
				if (!this.spinHinge.useLimits && Time.unscaledTime < this.lastSpinTime + 0.75f)
				{
					// Continue the rotation if no stop was encountered before latest FixedUpdate
					if (Time.unscaledTime < this.lastSpinTime + 0.25f)
					{
						// Hand rotation about the joint's local x axis, clamped to ±100; during
						// the first 0.25 s it can raise the spin speed.
						float newSpinDirection = Mathf.Clamp(this.spinFixedJoint.transform.InverseTransformVector(this.spinFixedJoint.angularVelocity).x, -100f, 100f);
						// Same sign: only a faster speed replaces the current one, so a slowing
						// hand never reduces the spin.
						if (Mathf.Sign(newSpinDirection) == Mathf.Sign(this.spinDirection))
						{
							if (Mathf.Abs(newSpinDirection) > Mathf.Abs(this.spinDirection))
							{
								this.spinDirection = newSpinDirection;
							}
						}
						// Sometimes false spin direction happens
						// So check if the joint was in the middle at last Update
						else if (Mathf.Abs(this.spinDirection) < 15f && Mathf.Abs(newSpinDirection) >= 15f)
						{
							this.spinDirection = newSpinDirection;
						}
					}
					// VelocityChange adds spinDirection directly to angular velocity each physics
					// step, regardless of mass.
					this.spinHingeRigidbody.AddRelativeTorque(this.spinDirection, 0f, 0f, ForceMode.VelocityChange);
				}
			}
		}
	}
	/// <summary>
	/// Shows a crosshair only for the desktop gun, with light gun input, while hands are not the
	/// active input, and only when the ray hits a screen running a light gun game.
	/// </summary>
	private void LateUpdate()
	{
		if (this.handController == null && crosshair != null && GameSystem.ControlledHasLightgunInput)
		{
			if (!ActiveInputManager.IsHandActive)
			{
				bool shouldShowCrosshair = false;
				RaycastHit hit;
				if (Physics.Raycast(this.aim.position, this.aim.TransformDirection(Vector3.forward), out hit, 30f, LayerDatabase.Instance.LightGunTarget, QueryTriggerInteraction.Ignore))
				{
					LightgunTarget shotTarget = hit.transform.parent.GetComponent<LightgunTarget>();
					if (shotTarget?.retroarch != null && shotTarget.retroarch.HasLightgunGame)
					{
						shouldShowCrosshair = true;
					}
				}

				if (shouldShowCrosshair)
				{
					if (!this.crosshair.gameObject.activeSelf)
					{
						this.crosshair.gameObject.SetActive(true);
					}

					// Crosshair in position where it's being hit
					this.crosshair.transform.position = hit.point + hit.normal * 0.0005f;
					// Faces the crosshair into the surface.
					this.crosshair.transform.LookAt(hit.point - hit.normal);

					// Crosshair is the same size in VR regardless of distance
					this.crosshair.localScale = (hit.distance * 0.055f) * Vector3.one;
				}
				else
				{
					if (this.crosshair.gameObject.activeSelf)
					{
						this.crosshair.gameObject.SetActive(false);
					}
				}
			}
			else
			{
				if (this.crosshair.gameObject.activeSelf)
				{
					this.crosshair.gameObject.SetActive(false);
				}
			}
		}
		else
		{
			// Always disable it for VR users
			if (this.crosshair != null && this.crosshair.gameObject.activeSelf)
			{
				this.crosshair.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Starting a spin (spin requested while the hinge is locked): detach, disable so the move is
	/// applied instantly, copy the fixed joint's pose, reconnect, tilt by GunAlignment, re-enable
	/// and unlock, then put the gun under the hinge. Stopping a spin puts the gun back on the hand,
	/// snaps the hinge to its connected body and relocks it.
	/// </summary>
	private void Spin(bool spin)
	{
		if (spin && spinHinge.useLimits)
		{
			this.spinHinge.connectedBody = null;

			// Disable and enable device to instantly snap to new position
			this.spinHinge.gameObject.SetActive(false);

			this.spinHinge.transform.position = this.spinFixedJoint.position;
			this.spinHinge.transform.rotation = this.spinFixedJoint.rotation;

			this.spinHinge.connectedBody = this.spinConnectedBody;
			this.spinHinge.transform.RotateAround(this.spinPivot.position, -this.spinPivot.right, Settings.GunAlignment);

			this.spinHinge.gameObject.SetActive(true);

			this.spinHinge.useLimits = false;
			this.ResetPosition();
			this.lightgun.transform.SetParent(this.spinHinge.transform, true);

			// Initial spin direction + spin faster with current rotation
			this.spinDirection = Mathf.Clamp(this.spinHingeRigidbody.transform.InverseTransformVector(this.spinHingeRigidbody.angularVelocity).x * 1f, -100f, 100f);
			this.spinHingeRigidbody.AddRelativeTorque(this.spinDirection, 0f, 0f, ForceMode.VelocityChange);

			// Starts the 0.75 s torque window and the 0.25 s direction window used by FixedUpdate.
			this.lastSpinTime = Time.unscaledTime;
		}
		if (!spin && !this.spinHinge.useLimits)
		{
			this.ResetPosition();

			this.spinHinge.transform.position = this.spinHinge.connectedBody.transform.position;
			this.spinHinge.transform.rotation = this.spinHinge.connectedBody.transform.rotation;
			this.spinHinge.useLimits = true;
		}
	}
	/// <summary>
	/// Returns early when the gun already has the requested state. With no gun loaded the
	/// comparison is false, so the first call to show loads one. Hand meshes are hidden while the
	/// gun is shown, and recoil is cleared on every change.
	/// </summary>
	private void ShowGun(bool show)
	{
		if (this.lightgun?.gameObject.activeSelf == show)
			return;

		foreach (Transform mesh in this.handMeshes)
		{
			mesh.gameObject.SetActive(!show);
		}

		if (show)
		{
			// Loads or swaps the model before activation; SetupGun leaves the new gun inactive,
			// and the next line activates it.
			this.SetupGun();
		}

		this.lightgun?.gameObject.SetActive(show);

		if (recoilPivot)
		{
			recoilPivot.localRotation = Quaternion.identity;
		}
	}
	/// <summary>
	/// Reloads only when lightgunId has changed, destroying the previous model. Hand guns copy the
	/// gun's pivot pose into spinPivot for spinning. The desktop gun is aligned so its sight
	/// matches sightGrip, lowered and moved forward in VR, and drawn semi-transparent.
	/// </summary>
	private void SetupGun()
	{
		if (this.lightgunId == this.lastLightgunId)
			return;

		this.lastLightgunId = this.lightgunId;

		Destroy(this.lightgun?.gameObject);
		this.lightgun = Lightgun.Load(this.lightgunId, this.transform);
		this.lightgun.gameObject.SetActive(false);

		this.aim = this.lightgun.aim;
		this.ResetPosition();

		if (this.handController)
		{
			this.spinPivot.position = this.lightgun.pivot.position;
			this.spinPivot.rotation = this.lightgun.pivot.rotation;
		}
		else
		{
			// Autoaim and grip locations are in different spots
			if (this.sightGrip)
			{
				// With sight a direct child, this makes the sight's world rotation equal
				// sightGrip's rotation; the next line then moves the gun so the sight sits on
				// sightGrip.
				this.lightgun.transform.rotation = this.sightGrip.rotation * Quaternion.Inverse(this.lightgun.sight.localRotation);
				this.lightgun.transform.position += (this.sightGrip.position - this.lightgun.sight.position);
			}

			if (PlayerVRSetup.VREnabled)
			{
				this.lightgun.transform.localPosition += new Vector3(0, -0.045f, 0.06f);
			}

			// Renderer.material returns this renderer's own material instance. Alpha 0.3 with
			// SrcAlpha/OneMinusSrcAlpha blending, no depth writes and render queue 3000 draws the
			// gun as transparent.
			Material mat = this.lightgun.GetComponent<Renderer>().material;
			mat.SetColor("_Color", new Color(1f, 1f, 1f, 0.3f));
			mat.SetFloat("_GlossMapScale", 0.5f);
			mat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
			mat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
			mat.SetInt("_ZWrite", 0);
			mat.EnableKeyword("_ALPHABLEND_ON");
			mat.renderQueue = 3000;
		}
	}
	/// <summary>
	/// Reparents the gun to this transform if it was under the spin hinge, snaps its grip to the
	/// hand grip, then tilts it by GunAlignment degrees around the gun's pivot. Spin and SetupGun
	/// depend on this to restore the held pose.
	/// </summary>
	private void ResetPosition()
	{
		if (this.lightgun.transform.parent != this.transform)
		{
			this.lightgun.transform.parent = this.transform;
		}

		this.lightgun.SnapGrip(this.grip);
		this.lightgun.transform.RotateAround(this.lightgun.pivot.transform.position, -this.lightgun.pivot.transform.right, Settings.GunAlignment);
	}

	/// <summary>
	/// Clears all three entries to Null with no state, then maps each gesture from settings; any
	/// setting value not listed leaves that gesture unmapped.
	/// </summary>
	private void RefreshVirtualButtons()
	{
		for (int i = 0; i < 3; i++)
		{
			if (this.virtualButtons[i] == null)
			{
				this.virtualButtons[i] = new VirtualButton();
			}

			this.virtualButtons[i].trigger = (ActionTrigger)i;
			this.virtualButtons[i].button = Button.Null;
			this.virtualButtons[i].invert = false;
			this.virtualButtons[i].isDown = false;
			this.virtualButtons[i].isUp = false;
			this.virtualButtons[i].isPressed = false;
		}

		// ActionTrigger.Grip
		{
			int actionTrigger = (int)ActionTrigger.Grip;
			// GunGripTrigger 1 inverts the grip, so the mapped button is held while the grip is
			// released.
			virtualButtons[actionTrigger].invert = Settings.GunGripTrigger == 1;
			switch (Settings.GunGripAction)
			{
				case 0:
					virtualButtons[actionTrigger].button = Button.Spin;
					break;
				case 1:
					virtualButtons[actionTrigger].button = Button.AuxA;
					break;
				case 2:
					virtualButtons[actionTrigger].button = Button.AuxB;
					break;
				case 3:
					virtualButtons[actionTrigger].button = Button.AuxC;
					break;
				case 4:
					virtualButtons[actionTrigger].button = Button.Reload;
					break;
			}
		}

		// ActionTrigger.PointUp
		{
			int actionTrigger = (int)ActionTrigger.PointUp;
			// Values 4 to 6 map the same buttons as 1 to 3 but inverted, so the button is held
			// while the gun is not pointing up; 7 maps Reload.
			switch (Settings.GunPointUp)
			{
				case 1:
					virtualButtons[actionTrigger].button = Button.AuxA;
					break;
				case 2:
					virtualButtons[actionTrigger].button = Button.AuxB;
					break;
				case 3:
					virtualButtons[actionTrigger].button = Button.AuxC;
					break;
				case 4:
					virtualButtons[actionTrigger].button = Button.AuxA;
					virtualButtons[actionTrigger].invert = true;
					break;
				case 5:
					virtualButtons[actionTrigger].button = Button.AuxB;
					virtualButtons[actionTrigger].invert = true;
					break;
				case 6:
					virtualButtons[actionTrigger].button = Button.AuxC;
					virtualButtons[actionTrigger].invert = true;
					break;
				case 7:
					virtualButtons[actionTrigger].button = Button.Reload;
					break;
			}
		}

		// ActionTrigger.PointDown
		{
			int actionTrigger = (int)ActionTrigger.PointDown;
			// Same scheme as PointUp, applied to the pointing-down gesture.
			switch (Settings.GunPointDown)
			{
				case 1:
					virtualButtons[actionTrigger].button = Button.AuxA;
					break;
				case 2:
					virtualButtons[actionTrigger].button = Button.AuxB;
					break;
				case 3:
					virtualButtons[actionTrigger].button = Button.AuxC;
					break;
				case 4:
					virtualButtons[actionTrigger].button = Button.AuxA;
					virtualButtons[actionTrigger].invert = true;
					break;
				case 5:
					virtualButtons[actionTrigger].button = Button.AuxB;
					virtualButtons[actionTrigger].invert = true;
					break;
				case 6:
					virtualButtons[actionTrigger].button = Button.AuxC;
					virtualButtons[actionTrigger].invert = true;
					break;
				case 7:
					virtualButtons[actionTrigger].button = Button.Reload;
					break;
			}
		}
	}

	/// <summary>
	/// Finds the first gesture mapped to this button in index order and returns isDown (mode 0),
	/// isUp (mode 1) or isPressed (mode 2). It returns false when no gesture maps the button or the
	/// mode is anything else; if two gestures share a button, only the lower index is read.
	/// </summary>
	private bool GetVirtualButton(Button button, int mode)
	{
		bool active = false;

		VirtualButton virtualButton = null;
		for (int i = 0; i < 3; i++)
		{
			if (this.virtualButtons[i].button == button)
			{
				virtualButton = this.virtualButtons[i];
				break;
			}
		}

		if (virtualButton != null)
		{
			if (mode == 0)
			{
				active = virtualButton.isDown;
			}
			else if (mode == 1)
			{
				active = virtualButton.isUp;
			}
			else if (mode == 2)
			{
				active = virtualButton.isPressed;
			}
		}

		return active;
	}
}
