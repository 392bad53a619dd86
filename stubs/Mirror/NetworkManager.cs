// Stand-in for Mirror's NetworkManager base class (Mirror is not on this machine; see
// NetworkServer.cs): starts and stops the host (server and the host's client in this process; the
// transport's socket is opened only by Transport.ServerStart) or a client, and calls the
// overridable callbacks. The host's player is made from playerPrefab. The Transport is the
// component of that type on the manager's object.
using System;
using UnityEngine;

namespace Mirror
{
	public class NetworkManager : MonoBehaviour
	{
		public static NetworkManager singleton;

		public bool dontDestroyOnLoad = true;
		public string networkAddress = "localhost";
		public GameObject playerPrefab;
		public Transport transport;

		// Whether the client loaded a scene the server sent (never, here: there is no scene message).
		[NonSerialized] public bool clientLoadedScene;

		public virtual void Awake ()
		{
			singleton = this;
			if (dontDestroyOnLoad) DontDestroyOnLoad(gameObject);
			if (transport == null) transport = GetComponent<Transport>();
			if (transport != null) Transport.activeTransport = transport;
		}

		public virtual void Start () { }

		public virtual void OnDestroy ()
		{
			if (singleton != this) return;
			NetworkClient.Shutdown();
			NetworkServer.Shutdown();
			singleton = null;
		}

		public virtual void OnApplicationQuit ()
		{
			if (NetworkClient.isConnected) StopClient();
			if (NetworkServer.active) StopServer();
		}

		public void StartHost ()
		{
			if (NetworkServer.active || NetworkClient.active)
			{
				Debug.LogWarning("Server or Client already started.");
				return;
			}
			NetworkServer.Listen();
			OnStartHost();
			NetworkClient.ConnectHost();
			OnClientConnect(NetworkClient.connection);
		}

		// Connects to networkAddress through the transport.
		public void StartClient ()
		{
			if (NetworkClient.active)
			{
				Debug.LogWarning("Client already started.");
				return;
			}
			if (string.IsNullOrEmpty(networkAddress))
			{
				Debug.LogError("Must set the Network Address field in the manager");
				return;
			}
			NetworkClient.Connect(networkAddress);
		}

		public void StopHost ()
		{
			OnStopHost();
			StopClient();
			StopServer();
		}

		public void StopServer ()
		{
			NetworkServer.Shutdown();
		}

		public void StopClient ()
		{
			if (!NetworkClient.active) return;
			OnStopClient();
			NetworkClient.Shutdown();
		}

		public virtual void OnStartHost () { }

		public virtual void OnStopHost () { }

		public virtual void OnStopClient () { }

		// The server makes the connection's player from playerPrefab.
		public virtual void OnServerAddPlayer (NetworkConnection conn)
		{
			if (playerPrefab == null)
			{
				Debug.LogError("The PlayerPrefab is empty on the NetworkManager. Please setup a PlayerPrefab object.");
				return;
			}
			if (playerPrefab.GetComponent<NetworkIdentity>() == null)
			{
				Debug.LogError("The PlayerPrefab does not have a NetworkIdentity. Please add a NetworkIdentity to the player prefab.");
				return;
			}
			NetworkServer.AddPlayerForConnection(conn, Instantiate(playerPrefab));
		}

		public virtual void OnServerDisconnect (NetworkConnection conn)
		{
			NetworkServer.DestroyPlayerForConnection(conn);
		}

		public virtual void OnClientConnect (NetworkConnection conn)
		{
			if (clientLoadedScene) return;
			if (!ClientScene.ready) ClientScene.Ready(conn);
			ClientScene.AddPlayer(conn);
		}

		public virtual void OnClientDisconnect (NetworkConnection conn)
		{
			conn.Disconnect();
			StopClient();
		}

		public virtual void OnClientChangeScene (string newSceneName, SceneOperation sceneOperation, bool customHandling) { }

		public virtual void OnClientSceneChanged (NetworkConnection conn)
		{
			if (!ClientScene.ready) ClientScene.Ready(conn);
			if (ClientScene.localPlayer == null) ClientScene.AddPlayer(conn);
		}
	}
}
