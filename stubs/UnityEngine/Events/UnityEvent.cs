// Stand-in for UnityEngine.Events (the Unity engine is not on this machine): UnityEvent and
// UnityAction. Only runtime listeners exist (no scene file gives persistent ones); they are kept in
// a [NonSerialized] list, so a clone made by Instantiate starts with none, as in Unity. A listener
// whose target is a destroyed engine object is skipped, as Unity does. An exception thrown by a
// listener is logged with Debug.LogException and the remaining listeners still run.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction ();
	public delegate void UnityAction<T0> (T0 arg0);

	[Serializable]
	public abstract class UnityEventBase
	{
		[NonSerialized] List<Delegate> m_Calls = new List<Delegate>();

		List<Delegate> calls { get { return m_Calls ??= new List<Delegate>(); } }

		protected void AddCall (Delegate call)
		{
			if (call != null) calls.Add(call);
		}

		// Runs each listener present when the call starts; listeners added meanwhile wait for the next.
		protected void Call<T> (Action<T> invoke) where T : Delegate
		{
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
		public void Invoke () { Call<UnityAction>(a => a()); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener (UnityAction<T0> call) { AddCall(call); }
		public void Invoke (T0 arg0) { Call<UnityAction<T0>>(a => a(arg0)); }
	}
}
