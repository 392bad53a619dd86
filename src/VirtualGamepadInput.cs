/*
 * Sends input to the Retroarch of the console the player controls. Each frame it forwards keyboard
 * key changes as KEYINPUT commands. In VR it also turns controller buttons and sticks into a
 * virtual gamepad sent as BINPUT and AINPUT commands. Per-mode tables map each Button slot to a
 * raw id for Oculus, SteamVR or Vive. State lives in static arrays that are cleared whenever the
 * target Retroarch changes. Only changes are sent: button edges, and quantised axis values that
 * differ from the previous frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class VirtualGamepadInput : MonoBehaviour
{
	/// <summary>
	/// Indices into a mode's table: 16 and 17 are the trigger button slots, and 18 and 19 come
	/// after the Button slots and hold the stick axis ids.
	/// </summary>
	private static int L_TRIGGER_INDEX = 16;
	private static int R_TRIGGER_INDEX = 17;
	private static int L_ANALOG_INDEX = 18;
	private static int R_ANALOG_INDEX = 19;
	/// <summary>
	/// These half-axes keep only negative values; every other axis keeps only positive ones.
	/// </summary>
	private static Axis[] negativeAxis = new Axis[] { Axis.LThumbstickLeft, Axis.LThumbstickDown, Axis.RThumbstickLeft, Axis.RThumbstickDown };

	public enum Axis
	{
		LThumbstickLeft,
		LThumbstickRight,
		LThumbstickUp,
		LThumbstickDown,
		RThumbstickLeft,
		RThumbstickRight,
		RThumbstickUp,
		RThumbstickDown,
		LTrigger,
		RTrigger
	}

	public enum Button
	{
		A,
		B,
		X,
		Y,
		LShoulder,
		RShoulder,
		Start,
		Back,
		LThumbstick,
		RThumbstick,
		Guide,
		DpadRight,
		DpadLeft,
		DpadDown,
		DpadUp,
		DpadModifier,
		LTrigger,
		RTrigger
	}

	private enum VRMode
	{
		None = -1,
		Oculus = 0,
		SteamVR = 1,
		Vive = 2
	}

	/// <summary>
	/// BUTTON_COUNT matches the 18 Button members and AXIS_COUNT the 10 Axis members.
	/// </summary>
	private const int BUTTON_COUNT = 18;
	private const int AXIS_COUNT = 10;
	private const int AXIS_MAX_VALUE = 32767;
	private const int DPAD_BEGIN = (int)Button.DpadRight;
	/// <summary>
	/// Using DpadModifier as an exclusive end gives the d-pad range 11 to 14.
	/// </summary>
	private const int DPAD_END = (int)Button.DpadModifier;

	public static float[] axes = new float[AXIS_COUNT];
	public static float[] prevAxes = new float[AXIS_COUNT];
	public static bool[] isPressed = new bool[BUTTON_COUNT];
	public static bool[] wasPressed = new bool[BUTTON_COUNT];
	public static bool[] isDown = new bool[BUTTON_COUNT];
	public static bool[] isUp = new bool[BUTTON_COUNT];

	private Retroarch retroarch;

	private static KeyCode[] keyCodes;

	private static Vector2 leftAnalog = Vector2.zero;
	private static Vector2 rightAnalog = Vector2.zero;

	private static VRMode vrMode = VRMode.None;

	private class InputMap
	{
		/// <summary>
		/// Indexed by VRMode's value; None (-1) has no entry.
		/// </summary>
		public int[][] values = new int[3][];

		public InputMap(int[] oculusButtons, int[] steamVRButtons, int[] viveButtons)
		{
			values[(int)VRMode.Oculus] = oculusButtons;
			values[(int)VRMode.Vive] = viveButtons;
			values[(int)VRMode.SteamVR] = steamVRButtons;
		}
	}

	private static Dictionary<string, InputMap> maps = new Dictionary<string, InputMap>();
	private static InputMap map;

	private static bool inited = false;

	private static void InitMaps()
	{
		// Each table holds 20 entries: the 18 Button slots in order, then the left and right stick
		// axis ids. A value of -1 marks an unmapped slot, which is skipped. One raw id can fill
		// several slots, as RThumbstick does for DpadModifier and RTrigger.
		maps["default"] = new InputMap
		(
			new int[]
			{
				(int)OVRInput.RawButton.A, // A
				(int)OVRInput.RawButton.B, // B
				(int)OVRInput.RawButton.RIndexTrigger, // X
				(int)OVRInput.RawButton.RHandTrigger, // Y
				(int)OVRInput.RawButton.LThumbstick, // LShoulder
				(int)OVRInput.RawButton.LIndexTrigger, // RShoulder
				(int)OVRInput.RawButton.Y, // Start
				(int)OVRInput.RawButton.X, // Back
				-1, // LThumbstick
				-1, // RThumbstick
				-1, // Guide
				(int)OVRInput.RawButton.LThumbstickRight, // DpadRight
				(int)OVRInput.RawButton.LThumbstickLeft, // DpadLeft
				(int)OVRInput.RawButton.LThumbstickDown, // DpadDown
				(int)OVRInput.RawButton.LThumbstickUp, // DpadUp
				(int)OVRInput.RawButton.RThumbstick, // DpadModifier
				(int)OVRInput.RawButton.LHandTrigger, // LTrigger
				(int)OVRInput.RawButton.RThumbstick, // RTrigger
				(int)OVRInput.RawAxis2D.LThumbstick, // Left analog
				(int)OVRInput.RawAxis2D.RThumbstick, // Right analog
			},
			new int[]
			{
				1007, // A
				1001, // B
				1033, // X
				1066, // Y
				32, // LShoulder
				33, // RShoulder
				1, // Start
				7, // Back
				-1, // LThumbstick
				-1, // RThumbstick
				-1, // Guide
				503, // DpadRight
				502, // DpadLeft
				501, // DpadDown
				500, // DpadUp
				1032, // DpadModifier
				66, // LTrigger
				1032, // RTrigger
				0, // Left analog
				1, // Right analog
			},
			new int[]
			{
				1004, // A
				1033, // B
				1001, // X
				1002, // Y
				1003, // LShoulder
				1005, // RShoulder
				1, // Start
				1006, // Back
				-1, // LThumbstick
				-1, // RThumbstick
				-1, // Guide
				5, // DpadRight
				3, // DpadLeft
				6, // DpadDown
				4, // DpadUp
				2, // DpadModifier
				33, // LTrigger
				2, // RTrigger
				0, // Left analog
				1, // Right analog
			}
		);
		map = maps["default"];
	}

	private void Awake()
	{
		// The static state is built once, by the first instance to wake.
		if (inited) return;
		inited = true;
		keyCodes = (KeyCode[])System.Enum.GetValues(typeof(KeyCode));
		InitMaps();
	}

	public static void LoadMap(string key)
	{
		// An empty or unknown key falls back to the default table.
		if (string.IsNullOrEmpty(key) || !maps.ContainsKey(key)) key = "default";
		map = maps[key];
	}

	private void Update()
	{
		// Headless builds skip input, except in the editor.
		if ((GameManager.isHeadless) && !Application.isEditor)
		{
			return;
		}

		if (PlayerVRSetup.VREnabled)
		{
			// The mode is settled once and never reset. For a non-Oculus SDK it waits until
			// SteamVRInput has checked the controller type.
			if (vrMode == VRMode.None)
			{
				if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.Oculus) vrMode = VRMode.Oculus;
				else if (SteamVRInput.TouchModeChecked)
				{
					if (SteamVRInput.IsViveController) vrMode = VRMode.Vive;
					else vrMode = VRMode.SteamVR;
				}
			}
		}

		// Use the controlled console if it can take input
		Retroarch next = null;
		// A console gets input only while its Retroarch runs and accepts input, the player has
		// focus, and the system can take commands; otherwise next stays null.
		if (GameSystem.ControlledSystem?.Retroarch?.isRunning == true && GameSystem.ControlledSystem.Retroarch.InputEnabled && PlayerVRSetup.HasInputFocus && GameSystem.ControlledCanReceiveCommand)
		{
			next = GameSystem.ControlledSystem.Retroarch;
		}

		bool didUpdateRetroarch = false;
		// Switching to another console, or to none, clears all button and axis state.
		if (retroarch != next)
		{
			retroarch = next;
			didUpdateRetroarch = true;

			// Clear states
			for (int i = 0; i < BUTTON_COUNT; i++)
			{
				isPressed[i] = false;
				wasPressed[i] = false;
				isDown[i] = false;
				isUp[i] = false;
			}
			for (int i = 0; i < AXIS_COUNT; i++)
			{
				axes[i] = 0;
				prevAxes[i] = 0;
			}
		}

		if (retroarch)
		{

			// Keyboard
			for (int i = 0; i < keyCodes.Length; i++)
			{
				KeyCode keyCode = keyCodes[i];
				int intKey = (int)keyCode;

								// Don't include joystick keycodes
				if (intKey >= 330) continue;

				// Keys are sent as their KeyCode integers, for example KEYINPUT DOWN 97 for the A
				// key.
				if (Input.GetKeyDown(keyCode)) retroarch.SendCommand("KEYINPUT DOWN " + intKey);
				if (Input.GetKeyUp(keyCode)) retroarch.SendCommand("KEYINPUT UP " + intKey);
			}


			// The gamepad mapping runs only in VR with a known mode and when the game's lightgun
			// value is 0 or less.
			if (PlayerVRSetup.VREnabled && vrMode != VRMode.None && retroarch.game.lightgun <= 0)
			{
				// The mode's value selects the column of the table.
				int index = (int)vrMode;

				// This reads the modifier state from the previous frame, because the loop below
				// updates it. While a mapped modifier is released, the d-pad entries are forced
				// off; only then is the left stick read.
				bool dpadEnabled = map.values[index][(int)Button.DpadModifier] < 0 || isPressed[(int)Button.DpadModifier];

				// Buttons
				for (int i = 0; i < BUTTON_COUNT; i++)
				{
					int rawButton = map.values[index][i];

					if (rawButton >= 0)
					{
						if (vrMode == VRMode.Oculus)
						{
							isPressed[i] = OVRInput.Get((OVRInput.RawButton)rawButton, OVRInput.Controller.Touch);
						}
						else if (vrMode == VRMode.SteamVR)
						{
							isPressed[i] = SteamVRInput.Get((SteamVRInput.TouchButton)rawButton);
						}
						else if (vrMode == VRMode.Vive)
						{
							isPressed[i] = SteamVRInput.Get((SteamVRInput.Button)rawButton);
						}

						// The d-pad slots read as released while the mapped modifier is not held.
						if (!dpadEnabled && i >= DPAD_BEGIN && i < DPAD_END)
							isPressed[i] = false;

						isDown[i] = false;
						isUp[i] = false;
						// On the first frame after a switch, the previous state is set to the
						// current one, so buttons already held produce no edge.
						if (didUpdateRetroarch) wasPressed[i] = isPressed[i];
						if (wasPressed[i] != isPressed[i])
						{
							if (isPressed[i]) isDown[i] = true;
							else isUp[i] = true;
							wasPressed[i] = isPressed[i];
						}

						// Only slots 0 to 14 are sent as buttons; DpadModifier is not, and the
						// triggers go out as axes below.
						if (i < DPAD_END)
						{
							if (isDown[i]) retroarch.SendCommand("BINPUT DOWN " + i);
							if (isUp[i]) retroarch.SendCommand("BINPUT UP " + i);
						}
					}
				}

				// Axes
				leftAnalog = Vector2.zero;
				rightAnalog = Vector2.zero;

				int lAxis = map.values[index][L_ANALOG_INDEX];
				int rAxis = map.values[index][R_ANALOG_INDEX];

				// The left stick is read only while the d-pad is off, so the two never act at
				// once.
				if (lAxis >= 0 && !dpadEnabled)
				{
					if (vrMode == VRMode.Oculus)
					{
						leftAnalog = OVRInput.Get((OVRInput.RawAxis2D)lAxis, OVRInput.Controller.Touch);
					}
					else if (vrMode == VRMode.SteamVR)
					{
						leftAnalog = SteamVRInput.GetAnalog((HandType)lAxis);
					}
					else if (vrMode == VRMode.Vive)
					{
						leftAnalog = SteamVRInput.GetViveTouchpadAxis((HandType)lAxis);
					}
				}
				if (rAxis >= 0)
				{
					if (vrMode == VRMode.Oculus)
					{
						rightAnalog = OVRInput.Get((OVRInput.RawAxis2D)rAxis, OVRInput.Controller.Touch);
					}
					else if (vrMode == VRMode.SteamVR)
					{
						rightAnalog = SteamVRInput.GetAnalog((HandType)rAxis);
					}
					else if (vrMode == VRMode.Vive && dpadEnabled)
					{
						rightAnalog = SteamVRInput.GetTouchpadAxis((HandType)rAxis);
					}
				}

				// Turns the round stick range into a square one, so diagonals can reach full
				// values on both axes.
				leftAnalog = CircleToSquare(leftAnalog);
				rightAnalog = CircleToSquare(rightAnalog);

				for (int i = 0; i < AXIS_COUNT; i++)
				{
					Axis axis = (Axis)i;

					axes[i] = 0;

					if (axis == Axis.LThumbstickLeft || axis == Axis.LThumbstickRight) axes[i] = leftAnalog.x;
					else if (axis == Axis.LThumbstickUp || axis == Axis.LThumbstickDown) axes[i] = leftAnalog.y;
					else if (axis == Axis.RThumbstickLeft || axis == Axis.RThumbstickRight) axes[i] = rightAnalog.x;
					else if (axis == Axis.RThumbstickUp || axis == Axis.RThumbstickDown) axes[i] = rightAnalog.y;
					else if (axis == Axis.LTrigger) axes[i] = isPressed[L_TRIGGER_INDEX] ? 1 : 0;
					else if (axis == Axis.RTrigger) axes[i] = isPressed[R_TRIGGER_INDEX] ? 1 : 0;

					// Each half-axis keeps only its own sign: a left stick x of -0.5 gives
					// LThumbstickLeft -0.5 and LThumbstickRight 0.
					if (System.Array.IndexOf(negativeAxis, axis) > -1) axes[i] = Mathf.Min(0, axes[i]);
					else axes[i] = Mathf.Max(0, axes[i]);
					// Quantised to sevenths: 0.3 becomes 2.1, rounds to 2, then 2/7 ≈ 0.286.
					axes[i] = Mathf.RoundToInt(Mathf.Clamp(axes[i], -1, 1) * 7) / 7f;

					if (prevAxes[i] != axes[i])
					{
						prevAxes[i] = axes[i];
						// Scaled to the signed 16-bit range, so 1 is sent as 32767 and -1 as
						// -32767.
						retroarch.SendCommand("AINPUT " + i + " " + (int)(axes[i] * AXIS_MAX_VALUE));
					}
				}

			}
		}
	}

	/// <summary>
	/// Each branch divides by the larger of |cos| and |sin| for the point's direction. onBorder
	/// therefore keeps the direction, with its larger component equal to the point's length.
	/// Blending by length^innerRoundness barely changes small deflections but moves full ones onto
	/// the square: (0.707, 0.707) becomes (1, 1). A zero point stays zero.
	/// </summary>
	private static Vector2 CircleToSquare(Vector2 point, float innerRoundness = 5f)
	{

		// angle in radians
		float angle = Mathf.Atan2(point.y, point.x) + Mathf.PI;

		Vector2 onBorder = Vector2.zero;
		// 0 <= angle <= 2pi

		if (angle <= 1f * Mathf.PI / 4f || angle > 7f * Mathf.PI / 4f)
		{
			onBorder = point * (1 / Mathf.Cos(angle));
		}
		else if (angle > 1f * Mathf.PI / 4f && angle <= 3f * Mathf.PI / 4f)
		{
			onBorder = point * (1 / Mathf.Sin(angle));
		}
		else if (angle > 3f * Mathf.PI / 4f && angle <= 5f * Mathf.PI / 4f)
		{
			onBorder = point * (-1 / Mathf.Cos(angle));
		}
		else if (angle > 5f * Mathf.PI / 4f && angle <= 7f * Mathf.PI / 4f)
		{
			onBorder = point * (-1 / Mathf.Sin(angle));
		}

		if (innerRoundness == 0f)
		{
			return onBorder;
		}
		else
		{
			// With the default of 5, a half deflection moves only 0.5^5 ≈ 3% of the way toward
			// onBorder.
			float roundWeight = Mathf.Pow(point.magnitude, innerRoundness);

			return Vector2.Lerp(point, onBorder, roundWeight);
		}
	}
}
