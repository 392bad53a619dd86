// Stands in for the SyncVar setters that Mirror's weaver would generate (not here): once a frame,
// after LateUpdate, the [SyncVar] fields that name a hook are compared, on every live
// NetworkBehaviour, with the value seen the frame before, and the hook is called with (old, new)
// when it changed. The values a behaviour wakes with (right after its Awake, before its first
// Start, OnStartClient or Update) are the first ones compared, so a value set on its first frame
// reaches the hook, as Mirror on a host calls it. A behaviour is watched from its construction
// when its type has such fields (looked up once per type), so the compare visits only those
// behaviours.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;

namespace Mirror
{
	static class SyncVarHooks
	{
		const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		sealed class Watched
		{
			public NetworkBehaviour behaviour;
			public (FieldInfo field, MethodInfo hook)[] hooked;
			// The values at the last compare, or as it woke; null until it wakes.
			public object[] last;
		}

		static readonly Dictionary<Type, (FieldInfo, MethodInfo)[]> s_Hooked = new Dictionary<Type, (FieldInfo, MethodInfo)[]>();
		static readonly List<Watched> s_Watched = new List<Watched>();

		// Called as each NetworkBehaviour is made (Engine.Reset drops the compare and the wake
		// handler, so they are added again with the next watched behaviour).
		internal static void Watch (NetworkBehaviour behaviour)
		{
			(FieldInfo, MethodInfo)[] hooked = Hooked(behaviour.GetType());
			if (hooked.Length == 0) return;
			s_Watched.Add(new Watched { behaviour = behaviour, hooked = hooked });
			Engine.afterLateUpdate -= Compare;
			Engine.afterLateUpdate += Compare;
			Engine.afterAwake -= Woke;
			Engine.afterAwake += Woke;
		}

		static void Woke (MonoBehaviour behaviour)
		{
			if (!(behaviour is NetworkBehaviour)) return;
			foreach (Watched watched in s_Watched)
				if (ReferenceEquals(watched.behaviour, behaviour)) watched.last = Values(watched);
		}

		static object[] Values (Watched watched)
		{
			var values = new object[watched.hooked.Length];
			for (int i = 0; i < values.Length; i++) values[i] = watched.hooked[i].field.GetValue(watched.behaviour);
			return values;
		}

		static void Compare ()
		{
			// Behaviours made by a hook are first seen next frame.
			for (int n = 0, count = s_Watched.Count; n < count; n++)
			{
				Watched watched = s_Watched[n];
				NetworkBehaviour behaviour = watched.behaviour;
				if (behaviour == null || watched.last == null) continue;
				(FieldInfo field, MethodInfo hook)[] hooked = watched.hooked;
				object[] values = Values(watched);
				object[] last = watched.last;
				watched.last = values;
				for (int i = 0; i < hooked.Length; i++)
				{
					if (Equals(last[i], values[i])) continue;
					try { hooked[i].hook.Invoke(behaviour, new[] { last[i], values[i] }); }
					catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
				}
			}
			s_Watched.RemoveAll(watched => watched.behaviour == null);
		}

		static (FieldInfo, MethodInfo)[] Hooked (Type type)
		{
			if (s_Hooked.TryGetValue(type, out (FieldInfo, MethodInfo)[] known)) return known;
			var hooked = new List<(FieldInfo, MethodInfo)>();
			for (Type t = type; t != null && t != typeof(NetworkBehaviour); t = t.BaseType)
			{
				foreach (FieldInfo field in t.GetFields(Members))
				{
					string name = field.GetCustomAttribute<SyncVarAttribute>()?.hook;
					if (string.IsNullOrEmpty(name)) continue;
					MethodInfo hook = FindHook(type, name);
					if (hook != null) hooked.Add((field, hook));
					else Debug.LogError("SyncVar hook " + name + " (old, new) not found on " + type.Name);
				}
			}
			return s_Hooked[type] = hooked.ToArray();
		}

		static MethodInfo FindHook (Type type, string name)
		{
			for (Type t = type; t != null; t = t.BaseType)
				foreach (MethodInfo method in t.GetMethods(Members))
					if (method.Name == name && method.GetParameters().Length == 2) return method;
			return null;
		}
	}
}
