// Stand-in for UnityEngine.Sprite (the Unity engine is not on this machine): the picture asset an
// Image shows; it carries nothing, since nothing is drawn.
namespace UnityEngine
{
	public sealed class Sprite : Object
	{
	}
}
