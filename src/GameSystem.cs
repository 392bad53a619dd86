/*
 * Links a console object in the scene to an emulator component, a screen and a game medium, and
 * syncs those links over the network with Mirror. The server resolves the starting medium and
 * screen in Start and publishes their net ids through SyncVars. Clients wait in LateStart until
 * those ids are spawned, then rebuild the same links locally. Update handles engaging and
 * releasing control through long presses, mirrors the running state to clients and keeps an
 * embedded screen in step with power. A static ControlledSystem sends input to one system at a
 * time, and a static slot table gives each system its own port.
 */
using System.Collections;
using System.Linq;
using MelreRa.InputManager;
using Mirror;
using UnityEngine;
using System;

public class GameSystem : NetworkBehaviour {
    public GameSystemState SystemState { get; private set; }
    public Socket GameSocket { get; private set; }

    /// <summary>
    /// True while a ScreenController is attached by ConnectScreen; a Screen object without that
    /// component leaves this false.
    /// </summary>
    public bool IsConnected => screenController != null;
    /// <summary>
    /// True only when this system's own ScreenController points back at it, meaning the built-in
    /// screen is in use rather than a cabled one.
    /// </summary>
    public bool IsUsingEmbeddedScreen => embeddedScreenController?.connectedGameSystem == this;
    public bool HasAvCableSocket => avCableSocket != null;
    public Retroarch Retroarch => retroarch;
    public string GamePath => gamePath;
    public bool HasMouseInput => Game != null && Game.mouse;
    public bool HasKeyboardInput => Game != null && Game.keyboard;
    public bool HasLightgun => Game != null && Game.lightgun > 0;
    public LightgunTarget LightgunTarget => screenController?.lightgunTarget;
    /// <summary>
    /// Ports start just past the network manager's port: with portIndex 0 and NetworkManager.Port
    /// 7777 this gives 7778. With no slot held (portIndex -1) it equals NetworkManager.Port.
    /// </summary>
    public int Port => portIndex + NetworkManager.Port + 1;
    
    public Game Game {
        get => _game;
        set {
            _game = value;
            if (retroarch) {
                retroarch.game = value;
                if (retroarch.isRunning) {
                    SystemState.Power(false, isClientOnly); // We need to refresh the game, so it closes and opens with the new game
                }
            }
            // gamePath is the serialized path that Start uses on the server to spawn the medium,
            // so clearing the game clears it too.
            gamePath = value == null ? string.Empty : value.path;
        }
    }

    /// <summary>
    /// Assigning a medium also assigns its game, so the Game setter's restart logic runs. On the
    /// server the medium's net id goes into a SyncVar for clients to resolve in LateStart, with 0
    /// meaning none, and a new random event is rolled.
    /// </summary>
    public GameMedium GameMedium {
        get => _gameMedium;
        set {
            _gameMedium = value;
            
            Game = value ? value.game : null;
            gameMediumObject = value ? value.gameObject : null;
            
            if (isServer) {
                gameMediumObjectNetId =
                    gameMediumObject && gameMediumObject.GetComponent<NetworkIdentity>(out var networkIdentity) ?
                        networkIdentity.netId :
                        0;
                RandomEvent();
            }
        }
    }

    public GameObject Screen {
        get => _screen;
        set {
            // The early return keeps ConnectScreen from running again when the same screen is
            // assigned twice.
            if (_screen == value) return;
            _screen = value;
            if (isServer) {
                // Clients read screenNetId in LateStart; 0 means there is no screen or it has no
                // NetworkIdentity.
                screenNetId = _screen && _screen.GetComponent<NetworkIdentity>(out var screenIdentity) ? screenIdentity.netId : 0;
            }
            // Without this guard, assignments made outside play mode would also wire up
            // controllers.
            if (Application.isPlaying) ConnectScreen();
        }
    }

