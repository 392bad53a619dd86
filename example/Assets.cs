using System;
using System.Collections.Generic;
using System.Reflection;
using Dissonance;
using Dissonance.Integrations.MirrorIgnorance;
using Mirror;
using Obi;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Example
{
	// The assets the first scene holds or Resources.Load finds: the database ScriptableObjects
	// and blank placeholder prefabs (the game's asset files are not on this machine).
	public static class Assets
	{
		const int BEZEL_LAYER = 8;
		// The cable plugs' own layer: a plug's trigger pairs with what is on its layer, other plugs.
		const int CABLE_PLUG_LAYER = 9;
		// The medium sockets' layers and the one of the colliders a console keeps of an inserted
		// medium: off the Default layer that the camera's pointer looks at.
		const int SOCKET_MALE_LAYER = 10;
		const int SOCKET_FEMALE_LAYER = 11;
		const int GHOST_SOCKET_COLLIDERS_LAYER = 12;

		public static ScriptableObject[] databases;
		public static GameObject player;

		public static void Build ()
		{
			var inventory = ScriptableObject.CreateInstance<InventoryDatabase>();
			inventory.name = "InventoryDatabase";
			inventory.Objects.Add(Item("Box"));
			inventory.Objects.Add(Item("Ball"));
			Room.AddInventory(inventory);
			inventory.Screens.Add(Television());
			var systems = ScriptableObject.CreateInstance<SystemDatabase>();
			systems.name = "SystemDatabase";
			var media = ScriptableObject.CreateInstance<MediumDatabase>();
			media.name = "MediumDatabase";
			// Every medium falls back to the "Generic" entry: a cartridge with the GameMedium that
			// GamesManager.GetMedium sets up; every system to a "Generic" console.
			// The cartridge is a room item (a grabbable body, 10 x 12 x 2 cm) with its male medium
			// socket at its bottom edge; it shows its medium's name on its Generic_Label
			// (GenericMedia) and its game's title on its Game_Label (GameMedium).
			GameObject cartridge = Item("Generic_Cartridge");
			cartridge.GetComponent<BoxCollider>().size = new Vector3(0.1f, 0.12f, 0.02f);
			cartridge.AddComponent<GameMedium>();
			cartridge.AddComponent<GenericMedia>();
			Child(cartridge, "Generic_Label", typeof(MeshRenderer)).GetComponent<MeshRenderer>().sharedMaterial = Blank("Label");
			GameObject title = Child(cartridge, "Game_Label", typeof(MeshRenderer));
			title.GetComponent<MeshRenderer>().sharedMaterial = Blank("Label");
			Set(cartridge.GetComponent<GameMedium>(), "labelRenderer", title.GetComponent<MeshRenderer>());
			MediaSocket(cartridge, new Vector3(0f, -0.06f, 0f), false);
			media._mediumDataList.Add(new MediumData { name = "Generic", Medium = "Generic", medium_overridden = true, Prefab = cartridge, prefab_overridden = true });
			// The console: a grabbable body with its A/V output socket, its female medium socket
			// on top, and the Generic_Label that shows the name of the medium it was made for
			// (GenericSystem).
			GameObject console = Item("Generic_System");
			console.AddComponent<GameSystem>().systemName = "Generic";
			console.AddComponent<GenericSystem>();
			Child(console, "Generic_Label", typeof(MeshRenderer)).GetComponent<MeshRenderer>().sharedMaterial = Blank("Label");
			Socket(console, CableSocket.SocketType.AV, true);
			MediaSocket(console, new Vector3(0f, 0.5f, 0f), true);
			systems._systemDataList.Add(new SystemData { name = "Generic", System = "Generic", system_overridden = true, Prefab = console, prefab_overridden = true });
			var layers = ScriptableObject.CreateInstance<LayerDatabase>();
			layers.name = "LayerDatabase";
			// The project's named layer, as its layer settings hold it: the TV bezel, found by name
			// (LightgunTarget) and by number (ScreenController).
			// The light gun aims at the TV screens' colliders, which LightgunTarget puts on it.
			LayerMask.SetLayerName(BEZEL_LAYER, "Bezel");
			layers.Bezel = BEZEL_LAYER;
			layers.LightGunTarget = 1 << BEZEL_LAYER;
			layers.SocketMale = SOCKET_MALE_LAYER;
			layers.SocketFemale = SOCKET_FEMALE_LAYER;
			layers.Sockets = (1 << SOCKET_MALE_LAYER) | (1 << SOCKET_FEMALE_LAYER);
			layers.GhostSocketColliders = GHOST_SOCKET_COLLIDERS_LAYER;
			// The project's layer collision matrix: a female medium socket meets male sockets only
			// (not the body of a medium it holds).
			for (int layer = 0; layer < 32; layer++)
				Physics.IgnoreLayerCollision(SOCKET_FEMALE_LAYER, layer, layer != SOCKET_MALE_LAYER);
			var curves = ScriptableObject.CreateInstance<GameSystemCurveDatabase>();
			curves.name = "GameSystemCurveDatabase";
			Engine.FillSerializedFields(curves);
			// The TV's switch animations (ScreenController), over the switch time (0 to 1): turning on
			// goes straight from 0 to full, turning off back to 0. Full is 1 for the brightness and
			// the light (which also sets the sound's level), and 0.01 for the stretch, which the code
			// takes times 100 to the overscan, the stretch that a picture sets.
			AnimationCurve Line (float from, float to) => new AnimationCurve(new Keyframe(0f, from, to - from, to - from), new Keyframe(1f, to, to - from, to - from));
			var tvCurves = ScriptableObject.CreateInstance<TVCurves>();
			tvCurves.name = "TVCurves";
			tvCurves.turnOnBrightness = tvCurves.turnOnLight = Line(0f, 1f);
			tvCurves.turnOnX = tvCurves.turnOnY = Line(0f, 0.01f);
			tvCurves.turnOffBrightness = tvCurves.turnOffLight = Line(1f, 0f);
			tvCurves.turnOffX = tvCurves.turnOffY = Line(0.01f, 0f);
			Resources.Register("Curves/TVCurves", tvCurves);
			databases = new ScriptableObject[] { inventory, systems, media, layers, curves };

			// The networked player: its registry entry, spawner and voice.
			player = Engine.CreatePrefab("Player", typeof(NetworkIdentity), typeof(NetworkPlayer), typeof(NetworkSpawner),
				typeof(MirrorIgnorancePlayer), typeof(VoiceBroadcastTrigger));
			GameObject cable = Engine.CreatePrefab("NetworkCable", typeof(NetworkIdentity), typeof(NetworkCable));
			Engine.FillSerializedFields(cable.GetComponent<NetworkCable>());
			Resources.Register("Prefabs/NetworkCable", cable);
			Resources.Register("Audio Mixers/AudioMixer", new AudioMixer { name = "AudioMixer" });
			BuildResources();
		}

		// The other Resources.Load paths: blank placeholders with the components and children the
		// code looks up on them.
		static void BuildResources ()
		{
			// Cables: the rope (Cable), its solver, the plug a socket holds, and the plug hints.
			Resources.Register("Cable", Engine.CreatePrefab("Cable", typeof(Cable), typeof(ObiRope), typeof(ObiCurve),
				typeof(ObiRopeCursor), typeof(ObiRopeExtrudedRenderer), typeof(MeshRenderer)));
			Resources.Register("CableContainer", Engine.CreatePrefab("CableContainer", typeof(ObiSolver)));
			GameObject plug = Engine.CreatePrefab("CablePlug", typeof(Rigidbody), typeof(CapsuleCollider), typeof(HandGrabbable), typeof(CablePlug));
			plug.GetComponent<Rigidbody>().isKinematic = true;
			// A plug's size, 6 cm long on its Z axis (the way Cable slides its collider in) and 3 cm
			// across: it pairs only with a plug it really touches.
			CapsuleCollider plugCollider = plug.GetComponent<CapsuleCollider>();
			plugCollider.isTrigger = true;
			plugCollider.radius = 0.015f;
			plugCollider.height = 0.06f;
			plugCollider.direction = 2;
			plug.layer = CABLE_PLUG_LAYER;
			LayerMask.SetLayerName(CABLE_PLUG_LAYER, "CablePlug");
			plug.AddComponent<LineRenderer>().sharedMaterial = Blank("CableHint");
			Resources.Register("CablePlug", plug);
			foreach (string hint in new[] { "PlugHintMale", "PlugHintFemale" })
				Resources.Register(hint, Engine.CreatePrefab(hint, typeof(MeshRenderer)));

			// Screens: the volume overlay, the screen's two lights (screen, then ambient), the bezel
			// light, the screen material and the pictures shown without a signal.
			GameObject overlay = Engine.CreatePrefab("ScreenOverlayRenderer", typeof(ScreenOverlayRenderer));
			Engine.FillSerializedFields(overlay.GetComponent<ScreenOverlayRenderer>());
			Resources.Register("Prefabs/ScreenOverlayRenderer", overlay);
			GameObject screenLight = Engine.CreatePrefab("screen_light", typeof(Light));
			Child(screenLight, "ambient_light", typeof(Light));
			Resources.Register("Prefabs/screen_light", screenLight);
			GameObject bezelLight = Engine.CreatePrefab("bezel_light", typeof(Light), typeof(BezelLight));
			bezelLight.GetComponent<BezelLight>().light = bezelLight.GetComponent<Light>();
			Resources.Register("Prefabs/bezel_light", bezelLight);
			Resources.Register("Materials/Screen", Blank("Screen"));
			foreach (string texture in new[] { "dark_gray", "tv_noise", "loading_media", "Pixels/TV_SlotMask", "Pixels/Monitor_ShadowMask", "Pixels/LCD" })
				Resources.Register("Textures/" + texture, new Texture2D(16, 16) { name = texture.Substring(texture.LastIndexOf('/') + 1) });

			// Labels: the manager's camera and its two text renderers (a canvas with a background and
			// a title).
			GameObject labels = Engine.CreatePrefab("LabelTextRendererManager", typeof(LabelTextRendererManager));
			Set(labels.GetComponent<LabelTextRendererManager>(), "camera", Child(labels, "camera", typeof(Camera)).GetComponent<Camera>());
			Set(labels.GetComponent<LabelTextRendererManager>(), "genericSystem", LabelText("GenericSystemLabel"));
			Set(labels.GetComponent<LabelTextRendererManager>(), "genericCart", LabelText("GenericCartLabel"));
			Resources.Register("LabelTextRenderers/LabelTextRendererManager", labels);

			Resources.Register("Animations/GameSystemState/GameSystemAnimator", GameSystemAnimator());
			Resources.Register("Physic Materials/No Bounce", new PhysicMaterial { name = "No Bounce" });
		}

		// The consoles' animator controller (GameSystemState): its layers in the order of that
		// class's Layer enum (Power, Reset, Remove, Lid, Insertion), its states named as its State
		// enum (and Close, the shut lid), driven by what it sets (bools On and Open; triggers Reset,
		// Remove, Insert, InsertSkip, RemoveSkip, Idle). A state with a clip plays a blank
		// "<name>_Empty" one, which GameSystemState's override replaces with the console's own.
		static RuntimeAnimatorController GameSystemAnimator ()
		{
			var controller = new RuntimeAnimatorController { name = "GameSystemAnimator" };
			// Power: off until On is set, on until it is cleared.
			controller.layers.Add(new[] { AnimatorState("Off", true, To("On", "On")), AnimatorState("On", true, To("Off", "On", true)) });
			// Reset and removal: idle until their trigger, then their clip once.
			controller.layers.Add(new[] { AnimatorState("Idle", false, To("Reset", "Reset")), AnimatorState("Reset", true, To("Idle", null)) });
			controller.layers.Add(new[] { AnimatorState("Idle", false, To("Remove", "Remove")), AnimatorState("Remove", true, To("Idle", null)) });
			// Lid: shut until Open is set, open until it is cleared.
			controller.layers.Add(new[] { AnimatorState("Close", true, To("Open", "Open")), AnimatorState("Open", true, To("Close", "Open", true)) });
			// Insertion: from any state each of its triggers goes to the state of that name; Insert
			// plays its clip, the others (the medium in or out at once, or left as it is) have none.
			RuntimeAnimatorController.Transition[] any = { To("Idle", "Idle"), To("Insert", "Insert"), To("InsertSkip", "InsertSkip"), To("RemoveSkip", "RemoveSkip") };
			controller.layers.Add(new[] { AnimatorState("Idle", false, any), AnimatorState("Insert", true, any), AnimatorState("InsertSkip", false, any), AnimatorState("RemoveSkip", false, any) });
			return controller;
		}

		// A state of that name, with its blank clip or none, and its transitions.
		static RuntimeAnimatorController.State AnimatorState (string name, bool clip, params RuntimeAnimatorController.Transition[] transitions)
		{
			return new RuntimeAnimatorController.State { name = name, motion = clip ? new AnimationClip { name = name + "_Empty" } : null, transitions = transitions };
		}

		// A transition to the destination while the condition (a bool or trigger) holds, or when it is
		// false; with no condition, at the end of the state's clip.
		static RuntimeAnimatorController.Transition To (string destination, string condition, bool whenFalse = false)
		{
			return new RuntimeAnimatorController.Transition { destination = destination, condition = condition, whenFalse = whenFalse };
		}

		// A TV (InventoryDatabase Screens): a grabbable body with its screen (a quad the screen
		// material goes on), its bezel, its power light and its A/V input socket.
		static GameObject Television ()
		{
			GameObject tv = Item("TV");
			ScreenController screen = tv.AddComponent<ScreenController>();
			GameObject mesh = Child(tv, "screen_mesh", typeof(MeshFilter), typeof(MeshRenderer));
			mesh.GetComponent<MeshFilter>().sharedMesh = new Mesh
			{
				name = "screen",
				vertices = new[] { new Vector3(-0.2f, 0.15f, 0f), new Vector3(0.2f, 0.15f, 0f), new Vector3(-0.2f, -0.15f, 0f), new Vector3(0.2f, -0.15f, 0f) },
				normals = new[] { Vector3.back, Vector3.back, Vector3.back, Vector3.back },
				uv = new[] { Vector2.up, Vector2.one, Vector2.zero, Vector2.right },
				triangles = new[] { 0, 1, 2, 2, 1, 3 },
			};
			Child(tv, "bezel_mesh", typeof(MeshFilter), typeof(MeshRenderer));
			screen.powerIndicatorObject = Child(tv, "power_light");
			Socket(tv, CableSocket.SocketType.AV, false);
			return tv;
		}

		// A cable socket child: on a system (its output) or on a screen (its input, any system).
		internal static void Socket (GameObject owner, CableSocket.SocketType type, bool isSystem)
		{
			CableSocket socket = Child(owner, type + "_socket", typeof(CableSocket)).GetComponent<CableSocket>();
			socket.socketType = type;
			socket.isSystem = isSystem;
			socket.systemName = isSystem ? null : "*";
		}

		// A medium socket child (Socket needs its own kinematic body): a small trigger box that
		// meets the other side's when a cartridge is held to a console's slot. Its type data is
		// empty until the socket fills it in, as a prefab file holds an unset string.
		internal static void MediaSocket (GameObject owner, Vector3 position, bool isFemale)
		{
			GameObject go = Child(owner, "Media_socket", typeof(Socket));
			go.transform.localPosition = position;
			Socket socket = go.GetComponent<Socket>();
			socket.socketType = global::Socket.SocketType.Media;
			socket.isFemale = isFemale;
			socket.typeData = "";
			Rigidbody body = go.GetComponent<Rigidbody>();
			body.isKinematic = true;
			body.useGravity = false;
			BoxCollider trigger = go.AddComponent<BoxCollider>();
			trigger.isTrigger = true;
			trigger.size = isFemale ? new Vector3(0.2f, 0.1f, 0.2f) : new Vector3(0.1f, 0.02f, 0.02f);
		}

		// A label text renderer prefab: a canvas-sized object with a background and one title.
		static LabelTextRenderer LabelText (string name)
		{
			GameObject go = Engine.CreatePrefab(name, typeof(RectTransform), typeof(Image), typeof(LabelTextRenderer));
			LabelTextRenderer renderer = go.GetComponent<LabelTextRenderer>();
			renderer.background = go.GetComponent<Image>();
			renderer.titles = new List<TextMeshProUGUI> { Child(go, "title", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>() };
			return renderer;
		}

		static GameObject Child (GameObject parent, string name, params Type[] components)
		{
			GameObject go = Engine.CreatePrefab(name, components);
			go.transform.SetParent(parent.transform, false);
			return go;
		}

		static Material Blank (string name)
		{
			return new Material(Shader.Find("Standard")) { name = name };
		}

		// A private serialized reference, as a prefab or scene file holds it.
		public static void Set (object target, string field, object value)
		{
			target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
		}

		// A loose room object the inventory spawns: a networked rigid body.
		internal static GameObject Item (string name)
		{
			return Engine.CreatePrefab(name, typeof(NetworkIdentity), typeof(Rigidbody), typeof(BoxCollider), typeof(Selectable));
		}
	}
}
