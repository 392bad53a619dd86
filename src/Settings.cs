/*
 * Stores user and server settings as key = "value" lines in a settings.ini file under "Saved
 * Data". Some properties reread and parse the file on every get. Others return a static field that
 * WriteDefaults loads once, from StaticInit after the first scene loads, and their setters write
 * the value straight back. VRSetting appends "_vr" to many keys while VR is enabled, so VR and
 * flat play keep separate values. The Parse helpers fall back to a default when a value is
 * missing, malformed or out of range, so callers never see an unparsed or out-of-range stored
 * value.
 */
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Threading;
using UnityEngine;
using UnityEngine.Rendering;
using MelreRa.InputManager;
using Dissonance.Audio.Playback;
using Mirror;

public class Settings : MonoBehaviour
{
	/// <summary>
	/// Bit flags: a stored "debug" value of 3 means Stats and Retroarch together.
	/// </summary>
	[System.Flags]
	public enum DebugMode
	{
		None = 0,
		Stats = 1,
		Retroarch = 2
	}

	// client/editor/runtime
	private static int _season = 0;
	public static bool UseSystemClock
	{
		get
		{
			// Read from the file on every access; a missing value, or anything other than true or
			// false, yields false.
			return ParseBool(ReadKey("use_system_clock"));
		}
		set
		{
			WriteKey("use_system_clock", value.ToString().ToLower());
		}
	}
	public static float Time
	{
		get
		{
			// Unset or negative values give -1; there is no upper bound.
			return ParseFloat(ReadKey("time"), -1f, 0f);
		}
		set
		{
			// Float ToString writes a dot decimal here because StaticInit sets the thread culture
			// to invariant.
			WriteKey("time", value.ToString());
		}
	}
	public static int Season
	{
		get
		{
			// Loaded once in WriteDefaults, clamped to 0..5 with default 0; the setter stores any
			// value unchecked.
			return _season;
		}
		set
		{
			_season = value;
			WriteKey("season", value.ToString());
		}
	}
	public static int StartSpawn
	{
		get
		{
			// Out-of-range input falls back to the default: a stored "7" reads as 3.
			return ParseInt(ReadKey("start_spawn"), 3, 0, 3);
		}
		set
		{
			WriteKey("start_spawn", value.ToString());
		}
	}
	public static bool StartSpawnObjects
	{
		get
		{
			return ParseBool(ReadKey("start_spawn_objects"), true);
		}
		set
		{
			WriteKey("start_spawn_objects", value.ToString().ToLower());
		}
	}
	private static int _randomEvents = -1;
	public static int RandomEvents
	{
		get
		{
			// Loaded with the full int range, so any parsable integer is kept; -1 only when
			// missing or unparsable.
			return _randomEvents;
		}
		set
		{
			_randomEvents = value;
			WriteKey("random_events", value.ToString());
		}
	}
	private static float _retroarchVolume = 1f;
	public static float RetroarchVolume
	{
		get
		{
			return _retroarchVolume;
		}
		set
		{
			_retroarchVolume = value;
			// The key gets a "_vr" suffix in VR; the cached field was loaded under whichever VR
			// state held at startup.
			WriteKey(VRSetting("retroarch_volume"), value.ToString());
		}
	}
	private static float _retroarchDirectionalAudio = 1f;
	public static float RetroarchDirectionalAudio
	{
		get
		{
			return _retroarchDirectionalAudio;
		}
		set
		{
			_retroarchDirectionalAudio = value;
			WriteKey(VRSetting("retroarch_directional_audio"), value.ToString());
		}
	}
	private static bool _disableRiftHeadphones;
	public static bool DisableRiftHeadphones
	{
		get
		{
			return _disableRiftHeadphones;
		}
		set
		{
			_disableRiftHeadphones = value;
			WriteKey("disable_rift_headphones", value.ToString().ToLower());
		}
	}
	private static float _menuDistance;
	public static float MenuDistance
	{
		get
		{
			return _menuDistance;
		}
		set
		{
			_menuDistance = value;
			WriteKey("menu_distance_vr", value.ToString());
		}
	}
	private static bool _showClock = true;
	public static bool ShowClock
	{
		get
		{
			return _showClock;
		}
		set
		{
			_showClock = value;
			WriteKey("show_clock", value.ToString().ToLower());
		}
	}
	public static bool LightUnderDoor
	{
		get
		{
			return ParseBool(ReadKey("light_under_door"), true);
		}
		set
		{
			WriteKey("light_under_door", value.ToString().ToLower());
		}
	}
	public static bool HideBaseboard
	{
		get
		{
			return ParseBool(ReadKey("hide_baseboard"));
		}
		set
		{
			WriteKey("hide_baseboard", value.ToString().ToLower());
		}
	}
	private static bool _hideHUD;
	public static bool HideHUD
	{
		get
		{
			return _hideHUD;
		}
		set
		{
			// Kept in memory only and never written; setting it refreshes the selection highlight
			// buffer.
			_hideHUD = value;
			SelectableManager.UpdateHighlightCommandBuffer();
		}
	}
	public static bool SMAA
	{
		get
		{
			// Defaults to on for flat play and off in VR.
			return ParseBool(ReadKey(VRSetting("smaa")), !PlayerVRSetup.VREnabled);
		}
		set
		{
			WriteKey(VRSetting("smaa"), value.ToString().ToLower());
		}
	}
	public static float SSAA
	{
		get
		{
			return ParseFloat(ReadKey(VRSetting("ssaa")), 1f, 0.7f, 2f);
		}
		set
		{
			WriteKey(VRSetting("ssaa"), value.ToString());
		}
	}
	private static Resolution _fullScreenResolution;
	public static Resolution FullScreenResolution
	{
		get
		{
			return _fullScreenResolution;
		}
		set
		{
			_fullScreenResolution = value;
			// The true flag tells the shared formatter this is the fullscreen form;
			// ParseResolution reads it back with the same flag.
			WriteKey("fs_res", GraphicSettingsManager.ResolutionToString(value, true));
		}
	}
	private static Resolution _windowedScreenResolution;
	public static Resolution WindowedScreenResolution
	{
		get
		{
			return _windowedScreenResolution;
		}
		set
		{
			_windowedScreenResolution = value;
			WriteKey("win_res", GraphicSettingsManager.ResolutionToString(value, false));
		}
	}
	public static int AO
	{
		get
		{
			// Default 2 in flat play and 0 in VR; stored values outside 0..4 fall back to that
			// default.
			return ParseInt(ReadKey(VRSetting("ao")), PlayerVRSetup.VREnabled ? 0 : 2, 0, 4);
		}
		set
		{
			WriteKey(VRSetting("ao"), value.ToString());
		}
	}
	public static int SSR
	{
		get
		{
			return ParseInt(ReadKey(VRSetting("ssr")), 0, 0, 7);
		}
		set
		{
			WriteKey(VRSetting("ssr"), value.ToString());
		}
	}
	public static float Bloom
	{
		get
		{
			return ParseFloat(ReadKey(VRSetting("bloom")), 1f, 0f, 2f);
		}
		set
		{
			WriteKey(VRSetting("bloom"), value.ToString());
		}
	}
	private static int _screenLightColorUpdate = 1;
	public static int ScreenLightColorUpdate
	{
		get
		{
			return _screenLightColorUpdate;
		}
		set
		{
			_screenLightColorUpdate = value;
			WriteKey(VRSetting("screen_light_color_update"), value.ToString());
		}
	}
	private static int _screenLightBounceQuality = 2;
	public static int ScreenLightBounceQuality
	{
		get
		{
			return _screenLightBounceQuality;
		}
		set
		{
			_screenLightBounceQuality = value;
			WriteKey(VRSetting("screen_light_bounce_quality"), value.ToString());
			// Written before the refresh, so the lights are rebuilt with the new quality already
			// in effect.
			ScreenController.RefreshLightsQuality();
		}
	}
	private static int _screenLightShadowQuality = 3;
	public static int ScreenLightShadowQuality
	{
		get
		{
			return _screenLightShadowQuality;
		}
		set
		{
			_screenLightShadowQuality = value;
			WriteKey(VRSetting("screen_light_shadow_quality"), value.ToString());
			ScreenController.RefreshLightsQuality();
		}
	}
	public static float ScreenScratchesIntensity
	{
		get
		{
			return ParseFloat(ReadKey("screen_scratches"), 1f, 0f, 1f);
		}
		set
		{
			WriteKey("screen_scratches", value.ToString());
		}
	}
	public static int LabelTextureQuality
	{
		get
		{
			return ParseInt(ReadKey("label_texture_quality"), 1, 0, 2);
		}
		set
		{
			WriteKey("label_texture_quality", value.ToString());
		}
	}
	public static int LabelTextFallbackQuality
	{
		get
		{
			return ParseInt(ReadKey("label_text_fallback_quality"), 1, 0, 1);
		}
		set
		{
			WriteKey("label_text_fallback_quality", value.ToString());
		}
	}
	private static bool _teleportMode = true;
	public static bool TeleportMode
	{
		get
		{
			// The effective value needs VR as well; TeleportModeUI exposes the stored preference
			// for menus even when VR is off.
			return _teleportMode && PlayerVRSetup.VREnabled;
		}
		set
		{
			_teleportMode = value;
			WriteKey("teleport_mode", value.ToString().ToLower());
		}
	}
	public static bool TeleportModeUI
	{
		get
		{
			return _teleportMode;
		}
	}
	private static bool _instantaneousAcceleration;
	public static bool InstantaneousAcceleration
	{
		get
		{
			return _instantaneousAcceleration;
		}
		set
		{
			_instantaneousAcceleration = value;
			WriteKey(VRSetting("instantaneous_acceleration"), value.ToString().ToLower());
		}
	}
	private static bool _smoothRotation = false;
	public static bool SmoothRotation
	{
		get
		{
			return _smoothRotation;
		}
		set
		{
			_smoothRotation = value;
			WriteKey("smooth_rotation", value.ToString().ToLower());
		}
	}
	private static int _snapRotationValue;
	public static int SnapRotationValue
	{
		get
		{
			return _snapRotationValue;
		}
		set
		{
			_snapRotationValue = value;
			WriteKey("snap_rotation_value", value.ToString());
		}
	}
	private static float _smoothRotationSpeed;
	public static float SmoothRotationSpeed
	{
		get
		{
			return _smoothRotationSpeed;
		}
		set
		{
			_smoothRotationSpeed = value;
			WriteKey("smooth_rotation_speed", value.ToString());
		}
	}
	private static bool _invertCameraY;
	public static bool InvertCameraY
	{
		get
		{
			return _invertCameraY;
		}
		set
		{
			_invertCameraY = value;
			WriteKey("invert_camera_y", value.ToString().ToLower());
		}
	}
	private static bool _altHandPhysics;
	public static bool AltHandPhysics
	{
		get
		{
			// Reports true only while this process runs an active network server, whatever was
			// stored.
			return _altHandPhysics && NetworkServer.active;
		}
		set
		{
			_altHandPhysics = value;
			WriteKey("alt_hand_physics", value.ToString().ToLower());
		}
	}
	private static bool _throwInsert;
	public static bool ThrowInsert
	{
		get
		{
			return _throwInsert;
		}
		set
		{
			_throwInsert = value;
			WriteKey("throw_insert", value.ToString().ToLower());
		}
	}
	private static float _playerScale;
	public static float PlayerScale
	{
		get
		{
			return _playerScale;
		}
		set
		{
			_playerScale = value;
			WriteKey("player_scale", value.ToString());
		}
	}
	private static ViveTouchMode _viveTouchMode = ViveTouchMode.PressAndTouch;
	public static ViveTouchMode ViveTouchMode
	{
		get
		{
			return _viveTouchMode;
		}
		set
		{
			_viveTouchMode = value;
			// Stored as its integer value; loading accepts 0..2.
			WriteKey("vive_touch_mode", ((int)value).ToString());
		}
	}
	public static bool StartMouseLocked
	{
		get
		{
			return ParseBool(ReadKey("start_mouse_locked"));
		}
		set
		{
			WriteKey("start_mouse_locked", value.ToString().ToLower());
		}
	}
	private static float _gunAlignment = 0f;
	public static float GunAlignment
	{
		get
		{
			return _gunAlignment;
		}
		set
		{
			_gunAlignment = value;
			WriteKey("gun_alignment", value.ToString());
		}
	}
	private static int _gunGripTrigger = 0;
	public static int GunGripTrigger
	{
		get
		{
			return _gunGripTrigger;
		}
		set
		{
			_gunGripTrigger = value;
			WriteKey("gun_grip_trigger", value.ToString());
		}
	}
	private static int _gunGripAction = 0;
	public static int GunGripAction
	{
		get
		{
			return _gunGripAction;
		}
		set
		{
			_gunGripAction = value;
			WriteKey("gun_grip_action", value.ToString());
		}
	}
	private static int _gunPointUp = 0;
	public static int GunPointUp
	{
		get
		{
			return _gunPointUp;
		}
		set
		{
			_gunPointUp = value;
			WriteKey("gun_point_up", value.ToString());
		}
	}
	private static int _gunPointDown = 0;
	public static int GunPointDown
	{
		get
		{
			return _gunPointDown;
		}
		set
		{
			_gunPointDown = value;
			WriteKey("gun_point_down", value.ToString());
		}
	}
	private static bool _gunVibration = true;
	public static bool GunVibration
	{
		get
		{
			return _gunVibration;
		}
		set
		{
			_gunVibration = value;
			WriteKey("gun_vibration", value.ToString().ToLower());
		}
	}
	private static bool _gunOneHanded = true;
	public static bool GunOneHanded
	{
		get
		{
			return _gunOneHanded;
		}
		set
		{
			_gunOneHanded = value;
			WriteKey("gun_one_handed", value.ToString().ToLower());
		}
	}
	private static int _gunRecoil = 3;
	public static int GunRecoil
	{
		get
		{
			return _gunRecoil;
		}
		set
		{
			_gunRecoil = value;
			WriteKey("gun_recoil", value.ToString());
		}
	}
	private static int _maxSaveSlots = 0;
	public static int MaxSaveSlots
	{
		get
		{
			// Values below 1 mean not yet read, so the file is parsed on first use. Unset or
			// out-of-range values such as "10", which is below 14, give 34. There is no setter.
			if (_maxSaveSlots < 1)
			{
				_maxSaveSlots = ParseInt(ReadKey("max_save_slots"), 34, 14, 200);
			}
			return _maxSaveSlots;
		}
	}
	private static int _autoLoadLevel;
	public static int AutoLoadLevel
	{
		get
		{
			return _autoLoadLevel;
		}
		set
		{
			_autoLoadLevel = value;
			WriteKey("auto_load_level", value.ToString());
		}
	}
	private static int _newSlotSettings = 13;
	public static int NewSlotSettings
	{
		get
		{
			return _newSlotSettings;
		}
		set
		{
			_newSlotSettings = value;
			WriteKey("new_slot_settings", value.ToString());
		}
	}