    /// <summary>
    /// Only one system takes input at a time. The setter first disables input on the outgoing
    /// system and releases the cursor lock. It then enables input on the incoming system, clears
    /// manually selected plugs, focuses the window and locks the cursor as that system's input
    /// types require.
    /// </summary>
    public static GameSystem ControlledSystem {
        get => _controlledSystem;
        set {
            if (_controlledSystem && _controlledSystem.retroarch) _controlledSystem.retroarch.InputEnabled = false;
            if (value == null && _controlledSystem != null) {
                if (!PlayerVRSetup.VREnabled) {
                    if (_controlledSystem.HasMouseInput || _controlledSystem.HasLightgun) PlayerController.SetLockedCursor(false, false, true);
                }
                // In VR the cursor lock is released with both values of the last argument,
                // whatever input types the system has.
                if (PlayerVRSetup.VREnabled) {
                    PlayerController.SetLockedCursor(false, false, true);
                    PlayerController.SetLockedCursor(false, false, false);
                }
            }
            _controlledSystem = value;
            if (_controlledSystem) {
                if (_controlledSystem.retroarch) _controlledSystem.retroarch.InputEnabled = true;
                CablePlug.ManualSelectedPlugs = null;
                if (_controlledSystem.HasMouseInput || _controlledSystem.HasKeyboardInput) WindowManager.ActivateWindow();
                if (_controlledSystem.HasMouseInput || _controlledSystem.HasLightgun) {
                    PlayerController.SetLockedCursor(true, false, true);
                }
                if (_controlledSystem.HasLightgun) {
                    Analytics.lightGun = true;
                }
                // Reports the medium type, which is null when no game is set.
                Analytics.SendSystem(_controlledSystem.Game?.media);
            }
        }
    }
    public static bool ControlledHasMouseInput => ControlledSystem?.HasMouseInput ?? false;
    public static bool ControlledHasKeyboardInput => ControlledSystem?.HasKeyboardInput ?? false;
    public static bool ControlledHasLightgunInput => ControlledSystem?.HasLightgun ?? false;
    /// <summary>
    /// Commands are accepted when the screen is receiving the shared texture, or when its
    /// controller reports no screen at all. With no controlled system or no controller, both
    /// comparisons fail and the result is false.
    /// </summary>
    public static bool ControlledCanReceiveCommand => ControlledSystem?.screenController?.receivingTexture == true || ControlledSystem?.screenController?.HasScreen == false;

    [SerializeField]
    [SyncVar]
    public string systemName;
    [Space]
    [SerializeField]
    private string gamePath;
    /// <summary>
    /// -1 means no port slot is held. GetAvailablePort sets it, and the SyncVar copies it to
    /// clients.
    /// </summary>
    [SyncVar]
    [NonSerialized]
    public int portIndex = -1;
    /// <summary>
    /// Five-character id cut from a new Guid. It is passed to retroarch and used to build the
    /// screen's SharingName.
    /// </summary>
    private string sharingName;
    
    /// <summary>
    /// Maps an index in cableSockets to the net id of the object plugged into that socket, so
    /// clients can rebuild cable links in LateStart.
    /// </summary>
    SocketConnections socketConnections = new SocketConnections();

    private ScreenController screenController;
    private ScreenController embeddedScreenController;
    private Retroarch retroarch;
    private Selectable selectable;
    private CableSocket avCableSocket;
    private LongPressControl longPressControl;
    /// <summary>
    /// The server sets this at the end of Start. Clients wait for it in LateStart before resolving
    /// any ids.
    /// </summary>
    [SyncVar]
    private bool isReady;
    [SyncVar]
    [NonSerialized]
    public bool retroarchIsRunning;
    [SyncVar]
    [NonSerialized]
    public string randomEventUrl;
    /// <summary>
    /// Grace period before DelayedStopSystem powers down a system left without a screen. It is
    /// cached so a new wait object is not allocated on each call.
    /// </summary>
    WaitForSeconds emptyScreenShutdownWait = new WaitForSeconds(10);
    
    /// <summary>
    /// Shared by every GameSystem in the process: true marks a taken slot, so at most 100 systems
    /// hold ports at once.
    /// </summary>
    private static bool[] portSlots = new bool[100];

    private Game _game;
    [SyncVar]
    private uint gameMediumObjectNetId;
    private GameObject gameMediumObject;
    private GameMedium _gameMedium;
    [Space]
    private GameObject _previousScreen;
    [SyncVar]
    private uint screenNetId;
    [SerializeField]
    private GameObject _screen;
    private CableSocket[] cableSockets;
    private static GameSystem _controlledSystem;

