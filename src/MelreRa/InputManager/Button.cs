namespace MelreRa.InputManager
{
	/// <summary>
	/// The logical input actions read by InputManager.GetButton, GetButtonDown and GetButtonUp.
	/// It lives in this namespace, never the global one, so that it does not hide
	/// UnityEngine.UI.Button in the menu scripts.
	/// </summary>
	public enum Button
	{
		// Movement and camera
		SnapTurnLeft,
		SnapTurnRight,
		WalkForward,
		WalkBackward,
		WalkLeft,
		WalkRight,
		HeightModifier,
		HeightReset,
		TeleportKey,
		TeleportForward,
		TeleportBack,
		TeleportForwardLeft,
		TeleportBackLeft,
		TeleportForwardRight,
		TeleportBackRight,

		// Game systems
		EngageSystem,
		DisengageSystem,
		DisengageSystemAlt,
		Resync,

		// Objects
		GrabObject,
		ThrowObject,
		RotateObjectModifierA,
		RotateObjectModifierB,
		ToggleTV,
		ChangeCable,
		ActionLeft,
		ActionRight,
		GrabObjectLeft,
		GrabObjectRight,
		DistantGrabLeft,
		DistantGrabRight,
		HandPointerLeft,
		HandPointerRight,
		LeftIndexTrigger,
		RightIndexTrigger,

		// Cursor
		LockCursor,
		ToggleLockCursor,

		// Directions of the left and right sticks or pads
		LUp,
		LDown,
		LLeft,
		LRight,
		RUp,
		RDown,
		RLeft,
		RRight,

		// Menus
		ToggleMenu,
		MenuOK,
		MenuOKLeft,
		MenuOKRight,
		VolumeUp,
		VolumeDown,

		// Modifiers
		UberModifier,
		AnyModifier
	}
}
