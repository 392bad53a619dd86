namespace MelreRa.InputManager
{
	/// <summary>
	/// How a Vive wand's touchpad counts as input. Stored in settings.ini as its number (0 to 2),
	/// the settings dropdown uses the same order.
	/// </summary>
	public enum ViveTouchMode
	{
		PressAndTouch = 0,
		Press = 1,
		Touch = 2
	}
}