	// server (not runtime)
	public static int ServerPort = 4700;
	/// <summary>
	/// Loaded with range 0..9999, so -1 remains only when the key is missing or out of range.
	/// </summary>
	public static int NetplayLimitVideos = -1;
	public static int NetplayAllowInfoRequest = 0;
	public static int HeadlessKillGamesTime = 0;
	/// <summary>
	/// These headless strings are raw file text, null when the key is absent.
	/// </summary>
	public static string HeadlessReloadRoomTime;
	public static string HeadlessPassword;
	public static string HeadlessCmdPassword;
	public static string HeadlessWebhookURL;
	public static int HeadlessWebhookMinPlayers;
	public static int HeadlessKeepAlive = 1;
	public static bool HeadlessDebug = true;
	public static string LastAddress
	{
		get
		{
			return ReadKey("last_address");
		}
		set
		{
			WriteKey("last_address", value);
		}
	}
	public static string PlayerName
	{
		get
		{
			return ReadKey("name");
		}
		set
		{
			WriteKey("name", value);
		}
	}
	public static float PlayerHue
	{
		get
		{
			// -1 means no colour chosen.
			return ParseFloat(ReadKey("color"), -1f, 0f, 1f);
		}
		set
		{
			// A negative hue writes an empty value, which WriteKey turns into removing the line,
			// so the next read returns -1.
			WriteKey("color", value >= 0 ? value.ToString() : "");
		}
	}
	private static int _showPlayerNames = 1;
	public static int ShowPlayerNames
	{
		get
		{
			return _showPlayerNames;
		}
		set
		{
			_showPlayerNames = value;
			WriteKey("show_player_names", value.ToString());
		}
	}
	private static bool _syncInventoryLabels = false;
	public static bool SyncInventoryLabels
	{
		get
		{
			return _syncInventoryLabels;
		}
		set
		{
			_syncInventoryLabels = value;
			WriteKey("sync_inventory_labels", value.ToString().ToLower());
		}
	}
	public static string ServerName
	{
		get
		{
			return ReadKey("server_name");
		}
	}
	public static int MaxPlayers
	{
		get
		{
			// Stored values outside 2..99 read as 99.
			return ParseInt(ReadKey("max_players"), 99, 2, 99);
		}
	}
	public static string BannedPlayers
	{
		get
		{
			// Never null: a missing key reads as an empty string.
			return ReadKey("banned_players") ?? string.Empty;
		}
		set
		{
			WriteKey("banned_players", value);
		}
	}
	public static string CRCWhitelistURL
	{
		get
		{
			// Falls back to a built-in address when the key is absent.
			return ReadKey("crc_whitelist_url") ?? "http://www.arcade-room.example/data/corecrc.txt";
		}
	}
	public static string NetplayLimitSystems
	{
		get
		{
			return ReadKey("netplay_limit_systems") ?? string.Empty;
		}
	}

