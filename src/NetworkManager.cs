/*
 * Runs this game's Mirror networking over the LiteNetLib4Mirror transport: it hosts by default,
 * switches to a remote client on request, and opens a listening server with port forwarding and a
 * web server beside it. TryConnection stops the host and sets a flag, and DeferredConnection reads
 * that flag to start either a client or a fresh host. On each client connect, inventory, medium
 * and system prefabs are registered with ClientScene, and some get spawn handlers backed by the
 * static prefab dictionaries. Port forwarding requests go through a static queue that a coroutine
 * drains one entry at a time.
 */
using Mirror;
using Mirror.LiteNetLib4Mirror;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class NetworkManager : Mirror.NetworkManager
{
    public static NetworkManager Instance;

    /// <summary>
    /// Filled in OnClientConnect and keyed by NetworkIdentity asset id, so SpawnCompound and
    /// SpawnCustom can find the prefab for an incoming spawn message.
    /// </summary>
    private static readonly Dictionary<Guid, GameObject> compoundPrefabs = new Dictionary<Guid, GameObject>();
    private static readonly Dictionary<Guid, GameObject> customPrefabs = new Dictionary<Guid, GameObject>();
    /// <summary>
    /// Pending port forwarding requests, handled in arrival order by HandlePortForwarding.
    /// </summary>
    private static readonly Queue<(int port, bool tcp, string name)> portForwardingQueue = new Queue<(int, bool, string)>();

    public static string Address => LiteNetLib4MirrorTransport.Singleton.clientAddress;
    /// <summary>
    /// Reads the transport's live port, which StartListen sets from Settings.ServerPort.
    /// </summary>
    public static int Port => LiteNetLib4MirrorTransport.Singleton.port;
    public static bool Listening;
    public static string Password = "";

    private bool shouldConnect;
    /// <summary>
    /// Starts at -1, so failed TCP attempts are not counted until HandleTCPAttempt has seen one
    /// success.
    /// </summary>
    private int tcpAttempts = -1;

    public override void Awake ()
    {
        // A second manager that arrives after a persistent one already exists removes itself
        // before Instance or the Mirror singleton can point to it.
        if (dontDestroyOnLoad && singleton != null)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        base.Awake();
    }
    public override void Start ()
    {
        if (Application.isEditor)
        {
            // Only in the editor the client gets more connection attempts before it gives up.
            LiteNetLib4MirrorTransport.Singleton.maxConnectAttempts = 100;
        }
        base.Start();
    }

    public override void OnStartHost ()
    {
        LevelSerializer.SavePlayerPosition();
    }

    public override void OnStopHost ()
    {
        StopListen();
    }

    public override void OnDestroy ()
    {
        // Only the current Instance with a running server shuts down the web server and the
        // transport, so a destroyed duplicate leaves them running.
        if ( Instance == this && Transport.activeTransport.ServerActive() )
        {
            Listening = false;
            WebServer.ServerStop();
            Transport.activeTransport.Shutdown();
        }
        base.OnDestroy();
    }

    public override void OnStopClient ()
    {
        LabelData.Reset();
        NetworkPlayer.Players.Clear();
        GameManager.ReloadLevel(false);
    }

    public static void DeferredConnection ()
    {
        // shouldConnect is set by TryConnection, so the client starts only after that call has
        // stopped the host; without the flag, a fresh host starts if nothing is running. The flag
        // is cleared in both cases.
        if ( Instance.shouldConnect )
        {
            Instance.StartClient();
        }
        else if ( !NetworkServer.active && !NetworkClient.active )
        {
            Instance.StartHost();
        }
        Instance.shouldConnect = false;
    }

    public void TryConnection ()
    {
        shouldConnect = true;
        RemoteCoreManager.LoadCRCWhitelist();
        StopHost();
    }

    public static void StartListen ()
    {
        // Calling this again while the server runs does nothing, so ports are not queued twice.
        if ( Transport.activeTransport.ServerActive() ) return;

        Listening = true;

        LiteNetLib4MirrorTransport.Singleton.port = (ushort) Settings.ServerPort;
        // The same port number is forwarded once for UDP and once for TCP.
        ForwardPort(Port, false, Application.productName);
        ForwardPort(Port, true, Application.productName);

        Transport.activeTransport.ServerStart();
        WebServer.ServerStart();
        Retroarch.SetHostMode(true);
        RemoteCoreManager.LoadCRCWhitelist();
        NetworkPlayer.NetworkLog("You're hosting.", NetworkPlayer.LogMode.Local, -1000);
        ServerInfo.Init();
    }

    public static void StopListen ()
    {
        if ( Transport.activeTransport.ServerActive() && Listening )
        {
            Instance.StartCoroutine(StopListenCoroutine());
        }
    }

    /// <summary>
    /// Hosting stops over several frames: one frame lets the stop messages go out, then remote
    /// clients are disconnected, and two more frames pass before the transport and web server stop.
    /// </summary>
    static IEnumerator StopListenCoroutine ()
    {
        Listening = false;
        if ( NetworkPlayer.Players.Count > 1 ) DoorAudio.Play(false);

        NetworkPlayer.NetworkLog("You've stopped hosting.", NetworkPlayer.LogMode.Local);
        NetworkPlayer.NetworkLog(NetworkPlayer.HostPlayer.ServerName + " has stopped hosting.", NetworkPlayer.LogMode.Clients, 0);
        yield return null;
        foreach ( NetworkPlayer player in NetworkPlayer.Players.Values )
        {
            // The host's own player is skipped, because the local client stays connected.
            if ( player != NetworkPlayer.HostPlayer )
            {
                player.connectionToClient.Disconnect();
            }
        }
        yield return null;
        yield return null;
        Transport.activeTransport.ServerStop();
        WebServer.ServerStop();
        Retroarch.SetHostMode(false);
    }

    public override void OnServerDisconnect (NetworkConnection conn)
    {
        // Only remote players that leave while hosting produce a join-style log line.
        if ( Listening && NetworkClient.active && conn.identity != null && !conn.identity.isLocalPlayer && conn.identity.GetComponent(out NetworkPlayer netPlayer) )
        {
            NetworkPlayer.NetworkLog(netPlayer.playerName + " left.", NetworkPlayer.LogMode.Clients);
        }

        base.OnServerDisconnect(conn);
    }

    public override void OnClientChangeScene (string newSceneName, SceneOperation sceneOperation, bool customHandling)
    {
        LevelSerializer.SavePlayerPosition();
    }

    public override void OnClientSceneChanged (NetworkConnection conn)
    {
        if(!ClientScene.ready)
        {
            ClientScene.Ready(conn);
        }
    }

    public override void OnClientConnect (NetworkConnection conn)
    {
        // If no scene was loaded during the connect, the client is marked ready and its player is
        // added here.
        if ( !clientLoadedScene )
        {
            if ( !ClientScene.ready )
            {
                ClientScene.Ready(conn);
            }
            ClientScene.AddPlayer(conn);
        }

        LevelSerializer.SavePlayerPosition();

        InventoryMenu.ReloadInventory();
        compoundPrefabs.Clear();
        customPrefabs.Clear();
        foreach ( GameObject obj in InventoryDatabase.Instance.Objects )
        {
            if ( obj.GetComponent<CompoundObject>() )
            {
                compoundPrefabs.Add(obj.GetComponent<NetworkIdentity>().assetId, obj);
                // Compound objects get their own spawn handler, which places new instances under
                // NetworkSpawner.SpawnContainer.
                ClientScene.RegisterPrefab(obj, SpawnCompound, UnSpawnCustom);
            }
            else
            {
                ClientScene.RegisterPrefab(obj);
            }
        }
        foreach (var data in MediumDatabase.MediumDataList)
        {
            GameObject prefab = data.Prefab;
            // Several medium or system entries can share one prefab; the value check registers
            // each prefab only once.
            if (!customPrefabs.ContainsValue(prefab))
            {
                customPrefabs.Add(prefab.GetComponent<NetworkIdentity>().assetId, prefab);
                ClientScene.RegisterPrefab(prefab, SpawnCustom, UnSpawnCustom);
            }
        }
        foreach ( SystemData data in SystemDatabase.SystemDataList )
        {
            GameObject prefab = data.Prefab;
            if ( !customPrefabs.ContainsValue(prefab) )
            {
                customPrefabs.Add(prefab.GetComponent<NetworkIdentity>().assetId, prefab);
                ClientScene.RegisterPrefab(prefab, SpawnCustom, UnSpawnCustom);
            }
        }
        foreach ( GameObject obj in InventoryDatabase.Instance.Screens )
        {
            ClientScene.RegisterPrefab(obj);
        }
        ClientScene.RegisterPrefab(Resources.Load<GameObject>("Prefabs/NetworkCable"));
    }

    public override void OnClientDisconnect (NetworkConnection conn)
    {
        MainMenu.ShowNetplayMenu(true);

        // conn.isReady tells a session that was set up and later left apart from a connection that
        // never got that far.
        NetworkPlayer.NetworkLog(conn.isReady ?
            "You left the server." :
            $"Could not connect to host. Ask if they've forwarded UDP port {Port}, TCP ports from {Port} to {Port + 30}, and allowed MelreRa and Retroarch in their firewall settings.", NetworkPlayer.LogMode.Local);
        base.OnClientDisconnect(conn);
    }

    public GameObject SpawnCompound (Vector3 position, Guid assetId)
    {
        return Instantiate(compoundPrefabs[assetId], position, Quaternion.identity, NetworkSpawner.SpawnContainer);
    }

    public GameObject SpawnCustom (Vector3 position, Guid assetId)
    {
        return Instantiate(customPrefabs[assetId], position, Quaternion.identity);
    }

    public void UnSpawnCustom (GameObject obj)
    {
        Destroy(obj);
    }

    public static bool GetCompoundPrefab (Guid assetId, out GameObject prefab)
    {
        prefab = null;
        return compoundPrefabs.TryGetValue(assetId, out prefab) && prefab != null;
    }

    public static bool GetCustomPrefab (Guid assetId, out GameObject prefab)
    {
        prefab = null;
        return customPrefabs.TryGetValue(assetId, out prefab) && prefab != null;
    }

    /// <summary>
    /// Any prefab registered in OnClientConnect: the compound and custom ones, then the plain ones
    /// registered without spawn handlers.
    /// </summary>
    public static bool GetPrefab (Guid assetId, out GameObject prefab)
    {
        // Lookup order: compound prefabs, then custom prefabs, then whatever ClientScene has
        // registered.
        return GetCompoundPrefab(assetId, out prefab)
            || GetCustomPrefab(assetId, out prefab)
            || (ClientScene.prefabs.TryGetValue(assetId, out prefab) && prefab != null);
    }

    public static void HandleTCPAttempt (bool success)
    {
        // Example: starting from -1, failures are ignored; after one success the count is 0, two
        // failures in a row take it to 1 then 2, the web server restarts and the count goes back
        // to 0. Any success in between resets the count.
        if ( success )
        {
            Instance.tcpAttempts = 0;
        }
        else if ( Instance.tcpAttempts >= 0 )
        {
            Instance.tcpAttempts++;
        }

        if ( Instance.tcpAttempts == 2 )
        {
            Instance.tcpAttempts = 0;
            WebServer.ServerRestart();
        }
    }

    public static void ForwardPort (int port, bool tcp = true, string name = null)
    {
        portForwardingQueue.Enqueue((port, tcp, name));
        // The drain coroutine is started only when this request is the only one waiting; otherwise
        // a running drain picks it up.
        if ( portForwardingQueue.Count == 1 )
        {
            CoroutineManager.Start(HandlePortForwarding());
        }
    }

    static IEnumerator HandlePortForwarding ()
    {
        while ( portForwardingQueue.Count > 0 )
        {
            (int port, bool tcp, string name) = portForwardingQueue.Dequeue();

            LiteNetLib4MirrorUtils.ForwardPort((ushort)port, tcp ? LiteNetLib4Mirror.Open.Nat.NetworkProtocolType.Tcp : LiteNetLib4Mirror.Open.Nat.NetworkProtocolType.Udp, name);

            // Requests are spaced 0.1 seconds apart.
            yield return new WaitForSeconds(0.1f);
        }
    }

    public override void OnApplicationQuit ()
    {
        // Hosting is stopped first, then the client and the server, and last the web server and
        // any forwarded ports are released.
        if ( Listening )
            StopListen();

        if ( NetworkClient.isConnected )
            base.StopClient();

        if ( NetworkServer.active )
            base.StopServer();

        WebServer.ServerStop();
        LiteNetLib4MirrorUtils.ReleasePorts();
    }
}
