// Stand-in for the game's haptics wrapper, VibrationManager and VibrationDuration (its source and
// the VR runtimes are not on this machine): there is no controller to vibrate.
public static class VibrationDuration
{
	// A short pulse in milliseconds, as the light gun's shot uses.
	public const int Shot = 40;
}

public static class VibrationManager
{
	public static void Vibrate (HandType hand, float amplitude, int durationMs) { }

	public static void VibrateActiveHand (float amplitude, int durationMs) { }
}
