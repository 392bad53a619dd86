// Stand-in for UnityEngine.Audio.AudioMixer (the Unity engine is not on this machine): nothing is
// mixed, so an exposed parameter takes any value and nothing reads it.
namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		public bool SetFloat (string name, float value) { return true; }
	}
}
