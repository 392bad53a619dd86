using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dissonance;
using Dissonance.Integrations.MirrorIgnorance;
using Mirror;
using UnityEngine;

/// <summary>
/// The per-connection player object. It keeps the registry of players by index (0 is the host),
/// checks a joining player against the bans, the room password and the player limit, carries the
/// name, colour and scale of its player, and relays the room actions (media, cables, grabs, logs)
/// that a client asks the server to make for everyone.
/// </summary>
public class NetworkPlayer : NetworkBehaviour
{
    public enum LogMode { Local, Server, Clients }

    /// <summary>
    /// NetworkLog target meaning every player; n means only player n and -n every player but n, so
    /// 0 (= -0) means every player but the host.
    /// </summary>
    const int EVERYONE = -1000;
    const float REFUSE_DISCONNECT_DELAY = 0.5f;
    const float JUST_LOADED_SECONDS = 2f;
    /// <summary>
    /// The "no rotation" marker of SetGrabData.
    /// </summary>
    const float NO_ROTATION_W = -999f;

    public static readonly Dictionary<int, NetworkPlayer> Players = new Dictionary<int, NetworkPlayer>();
    public static NetworkPlayer Instance;

    public static int PlayersCount => Players.Count;
    public static NetworkPlayer HostPlayer => Players.TryGetValue(0, out NetworkPlayer host) ? host : null;
    public static bool IsClientOnly => NetworkClient.active && !NetworkServer.active;
    public static bool SinglePlayer => Instance == null || PlayersCount < 2;
    public static bool IsLoaded => Instance != null && Instance.playerIndex >= 0;
    public static int PlayerIndex => Instance != null ? Instance.playerIndex : -1;
    /// <summary>
    /// True for a moment after the room scene has loaded or the local player has joined, while the
    /// state of the room arrives and its change hooks run.
    /// </summary>
    public static bool JustLoadedLevel => Instance == null || Time.timeSinceLevelLoad < JUST_LOADED_SECONDS || Time.time - Instance.startTime < JUST_LOADED_SECONDS;

    [SerializeField] Transform head;
    [SerializeField] AudioClip[] audioClips;

    [SyncVar(hook = nameof(OnPlayerIndexChanged))] int playerIndex = -1;
    [SyncVar] public string playerName;
    [SyncVar] string serverName;
    [SyncVar(hook = nameof(OnHueChanged))] public float hue = -1f;
    [SyncVar] bool isHeadless;
    [SyncVar] Vector3 scale = Vector3.one;
    /// <summary>
    /// The CRCs of this player's game library, sent by its client once the scan is done, so that
    /// every side compares its games with the other players' (GamesManager).
    /// </summary>
    readonly SyncListString library = new SyncListString();
    bool libraryChanged;

    /// <summary>
    /// Known on the server only: the joining device's id and the connection's address.
    /// </summary>
    [NonSerialized] public string deviceIdentifier;
    [NonSerialized] public string addressIdentifier;
    [NonSerialized] public float voiceAmplitude;

    public string ServerName => string.IsNullOrEmpty(serverName) ? playerName : serverName;
    public bool IsHeadless => isHeadless;
    public Vector3 Scale => scale;

    float startTime;
    bool refused;
    MirrorIgnorancePlayer voicePlayer;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Init()
    {
        Players.Clear();
        Instance = null;
    }

    /// <summary>
    /// Server side: what this player's hands hold ([0] the desktop grabber or left hand, [1] the
    /// right hand) and where the player's client holds it, so the server carries it the same way.
    /// </summary>
    readonly GameObject[] grabbed = new GameObject[2];
    readonly Vector3[] grabPositions = new Vector3[2];
    readonly Quaternion?[] grabRotations = new Quaternion?[2];

    // ---- joining and leaving ----

    void Awake()
    {
        // A player stays in the room while the room scene is reloaded; it leaves with its
        // connection.
        DontDestroyOnLoad(gameObject);
        voicePlayer = GetComponent<MirrorIgnorancePlayer>();
        library.Callback += (op, index, oldItem, newItem) => libraryChanged = true;
    }

