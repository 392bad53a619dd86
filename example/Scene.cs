using UnityEngine;
using UnityEngine.StandIn;

namespace Example
{
	// The room scene's objects that the code looks up or needs to run, built in code as the scene
	// file would hold them. Called at the start and again for every SceneManager.LoadScene.
	public static class Scene
	{
		public static void Build ()
		{
			Spawn<DatabasesContainer>("DatabasesContainer").databases = Assets.databases;
		}

		// A scene object with one component whose serialized references get blank objects,
		// awakened once they are filled, as a scene file's objects are.
		public static T Spawn<T> (string name) where T : Component
		{
			var go = new GameObject(name);
			go.SetActive(false);
			T component = go.AddComponent<T>();
			Engine.FillSerializedFields(component);
			go.SetActive(true);
			return component;
		}
	}
}
