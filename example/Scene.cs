using Mirror.LiteNetLib4Mirror;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Example
{
	// The room scene's objects that the code looks up or needs to run, built in code as the scene
	// file would hold them. Called at the start and again for every SceneManager.LoadScene.
	public static class Scene
	{
		public static void Build ()
		{
			Spawn<DatabasesContainer>("DatabasesContainer").databases = Assets.databases;
			BuildNetworkManager();
			BuildPlayerRig();
			BuildNetplayMenu();
			BuildMainMenu();
			Spawn<VRInputModule>("EventSystem");
			Spawn<FanController>("FanController");
			Spawn<LightUnderDoorController>("LightUnderDoorController");
			Spawn<GameManager>("GameManager");
			Spawn<RemoteCoreManager>("RemoteCoreManager");
			Spawn<RemoteTextureManager>("RemoteTextureManager");
			Spawn<SaveMenu>("SaveMenu");
			Spawn<SettingsMenu>("SettingsMenu");
			Spawn<InventoryMenu>("InventoryMenu");
			Spawn<GraphicSettingsManager>("GraphicSettingsManager");
			Spawn<ThumbnailCamera>("ThumbnailCamera");
			Spawn<ReflectionProbeManager>("ReflectionProbeManager");
			Spawn<NightLightsManager>("NightLightsManager");
			Spawn<SkyManager>("SkyManager");
			Spawn<Clock>("Clock");
		}

		// The network manager with its transport and the player prefab; it keeps itself across
		// scene loads, so the copy each reload builds removes itself.
		static void BuildNetworkManager ()
		{
			var go = new GameObject("NetworkManager");
			go.SetActive(false);
			go.AddComponent<LiteNetLib4MirrorTransport>();
			go.AddComponent<NetworkManager>().playerPrefab = Assets.player;
			go.SetActive(true);
		}

		// The local player's rig (desktop camera) with its head group: the shadow, the nose and the
		// clown nose.
		static void BuildPlayerRig ()
		{
			var go = new GameObject("PlayerRig");
			go.SetActive(false);
			PlayerVRSetup setup = go.AddComponent<PlayerVRSetup>();
			Engine.FillSerializedFields(setup);
			Transform head = go.transform.Find("headGroup");
			new GameObject("HeadShadow").transform.SetParent(head, false);
			Transform nose = new GameObject("Nose", typeof(MeshRenderer)).transform;
			nose.SetParent(head, false);
			new GameObject("Clown", typeof(MeshRenderer)).transform.SetParent(nose, false);
			go.SetActive(true);
		}

		// The netplay page of the menu, where the network log is shown; its buttons have labels
		// and the voice settings panel starts closed.
		static void BuildNetplayMenu ()
		{
			var go = new GameObject("NetplayMenu");
			go.SetActive(false);
			NetplayMenu menu = go.AddComponent<NetplayMenu>();
			Engine.FillSerializedFields(menu);
			foreach (Button button in go.GetComponentsInChildren<Button>(true))
				new GameObject("Text", typeof(Text)).transform.SetParent(button.transform, false);
			go.transform.Find("voiceSettingsPanel").gameObject.SetActive(false);
			go.SetActive(true);
		}

		// The menu root (its pages hidden until the menu is toggled); the netplay tab is a button
		// with a title, as TabButton needs.
		static void BuildMainMenu ()
		{
			var go = new GameObject("MainMenu");
			go.SetActive(false);
			MainMenu menu = go.AddComponent<MainMenu>();
			Engine.FillSerializedFields(menu);
			GameObject tab = go.transform.Find("netplayTab").gameObject;
			tab.AddComponent<Button>();
			tab.AddComponent<TMPro.TextMeshProUGUI>();
			go.SetActive(true);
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
