using MadGoat.SSAA;
using Mirror;
using UnityEngine;
using UnityEngine.StandIn;

namespace Example
{
	// The room's objects that the code looks up or that work by themselves, and the inventory
	// objects and the light gun they use, as the room scene and its prefabs hold them: blank
	// placeholders with just the components and children their code looks up. The player stands
	// at the origin looking along +Z; the floor is at height 0.
	public static class Room
	{
		// The layer of the room's selectable objects (Default), which the camera's pointer casts
		// against.
		const int SELECTABLE_LAYERS = 1 << 0;
		// Unity's built-in layer that rays pass through: the trigger volumes are on it, so that the
		// pointer sees what is behind them.
		const int IGNORE_RAYCAST_LAYER = 2;

		// The desktop camera's parts. The pointer selects what the player looks at and shows the
		// 2D crosshair, and the 3D one with its sprite, while nothing is selected. The desktop
		// light gun has no hand (handController empty): it aims from the camera, its crosshair
		// (hidden until a gun game is aimed at) leaves the camera as it wakes, the gun it loads
		// snaps its grip to grip and its sight to sightGrip, and the spin joints, which only a
		// hand's gun uses, remove themselves. MadGoatSSAA takes the ssaa setting.
		public static void BuildDesktopCamera (GameObject camera)
		{
			CameraPointer pointer = camera.AddComponent<CameraPointer>();
			Engine.FillSerializedFields(pointer);
			Assets.Set(pointer, "mask", (LayerMask)SELECTABLE_LAYERS);
			camera.transform.Find("crosshair3D").gameObject.AddComponent<SpriteRenderer>();

			LightgunController gun = camera.AddComponent<LightgunController>();
			Engine.FillSerializedFields(gun);
			Object.DestroyImmediate(camera.transform.Find("handController").gameObject);
			Assets.Set(gun, "handController", null);
			camera.transform.Find("crosshair").gameObject.SetActive(false);
			camera.transform.Find("grip").localPosition = new Vector3(0.1f, -0.2f, 0.3f);
			camera.transform.Find("sightGrip").localPosition = new Vector3(0f, -0.06f, 0.3f);

			camera.AddComponent<MadGoatSSAA>();
		}

		public static void Build ()
		{
			Spawner("RandomSystemSpawner", new Vector3(-0.6f, 0f, 1.5f), true, 3).connectedScreen = BuildTelevision();
			Spawner("RandomSystemSpawner (1)", new Vector3(0.6f, 0f, 1.5f), true, -1);
			Spawner("RandomGameSpawner", new Vector3(0f, 0f, 1.5f), false, 3);
			BuildTrashCan();
			Scene.Spawn<DoorAudio>("DoorAudio");
			Scene.Spawn<FPSCounter>("FPSCounter");
			BuildVCR();
			BuildCusack();
			BuildSkateboard();
			BuildPS2();
			BuildPoster();
			BuildCustomMaterial();
		}

		// The inventory's objects with code of their own (InventoryItem strips it from their
		// previews): a candle (the flame it sways, its light, and the renderer that glows while it
		// is lit), a phone and a flashlight (its light); and a radio, the body whose name Cusack's
		// trigger knows. The light guns: slot 0 is unused; the gun has the trigger, grip, pivot,
		// aim and sight the controller moves it by, and the renderer drawn see-through on the
		// desktop.
		public static void AddInventory (InventoryDatabase inventory)
		{
			GameObject candle = Assets.Item("Candle");
			candle.AddComponent<MeshRenderer>();
			AddLight(candle);
			Engine.FillSerializedFields(candle.AddComponent<Candle>());
			GameObject flashlight = Assets.Item("Flashlight");
			AddLight(flashlight);
			flashlight.AddComponent<Flashlight>();
			GameObject phone = Assets.Item("Phone");
			phone.AddComponent<Phone>();
			inventory.Objects.AddRange(new[] { candle, flashlight, phone, Assets.Item("Radio") });

			GameObject gun = Engine.CreatePrefab("Lightgun", typeof(MeshRenderer), typeof(Lightgun));
			gun.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "Lightgun" };
			Engine.FillSerializedFields(gun.GetComponent<Lightgun>());
			inventory.Guns.AddRange(new[] { null, gun });
		}