    /// <summary>
    /// Builds local components before any networking. retroarch is always added, GameSystemState is
    /// reused if present or added otherwise, and the first Selectable on this object or its
    /// children is kept.
    /// </summary>
    void Awake() {
        sharingName = Guid.NewGuid().ToString().Substring(0, 5);
        retroarch = gameObject.AddComponent<Retroarch>();
        retroarch.sharingName = sharingName;
        selectable = GetComponent<Selectable>();
        if (selectable == null) selectable = GetComponentInChildren<Selectable>();
        longPressControl = new LongPressControl(this);
        SystemState = GetComponent<GameSystemState>();
        if (SystemState == null) SystemState = gameObject.AddComponent<GameSystemState>();
        SystemState.gameSystem = this;

        embeddedScreenController = this.GetComponent<ScreenController>();
        var sockets = GetComponentsInChildren<Socket>();
        // If several female media sockets exist, the last one found becomes GameSocket.
        foreach (var socket in sockets) {
            if (socket.socketType == Socket.SocketType.Media && socket.isFemale) {
                GameSocket = socket;
                socket.gameSystem = this;
            }
        }

        cableSockets = GetComponentsInChildren<CableSocket>();
        // Only the first AV socket that belongs to the system is used for the screen cable.
        foreach (var socket in cableSockets) {
            if (socket.isSystem && socket.socketType == CableSocket.SocketType.AV) {
                avCableSocket = socket;
                break;
            }
        }
    }

    /// <summary>
    /// On the server, a non-empty gamePath spawns and attaches its medium. A system with an
    /// embedded screen and no assigned screen then uses itself as the screen; otherwise a cable to
    /// the assigned screen is created. isReady is set last so clients act only after this is done.
    /// </summary>
    void Start() {
        if (isServer) {
            if (!string.IsNullOrEmpty(gamePath)) {
                GameMedium medium = GamesManager.GetMedium(gamePath);
                if (medium) {
                    NetworkServer.Spawn(medium.gameObject);
                    NetworkPlayer.AttachMediumLocal(gameObject, medium.gameObject, true);
                }
            }

            if (Screen == false && embeddedScreenController) Screen = gameObject;
            else ManualConnectScreenCable();
            isReady = true;
        }

        StartCoroutine(LateStart());
    }

    /// <summary>
    /// Runs only on clients. It waits one frame, then until games are loaded and the server is
    /// ready, then polls each synced net id until its object has spawned before wiring up the
    /// screen, medium and cables. Each loop yields one frame per check.
    /// </summary>
    private IEnumerator LateStart() {
        if (isServer == false) {
            yield return null;
            while (!GamesManager.IsReady || !isReady) yield return null;
            if (screenNetId > 0) {
                NetworkIdentity networkIdentity;
                while (!NetworkIdentity.spawned.TryGetValue(screenNetId, out networkIdentity)) yield return null;
                Screen = networkIdentity.gameObject;
                ManualConnectScreenCable();
            }
            if (gameMediumObjectNetId > 0) {
                NetworkIdentity networkIdentity;
                while (!NetworkIdentity.spawned.TryGetValue(gameMediumObjectNetId, out networkIdentity)) yield return null;
                gameMediumObject = networkIdentity.gameObject;
                GameMedium medium = gameMediumObject.GetComponent<GameMedium>();
                while (String.IsNullOrEmpty(medium.game.path)) yield return null;
                NetworkPlayer.AttachMediumLocal(this.gameObject, gameMediumObject, true);
            }
            
            foreach (var socketConnection in socketConnections) {
                // Entries whose index falls outside this client's cableSockets are skipped.
                if(cableSockets==null || socketConnection.Key > cableSockets.Length - 1) continue;
                NetworkIdentity networkIdentity;
                while (!NetworkIdentity.spawned.TryGetValue(socketConnection.Value, out networkIdentity)) yield return null;
                CableSocket socket = cableSockets[socketConnection.Key];
                // Only sockets that are still empty get connected, each to the first non-system
                // socket on the remote object.
                if (!socket.plug.HasCable
                    && networkIdentity.gameObject!= null) {
                    socket.ManualConnect(networkIdentity.gameObject.GetComponentsInChildren<CableSocket>().FirstOrDefault(otherSocket => !otherSocket.isSystem));
                }
            }

            // Three extra frames let the attached game settle before the power check.
            for (int i = 0; i < 3; i++) yield return null;
            if (isClientOnly && SystemState.IsOn) {
                // force power on, since client only might have the message before our game loaded
                SystemState.Power(true, true);
            }
        }
    }