	// extra / moved
	public static int RATTL = 6;
	public static int RATolerance = 3;
	public static bool RAPriority = true;
	public static int VSync = 0;
	/// <summary>
	/// Read by ReflectionProbeManager; 0 keeps the probe on demand, and 1..3 pick a per-frame
	/// time-slicing mode.
	/// </summary>
	public static int RealTimeReflections = 0;

	// client/runtime
	public static bool VoiceEnabled
	{
		get
		{
			// Voice defaults to on only in VR.
			return ParseBool(ReadKey(VRSetting("voice_enabled")), PlayerVRSetup.VREnabled);
		}
		set
		{
			WriteKey(VRSetting("voice_enabled"), value.ToString().ToLower());
		}
	}
	private static string _micDevice;
	public static string MicDevice
	{
		get
		{
			return _micDevice;
		}
		set
		{
			_micDevice = value;
			// A null or empty device removes the key from the file.
			WriteKey(VRSetting("mic_device"), value);
		}
	}
	/// <summary>
	/// Set by WriteDefaults when the settings file can't be opened for writing; reads still
	/// proceed.
	/// </summary>
	public static bool NoFilePermission = false;
	public static int VoiceSensitivity
	{
		get
		{
			return ParseInt(ReadKey(VRSetting("voice_sensitivity")), 1, 0, 3);
		}
		set
		{
			WriteKey(VRSetting("voice_sensitivity"), value.ToString());
		}
	}
	public static float MicVolume
	{
		get
		{
			return ParseFloat(ReadKey(VRSetting("mic_volume")), 1f, 0f, 1f);
		}
		set
		{
			WriteKey(VRSetting("mic_volume"), value.ToString());
		}
	}
	public static float VoiceVolume
	{
		get
		{
			return ParseFloat(ReadKey(VRSetting("voice_volume")), 1f, 0f, 1f);
		}
		set
		{
			WriteKey(VRSetting("voice_volume"), value.ToString());
		}
	}
	public static bool Muted
	{
		get
		{
			return ParseBool(ReadKey(VRSetting("muted")));
		}
		set
		{
			WriteKey(VRSetting("muted"), value.ToString().ToLower());
		}
	}
	public static string MutedPlayers
	{
		get
		{
			return ReadKey("muted_players") ?? string.Empty;
		}
		set
		{
			WriteKey("muted_players", value);
		}
	}
	private static float _ducking;
	public static float Ducking
	{
		get
		{
			return _ducking;
		}
		set
		{
			_ducking = value;
			WriteKey(VRSetting("ducking"), value.ToString());
		}
	}
	private static float _voiceFalloff;
	public static float VoiceFalloff
	{
		get
		{
			return _voiceFalloff;
		}
		set
		{
			_voiceFalloff = value;
			WriteKey(VRSetting("voice_falloff"), value.ToString());
		}
	}
	public static bool DisableSteamVRTouch = false;
	public static bool ClearCache = false;
	public static bool IgnoreAnalytics = false;
	public static float RandomGameChance = 0.05f;
	public static string Nose = null;
	public static string NoseOffset = null;
	public static int AltPsDetach = 0;
	public static bool StrictLabels = false;
	public static bool SortMatchingGames = true;
	public static int InstantPopulateThreshold = 500;
	/// <summary>
	/// Defaults to int.MaxValue; loading accepts 20 and above with no upper bound.
	/// </summary>
	public static int LabelsDelayThreshold = int.MaxValue;
	/// <summary>
	/// -99 lies outside the accepted -14..14 range and marks an unset zone.
	/// </summary>
	public static float TimeZone = -99f;
	public static bool CPUShare = false;