    public override void OnStartClient()
    {
        Register();
    }

    public override void OnStartLocalPlayer()
    {
        Instance = this;
        startTime = Time.time;
        ShowHead(false);
        CmdJoin(Settings.PlayerName, Settings.PlayerHue, SystemInfo.deviceUniqueIdentifier, NetworkManager.Password, GameManager.isHeadless);
        VoiceManager.Init();
        StartCoroutine(SendLibrary());
    }

    IEnumerator SendLibrary()
    {
        while (!GamesManager.IsReady)
        {
            yield return null;
        }
        CmdSetLibrary(GamesManager.LibraryCrcs);
    }

    [Command]
    public void CmdSetLibrary(string[] crcs)
    {
        foreach (string crc in crcs)
        {
            library.Add(crc);
        }
    }

    /// <summary>
    /// Sent once by the owning client. The host's own player becomes index 0 unchecked; anyone else
    /// is refused when banned, with a wrong password or into a full room, and otherwise gets the
    /// lowest free index and is announced.
    /// </summary>
    [Command]
    public void CmdJoin(string name, float playerHue, string device, string password, bool headless)
    {
        if (playerIndex >= 0 || refused)
        {
            return;
        }

        bool isHost = isLocalPlayer;
        name = string.IsNullOrWhiteSpace(name) ? null : name.Trim();
        deviceIdentifier = device ?? string.Empty;
        addressIdentifier = isHost ? "localhost" : connectionToClient?.address ?? string.Empty;

        if (!isHost)
        {
            string reason =
                IsBanned(deviceIdentifier, addressIdentifier) ? "My mom said we can't be friends anymore. (You're banned from this room.)" :
                !string.IsNullOrEmpty(NetworkManager.Password) && !string.Equals(password ?? string.Empty, NetworkManager.Password, StringComparison.OrdinalIgnoreCase) ? "Wrong password." :
                Players.Values.Count(p => !p.isHeadless) >= Settings.MaxPlayers ? "The room is full." :
                null;
            if (reason != null)
            {
                playerName = name ?? "A player";
                Refuse(reason);
                return;
            }
        }

        int index = 0;
        if (!isHost)
        {
            index = 1;
            while (Players.ContainsKey(index)) index++;
        }

        playerName = name ?? "Player " + index;
        hue = playerHue;
        isHeadless = headless;
        if (isHost)
        {
            serverName = Settings.ServerName;
        }
        playerIndex = index;
        Register();

        Analytics.maxHostNetplayPlayers = Math.Max(Analytics.maxHostNetplayPlayers, PlayersCount);
        if (!isHost)
        {
            NetworkLog(playerName + " has joined.", LogMode.Clients, -index);
            NetworkLog("You have joined " + HostPlayer?.ServerName + ".", LogMode.Clients, index);
            WebServer.PlayerJoinedWebhook(playerName);
            ServerInfo.UpdateVisitor(string.IsNullOrEmpty(deviceIdentifier) ? addressIdentifier : deviceIdentifier, playerName);
            ServerInfo.UpdateMaxConcurrentPlayers();
        }
    }

