// Stand-in for UnityEngine.SceneManagement (the Unity engine is not on this machine): scene assets
// are not here, so loading the scene destroys the scene's objects (DontDestroyOnLoad ones stay) and
// has the start build them again, at the end of the frame as Unity does.
using System;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene
	{
		readonly int m_Handle;
		internal Scene (int handle) { m_Handle = handle; }
		public string name { get { return m_Handle < 0 ? "DontDestroyOnLoad" : SceneManager.sceneName; } }
		public int buildIndex { get { return m_Handle < 0 ? -1 : 0; } }
		public bool isLoaded { get { return true; } }
		public bool IsValid () { return true; }
	}

	public static class SceneManager
	{
		internal static string sceneName = "Room";

		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static event Action<Scene> sceneUnloaded;

		public static int sceneCount { get { return 1; } }

		public static Scene GetActiveScene () { return new Scene(0); }

		public static void LoadScene (int sceneBuildIndex) { LoadScene(sceneName, LoadSceneMode.Single); }

		public static void LoadScene (string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

		public static void LoadScene (string name, LoadSceneMode mode) { Engine.QueueSceneLoad(); }

		public static AsyncOperation LoadSceneAsync (int sceneBuildIndex) { return Engine.QueueSceneLoad(); }

		public static AsyncOperation LoadSceneAsync (string name) { return Engine.QueueSceneLoad(); }

		internal static void RaiseLoaded ()
		{
			sceneUnloaded?.Invoke(new Scene(0));
			sceneLoaded?.Invoke(new Scene(0), LoadSceneMode.Single);
		}
	}
}
