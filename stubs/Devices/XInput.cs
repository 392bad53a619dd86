// Stand-in for the game's XInput gamepad wrapper (its source and XInput are not on this machine):
// no gamepad is connected, so no button is pressed and both sticks read 0.
using UnityEngine;

public static class XInput
{
	public enum Button
	{
		A,
		B,
		X,
		Y,
		Back,
		Start,
		LShoulder,
		RShoulder,
		LThumbstick,
		RThumbstick,
		LIndexTrigger,
		RIndexTrigger,
		DpadUp,
		DpadDown,
		DpadLeft,
		DpadRight,
		LThumbstickUp,
		LThumbstickDown,
		RThumbstickUp,
		RThumbstickDown
	}

	public enum Axis
	{
		LThumbstick,
		RThumbstick
	}

	public static bool Get (Button button) { return false; }

	public static bool GetDown (Button button) { return false; }

	public static bool GetUp (Button button) { return false; }

	public static Vector2 Get (Axis axis) { return Vector2.zero; }

	public static bool AnyInput () { return false; }
}
