// Stand-in for UnityEngine.Microphone (the Unity engine is not on this machine): no microphone is
// present.
namespace UnityEngine
{
	public static class Microphone
	{
		public static string[] devices { get { return new string[0]; } }
	}
}