    /// <summary>
    /// Banned players are kept as "name,device,address|" entries (a name may hold commas, so the
    /// identifiers are the last two fields); a match on either identifier refuses the player.
    /// </summary>
    static bool IsBanned(string device, string address)
    {
        foreach (string entry in Settings.BannedPlayers.Split('|'))
        {
            string[] fields = entry.Split(',');
            if (fields.Length < 3) continue;
            string bannedDevice = fields[fields.Length - 2];
            string bannedAddress = fields[fields.Length - 1];
            if ((!string.IsNullOrEmpty(bannedDevice) && bannedDevice == device) || (!string.IsNullOrEmpty(bannedAddress) && bannedAddress == address))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Tells the refused player why, and drops the connection a moment later so the message can
    /// reach it first.
    /// </summary>
    void Refuse(string reason)
    {
        refused = true;
        NetworkLog(playerName + " was refused: " + reason, LogMode.Local);
        NetworkLog(reason, LogMode.Clients, EVERYONE, this);
        NetworkConnection connection = connectionToClient;
        CoroutineManager.Instance.Invoke(() => connection?.Disconnect(), REFUSE_DISCONNECT_DELAY);
    }

    void OnPlayerIndexChanged(int oldIndex, int newIndex)
    {
        Register();
    }

    void Register()
    {
        if (playerIndex >= 0)
        {
            Players[playerIndex] = this;
        }
    }

    /// <summary>
    /// A leaving player is taken out of the registry only when its object is destroyed, after the
    /// code that disconnected it has finished going through Players.
    /// </summary>
    void OnDestroy()
    {
        if (playerIndex >= 0 && Players.TryGetValue(playerIndex, out NetworkPlayer registered) && registered == this)
        {
            Players.Remove(playerIndex);
            GamesManager.SetPlayerLibrary(playerIndex, null);
        }
        if (Instance == this)
        {
            Instance = null;
        }
    }

    // ---- name, colour, scale, head, voice ----

    [Command]
    public void CmdSetPlayerName(string name)
    {
        if (!string.IsNullOrWhiteSpace(name))
        {
            playerName = name.Trim();
        }
    }

    /// <summary>
    /// A negative hue means no colour. isHost (the caller's NetworkServer.active) changes nothing
    /// here: every player's colour is kept the same way.
    /// </summary>
    [Command]
    public void CmdSetPlayerHue(float newHue, bool isHost)
    {
        hue = newHue;
    }

    void OnHueChanged(float oldHue, float newHue)
    {
        // The local player's hands are coloured by PlayerVRSetup.
        if (isLocalPlayer) return;
        Color color = Color.HSVToRGB(newHue < 0f ? 0.575f : newHue, 0.47f, 1f);
        foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true))
        {
            if (renderer.sharedMaterial != null && renderer.sharedMaterial.name.StartsWith("HandFresnel"))
            {
                renderer.material.SetColor("_BaseColor", color);
            }
        }
    }

    [Command]
    void CmdSetScale(Vector3 newScale)
    {
        scale = newScale;
    }

    /// <summary>
    /// The head is hidden for its own player and shown to the others; the thumbnail camera shows
    /// it for one render.
    /// </summary>
    public void ShowHead(bool show)
    {
        if (head == null) return;
        foreach (Renderer renderer in head.GetComponentsInChildren<Renderer>(true))
        {
            renderer.enabled = show;
        }
    }

    void Update()
    {
        // How loud this player speaks, as the voice session hears it here.
        VoicePlayerState voice = voicePlayer != null && !string.IsNullOrEmpty(voicePlayer.PlayerId) && DissonanceComms.Instance != null ?
            DissonanceComms.Instance.FindPlayer(voicePlayer.PlayerId) : null;
        voiceAmplitude = voice != null ? voice.Amplitude : 0f;

        // Another player's library, once it and the player's index are known here.
        if (libraryChanged && playerIndex >= 0)
        {
            libraryChanged = false;
            if (!isLocalPlayer)
            {
                GamesManager.SetPlayerLibrary(playerIndex, library);
            }
        }

        if (isLocalPlayer && PlayerVRSetup.Instance != null)
        {
            Vector3 localScale = Vector3.one * PlayerVRSetup.PlayerScale;
            if (localScale != scale)
            {
                CmdSetScale(localScale);
            }
        }
    }

    void LateUpdate()
    {
        if (isLocalPlayer && head != null && PlayerVRSetup.Instance != null && PlayerVRSetup.PlayerCamera != null)
        {
            Transform camera = PlayerVRSetup.PlayerCamera.transform;
            head.SetPositionAndRotation(camera.position, camera.rotation);
        }
    }

    [ClientRpc]
    public void RpcPlayAudioClip(string clip, Vector3 position, float volume)
    {
        AudioClip audioClip = audioClips?.FirstOrDefault(c => c != null && c.name == clip);
        if (audioClip != null)
        {
            AudioSource.PlayClipAtPoint(audioClip, position, volume);
        }
    }

