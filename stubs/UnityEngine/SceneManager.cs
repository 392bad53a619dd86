// Stand-in for UnityEngine.SceneManagement (the Unity engine is not on this machine): scene assets
// are not here, so loading the scene destroys the scene's objects (DontDestroyOnLoad ones stay) and
// has the start build them again, at the end of the frame as Unity does.
using System;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	// The one scene there is.
	public struct Scene
	{
		public int buildIndex { get { return 0; } }
	}

	public static class SceneManager
	{
		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		public static Scene GetActiveScene () { return new Scene(); }

		public static void LoadScene (int sceneBuildIndex) { Engine.QueueSceneLoad(); }

		internal static void RaiseLoaded () { sceneLoaded?.Invoke(new Scene(), LoadSceneMode.Single); }
	}
}
