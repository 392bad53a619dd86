// Stand-in for Unity's Cinematic Image Effects (UnityStandardAssets.CinematicEffects; not on this
// machine): the anti-aliasing effect component, which draws nothing.
namespace UnityStandardAssets.CinematicEffects
{
	public class AntiAliasing : UnityEngine.MonoBehaviour { }
}