    void Update() {
        // The server powers off once retroarch reports it has stayed stopped beyond its tolerance
        // while the state still says on.
        if (isServer && retroarch.HasStoppedAfterTolerance && SystemState.IsOn) SystemState.Power(false); 
        if (ControlledSystem == this) {
            Button button = Button.DisengageSystem;
            // AltPsDetach picks the alternate release button: 1 for PlayStation, 2 for PlayStation
            // 2 CD or DVD, 3 for both. For example, with 2 a PlayStation game still uses
            // DisengageSystem.
            if ( (Settings.AltPsDetach == 1 || Settings.AltPsDetach == 3)
                && Game.media == "PlayStation" 
                || (Settings.AltPsDetach == 2 || Settings.AltPsDetach == 3) 
                && (Game.media == "PlayStation 2 (CD)" || Game.media == "PlayStation 2 (DVD)") ) {
                button = Button.DisengageSystemAlt;
            }
            if (InputManager.GetButtonDown(button)) EmptyControlledSystem();
        }
        
        // A selected object takes precedence over a carried one.
        var selectedGameObject = SelectableManager.SelectedObject ?? ObjectGrabber.carriedObject;
        if (ControlledSystem == null) {
            
            // Engaging is possible when this system is selected or carried without its embedded
            // screen connected, or when its medium or its screen is.
            if (selectedGameObject == gameObject && (embeddedScreenController == null || embeddedScreenController.connectedGameSystem == null)
                || (selectedGameObject == gameMediumObject && gameMediumObject != null)
                || (selectedGameObject == Screen && Screen != null)) {
                
                // When the press begins: a running system starts the long-press timer, and a
                // stopped one powers on if it has a screen.
                if (longPressControl.GetLongPress(Button.EngageSystem, LongPressMode.Begin, 1f)) {
                    if (retroarch.isRunning) longPressControl.GetLongPress(Button.EngageSystem, LongPressMode.StartTimer);
                    else if (Screen) SystemState.Power(true, SystemState.IsOn);
                }
                
                // Holding the button past one second powers the system off.
                if (longPressControl.GetLongPress(Button.EngageSystem, LongPressMode.Triggered, 1f)) {
                    SystemState.Power(false);
                }

                // Releasing early on a running system with a screen takes control. If the screen
                // itself is selected or carried and its TV is off, that short press only turns the
                // TV on.
                if (longPressControl.GetLongPress(Button.EngageSystem, LongPressMode.Canceled, 1f) && retroarch.isRunning && Screen) {
                    if (SelectableManager.SelectedObject == Screen || ObjectGrabber.carriedObject == Screen) {
                        if (!screenController.tvOn) screenController.TVToggle(true);
                        else ControlledSystem = this;
                    }
                    else ControlledSystem = this;
                }
            }
        }

        if (PlayerController.ToggleTVPressed && ControlledSystem == null) {
            if (selectable.Selected || ObjectGrabber.carriedObject == gameObject || (gameMediumObject != null && SelectableManager.SelectedObject == gameMediumObject))
                SystemState.ToggleOpen();
        }

        // Only the server writes this SyncVar. A stop also clears the random event through
        // RandomEvent(true).
        if (NetworkServer.active) {
            if (retroarchIsRunning != (retroarch && retroarch.isRunning)) {
                retroarchIsRunning = retroarch && retroarch.isRunning;
                if (!retroarchIsRunning) {
                    RandomEvent(true);
                }
            }
        }

        // When a system with a built-in screen has no screen at all, the first cabled non-system
        // AV socket is unplugged and the system falls back to its own screen.
        if (embeddedScreenController != null && embeddedScreenController.connectedGameSystem == null && Screen == null) {
            base.GetComponentsInChildren<CableSocket>().FirstOrDefault(socket => socket.socketType == CableSocket.SocketType.AV && !socket.isSystem && socket.plug.HasCable)?.plug.ManualDisconnect();
            Screen = gameObject;
        }
        
        // Each frame the server keeps the embedded TV's on state equal to the system's power
        // state.
        if (isServer && IsUsingEmbeddedScreen && embeddedScreenController.tvOn != SystemState.IsOn) {
            embeddedScreenController.TVToggle(SystemState.IsOn);
        }
    }