	private static DebugMode _debug = DebugMode.None;

	//client/editor/runtime
	#region static init
	private static bool inited = false;
	private static string _settingsPath;
	/// <summary>
	/// Resolved once against the process working directory on first use and cached afterwards.
	/// </summary>
	private static string SettingsPath
	{
		get
		{
			if (string.IsNullOrEmpty(_settingsPath))
			{
				_settingsPath = Path.GetFullPath("Saved Data/settings.ini");
			}
			return _settingsPath;
		}
	}

	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
	private static void StaticInit()
	{
		// Runs before the guard, so every call sets the culture. Only the current thread is
		// affected; ParseInt and the setters' ToString calls depend on it.
		Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		if (inited) return;
		inited = true;
		// Cached fields are loaded under the VR state of this moment; later VR changes affect
		// file-backed getters but not these fields.
		WriteDefaults();
	}

	private static void WriteDefaults()
	{
		// Created relative to the data folder so the settings file below has a directory to live
		// in.
		Directory.CreateDirectory(Application.dataPath + "/../Saved Data");
		try
		{
			// Touch file to try checking for read only
			using (var test = new StreamWriter(SettingsPath, true)) {}
		}
		catch(System.Exception)
		{
			// Opening for append creates a missing file without changing an existing one; any
			// failure just records the flag.
			NoFilePermission = true;
		}
		//client/editor/runtime
		_season = ParseInt(ReadKey("season"), 0, 0, 5);
		_randomEvents = ParseInt(ReadKey("random_events"), -1, int.MinValue, int.MaxValue);
		_retroarchVolume = ParseFloat(ReadKey(VRSetting("retroarch_volume")), 1f, 0f, 2f);
		_retroarchDirectionalAudio = ParseFloat(ReadKey(VRSetting("retroarch_directional_audio")), 1f, 0f, 1f);
		_disableRiftHeadphones = ParseBool(ReadKey("disable_rift_headphones"), false);
		_menuDistance = ParseFloat(ReadKey("menu_distance_vr"), 0f, 0f, 1f);
		_showClock = ParseBool(ReadKey("show_clock"), true);
		_fullScreenResolution = GraphicSettingsManager.ParseResolution(ReadKey("fs_res"), true);
		_windowedScreenResolution = GraphicSettingsManager.ParseResolution(ReadKey("win_res"), false);
		_screenLightColorUpdate = ParseInt(ReadKey(VRSetting("screen_light_color_update")), 1, 0, 2);
		_screenLightBounceQuality = ParseInt(ReadKey(VRSetting("screen_light_bounce_quality")), 2, 0, 2);
		_screenLightShadowQuality = ParseInt(ReadKey(VRSetting("screen_light_shadow_quality")), 3, 0, 4);
		_teleportMode = ParseBool(ReadKey("teleport_mode"), true);
		_instantaneousAcceleration = ParseBool(ReadKey(VRSetting("instantaneous_acceleration")), false);
		_smoothRotation = ParseBool(ReadKey("smooth_rotation"), false);
		_snapRotationValue = ParseInt(ReadKey("snap_rotation_value"), 45, 0, 355);
		_smoothRotationSpeed = ParseFloat(ReadKey("smooth_rotation_speed"), 3f, 1f, 5f);
		_invertCameraY = ParseBool(ReadKey("invert_camera_y"), false);
		_altHandPhysics = ParseBool(ReadKey("alt_hand_physics"), false);
		_throwInsert = ParseBool(ReadKey("throw_insert"), false);
		_playerScale = ParseFloat(ReadKey("player_scale"), 1f, 0.2f, 1.5f);
		_viveTouchMode = (ViveTouchMode)Settings.ParseInt(ReadKey("vive_touch_mode"), 0, 0, 2);
		_gunAlignment = ParseFloat(ReadKey("gun_alignment"), 0f);
		_gunGripTrigger = ParseInt(ReadKey("gun_grip_trigger"), 0);
		_gunGripAction = ParseInt(ReadKey("gun_grip_action"), 0);
		_gunPointUp = ParseInt(ReadKey("gun_point_up"), 0);
		_gunPointDown = ParseInt(ReadKey("gun_point_down"), 0);
		_gunVibration = ParseBool(ReadKey("gun_vibration"), true);
		_gunOneHanded = ParseBool(ReadKey("gun_one_handed"), true);
		_gunRecoil = ParseInt(ReadKey("gun_recoil"), 3, 0, 10);
		// The upper bound reads MaxSaveSlots first, which lazily parses its own key: with 34 slots
		// the range is 0..35.
		_autoLoadLevel = ParseInt(ReadKey("auto_load_level"), 0, 0, MaxSaveSlots + 1);
		_newSlotSettings = ParseInt(ReadKey("new_slot_settings"), 13, 0, int.MaxValue);
		_showPlayerNames = ParseInt(ReadKey("show_player_names"), 1, 0, 2);
		_syncInventoryLabels = ParseBool(ReadKey("sync_inventory_labels"));
		// server (not client)
		ServerPort = ParseInt(ReadKey("server_port"), 4700, 1025, 65534);
		NetplayLimitVideos = ParseInt(ReadKey("netplay_limit_videos"), -1, 0, 9999);
		NetplayAllowInfoRequest = ParseInt(ReadKey("netplay_allow_info_request"), 0, 0, 2);
		HeadlessKillGamesTime = ParseInt(ReadKey("headless_kill_games_time"), 0, 0, int.MaxValue);
		HeadlessReloadRoomTime = ReadKey("headless_reload_room_time");
		HeadlessPassword = ReadKey("headless_password");
		HeadlessCmdPassword = ReadKey("headless_cmd_password");
		HeadlessWebhookURL = ReadKey("headless_webhook");
		HeadlessWebhookMinPlayers = ParseInt(ReadKey("headless_webhook_min_players"), 2);
		HeadlessKeepAlive = ParseInt(ReadKey("headless_keep_alive"), 1);
		HeadlessDebug = ParseBool(ReadKey("headless_debug"), false);
		// extra / moved
		_micDevice = ReadKey(VRSetting("mic_device"));
		_ducking = ParseFloat(ReadKey(VRSetting("ducking")), 0.5f, 0f, 1f);
		_voiceFalloff = ParseFloat(ReadKey(VRSetting("voice_falloff")), PlayerVRSetup.VREnabled ? 1.1f : 2f, 0f, 4f);
		// The current field value, 0, serves as the default, and no range applies.
		Settings.VSync = ParseInt(ReadKey("vsync"), Settings.VSync);
		RealTimeReflections = ParseInt(ReadKey(VRSetting("real_time_reflections")), 0, 0, 3);
		RATTL = ParseInt(ReadKey("ra_ttl"), 6, 0, 300);
		RATolerance = ParseInt(ReadKey("ra_tolerance"), 3, 2, 60);
		RAPriority = ParseBool(ReadKey("ra_priority"), true);
		Settings.DisableSteamVRTouch = ParseBool(ReadKey("disable_steamvr_touch"));
		ClearCache = ParseBool(ReadKey("clear_cache"));
		IgnoreAnalytics = ParseBool(ReadKey("ignore_analytics"));
		RandomGameChance = ParseFloat(ReadKey("random_game_chance"), 0.05f, 0f, 1f);
		Nose = ReadKey("nose");
		NoseOffset = ReadKey("nose_offset");
		AltPsDetach = ParseInt(ReadKey("alt_ps_detach"), 0, 0, 3);
		StrictLabels = ParseBool(ReadKey("strict_labels"));
		SortMatchingGames = ParseBool(ReadKey("sort_matching_games"), true);
		InstantPopulateThreshold = ParseInt(ReadKey("instant_populate_threshold"), 500, 20, 100000);
		LabelsDelayThreshold = ParseInt(ReadKey("labels_delay_threshold"), int.MaxValue, 20);
		TimeZone = ParseFloat(ReadKey("time_zone"), -99f, -14f, 14f);
		CPUShare = ParseBool(ReadKey("cpu_share"));
		// A missing or unparsable value gives -1, which Max turns into 0 (None); negative stored
		// values also become None.
		_debug = (DebugMode)Mathf.Max(0, ParseInt(ReadKey("debug"), -1));
	}
	#endregion

