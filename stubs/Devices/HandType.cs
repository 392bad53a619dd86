// The hand a device input belongs to, shared by the device stand-ins and the game; Left = 0,
// Right = 1 and Last (none) as the game casts them.
public enum HandType
{
	Left = 0,
	Right = 1,
	Last = 2
}
