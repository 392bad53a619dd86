// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (the Unity engine is not on this
// machine): components forward to their GameObject; enabled state and coroutines as in Unity, with
// the lifecycle messages (Awake, OnEnable, Start, Update, ...) called by StandIn.Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_GameObject;
		internal bool m_Awoken;

		public GameObject gameObject { get { return m_GameObject; } }

		public Transform transform { get { return m_GameObject?.transform; } }

		public bool CompareTag (string tag) { return m_GameObject.CompareTag(tag); }

		public T GetComponent<T> () { return m_GameObject.GetComponent<T>(); }

		public bool TryGetComponent<T> (out T component) { return m_GameObject.TryGetComponent(out component); }

		public T[] GetComponents<T> () { return m_GameObject.GetComponents<T>(); }

		public T GetComponentInChildren<T> () { return m_GameObject.GetComponentInChildren<T>(); }

		public T GetComponentInChildren<T> (bool includeInactive) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }

		public T[] GetComponentsInChildren<T> () { return m_GameObject.GetComponentsInChildren<T>(); }

		public T[] GetComponentsInChildren<T> (bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }

		public void GetComponentsInChildren<T> (bool includeInactive, List<T> result) { m_GameObject.GetComponentsInChildren(includeInactive, result); }

		public void GetComponentsInChildren<T> (List<T> result) { m_GameObject.GetComponentsInChildren(result); }

		public T GetComponentInParent<T> () { return m_GameObject.GetComponentInParent<T>(); }

		public void SendMessageUpwards (string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			m_GameObject.SendMessageUpwards(methodName, value, options);
		}
	}

	public class Behaviour : Component
	{
		internal bool m_Enabled = true;
		internal bool m_EnableCalled;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				Engine.OnEnabledChanged(this);
			}
		}

		public bool isActiveAndEnabled { get { return m_Enabled && !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();
		internal bool m_Started;

		public Coroutine StartCoroutine (IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (m_GameObject == null || !m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Coroutines.Start(this, routine, null);
		}

		public Coroutine StartCoroutine (string methodName)
		{
			IEnumerator routine = Engine.CallCoroutineMethod(this, methodName);
			// Unity logs an error for an inactive object here, as in the other overload; this
			// returns null silently.
			if (routine == null || m_GameObject == null || !m_GameObject.activeInHierarchy) return null;
			return Coroutines.Start(this, routine, methodName);
		}

		public void StopCoroutine (Coroutine routine) { Coroutines.Stop(this, c => c == routine); }

		public void StopCoroutine (string methodName) { Coroutines.Stop(this, c => c.m_MethodName == methodName); }

		public void StopAllCoroutines () { Coroutines.Stop(this, c => true); }
	}
}