    /// <summary>
    /// Powering off always releases control, closes retroarch and reports a change. Powering on
    /// opens retroarch only when it has a game; otherwise it returns false. After a successful
    /// power-on, an external screen's TV can be switched on, but never the embedded one or on a
    /// client-only instance.
    /// </summary>
    public bool Power(bool on) {
        bool stateChanged = false;
        if (!on) {
            EmptyControlledSystem();
            retroarch.Close();
            stateChanged = true;
        }
        else if (retroarch.HasGame) {
            retroarch.Open();
            stateChanged = true;
        }

        if (on && stateChanged && screenController != null && screenController.tvOn != enabled && !IsUsingEmbeddedScreen && !isClientOnly)
            screenController.TVToggle(true);

        return stateChanged;
    }

    public void ResetSystem() {
        retroarch.SendReset();
    }

    /// <summary>
    /// Control is cleared only if this system holds it, so another system keeps control when it has
    /// it.
    /// </summary>
    public void EmptyControlledSystem() {
        if ( ControlledSystem == this ) {
            ControlledSystem = null;
        }
    }

    public void OnLostRetroarch() {
        // Power off to avoid loop when force closed
        if (isServer && SystemState.IsOn) SystemState.Power(false);
    }

    void DrawCable() {
        if (Screen != null && Screen != gameObject) {
            Debug.DrawLine(Screen.transform.position, transform.position, Color.magenta);
        }
    }

    /// <summary>
    /// Runs when Screen changes. If the screen differs from the last one wired, the old controller
    /// is reset to an off texture and control is dropped. A new screen's controller then gets
    /// retroarch and this system's sharing name. With no screen, the pan is reset and a delayed
    /// stop is scheduled.
    /// </summary>
    private void ConnectScreen() {
        if (_previousScreen != Screen) {
            if (_previousScreen) {
                screenController.connectedGameSystem = null;
                screenController.retroarch = null;
                screenController.SharingName = "MelreRa dummy";
                screenController.EnableOffTexture();
            }
            EmptyControlledSystem();
            _previousScreen = Screen;
        }
        if (Screen) { // Attach a new one
            screenController = Screen.GetComponent<ScreenController>();
            if (screenController && !string.IsNullOrEmpty(sharingName)) {
                screenController.SharingName = "MelreRa " + sharingName;
                screenController.retroarch = retroarch;
            }
            if (retroarch?.isRunning == true && !screenController.tvOn) screenController.TVToggle(true);
            screenController.connectedGameSystem = this;
        }
        else {
            if (screenController) screenController.retroarch = null;
            screenController = null;
            if (retroarch && retroarch.isRunning) retroarch.SendCommand("PAN 0 0 0 0");
            // Stopping the coroutine first restarts the ten-second countdown, so repeated
            // disconnects do not stack up several stops.
            StopCoroutine(nameof(DelayedStopSystem));
            StartCoroutine(nameof(DelayedStopSystem));
        }
    }

    private IEnumerator DelayedStopSystem() {
        yield return emptyScreenShutdownWait;
        // Re-checked after the wait, so a screen reconnected in the meantime keeps the system
        // running.
        if (Screen == null && retroarch && retroarch.isRunning) {
            SystemState.Power(false);
        }
    }

    /// <summary>
    /// Only an external screen is cabled, and only while the system's AV socket is free. The cable
    /// goes to the screen's first non-system AV socket.
    /// </summary>
    private void ManualConnectScreenCable() {
        if (Screen != null && Screen != gameObject &&
            avCableSocket != null && !avCableSocket.plug.HasCable) {
            avCableSocket.ManualConnect(Screen.GetComponentsInChildren<CableSocket>().FirstOrDefault(socket => socket.socketType == CableSocket.SocketType.AV && !socket.isSystem));
        }
    }

