// Stand-in for Mirror's NetworkServer (Mirror rewrites compiled code with its weaver and talks
// through a transport; neither is here). The game runs as a host in one process: the server and
// the host's own client share the objects, a spawned object gets a netId and is kept in
// NetworkIdentity.spawned, and its NetworkBehaviours get OnStartServer, then, once the host's
// client is ready, OnStartAuthority (if the host owns it), OnStartClient and OnStartLocalPlayer
// (its player). The transport's socket stays closed unless Transport.ServerStart is called.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Mirror
{
	public static class NetworkServer
	{
		static uint s_NextNetId = 1;

		// Remote clients' connections, by connectionId (added with AddPlayerForConnection).
		internal static readonly Dictionary<int, NetworkConnection> connections = new Dictionary<int, NetworkConnection>();

		public static bool active { get; private set; }

		// The host's connection (the host's client uses the same one).
		internal static NetworkConnection localConnection { get; set; }

		internal static void Listen ()
		{
			active = true;
			SpawnObjects();
		}

		// Spawns the scene's objects that aren't spawned yet.
		internal static void SpawnObjects ()
		{
			foreach (NetworkIdentity identity in NetworkIdentity.Live().ToArray())
				if (identity.sceneObject && identity.netId == 0) Spawn(identity.gameObject);
		}

		public static void Spawn (GameObject obj, NetworkConnection ownerConnection = null)
		{
			if (!active)
			{
				Debug.LogError("SpawnObject for " + obj + ", NetworkServer is not active. Cannot spawn objects without an active server.");
				return;
			}
			NetworkIdentity identity = obj != null ? obj.GetComponent<NetworkIdentity>() : null;
			if (identity == null)
			{
				Debug.LogError("SpawnObject " + obj + " has no NetworkIdentity. Please add a NetworkIdentity to " + obj);
				return;
			}
			if (identity.netId != 0) return;
			identity.netId = s_NextNetId++;
			identity.isServer = true;
			identity.connectionToClient = ownerConnection;
			NetworkIdentity.spawned[identity.netId] = identity;
			identity.Notify(b => b.OnStartServer());
			if (localConnection != null && localConnection.isReady) StartOnHostClient(identity);
		}

		// Unspawns the object and destroys it.
		public static void Destroy (GameObject obj)
		{
			if (obj == null) return;
			NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
			if (identity != null && identity.netId != 0)
			{
				NetworkIdentity.spawned.Remove(identity.netId);
				identity.ResetState();
			}
			Object.Destroy(obj);
		}

		// Makes the object the connection's player and spawns it, owned by the connection. A
		// connection other than the host's is a remote client's, ready and kept until it
		// disconnects.
		public static bool AddPlayerForConnection (NetworkConnection conn, GameObject player)
		{
			NetworkIdentity identity = player != null ? player.GetComponent<NetworkIdentity>() : null;
			if (identity == null)
			{
				Debug.LogError("AddPlayer: playerGameObject has no NetworkIdentity. Please add a NetworkIdentity to " + player);
				return false;
			}
			if (conn.identity != null)
			{
				Debug.Log("AddPlayer: player object already exists");
				return false;
			}
			conn.identity = identity;
			if (conn == localConnection)
			{
				ClientScene.localPlayer = identity;
			}
			else
			{
				conn.isReady = true;
				connections[conn.connectionId] = conn;
			}
			Spawn(player, conn);
			return true;
		}

		// The host's client became ready: it gets every spawned object.
		internal static void OnHostClientReady ()
		{
			foreach (NetworkIdentity identity in NetworkIdentity.spawned.Values.ToArray())
				StartOnHostClient(identity);
		}

		static void StartOnHostClient (NetworkIdentity identity)
		{
			if (identity == null || identity.isClient) return;
			identity.isClient = true;
			identity.hasAuthority = identity.connectionToClient != null && identity.connectionToClient == localConnection;
			if (identity.hasAuthority) identity.Notify(b => b.OnStartAuthority());
			identity.Notify(b => b.OnStartClient());
			if (identity.isLocalPlayer) identity.Notify(b => b.OnStartLocalPlayer());
		}

		internal static void OnDisconnected (NetworkConnection conn)
		{
			if (!connections.Remove(conn.connectionId)) return;
			if (NetworkManager.singleton != null) NetworkManager.singleton.OnServerDisconnect(conn);
			else DestroyPlayerForConnection(conn);
		}

		// Destroys the connection's player and the other objects it owns.
		internal static void DestroyPlayerForConnection (NetworkConnection conn)
		{
			foreach (NetworkIdentity identity in NetworkIdentity.spawned.Values.ToArray())
				if (identity != null && identity.connectionToClient == conn) Destroy(identity.gameObject);
			conn.identity = null;
		}

		// Stops the server: the transport's socket closes, objects spawned at run time are
		// destroyed and the scene's objects are unspawned.
		internal static void Shutdown ()
		{
			if (!active) return;
			active = false;
			if (Transport.activeTransport != null && Transport.activeTransport.ServerActive()) Transport.activeTransport.ServerStop();
			foreach (NetworkIdentity identity in NetworkIdentity.spawned.Values.ToArray())
			{
				if (identity == null) continue;
				identity.ResetState();
				if (!identity.sceneObject) Object.Destroy(identity.gameObject);
			}
			NetworkIdentity.spawned.Clear();
			connections.Clear();
			localConnection = null;
		}
	}
}
