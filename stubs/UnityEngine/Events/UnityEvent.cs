// Stand-in for UnityEngine.Events (the Unity engine is not on this machine): UnityEvent and
// UnityAction. Runtime listeners (AddListener) are kept in a [NonSerialized] list, so a clone made
// by Instantiate starts with none, as in Unity. Persistent listeners are those a scene or prefab
// file saves with the event (a target object, the name of one of its methods and an optional fixed
// argument; without one a method taking a parameter gets the event's): they are serialized, so
// Instantiate copies them and points a target inside the copied hierarchy at its copy. Invoke runs
// the persistent listeners, then the runtime ones. A listener whose target is a destroyed engine
// object is skipped, as Unity does. An exception thrown by a listener is logged with
// Debug.LogException and the remaining listeners still run.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction ();
	public delegate void UnityAction<T0> (T0 arg0);

	[Serializable]
	public abstract class UnityEventBase
	{
		[Serializable]
		class PersistentCall
		{
			public Object target;
			public string methodName;
			public object argument;
		}

		[NonSerialized] List<Delegate> m_Calls = new List<Delegate>();
		[SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

		List<Delegate> calls { get { return m_Calls ??= new List<Delegate>(); } }

		// What the scene file would hold: the target's public method of that name, called with the
		// argument when one is given.
		public void AddPersistentListener (Object target, string methodName, object argument = null)
		{
			m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName, argument = argument });
		}

		protected void AddCall (Delegate call)
		{
			if (call != null) calls.Add(call);
		}

		// Runs each listener present when the call starts; listeners added meanwhile wait for the next.
		protected void Call<T> (Action<T> invoke, object eventArgument) where T : Delegate
		{
			foreach (PersistentCall call in m_PersistentCalls.ToArray())
			{
				if (call.target == null) continue;
				MethodInfo method = Array.Find(call.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public),
					m => m.Name == call.methodName && m.GetParameters().Length <= 1);
				if (method == null)
				{
					Debug.LogError("Persistent listener " + call.methodName + " not found on " + call.target.name);
					continue;
				}
				try { method.Invoke(call.target, method.GetParameters().Length == 0 ? null : new[] { call.argument ?? eventArgument }); }
				catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			}
			foreach (Delegate call in calls.ToArray())
			{
				object target = call.Target;
				if (target is Object o && o == null) continue;
				try { invoke((T)call); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener (UnityAction call) { AddCall(call); }
		public void Invoke () { Call<UnityAction>(a => a(), null); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener (UnityAction<T0> call) { AddCall(call); }
		public void Invoke (T0 arg0) { Call<UnityAction<T0>>(a => a(arg0), arg0); }
	}
}
