/// <summary>
/// A VR hand. Left and Right double as indexes into the per-hand arrays (HandController,
/// HandGrabber, HandPointer), so they must stay 0 and 1.
/// </summary>
public enum HandType
{
	Left = 0,
	Right = 1,
	/// <summary>
	/// Neither hand in particular: the default hand of the socket grab and release messages.
	/// </summary>
	Last = 2
}
