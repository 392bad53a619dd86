// Stands in for the SyncVar setters that Mirror's weaver would generate (not here): once a frame,
// after LateUpdate, the [SyncVar] fields that name a hook are compared, on every live
// NetworkBehaviour, with the value seen the frame before, and the hook is called with (old, new)
// when it changed. The first sight of a behaviour only records its values.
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

		static readonly Dictionary<Type, (FieldInfo field, MethodInfo hook)[]> s_Hooked = new Dictionary<Type, (FieldInfo, MethodInfo)[]>();
		static Dictionary<NetworkBehaviour, object[]> s_Seen = new Dictionary<NetworkBehaviour, object[]>(ReferenceEqualityComparer.Instance);

		internal static void Watch ()
		{
			Engine.afterLateUpdate -= Compare;
			Engine.afterLateUpdate += Compare;
		}

		static void Compare ()
		{
			var seen = new Dictionary<NetworkBehaviour, object[]>(ReferenceEqualityComparer.Instance);
			foreach (UnityEngine.Object found in Engine.FindObjects(typeof(NetworkBehaviour), true))
			{
				var behaviour = (NetworkBehaviour)found;
				(FieldInfo field, MethodInfo hook)[] hooked = Hooked(behaviour.GetType());
				if (hooked.Length == 0 || behaviour.gameObject.m_IsAsset) continue;
				var values = new object[hooked.Length];
				for (int i = 0; i < hooked.Length; i++) values[i] = hooked[i].field.GetValue(behaviour);
				seen[behaviour] = values;
				if (!s_Seen.TryGetValue(behaviour, out object[] last)) continue;
				for (int i = 0; i < hooked.Length; i++)
				{
					if (Equals(last[i], values[i])) continue;
					try { hooked[i].hook.Invoke(behaviour, new[] { last[i], values[i] }); }
					catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
				}
			}
			s_Seen = seen;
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
