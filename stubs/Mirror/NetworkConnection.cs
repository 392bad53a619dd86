// Stand-in for Mirror's NetworkConnection (Mirror is not on this machine; see NetworkServer.cs):
// the host's own connection, a client's connection to a server, or (made by a caller) a remote
// client's connection on the server.
using System;
using UnityEngine.StandIn;

namespace Mirror
{
	public class NetworkConnection
	{
		public readonly int connectionId;
		public readonly string address;

		// Set by ClientScene.Ready (the host's or a client's connection) or when a player is added.
		public bool isReady;

		public NetworkIdentity identity { get; internal set; }

		public NetworkConnection (int connectionId, string address)
		{
			this.connectionId = connectionId;
			this.address = address;
		}

		// A remote client's connection on the server is closed, and the server hears of it at the
		// start of the next frame, as from its transport (NetworkManager.OnServerDisconnect).
		public void Disconnect ()
		{
			isReady = false;
			if (NetworkServer.connections.TryGetValue(connectionId, out NetworkConnection conn) && conn == this)
				Engine.Post(() => NetworkServer.OnDisconnected(this));
		}
	}
}
