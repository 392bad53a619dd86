using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;

namespace Example
{
	// Starts the game as the Unity player does: the assets the first scene references are loaded,
	// the [RuntimeInitializeOnLoadMethod(BeforeSceneLoad)] methods run, the player's first scene
	// loads (it holds nothing that runs), then the AfterSceneLoad ones run (Settings reads
	// settings.ini), then the room scene's objects are built (Scene.Build) and wake. Scenes and
	// asset files are not here, so the assets and objects are built in code (Assets.cs, Scene.cs).
	public static class Boot
	{
		public static void Start ()
		{
			Assets.Build();
			RunInitializers(RuntimeInitializeLoadType.BeforeSceneLoad);
			Engine.LoadScene();
			RunInitializers(RuntimeInitializeLoadType.AfterSceneLoad);
			Engine.sceneBuilder = Scene.Build;
			Engine.LoadScene();
		}

		static void RunInitializers (RuntimeInitializeLoadType loadType)
		{
			Assembly game = typeof(CoroutineManager).Assembly;
			foreach (Type type in game.GetTypes())
				foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					var attribute = method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
					if (attribute == null || attribute.loadType != loadType) continue;
					try
					{
						method.Invoke(null, null);
					}
					catch (TargetInvocationException e)
					{
						Debug.LogException(e.InnerException);
					}
				}
		}
	}
}