		static void AddLight (GameObject owner)
		{
			Engine.CreatePrefab("Light", typeof(Light)).transform.SetParent(owner.transform, false);
		}

		// A point the start spawns at (the start_spawn setting: 2 consoles, 3 also games): a
		// console with games of its medium in front of it (the first point's is cabled to the
		// room's TV), a console without games (gameCount -1; it takes the last scanned medium,
		// which the first point has taken too, so it is a second console of that medium), or only
		// games (system off). The games go to the point's child, 10 cm above the floor, from where
		// they drop onto it.
		static RandomSystemSpawner Spawner (string name, Vector3 position, bool system, int gameCount)
		{
			var go = new GameObject(name, typeof(NetworkIdentity));
			go.transform.position = position;
			RandomSystemSpawner spawner = go.AddComponent<RandomSystemSpawner>();
			spawner.system = system;
			spawner.gameCount = gameCount;
			spawner.gameSpawner = new GameObject("gameSpawner").transform;
			spawner.gameSpawner.SetParent(go.transform, false);
			spawner.gameSpawner.localPosition = new Vector3(0f, 0.1f, -0.7f);
			return spawner;
		}

		// The room's TV, behind the spawn points, which the spawner cables to the first point's
		// console.
		static GameObject BuildTelevision ()
		{
			GameObject tv = Object.Instantiate(InventoryDatabase.GetPrefab("TV"), new Vector3(0f, 0.5f, 2.6f), Quaternion.identity);
			tv.name = "TV";
			return tv;
		}

		// The trash can: a trigger inside it, where a loose item left for a moment is destroyed;
		// and its TrashItemButton, a trigger above it where a carried item is destroyed when let
		// go, with its two icons (normal; hover, shown while a carried item is in the trigger).
		static void BuildTrashCan ()
		{
			var go = new GameObject("TrashCan");
			go.layer = IGNORE_RAYCAST_LAYER;
			go.transform.position = new Vector3(2f, 0f, 1.2f);
			BoxCollider inside = go.AddComponent<BoxCollider>();
			inside.isTrigger = true;
			inside.center = new Vector3(0f, 0.25f, 0f);
			inside.size = new Vector3(0.4f, 0.5f, 0.4f);
			go.AddComponent<TrashCan>();

			var above = new GameObject("TrashItemButton");
			above.layer = IGNORE_RAYCAST_LAYER;
			above.SetActive(false);
			above.transform.SetParent(go.transform, false);
			BoxCollider zone = above.AddComponent<BoxCollider>();
			zone.isTrigger = true;
			zone.center = new Vector3(0f, 1f, 0f);
			zone.size = new Vector3(0.6f, 1f, 0.6f);
			TrashItemButton button = above.AddComponent<TrashItemButton>();
			button.normal = Scene.Child<RectTransform>(above.transform, "normal");
			button.hover = Scene.Child<RectTransform>(above.transform, "hover");
			button.hover.gameObject.SetActive(false);
			above.SetActive(true);
		}

		// The VCR: a system (GameSystem, which adds its emulator) for the library's "Video (VHS)"
		// medium, with what the start's console has for it: its A/V output socket and its female
		// medium socket on top. Its NetworkVideo keeps a video's play time in step and takes the
		// pause and seek keys; its display shows the play time while it is on, otherwise the clock
		// (the play marks, AM and PM, the three number fields and the colon). Built as its prefab
		// (the sockets' builders make prefab children) and placed in the room.
		static void BuildVCR ()
		{
			GameObject go;
			using (Engine.AssetScope())
			{
				go = new GameObject("VCR");
				foreach (System.Type type in new[] { typeof(NetworkIdentity), typeof(Rigidbody), typeof(BoxCollider), typeof(Selectable), typeof(GameSystem) })
					go.AddComponent(type);
				go.GetComponent<GameSystem>().systemName = "Video (VHS)";
				Assets.Socket(go, CableSocket.SocketType.AV, true);
				Assets.MediaSocket(go, new Vector3(0f, 0.5f, 0f), true);
				VCRDisplay display = Scene.Child<VCRDisplay>(go.transform, "VCRDisplay");
				display.systemState = go.AddComponent<GameSystemState>();
				display.networkVideo = go.AddComponent<NetworkVideo>();
				Engine.FillSerializedFields(display);
			}
			Object.Instantiate(go, new Vector3(-2f, 0f, 1.5f), Quaternion.identity).name = "VCR";
		}

