/// <summary>
/// What LongPressControl.GetLongPress asks about a button.
/// </summary>
public enum LongPressMode
{
	/// <summary>True on the frame the button goes down.</summary>
	Begin,
	/// <summary>Arms the hold timer while the button is held; true when it was armed.</summary>
	StartTimer,
	/// <summary>Begin, and arms the timer on that frame.</summary>
	BeginAndStartTimer,
	/// <summary>True once, on the frame the armed timer elapses with the button still held.</summary>
	Triggered,
	/// <summary>True once, on the frame the button is released before the armed timer elapsed.</summary>
	Canceled
}
