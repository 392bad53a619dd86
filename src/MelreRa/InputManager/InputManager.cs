/*
 * Maps abstract game actions to physical inputs from keyboard, mouse, XInput gamepads, Oculus
 * Touch controllers and SteamVR controllers, and reports them as pressed this frame, held,
 * released this frame, or as 2D analog vectors. The three public button queries differ only in
 * which set of static device delegates (down, held or up) they pass into one shared binding
 * switch, so each binding is written once for all three. Every query first requires
 * PlayerVRSetup.HasInputFocus. While NetplayMenu.IsFocusingInputField is set, keyboard bindings
 * that go through the delegate are blanked so typing does not trigger actions. Some bindings
 * re-enter the class through GetButton to require a held pointer or modifier alongside another
 * input.
 */
using UnityEngine;

namespace MelreRa.InputManager
{
	public class InputManager
	{
		/// <summary>
		/// Each delegate type matches the signature of one device library's query methods, so the
		/// Get, GetDown and GetUp method groups of that library can all be stored in fields of the
		/// same type and swapped as arguments.
		/// </summary>
		private delegate bool GetXInputButtonDelegate(XInput.Button button);
		/// <summary>
		/// Edge-triggered "went down this frame" family, one field per device type; GetButtonDown
		/// passes this family to GetButtonGeneric.
		/// </summary>
		private static GetXInputButtonDelegate getDownXInputButtonDelegate = XInput.GetDown;
		private delegate bool GetKeyDelegate(KeyCode key);
		private static GetKeyDelegate getDownKeyDelegate = Input.GetKeyDown;
		private delegate bool GetMouseButtonDelegate(int button);
		private static GetMouseButtonDelegate getDownMouseButtonDelegate = Input.GetMouseButtonDown;
		/// <summary>
		/// The default controller on the delegate is only used if a caller omits that argument;
		/// every call in GetButtonGeneric passes a controller explicitly, mostly Touch and LTouch
		/// for ToggleMenu.
		/// </summary>
		private delegate bool GetOVRButtonDelegate(OVRInput.RawButton button, OVRInput.Controller controller = OVRInput.Controller.Touch);
		private static GetOVRButtonDelegate getDownOVRButtonDelegate = OVRInput.GetDown;
		private delegate bool GetSteamTouchInputButtonDelegate(SteamVRInput.TouchButton button);
		private static GetSteamTouchInputButtonDelegate getDownSteamTouchInputButtonDelegate = SteamVRInput.GetDown;
		private delegate bool GetSteamVRInputButtonDelegate(SteamVRInput.Button button);
		private static GetSteamVRInputButtonDelegate getDownSteamVRInputButtonDelegate = SteamVRInput.GetDown;

		/// <summary>
		/// Level-triggered "currently held" family, used by GetButton and so also by every nested
		/// GetButton call inside GetButtonGeneric.
		/// </summary>
		private static GetXInputButtonDelegate getXInputButtonDelegate = XInput.Get;
		private static GetKeyDelegate getKeyDelegate = Input.GetKey;
		private static GetMouseButtonDelegate getMouseButtonDelegate = Input.GetMouseButton;
		private static GetOVRButtonDelegate getOVRButtonDelegate = OVRInput.Get;
		private static GetSteamTouchInputButtonDelegate getSteamTouchInputButtonDelegate = SteamVRInput.Get;
		private static GetSteamVRInputButtonDelegate getSteamVRInputButtonDelegate = SteamVRInput.Get;

		/// <summary>
		/// Edge-triggered "released this frame" family, used by GetButtonUp.
		/// </summary>
		private static GetXInputButtonDelegate getUpXInputButtonDelegate = XInput.GetUp;
		private static GetKeyDelegate getUpKeyDelegate = Input.GetKeyUp;
		private static GetMouseButtonDelegate getUpMouseButtonDelegate = Input.GetMouseButtonUp;
		private static GetOVRButtonDelegate getUpOVRButtonDelegate = OVRInput.GetUp;
		private static GetSteamTouchInputButtonDelegate getUpSteamTouchInputButtonDelegate = SteamVRInput.GetUp;
		private static GetSteamVRInputButtonDelegate getUpSteamVRInputButtonDelegate = SteamVRInput.GetUp;