    /// <summary>
    /// Records or drops the cable link for one of this system's sockets. The key is the socket's
    /// index in cableSockets, and clients rely on that index matching. A disconnect, or an object
    /// without a NetworkIdentity, removes the entry. A socket outside the array, or one with
    /// nothing connected, changes nothing.
    /// </summary>
    public void SyncSocket(CableSocket socket, bool connected) {
        var connectedObject = socket.ConnectedObject;
        var socketId = Array.IndexOf(cableSockets, socket);
        if (socketId > -1 && connectedObject) {
            var networkId = connectedObject.GetComponent<NetworkIdentity>(out var networkIdentity) ? networkIdentity.netId : 0;
            if (networkId != 0 && connected) {
                socketConnections[socketId] = networkId;
            }
            else {
                socketConnections.Remove(socketId);
            }
        }
    }

    /// <summary>
    /// Only sets gamePath; it takes effect when Start runs on the server.
    /// </summary>
    public void SetStartingGame(string path) {
        gamePath = path;
    }

    /// <summary>
    /// Frees any slot already held, then takes the lowest free index. With no slot held and all 100
    /// taken, portIndex stays -1.
    /// </summary>
    public void GetAvailablePort() {
        if (portIndex >= 0) ReleasePort();
        for (int i = 0; i < portSlots.Length; i++) {
            if (portSlots[i] == false) {
                portSlots[i] = true;
                portIndex = i;
                break;
            }
        }
    }

    public void ReleasePort() {
        if (isServer && portIndex >= 0) {
            portSlots[portIndex] = false;
            portIndex = -1;
        }
    }

    /// <summary>
    /// Runs only on the server. It clears the event when there is no game or when reset is true.
    /// Otherwise a new event needs RandomEvents of at least 2 and a draw that passes
    /// RandomGameChance. Media other than video and PlayStation keep whatever value was set before.
    /// </summary>
    private void RandomEvent(bool reset = false) {
        if (!isServer) return;
        if (Game == null || reset) {
            randomEventUrl = null;
            return;
        }
        
        // Random event chance: with RandomGameChance 0.3, a draw of 0.5 exceeds it and returns
        // early, leaving the earlier value in place.
        if (Settings.RandomEvents < 2 || Settings.RandomGameChance < UnityEngine.Random.Range(0.0000001f, 1f)) return;
        if (Game.media.StartsWith("Video (")) {
            // Cumulative thresholds give the five clips weights of 20, 20, 20, 25 and 15 percent;
            // for example, a picker of 0.7 selects the fourth.
            var picker = UnityEngine.Random.Range(0f, 1f);
            if (picker <= 0.2f) {
                randomEventUrl = "https://download.example/ee/sp1.mp4";
            }
            else if (picker <= 0.4f) {
                randomEventUrl = "https://download.example/ee/sp2.mp4";
            }
            else if (picker <= 0.6f) {
                randomEventUrl = "https://download.example/ee/sp3.mp4";
            }
            else if (picker <= 0.85f) {
                randomEventUrl = "https://download.example/ee/r1.mp4";
            }
            else {
                randomEventUrl = "https://download.example/ee/r2.mp4";
            }
        }
        else if (Game.media == "PlayStation") {
            // The integer Range excludes its upper bound, so this yields 0 or 1 with equal odds.
            if (UnityEngine.Random.Range(0, 2) == 0) {
                randomEventUrl = "https://download.example/ee/p1.mp4";
            }
            else {
                randomEventUrl = "https://download.example/ee/p2.mp4";
            }
        }
    }

    /// <summary>
    /// Any change of focus releases a system that takes mouse or keyboard input, which also unlocks
    /// the cursor.
    /// </summary>
    void OnApplicationFocus(bool focus) {
        if (ControlledHasMouseInput || ControlledHasKeyboardInput) ControlledSystem = null;
    }

    /// <summary>
    /// Mirror keeps this dictionary in sync from the server to clients.
    /// </summary>
    private class SocketConnections : SyncDictionary<int, uint> { }
}
