// Stand-in for Mirror's NetworkClient (Mirror is not on this machine; see NetworkServer.cs): the
// host's own client, connected at once, or a client connecting to an address through the
// transport. No server can be reached through the stand-in, so such a client is told, after the
// transport's attempts, that its connection (never ready) closed: NetworkManager.OnClientDisconnect.
using UnityEngine;

namespace Mirror
{
	public static class NetworkClient
	{
		public static bool active { get; private set; }

		public static bool isConnected { get; private set; }

		public static bool isLocalClient { get; private set; }

		internal static NetworkConnection connection { get; private set; }

		internal static void ConnectHost ()
		{
			connection = new NetworkConnection(0, "localhost");
			NetworkServer.localConnection = connection;
			active = isConnected = isLocalClient = true;
		}

		internal static void Connect (string address)
		{
			connection = new NetworkConnection(0, address);
			active = true;
			Transport transport = Transport.activeTransport;
			if (transport == null)
			{
				Debug.LogError("No Transport on the NetworkManager; the client can't connect.");
				return;
			}
			transport.OnClientDisconnected = OnTransportDisconnected;
			transport.ClientConnect(address);
		}

		static void OnTransportDisconnected ()
		{
			if (!active || isLocalClient) return;
			isConnected = false;
			if (NetworkManager.singleton != null) NetworkManager.singleton.OnClientDisconnect(connection);
			else Shutdown();
		}

		internal static void Shutdown ()
		{
			if (!isLocalClient && Transport.activeTransport != null) Transport.activeTransport.ClientDisconnect();
			foreach (NetworkIdentity identity in NetworkIdentity.spawned.Values)
				if (identity != null) identity.ResetClient();
			active = isConnected = isLocalClient = false;
			connection = null;
			ClientScene.Shutdown();
		}
	}
}
