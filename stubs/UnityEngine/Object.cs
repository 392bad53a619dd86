// Stand-in for UnityEngine.Object (the Unity engine is not on this machine): names, Unity's
// "destroyed equals null" rule, Destroy at the end of the frame, Instantiate cloning a hierarchy,
// DontDestroyOnLoad and the Find functions over the live objects.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSaveInEditor = 4,
		NotEditable = 8,
		DontSaveInBuild = 16,
		DontUnloadUnusedAsset = 32,
		DontSave = 52,
		HideAndDontSave = 61
	}

	public class Object
	{
		static int s_NextInstanceID = 1;

		internal int m_InstanceID = NextInstanceID();
		internal static int NextInstanceID () { return System.Threading.Interlocked.Increment(ref s_NextInstanceID); }
		string m_Name = "";
		internal bool m_Destroyed;
		internal bool m_DestroyQueued;

		public string name
		{
			get { return this is Component c && !c.m_Destroyed && c.gameObject != null ? c.gameObject.name : m_Name; }
			set { if (this is Component c && c.gameObject != null) c.gameObject.name = value; else m_Name = value ?? ""; }
		}

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID () { return m_InstanceID; }

		public override int GetHashCode () { return m_InstanceID; }

		public override bool Equals (object other)
		{
			if (other is Object o) return this == o;
			return other == null && m_Destroyed;
		}

		public override string ToString () { return name + " (" + GetType().FullName + ")"; }

		static bool IsNull (Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }

		public static bool operator == (Object x, Object y)
		{
			bool xNull = IsNull(x), yNull = IsNull(y);
			if (xNull || yNull) return xNull && yNull;
			return ReferenceEquals(x, y);
		}

		public static bool operator != (Object x, Object y) { return !(x == y); }

		public static implicit operator bool (Object o) { return !IsNull(o); }

		// Called when the object is destroyed for good (after OnDestroy for components).
		internal virtual void OnDestroyedInternal () { }

		public static void Destroy (Object obj)
		{
			if (IsNull(obj)) return;
			Engine.QueueDestroy(obj);
		}

		public static void DestroyImmediate (Object obj)
		{
			if (IsNull(obj)) return;
			Engine.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad (Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go == null) return;
			// Given an object below the root, this stub keeps its whole root hierarchy across
			// scene loads, unlike Unity, which works only on root objects and logs a warning for
			// any other.
			go.transform.root.gameObject.m_DontDestroyOnLoad = true;
		}

		// Clones: a GameObject with its hierarchy and components, a Component (its GameObject is
		// cloned and the matching component returned), or another object field by field. Given a
		// parent, the clone keeps the original's local position there.
		public static T Instantiate<T> (T original) where T : Object
		{
			return (T)Clone(original, null, null, null);
		}

		public static T Instantiate<T> (T original, Transform parent) where T : Object
		{
			return (T)Clone(original, parent, null, null);
		}

		public static T Instantiate<T> (T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Clone(original, null, position, rotation);
		}

		public static T Instantiate<T> (T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			return (T)Clone(original, parent, position, rotation);
		}

		static Object Clone (Object original, Transform parent, Vector3? position, Quaternion? rotation)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
			if (sourceGo == null)
			{
				Object copy = Engine.CloneAsset(original);
				copy.m_Name = original.m_Name + "(Clone)";
				return copy;
			}

			var map = new Dictionary<Object, Object>();
			GameObject clone = Engine.CloneHierarchy(sourceGo, map);
			clone.name = sourceGo.name + "(Clone)";
			Transform t = clone.transform;
			Transform source = sourceGo.transform;
			if (parent != null) t.SetParent(parent, false);
			else
			{
				t.localPosition = source.position;
				t.localRotation = source.rotation;
			}
			if (position != null) t.position = position.Value;
			if (rotation != null) t.rotation = rotation.Value;
			Engine.ActivateNew(clone);
			return original is GameObject ? clone : map[original];
		}

		public static T FindObjectOfType<T> () where T : Object
		{
			return (T)Engine.FindObjects(typeof(T), false).FirstOrDefault();
		}

		public static T[] FindObjectsOfType<T> () where T : Object
		{
			return Engine.FindObjects(typeof(T), false).Cast<T>().ToArray();
		}
	}
}
