// Stand-in for the game's SteamVR input wrapper (its source and the OpenVR runtime are not on this
// machine): no controller is connected, so no button is pressed or touched and every axis reads 0.
// Button numbers are OpenVR button ids (Valve.VR.EVRButtonId) plus 1000 for the right hand, and
// 500-503 (+1000) for a stick pushed up, down, left or right, as the game's input maps cast them.
using UnityEngine;
using Valve.VR;

public static class SteamVRInput
{
	const int Right = 1000;
	const int StickUp = 500, StickDown = 501, StickLeft = 502, StickRight = 503;

	// Touch-style controllers (Oculus Touch, Index) seen through SteamVR.
	public enum TouchButton
	{
		LButtonA = EVRButtonId.k_EButton_A,
		LButtonB = EVRButtonId.k_EButton_ApplicationMenu,
		RButtonA = Right + EVRButtonId.k_EButton_A,
		RButtonB = Right + EVRButtonId.k_EButton_ApplicationMenu,
		X = LButtonA,
		Y = LButtonB,
		A = RButtonA,
		B = RButtonB,
		LThumbstick = EVRButtonId.k_EButton_Axis0,
		RThumbstick = Right + EVRButtonId.k_EButton_Axis0,
		LTrigger = EVRButtonId.k_EButton_Axis1,
		RTrigger = Right + EVRButtonId.k_EButton_Axis1,
		LGrip = EVRButtonId.k_EButton_Grip,
		RGrip = Right + EVRButtonId.k_EButton_Grip,
		// The grip read as an analog trigger, which has no OpenVR button id.
		LHandTrigger = 66,
		RHandTrigger = Right + 66,
		LDpadUp = StickUp,
		LDpadDown = StickDown,
		LDpadLeft = StickLeft,
		LDpadRight = StickRight,
		RDpadUp = Right + StickUp,
		RDpadDown = Right + StickDown,
		RDpadLeft = Right + StickLeft,
		RDpadRight = Right + StickRight
	}

	// Vive wands and other controllers read by button (L/R: left/right hand; A/B and X/Y name the
	// face buttons of each hand, JS the joystick).
	public enum Button
	{
		LMenu = EVRButtonId.k_EButton_ApplicationMenu,
		RMenu = Right + EVRButtonId.k_EButton_ApplicationMenu,
		LGrip = EVRButtonId.k_EButton_Grip,
		RGrip = Right + EVRButtonId.k_EButton_Grip,
		Grip = LGrip,
		LTrigger = EVRButtonId.k_EButton_SteamVR_Trigger,
		RTrigger = Right + EVRButtonId.k_EButton_SteamVR_Trigger,
		Trigger = LTrigger,
		LPadLeft = EVRButtonId.k_EButton_DPad_Left,
		LPadUp = EVRButtonId.k_EButton_DPad_Up,
		LPadRight = EVRButtonId.k_EButton_DPad_Right,
		LPadDown = EVRButtonId.k_EButton_DPad_Down,
		RPadLeft = Right + EVRButtonId.k_EButton_DPad_Left,
		RPadUp = Right + EVRButtonId.k_EButton_DPad_Up,
		RPadRight = Right + EVRButtonId.k_EButton_DPad_Right,
		RPadDown = Right + EVRButtonId.k_EButton_DPad_Down,
		AX = EVRButtonId.k_EButton_A,
		AY = EVRButtonId.k_EButton_ApplicationMenu,
		BX = Right + EVRButtonId.k_EButton_ApplicationMenu,
		BY = Right + EVRButtonId.k_EButton_A,
		JSButton = EVRButtonId.k_EButton_Axis0,
		RJSButton = Right + EVRButtonId.k_EButton_Axis0,
		JSRight = StickRight,
		RJSRight = Right + StickRight
	}

	public enum TouchAxis
	{
		Trigger = EVRButtonId.k_EButton_Axis1
	}

	static readonly SteamVR_Controller.Device[] s_Controllers = { new SteamVR_Controller.Device(), new SteamVR_Controller.Device() };

	// Whether touch-style controllers were found, whether that has been checked, and whether the
	// controllers are Vive wands: with no controller, none of these.
	public static bool TouchMode { get { return false; } }

	public static bool TouchModeChecked { get { return false; } }

	public static bool IsViveController { get { return false; } }

	public static bool Get (TouchButton button) { return false; }

	public static bool GetDown (TouchButton button) { return false; }

	public static bool GetUp (TouchButton button) { return false; }

	public static bool GetTouch (TouchButton button) { return false; }

	public static bool Get (Button button) { return false; }

	public static bool GetDown (Button button) { return false; }

	public static bool GetUp (Button button) { return false; }

	public static float GetAxis (TouchAxis axis, HandType hand) { return 0f; }

	public static float GetTriggerValue (HandType hand) { return 0f; }

	public static Vector2 GetAnalog (HandType hand) { return Vector2.zero; }

	public static Vector2 GetViveTouchpadAxis (HandType hand) { return Vector2.zero; }

	public static Vector2 GetTouchpadAxis (HandType hand) { return Vector2.zero; }

	public static SteamVR_Controller.Device GetController (HandType hand)
	{
		return s_Controllers[hand == HandType.Right ? 1 : 0];
	}
}
