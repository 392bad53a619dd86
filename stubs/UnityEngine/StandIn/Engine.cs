// Part of the Unity engine stand-in (the engine is not on this machine): the player loop that Unity
// would run. It keeps the live objects, calls the lifecycle messages (Awake, OnEnable, Start,
// Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy, OnApplicationQuit), resumes coroutines,
// updates the animators, destroys objects at the end of the frame, clones hierarchies for
// Instantiate and reloads the scene through the builder the start gives it. An exception in one
// callback is logged and the frame goes on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
	public static class Engine
	{
		const BindingFlags InstanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		static readonly List<GameObject> s_GameObjects = new List<GameObject>();
		static readonly List<Object> s_Assets = new List<Object>();
		// The scene's behaviours, those the frame loop calls; a prefab's never run.
		static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly List<Object> s_DestroyQueue = new List<Object>();
		static readonly Dictionary<(Type, string), MethodInfo> s_Messages = new Dictionary<(Type, string), MethodInfo>();
		static readonly Queue<Action> s_MainThreadQueue = new Queue<Action>();
		static AsyncOperation s_PendingSceneLoad;
		static float s_FixedAccumulator;
		static double s_LastFrameTime = -1;
		static int s_AssetScopes;

		public static string[] commandLine = Environment.GetCommandLineArgs();

		// Builds the scene's objects; set by the start, called again by SceneManager.LoadScene.
		public static Action sceneBuilder;

		// Called once a frame after LateUpdate (the networking stand-in compares its SyncVars there).
		public static event Action afterLateUpdate;

		// Called as a behaviour wakes, right after its Awake (the networking stand-in takes the
		// values its SyncVars are compared with first).
		public static event Action<MonoBehaviour> afterAwake;

		static bool s_QuitRequested;
		internal static bool inEndOfFrame;

		// While true, new GameObjects are assets (prefabs): no lifecycle, not found by scene queries.
		public static bool creatingAssets { get { return s_AssetScopes > 0; } }

		public static IDisposable AssetScope ()
		{
			s_AssetScopes++;
			return new Scope(() => s_AssetScopes--);
		}

		sealed class Scope : IDisposable
		{
			Action m_End;
			public Scope (Action end) { m_End = end; }
			public void Dispose () { m_End?.Invoke(); m_End = null; }
		}

		// A blank prefab placeholder with the given components.
		public static GameObject CreatePrefab (string name, params Type[] components)
		{
			using (AssetScope())
			{
				var go = new GameObject(name);
				foreach (Type type in components) go.AddComponent(type);
				return go;
			}
		}

		// Runs an action on the main thread at the start of the next frame.
		public static void Post (Action action)
		{
			lock (s_MainThreadQueue) s_MainThreadQueue.Enqueue(action);
		}

		internal static void Register (GameObject go) { s_GameObjects.Add(go); }

		// A new ScriptableObject is a loaded asset: found by FindObjectsOfTypeAll, sent Awake and OnEnable.
		internal static void LoadAsset (ScriptableObject asset)
		{
			s_Assets.Add(asset);
			InvokeMessage(asset, "Awake", null);
			InvokeMessage(asset, "OnEnable", null);
		}

		internal static IEnumerable<GameObject> SceneObjects ()
		{
			return s_GameObjects.Where(go => !go.m_IsAsset && !go.m_Destroyed).ToArray();
		}

		internal static IEnumerable<Object> FindObjects (Type type, bool includeAll)
		{
			var found = new List<Object>();
			foreach (GameObject go in s_GameObjects)
			{
				if (go.m_Destroyed || (!includeAll && (go.m_IsAsset || !go.activeInHierarchy))) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.m_Components)
					if (!c.m_Destroyed && type.IsInstanceOfType(c)) found.Add(c);
			}
			foreach (Object asset in s_Assets)
				if (!asset.m_Destroyed && type.IsInstanceOfType(asset)) found.Add(asset);
			return found;
		}

		// ---- components and the lifecycle ----

		internal static Component AddComponent (GameObject go, Type type)
		{
			if (go.m_Destroyed) throw new InvalidOperationException("The GameObject has been destroyed.");
			if (typeof(Transform).IsAssignableFrom(type)) return ReplaceTransform(go, type);
			foreach (RequireComponent require in type.GetCustomAttributes<RequireComponent>(true))
				if (require.m_Type0 != null && go.GetComponent(require.m_Type0) == null && !require.m_Type0.IsAbstract)
					AddComponent(go, require.m_Type0);
			Component component = Attach(go, type);
			if (!go.m_IsAsset && go.activeInHierarchy) Wake(component);
			return component;
		}

		// A new component of the type on the object, known to the frame loop, not yet awake.
		static Component Attach (GameObject go, Type type)
		{
			var component = (Component)Activator.CreateInstance(type, true);
			component.m_GameObject = go;
			go.m_Components.Add(component);
			if (component is MonoBehaviour mb && !go.m_IsAsset) s_Behaviours.Add(mb);
			return component;
		}

		static Component ReplaceTransform (GameObject go, Type type)
		{
			Transform old = go.m_Transform;
			if (type.IsInstanceOfType(old)) return old;
			var t = (Transform)Activator.CreateInstance(type, true);
			t.m_GameObject = go;
			t.localPosition = old.localPosition;
			t.localRotation = old.localRotation;
			t.localScale = old.localScale;
			t.m_Parent = old.m_Parent;
			if (t.m_Parent != null) t.m_Parent.m_Children[t.m_Parent.m_Children.IndexOf(old)] = t;
			foreach (Transform child in old.m_Children)
			{
				child.m_Parent = t;
				t.m_Children.Add(child);
			}
			old.m_Children.Clear();
			old.m_Destroyed = true;
			go.m_Transform = t;
			go.m_Components[0] = t;
			return t;
		}

		// Awake then OnEnable, as Unity does for a component whose object is (or becomes) active.
		static void Wake (Component c)
		{
			if (!c.m_Awoken)
			{
				c.m_Awoken = true;
				if (c is MonoBehaviour mb)
				{
					InvokeMessage(c, "Awake", null);
					afterAwake?.Invoke(mb);
				}
			}
			if (c.m_Destroyed || !(c is Behaviour b) || !b.m_Enabled || !c.m_GameObject.activeInHierarchy) return;
			if (b.m_EnableCalled) return;
			b.m_EnableCalled = true;
			if (b is MonoBehaviour) InvokeMessage(b, "OnEnable", null);
		}

		static void Disable (Behaviour b)
		{
			if (!b.m_EnableCalled) return;
			b.m_EnableCalled = false;
			if (b is MonoBehaviour) InvokeMessage(b, "OnDisable", null);
		}

		internal static void OnHierarchyActivated (GameObject go)
		{
			if (go.m_IsAsset || go.m_Destroyed || !go.activeInHierarchy) return;
			foreach (Component c in go.m_Components.ToArray())
			{
				if (c.m_Destroyed) continue;
				Wake(c);
				if (!go.activeInHierarchy) return;
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
				if (child.gameObject.m_ActiveSelf) OnHierarchyActivated(child.gameObject);
		}

		internal static void OnHierarchyDeactivated (GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				if (c is Behaviour b) Disable(b);
				if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
				OnHierarchyDeactivated(child.gameObject);
		}

		internal static void OnEnabledChanged (Behaviour b)
		{
			if (b.m_Destroyed || b.m_GameObject == null || b.m_GameObject.m_IsAsset || !b.m_GameObject.activeInHierarchy) return;
			if (b.m_Enabled) Wake(b);
			else Disable(b);
		}

		// ---- messages ----

		static MethodInfo FindMessage (Type type, string name)
		{
			lock (s_Messages)
			{
				if (s_Messages.TryGetValue((type, name), out MethodInfo cached)) return cached;
				MethodInfo found = null;
				for (Type t = type; t != null && found == null; t = t.BaseType)
					found = t.GetMethods(InstanceMembers | BindingFlags.DeclaredOnly).FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethod);
				s_Messages[(type, name)] = found;
				return found;
			}
		}

		// Calls a message method by name, as Unity does; a coroutine method is started.
		public static bool InvokeMessage (object target, string name, object argument)
		{
			MethodInfo method = FindMessage(target.GetType(), name);
			if (method == null) return false;
			try
			{
				object[] args = method.GetParameters().Length == 1 ? new[] { argument } : null;
				object result = method.Invoke(target, args);
				if (result is IEnumerator routine && target is MonoBehaviour mb && mb.m_GameObject != null && mb.m_GameObject.activeInHierarchy)
					Coroutines.Start(mb, routine, name);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			return true;
		}

		internal static IEnumerator CallCoroutineMethod (MonoBehaviour target, string name)
		{
			MethodInfo method = FindMessage(target.GetType(), name);
			if (method == null || !typeof(IEnumerator).IsAssignableFrom(method.ReturnType))
			{
				Debug.LogError("Coroutine '" + name + "' couldn't be started!");
				return null;
			}
			return (IEnumerator)method.Invoke(target, method.GetParameters().Length == 1 ? new object[] { null } : null);
		}

		// ---- destroying ----

		internal static void QueueDestroy (Object obj)
		{
			if (obj.m_DestroyQueued) return;
			obj.m_DestroyQueued = true;
			s_DestroyQueue.Add(obj);
		}

		internal static void DestroyNow (Object obj)
		{
			if (obj.m_Destroyed) return;
			switch (obj)
			{
				case GameObject go:
					if (go.activeInHierarchy && !go.m_IsAsset) OnHierarchyDeactivated(go);
					DestroyHierarchy(go);
					go.m_Transform.m_Parent?.m_Children.Remove(go.m_Transform);
					go.m_Transform.m_Parent = null;
					break;
				case Transform _:
					Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
					return;
				case Component c:
					if (c is Behaviour b) Disable(b);
					if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
					if (c.m_Awoken && c is MonoBehaviour) InvokeMessage(c, "OnDestroy", null);
					c.m_Destroyed = true;
					c.m_GameObject?.m_Components.Remove(c);
					if (c is MonoBehaviour m) Forget(m);
					c.OnDestroyedInternal();
					break;
				default:
					if (obj is ScriptableObject)
					{
						InvokeMessage(obj, "OnDisable", null);
						InvokeMessage(obj, "OnDestroy", null);
					}
					obj.m_Destroyed = true;
					s_Assets.Remove(obj);
					obj.OnDestroyedInternal();
					break;
			}
		}

		static void DestroyHierarchy (GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				if (c is MonoBehaviour mb)
				{
					Coroutines.StopAll(mb);
					if (c.m_Awoken) InvokeMessage(c, "OnDestroy", null);
					Forget(mb);
				}
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray()) DestroyHierarchy(child.gameObject);
			foreach (Component c in go.m_Components)
			{
				c.m_Destroyed = true;
				c.OnDestroyedInternal();
			}
			go.m_Destroyed = true;
			s_GameObjects.Remove(go);
			go.OnDestroyedInternal();
		}

		static void Forget (MonoBehaviour mb) { s_Behaviours.Remove(mb); }

		static void ProcessDestroyQueue ()
		{
			while (s_DestroyQueue.Count > 0)
			{
				Object[] batch = s_DestroyQueue.ToArray();
				s_DestroyQueue.Clear();
				foreach (Object obj in batch)
				{
					obj.m_DestroyQueued = false;
					DestroyNow(obj);
				}
			}
		}

		// ---- cloning (Instantiate) ----

		internal static GameObject CloneHierarchy (GameObject source, Dictionary<Object, Object> map)
		{
			var clones = new List<(Component source, Component clone)>();
			GameObject root = CloneObjects(source, map, clones);
			foreach ((Component src, Component dst) in clones) CopyFields(src, dst, map);
			return root;
		}

		static GameObject CloneObjects (GameObject source, Dictionary<Object, Object> map, List<(Component, Component)> clones)
		{
			var go = new GameObject(source.name, creatingAssets);
			go.layer = source.layer;
			go.tag = source.tag;
			go.hideFlags = source.hideFlags;
			go.m_ActiveSelf = source.m_ActiveSelf;
			map[source] = go;
			foreach (Component c in source.m_Components)
			{
				if (c.m_Destroyed) continue;
				Component copy;
				if (c is Transform t)
				{
					if (t.GetType() != typeof(Transform)) ReplaceTransform(go, t.GetType());
					copy = go.m_Transform;
					go.m_Transform.localPosition = t.localPosition;
					go.m_Transform.localRotation = t.localRotation;
					go.m_Transform.localScale = t.localScale;
				}
				else copy = Attach(go, c.GetType());
				if (c is Behaviour b) ((Behaviour)copy).m_Enabled = b.m_Enabled;
				map[c] = copy;
				clones.Add((c, copy));
			}
			foreach (Transform child in source.m_Transform.m_Children)
			{
				GameObject childCopy = CloneObjects(child.gameObject, map, clones);
				childCopy.m_Transform.m_Parent = go.m_Transform;
				go.m_Transform.m_Children.Add(childCopy.m_Transform);
			}
			return go;
		}

		internal static Object CloneAsset (Object original)
		{
			var copy = (Object)NewInstance(original.GetType());
			CopyFields(original, copy, new Dictionary<Object, Object>());
			copy.m_InstanceID = Object.NextInstanceID();
			if (copy is ScriptableObject asset) LoadAsset(asset);
			return copy;
		}

		// An object of the type through its parameterless constructor, or uninitialized where it has none.
		static object NewInstance (Type type)
		{
			return type.GetConstructor(InstanceMembers, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(type, true)
				: RuntimeHelpers.GetUninitializedObject(type);
		}

		static bool IsStandInType (Type type) { return type.Assembly == typeof(Engine).Assembly; }

		static bool IsEngineBase (Type type)
		{
			return type == typeof(Object) || type == typeof(Component) || type == typeof(Behaviour)
				|| type == typeof(MonoBehaviour) || type == typeof(Transform) || type == typeof(ScriptableObject);
		}

		// Copies what Unity would serialize: for the game's classes the Serialized fields of
		// serializable types; for the stand-ins' own classes all fields but [NonSerialized] ones. Engine objects
		// inside the cloned hierarchy are remapped to their clones; arrays, lists and serializable
		// classes are copied.
		static void CopyFields (object source, object target, Dictionary<Object, Object> map)
		{
			for (Type t = source.GetType(); t != null && !IsEngineBase(t) && t != typeof(object); t = t.BaseType)
			{
				bool all = IsStandInType(t);
				foreach (FieldInfo field in t.GetFields(InstanceMembers | BindingFlags.DeclaredOnly))
				{
					if (all ? field.IsNotSerialized : (!Serialized(field) || !Serializable(field.FieldType))) continue;
					field.SetValue(target, CloneValue(field.GetValue(source), map, all, 0));
				}
			}
		}

		// A field Unity serializes: public or [SerializeField], and not [NonSerialized] or readonly
		// (the callers ask for instance fields, so none is static or const).
		internal static bool Serialized (FieldInfo field)
		{
			return !field.IsNotSerialized && !field.IsInitOnly && (field.IsPublic || field.GetCustomAttribute<SerializeField>() != null);
		}

		static bool Serializable (Type type)
		{
			if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)) return true;
			if (typeof(Delegate).IsAssignableFrom(type)) return false;
			if (type.IsArray) return Serializable(type.GetElementType());
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(type.GetGenericArguments()[0]);
			if (type.IsValueType) return true;
			return type.IsSerializable || type.GetCustomAttribute<SerializableAttribute>() != null;
		}

		static object CloneValue (object value, Dictionary<Object, Object> map, bool all, int depth)
		{
			switch (value)
			{
				case null: return null;
				case Object o: return map.TryGetValue(o, out Object mapped) ? mapped : o;
				case string _: return value;
				case Delegate _: return all ? value : null;
			}
			Type type = value.GetType();
			if (type.IsValueType || depth > 10) return value;
			if (value is Array array)
			{
				Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++) copy.SetValue(CloneValue(array.GetValue(i), map, all, depth + 1), i);
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value) list.Add(CloneValue(item, map, all, depth + 1));
				return list;
			}
			if (Serializable(type))
			{
				if (type.Namespace != null && type.Namespace.StartsWith("System")) return CopyCollection(value);
				object copy = NewInstance(type);
				CopyFields(value, copy, map);
				return copy;
			}
			return all ? CopyCollection(value) : value;
		}

		static object CopyCollection (object value)
		{
			if (!(value is IEnumerable)) return value;
			try { return Activator.CreateInstance(value.GetType(), value); }
			catch { return value; }
		}

		internal static void ActivateNew (GameObject clone)
		{
			if (!clone.m_IsAsset && clone.activeInHierarchy) OnHierarchyActivated(clone);
		}

		// ---- filling a scene object's references ----

		// Gives each null serialized reference of a scene object (or prefab) a blank object of the
		// declared type, as the scene file would have: engine objects are created, GameObjects and
		// components on new child objects (a UI control with its graphic), ScriptableObjects with
		// CreateInstance; null serialized arrays, lists, strings and serializable classes become
		// empty ones, as Unity gives them.
		public static void FillSerializedFields (object target, int depth = 2)
		{
			Component owner = target as Component;
			for (Type t = target.GetType(); t != null && !IsEngineBase(t) && t != typeof(object); t = t.BaseType)
			{
				if (IsStandInType(t)) break;
				foreach (FieldInfo field in t.GetFields(InstanceMembers | BindingFlags.DeclaredOnly))
				{
					if (!Serialized(field)) continue;
					object value = field.GetValue(target);
					Type type = field.FieldType;
					if (value is Object o && o != null) continue;
					if (value != null && !(value is Object)) continue;
					object blank = Blank(type, field.Name, owner, depth);
					if (blank != null) field.SetValue(target, blank);
				}
			}
		}

		static object Blank (Type type, string name, Component owner, int depth)
		{
			if (type == typeof(string)) return "";
			if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
			if (!typeof(Object).IsAssignableFrom(type))
			{
				if (type.IsClass && !type.IsAbstract && Serializable(type) && type.GetConstructor(Type.EmptyTypes) != null && !typeof(Delegate).IsAssignableFrom(type))
					return Activator.CreateInstance(type);
				return null;
			}
			if (type.IsAbstract || type == typeof(Object)) return null;
			if (typeof(ScriptableObject).IsAssignableFrom(type)) return ScriptableObject.CreateInstance(type);
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				if (owner == null || depth <= 0) return null;
				GameObject go;
				using (owner.m_GameObject.m_IsAsset ? AssetScope() : null)
					go = new GameObject(name);
				go.transform.SetParent(owner.transform, false);
				if (type == typeof(GameObject)) return go;
				if (type == typeof(Transform)) return go.transform;
				Component c = go.GetComponent(type) ?? go.AddComponent(type);
				// A UI control, as a scene holds it, is drawn: it gets a graphic (and so a RectTransform).
				if (c is UI.Selectable) go.AddComponent<UI.Image>();
				if (c is MonoBehaviour) FillSerializedFields(c, depth - 1);
				return c;
			}
			ConstructorInfo ctor = type.GetConstructor(InstanceMembers, null, Type.EmptyTypes, null);
			return ctor == null ? null : ctor.Invoke(null);
		}

		// ---- the frame loop ----

		static void RunPendingStarts ()
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (mb.m_Destroyed || !mb.m_Awoken || mb.m_Started || !mb.isActiveAndEnabled) continue;
				mb.m_Started = true;
				InvokeMessage(mb, "Start", null);
			}
		}

		static void Call (string message)
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				if (!mb.m_Destroyed && mb.m_Started && mb.isActiveAndEnabled)
					InvokeMessage(mb, message, null);
		}

		// Runs one frame: FixedUpdate steps (each followed by the physics step), Start, Update,
		// coroutines, the animators' update, LateUpdate, the destroys (after the Update loop and
		// before rendering, as Unity documents), the canvases' layout, the cameras' render callbacks,
		// the end of frame and what it destroyed, and a pending scene load.
		public static void Frame ()
		{
			double now = Time.realtimeSinceStartupAsDouble;
			float delta = s_LastFrameTime < 0 ? 0.02f : (float)(now - s_LastFrameTime);
			s_LastFrameTime = now;
			delta = Mathf.Min(delta, Time.maximumDeltaTime);
			Time.frameCount++;
			Time.unscaledDeltaTime = delta;
			Time.unscaledTime += delta;
			Time.deltaTime = delta * Time.timeScale;
			Time.time += Time.deltaTime;

			Action[] posted;
			lock (s_MainThreadQueue)
			{
				posted = s_MainThreadQueue.ToArray();
				s_MainThreadQueue.Clear();
			}
			foreach (Action action in posted)
			{
				try { action(); }
				catch (Exception e) { Debug.LogException(e); }
			}

			s_FixedAccumulator += Time.deltaTime;
			int steps = 0;
			while (s_FixedAccumulator >= Time.fixedDeltaTime && steps++ < 8)
			{
				s_FixedAccumulator -= Time.fixedDeltaTime;
				Time.fixedTime += Time.fixedDeltaTime;
				Time.inFixedTimeStep = true;
				Call("FixedUpdate");
				Physics.Step(Time.fixedDeltaTime);
				Time.inFixedTimeStep = false;
				Coroutines.Resume(typeof(WaitForFixedUpdate));
			}
			if (steps > 8) s_FixedAccumulator = 0f;

			RunPendingStarts();
			Call("Update");
			Coroutines.Resume(null);
			foreach (Animator animator in FindObjects(typeof(Animator), false))
				if (animator.isActiveAndEnabled) animator.Step(Time.deltaTime);
			Call("LateUpdate");
			try { afterLateUpdate?.Invoke(); }
			catch (Exception e) { Debug.LogException(e); }
			ProcessDestroyQueue();
			Canvas.ForceUpdateCanvases();
			Camera.RenderCameras();
			inEndOfFrame = true;
			Coroutines.Resume(typeof(WaitForEndOfFrame));
			inEndOfFrame = false;
			ProcessDestroyQueue();
			if (s_PendingSceneLoad != null) LoadScene();
		}

		internal static AsyncOperation QueueSceneLoad ()
		{
			s_PendingSceneLoad ??= new AsyncOperation();
			return s_PendingSceneLoad;
		}

		// Destroys the scene's objects but those kept with DontDestroyOnLoad, then builds the scene.
		public static void LoadScene ()
		{
			AsyncOperation op = s_PendingSceneLoad ?? new AsyncOperation();
			s_PendingSceneLoad = null;
			foreach (GameObject go in SceneObjects())
				if (go.m_Transform.parent == null && !go.m_DontDestroyOnLoad) DestroyNow(go);
			Time.s_LevelLoadTime = Time.time;
			sceneBuilder?.Invoke();
			SceneManager.RaiseLoaded();
			op.SetDone();
		}

		internal static void RequestQuit () { s_QuitRequested = true; }

		// Runs frames, about targetFrameRate (default 60) a second, until Application.Quit, then
		// sends OnApplicationQuit and destroys the objects as Unity does on quit; the exit code is 0.
		public static int Run ()
		{
			while (!s_QuitRequested)
			{
				double start = Time.realtimeSinceStartupAsDouble;
				Frame();
				double frameTime = 1.0 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
				double left = frameTime - (Time.realtimeSinceStartupAsDouble - start);
				if (left > 0 && !s_QuitRequested) Thread.Sleep(TimeSpan.FromSeconds(left));
			}
			Shutdown();
			return 0;
		}

		// OnApplicationQuit to every live behaviour, then every object is destroyed.
		static void Shutdown ()
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				if (!mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
					InvokeMessage(mb, "OnApplicationQuit", null);
			foreach (GameObject go in SceneObjects())
				if (go.m_Transform.parent == null) DestroyNow(go);
			s_DestroyQueue.Clear();
		}

		// Puts the loop back to its first state (for tests that run the game several times in one
		// process): every object is destroyed, the clocks keep running.
		public static void Reset ()
		{
			Shutdown();
			foreach (GameObject go in s_GameObjects.ToArray()) DestroyNow(go);
			foreach (Object asset in s_Assets.ToArray()) DestroyNow(asset);
			s_GameObjects.Clear();
			s_Assets.Clear();
			s_Behaviours.Clear();
			Coroutines.Clear();
			s_PendingSceneLoad = null;
			s_QuitRequested = false;
			sceneBuilder = null;
			afterLateUpdate = null;
			afterAwake = null;
		}
	}
}
