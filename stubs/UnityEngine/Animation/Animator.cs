// Stand-in for UnityEngine.Animator, AnimatorStateInfo, RuntimeAnimatorController and
// AnimatorOverrideController (the Unity engine is not on this machine): the animator keeps its
// controller and the parameters set on it; no state machine runs, so every layer stays in the
// default state at time 0.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
	}

	public class AnimatorOverrideController : RuntimeAnimatorController
	{
		readonly Dictionary<string, AnimationClip> m_Overrides = new Dictionary<string, AnimationClip>();

		public AnimatorOverrideController () { }

		public AnimatorOverrideController (RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		// The clip that replaces the controller's clip of this name; null when none does.
		public AnimationClip this[string name]
		{
			get { return m_Overrides.TryGetValue(name, out AnimationClip clip) ? clip : null; }
			set { m_Overrides[name] = value; }
		}
	}

	public struct AnimatorStateInfo
	{
		public int shortNameHash { get; internal set; }

		public float normalizedTime { get; internal set; }
	}

	public class Animator : Behaviour
	{
		[NonSerialized] readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
		[NonSerialized] readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		public void SetBool (int id, bool value) { m_Bools[id] = value; }

		public bool GetBool (int id) { return m_Bools.TryGetValue(id, out bool value) && value; }

		public void SetFloat (int id, float value) { m_Floats[id] = value; }

		// A trigger is a bool that a transition would reset; none runs, so it stays set.
		public void SetTrigger (int id) { m_Bools[id] = true; }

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