    // ---- logs ----

    /// <summary>
    /// Local shows the text here; Server shows it in the host's log; Clients shows it to the
    /// players the target names (-1000 everyone, n only player n, -n everyone but n). With a
    /// player given, a Clients text goes to that player only.
    /// </summary>
    public static void NetworkLog(string text, LogMode mode, int target = EVERYONE, NetworkPlayer player = null)
    {
        switch (mode)
        {
            case LogMode.Local:
                NetplayMenu.NetworkLog(text);
                break;
            case LogMode.Server:
                if (NetworkServer.active) NetplayMenu.NetworkLog(text);
                else if (Instance != null) Instance.CmdServerLog(text);
                break;
            case LogMode.Clients:
                if (!NetworkServer.active)
                {
                    if (Instance != null) Instance.CmdClientsLog(text, target);
                }
                else if (player != null)
                {
                    player.TargetLog(text);
                }
                else
                {
                    foreach (NetworkPlayer p in Players.Values.ToList())
                    {
                        if (IsLogTarget(target, p.playerIndex)) p.TargetLog(text);
                    }
                }
                break;
        }
    }

    public static bool IsLogTarget(int target, int index)
    {
        return target == EVERYONE || (target > 0 ? index == target : index != -target);
    }

    [Command]
    void CmdServerLog(string text)
    {
        NetplayMenu.NetworkLog(text);
    }

    [Command]
    void CmdClientsLog(string text, int target)
    {
        NetworkLog(text, LogMode.Clients, target);
    }

    /// <summary>
    /// A target call runs on the client that owns this player, where it is the local player.
    /// </summary>
    [TargetRpc]
    void TargetLog(string text)
    {
        if (!isLocalPlayer) return;
        NetplayMenu.NetworkLog(text);
    }

    // ---- networked objects ----

    /// <summary>
    /// A part of a compound object has no identity of its own; it travels as its compound and its
    /// index among the compound's children (-1 for an object with its own identity).
    /// </summary>
    public static (GameObject, int) PackNetworkObject(GameObject target)
    {
        if (target == null || target.GetComponent<NetworkIdentity>() != null)
        {
            return (target, -1);
        }
        CompoundObject compound = target.GetComponentInParent<CompoundObject>();
        if (compound != null)
        {
            return (compound.gameObject, compound.children.IndexOf(target.transform));
        }
        NetworkIdentity identity = target.GetComponentInParent<NetworkIdentity>();
        return (identity != null ? identity.gameObject : target, -1);
    }

    public static GameObject UnpackNetworkObject(GameObject root, int childIndex)
    {
        if (root == null || childIndex < 0)
        {
            return root;
        }
        CompoundObject compound = root.GetComponent<CompoundObject>();
        return compound != null && childIndex < compound.children.Count ? compound.children[childIndex]?.gameObject : null;
    }

    // ---- media ----

    /// <summary>
    /// Inserts a medium into a system's media socket for everyone, or takes the inserted one out
    /// when medium is null.
    /// </summary>
    public static void AttachMedium(GameObject system, GameObject medium, bool animate = true)
    {
        if (Instance == null)
        {
            AttachMediumLocal(system, medium, animate);
            return;
        }
        Instance.CmdAttachMedium(system, medium, animate);
    }

    [Command]
    void CmdAttachMedium(GameObject system, GameObject medium, bool animate)
    {
        RpcAttachMedium(system, medium, animate);
    }

    [ClientRpc]
    void RpcAttachMedium(GameObject system, GameObject medium, bool animate)
    {
        AttachMediumLocal(system, medium, animate);
    }