		private static GetKeyDelegate getKeyDelegateDummy = (key) =>
		{
			return false;
		};

		/// <summary>
		/// The &amp;&amp; short-circuits, so without input focus no device is queried at all and
		/// the result is false.
		/// </summary>
		public static bool GetButtonDown(Button button)
		{
			return PlayerVRSetup.HasInputFocus && GetButtonGeneric(getDownXInputButtonDelegate, getDownKeyDelegate, getDownMouseButtonDelegate, getDownOVRButtonDelegate, getDownSteamTouchInputButtonDelegate, getDownSteamVRInputButtonDelegate, button);
		}

		/// <summary>
		/// Besides being public, this is what GetButtonGeneric calls for pointer and modifier
		/// conditions, so those conditions are always held-state even when the outer query is
		/// GetButtonDown or GetButtonUp.
		/// </summary>
		public static bool GetButton(Button button)
		{
			return PlayerVRSetup.HasInputFocus && GetButtonGeneric(getXInputButtonDelegate, getKeyDelegate, getMouseButtonDelegate, getOVRButtonDelegate, getSteamTouchInputButtonDelegate, getSteamVRInputButtonDelegate, button);
		}

		public static bool GetButtonUp(Button button)
		{
			return PlayerVRSetup.HasInputFocus && GetButtonGeneric(getUpXInputButtonDelegate, getUpKeyDelegate, getUpMouseButtonDelegate, getUpOVRButtonDelegate, getUpSteamTouchInputButtonDelegate, getUpSteamVRInputButtonDelegate, button);
		}

		/// <summary>
		/// Returns a stick or mouse vector for the requested analog action, or Vector2.zero without
		/// input focus or for an unlisted action.
		/// </summary>
		public static Vector2 GetAnalog(Analog analog)
		{
			if (!PlayerVRSetup.HasInputFocus)
				return Vector2.zero;
			Vector2 stickVector = Vector2.zero;
			switch (analog)
			{
				// The gamepad left stick is always read, then at most one VR source is merged in,
				// because the if/else-if chain stops at the first match: Oculus first, then
				// SteamVR touch mode, then OpenVR touchpads.
				case Analog.Walk:
					stickVector = XInput.Get(XInput.Axis.LThumbstick);
					if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.Oculus)
						stickVector = CalculateAbsMax(stickVector, OVRInput.Get(OVRInput.RawAxis2D.LThumbstick, OVRInput.Controller.Touch));
					else if (SteamVRInput.TouchMode)
						stickVector = CalculateAbsMax(stickVector, SteamVRInput.GetAnalog(HandType.Left));
					else if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.OpenVR && !SteamVRInput.Get(SteamVRInput.Button.RMenu))
						stickVector = CalculateAbsMax(stickVector, SteamVRInput.GetViveTouchpadAxis(HandType.Left));
					return stickVector;
				// Raw mouse delta for this frame, taken from Unity's "Mouse X" and "Mouse Y" axes;
				// RotateObjectMouse below returns the same values.
				case Analog.RotateCameraMouse:
					return new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
				// Camera and object rotation on a gamepad share the right stick, with no VR source
				// merged in.
				case Analog.RotateCameraController:
				case Analog.RotateObjectController:
					return XInput.Get(XInput.Axis.RThumbstick);
				// Mirror of Walk for the right hand, with the OpenVR right touchpad suppressed
				// while the left menu button is held.
				case Analog.RotateCameraVR:
					stickVector = XInput.Get(XInput.Axis.RThumbstick);

