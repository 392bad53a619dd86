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
			BuildFloor();
			BuildNetworkManager();
			BuildPlayerRig();
			BuildMainMenu(BuildNetplayMenu());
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

		// The room's floor: a box whose top is at height 0, on which bodies come to rest.
		static void BuildFloor ()
		{
			BoxCollider floor = new GameObject("Floor").AddComponent<BoxCollider>();
			floor.transform.position = new Vector3(0f, -0.5f, 0f);
			floor.size = new Vector3(20f, 1f, 20f);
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
		// hand in front of it. The rig stands on the floor with a body as tall as the player; the
		// camera is at eye height inside it.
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
			camera.transform.localPosition = new Vector3(0f, 1.6f, 0f);
			camera.AddComponent<PostProcessLayer>();
			camera.AddComponent<AmplifyOcclusionEffect>();
			Engine.FillSerializedFields(camera.AddComponent<ObjectGrabber>());
			Room.BuildDesktopCamera(camera);
			go.AddComponent<Rigidbody>();
			CapsuleCollider body = go.AddComponent<CapsuleCollider>();
			body.center = new Vector3(0f, 0.9f, 0f);
			body.height = 1.8f;
			body.radius = 0.25f;
			// Frictionless, so that the floor does not hold back the walk PlayerController sets.
			body.sharedMaterial = new PhysicMaterial { name = "Player", dynamicFriction = 0f, frictionCombine = PhysicMaterialCombine.Minimum };
			Engine.FillSerializedFields(go.AddComponent<PlayerController>());
			go.SetActive(true);
		}

		// The netplay page of the menu: its controls are laid out in a grid, its buttons have
		// labels, its dropdowns their choices (show player names: 3, voice sensitivity: 4). The
		// player list is a scroll view in the grid whose viewport clips the rows, one under another
		// as tall as they are; the hidden row template has no player, its name and mute toggle side
		// by side. Below the grid, the network log's scroll view (its text the content) and beside
		// it the quick voice toggles; the voice settings panel, which starts closed and which its
		// button opens and closes, holds the other voice controls in their place. It wakes at the
		// start, before it joins the menu's hidden container as the netplay tab's page: it finds
		// the room's address and keeps the log while the menu is closed.
		static NetplayMenu BuildNetplayMenu ()
		{
			var go = new GameObject("NetplayMenu");
			go.SetActive(false);
			NetplayMenu menu = go.AddComponent<NetplayMenu>();
			Engine.FillSerializedFields(menu);
			Grid(menu);
			ScrollRect playersScroll = Child<ScrollRect>(go.transform, "playersScroll");
			playersScroll.viewport = Child<RectTransform>(playersScroll.transform, "Viewport");
			playersScroll.viewport.sizeDelta = new Vector2(90f, 90f);
			playersScroll.viewport.gameObject.AddComponent<RectMask2D>();
			GridLayoutGroup players = go.transform.Find("playersContainer").gameObject.AddComponent<GridLayoutGroup>();
			Assets.Set(menu, "playersContainer", players.transform);
			players.transform.SetParent(playersScroll.viewport, false);
			Column(playersScroll, players, new Vector2(90f, 30f));
			LobbyPlayer template = go.transform.Find("lobbyPlayerTemplate").GetComponent<LobbyPlayer>();
			Object.DestroyImmediate(template.networkPlayer.gameObject);
			template.networkPlayer = null;
			template.gameObject.AddComponent<GridLayoutGroup>().cellSize = new Vector2(45f, 30f);
			template.gameObject.SetActive(false);
			Button voiceSettings = Child<Image>(go.transform, "voiceSettingsButton").gameObject.AddComponent<Button>();
			voiceSettings.onClick.AddPersistentListener(menu, "ToggleVoiceChatSettings");
			foreach (Button button in go.GetComponentsInChildren<Button>(true))
				Child<Text>(button.transform, "Text");
			Options(go.transform.Find("showPlayerNames").GetComponent<Dropdown>(), 3);
			Options(go.transform.Find("voiceSensibility").GetComponent<Dropdown>(), 4);
			go.transform.Find("falloff").GetComponent<Slider>().maxValue = 4f;
			ScrollRect log = go.transform.Find("logScrollRect").GetComponent<ScrollRect>();
			log.content = (RectTransform)go.transform.Find("logText");
			log.content.SetParent(log.transform, false);
			log.content.anchorMin = Vector2.zero;
			log.content.anchorMax = Vector2.one;
			log.content.sizeDelta = log.content.anchoredPosition = Vector2.zero;
			Panel(menu, "logPanel", new Vector2(90f, -180f), new Vector2(810f, 360f), new Vector2(810f, 360f), "logScrollRect");
			Panel(menu, "quickVoiceSettings", new Vector2(0f, -180f), new Vector2(90f, 360f), new Vector2(90f, 90f), "quickEnableVoice", "quickMute");
			Panel(menu, "voiceSettingsPanel", new Vector2(0f, -180f), new Vector2(900f, 360f), new Vector2(90f, 90f), "enableVoice", "mute",
				"inputDevice", "voiceSensibility", "micVolume", "micVolumeText", "voiceVolume", "voiceVolumeText", "micAmplitude", "ducking",
				"duckingText", "falloff", "falloffText");
			go.transform.Find("voiceSettingsPanel").gameObject.SetActive(false);
			go.SetActive(true);
			return menu;
		}

		// Makes the grid, a child of the scroll view's viewport, its content: one column of rows of
		// the cell's size at the top of the viewport, as tall as its rows.
		static void Column (ScrollRect scroll, GridLayoutGroup rows, Vector2 cell)
		{
			rows.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
			rows.constraintCount = 1;
			rows.cellSize = cell;
			rows.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
			scroll.content = (RectTransform)rows.transform;
			scroll.content.anchorMin = scroll.content.anchorMax = scroll.content.pivot = new Vector2(0.5f, 1f);
			scroll.content.sizeDelta = new Vector2(cell.x, 0f);
			scroll.content.anchoredPosition = Vector2.zero;
		}

		// Moves the page's named controls into the panel its field names, set outside the page's
		// grid at the offset from the page's upper left corner, in a grid of its own with cells of
		// the size.
		static void Panel (NetplayMenu menu, string name, Vector2 position, Vector2 size, Vector2 cell, params string[] controls)
		{
			Transform page = menu.transform;
			GridLayoutGroup grid = page.Find(name).gameObject.AddComponent<GridLayoutGroup>();
			grid.cellSize = cell;
			var panel = (RectTransform)grid.transform;
			Assets.Set(menu, name, panel);
			panel.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
			panel.anchorMin = panel.anchorMax = panel.pivot = Vector2.up;
			panel.sizeDelta = size;
			panel.anchoredPosition = position;
			foreach (string control in controls) page.Find(control).SetParent(panel, false);
		}

		// The menu root, a world-space canvas at a scene's scale (a millimetre a unit), its rect
		// around the tabs and pages. Its container holds a tab for each page (inventory, settings,
		// save, netplay), each showing its page's two panels; the inventory tab is the one
		// selected, so the other pages' panels start hidden. MainMenu hides the container as it
		// wakes: a page wakes when it is first shown.
		static void BuildMainMenu (NetplayMenu netplay)
		{
			var go = new GameObject("MainMenu");
			go.SetActive(false);
			MainMenu menu = go.AddComponent<MainMenu>();
			var container = Child<Canvas>(go.transform, "container").GetComponent<RectTransform>();
			container.localScale = Vector3.one * 0.001f;
			container.sizeDelta = new Vector2(1200f, 900f);
			menu.container = container.gameObject;
			InventoryMenu inventory = BuildInventoryMenu(container);
			Tab(container, "inventoryTab", inventory.gameObject, inventory.targetContainer.gameObject, true);
			Tab(container, "settingsTab", BuildSettingsMenu(container).gameObject, Child<RectTransform>(container, "settingsRightPanel").gameObject, false);
			Tab(container, "saveTab", BuildSaveMenu(container).gameObject, Child<RectTransform>(container, "saveRightPanel").gameObject, false);
			netplay.transform.SetParent(container, false);
			Assets.Set(menu, "netplayTab", Tab(container, "netplayTab", netplay.gameObject, Child<RectTransform>(container, "netplayRightPanel").gameObject, false));
			go.SetActive(true);
		}

		// A tab: a button with a title in the row above the pages, whose click shows its two panels
		// and hides the other tab's.
		static TabButton Tab (Transform parent, string name, GameObject leftPanel, GameObject rightPanel, bool selected)
		{
			Button button = Child<Image>(parent, name).gameObject.AddComponent<Button>();
			((RectTransform)button.transform).anchoredPosition = new Vector2(-300f + 150f * parent.GetComponentsInChildren<TabButton>(true).Length, 250f);
			Child<TextMeshProUGUI>(button.transform, "title");
			TabButton tab = button.gameObject.AddComponent<TabButton>();
			tab.isSelected = selected;
			Assets.Set(tab, "leftPanel", leftPanel);
			Assets.Set(tab, "rightPanel", rightPanel);
			leftPanel.SetActive(selected);
			rightPanel.SetActive(selected);
			button.onClick.AddPersistentListener(tab, "Clicked");
			return tab;
		}

		// The inventory page: the column of category and medium buttons (content, a grid of one
		// column from just below the tabs) on the left, and the area (targetContainer) in the middle
		// holding a laid-out scroll view that Awake hides. The button prefab (a click on its button
		// selects its page; title and button fill its cell) and the scroll view prefab are built here.
		static InventoryMenu BuildInventoryMenu (Transform parent)
		{
			InventoryMenu menu = Child<InventoryMenu>(parent, "InventoryMenu");
			GridLayoutGroup column = Child<GridLayoutGroup>(menu.transform, "content");
			column.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
			column.constraintCount = 1;
			column.cellSize = new Vector2(100f, 50f);
			menu.content = (RectTransform)column.transform;
			menu.content.anchoredPosition = new Vector2(-350f, 150f);
			menu.targetContainer = Child<RectTransform>(menu.transform, "targetContainer");
			using (Engine.AssetScope())
			{
				menu.menuButtonPrefab = new GameObject("InventoryMenuButton", typeof(RectTransform));
				InventoryMenuButton menuButton = menu.menuButtonPrefab.AddComponent<InventoryMenuButton>();
				Engine.FillSerializedFields(menuButton);
				foreach (Graphic graphic in menu.menuButtonPrefab.GetComponentsInChildren<Graphic>())
					graphic.rectTransform.sizeDelta = column.cellSize;
				menu.menuButtonPrefab.transform.Find("button").GetComponent<Button>().onClick.AddPersistentListener(menuButton, "Clicked");
				menu.inventoryScrollViewPrefab = InventoryScrollViewPrefab();
			}
			Object.Instantiate(menu.inventoryScrollViewPrefab, menu.targetContainer);
			return menu;
		}

		// A scroll view of the inventory: a viewport that clips a grid of tiles (content, four to a
		// row, at the viewport's top, as tall as its rows) and the tile prefab. A tile has a
		// container scaled as it scrolls, a button, a title and its panels; the triangle count sits
		// in a panel of its own, which the tile shows or hides; it shows no asset and no prefab
		// until InventoryScrollView gives it one.
		static GameObject InventoryScrollViewPrefab ()
		{
			var go = new GameObject("InventoryScrollView", typeof(RectTransform));
			InventoryScrollView view = go.AddComponent<InventoryScrollView>();
			view.viewport = Child<RectTransform>(go.transform, "viewport");
			view.viewport.sizeDelta = new Vector2(400f, 300f);
			view.viewport.gameObject.AddComponent<RectMask2D>();
			GridLayoutGroup tiles = Child<GridLayoutGroup>(view.viewport, "content");
			tiles.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
			view.content = (RectTransform)tiles.transform;
			view.content.anchorMin = view.content.anchorMax = view.content.pivot = new Vector2(0.5f, 1f);
			view.content.sizeDelta = new Vector2(400f, 0f);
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

		// The settings page, its controls laid out in a grid. Each rotation slider has a row of its
		// own (one row shows at a time), the resolution dropdown sits in a row with its label, and
		// the host-only controls have their tooltips (a text in the content they show, which the
		// pointer passes through). Dropdowns get as many choices as their setting has values and
		// sliders the setting's range (the scene's labels are not known; the code reads the index).
		static SettingsMenu BuildSettingsMenu (Transform parent)
		{
			SettingsMenu menu = Child<SettingsMenu>(parent, "SettingsMenu");
			menu.snapRotation = Child<Slider>(Child<RectTransform>(menu.transform, "snapRotationRow"), "snapRotation");
			menu.smoothRotationSpeed = Child<Slider>(Child<RectTransform>(menu.transform, "smoothRotationRow"), "smoothRotationSpeed");
			Transform resolutionRow = Child<RectTransform>(menu.transform, "resolutionRow");
			Child<Text>(resolutionRow, "label");
			menu.resolution = Child<Dropdown>(resolutionRow, "resolution");
			menu.resolution.captionText = Child<Text>(menu.resolution.transform, "caption");
			Engine.FillSerializedFields(menu);
			Grid(menu);
			foreach (UnityEngine.UI.Selectable control in new UnityEngine.UI.Selectable[] { menu.season, menu.randomEvents,
				menu.gameSpawner, menu.objectSpawner, menu.hideClock, menu.lightUnderDoor, menu.hideBaseboard, menu.altHandPhysics })
			{
				Tooltip tooltip = Child<Tooltip>(control.transform, "Tooltip");
				Engine.FillSerializedFields(tooltip);
				tooltip.text.transform.SetParent(tooltip.content.transform, false);
				tooltip.text.raycastTarget = false;
			}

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
			return menu;
		}

		// The save page: a scroll view whose content, a grid of one column at the top of the
		// viewport (which clips it) as tall as its rows, holds the default room's row and slot 1's row, which
		// SaveMenu copies for the other slots. A row's save, load, clear and new buttons sit side
		// by side in its buttons panel (shown while the pointer is on the row) and open its
		// dialogs, which cover them; its flash shows only after a save. Each dialog has a confirm
		// and a cancel button, the new-room dialog also its four spawn choices (a dropdown that
		// the dialog's cancel closes) and the spawn-objects toggle, kept as the next new room's
		// settings. The load button dims itself and its label through its InteractableUIController.
		static SaveMenu BuildSaveMenu (Transform parent)
		{
			SaveMenu menu = Child<SaveMenu>(parent, "SaveMenu");
			menu.counter = Child<Text>(menu.transform, "counter");
			ScrollRect scroll = Child<ScrollRect>(menu.transform, "Scroll View");
			scroll.viewport = Child<RectTransform>(scroll.transform, "Viewport");
			scroll.viewport.sizeDelta = new Vector2(400f, 400f);
			scroll.viewport.gameObject.AddComponent<RectMask2D>();
			Column(scroll, Child<GridLayoutGroup>(scroll.viewport, "Content"), new Vector2(400f, 100f));
			foreach (string name in new[] { "Default Room", "Slot" })
			{
				SaveSlot slot = Child<RectTransform>(scroll.content, name).gameObject.AddComponent<SaveSlot>();
				Transform row = slot.transform;
				Assets.Set(slot, "newSpawnGames", Child<DropdownVR>(row, "newSpawnGames"));
				Engine.FillSerializedFields(slot);
				ButtonRow(row.Find("buttonsPanel"));
				row.Find("flash").GetComponent<Image>().enabled = false;
				foreach (string action in new[] { "Save", "Load", "Clear", "New" })
				{
					string field = char.ToLower(action[0]) + action.Substring(1);
					Button open = row.Find(field + "Button").GetComponent<Button>();
					Child<Text>(open.transform, "Text");
					open.transform.SetParent(row.Find("buttonsPanel"), false);
					open.onClick.AddPersistentListener(slot, action + "Dialog");
					Transform dialog = row.Find(field + "Dialog");
					ButtonRow(dialog);
					dialog.gameObject.SetActive(false);
					Child<Button>(dialog, "confirm").onClick.AddPersistentListener(slot, action);
					Child<Button>(dialog, "cancel").onClick.AddPersistentListener(slot, "CancelDialog", false);
				}
				Dropdown games = row.Find("newSpawnGames").GetComponent<Dropdown>();
				Options(games, 4);
				games.onValueChanged.AddPersistentListener(slot, "UpdateNewSlowSettings");
				games.transform.SetParent(row.Find("newDialog"), false);
				Toggle objects = row.Find("newSpawnObjects").GetComponent<Toggle>();
				objects.onValueChanged.AddPersistentListener(slot, "UpdateNewSlowSettings");
				objects.transform.SetParent(row.Find("newDialog"), false);
				Button load = row.Find("buttonsPanel/loadButton").GetComponent<Button>();
				InteractableUIController dimmer = load.gameObject.AddComponent<InteractableUIController>();
				dimmer.selectables.Add(load);
				dimmer.texts.Add(load.GetComponentInChildren<Text>(true));
			}
			return menu;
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

		// The first start's prompt for random events, a world-space canvas (a millimetre a unit) a
		// metre in front of the player's view, with its warning shown when the settings file can't
		// be written; a row of a button for each of random_events' three values and the OK button
		// that keeps the one chosen. It removes itself once the choice is made.
		static void BuildSettingsWizard ()
		{
			var go = new GameObject("SettingsWizard");
			go.SetActive(false);
			go.AddComponent<Canvas>();
			ButtonRow(go.transform);
			Transform view = Camera.main.transform;
			go.transform.SetPositionAndRotation(view.position + view.forward, view.rotation);
			go.transform.localScale = Vector3.one * 0.001f;
			Child<RectTransform>(go.transform, "FilePermissionWarning").gameObject.SetActive(false);
			SettingsWizard wizard = go.AddComponent<SettingsWizard>();
			for (int value = 0; value < 3; value++)
				Child<Button>(go.transform, "choice " + value).onClick.AddPersistentListener(wizard, "SetValue", value);
			Child<Button>(go.transform, "OK").onClick.AddPersistentListener(wizard, "Confirm");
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
			T component = go.GetComponent<T>() ?? go.AddComponent<T>();
			// A UI control, as a scene holds it, is drawn: it gets a graphic (and so a RectTransform).
			if (component is UnityEngine.UI.Selectable) go.AddComponent<Image>();
			return component;
		}

		// A save row's buttons panel or dialog (its controls side by side along the row's bottom,
		// where a dialog covers the buttons), or the first start's prompt.
		static void ButtonRow (Transform panel)
		{
			GridLayoutGroup grid = panel.gameObject.AddComponent<GridLayoutGroup>();
			grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
			grid.constraintCount = 4;
			grid.cellSize = new Vector2(100f, 40f);
			((RectTransform)panel).sizeDelta = new Vector2(400f, 40f);
			((RectTransform)panel).anchoredPosition = new Vector2(0f, -30f);
		}

		// A page's controls in a grid of ten columns of 90 x 90, below the row of tabs.
		static void Grid (Component page)
		{
			GridLayoutGroup grid = page.gameObject.AddComponent<GridLayoutGroup>();
			grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
			grid.constraintCount = 10;
			grid.cellSize = new Vector2(90f, 90f);
			((RectTransform)page.transform).sizeDelta = new Vector2(900f, 540f);
			((RectTransform)page.transform).anchoredPosition = new Vector2(0f, -75f);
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
