// Stand-in for UnityEngine.Resources (the Unity engine is not on this machine): Load answers what
// the start registered under a path (the game's asset files are not here), FindObjectsOfTypeAll
// searches every live object, assets and inactive ones included.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> s_Registered = new Dictionary<string, Object>();

		// Used by the start to place an asset where Resources.Load looks for it.
		public static void Register (string path, Object asset) { s_Registered[path] = asset; }

		public static Object Load (string path) { return Load(path, typeof(Object)); }

		public static T Load<T> (string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static Object Load (string path, Type systemTypeInstance)
		{
			if (s_Registered.TryGetValue(path, out Object asset) && asset != null)
			{
				if (systemTypeInstance.IsInstanceOfType(asset)) return asset;
				if (asset is GameObject go && typeof(Component).IsAssignableFrom(systemTypeInstance)) return go.GetComponent(systemTypeInstance);
			}
			return null;
		}

		public static T[] FindObjectsOfTypeAll<T> () where T : Object
		{
			return Engine.FindObjects(typeof(T), true).Cast<T>().ToArray();
		}
	}
}