    public static void AttachMediumLocal(GameObject system, GameObject medium, bool animate)
    {
        if (system == null || !system.GetComponent(out GameSystem gameSystem) || gameSystem.GameSocket == null)
        {
            return;
        }
        Socket socket = gameSystem.GameSocket;
        if (!socket.IsAvailable)
        {
            if (medium != null && gameSystem.GameMedium != null && gameSystem.GameMedium.gameObject == medium)
            {
                return;
            }
            socket.Detach();
        }
        if (medium != null)
        {
            Socket mediumSocket = medium.GetComponentsInChildren<Socket>(true).FirstOrDefault(s => !s.isFemale);
            if (mediumSocket != null)
            {
                socket.ManualAttach(mediumSocket, animate);
            }
        }
    }

    /// <summary>
    /// A released medium thrown fast enough may insert itself into a system it hits; the server's
    /// physics decides.
    /// </summary>
    [Command]
    public void CmdAddThrowInserter(GameObject medium)
    {
        if (medium != null && medium.GetComponent<ThrowInserter>() == null)
        {
            medium.AddComponent<ThrowInserter>();
        }
    }

    // ---- cables ----

    /// <summary>
    /// Connects plug a to plug b, or disconnects plug a, for everyone. Plugs are found again on
    /// each peer by their socket's owner and the socket's index in it. With skipLocal the caller
    /// has already made the change here, so only the other peers make it.
    /// </summary>
    public static void ConnectPlug(CablePlug a, CablePlug b, bool connect, bool skipLocal = false)
    {
        if (a == null) return;
        (GameObject ownerA, int socketA) = PackSocket(a.socket);
        (GameObject ownerB, int socketB) = b != null ? PackSocket(b.socket) : (null, -1);
        if (Instance == null)
        {
            if (!skipLocal) ConnectPlugLocal(ownerA, socketA, ownerB, socketB, connect);
            return;
        }
        Instance.CmdConnectPlug(ownerA, socketA, ownerB, socketB, connect, skipLocal);
    }

    /// <summary>
    /// A socket is known by its owner and its index among the owner's sockets (inactive ones
    /// included), on every peer and in a saved room; FindSocket finds it again.
    /// </summary>
    public static (GameObject, int) PackSocket(CableSocket socket)
    {
        GameObject owner = socket.ownerObject;
        return (owner, Array.IndexOf(owner.GetComponentsInChildren<CableSocket>(true), socket));
    }

    [Command]
    void CmdConnectPlug(GameObject ownerA, int socketA, GameObject ownerB, int socketB, bool connect, bool skipLocal)
    {
        RpcConnectPlug(ownerA, socketA, ownerB, socketB, connect, skipLocal);
    }

    [ClientRpc]
    void RpcConnectPlug(GameObject ownerA, int socketA, GameObject ownerB, int socketB, bool connect, bool skipLocal)
    {
        // This runs on the sender's player object, which is the local player only on the sender.
        if (skipLocal && isLocalPlayer) return;
        ConnectPlugLocal(ownerA, socketA, ownerB, socketB, connect);
    }

    static void ConnectPlugLocal(GameObject ownerA, int socketA, GameObject ownerB, int socketB, bool connect)
    {
        CableSocket a = FindSocket(ownerA, socketA);
        if (a == null || a.plug == null) return;
        if (connect)
        {
            CableSocket b = FindSocket(ownerB, socketB);
            if (b != null && b.plug != null && a.plug != b.plug)
            {
                a.plug.ManualConnect(b.plug);
            }
        }
        else
        {
            a.plug.ManualDisconnect();
        }
    }

    public static CableSocket FindSocket(GameObject owner, int index)
    {
        if (owner == null || index < 0) return null;
        CableSocket[] sockets = owner.GetComponentsInChildren<CableSocket>(true);
        return index < sockets.Length ? sockets[index] : null;
    }

    // ---- grabbing ----

    /// <summary>
    /// The same collision grace as NearCollisionsDisabler.Add, here and, for a client, on the
    /// server whose physics moves the object.
    /// </summary>
    public static void DisableCloseCollision(GameObject target, Vector3 center, float radius)
    {
        NearCollisionsDisabler.Add(target, center, radius);
        if (IsClientOnly && Instance != null)
        {
            (GameObject root, int index) = PackNetworkObject(target);
            Instance.CmdDisableCloseCollision(root, index, center, radius);
        }
    }

