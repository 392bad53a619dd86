// Stand-in for UnityEngine.Animator, AnimatorStateInfo, RuntimeAnimatorController and
// AnimatorOverrideController (the Unity engine is not on this machine): the animator keeps its
// controller; no state machine runs, so the parameters set on it move nothing, nothing reads them,
// and every layer stays in the default state at time 0.
using System.Text;

namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
	}

	public class AnimatorOverrideController : RuntimeAnimatorController
	{
		public AnimatorOverrideController () { }

		public AnimatorOverrideController (RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		// The clip that replaces the controller's clip of this name; nothing plays either.
		public AnimationClip this[string name] { set { } }
	}

	public struct AnimatorStateInfo
	{
		public int shortNameHash { get; internal set; }

		public float normalizedTime { get; internal set; }
	}

	public class Animator : Behaviour
	{
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		public void SetBool (int id, bool value) { }

		public void SetFloat (int id, float value) { }

		public void SetTrigger (int id) { }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo (int layerIndex) { return new AnimatorStateInfo(); }

		// A stable 32-bit hash of the name (FNV-1a over its UTF-8 bytes), the same in every run.
		public static int StringToHash (string name)
		{
			uint hash = 2166136261;
			foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
				hash = (hash ^ b) * 16777619;
			return unchecked((int)hash);
		}
	}
}