	//client/editor/runtime
	#region INI parser

	public static int ParseInt(string value, int def = -1, int min = int.MinValue, int max = int.MaxValue)
	{
		int ret;
		// A null or unparsable string fails TryParse. The default itself is never range-checked:
		// NetplayLimitVideos can return -1 below its minimum of 0.
		if (int.TryParse(value, out ret) && ret >= min && ret <= max)
		{
			return ret;
		}
		return def;
	}
	public static float ParseFloat(string value, float def = -1f, float min = float.NegativeInfinity, float max = float.PositiveInfinity)
	{
		float ret;
		// Parses with the invariant culture regardless of thread culture: "1,5" fails and returns
		// the default. NaN fails both comparisons and also returns the default.
		if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out ret) && ret >= min && ret <= max)
		{
			return ret;
		}
		return def;
	}
	private static bool ParseBool(string value, bool def = false)
	{
		if (!string.IsNullOrEmpty(value))
		{
			// Case-insensitive: "TRUE" reads as true, while "yes" or "1" fall back to the default.
			if (value.ToLower() == "true")
			{
				return true;
			}
			if (value.ToLower() == "false")
			{
				return false;
			}
		}
		return def;
	}
	public static string ReadKey(string key)
	{
		if (!File.Exists(SettingsPath))
		{
			return null;
		}
		try
		{
			// The key is joined into the pattern unescaped and matched at a line start,
			// case-insensitively. The greedy group takes everything between the first and last
			// quote, and \r? handles CRLF files. For example, the line ssaa_vr = "1.5" yields
			// "1.5", while an unquoted value gives null.
			var match = Regex.Match(File.ReadAllText(SettingsPath, Encoding.UTF8), "^" + key + " *= *\"(.*)\"\\r?$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
			if (match.Groups.Count > 1)
			{
				return match.Groups[1].ToString();
			}
		}
		catch (System.Exception) {}
		// Also returned when the file is missing, the key isn't found or reading throws.
		return null;
	}
	public static void WriteKey(string key, string value)
	{
		try
		{
			if (!string.IsNullOrEmpty(value))
			{
				value = key + " = \"" + value + "\"";
			}
			else
			{
				// An empty line replaces the key's line, so writing null or "" deletes the
				// setting; line cleanup below removes the gap.
				value = string.Empty;
			}
			if (!File.Exists(SettingsPath))
			{
				File.WriteAllText(SettingsPath, "");
			}
			var ini = File.ReadAllText(SettingsPath, Encoding.UTF8);
			var pattern = "^" + key + " *= *\"(.*)\"\\r?$";
			var match = Regex.Match(ini, pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
			if (match.Groups.Count > 1)
			{
				// Every matching line is replaced, so duplicate keys all collapse to the new
				// value. Doubling '$' stops the text being read as a substitution.
				ini = Regex.Replace(ini, pattern, value.Replace("$", "$$"), RegexOptions.IgnoreCase | RegexOptions.Multiline);
			}
			else
			{
				// A new key is appended on its own line; an empty value here only adds a blank
				// line that is removed next.
				ini += "\r\n" + value;
			}
			// Normalises line breaks. Each break character becomes '§', and each pair-collapse
			// pass halves a run. The CRLF pair of one line break, 2 marks, becomes 1; a blank
			// line, 4 marks, becomes 2 and then 1. Three breaks, 6 marks, become 3 and then 2,
			// leaving one blank line. Edge marks are trimmed, and the rest become CRLF.
			ini = ini.Replace("\r", "§").Replace("\n", "§").Replace("§§", "§").Replace("§§", "§").Trim('§').Replace("§", "\r\n");
			File.WriteAllText(SettingsPath, ini);
		}
		catch (System.Exception) {}
	}
	#endregion

	//client/editor/runtime
	#region Misc

	public static bool HasDebugMode(DebugMode debugMode)
	{
		// True when any bit of the argument is set, so HasDebugMode(DebugMode.None) is always
		// false.
		return (_debug & debugMode) != 0;
	}

	private static string VRSetting(string key)
	{
		if (PlayerVRSetup.VREnabled)
		{
			// "ao" becomes "ao_vr" while VR is enabled; this is evaluated on each call.
			return key + "_vr";
		}
		return key;
	}
	#endregion
}
