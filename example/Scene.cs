using Mirror.LiteNetLib4Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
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
			Spawn<SelectableManager>("SelectableManager");
			Spawn<VirtualGamepadInput>("VirtualGamepadInput");
			Spawn<ScreenLightManager>("ScreenLightManager");
			FanController fan = BuildFanController();
			SkyManager sky = Spawn<SkyManager>("SkyManager");
			BuildClock(sky, fan);
			BuildNightLightsManager();
			Spawn<LightUnderDoorController>("LightUnderDoorController");
			BuildBaseboardController();
			Spawn<GameManager>("GameManager");
			Spawn<RemoteCoreManager>("RemoteCoreManager");
			Spawn<RemoteTextureManager>("RemoteTextureManager");
			BuildGraphicSettingsManager();
			BuildThumbnailCamera();
			Spawn<ReflectionProbeManager>("ReflectionProbeManager");
			BuildSettingsWizard();
			Room.Build();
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

		// The local player's rig with its head group (the shadow, the nose and the clown nose). On
		// the desktop the rig is the body PlayerController moves; its camera is the main camera,
		// holds the effects the graphics settings switch, and carries the ObjectGrabber with its
		// hand in front of it.
		static void BuildPlayerRig ()
		{
			var go = new GameObject("PlayerRig");
			go.SetActive(false);
			PlayerVRSetup setup = go.AddComponent<PlayerVRSetup>();
			Engine.FillSerializedFields(setup);
			Transform head = go.transform.Find("headGroup");
			new GameObject("HeadShadow").transform.SetParent(head, false);
			Transform nose = Child<MeshRenderer>(head, "Nose").transform;
			Child<MeshRenderer>(nose, "Clown");
			GameObject camera = go.transform.Find("desktopCamera").gameObject;
			camera.tag = "MainCamera";
			camera.AddComponent<PostProcessLayer>();
			camera.AddComponent<AmplifyOcclusionEffect>();
			Engine.FillSerializedFields(camera.AddComponent<ObjectGrabber>());
			Room.BuildDesktopCamera(camera);
			go.AddComponent<Rigidbody>();
			Engine.FillSerializedFields(go.AddComponent<PlayerController>());
			go.SetActive(true);
		}

		// The netplay page of the menu, where the network log is shown; its buttons have labels,
		// its dropdowns their choices (show player names: 3, voice sensitivity: 4) and the voice
		// settings panel starts closed. It stays out of the menu's hidden container, so it wakes
		// at the start: it finds the room's address and keeps the log while the menu is closed.
		static void BuildNetplayMenu ()
		{
			var go = new GameObject("NetplayMenu");
			go.SetActive(false);
			NetplayMenu menu = go.AddComponent<NetplayMenu>();
			Engine.FillSerializedFields(menu);
			foreach (Button button in go.GetComponentsInChildren<Button>(true))
				Child<Text>(button.transform, "Text");
			Options(go.transform.Find("showPlayerNames").GetComponent<Dropdown>(), 3);
			Options(go.transform.Find("voiceSensibility").GetComponent<Dropdown>(), 4);
			go.transform.Find("falloff").GetComponent<Slider>().maxValue = 4f;
			go.transform.Find("voiceSettingsPanel").gameObject.SetActive(false);
			go.SetActive(true);
		}

		// The menu root; the netplay tab is a button with a title, as TabButton needs. The
		// inventory, settings and save pages are in its container, which MainMenu hides as it
		// wakes: the pages wake when the menu is first shown.
		static void BuildMainMenu ()
		{
			var go = new GameObject("MainMenu");
			go.SetActive(false);
			MainMenu menu = go.AddComponent<MainMenu>();
			Engine.FillSerializedFields(menu);
			GameObject tab = go.transform.Find("netplayTab").gameObject;
			tab.AddComponent<Button>();
			tab.AddComponent<TextMeshProUGUI>();
			BuildInventoryMenu(menu.container.transform);
			BuildSettingsMenu(menu.container.transform);
			BuildSaveMenu(menu.container.transform);
			go.SetActive(true);
		}

		// The inventory page: the column of category and medium buttons (content), and the area
		// (targetContainer) holding a laid-out scroll view that Awake hides. The button and scroll
		// view prefabs are built here.
		static void BuildInventoryMenu (Transform parent)
		{
			InventoryMenu menu = Child<InventoryMenu>(parent, "InventoryMenu");
			menu.content = Child<RectTransform>(menu.transform, "content");
			menu.targetContainer = Child<RectTransform>(menu.transform, "targetContainer");
			using (Engine.AssetScope())
			{
				menu.menuButtonPrefab = new GameObject("InventoryMenuButton", typeof(RectTransform));
				Engine.FillSerializedFields(menu.menuButtonPrefab.AddComponent<InventoryMenuButton>());
				menu.inventoryScrollViewPrefab = InventoryScrollViewPrefab();
			}
			Object.Instantiate(menu.inventoryScrollViewPrefab, menu.targetContainer);
		}

		// A scroll view of the inventory: a viewport with a grid of tiles (content) and the tile
		// prefab. A tile has a container scaled as it scrolls, a button, a title and its panels;
		// the triangle count sits in a panel of its own, which the tile shows or hides; it shows
		// no asset and no prefab until InventoryScrollView gives it one.
		static GameObject InventoryScrollViewPrefab ()
		{
			var go = new GameObject("InventoryScrollView", typeof(RectTransform));
			InventoryScrollView view = go.AddComponent<InventoryScrollView>();
			view.viewport = Child<RectTransform>(go.transform, "viewport");
			view.viewport.sizeDelta = new Vector2(400f, 300f);
			view.content = Child<GridLayoutGroup>(view.viewport, "content").GetComponent<RectTransform>();
			ScrollRect scroll = go.AddComponent<ScrollRect>();
			scroll.viewport = view.viewport;
			scroll.content = view.content;

			var tile = new GameObject("InventoryItem", typeof(RectTransform));
			InventoryItem item = tile.AddComponent<InventoryItem>();
			Engine.FillSerializedFields(item);
			Object.DestroyImmediate(item.prefab);
			Object.DestroyImmediate(item.asset);
			item.prefab = item.asset = null;
			item.trianglesText.transform.SetParent(Child<RectTransform>(tile.transform, "trianglesPanel"), false);
			view.InventoryItemPrefab = tile;
			return go;
		}

		// The settings page. Each rotation slider has a row of its own (one row shows at a time),
		// the resolution dropdown sits in a row with its label, and the host-only controls have
		// their tooltips. Dropdowns get as many choices as their setting has values and sliders
		// the setting's range (the scene's labels are not known; the code reads the index).
		static void BuildSettingsMenu (Transform parent)
		{
			SettingsMenu menu = Child<SettingsMenu>(parent, "SettingsMenu");
			menu.snapRotation = Child<Slider>(Child<RectTransform>(menu.transform, "snapRotationRow"), "snapRotation");
			menu.smoothRotationSpeed = Child<Slider>(Child<RectTransform>(menu.transform, "smoothRotationRow"), "smoothRotationSpeed");
			Transform resolutionRow = Child<RectTransform>(menu.transform, "resolutionRow");
			Child<Text>(resolutionRow, "label");
			menu.resolution = Child<Dropdown>(resolutionRow, "resolution");
			menu.resolution.captionText = Child<Text>(menu.resolution.transform, "caption");
			Engine.FillSerializedFields(menu);
			foreach (UnityEngine.UI.Selectable control in new UnityEngine.UI.Selectable[] { menu.season, menu.randomEvents,
				menu.gameSpawner, menu.objectSpawner, menu.hideClock, menu.lightUnderDoor, menu.hideBaseboard, menu.altHandPhysics })
				Engine.FillSerializedFields(Child<Tooltip>(control.transform, "Tooltip"));

			Options(menu.season, 6);
			Options(menu.gameSpawner, 4);
			Options(menu.randomEvents, 3);
			Options(menu.aoQuality, 5);
			Options(menu.ssrQuality, 8);
			Options(menu.screenLightColorUpdate, 3);
			Options(menu.screenLightBounceQuality, 3);
			Options(menu.screenLightShadowQuality, 5);
			Options(menu.labelResolution, 3);
			Options(menu.labelFallbackResolution, 2);
			Options(menu.movementMode, 2);
			Options(menu.rotationMode, 2);
			Options(menu.viveTouchMode, 3);
			Options(menu.gunAlignmentDirection, 2);
			Options(menu.gunGripTrigger, 2);
			Options(menu.gunGripAction, 5);
			Options(menu.gunPointUp, 8);
			Options(menu.gunPointDown, 8);
			Range(menu.retroarchVolume, 0f, 2f);
			Range(menu.ssaa, 0.5f, 2f);
			Range(menu.bloom, 0f, 2f);
			Range(menu.snapRotation, 0f, 355f);
			Range(menu.smoothRotationSpeed, 1f, 5f);
			Range(menu.playerScale, 0.5f, 1.5f);
			Range(menu.gunRecoil, 0f, 10f);
		}

		// The save page: a scroll view whose content holds the default room's row and slot 1's
		// row, which SaveMenu copies for the other slots. A row's load button dims through its
		// InteractableUIController; the new-room dialog offers the four spawn choices.
		static void BuildSaveMenu (Transform parent)
		{
			SaveMenu menu = Child<SaveMenu>(parent, "SaveMenu");
			menu.counter = Child<Text>(menu.transform, "counter");
			ScrollRect scroll = Child<ScrollRect>(menu.transform, "Scroll View");
			scroll.viewport = Child<RectTransform>(scroll.transform, "Viewport");
			scroll.content = Child<RectTransform>(scroll.viewport, "Content");
			foreach (string name in new[] { "Default Room", "Slot" })
			{
				SaveSlot slot = Child<RectTransform>(scroll.content, name).gameObject.AddComponent<SaveSlot>();
				Engine.FillSerializedFields(slot);
				slot.transform.Find("loadButton").gameObject.AddComponent<InteractableUIController>();
				Options(slot.transform.Find("newSpawnGames").GetComponent<Dropdown>(), 4);
			}
		}

		// The ceiling fan with its blades and the room's light.
		static FanController BuildFanController ()
		{
			var go = new GameObject("FanController");
			go.SetActive(false);
			FanController fan = go.AddComponent<FanController>();
			Assets.Set(fan, "lights", new[] { Child<Light>(go.transform, "Light") });
			Engine.FillSerializedFields(fan);
			go.SetActive(true);
			return fan;
		}

		// The wall clock: its face (container, hidden until the show_clock setting reaches it), the
		// three hands with the material named "Clock" that MainInstance copies, the arrows shown
		// while it is selected, and the sky and fan that set its glow.
		static void BuildClock (SkyManager sky, FanController fan)
		{
			var go = new GameObject("Clock");
			go.SetActive(false);
			Clock clock = go.AddComponent<Clock>();
			Assets.Set(clock, "skyManager", sky);
			Assets.Set(clock, "fanController", fan);
			Engine.FillSerializedFields(clock);
			Transform face = go.transform.Find("container");
			var material = new Material(Shader.Find("Standard")) { name = "Clock" };
			foreach (string hand in new[] { "pointerSeconds", "pointerMinutes", "pointerHours" })
			{
				Transform pointer = go.transform.Find(hand);
				pointer.SetParent(face, false);
				pointer.gameObject.AddComponent<MeshRenderer>().sharedMaterial = material;
			}
			go.SetActive(true);
		}

		// The room's lamps that light up at night: the curve is 1 (lamps on) before 0.27 of the day
		// (about 6:30) and from 0.78 (about 18:45); lamp 0 switches first.
		static void BuildNightLightsManager ()
		{
			var go = new GameObject("NightLightsManager");
			go.SetActive(false);
			NightLightsManager lights = go.AddComponent<NightLightsManager>();
			float step = float.PositiveInfinity;
			lights.lamps = new AnimationCurve(new Keyframe(0f, 1f, step, step), new Keyframe(0.27f, 0f, step, step), new Keyframe(0.78f, 1f, step, step));
			lights.lights = new GameObject[3];
			for (int i = 0; i < lights.lights.Length; i++)
				lights.lights[i] = Child<Light>(go.transform, "Lamp " + i).gameObject;
			go.SetActive(true);
		}

		// The networked switch of the room's baseboards.
		static void BuildBaseboardController ()
		{
			BaseboardController baseboards = Spawn<BaseboardController>("BaseboardController");
			baseboards.baseboards.Add(Child<MeshRenderer>(baseboards.transform, "Baseboard").gameObject);
		}

		// The post-processing volume whose profile holds the reflections and bloom the graphics
		// settings change.
		static void BuildGraphicSettingsManager ()
		{
			var go = new GameObject("GraphicSettingsManager");
			go.SetActive(false);
			GraphicSettingsManager manager = go.AddComponent<GraphicSettingsManager>();
			manager.volume = Child<PostProcessVolume>(go.transform, "PostProcessVolume");
			manager.volume.profile.settings.Add(ScriptableObject.CreateInstance<ScreenSpaceReflections>());
			manager.volume.profile.settings.Add(ScriptableObject.CreateInstance<Bloom>());
			go.SetActive(true);
		}

		// The camera above the room that renders a save slot's thumbnail into its texture.
		static void BuildThumbnailCamera ()
		{
			var go = new GameObject("ThumbnailCamera");
			go.SetActive(false);
			ThumbnailCamera thumbnails = go.AddComponent<ThumbnailCamera>();
			thumbnails.isometricCamera = Child<Camera>(go.transform, "IsometricCamera");
			thumbnails.isometricCamera.targetTexture = new RenderTexture(256, 256, 24);
			go.SetActive(true);
		}

		// The first start's prompt for random events, with its warning shown when the settings
		// file can't be written; it removes itself once the choice is made.
		static void BuildSettingsWizard ()
		{
			var go = new GameObject("SettingsWizard");
			go.SetActive(false);
			Child<RectTransform>(go.transform, "FilePermissionWarning").gameObject.SetActive(false);
			go.AddComponent<SettingsWizard>();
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

		// A child object with the component (a prefab's child while an asset scope is open).
		internal static T Child<T> (Transform parent, string name) where T : Component
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent, false);
			return go.GetComponent<T>() ?? go.AddComponent<T>();
		}

		static void Options (Dropdown dropdown, int count)
		{
			for (int i = 0; i < count; i++) dropdown.options.Add(new Dropdown.OptionData(i.ToString()));
		}

		static void Range (Slider slider, float min, float max)
		{
			slider.minValue = min;
			slider.maxValue = max;
		}
	}
}
