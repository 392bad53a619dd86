// Stand-in for UnityEngine.ScriptableObject (the Unity engine is not on this machine): created with
// CreateInstance, kept as a loaded asset for Resources.FindObjectsOfTypeAll, Awake and OnEnable on
// creation as in Unity.
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T> () where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		public static ScriptableObject CreateInstance (Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.name = "";
			Engine.LoadAsset(so);
			return so;
		}
	}
}