    [Command]
    void CmdDisableCloseCollision(GameObject root, int index, Vector3 center, float radius)
    {
        NearCollisionsDisabler.Add(UnpackNetworkObject(root, index), center, radius);
    }

    /// <summary>
    /// Where this client holds the grabbed object of a hand; a rotation with w = -999 leaves the
    /// rotation alone.
    /// </summary>
    public static void SetGrabData(int hand, Vector3 position, Quaternion rotation, bool start)
    {
        Instance?.CmdSetGrabData(hand, position, rotation, start);
    }

    [Command]
    void CmdSetGrabData(int hand, Vector3 position, Quaternion rotation, bool start)
    {
        if (hand < 0 || hand >= grabbed.Length) return;
        grabPositions[hand] = position;
        if (rotation.w != NO_ROTATION_W)
        {
            grabRotations[hand] = rotation;
        }
        else if (start)
        {
            grabRotations[hand] = null;
        }
    }

    public static void Grab(int hand, GameObject target)
    {
        if (Instance == null) return;
        (GameObject root, int index) = PackNetworkObject(target);
        Instance.CmdGrab(hand, root, index);
    }

    [Command]
    void CmdGrab(int hand, GameObject root, int index)
    {
        GameObject target = UnpackNetworkObject(root, index);
        if (hand < 0 || hand >= grabbed.Length || target == null) return;
        grabbed[hand] = target;
        if (target.GetComponent(out Rigidbody rigidbody))
        {
            rigidbody.useGravity = false;
        }
    }

    public static void Release(int hand, Vector3 velocity, Vector3 angularVelocity)
    {
        Instance?.CmdRelease(hand, velocity, angularVelocity);
    }

    [Command]
    void CmdRelease(int hand, Vector3 velocity, Vector3 angularVelocity)
    {
        if (hand < 0 || hand >= grabbed.Length) return;
        GameObject target = grabbed[hand];
        ClearGrab(hand);
        if (target != null && target.GetComponent(out Rigidbody rigidbody))
        {
            rigidbody.useGravity = !(target.GetComponent(out Selectable selectable) && selectable.zeroGravity);
            rigidbody.velocity = velocity;
            rigidbody.angularVelocity = angularVelocity;
        }
    }

    void ClearGrab(int hand)
    {
        grabbed[hand] = null;
        grabPositions[hand] = Vector3.zero;
        grabRotations[hand] = null;
    }

    /// <summary>
    /// The server carries what remote players hold toward where their clients hold it, as
    /// ObjectGrabber carries the host's own object.
    /// </summary>
    void FixedUpdate()
    {
        if (!isServer || isLocalPlayer) return;
        for (int hand = 0; hand < grabbed.Length; hand++)
        {
            if (grabbed[hand] == null || !grabbed[hand].GetComponent(out Rigidbody rigidbody) || rigidbody.isKinematic) continue;
            rigidbody.velocity = (grabPositions[hand] - rigidbody.worldCenterOfMass) / Time.fixedDeltaTime * 0.2f;
            if (grabRotations[hand] is Quaternion rotation)
            {
                rigidbody.angularVelocity = Utils.RotationDelta(rigidbody.rotation, Quaternion.Lerp(rigidbody.rotation, rotation, Time.fixedDeltaTime * 10f));
            }
        }
    }

    /// <summary>
    /// While a client carries an object it moves it itself, so its copy stops following the
    /// server's transform until it lets go.
    /// </summary>
    public static void SetFlexGrabbed(GameObject target, bool isGrabbed)
    {
        if (target != null && FlexNetworkTransform.FindFlex(target.transform, out FlexNetworkTransform flex))
        {
            flex.enabled = !isGrabbed;
        }
    }

    /// <summary>
    /// Makes every other player drop the object (and this one too with includeSelf).
    /// </summary>
    public static void ForceOthersToRelease(GameObject target, bool includeSelf)
    {
        if (Instance == null || target == null) return;
        (GameObject root, int index) = PackNetworkObject(target);
        Instance.CmdForceRelease(root, index, includeSelf);
    }

