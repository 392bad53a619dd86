/*
 * Turns local input into movement for one player: Update samples per-frame input (cursor lock,
 * snap-turn presses, mouse look, long presses on the selected object, and a chord that toggles
 * gravity on held objects), and FixedUpdate turns those samples into rotation, height changes,
 * walking velocity, rescaling and teleports. Walking velocity is set on the Rigidbody in head-yaw
 * space, while rotation and teleport offsets are applied around the head in SetPositions. In VR a
 * hidden preTransform also receives a predicted rig pose. The standing height lives in
 * heightContainerPosition, which SetPositions writes back into HeightContainer each step. Cursor
 * lock state is static and shared through SetLockedCursor.
 */
using System.Linq;
using MelreRa.InputManager;
using Mirror;
using UnityEngine;
public class PlayerController : MonoBehaviour {
    [SerializeField]
    private Rigidbody ghost = null;
    [SerializeField]
    private Transform body = null;
    [SerializeField]
    private LayerMask heightColliderMask = 0;
    /// <summary>
    /// Cached in Start and also published through the static Rigidbody, so other code can reach the
    /// player's body; each Start overwrites the static copy.
    /// </summary>
    private Rigidbody rigidbody;
    private Transform head, rotationTransform;
    /// <summary>
    /// direction is the raw walk input in head-yaw space; velocity is the blended result in the
    /// same space until FixedUpdate rotates it back into world space.
    /// </summary>
    private Vector3 direction = Vector3.zero, velocity = Vector3.zero;
    private Vector2 rotation = Vector2.zero;
    /// <summary>
    /// teleportOffset and newScale are recomputed each FixedUpdate and read by SetPositions;
    /// Vector3.zero means nothing pending for either.
    /// </summary>
    private Vector3 teleportOffset = Vector3.zero;
    private Vector3 newScale = Vector3.zero;
    [SerializeField]
    private float sensitivity = 3f;
    [SerializeField]
    private float maxSpeed = 1f;
    [SerializeField]
    private float acceleration = 6f;
    private Vector2 analogSensitivityMultiplier = new Vector2(0.8f, 0.6f);
    private Vector2 mouseRotation = Vector2.zero;
    /// <summary>
    /// Static, so the lock state survives scene reloads and is shared by every controller;
    /// isCursorLocked is the toggled lock, isCursorTempLocked the hold-to-lock state, and
    /// autoLocked records whether an automatic lock found the cursor unlocked.
    /// </summary>
    private static bool isCursorLocked = false, isCursorTempLocked = false, autoLocked = false, lockButton = false, isQuitting = false;
    private static bool IsCursorLocked => isCursorLocked || isCursorTempLocked;
    /// <summary>
    /// Local Y bounds for HeightContainer; Start replaces the first pair with the VR pair when VR
    /// is on.
    /// </summary>
    private float heightMin = .75f, heightMax = 2f, heightMinVR = -0.5f, heightMaxVR = .8f;
    private float heightDirection, heightResetTime;
    private int snapTurnHand, snapTurnButton, snapTurnKey;
    private Vector3 heightContainerPosition = Vector3.zero;
    /// <summary>
    /// Seconds the gravity chord has been held; -1 marks that it already fired during this hold.
    /// </summary>
    private float gravityTimer;
    /// <summary>
    /// Any other script can set a nonzero scale; FixedUpdate consumes it once and resets it to 0.
    /// </summary>
    public static float ScaleTarget;
    public static Rigidbody Rigidbody;
    public static Transform preTransform;
    public static bool AttachCablePressed { get; private set; }
    public static bool ToggleTVPressed { get; private set; }
    /// <summary>
    /// -999 is a sentinel meaning not captured yet; being static, the first Start to run fixes the
    /// height that HeightReset returns to.
    /// </summary>
    private static float initialHeight = -999f;
    private Vector3 prevPosition = Vector3.zero;
    private LongPressControl longPressControl;
    /// <summary>
    /// A nonzero value requests a horizontal teleport that puts the head at this point; FixedUpdate
    /// clears it after use.
    /// </summary>
    public static Vector3 TeleportTarget;
    void Start() {
        rigidbody = GetComponent<Rigidbody>();
        Rigidbody = rigidbody;
        head = PlayerVRSetup.PlayerCamera.transform;
        longPressControl = new LongPressControl(this);
        if (PlayerVRSetup.VREnabled) {
            rotationTransform = PlayerVRSetup.PlayerRig;
            // A hidden copy of the rig's parent, local position, rotation and scale, kept outside
            // the scene, so FixedUpdate can write a predicted pose without moving the real rig.
            preTransform = new GameObject().transform;
            preTransform.gameObject.hideFlags = HideFlags.HideAndDontSave;
            preTransform.parent = rotationTransform.parent;
            preTransform.localPosition = rotationTransform.localPosition;
            preTransform.localRotation = rotationTransform.localRotation;
            preTransform.localScale = rotationTransform.localScale;
        } else {
            rotationTransform = PlayerVRSetup.PlayerCamera.transform;
        }
        SetLockedCursor(Settings.StartMouseLocked || isCursorLocked);
        // Headless builds push the height container far below the floor; the check for the
        // sentinel comes after this, so a headless first run records this lowered height.
        if (GameManager.isHeadless && !Application.isEditor) {
            PlayerVRSetup.HeightContainer.localPosition = new Vector3(0, -100, 0);
        }
        if (initialHeight == -999f) {
            initialHeight = PlayerVRSetup.HeightContainer.localPosition.y;
        }
        // Start from the container's current height so the first SetPositions does not move it.
        heightContainerPosition = PlayerVRSetup.HeightContainer.localPosition;
        if (PlayerVRSetup.VREnabled) {
            heightMin = heightMinVR;
            heightMax = heightMaxVR;
        }
    }
    void Update() {
        // The toggle key flips the lasting lock, but only while the controlled system is not using
        // the mouse.
        if (InputManager.GetButtonDown(Button.ToggleLockCursor) && !GameSystem.ControlledHasMouseInput) {
            SetLockedCursor(!isCursorLocked);
        }
        if (!GameSystem.ControlledHasMouseInput) {
            // The hold-to-lock button drives the temporary lock, and SetLockedCursor is called
            // only when its held state changes, not every frame.
            bool lockButtonHeld = InputManager.GetButton(Button.LockCursor);
            if (lockButton != lockButtonHeld) {
                lockButton = lockButtonHeld;
                SetLockedCursor(lockButton, true);
            }
        }
        if ((Settings.TeleportMode &&
            !HandPointer.LeftIsPointing && InputManager.GetButtonDown(Button.LLeft) && !InputManager.GetButton(Button.TeleportForwardLeft) && !InputManager.GetButton(Button.TeleportBackLeft)) ||
            (!HandPointer.RightIsPointing && InputManager.GetButtonDown(Button.RLeft) && !InputManager.GetButton(Button.TeleportForwardRight) && !InputManager.GetButton(Button.TeleportBackRight))) {
            // snapTurnHand, snapTurnButton and snapTurnKey hold -1, 0 or 1 for the current frame
            // only; FixedUpdate reads them and resets them to 0.
            snapTurnHand = -1;
        } else if ((Settings.TeleportMode &&
            !HandPointer.LeftIsPointing && InputManager.GetButtonDown(Button.LRight) && !InputManager.GetButton(Button.TeleportForwardLeft) && !InputManager.GetButton(Button.TeleportBackLeft)) ||
            (!HandPointer.RightIsPointing && InputManager.GetButtonDown(Button.RRight) && !InputManager.GetButton(Button.TeleportForwardRight) && !InputManager.GetButton(Button.TeleportBackRight))) {
            snapTurnHand = 1;
        } else {
            snapTurnHand = 0;
        }
        if (XInput.GetDown(XInput.Button.LShoulder)) {
            snapTurnButton = -1;
        } else if (XInput.GetDown(XInput.Button.RShoulder)) {
            snapTurnButton = 1;
        } else {
            snapTurnButton = 0;
        }
        if (Input.GetKeyDown(KeyCode.Q)) {
            snapTurnKey = -1;
        } else if (Input.GetKeyDown(KeyCode.E)) {
            snapTurnKey = 1;
        } else {
            snapTurnKey = 0;
        }
        mouseRotation = InputManager.GetAnalog(Analog.RotateCameraMouse);
        Vector3 pos = transform.position;
        // Any axis that moved less than 0.0001 since the last frame is pinned to its old value, so
        // a drift of 0.00005 on X is discarded while a move of 0.001 passes through.
        for (int i = 0; i < 3; i++) {
            if (Mathf.Abs(pos[i] - prevPosition[i]) < 0.0001f) {
                pos[i] = prevPosition[i];
            }
        }
        transform.position = pos;
        prevPosition = transform.position;
        AttachCablePressed = false;
        // With a selection, the cable button is split into long and short presses: a long press
        // toggles the freeze state of an enabled FlexNetworkTransform, and a canceled press falls
        // back to an attach press.
        if (SelectableManager.SelectedObject) {

            if (longPressControl.GetLongPress(Button.ChangeCable, LongPressMode.Begin, 1f)) {
                // Objects with an enabled FlexNetworkTransform start a 0.5 second timer instead of
                // attaching right away; other objects attach as soon as the press begins.
                if (FlexNetworkTransform.FindFlex(SelectableManager.SelectedObject.transform, out FlexNetworkTransform flex) && flex.enabled) {
                    longPressControl.GetLongPress(Button.ChangeCable, LongPressMode.StartTimer, .5f);
                } else {
                    AttachCablePressed = true;
                }
            }
            if (longPressControl.GetLongPress(Button.ChangeCable, LongPressMode.Triggered, 1f)) {
                if (FlexNetworkTransform.FindFlex(SelectableManager.SelectedObject.transform, out FlexNetworkTransform flex) && flex.enabled) {
                    flex.CmdFreeze(!flex.frozen);
                    // Vibration confirms that the freeze toggle was sent.
                    VibrationManager.VibrateActiveHand(.8f, 90);
                }
            }
            if (longPressControl.GetLongPress(Button.ChangeCable, LongPressMode.Canceled, 1f)) {
                AttachCablePressed = true;
            }
        } else if (InputManager.GetButtonDown(Button.ChangeCable)) {
            AttachCablePressed = true;
        }
        ToggleTVPressed = false;
        // The target is the selected object, then the mouse-carried object, then whatever the
        // first hand grabber holds.
        GameObject selected = SelectableManager.SelectedObject ?? ObjectGrabber.carriedObject ?? HandGrabber.HandGrabbers[0]?.GrabbedObject?.gameObject;
        if (!GameSystem.ControlledSystem && selected) {
            // Outside a controlled system, a long ToggleTV press or the Delete key destroys the
            // target if its Selectable allows grabbing, while a canceled press still counts as a
            // normal ToggleTV press.
            longPressControl.GetLongPress(Button.ToggleTV, LongPressMode.BeginAndStartTimer, .5f);
            if (longPressControl.GetLongPress(Button.ToggleTV, LongPressMode.Triggered, 1f) || Input.GetKeyDown(KeyCode.Delete)) {
                if (selected.GetComponent<Selectable>().CanGrab) {
                    ObjectDestroyer.Destroy(selected.gameObject, default);
                }
            }
            if (longPressControl.GetLongPress(Button.ToggleTV, LongPressMode.Canceled, 1f)) {
                ToggleTVPressed = true;
            }
        } else if (InputManager.GetButtonDown(Button.ToggleTV)) {
            ToggleTVPressed = true;
        }
        // Gravity toggling needs something held plus a full chord on one input source: all six
        // named Oculus or SteamVR buttons, the five XInput buttons, or both Shift and both Control
        // keys.
        if (ObjectGrabber.carriedObject || HandGrabber.HandGrabbers[0]?.GrabbedObject || HandGrabber.HandGrabbers[1]?.GrabbedObject) {
            if ((PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.Oculus && (
                (OVRInput.Get(OVRInput.RawButton.LIndexTrigger, OVRInput.Controller.Active) &&
                OVRInput.Get(OVRInput.RawButton.RIndexTrigger, OVRInput.Controller.Active) &&
                OVRInput.Get(OVRInput.RawButton.LHandTrigger, OVRInput.Controller.Active) &&
                OVRInput.Get(OVRInput.RawButton.RHandTrigger, OVRInput.Controller.Active) &&
                OVRInput.Get(OVRInput.RawButton.LThumbstick, OVRInput.Controller.Active) &&
                OVRInput.Get(OVRInput.RawButton.RThumbstick, OVRInput.Controller.Active)))) ||
                (SteamVRInput.TouchMode && SteamVRInput.Get(SteamVRInput.TouchButton.LTrigger) &&
                SteamVRInput.Get(SteamVRInput.TouchButton.RTrigger) && SteamVRInput.Get(SteamVRInput.TouchButton.LGrip) &&
                SteamVRInput.Get(SteamVRInput.TouchButton.RGrip) && SteamVRInput.Get(SteamVRInput.TouchButton.LThumbstick) &&
                SteamVRInput.Get(SteamVRInput.TouchButton.RThumbstick)) ||
                (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.OpenVR && !SteamVRInput.TouchMode &&
                SteamVRInput.Get(SteamVRInput.Button.LGrip) && SteamVRInput.Get(SteamVRInput.Button.RGrip) &&
                SteamVRInput.Get(SteamVRInput.Button.LTrigger) && SteamVRInput.Get(SteamVRInput.Button.RTrigger) &&
                SteamVRInput.Get(SteamVRInput.Button.LMenu) && SteamVRInput.Get(SteamVRInput.Button.RMenu)) ||
                (XInput.Get(XInput.Button.LThumbstick) && XInput.Get(XInput.Button.RThumbstick) && XInput.Get(XInput.Button.LShoulder) && XInput.Get(XInput.Button.RShoulder) && XInput.Get(XInput.Button.LIndexTrigger)) ||
                (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.RightShift) && Input.GetKey(KeyCode.RightControl))) {
                // The timer counts while the chord is held; once it passes 1 second it is set to
                // -1, so the toggle fires once per hold and the timer stops until the chord is
                // released and reset to 0.
                if (gravityTimer > -1f) {
                    gravityTimer += Time.deltaTime;
                }
                if (gravityTimer > 1f) {
                    gravityTimer = -1f;
                    if (ObjectGrabber.carriedObject != null) {
                        // The mouse-carried object is toggled with hand index 0, while hand-held
                        // objects pass their own hand type and vibrate that hand.
                        NetworkPlayer.ToggleGravity(0, ObjectGrabber.carriedObject);
                    }
                    foreach (var grabber in HandGrabber.HandGrabbers) {
                        if (grabber != null && grabber.GrabbedObject != null) {
                            NetworkPlayer.ToggleGravity((int)grabber.HandType, grabber.GrabbedObject.gameObject);
                            VibrationManager.Vibrate(grabber.HandType, .8f, 90);
                        }
                    }
                }
            } else if (gravityTimer != 0f) {
                gravityTimer = 0f;
            }
        }
    }
    void FixedUpdate() {

        // Headless builds skip all movement outside the editor.
        if (GameManager.isHeadless && !Application.isEditor) {
            return;
        }
        // For Oculus, SetPositions runs first and applies the rotation, scale and teleport offset
        // left from the previous step; other SDKs apply them at the end of this step.
        if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.Oculus) {
            SetPositions();
        }
        rotation = Vector2.zero;
        heightDirection = 0f;
        if (!GameSystem.ControlledSystem) {
            // Snap turning adds whole SnapRotationValue steps only in VR without smooth rotation,
            // and each source is ignored while its modifier turns it into height control instead.
            if (PlayerVRSetup.VREnabled && !Settings.SmoothRotation && !InputManager.GetButton(Button.RotateObjectModifierB)) {
                rotation.x += snapTurnHand * Settings.SnapRotationValue;
                if (!InputManager.GetButton(Button.UberModifier)) {
                    rotation.x += snapTurnButton * Settings.SnapRotationValue;
                }
                if (!InputManager.GetButton(Button.HeightModifier)) {
                    rotation.x += snapTurnKey * Settings.SnapRotationValue;
                }
            }
            if (InputManager.GetButtonUp(Button.RotateObjectModifierB)) {
                // Releasing the modifier sets the timer back only 0.25 seconds, so height input
                // resumes 0.25 seconds later instead of the full 0.5.
                heightResetTime = Time.unscaledTime - .25f;
            }
            // Height input is ignored for 0.5 seconds after a HeightReset, so the press that reset
            // the height cannot also nudge it.
            if (Time.unscaledTime - heightResetTime > .5f) {
                if (PlayerVRSetup.VREnabled) {
                    // Teleport mode changes height in fixed 0.1 steps per press; otherwise the
                    // stick or the snap-turn buttons change it continuously at their value per
                    // second.
                    if (Settings.TeleportMode) {
                        if (((InputManager.GetButtonDown(Button.RDown) || XInput.GetDown(XInput.Button.RThumbstickDown)) && InputManager.GetButton(Button.UberModifier)) ||
                            (snapTurnButton < 0 && !InputManager.GetButton(Button.RotateObjectModifierB)) || (snapTurnKey < 0 && InputManager.GetButton(Button.HeightModifier))) {
                            heightDirection = -0.1f;
                        } else if (((InputManager.GetButtonDown(Button.RUp) || XInput.GetDown(XInput.Button.RThumbstickUp)) && InputManager.GetButton(Button.UberModifier)) ||
                            (snapTurnButton > 0 && !InputManager.GetButton(Button.RotateObjectModifierB)) || (snapTurnKey > 0 && InputManager.GetButton(Button.HeightModifier))) {
                            heightDirection = 0.1f;
                        }
                    } else {
                        if (InputManager.GetButton(Button.UberModifier)) {
                            heightDirection = InputManager.GetAnalog(Analog.RotateCameraVR).y * Time.deltaTime;
                        }
                        if (!InputManager.GetButton(Button.RotateObjectModifierB) && InputManager.GetButton(Button.HeightModifier)) {
                            if (InputManager.GetButton(Button.SnapTurnLeft)) {
                                heightDirection = -1 * Time.deltaTime;
                            } else if (InputManager.GetButton(Button.SnapTurnRight)) {
                                heightDirection = 1 * Time.deltaTime;
                            }
                        }
                    }
                } else {
                    if (!InputManager.GetButton(Button.RotateObjectModifierB)) {
                        if (InputManager.GetButton(Button.SnapTurnLeft)) {
                            heightDirection = -1 * Time.deltaTime;
                        } else if (InputManager.GetButton(Button.SnapTurnRight)) {
                            heightDirection = 1 * Time.deltaTime;
                        }
                    }
                }
            }
            if (InputManager.GetButton(Button.HeightReset)) {
                // The whole difference to the captured height goes into one step, so UpdateHeight
                // moves straight back, still subject to its collision check and clamp.
                heightDirection = initialHeight - PlayerVRSetup.HeightContainer.localPosition.y;
                heightResetTime = Time.unscaledTime;
            }
        }
        // The presses are consumed here, so one press from Update turns the player only once.
        snapTurnHand = snapTurnButton = snapTurnKey = 0;
        if (heightDirection != 0) {
            UpdateHeight();
        }
        // While RotateObjectModifierB is held and an object is carried, camera rotation is skipped
        // so that input can go to the object instead.
        if (!InputManager.GetButton(Button.RotateObjectModifierB) || !ObjectGrabber.carriedObject) {
            if (!PlayerVRSetup.VREnabled || Settings.SmoothRotation || Application.isEditor) {
                if (IsCursorLocked && !GameSystem.ControlledHasMouseInput && !PlayerVRSetup.VREnabled && !InputManager.GetButton(Button.RotateObjectModifierA)) {
                    rotation += mouseRotation * sensitivity;
                }
                if (!InputManager.GetButton(Button.UberModifier)) {
                    if (!PlayerVRSetup.VREnabled && (!GameSystem.ControlledSystem || GameSystem.ControlledHasLightgunInput)) {
                        // Stick input is scaled by sensitivity and then by the per-axis
                        // multiplier: a full (1, 1) tilt with sensitivity 3 gives (2.4, 1.8)
                        // degrees per step.
                        rotation += Vector2.Scale((InputManager.GetAnalog(Analog.RotateCameraController) * sensitivity), analogSensitivityMultiplier);
                    } else if (PlayerVRSetup.VREnabled && Settings.SmoothRotation &&
                        !InputManager.GetButton(Button.RotateObjectModifierB) && !HandPointer.RightIsPointing) {
                        if (!GameSystem.ControlledSystem) {
                            // Smooth VR turning uses only the stick's X; dividing by 3 cancels the
                            // default sensitivity of 3, so a full tilt gives 0.8 times
                            // SmoothRotationSpeed degrees per step.
                            rotation += Vector2.Scale(new Vector2(InputManager.GetAnalog(Analog.RotateCameraVR).x, 0f) * sensitivity * Settings.SmoothRotationSpeed / 3f, analogSensitivityMultiplier);
                        }
                        if (IsCursorLocked && (!GameSystem.ControlledSystem || !GameSystem.ControlledHasMouseInput) && !InputManager.GetButton(Button.RotateObjectModifierA)) {
                            rotation.x += mouseRotation.x * sensitivity;
                        }
                        if (!GameSystem.ControlledSystem && !InputManager.GetButton(Button.HeightModifier)) {
                            // snapTurnKey was already set to zero above, so this term is
                            // always zero here.
                            rotation.x += Time.deltaTime * snapTurnKey * 10f * sensitivity * Settings.SmoothRotationSpeed;
                        }
                    }
                }
            }
        }
        if (Settings.InvertCameraY) {
            rotation.y *= -1;
        }
        direction = Vector3.zero;
        if (!GameSystem.ControlledSystem) {
            if (InputManager.GetButton(Button.WalkForward)) {
                // Backward overrides forward when both are held, and left overrides right.
                direction.z = 1;
            }
            if (InputManager.GetButton(Button.WalkBackward)) {
                direction.z = -1;
            }
            if (InputManager.GetButton(Button.WalkLeft)) {
                direction.x = -1;
            } else if (InputManager.GetButton(Button.WalkRight)) {
                direction.x = 1;
            }
            if (!Settings.TeleportMode &&
                !InputManager.GetButton(Button.UberModifier) && !HandPointer.LeftIsPointing) {
                // The analog walk stick adds to the key direction, so the sum can pass 1; the
                // smoothed path below clamps each axis.
                Vector2 walk = InputManager.GetAnalog(Analog.Walk);
                direction.z += walk.y;
                direction.x += walk.x;
            }
            if (Input.GetKey(KeyCode.LeftAlt) || Input.GetMouseButton(2)) {
                // Holding Left Alt or the middle mouse button slows walking to 1 percent.
                direction *= 0.01f;
            }
        }
        if (Settings.InstantaneousAcceleration) {
            // The instant path copies the unclamped direction and skips maxSpeed, so speed equals
            // the input length.
            velocity = direction;
        } else {
            // The current world velocity is turned into head-yaw space so it can be blended with
            // the input direction, which is in the same space; the move below turns it back.
            velocity = Quaternion.Euler(0f, -head.rotation.eulerAngles.y, 0f) * rigidbody.velocity;
            for (int i = 0; i < 3; i++) {
                // Each axis moves a fraction acceleration * deltaTime of the way toward its target
                // each step; in FixedUpdate deltaTime is the fixed step, so with 0.02 and
                // acceleration 6 it closes 12 percent of the gap. Y always aims at 0 because
                // direction.y is never set.
                velocity[i] = Mathf.Lerp(velocity[i], Mathf.Clamp(direction[i], -1f, 1f) * maxSpeed, acceleration * Time.deltaTime);
                if (Mathf.Abs(velocity[i]) < 0.0001f) {
                    velocity[i] = 0f;
                }
            }
        }
        newScale = Vector3.zero;
        // A scale request turns into a teleport to the head's current position, so the head stays
        // in place after the rig is rescaled, and the screen fade hides the jump.
        if (ScaleTarget != 0f) {
            newScale = Vector3.one * ScaleTarget;
            ScaleTarget = 0f;
            TeleportTarget = head.position;
            ScreenFader.ForceFade();
        }
        teleportOffset = Vector3.zero;
        if (TeleportTarget != Vector3.zero) {
            if (newScale != Vector3.zero) {
                // The new scale is applied only long enough to measure where the head would be,
                // then the old scale is restored; SetPositions applies the new scale for real.
                Vector3 oldScale = transform.localScale;
                transform.localScale = newScale;
                teleportOffset = TeleportTarget - head.position;
                transform.localScale = oldScale;
            } else {
                teleportOffset = TeleportTarget - head.position;
            }
            // Only the horizontal offset is kept, so a teleport never changes height.
            teleportOffset.y = 0f;
            TeleportTarget = Vector3.zero;
        }
        //move player when local
        rigidbody.velocity = Quaternion.Euler(0f, head.rotation.eulerAngles.y, 0f) * velocity;
        if (PlayerVRSetup.VREnabled) {
            // The predicted pose is the rig's position advanced by one step of velocity plus any
            // teleport, turned about the head by this step's yaw and pitch.
            preTransform.position = rotationTransform.position + rigidbody.velocity * Time.deltaTime + teleportOffset;
            preTransform.rotation = rotationTransform.rotation;
            preTransform.RotateAround(head.position, Vector3.up, rotation.x);
            preTransform.RotateAround(head.position, head.right, -rotation.y);
            //compensate for height loss without recentering
            if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.Oculus) {
                // Oculus measures the height change from the captured initial height; other SDKs
                // measure it from the container's current local height. Both are multiplied by the
                // player scale.
                preTransform.position += Vector3.up * (heightContainerPosition.y - initialHeight) * PlayerVRSetup.PlayerScale;
            } else {
                preTransform.position += Vector3.up * (heightContainerPosition.y - PlayerVRSetup.HeightContainer.localPosition.y) * PlayerVRSetup.PlayerScale;
            }
        }
        if (PlayerVRSetup.VRMode != PlayerVRSetup.VRSDK.Oculus) {
            SetPositions();
        }
        // The ghost follows the head only in X and Z, at a fixed height of 0.1; its velocity is
        // 100 times the gap, so a 0.05 gap gives a speed of 5.
        Vector3 headPosition = new Vector3(head.position.x, .1f, head.position.z);
        Vector3 deltaPosition = headPosition - ghost.position;
        //move ghost & body
        ghost.rotation = Quaternion.identity;
        ghost.velocity = deltaPosition * 100f;
        if (PlayerVRSetup.VREnabled) {
            //teleport stuff, velocity is more important than position
            if (deltaPosition.sqrMagnitude > .075f) {
                ghost.velocity = Vector3.zero;
                ghost.position = headPosition;
            }
        }
        // The body copies the ghost's X and Z at the same fixed height and stays upright.
        body.position = new Vector3(ghost.transform.position.x, .1f, ghost.transform.position.z);
        body.rotation = Quaternion.identity;
        //recenter cursor
        if (!Application.isEditor && PlayerVRSetup.VREnabled && IsCursorLocked && WindowManager.IsActive()) {
            WindowManager.RecenterCursor();
        }
        // Cleared after use, so the same mouse sample is not applied again if two fixed steps run
        // before the next Update.
        mouseRotation = Vector2.zero;
    }
    void SetPositions() {
        //scaling
        if (newScale != Vector3.zero) {
            transform.localScale = newScale;
            // Height is sent to the menu only after two seconds since the level loaded, so
            // rescaling during loading does not do it.
            if (Time.timeSinceLevelLoad > 2f) {
                MainMenu.UpdateHeight();
            }
        }
        // Yaw turns around world up and pitch around the head's right axis, both pivoting on the
        // head so it does not slide.
        rotationTransform.RotateAround(head.position, Vector3.up, rotation.x);
        rotationTransform.RotateAround(head.position, head.right, -rotation.y);
        // Outside VR, a pitch that leaves the rig's up axis almost level or upside down (dot with
        // world up below 0.02, about 89 degrees) is undone, so the camera cannot flip over.
        if (!PlayerVRSetup.VREnabled && Vector3.Dot(rotationTransform.up, Vector3.up) < 0.02f) {
            rotationTransform.RotateAround(head.position, head.right, rotation.y);
        }
        if (teleportOffset != Vector3.zero) {
            rigidbody.position += teleportOffset;
        }
        //prevent bob from recenter
        Vector3 current = PlayerVRSetup.HeightContainer.localPosition;
        // Only Y is overwritten with the stored height; X and Z of the container are kept.
        current.y = heightContainerPosition.y;
        PlayerVRSetup.HeightContainer.localPosition = current;
    }
    void UpdateHeight() {
        Vector3 resize = Vector3.up * heightDirection;
        // position is the container's world position after the move and is only used as the far
        // end of the collision check.
        Vector3 position = PlayerVRSetup.HeightContainer.position + resize;
        Vector3 local = PlayerVRSetup.HeightContainer.localPosition + resize;
        // Outside VR, a capsule of radius 0.1 from the current to the new position is tested
        // against heightColliderMask, and a blocked move is not stored; VR skips the test.
        if (PlayerVRSetup.VREnabled || !Physics.CheckCapsule(PlayerVRSetup.HeightContainer.position, position, .1f, heightColliderMask.value)) {
            heightContainerPosition = local;
        }
        // Out-of-range heights are clamped and stored even when the capsule test blocked the move:
        // outside VR a target of 2.05 becomes 2, and in VR -0.6 becomes -0.5.
        if (local.y < heightMin || local.y > heightMax) {
            local.y = Mathf.Clamp(local.y, heightMin, heightMax);
            heightContainerPosition = local;
        }
    }
    public static void SetLockedCursor(bool locked, bool temp = false, bool autoLocking = false) {
        // After quit has started, all changes are ignored so the cursor stays released.
        if (isQuitting) {
            return;
        }
        if (autoLocking) {
            // An automatic lock notes whether the cursor was unlocked before, and the matching
            // automatic unlock then keeps an earlier manual lock: manually locked, auto-lock, then
            // auto-unlock leaves it locked; unlocked, auto-lock, then auto-unlock leaves it
            // unlocked.
            if (locked) {
                autoLocked = !isCursorLocked;
            } else {
                locked = !autoLocked && isCursorLocked;
                autoLocked = false;
            }
        } else {
            // Any manual call forgets the automatic lock, so a later automatic unlock cannot
            // restore an older state.
            autoLocked = false;
        }
        if (temp) {
            isCursorTempLocked = locked;
        } else {
            isCursorLocked = locked;
        }
        // The effective lock is the lasting or the temporary flag; while either is set, a mouse-up
        // is sent first and the cursor is hidden and confined.
        if (IsCursorLocked) {
            WindowManager.SendMouseUp();
        }
        Cursor.visible = !IsCursorLocked;
        Cursor.lockState = IsCursorLocked ? CursorLockMode.Locked : CursorLockMode.None;
    }
    private void OnApplicationQuit() {
        // Sets the flag first so later SetLockedCursor calls cannot lock the cursor again, then
        // releases and shows it.
        isQuitting = true;
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
    }
}
