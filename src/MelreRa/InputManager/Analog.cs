namespace MelreRa.InputManager
{
	/// <summary>
	/// The logical two-axis inputs read by InputManager.GetAnalog.
	/// </summary>
	public enum Analog
	{
		Walk,
		RotateCameraMouse,
		RotateCameraController,
		RotateCameraVR,
		RotateObjectMouse,
		RotateObjectController,
		ApproximateObject
	}
}
