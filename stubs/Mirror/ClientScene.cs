// Stand-in for Mirror's ClientScene (Mirror is not on this machine; see NetworkServer.cs): the
// client's ready state, its player and the prefabs registered for spawning. The host's client
// asks the server in the same process; a client connecting to an address has no server to ask.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
	public delegate GameObject SpawnDelegate (Vector3 position, Guid assetId);

	public delegate void UnSpawnDelegate (GameObject spawned);

	public static class ClientScene
	{
		// Prefabs registered without handlers, by assetId.
		public static readonly Dictionary<Guid, GameObject> prefabs = new Dictionary<Guid, GameObject>();

		public static bool ready { get; private set; }

		public static NetworkIdentity localPlayer { get; internal set; }

		public static bool Ready (NetworkConnection conn)
		{
			if (ready)
			{
				Debug.LogError("A connection has already been set as ready. There can only be one.");
				return false;
			}
			if (conn == null)
			{
				Debug.LogError("Ready() called with invalid connection object: conn=null");
				return false;
			}
			ready = true;
			conn.isReady = true;
			if (conn == NetworkServer.localConnection) NetworkServer.OnHostClientReady();
			return true;
		}

		// The host's client asks its server for its player (NetworkManager.OnServerAddPlayer).
		public static bool AddPlayer (NetworkConnection conn)
		{
			if (!ready)
			{
				Debug.LogError("Must call AddPlayer() with a connection the first time to become ready.");
				return false;
			}
			if (conn == null || conn != NetworkServer.localConnection || NetworkManager.singleton == null) return false;
			NetworkManager.singleton.OnServerAddPlayer(conn);
			return true;
		}

		public static void RegisterPrefab (GameObject prefab)
		{
			NetworkIdentity identity = PrefabIdentity(prefab);
			if (identity != null) prefabs[identity.assetId] = prefab;
		}

		// The handlers would make and remove the prefab's instances for spawn messages from a
		// server; no message comes through the stand-in, so they are never called and not kept.
		public static void RegisterPrefab (GameObject prefab, SpawnDelegate spawnHandler, UnSpawnDelegate unspawnHandler)
		{
			PrefabIdentity(prefab);
		}

		static NetworkIdentity PrefabIdentity (GameObject prefab)
		{
			if (prefab == null)
			{
				Debug.LogError("Could not register prefab because it was null");
				return null;
			}
			NetworkIdentity identity = prefab.GetComponent<NetworkIdentity>();
			if (identity == null)
			{
				Debug.LogError("Could not register '" + prefab.name + "' since it contains no NetworkIdentity component");
				return null;
			}
			if (identity.assetId == Guid.Empty)
			{
				Debug.LogError("Could not register '" + prefab.name + "': it has no assetId, as it is neither a prefab nor made from one");
				return null;
			}
			return identity;
		}

		internal static void Shutdown ()
		{
			ready = false;
			localPlayer = null;
			prefabs.Clear();
		}
	}
}
