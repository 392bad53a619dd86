// Stand-in for UnityEngine.GameObject (the Unity engine is not on this machine): active state,
// components, layers and tags, messages, with the lifecycle run by StandIn.Engine.
// CreatePrimitive makes a new object with a MeshFilter, a MeshRenderer with a Standard material and
// the primitive's collider at Unity's default size (the built-in meshes are not here: the
// MeshFilter is left without a mesh).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's GameObject. Each object gets its own Transform as its first component and
	/// registers with Engine when built. SetActive reports to Engine only when activeInHierarchy
	/// actually flips. Component lookups skip destroyed components and walk the Transform's
	/// children or parents.
	/// </summary>
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;
		internal bool m_IsAsset;
		internal bool m_DontDestroyOnLoad;

		public GameObject () : this("New Game Object") { }

		public GameObject (string name) : this(name, Engine.creatingAssets) { }

		public GameObject (string name, params Type[] components) : this(name, Engine.creatingAssets)
		{
			foreach (Type type in components) AddComponent(type);
		}

		internal GameObject (string name, bool asset)
		{
			this.name = name;
			m_IsAsset = asset;
			m_Transform = new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			Engine.Register(this);
		}

		public Transform transform { get { return m_Transform; } }

		public GameObject gameObject { get { return this; } }

		/// <summary>
		/// Any int is kept here, unlike Unity, which accepts only layers 0 to 31 and reports an
		/// error for others.
		/// </summary>
		public int layer { get; set; }

		/// <summary>
		/// Any string can be set here, unlike Unity, which throws when the tag is not defined in
		/// the project.
		/// </summary>
		public string tag { get; set; } = "Untagged";

		public bool activeSelf { get { return m_ActiveSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				if (m_Destroyed || !m_ActiveSelf) return false;
				Transform parent = m_Transform.parent;
				return parent == null || parent.gameObject.activeInHierarchy;
			}
		}

		public bool CompareTag (string tag) { return this.tag == tag; }

		public void SetActive (bool value)
		{
			if (m_ActiveSelf == value) return;
			bool wasActive = activeInHierarchy;
			m_ActiveSelf = value;
			bool isActive = activeInHierarchy;
			if (!wasActive && isActive) Engine.OnHierarchyActivated(this);
			else if (wasActive && !isActive) Engine.OnHierarchyDeactivated(this);
		}

		public T AddComponent<T> () where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent (Type componentType)
		{
			return Engine.AddComponent(this, componentType);
		}

		public T GetComponent<T> () { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent (Type type)
		{
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public bool TryGetComponent<T> (out T component)
		{
			component = GetComponent<T>();
			return component != null;
		}

		public T[] GetComponents<T> () { return GetComponents(typeof(T)).Cast<T>().ToArray(); }

		public Component[] GetComponents (Type type)
		{
			return m_Components.Where(c => !c.m_Destroyed && type.IsInstanceOfType(c)).ToArray();
		}

		public T GetComponentInChildren<T> () { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T> (bool includeInactive)
		{
			return (T)(object)ComponentsInChildren(typeof(T), includeInactive).FirstOrDefault();
		}

		public T[] GetComponentsInChildren<T> () { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T> (bool includeInactive)
		{
			return ComponentsInChildren(typeof(T), includeInactive, true).Cast<T>().ToArray();
		}

		public void GetComponentsInChildren<T> (bool includeInactive, List<T> result)
		{
			result.Clear();
			result.AddRange(GetComponentsInChildren<T>(includeInactive));
		}

		public void GetComponentsInChildren<T> (List<T> result) { GetComponentsInChildren(false, result); }

		// includeInactive decides which children are searched; GetComponentsInChildren always
		// searches the object it is called on (searchSelf), as Unity documents.
		internal IEnumerable<Component> ComponentsInChildren (Type type, bool includeInactive, bool searchSelf = false)
		{
			if (!includeInactive && !activeInHierarchy && !searchSelf) yield break;
			foreach (Component c in GetComponents(type)) yield return c;
			foreach (Transform child in m_Transform.m_Children.ToArray())
				foreach (Component c in child.gameObject.ComponentsInChildren(type, includeInactive))
					yield return c;
		}

		// The first on this object or a parent, active ones only.
		public T GetComponentInParent<T> ()
		{
			for (Transform t = m_Transform; t != null; t = t.parent)
				if (t.gameObject.activeInHierarchy && t.gameObject.GetComponent(typeof(T)) is Component c) return (T)(object)c;
			return default;
		}

		public void BroadcastMessage (string methodName, object parameter, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in ComponentsInChildren(typeof(MonoBehaviour), false).ToArray())
				received |= Engine.InvokeMessage((MonoBehaviour)c, methodName, parameter);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

		public void SendMessageUpwards (string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool received = false;
			for (Transform t = m_Transform; t != null; t = t.parent)
				foreach (Component c in t.gameObject.m_Components.ToArray())
					if (c is MonoBehaviour mb && !c.m_Destroyed)
						received |= Engine.InvokeMessage(mb, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessageUpwards " + methodName + " has no receiver!");
		}

		public static GameObject CreatePrimitive (PrimitiveType type)
		{
			var go = new GameObject(type.ToString());
			go.AddComponent<MeshFilter>();
			go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
			switch (type)
			{
				case PrimitiveType.Sphere:
					go.AddComponent<SphereCollider>();
					break;
				case PrimitiveType.Capsule:
				case PrimitiveType.Cylinder:
					go.AddComponent<CapsuleCollider>();
					break;
				case PrimitiveType.Cube:
					go.AddComponent<BoxCollider>();
					break;
				default:
					go.AddComponent<MeshCollider>();
					break;
			}
			return go;
		}
	}
}