					if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.Oculus)
						stickVector = CalculateAbsMax(stickVector, OVRInput.Get(OVRInput.RawAxis2D.RThumbstick, OVRInput.Controller.Touch));
					else if (SteamVRInput.TouchMode)
						stickVector = CalculateAbsMax(stickVector, SteamVRInput.GetAnalog(HandType.Right));
					else if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.OpenVR && !SteamVRInput.Get(SteamVRInput.Button.LMenu))
						stickVector = CalculateAbsMax(stickVector, SteamVRInput.GetViveTouchpadAxis(HandType.Right));
					return stickVector;
				case Analog.RotateObjectMouse:
					return new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
				// Scroll wheel delta is placed on the y component, with x always 0.
				case Analog.ApproximateObject:
					return new Vector2(0, Input.GetAxis("Mouse ScrollWheel"));
				default:
					return Vector2.zero;
			}
		}

		/// <summary>
		/// Evaluates one abstract button against whichever delegate family the caller passed;
		/// bindings for several devices are joined with ||, so any one device satisfies the action
		/// and later devices are not queried once an earlier one returns true.
		/// </summary>
		private static bool GetButtonGeneric(GetXInputButtonDelegate getXInputButtonMethod, GetKeyDelegate getKeyMethod, GetMouseButtonDelegate getMouseButtonMethod, GetOVRButtonDelegate getOVRButtonMethod, GetSteamTouchInputButtonDelegate getSteamTouchInputButtonMethod, GetSteamVRInputButtonDelegate getSteamVRInputButtonMethod, Button button)
		{
			// Only the local parameter is replaced, so the static keyboard delegates stay intact
			// for later calls. Keys read directly with Input.GetKey further down are not affected.
			if (NetplayMenu.IsFocusingInputField)
				getKeyMethod = getKeyDelegateDummy;
			switch (button)
			{
				//Movement/Camera
				case Button.SnapTurnLeft:
					return getKeyMethod(KeyCode.Q) || getXInputButtonMethod(XInput.Button.LShoulder);
				case Button.SnapTurnRight:
					return getKeyMethod(KeyCode.E) || getXInputButtonMethod(XInput.Button.RShoulder);
				case Button.WalkForward:
					return getKeyMethod(KeyCode.W);
				case Button.WalkBackward:
					return getKeyMethod(KeyCode.S);
				case Button.WalkLeft:
					return getKeyMethod(KeyCode.A);
				case Button.WalkRight:
					return getKeyMethod(KeyCode.D);
				case Button.DisengageSystem:
					// Apart from Space, which goes through the passed keyboard delegate, every
					// term here queries held state directly. GetButtonDown(DisengageSystem) is
					// therefore true on every frame both gamepad thumbsticks are held, not only
					// the first. The lightgun flag decides whether SteamVR needs both grips or
					// both menu buttons.
					return (XInput.Get(XInput.Button.LThumbstick) && XInput.Get(XInput.Button.RThumbstick)) || (getKeyMethod(KeyCode.Space) && (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))) || (OVRInput.Get(OVRInput.RawButton.LThumbstick, OVRInput.Controller.Active) && OVRInput.Get(OVRInput.RawButton.RThumbstick, OVRInput.Controller.Active)) || (SteamVRInput.Get(SteamVRInput.TouchButton.LThumbstick) && SteamVRInput.Get(SteamVRInput.TouchButton.RThumbstick)) || (!GameSystem.ControlledHasLightgunInput && (SteamVRInput.Get(SteamVRInput.Button.LGrip) && SteamVRInput.Get(SteamVRInput.Button.RGrip))) || (GameSystem.ControlledHasLightgunInput && SteamVRInput.Get(SteamVRInput.Button.LMenu) && SteamVRInput.Get(SteamVRInput.Button.RMenu));
				case Button.DisengageSystemAlt:
					// Same as DisengageSystem except that the gamepad combination also needs both
					// index triggers and the Oculus check uses the Touch controller rather than
					// the active one.
					return (XInput.Get(XInput.Button.LThumbstick) && XInput.Get(XInput.Button.RThumbstick) && XInput.Get(XInput.Button.LIndexTrigger) && XInput.Get(XInput.Button.RIndexTrigger)) || (getKeyMethod(KeyCode.Space) && (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))) || (OVRInput.Get(OVRInput.RawButton.LThumbstick, OVRInput.Controller.Touch) && OVRInput.Get(OVRInput.RawButton.RThumbstick, OVRInput.Controller.Touch)) || (SteamVRInput.Get(SteamVRInput.TouchButton.LThumbstick) && SteamVRInput.Get(SteamVRInput.TouchButton.RThumbstick)) || (!GameSystem.ControlledHasLightgunInput && (SteamVRInput.Get(SteamVRInput.Button.LGrip) && SteamVRInput.Get(SteamVRInput.Button.RGrip))) || (GameSystem.ControlledHasLightgunInput && SteamVRInput.Get(SteamVRInput.Button.LMenu) && SteamVRInput.Get(SteamVRInput.Button.RMenu));
				case Button.EngageSystem:
					// VR engagement needs the hand's pointer trigger held (via GetButton) plus
					// that hand's face button or pad-down in the passed family. For example, with
					// the left pointer held, GetButtonDown fires on the frame Oculus X goes down.
					// Space counts only while neither Ctrl key is held, which keeps it apart from
					// the Ctrl+Space disengage binding.
					return getXInputButtonMethod(XInput.Button.A) || (getKeyMethod(KeyCode.Space) && !Input.GetKey(KeyCode.LeftControl) && !Input.GetKey(KeyCode.RightControl)) || (GetButton(Button.HandPointerLeft) && (getOVRButtonMethod(OVRInput.RawButton.X, OVRInput.Controller.Touch) || getSteamTouchInputButtonMethod(SteamVRInput.TouchButton.X) || (getSteamVRInputButtonMethod(SteamVRInput.Button.LPadDown) && !SteamVRInput.Get(SteamVRInput.Button.RMenu)))) || (GetButton(Button.HandPointerRight) && (getOVRButtonMethod(OVRInput.RawButton.A, OVRInput.Controller.Touch) || getSteamTouchInputButtonMethod(SteamVRInput.TouchButton.A) || (getSteamVRInputButtonMethod(SteamVRInput.Button.RPadDown) && !SteamVRInput.Get(SteamVRInput.Button.LMenu))));
				case Button.RotateObjectModifierA:
					return getKeyMethod(KeyCode.LeftControl) || getXInputButtonMethod(XInput.Button.LShoulder) || getXInputButtonMethod(XInput.Button.RShoulder);
				case Button.RotateObjectModifierB:
					return getKeyMethod(KeyCode.LeftShift) || getXInputButtonMethod(XInput.Button.LIndexTrigger);
				case Button.HeightModifier:
					// Inside the Unity editor either Ctrl key also acts as the height modifier, in
					// addition to left Alt and the left stick click.
					return getKeyMethod(KeyCode.LeftAlt) || (Application.isEditor && (getKeyMethod(KeyCode.LeftControl) || getKeyMethod(KeyCode.RightControl))) || getXInputButtonMethod(XInput.Button.LThumbstick);
				case Button.HeightReset:
					// Both keys go through the same delegate, so with GetButtonDown the Q and E
					// presses must both land in the same frame. The shoulder pair is ignored while
					// RotateObjectModifierB is held, and the VR reset needs UberModifier held plus
					// the right stick click or right pad.
					return (getKeyMethod(KeyCode.Q) && getKeyMethod(KeyCode.E)) || (getXInputButtonMethod(XInput.Button.LShoulder) && getXInputButtonMethod(XInput.Button.RShoulder) && !GetButton(Button.RotateObjectModifierB)) || (GetButton(Button.UberModifier) && (getOVRButtonMethod(OVRInput.RawButton.RThumbstick, OVRInput.Controller.Touch) || getSteamTouchInputButtonMethod(SteamVRInput.TouchButton.RThumbstick) || getSteamVRInputButtonMethod(SteamVRInput.Button.RPadRight)));
				case Button.GrabObject:
					return getXInputButtonMethod(XInput.Button.X) || getKeyMethod(KeyCode.X);
				case Button.ThrowObject:
					return getXInputButtonMethod(XInput.Button.RIndexTrigger) || getKeyMethod(KeyCode.Z);
				case Button.ToggleTV:
					return getXInputButtonMethod(XInput.Button.B) || getKeyMethod(KeyCode.C) || (GetButton(Button.HandPointerLeft) && (getOVRButtonMethod(OVRInput.RawButton.Y, OVRInput.Controller.Touch) || getSteamTouchInputButtonMethod(SteamVRInput.TouchButton.Y) || getSteamVRInputButtonMethod(SteamVRInput.Button.LPadRight)));
				case Button.ChangeCable:
					return getKeyMethod(KeyCode.F) || getXInputButtonMethod(XInput.Button.Y) || getOVRButtonMethod(OVRInput.RawButton.B, OVRInput.Controller.Touch) || getSteamTouchInputButtonMethod(SteamVRInput.TouchButton.B) || getSteamVRInputButtonMethod(SteamVRInput.Button.RPadLeft);
				case Button.LockCursor:
					// Mouse button 1 is Unity's right mouse button.
					return getMouseButtonMethod(1);
				case Button.ToggleLockCursor:
					return getKeyMethod(KeyCode.BackQuote);
				case Button.TeleportKey:
					return getKeyMethod(KeyCode.T);
				case Button.TeleportForward:
					// The gamepad thumbstick direction is queried as a digital button through
					// XInput.
					return getXInputButtonMethod(XInput.Button.LThumbstickUp);
				case Button.TeleportBack:
					return getXInputButtonMethod(XInput.Button.LThumbstickDown);
				case Button.TeleportForwardLeft:
					// These VR teleport bindings use the same inputs as LUp/LDown and RUp/RDown
					// below, so a caller that checks both will see both true together.
					return getOVRButtonMethod(OVRInput.RawButton.LThumbstickUp, OVRInput.Controller.Touch) || getSteamTouchInputButtonMethod(SteamVRInput.TouchButton.LDpadUp) || getSteamVRInputButtonMethod(SteamVRInput.Button.LPadUp);
				case Button.TeleportBackLeft:
					return getOVRButtonMethod(OVRInput.RawButton.LThumbstickDown, OVRInput.Controller.Touch) || getSteamTouchInputButtonMethod(SteamVRInput.TouchButton.LDpadDown) || getSteamVRInputButtonMethod(SteamVRInput.Button.LPadDown);
				case Button.TeleportForwardRight:
					return getOVRButtonMethod(OVRInput.RawButton.RThumbstickUp, OVRInput.Controller.Touch) || getSteamTouchInputButtonMethod(SteamVRInput.TouchButton.RDpadUp) || getSteamVRInputButtonMethod(SteamVRInput.Button.RPadUp);
				case Button.TeleportBackRight:
					return getOVRButtonMethod(OVRInput.RawButton.RThumbstickDown, OVRInput.Controller.Touch) || getSteamTouchInputButtonMethod(SteamVRInput.TouchButton.RDpadDown) || getSteamVRInputButtonMethod(SteamVRInput.Button.RPadDown);
				case Button.LUp:
					return getKeyMethod(KeyCode.UpArrow) || getXInputButtonMethod(XInput.Button.DpadUp) || getOVRButtonMethod(OVRInput.RawButton.LThumbstickUp, OVRInput.Controller.Touch) || getSteamTouchInputButtonMethod(SteamVRInput.TouchButton.LDpadUp) || getSteamVRInputButtonMethod(SteamVRInput.Button.LPadUp);
				case Button.LDown:
					return getKeyMethod(KeyCode.DownArrow) || getXInputButtonMethod(XInput.Button.DpadDown) || getOVRButtonMethod(OVRInput.RawButton.LThumbstickDown, OVRInput.Controller.Touch) || getSteamTouchInputButtonMethod(SteamVRInput.TouchButton.LDpadDown) || getSteamVRInputButtonMethod(SteamVRInput.Button.LPadDown);
				case Button.LLeft:
					return getKeyMethod(KeyCode.LeftArrow) || getXInputButtonMethod(XInput.Button.DpadLeft) || getOVRButtonMethod(OVRInput.RawButton.LThumbstickLeft, OVRInput.Controller.Touch) || getSteamTouchInputButtonMethod(SteamVRInput.TouchButton.LDpadLeft) || getSteamVRInputButtonMethod(SteamVRInput.Button.LPadLeft);
				case Button.LRight:
					return getKeyMethod(KeyCode.RightArrow) || getXInputButtonMethod(XInput.Button.DpadRight) || getOVRButtonMethod(OVRInput.RawButton.LThumbstickRight, OVRInput.Controller.Touch) || getSteamTouchInputButtonMethod(SteamVRInput.TouchButton.LDpadRight) || getSteamVRInputButtonMethod(SteamVRInput.Button.LPadRight);
				case Button.RUp:
					return getOVRButtonMethod(OVRInput.RawButton.RThumbstickUp, OVRInput.Controller.Touch) || getSteamTouchInputButtonMethod(SteamVRInput.TouchButton.RDpadUp) || getSteamVRInputButtonMethod(SteamVRInput.Button.RPadUp);
				case Button.RDown:
					return getOVRButtonMethod(OVRInput.RawButton.RThumbstickDown, OVRInput.Controller.Touch) || getSteamTouchInputButtonMethod(SteamVRInput.TouchButton.RDpadDown) || getSteamVRInputButtonMethod(SteamVRInput.Button.RPadDown);
				case Button.RLeft:
					return getOVRButtonMethod(OVRInput.RawButton.RThumbstickLeft, OVRInput.Controller.Touch) || getSteamTouchInputButtonMethod(SteamVRInput.TouchButton.RDpadLeft) || getSteamVRInputButtonMethod(SteamVRInput.Button.RPadLeft);
				case Button.RRight:
					return getOVRButtonMethod(OVRInput.RawButton.RThumbstickRight, OVRInput.Controller.Touch) || getSteamTouchInputButtonMethod(SteamVRInput.TouchButton.RDpadRight) || getSteamVRInputButtonMethod(SteamVRInput.Button.RPadRight);
				case Button.ToggleMenu:
					// Oculus Start is read from the left Touch controller only. SteamVR Y and the
					// menu buttons open the menu only while the pointer trigger is released,
					// because Y with the left pointer held is ToggleTV and the pads with a pointer
					// held feed other actions.
					return getKeyMethod(KeyCode.Tab) || getXInputButtonMethod(XInput.Button.Start) || getOVRButtonMethod(OVRInput.RawButton.Start, OVRInput.Controller.LTouch) || (getSteamTouchInputButtonMethod(SteamVRInput.TouchButton.Y) && !GetButton(Button.HandPointerLeft)) || ((getSteamVRInputButtonMethod(SteamVRInput.Button.LMenu) || getSteamVRInputButtonMethod(SteamVRInput.Button.RMenu)) && !GetButton(Button.HandPointerLeft) && !GetButton(Button.HandPointerRight));
				case Button.MenuOK:
					// Mouse button 0 is Unity's left mouse button.
					return getMouseButtonMethod(0) || getKeyMethod(KeyCode.Space) || getXInputButtonMethod(XInput.Button.A);
				case Button.MenuOKLeft:
					return getOVRButtonMethod(OVRInput.RawButton.LIndexTrigger, OVRInput.Controller.Touch) || getOVRButtonMethod(OVRInput.RawButton.X, OVRInput.Controller.Touch) || getSteamTouchInputButtonMethod(SteamVRInput.TouchButton.LTrigger) || getSteamTouchInputButtonMethod(SteamVRInput.TouchButton.X) || getSteamVRInputButtonMethod(SteamVRInput.Button.LTrigger) || getSteamVRInputButtonMethod(SteamVRInput.Button.LGrip);
				case Button.MenuOKRight:
					return getOVRButtonMethod(OVRInput.RawButton.RIndexTrigger, OVRInput.Controller.Touch) || getOVRButtonMethod(OVRInput.RawButton.A, OVRInput.Controller.Touch) || getSteamTouchInputButtonMethod(SteamVRInput.TouchButton.RTrigger) || getSteamTouchInputButtonMethod(SteamVRInput.TouchButton.A) || getSteamVRInputButtonMethod(SteamVRInput.Button.RTrigger) || getSteamVRInputButtonMethod(SteamVRInput.Button.RGrip);
				case Button.ActionLeft:
					return getOVRButtonMethod(OVRInput.RawButton.X, OVRInput.Controller.Touch) || getSteamTouchInputButtonMethod(SteamVRInput.TouchButton.X) || getSteamVRInputButtonMethod(SteamVRInput.Button.LPadDown);
				case Button.ActionRight:
					return getOVRButtonMethod(OVRInput.RawButton.A, OVRInput.Controller.Touch) || getSteamTouchInputButtonMethod(SteamVRInput.TouchButton.A) || getSteamVRInputButtonMethod(SteamVRInput.Button.RPadDown);
				case Button.GrabObjectLeft:
					return getOVRButtonMethod(OVRInput.RawButton.LHandTrigger, OVRInput.Controller.Touch) || getSteamTouchInputButtonMethod(SteamVRInput.TouchButton.LGrip) || getSteamVRInputButtonMethod(SteamVRInput.Button.LTrigger);
				case Button.GrabObjectRight:
					return getOVRButtonMethod(OVRInput.RawButton.RHandTrigger, OVRInput.Controller.Touch) || getSteamTouchInputButtonMethod(SteamVRInput.TouchButton.RGrip) || getSteamVRInputButtonMethod(SteamVRInput.Button.RTrigger);
				case Button.DistantGrabLeft:
					// The pointer check is held-state, while the grab itself is re-evaluated with
					// the caller's delegate family. So GetButtonDown(DistantGrabLeft) means the
					// grip went down this frame while the left pointer was already held.
					return GetButton(Button.HandPointerLeft) && GetButtonGeneric(getXInputButtonMethod, getKeyMethod, getMouseButtonMethod, getOVRButtonMethod, getSteamTouchInputButtonMethod, getSteamVRInputButtonMethod, Button.GrabObjectLeft);
				case Button.DistantGrabRight:
					return GetButton(Button.HandPointerRight) && GetButtonGeneric(getXInputButtonMethod, getKeyMethod, getMouseButtonMethod, getOVRButtonMethod, getSteamTouchInputButtonMethod, getSteamVRInputButtonMethod, Button.GrabObjectRight);
				case Button.HandPointerLeft:
					// The pointer bindings do not call back into GetButton, so the nested calls
					// from other cases always terminate after one level.
					return getOVRButtonMethod(OVRInput.RawButton.LIndexTrigger, OVRInput.Controller.Touch) || getSteamTouchInputButtonMethod(SteamVRInput.TouchButton.LTrigger) || getSteamVRInputButtonMethod(SteamVRInput.Button.LGrip);
				case Button.HandPointerRight:
					return getOVRButtonMethod(OVRInput.RawButton.RIndexTrigger, OVRInput.Controller.Touch) || getSteamTouchInputButtonMethod(SteamVRInput.TouchButton.RTrigger) || getSteamVRInputButtonMethod(SteamVRInput.Button.RGrip);
				case Button.VolumeUp:
					// Gamepad d-pad or arrow keys adjust volume directly. VR volume needs a
					// pointer held, and on OpenVR also the opposite hand's menu button, the same
					// condition under which GetAnalog stops using that touchpad for movement.
					return getXInputButtonMethod(XInput.Button.DpadUp) || getKeyMethod(KeyCode.UpArrow) || (GetButton(Button.HandPointerLeft) && (getOVRButtonMethod(OVRInput.RawButton.LThumbstickUp, OVRInput.Controller.Touch) || getSteamTouchInputButtonMethod(SteamVRInput.TouchButton.LDpadUp) || (getSteamVRInputButtonMethod(SteamVRInput.Button.LPadUp) && SteamVRInput.Get(SteamVRInput.Button.RMenu)))) || (GetButton(Button.HandPointerRight) && (getOVRButtonMethod(OVRInput.RawButton.RThumbstickUp, OVRInput.Controller.Touch) || getSteamTouchInputButtonMethod(SteamVRInput.TouchButton.RDpadUp) || (getSteamVRInputButtonMethod(SteamVRInput.Button.RPadUp) && SteamVRInput.Get(SteamVRInput.Button.LMenu))));
				case Button.VolumeDown:
					return getXInputButtonMethod(XInput.Button.DpadDown) || getKeyMethod(KeyCode.DownArrow) || (GetButton(Button.HandPointerLeft) && (getOVRButtonMethod(OVRInput.RawButton.LThumbstickDown, OVRInput.Controller.Touch) || getSteamTouchInputButtonMethod(SteamVRInput.TouchButton.LDpadDown) || (getSteamVRInputButtonMethod(SteamVRInput.Button.LPadDown) && SteamVRInput.Get(SteamVRInput.Button.RMenu)))) || (GetButton(Button.HandPointerRight) && (getOVRButtonMethod(OVRInput.RawButton.RThumbstickDown, OVRInput.Controller.Touch) || getSteamTouchInputButtonMethod(SteamVRInput.TouchButton.RDpadDown) || (getSteamVRInputButtonMethod(SteamVRInput.Button.RPadDown) && SteamVRInput.Get(SteamVRInput.Button.LMenu))));
				case Button.Resync:
					// Every combination except F9 needs two inputs at once. With GetButtonDown
					// both must go down in the same frame, since both halves use the passed
					// delegate.
					return getKeyMethod(KeyCode.F9) || (getXInputButtonMethod(XInput.Button.Back) && getXInputButtonMethod(XInput.Button.RIndexTrigger)) || (getOVRButtonMethod(OVRInput.RawButton.X, OVRInput.Controller.Touch) && getOVRButtonMethod(OVRInput.RawButton.RThumbstick, OVRInput.Controller.Touch)) || (getSteamTouchInputButtonMethod(SteamVRInput.TouchButton.X) && getSteamTouchInputButtonMethod(SteamVRInput.TouchButton.RThumbstick)) || (getSteamVRInputButtonMethod(SteamVRInput.Button.LTrigger) && getSteamVRInputButtonMethod(SteamVRInput.Button.RPadDown));
				case Button.UberModifier:
					// Ctrl is read with Input.GetKey directly, so it counts as held for Down and
					// Up queries too and still works while an input field has focus. VR devices
					// need both triggers or both grips together.
					return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) || getXInputButtonMethod(XInput.Button.LThumbstick) || getXInputButtonMethod(XInput.Button.RThumbstick) || (getOVRButtonMethod(OVRInput.RawButton.LIndexTrigger, OVRInput.Controller.Touch) && getOVRButtonMethod(OVRInput.RawButton.RIndexTrigger, OVRInput.Controller.Touch)) || (getSteamTouchInputButtonMethod(SteamVRInput.TouchButton.LTrigger) && getSteamTouchInputButtonMethod(SteamVRInput.TouchButton.RTrigger)) || (getSteamVRInputButtonMethod(SteamVRInput.Button.LGrip) && getSteamVRInputButtonMethod(SteamVRInput.Button.RGrip));
				case Button.AnyModifier:
					// Looser version of UberModifier: any single trigger or grip is enough.
					return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) || getXInputButtonMethod(XInput.Button.LThumbstick) || getXInputButtonMethod(XInput.Button.RThumbstick) || getOVRButtonMethod(OVRInput.RawButton.LIndexTrigger, OVRInput.Controller.Touch) || getOVRButtonMethod(OVRInput.RawButton.RIndexTrigger, OVRInput.Controller.Touch) || getSteamTouchInputButtonMethod(SteamVRInput.TouchButton.LTrigger) || getSteamTouchInputButtonMethod(SteamVRInput.TouchButton.RTrigger) || getSteamVRInputButtonMethod(SteamVRInput.Button.LGrip) || getSteamVRInputButtonMethod(SteamVRInput.Button.RGrip);
				// Any button not listed above reports false for all three query kinds.
				default:
					return false;
			}
		}

		/// <summary>
		/// Picks the whole vector with the larger squared length rather than combining per axis;
		/// ties go to a. For example, a = (0.3, 0.4) has 0.25 and b = (0.6, 0) has 0.36, so b is
		/// returned unchanged.
		/// </summary>
		private static Vector2 CalculateAbsMax(Vector2 a, Vector2 b)
		{
			float aMagnitude = a.sqrMagnitude;
			float bMagnitude = b.sqrMagnitude;
			return (aMagnitude >= bMagnitude) ? a : b;
		}
	}
}
