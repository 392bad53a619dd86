// Stand-in for the Oculus Integration's OVRInput (the Oculus runtime is not on this machine): no
// controller is connected, so no button is pressed or touched and every axis reads 0.
using System;
using UnityEngine;

public static class OVRInput
{
	[Flags]
	public enum RawButton
	{
		None = 0,
		A = 0x00000001,
		B = 0x00000002,
		RThumbstick = 0x00000004,
		LThumbstickUp = 0x00000010,
		LThumbstickDown = 0x00000020,
		LThumbstickLeft = 0x00000040,
		LThumbstickRight = 0x00000080,
		X = 0x00000100,
		Y = 0x00000200,
		LThumbstick = 0x00000400,
		RThumbstickUp = 0x00001000,
		RThumbstickDown = 0x00002000,
		RThumbstickLeft = 0x00004000,
		RThumbstickRight = 0x00008000,
		Start = 0x00100000,
		RIndexTrigger = 0x04000000,
		RHandTrigger = 0x08000000,
		LIndexTrigger = 0x10000000,
		LHandTrigger = 0x20000000
	}

	[Flags]
	public enum RawTouch
	{
		None = 0,
		A = 0x00000001,
		B = 0x00000002,
		RThumbstick = 0x00000004,
		RThumbRest = 0x00000008,
		RIndexTrigger = 0x00000010,
		X = 0x00000100,
		Y = 0x00000200,
		LThumbstick = 0x00000400,
		LThumbRest = 0x00000800,
		LIndexTrigger = 0x00001000,
		LTouchpad = 0x40000000,
		RTouchpad = unchecked((int)0x80000000),
		Any = ~None
	}

	[Flags]
	public enum RawAxis1D
	{
		None = 0,
		LIndexTrigger = 0x01,
		RIndexTrigger = 0x04
	}

	[Flags]
	public enum RawAxis2D
	{
		None = 0,
		LThumbstick = 0x01,
		RThumbstick = 0x02
	}

	[Flags]
	public enum Controller
	{
		None = 0,
		LTouch = 0x01,
		RTouch = 0x02,
		Touch = LTouch | RTouch,
		Active = unchecked((int)0x80000000)
	}

	/// <summary>
	/// Each query here ignores both of its masks and returns false, 0 or Vector2.zero, whereas the
	/// real OVRInput reads the runtime's state for the masked buttons, touches and axes of the
	/// masked controllers.
	/// </summary>
	public static bool Get (RawButton rawMask, Controller controllerMask = Controller.Active) { return false; }

	public static bool GetDown (RawButton rawMask, Controller controllerMask = Controller.Active) { return false; }

	public static bool GetUp (RawButton rawMask, Controller controllerMask = Controller.Active) { return false; }

	public static bool Get (RawTouch rawMask, Controller controllerMask = Controller.Active) { return false; }

	public static float Get (RawAxis1D rawMask, Controller controllerMask = Controller.Active) { return 0f; }

	public static Vector2 Get (RawAxis2D rawMask, Controller controllerMask = Controller.Active) { return Vector2.zero; }
}
