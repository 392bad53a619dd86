using Dissonance;
using Dissonance.Integrations.MirrorIgnorance;
using Mirror;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.StandIn;

namespace Example
{
	// The assets the first scene holds or Resources.Load finds: the database ScriptableObjects
	// and blank placeholder prefabs (the game's asset files are not on this machine).
	public static class Assets
	{
		public static ScriptableObject[] databases;
		public static GameObject player;

		public static void Build ()
		{
			var inventory = ScriptableObject.CreateInstance<InventoryDatabase>();
			inventory.name = "InventoryDatabase";
			inventory.Objects.Add(Item("Box"));
			inventory.Objects.Add(Item("Ball"));
			var systems = ScriptableObject.CreateInstance<SystemDatabase>();
			systems.name = "SystemDatabase";
			var media = ScriptableObject.CreateInstance<MediumDatabase>();
			media.name = "MediumDatabase";
			// Every medium falls back to the "Generic" entry: a cartridge with the GameMedium that
			// GamesManager.GetMedium sets up; every system to a "Generic" console.
			GameObject cartridge = Engine.CreatePrefab("Generic_Cartridge", typeof(NetworkIdentity), typeof(GameMedium));
			media._mediumDataList.Add(new MediumData { name = "Generic", Medium = "Generic", medium_overridden = true, Prefab = cartridge, prefab_overridden = true });
			GameObject console = Engine.CreatePrefab("Generic_System", typeof(NetworkIdentity), typeof(GameSystem));
			console.GetComponent<GameSystem>().systemName = "Generic";
			systems._systemDataList.Add(new SystemData { name = "Generic", System = "Generic", system_overridden = true, Prefab = console, prefab_overridden = true });
			var layers = ScriptableObject.CreateInstance<LayerDatabase>();
			layers.name = "LayerDatabase";
			var curves = ScriptableObject.CreateInstance<GameSystemCurveDatabase>();
			curves.name = "GameSystemCurveDatabase";
			Engine.FillSerializedFields(curves);
			var tvCurves = ScriptableObject.CreateInstance<TVCurves>();
			tvCurves.name = "TVCurves";
			Engine.FillSerializedFields(tvCurves);
			Resources.Register("Curves/TVCurves", tvCurves);
			databases = new ScriptableObject[] { inventory, systems, media, layers, curves };

			// The networked player: its registry entry, spawner and voice.
			player = Engine.CreatePrefab("Player", typeof(NetworkIdentity), typeof(NetworkPlayer), typeof(NetworkSpawner),
				typeof(MirrorIgnorancePlayer), typeof(VoiceBroadcastTrigger));
			GameObject cable = Engine.CreatePrefab("NetworkCable", typeof(NetworkIdentity), typeof(NetworkCable));
			Engine.FillSerializedFields(cable.GetComponent<NetworkCable>());
			Resources.Register("Prefabs/NetworkCable", cable);
			Resources.Register("Audio Mixers/AudioMixer", new AudioMixer { name = "AudioMixer" });
		}

		// A loose room object the inventory spawns: a networked rigid body.
		static GameObject Item (string name)
		{
			return Engine.CreatePrefab(name, typeof(NetworkIdentity), typeof(Rigidbody), typeof(BoxCollider), typeof(Selectable));
		}
	}
}
