// Stand-in for UnityEngine.Joint and HingeJoint (the Unity engine is not on this machine): they keep
// their settings; nothing simulates.
namespace UnityEngine
{
	public class Joint : Component
	{
		public Rigidbody connectedBody { get; set; }
	}

	public class HingeJoint : Joint
	{
		public bool useLimits { get; set; }
	}
}
