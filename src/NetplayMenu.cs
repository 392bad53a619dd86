/*
 * Drives the multiplayer lobby menu: hosting, connecting, nickname and colour, the lobby player
 * list, a timestamped network log and voice-chat settings. Awake binds every UI control to a
 * handler that writes the value to Settings, VoiceManager, NetworkManager or the local
 * NetworkPlayer. Update then polls server and client state each frame to relabel buttons, enable
 * or disable controls and add lobby entries. Addresses are shown to the user as an eight-letter
 * code that IpToCode and CodeToIp convert to and from an IPv4 address. ConnectCoroutine resolves
 * the typed address off the main thread before any connection is tried.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Mirror;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class NetplayMenu : MonoBehaviour {
	/// <summary>
	/// Sixteen letters, one for each 4-bit value; a letter's index in this string is the nibble it
	/// encodes.
	/// </summary>
	private const string CODE_ELEMENTS = "AEIOUBCDFGLMPSTY";

	/// <summary>
	/// Cached by Instance; filled lazily the first time anything asks for it.
	/// </summary>
	private static NetplayMenu _instance;
	/// <summary>
	/// Looks the menu up in the scene on first use, so static members such as NetworkLog work
	/// without the menu registering itself.
	/// </summary>
	public static NetplayMenu Instance {
		get {
			if (_instance == null)
				_instance = FindObjectOfType<NetplayMenu>();
			return _instance;
		}
	}

	/// <summary>
	/// Set every frame by Update while any of the four text fields has focus, and cleared in
	/// OnDisable, so other code can read it.
	/// </summary>
	public static bool IsFocusingInputField = false;
	/// <summary>
	/// Holds the same string as the displayed host address once LoadExternalIP finishes.
	/// </summary>
	public static string roomAddress;

	/// <summary>
	/// Public IP when the lookup succeeded, otherwise a local IPv4 address, otherwise "[Error]".
	/// </summary>
	public static string ipAddress;
	/// <summary>
	/// True only when ipAddress came from the web lookup; decides whether the address is shown
	/// encoded.
	/// </summary>
	public static bool isExternal;

	/// <summary>
	/// One log file per calendar day, since the date is part of the name built in Awake.
	/// </summary>
	private static string logFilePath;

	/// <summary>
	/// Every KeyCode value, cached once so ProcessInputField can scan them without calling
	/// Enum.GetValues each key press.
	/// </summary>
	private static KeyCode[] keyCodes;

	/// <summary>
	/// Caches the Text child of each button passed to SetText, so GetComponentInChildren runs once
	/// per button.
	/// </summary>
	private static Dictionary<Button, Text> buttonTextList = new Dictionary<Button, Text>();

	[SerializeField]
	InputField nickname;
	[SerializeField]
	Dropdown showPlayerNames;
	[SerializeField]
	Slider color;
	[SerializeField]
	Button resetColor;
	[SerializeField]
	Image colorHandle;

	[SerializeField]
	Button host;
	[SerializeField]
	Text hostAddressLabel;
	[SerializeField]
	Text hostAddress;
	[SerializeField]
	Button copyHostAddress;
	[SerializeField]
	InputField hostPassword;

	[SerializeField]
	Button connect;
	[SerializeField]
	InputField connectAddress;
	[SerializeField]
	Button pasteConnectAddress;
	[SerializeField]
	InputField connectPassword;

	[SerializeField]
	Text status;
	[SerializeField]
	Text playerCount;

	[SerializeField]
	LobbyPlayer lobbyPlayerTemplate;
	[SerializeField]
	Transform playersContainer;

	[SerializeField]
	Transform logPanel;
	[SerializeField]
	ScrollRect logScrollRect;
	[SerializeField]
	Text logText;

	[SerializeField]
	Transform quickVoiceSettings;
	[SerializeField]
	Transform voiceSettingsPanel;
	[SerializeField]
	Toggle quickEnableVoice;
	[SerializeField]
	Toggle quickMute;
	[SerializeField]
	Toggle enableVoice;
	[SerializeField]
	Toggle mute;

	[SerializeField]
	Dropdown inputDevice;
	[SerializeField]
	Dropdown voiceSensibility;
	[SerializeField]
	Slider micVolume;
	[SerializeField]
	Text micVolumeText;
	[SerializeField]
	Slider voiceVolume;
	[SerializeField]
	Text voiceVolumeText;
	[SerializeField]
	Slider micAmplitude;
	[SerializeField]
	Slider ducking;
	[SerializeField]
	Text duckingText;
	[SerializeField]
	Slider falloff;
	[SerializeField]
	Text falloffText;

	/// <summary>
	/// Label Text of the host button, fetched once in Awake.
	/// </summary>
	Text hostText;
	Text connectText;

	/// <summary>
	/// The order matters in places: ducking and falloff values are set after their listeners are
	/// added, so their handlers run once and round and store the loaded values; the sensitivity
	/// dropdown is set before its listener, so its handler is called by hand instead.
	/// </summary>
	void Awake () {
		logFilePath = Path.GetFullPath("Retroarch/temp_cache/" + DateTime.Now.ToString("yyyy-MM-dd") + "_netplay.log");
		keyCodes = (KeyCode[])Enum.GetValues(typeof(KeyCode));

		nickname.text = Settings.PlayerName;
		nickname.onEndEdit.AddListener(OnNicknameChanged);

		showPlayerNames.value = Settings.ShowPlayerNames;
		showPlayerNames.onValueChanged.AddListener(OnShowPlayerNamesChanged);

		color.onValueChanged.AddListener(OnColorChanged);
		OnColorChanged(Settings.PlayerHue);
		resetColor.onClick.AddListener(OnClickResetColor);

		host.onClick.AddListener(OnClickHost);
		hostPassword.onEndEdit.AddListener(OnHostPasswordChanged);
		copyHostAddress.onClick.AddListener(OnCopyHostAddress);

		connect.onClick.AddListener(OnClickConnect);
		connectAddress.text = Settings.LastAddress;
		pasteConnectAddress.onClick.AddListener(OnClickPasteConnectAddress);

		hostText = host.GetComponentInChildren<Text>();
		connectText = connect.GetComponentInChildren<Text>();

		logText.text = string.Empty;

		quickEnableVoice.onValueChanged.AddListener((a) => OnEnableVoiceChanged(quickEnableVoice));
		quickMute.onValueChanged.AddListener((a) => OnMutedChanged(quickMute));

		enableVoice.onValueChanged.AddListener((a) => OnEnableVoiceChanged(enableVoice));
		mute.onValueChanged.AddListener((a) => OnMutedChanged(mute));

		inputDevice.onValueChanged.AddListener((a) => OnInputDeviceChanged());

		RefreshMicrophoneDevices();

		voiceSensibility.value = Settings.VoiceSensitivity;
		voiceSensibility.onValueChanged.AddListener((a) => OnVoiceSensibilityChanged());
		OnVoiceSensibilityChanged();

		micVolume.onValueChanged.AddListener((a) => OnMicVolumeChanged());
		voiceVolume.onValueChanged.AddListener((a) => OnVoiceVolumeChanged());
		voiceVolume.gameObject.AddComponent<DragEventHandler>().onDragEnded.AddListener(() => OnDelayedVoiceVolumeChanged());
		ducking.onValueChanged.AddListener((a) => OnDuckingChanged());
		falloff.onValueChanged.AddListener((a) => OnFalloffChanged());
		ducking.value = Settings.Ducking;
		falloff.value = Settings.VoiceFalloff;

		CoroutineManager.Start(LoadExternalIP());
	}

	/// <summary>
	/// Layout is forced first so the scroll position of 0, the bottom, is applied to the up-to-date
	/// content height.
	/// </summary>
	private void OnEnable () {
		Canvas.ForceUpdateCanvases();
		Instance.logScrollRect.verticalNormalizedPosition = 0f;
		RefreshMicrophoneDevices();
	}

	/// <summary>
	/// SetText writes only on change, so calling it every frame leaves unchanged labels alone.
	/// </summary>
	void Update () {
		if (NetworkServer.active) {
			SetText(hostText, NetworkManager.Listening ? "Stop Hosting" : "Host");
			SetText(connect, "Connect");
			SetText(status, NetworkManager.Listening ? "Hosting" : "Offline");
		} else if (NetworkClient.active && !NetworkClient.isLocalClient) {
			SetText(hostText, "Host");
			SetText(connect, NetworkClient.isConnected ? "Disconnect" : "Cancel Connection Attempt");
			SetText(status, NetworkClient.isConnected ? "Connected to " + NetworkPlayer.HostPlayer?.ServerName : "Connecting to " + (string.IsNullOrEmpty(connectAddress.text) ? "localhost" : connectAddress.text));
		} else {
			SetText(hostText, "Host");
			SetText(connect, "Connect");
			SetText(status, "Offline");
		}

		// Host settings stay usable unless this instance is a client of a remote server.
		bool settingsEnabled = NetworkServer.active || !NetworkClient.active || NetworkClient.isLocalClient;
		if (host.interactable != settingsEnabled) {
			host.interactable = settingsEnabled;
			hostAddressLabel.color = hostAddressLabel.color.ChangeAlpha(settingsEnabled ? 1f : 0.35f);
			hostAddress.color = hostAddress.color.ChangeAlpha(settingsEnabled ? 1f : 0.35f);
			SettingsMenu.SetInteractable(copyHostAddress, settingsEnabled);
			SettingsMenu.SetInteractable(hostPassword, settingsEnabled);
		}

		// The connect button is disabled while this instance is listening as a host.
		if (connect.interactable == NetworkManager.Listening) {
			connect.interactable = !NetworkManager.Listening;
		}

		// Copy/paste is usable only while not hosting and while a client connection exists.
		if (pasteConnectAddress.interactable != (!NetworkManager.Listening && NetworkClient.isConnected)) {
			pasteConnectAddress.interactable = !NetworkManager.Listening && NetworkClient.isConnected;
		}

		// The address and password fields can be edited only when not hosting and the client is
		// local, i.e. not joined to someone else.
		bool connectionSettingsEnabled = !NetworkManager.Listening && NetworkClient.isLocalClient;
		if (connectAddress.interactable != connectionSettingsEnabled) {
			SettingsMenu.SetInteractable(connectAddress, connectionSettingsEnabled);
			SettingsMenu.SetInteractable(connectPassword, connectionSettingsEnabled);
		}

		// Doubles as Paste when not joined to a remote host and as Copy of the current host's
		// address when joined.
		SetText(pasteConnectAddress, NetworkClient.isLocalClient || !NetworkClient.isConnected ? "Paste" : "Copy");

		// The count shows while hosting, or while joined to a remote host that has at least one
		// player; otherwise the label is emptied, which in turn hides the player list below.
		if (NetworkManager.Listening || (NetworkClient.isConnected && !NetworkClient.isLocalClient && NetworkPlayer.PlayersCount > 0)) {
			SetText(playerCount, string.Format("{0} player{1}", NetworkPlayer.PlayersCount, (NetworkPlayer.PlayersCount > 1 ? "s" : "")));
		} else {
			SetText(playerCount, string.Empty);
		}

		// The container's active state is compared to the empty label so SetActive is only called
		// when it must change.
		if (playersContainer.gameObject.activeSelf == string.IsNullOrEmpty(playerCount.text)) {
			playersContainer.gameObject.SetActive(!string.IsNullOrEmpty(playerCount.text));
		}

		// Entries are only added here, never removed; headless players get none, and a player
		// already linked to a child is skipped.
		if (playersContainer.childCount < NetworkPlayer.PlayersCount) {
			foreach (var netplayer in NetworkPlayer.Players.Values) {
				if (netplayer.IsHeadless) continue;

				bool alreadyExists = false;
				foreach (Transform child in playersContainer) {
					if (child.gameObject.GetComponent<LobbyPlayer>().networkPlayer == netplayer) {
						alreadyExists = true;
						break;
					}
				}

				if (alreadyExists) continue;

				LobbyPlayer lobbyPlayer = Instantiate(lobbyPlayerTemplate.gameObject, playersContainer).GetComponent<LobbyPlayer>();
				lobbyPlayer.networkPlayer = netplayer;
				lobbyPlayer.gameObject.SetActive(true);
			}
		}

		// The captured key is replayed into whichever field has focus; see ProcessInputField.
		IsFocusingInputField = nickname.isFocused || hostPassword.isFocused || connectAddress.isFocused || connectPassword.isFocused;
		if (IsFocusingInputField && Input.anyKeyDown) {
			ProcessInputField();
		}

		// The full voice panel mirrors VoiceManager state into its controls each frame; otherwise
		// only the quick toggles are synced and the level meter is reset to 0.
		if (voiceSettingsPanel.gameObject.activeInHierarchy) {
			enableVoice.isOn = VoiceManager.IsVoiceEnabled;
			mute.isOn = VoiceManager.IsMuted;
			micVolume.value = VoiceManager.MicVolume;
			voiceVolume.value = VoiceManager.VoiceVolume;

			// Raw amplitude is mapped through sqrt(amplitude * 4), clamped to 1, and readings
			// under 0.2 are cut to 0; e.g. 0.01 gives 0.2 and is kept, 0.005 gives about 0.14 and
			// is dropped.
			float amplitude = NetworkPlayer.Instance ? NetworkPlayer.Instance.voiceAmplitude : 0f;
			if (amplitude > 0f) {
				amplitude = Mathf.Clamp01(Mathf.Sqrt(amplitude * 4f));
				if (amplitude < 0.2f) amplitude = 0f;
			}

			// The meter jumps up at once to a louder reading but falls at no more than 1 unit per
			// second.
			if (micAmplitude.value < amplitude) {
				micAmplitude.value = amplitude;
			} else if (micAmplitude.value > 0f) {
				micAmplitude.value = Mathf.MoveTowards(micAmplitude.value, amplitude, Time.deltaTime);
			}
		} else {
			quickEnableVoice.isOn = VoiceManager.IsVoiceEnabled;
			quickMute.isOn = VoiceManager.IsMuted;

			if (micAmplitude.value > 0f) {
				micAmplitude.value = 0f;
			}
		}
	}

	void OnDisable () {
		IsFocusingInputField = false;
	}

	/// <summary>
	/// Saves the name and, when a local player exists, sends it to the server.
	/// </summary>
	void OnNicknameChanged (string text) {
		Settings.PlayerName = text;
		NetworkPlayer.Instance?.CmdSetPlayerName(text);
	}

	void OnShowPlayerNamesChanged (int showPlayerNames) {
		Settings.ShowPlayerNames = showPlayerNames;
	}

	/// <summary>
	/// A negative hue means no colour: the slider is left where it was and the handle hidden, but
	/// the negative value is still stored and sent.
	/// </summary>
	void OnColorChanged (float hue) {
		if (hue >= 0f) {
			color.value = hue;
		}

		colorHandle.enabled = hue >= 0f;
		colorHandle.color = Color.HSVToRGB(hue, 0.75f, 0.75f);

		Settings.PlayerHue = hue;
		PlayerVRSetup.PlayerHue = hue;

		if (NetworkPlayer.Instance) { NetworkPlayer.Instance.CmdSetPlayerHue(hue, NetworkServer.active); }
	}

	void OnClickResetColor () {
		OnColorChanged(-1f);
	}

	/// <summary>
	/// The password is lowercased here and in every other place it is set, so the typed case never
	/// matters.
	/// </summary>
	void OnClickHost () {
		NetworkManager.Password = hostPassword.text.ToLower();

		if (NetworkManager.Listening) {
			NetworkManager.StopListen();
		} else {
			NetworkManager.StartListen();
		}
	}

	void OnCopyHostAddress () {
		GUIUtility.systemCopyBuffer = hostAddress.text;
		NetworkLog("Address copied to your clipboard: " + hostAddress.text);
	}

	void OnHostPasswordChanged (string text) {
		NetworkManager.Password = text.ToLower();
	}

	/// <summary>
	/// Does nothing while hosting; otherwise it cancels or leaves a remote connection, or starts a
	/// new attempt.
	/// </summary>
	void OnClickConnect () {
		if (!NetworkManager.Listening) {
			if (NetworkClient.active && !NetworkClient.isLocalClient) {
				if (NetworkClient.isConnected) {
					NetworkPlayer.NetworkLog("You left the server.", NetworkPlayer.LogMode.Local, -1000, null);
				} else {
					NetworkPlayer.NetworkLog("Connection Attempt Cancelled.", NetworkPlayer.LogMode.Local, -1000, null);
				}

				NetworkManager.Instance.StopClient();
			} else {
				// Stopping by name first leaves at most one ConnectCoroutine running on this
				// behaviour.
				StopCoroutine("ConnectCoroutine");
				StartCoroutine("ConnectCoroutine");
			}
		}
	}

	/// <summary>
	/// Input "host:port" has spaces removed and the host part passed through CodeToIp, so an
	/// eight-letter code and a plain address are both accepted.
	/// </summary>
	IEnumerator ConnectCoroutine () {
		string[] address = connectAddress.text.Replace(" ", "").Trim().Split(':');
		string IP = CodeToIp(address[0]);
		// Without exactly one colon the port is 4700; otherwise the text is parsed with 4700 as
		// default and 1025 and 65534 as bounds.
		ushort port = (ushort)(address.Length != 2 ? 4700 : Settings.ParseInt(address[1], 4700, 1025, 65534));

		// Both flags are written by the worker thread; the coroutine waits, one frame at a time,
		// until the done flag is set, so the lookup never blocks the main thread.
		bool dnsIsValid = true;
		bool dnsValidationIsDone = false;
		new System.Threading.Thread(() => {
			try {
				Dns.GetHostAddresses(IP);
				dnsValidationIsDone = true;
			} catch (Exception) {
				dnsIsValid = false;
				dnsValidationIsDone = true;
			}
		}).Start();
		while (!dnsValidationIsDone) yield return null;

		if (!dnsIsValid) {
			NetworkLog("Could not resolve address.");
			yield break;
		}

		if (!Application.isEditor) {
			Settings.LastAddress = connectAddress.text.Trim();
		}
		
		NetworkManager.Password = connectPassword.text.ToLower();
		// An empty host part falls back to localhost for the connection.
		NetworkManager.Instance.networkAddress = !string.IsNullOrEmpty(IP) ? IP : "localhost";
		Mirror.LiteNetLib4Mirror.LiteNetLib4MirrorTransport.Singleton.port = port;

		NetworkManager.Instance.TryConnection();
	}

	/// <summary>
	/// When joined to a remote host this copies the current address instead of pasting.
	/// </summary>
	void OnClickPasteConnectAddress () {
		if (NetworkClient.isLocalClient) {
			connectAddress.text = GUIUtility.systemCopyBuffer.Trim();
		} else {
			GUIUtility.systemCopyBuffer = connectAddress.text;
			NetworkLog("Current host's address copied to your clipboard: " + (string.IsNullOrEmpty(connectAddress.text) ? "localhost" : connectAddress.text));
		}
	}

	/// <summary>
	/// Returns silently when no menu exists in the scene, before any sound, UI, file or console
	/// output.
	/// </summary>
	public static void NetworkLog (string text) {
		if (!Instance) return;

		// door open and close sounds for joining & leaving
		if (text.Contains(" has joined ") || text.Contains(" have joined ")) {
			DoorAudio.Play(true);
		} else if (text.Contains("has stopped hosting.") || text.Contains(" left.") || text.Contains("You left ")) {
			DoorAudio.Play(false);
		}

		// The same timestamp prefixes the on-screen entry, the file line and the console line.
		string hour = DateTime.Now.ToString("[HH:mm:ss]  ");

		Instance.logText.text += (!string.IsNullOrEmpty(Instance.logText.text) ? "<size=4>\n\n</size>" : "") + "<color=#22BB22>" + hour + "</color>" + text;
		Canvas.ForceUpdateCanvases();
		Instance.logScrollRect.verticalNormalizedPosition = 0f;
		// Newlines are flattened so each entry stays one line in the file; a write failure is only
		// reported to the Unity log.
		try {
			File.AppendAllText(logFilePath, hour + text.Replace("\n", " ") + "\r\n");
		} catch (Exception) {
			Debug.Log("Could not write netplay_log.txt");
		}

		if (GameManager.isHeadless) {
			HeadlessManager.Log(hour + text, ConsoleColor.White, true);
		}
	}

	/// <summary>
	/// Tries the ipify service up to 20 times, accepting only a reply that is a dotted IPv4
	/// address.
	/// </summary>
	IEnumerator LoadExternalIP () {
		ipAddress = string.Empty;
		isExternal = false;

		// A network error or invalid reply leaves ipAddress empty, so the loop tries again.
		for (int t = 0; t < 20; t++) {
			using (UnityWebRequest www = UnityWebRequest.Get("https://api.ipify.org/")) {
				www.SendWebRequest();
				while (!www.isDone) yield return null; // Can't use yield inside while condition :(
				if (!www.isNetworkError && ValidateIP(www.downloadHandler.text)) {
					ipAddress = www.downloadHandler.text;
				}
			}

			if (!string.IsNullOrEmpty(ipAddress)) {
				isExternal = true;
				break;
			}
		}

		// Fallback: the first IPv4 address of this machine, followed by a log line that depends on
		// whether it is loopback.
		if (string.IsNullOrEmpty(ipAddress)) {
			foreach (IPAddress ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList) {
				if (ip.AddressFamily == AddressFamily.InterNetwork) {
					ipAddress = ip.ToString();
					break;
				}
			}

			if (!string.IsNullOrEmpty(ipAddress)) {
				if (ipAddress != "127.0.0.1" && ipAddress.ToLower() != "localhost") {
					NetworkLog("Could not detect external IP address. Check your internet connection. Displaying local network IP.");
				} else {
					NetworkLog("Could not detect external or local network IP address. Check your network connection.");
				}
			}
		}

		if (string.IsNullOrEmpty(ipAddress)) {
			ipAddress = "[Error]";
			NetworkLog("Could not detect external or local network IP address. Check your network connection.");
		}

		hostAddress.text = (isExternal ? IpToCode(ipAddress) : ipAddress) + (Settings.ServerPort == 4700 || ipAddress == "[Error]" ? "" : ":" + Settings.ServerPort);
		roomAddress = hostAddress.text;
	}

	/// <summary>
	/// Accepts exactly four dot-separated numbers from 0 to 255, with no whitespace.
	/// </summary>
	public static bool ValidateIP (string ip) {
		return Regex.IsMatch(ip, @"^((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$");
	}

	/// <summary>
	/// Returns the input unchanged when it is not a valid IPv4 address.
	/// </summary>
	public static string IpToCode (string ip) {
		if (!ValidateIP(ip)) return ip;

        if (!IPAddress.TryParse(ip, out _)) return ip;

		long value = (uint)IPAddress.NetworkToHostOrder((int)IPAddress.Parse(ip).Address);

		// Nibbles are taken lowest first: 0x01020304 yields 4,0,3,0,2,0,1,0, which map through
		// CODE_ELEMENTS to "UAOAIAEA".
		byte[] byteDigits = new byte[8];
		for (int i = 0; i < byteDigits.Length; i++) {
			byteDigits[i] = (byte)((value >> (i * 4)) % 16);
		}

		char[] outputArray = new char[8];
		for (int i = 0; i < byteDigits.Length; i++) {
			outputArray[i] = CODE_ELEMENTS[byteDigits[i]];
		}

		return new string(outputArray);
	}

	/// <summary>
	/// Anything not eight characters long, or containing no code letter at all, is returned as
	/// typed so ordinary host names pass through.
	/// </summary>
	public static string CodeToIp (string code) {
		if (code.Length != 8 || code.ToUpper().IndexOfAny(CODE_ELEMENTS.ToCharArray()) == -1) return code;

		ulong value = 0;

		char[] codeArray = code.ToUpper().ToCharArray();
		for (int i = 0; i < codeArray.Length; i++) {
			// Rebuilds the number lowest nibble first, the reverse of IpToCode; "UAOAIAEA" gives
			// 16909060.
			value |= ((ulong)CODE_ELEMENTS.IndexOf(codeArray[i])) << (i * 4);
		}

		// IPAddress.TryParse reads a single decimal number as a 32-bit IPv4 value, so 16909060
		// becomes 1.2.3.4.
		return IPAddress.TryParse(value.ToString(), out IPAddress newIP) ? newIP.ToString() : code;
	}

	/// <summary>
	/// Writes only when the text differs, so per-frame calls leave an unchanged label untouched.
	/// </summary>
	void SetText (Text text, string value) {
		if (text.text != value)
			text.text = value;
	}

	/// <summary>
	/// Same as the Text overload, using the cached label of the button.
	/// </summary>
	void SetText (Button button, string value) {
		if (!buttonTextList.ContainsKey(button))
			buttonTextList.Add(button, button.GetComponentInChildren<Text>());

		Text text = buttonTextList[button];
		if (text.text != value)
			text.text = value;
	}

	/// <summary>
	/// Called only while one of the four fields has focus, so one of them is always picked below.
	/// Scans the first 300 cached key codes and handles only the first one pressed this frame.
	/// </summary>
	void ProcessInputField () {
		// Enum.GetValues returns KeyCode values sorted by value, so these are the 300 lowest
		// codes.
		for (int i = 0; i < 300; ++i) {
			KeyCode keyCode = keyCodes[i];

			if (Input.GetKeyDown(keyCode)) {
				InputField inputField = null;
				if (nickname.isFocused) {
					inputField = nickname;
				} else if (hostPassword.isFocused) {
					inputField = hostPassword;
				} else if (connectAddress.isFocused) {
					inputField = connectAddress;
				} else if (connectPassword.isFocused) {
					inputField = connectPassword;
				}

				Event e = Event.KeyboardEvent("");
				e.shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
				e.control = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);

				int charCode = (int)keyCode;

				// Only these keys get a character; the key code doubles as a character code, so A
				// (97) is 'a'.
				if (keyCode == KeyCode.Space || keyCode == KeyCode.Minus || keyCode == KeyCode.KeypadMinus || keyCode == KeyCode.Period || keyCode == KeyCode.KeypadPeriod || keyCode == KeyCode.Semicolon || (keyCode >= KeyCode.Alpha0 && keyCode <= KeyCode.Alpha9) || (keyCode >= KeyCode.Keypad0 && keyCode <= KeyCode.Keypad9) || (keyCode >= KeyCode.A && keyCode <= KeyCode.Z)) {
					// Shift or Caps Lock lowers letters by 32 to uppercase: 97 becomes 65, 'A'.
					// Shift with Minus gives 95, '_', and Semicolon always gives 58, ':'.
					if (keyCode >= KeyCode.A && keyCode <= KeyCode.Z && (e.shift || WindowManager.IsCapsLockOn())) {
						charCode -= 32;
					} else if (keyCode == KeyCode.Minus && e.shift) {
						charCode = 95;
					} else if (keyCode == KeyCode.Semicolon) {
						charCode = 58;
					}

					// Keypad keys are remapped to their characters: KeypadMinus to 45 '-',
					// KeypadPeriod to 46 '.', and Keypad0 (256) minus 208 to 48 '0'.
					if (keyCode == KeyCode.KeypadMinus) {
						charCode = 45;
					}
					if (keyCode == KeyCode.KeypadPeriod) {
						charCode = 46;
					} else if (keyCode >= KeyCode.Keypad0 && keyCode <= KeyCode.Keypad9) {
						charCode -= 208;
					}

					e.character = (char)charCode;
				}

				// Enter, Return, Escape and Tab drop focus instead of being typed.
				if (keyCode == KeyCode.KeypadEnter || keyCode == KeyCode.Return || keyCode == KeyCode.Escape || keyCode == KeyCode.Tab) {
					EventSystem.current.SetSelectedGameObject(null);
					return;
				}

				e.keyCode = keyCode;
				inputField.ProcessEvent(e);
				inputField.ForceLabelUpdate();
				return;
			}
		}
	}

	/// <summary>
	/// Swaps the full voice panel with the quick toggles and log, then reruns OnEnable to rescroll
	/// the log and refresh the device list.
	/// </summary>
	public void ToggleVoiceChatSettings () {
		bool showVoiceSettings = !voiceSettingsPanel.gameObject.activeSelf;
		voiceSettingsPanel.gameObject.SetActive(showVoiceSettings);
		quickVoiceSettings.gameObject.SetActive(!showVoiceSettings);
		logPanel.gameObject.SetActive(!showVoiceSettings);
		OnEnable();
	}

	/// <summary>
	/// Turning voice on with volume below 0.1 raises it to 0.3, the counterpart of
	/// OnDelayedVoiceVolumeChanged.
	/// </summary>
	public void OnEnableVoiceChanged (Toggle toggle) {
		if (VoiceManager.IsVoiceEnabled != toggle.isOn) {
			VoiceManager.IsVoiceEnabled = toggle.isOn;
		}
		if (VoiceManager.IsVoiceEnabled && VoiceManager.VoiceVolume < 0.1f) {
			VoiceManager.VoiceVolume = 0.3f;
		}
	}

	/// <summary>
	/// Writes only when the toggle disagrees with VoiceManager, so the per-frame sync in Update
	/// does not call SetMuted again.
	/// </summary>
	public void OnMutedChanged (Toggle toggle) {
		if (VoiceManager.IsMuted != toggle.isOn) {
			VoiceManager.SetMuted(toggle.isOn);
		}
	}

	/// <summary>
	/// The "(System Default)" entry is stored and applied as null.
	/// </summary>
	void OnInputDeviceChanged () {
		string name = inputDevice.options[inputDevice.value].text;
		if (name == "(System Default)") name = null;

		if (Settings.MicDevice != name) {
			Settings.MicDevice = name;
		}
		// The microphone is switched after a 0.5 second delay, and only if it differs.
		CoroutineManager.Instance.Invoke(() => {
			if (Dissonance.DissonanceComms.Instance.MicrophoneName != name) {
				Dissonance.DissonanceComms.Instance.MicrophoneName = name;
			}
		}, 0.5f);
	}

	/// <summary>
	/// Placeholder device names, compared in lowercase, that are left out of the dropdown.
	/// </summary>
	static List<string> nullMicNames = new List<string>() {
		"null", "(null)",
		"default", "(default)", "none default", "none (default)", "(use system default)",
		"none", "(none)"
	};

	/// <summary>
	/// Entry 0 is always "(System Default)"; the saved device is selected if still listed,
	/// otherwise the selection stays 0.
	/// </summary>
	void RefreshMicrophoneDevices () {
		int value = 0;
		inputDevice.options.Clear();
		inputDevice.options.Add(new Dropdown.OptionData("(System Default)"));
		for (int i = 0; i < Microphone.devices.Length; ++i) {
			if (!nullMicNames.Contains(Microphone.devices[i].ToLowerInvariant())) {
				inputDevice.options.Add(new Dropdown.OptionData(Microphone.devices[i]));
				if (Microphone.devices[i] == Settings.MicDevice)
					value = inputDevice.options.Count - 1;
			}
		}
		inputDevice.value = value;
	}

	/// <summary>
	/// The dropdown index is cast directly to the sensitivity enum, so option order must match the
	/// enum order.
	/// </summary>
	void OnVoiceSensibilityChanged () {
		Dissonance.Config.VoiceSettings.Instance.VadSensitivity = (Dissonance.Audio.Capture.VadSensitivityLevels)voiceSensibility.value;
		if (Settings.VoiceSensitivity != voiceSensibility.value) {
			Settings.VoiceSensitivity = voiceSensibility.value;
		}
	}

	/// <summary>
	/// Snaps to 5% steps: 0.437 rounds to 0.45 and shows "45%".
	/// </summary>
	void OnMicVolumeChanged () {
		float roundedValue = Mathf.Round(micVolume.value / 0.05f) * 0.05f;
		micVolume.value = roundedValue;
		VoiceManager.MicVolume = roundedValue;
		micVolumeText.text = (roundedValue * 100f).ToString("f0") + "%";
	}

	void OnVoiceVolumeChanged () {
		float roundedValue = Mathf.Round(voiceVolume.value / 0.05f) * 0.05f;
		voiceVolume.value = roundedValue;
		VoiceManager.VoiceVolume = roundedValue;
		voiceVolumeText.text = (roundedValue * 100f).ToString("f0") + "%";
	}

	/// <summary>
	/// Runs when a drag on the voice volume slider ends: a value under 0.1 turns voice off and sets
	/// volume to 0.
	/// </summary>
	void OnDelayedVoiceVolumeChanged () {
		if (voiceVolume.value < 0.1f && VoiceManager.IsVoiceEnabled) {
			VoiceManager.VoiceVolume = 0f;
			VoiceManager.IsVoiceEnabled = false;
		}
	}

	/// <summary>
	/// Snaps to 5% steps and saves only when the rounded value changed.
	/// </summary>
	void OnDuckingChanged () {
		float roundedValue = Mathf.Round(ducking.value / 0.05f) * 0.05f;
		ducking.value = roundedValue;
		duckingText.text = (roundedValue * 100f).ToString("f0") + "%";
		if (Settings.Ducking != roundedValue) {
			Settings.Ducking = roundedValue;
		}
	}

	/// <summary>
	/// Snaps to 0.1 steps: 2.46 becomes 2.5 and shows "2.5m".
	/// </summary>
	void OnFalloffChanged () {
		float roundedValue = Mathf.Round(falloff.value / 0.1f) * 0.1f;
		falloff.value = roundedValue;
		falloffText.text = roundedValue.ToString("f1") + "m";
		if (Settings.VoiceFalloff != roundedValue) {
			Settings.VoiceFalloff = roundedValue;
		}
	}
}
