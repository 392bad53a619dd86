// Stand-in for UnityEngine.Animator, AnimatorStateInfo, RuntimeAnimatorController and
// AnimatorOverrideController (the Unity engine is not on this machine). A controller's layers,
// states and transitions are built in the editor in Unity and have no runtime API, so the
// controller here holds them in the stand-in's own small shape (RuntimeAnimatorController.State and
// .Transition), filled by the start. The animator keeps its bool and trigger parameters and, once a
// frame after Update (Engine.Frame), runs each layer of its controller: from the layer's current
// state it takes the first transition whose condition holds (a trigger is used up by it). A
// state's normalized time is its time over its clip's length (the override controller's clip where
// one is set); a state with no clip, or one of no length, is at 1 at once. Float parameters, which
// no transition here reads, are dropped; no clip moves anything.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
		// A state: its name, its clip (a blank placeholder that an override controller replaces by
		// name, or none) and its transitions, tried in order.
		public sealed class State
		{
			public string name;
			public AnimationClip motion;
			public Transition[] transitions = new Transition[0];
		}

		// A transition to the state named destination: taken while the parameter named condition
		// is true (a bool set true, or a trigger set, which the transition uses up), or false with
		// whenFalse; with no condition, once the state's normalized time reaches 1 (its exit time).
		public sealed class Transition
		{
			public string destination;
			public string condition;
			public bool whenFalse;
		}

		// The layers, in their index order; each a list of states, the first its default one.
		public readonly List<State[]> layers = new List<State[]>();
	}

	public class AnimatorOverrideController : RuntimeAnimatorController
	{
		readonly Dictionary<string, AnimationClip> m_Overrides = new Dictionary<string, AnimationClip>();

		public AnimatorOverrideController () { }

		public AnimatorOverrideController (RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		// The clip that replaces the controller's clip of this name (null puts the controller's back).
		public AnimationClip this[string name] { set { m_Overrides[name] = value; } }

		// The clip a state plays under this override.
		internal AnimationClip Clip (AnimationClip original)
		{
			return original != null && m_Overrides.TryGetValue(original.name, out AnimationClip clip) && clip != null ? clip : original;
		}
	}

	public struct AnimatorStateInfo
	{
		public int shortNameHash { get; internal set; }

		public float normalizedTime { get; internal set; }
	}

	public class Animator : Behaviour
	{
		RuntimeAnimatorController m_Controller;
		[NonSerialized] readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
		[NonSerialized] readonly HashSet<int> m_Triggers = new HashSet<int>();
		// Per layer: the current state and the time spent in it.
		[NonSerialized] RuntimeAnimatorController.State[] m_States;
		[NonSerialized] float[] m_Times;

		// Setting a controller puts every layer in its default state.
		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return m_Controller; }
			set { m_Controller = value; m_States = null; }
		}

		public void SetBool (int id, bool value) { m_Bools[id] = value; }

		public void SetFloat (int id, float value) { }

		public void SetTrigger (int id) { m_Triggers.Add(id); }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo (int layerIndex)
		{
			List<RuntimeAnimatorController.State[]> layers = Layers();
			if (layerIndex < 0 || layerIndex >= layers.Count || m_States[layerIndex] == null) return new AnimatorStateInfo();
			return new AnimatorStateInfo { shortNameHash = StringToHash(m_States[layerIndex].name), normalizedTime = NormalizedTime(layerIndex) };
		}

		// The controller's layers (the overridden one's for an override), with the states set up.
		List<RuntimeAnimatorController.State[]> Layers ()
		{
			RuntimeAnimatorController controller = m_Controller is AnimatorOverrideController o ? o.runtimeAnimatorController : m_Controller;
			List<RuntimeAnimatorController.State[]> layers = controller != null ? controller.layers : new List<RuntimeAnimatorController.State[]>();
			if (m_States == null || m_States.Length != layers.Count)
			{
				m_States = layers.ConvertAll(states => states.Length > 0 ? states[0] : null).ToArray();
				m_Times = new float[layers.Count];
			}
			return layers;
		}

		// The layer's time in its state over the length of the state's clip; 1 without one.
		float NormalizedTime (int layer)
		{
			AnimationClip clip = m_States[layer].motion;
			if (m_Controller is AnimatorOverrideController o) clip = o.Clip(clip);
			float length = clip != null ? clip.length : 0f;
			return length > 0f ? m_Times[layer] / length : 1f;
		}

		// The animator's update, once a frame after Update and its coroutines: each layer's time
		// goes on, then it takes the first of its current state's transitions that holds.
		internal void Step (float deltaTime)
		{
			List<RuntimeAnimatorController.State[]> layers = Layers();
			for (int layer = 0; layer < layers.Count; layer++)
			{
				if (m_States[layer] == null) continue;
				m_Times[layer] += deltaTime;
				foreach (RuntimeAnimatorController.Transition transition in m_States[layer].transitions)
				{
					if (!Holds(transition, layer)) continue;
					if (transition.condition != null) m_Triggers.Remove(StringToHash(transition.condition));
					m_States[layer] = Array.Find(layers[layer], state => state.name == transition.destination);
					m_Times[layer] = 0f;
					break;
				}
			}
		}

		// Whether the transition's condition holds now.
		bool Holds (RuntimeAnimatorController.Transition transition, int layer)
		{
			if (transition.condition == null) return NormalizedTime(layer) >= 1f;
			int id = StringToHash(transition.condition);
			m_Bools.TryGetValue(id, out bool value);
			return transition.whenFalse ? !value : value || m_Triggers.Contains(id);
		}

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