		// The secret: a trigger where a radio (a body named Radio...) raises the hidden target
		// from under the floor, when random events are on.
		static void BuildCusack ()
		{
			var go = new GameObject("Cusack", typeof(NetworkIdentity));
			go.layer = IGNORE_RAYCAST_LAYER;
			go.SetActive(false);
			go.transform.position = new Vector3(-1.5f, 0.5f, 2.5f);
			go.AddComponent<BoxCollider>().isTrigger = true;
			Cusack cusack = go.AddComponent<Cusack>();
			Engine.FillSerializedFields(cusack);
			cusack.target.SetActive(false);
			go.SetActive(true);
		}

		// The skateboard: a room item the player carries and throws (a networked body, selectable),
		// whose wheels, on the box's middle plane, spin about their axles (their z) as it rolls
		// along its length; they turn freely, so the board slides with little friction.
		static void BuildSkateboard ()
		{
			var go = new GameObject("Skateboard");
			go.SetActive(false);
			go.transform.position = new Vector3(1.2f, 0.02f, 0.5f);
			foreach (System.Type type in new[] { typeof(NetworkIdentity), typeof(Rigidbody), typeof(BoxCollider), typeof(Selectable) })
				go.AddComponent(type);
			BoxCollider board = go.GetComponent<BoxCollider>();
			board.size = new Vector3(0.2f, 0.04f, 0.8f);
			board.sharedMaterial = new PhysicMaterial { name = "Wheels", dynamicFriction = 0.2f, frictionCombine = PhysicMaterialCombine.Minimum };
			Skateboard skateboard = go.AddComponent<Skateboard>();
			skateboard.rigidbody = go.GetComponent<Rigidbody>();
			skateboard.wheels = new Transform[4];
			for (int i = 0; i < skateboard.wheels.Length; i++)
			{
				skateboard.wheels[i] = new GameObject("wheel " + i).transform;
				skateboard.wheels[i].SetParent(go.transform, false);
				skateboard.wheels[i].localPosition = new Vector3(i % 2 == 0 ? -0.08f : 0.08f, 0f, i < 2 ? 0.3f : -0.3f);
				skateboard.wheels[i].localRotation = Quaternion.Euler(0f, 90f, 0f);
			}
			go.SetActive(true);
		}

		// The PS2 logo: a room item (a networked body, selectable, lying flat) whose rotator turns
		// its logo child upright while the item lies flat, and a quarter turn once it stands on its
		// side (its right side down), so that the logo still reads.
		static void BuildPS2 ()
		{
			var go = new GameObject("PS2");
			go.SetActive(false);
			go.transform.position = new Vector3(-1.2f, 0.04f, 0.5f);
			foreach (System.Type type in new[] { typeof(NetworkIdentity), typeof(Rigidbody), typeof(BoxCollider), typeof(Selectable) })
				go.AddComponent(type);
			go.GetComponent<BoxCollider>().size = new Vector3(0.3f, 0.08f, 0.18f);
			PS2LogoRotator rotator = go.AddComponent<PS2LogoRotator>();
			rotator.logo = Scene.Child<Transform>(go.transform, "logo");
			rotator.logo.localPosition = new Vector3(0.1f, 0f, -0.09f);
			go.SetActive(true);
		}

		// A poster showing the player's image Custom\Posters\poster (.png, .jpg or .jpeg, with an
		// optional poster.txt of tiling and offset), which the host resizes and serves: its
		// renderer's material takes it.
		static void BuildPoster ()
		{
			var go = new GameObject("Poster");
			go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "Poster" };
			Assets.Set(go.AddComponent<CustomTextureLoader>(), "source", "Custom\\Posters\\poster");
		}

		// An object dressed with the player's image Custom\Misc\material (and material_normal for
		// its normal map): the loader dresses the material its renderer shares.
		static void BuildCustomMaterial ()
		{
			var go = new GameObject("CustomMaterial");
			var material = new Material(Shader.Find("Standard")) { name = "CustomMaterial" };
			go.AddComponent<MeshRenderer>().sharedMaterial = material;
			CustomMaterialLoader loader = go.AddComponent<CustomMaterialLoader>();
			Assets.Set(loader, "material", material);
			Assets.Set(loader, "source", "Custom\\Misc\\material");
		}
	}
}
