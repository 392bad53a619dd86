// Stand-in for UnityEngine.Object (the Unity engine is not on this machine): names, Unity's
// "destroyed equals null" rule, Destroy at the end of the frame, Instantiate cloning a hierarchy,
// DontDestroyOnLoad and the Find functions over the live objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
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

		public static void Destroy (Object obj) { Destroy(obj, 0f); }

		public static void Destroy (Object obj, float t)
		{
			if (IsNull(obj)) return;
			Engine.QueueDestroy(obj, t);
		}

		public static void DestroyImmediate (Object obj) { DestroyImmediate(obj, false); }

		public static void DestroyImmediate (Object obj, bool allowDestroyingAssets)
		{
			if (IsNull(obj)) return;
			Engine.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad (Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go == null) return;
			go.transform.root.gameObject.m_DontDestroyOnLoad = true;
		}

		// Clones: a GameObject with its hierarchy and components, a Component (its GameObject is
		// cloned and the matching component returned), or another object field by field.
		public static T Instantiate<T> (T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		public static T Instantiate<T> (T original, Transform parent) where T : Object
		{
			return (T)Instantiate((Object)original, parent, false);
		}

		public static T Instantiate<T> (T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)Instantiate((Object)original, parent, worldPositionStays);
		}

		public static T Instantiate<T> (T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Instantiate((Object)original, position, rotation);
		}

		public static T Instantiate<T> (T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			return (T)Instantiate((Object)original, position, rotation, parent);
		}

		public static Object Instantiate (Object original)
		{
			return Clone(original, null, true, null, null);
		}

		public static Object Instantiate (Object original, Transform parent)
		{
			return Clone(original, parent, false, null, null);
		}

		public static Object Instantiate (Object original, Transform parent, bool instantiateInWorldSpace)
		{
			return Clone(original, parent, instantiateInWorldSpace, null, null);
		}

		public static Object Instantiate (Object original, Vector3 position, Quaternion rotation)
		{
			return Clone(original, null, true, position, rotation);
		}

		public static Object Instantiate (Object original, Vector3 position, Quaternion rotation, Transform parent)
		{
			return Clone(original, parent, true, position, rotation);
		}

		static Object Clone (Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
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
			if (parent != null)
			{
				t.SetParent(parent, false);
				if (worldPositionStays && position == null)
				{
					t.position = source.position;
					t.rotation = source.rotation;
				}
			}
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
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object FindObjectOfType (Type type)
		{
			return Engine.FindObjects(type, false).FirstOrDefault();
		}

		public static T[] FindObjectsOfType<T> () where T : Object
		{
			return Engine.FindObjects(typeof(T), false).Cast<T>().ToArray();
		}

		public static Object[] FindObjectsOfType (Type type)
		{
			return Engine.FindObjects(type, false).ToArray();
		}

		internal string m_NameField { get { return m_Name; } set { m_Name = value ?? ""; } }
	}
}