    [Command]
    void CmdForceRelease(GameObject root, int index, bool includeSelf)
    {
        GameObject target = UnpackNetworkObject(root, index);
        foreach (NetworkPlayer player in Players.Values)
        {
            if (player == this && !includeSelf) continue;
            for (int hand = 0; hand < player.grabbed.Length; hand++)
            {
                if (player.grabbed[hand] == target) player.ClearGrab(hand);
            }
        }
        RpcForceRelease(root, index, includeSelf);
    }

    [ClientRpc]
    void RpcForceRelease(GameObject root, int index, bool includeSelf)
    {
        if (isLocalPlayer && !includeSelf) return;
        GameObject target = UnpackNetworkObject(root, index);
        if (target == null) return;
        if (ObjectGrabber.carriedObject == target)
        {
            ObjectGrabber.Instance.Release();
        }
        HandGrabbable grabbable = target.GetComponent<HandGrabbable>();
        foreach (HandGrabber grabber in HandGrabber.HandGrabbers)
        {
            // A hand that doesn't hold it is left alone.
            if (grabber != null) grabber.ForceGrabEnd(grabbable);
        }
    }

    /// <summary>
    /// Held by a remote player, as far as the server knows.
    /// </summary>
    public static bool IsGrabbed(GameObject target)
    {
        if (target == null) return false;
        foreach (NetworkPlayer player in Players.Values)
        {
            if (player.isLocalPlayer) continue;
            if (Array.IndexOf(player.grabbed, target) >= 0) return true;
        }
        return false;
    }

    /// <summary>
    /// Toggles zero gravity on a held object for everyone; it applies when the object is let go.
    /// hand is the hand that holds it.
    /// </summary>
    public static void ToggleGravity(int hand, GameObject target)
    {
        if (target == null || !target.GetComponent(out Selectable selectable)) return;
        if (Instance == null)
        {
            selectable.zeroGravity = !selectable.zeroGravity;
            return;
        }
        (GameObject root, int index) = PackNetworkObject(target);
        Instance.CmdSetZeroGravity(root, index, !selectable.zeroGravity);
    }

    [Command]
    void CmdSetZeroGravity(GameObject root, int index, bool zeroGravity)
    {
        RpcSetZeroGravity(root, index, zeroGravity);
    }

    [ClientRpc]
    void RpcSetZeroGravity(GameObject root, int index, bool zeroGravity)
    {
        GameObject target = UnpackNetworkObject(root, index);
        if (target != null && target.GetComponent(out Selectable selectable))
        {
            selectable.zeroGravity = zeroGravity;
        }
    }

    // ---- screenshots for the headless server ----

    /// <summary>
    /// The headless server has no picture of its own: it asks one of its players for the room
    /// thumbnail, which comes back as Saved Data/Cache/Local/server_screenshot.jpg. False when
    /// there is no player to ask.
    /// </summary>
    public static bool RequestClientScreenshot()
    {
        if (!NetworkServer.active) return false;
        NetworkPlayer player = Players.Where(pair => pair.Key > 0 && !pair.Value.isHeadless).Select(pair => pair.Value).FirstOrDefault();
        if (player == null) return false;
        player.TargetTakeScreenshot();
        return true;
    }

    [TargetRpc]
    void TargetTakeScreenshot()
    {
        if (!isLocalPlayer) return;
        if (ThumbnailCamera.Instance == null || ThumbnailCamera.Instance.isometricCamera == null || ThumbnailCamera.Instance.isometricCamera.targetTexture == null) return;
        Texture2D texture = ThumbnailCamera.SaveThumbnail(null, true);
        CmdScreenshot(texture.EncodeToJPG());
        Destroy(texture);
    }

    [Command]
    void CmdScreenshot(byte[] jpg)
    {
        if (jpg == null || jpg.Length == 0) return;
        string path = Path.GetFullPath("Saved Data/Cache/Local/server_screenshot.jpg");
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, jpg);
    }
}
