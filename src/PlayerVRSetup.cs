/*
 * Picks the player's camera, rig and hand transforms from the XR device Unity loaded (Oculus,
 * OpenVR, or none for desktop), then sets up the head, nose, rendering and physics timing to
 * match. The static properties resolve on first access and cache into static fields, most of them
 * reading serialized fields through Instance, which falls back to a scene search. Awake reparents
 * the chosen rig under this object, configures the head group and parents it to the player camera.
 * Start then derives the frame rate, physics step and solver iterations from the headset refresh
 * rate. OpenVR input focus is tracked by a SteamVR listener added in OnEnable and removed in
 * OnDisable.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.XR;
using UnityEngine.Rendering;
using System;
using System.Diagnostics;

// Sets up the player with the right kind of worldspace device. We only want OpenVR and Oculus as options for the user.

public class PlayerVRSetup : MonoBehaviour
{
    /// <summary>
    /// Starts true, so HasInputFocus reports focus before Awake reads the dashboard state or any
    /// focus event arrives.
    /// </summary>
    private static bool _openVRHasFocus = true;
    public static bool virtualDesktopInjected = false;

    private static PlayerVRSetup _instance = null;
    /// <summary>
    /// Null means not yet resolved; VRMode replaces it once with Oculus, OpenVR or None, so the
    /// loaded device name is read only on the first call.
    /// </summary>
    private static VRSDK _vrMode = VRSDK.Null;

    private static Camera _playerCamera = null;
    private static Camera _playerCameraRenderer = null;
    private static Transform _playerRig = null;

    private static Transform _leftHand = null;
    private static Transform _rightHand = null;

	private static float _playerHue = -1f;

    public enum VRSDK { Null = -1, None = 1, Oculus = 2, OpenVR = 3 }

    [Header("Oculus")]
    [SerializeField] private Transform oculusVRRig = null;
    [SerializeField] private Camera oculusVRCamera = null;

    [Header("OpenVR")]
    [SerializeField] private Transform openVRRig = null;
    [SerializeField] private Camera openVRCamera = null;

    [Header("Desktop")]
	[SerializeField] private Camera desktopCamera = null;

    [Space]
    [SerializeField] private Transform headGroup = null;
    static Transform _heightContainer;
    Material _playerMaterial;

    public static PlayerVRSetup Instance
    {
        get
        {
            // Unity's boolean test is false for a destroyed object, so a destroyed instance
            // triggers a fresh scene search.
            if (!_instance) _instance = FindObjectOfType<PlayerVRSetup>();
            return _instance;
        }
    }

    public static VRSDK VRMode
    {   
        get 
        { 
            // A device name of "OpenVR" gives OpenVR; any other name, including an empty one,
            // gives None.
            if (_vrMode == VRSDK.Null)
            {
                if (XRSettings.loadedDeviceName == "Oculus") _vrMode = VRSDK.Oculus;
                else if (XRSettings.loadedDeviceName == "OpenVR") _vrMode = VRSDK.OpenVR;
                else _vrMode = VRSDK.None;
            }
            return _vrMode; 
        }
    }

    public static bool VREnabled
    {
        get { return VRMode != VRSDK.None; }
    }

    public static bool HasInputFocus
    {
        get
        {
            if (VRMode == VRSDK.Oculus) return OVRManager.hasVrFocus;
            if (VRMode == VRSDK.OpenVR) return _openVRHasFocus;
            return true;
        }
    }

    public static Camera PlayerCamera
    {
        get
        {
            if (!_playerCamera)
            {
                if (VRMode == VRSDK.Oculus) _playerCamera = Instance.oculusVRCamera;
                else if (VRMode == VRSDK.OpenVR) _playerCamera = Instance.openVRCamera;
                else _playerCamera = Instance.desktopCamera;
            }
            return _playerCamera;
        }
    }

	public static Camera PlayerCameraRenderer {
		get {
			if (!_playerCameraRenderer) {
				if (VREnabled)
					_playerCameraRenderer = PlayerCamera;
				else {
					// In desktop mode the result is the last child camera not on the player
					// camera's own transform; with no such child it stays the player camera.
					_playerCameraRenderer = PlayerCamera;
					foreach (var cam in PlayerCamera.GetComponentsInChildren<Camera>())
						if (cam.transform != PlayerCamera.transform)
							_playerCameraRenderer = cam;
				}
			}
			return _playerCameraRenderer;
		}
	}

    public static Transform PlayerRig
    {
        get
        {
            if (!_playerRig)
            {
                if (VRMode == VRSDK.Oculus) _playerRig = Instance.oculusVRRig;
                else if (VRMode == VRSDK.OpenVR) _playerRig = Instance.openVRRig;
                else _playerRig = Instance.transform;
            }
            return _playerRig;
        }
    }

    public static Transform HeightContainer 
    {
        get {
            // Desktop mode uses the camera transform itself, while VR uses the camera's parent.
            if (!_heightContainer) {
                if (VRMode == VRSDK.None) {
                    _heightContainer = PlayerCamera.transform;
                } else {
                    _heightContainer = PlayerCamera.transform.parent;
                }
            }
            return _heightContainer;
        }
    }

    public static Transform LeftHand
    {
        get
        {
            if (!VREnabled) return null;
            // A failed Find leaves the cache null, so the next call searches again.
            if (_leftHand) return _leftHand;
            if (VRMode == VRSDK.Oculus) _leftHand = PlayerRig.Find("TrackingSpace/LeftHandAnchor");
            else if (VRMode == VRSDK.OpenVR) _leftHand = PlayerRig.Find("Controller (left)");
            return _leftHand;
        }
    }

    public static Transform RightHand
    {
        get
        {
            if (!VREnabled) return null;
            if (_rightHand) return _rightHand;
            if (VRMode == VRSDK.Oculus) _rightHand = PlayerRig.Find("TrackingSpace/RightHandAnchor");
            else if (VRMode == VRSDK.OpenVR) _rightHand = PlayerRig.Find("Controller (right)");
            return _rightHand;
        }
    }

	public static float PlayerScale
	{
        // The getter reads this object's current y scale, but the setter only hands a target to
        // PlayerController, so a read straight after a write can still return the old scale.
        get { return Instance.transform.localScale.y; }
        set { PlayerController.ScaleTarget = value; }
    }

	static Material PlayerMaterial {
		get {
			// Runs only in VR until a material exists, checking both hand grabbers.
			if (VREnabled && Instance != null && Instance._playerMaterial == null) {
				for (var hand = 0; hand < 2; hand++) {
					if (HandGrabber.HandGrabbers[hand]) {
						// Every hand renderer whose shared material name starts with "HandFresnel"
						// is pointed at one cloned material, so a single recolour tints both hands
						// without editing the asset.
						foreach (SkinnedMeshRenderer renderer in HandGrabber.HandGrabbers[hand]?.GetComponentsInChildren<SkinnedMeshRenderer>(true)) {
							if (renderer.sharedMaterial.name.StartsWith("HandFresnel")) {
								if (Instance._playerMaterial == null)
									Instance._playerMaterial = Instantiate(renderer.sharedMaterial);
								renderer.sharedMaterial = Instance._playerMaterial;
							}
						}
					}
				}
			}
			// Stays null in desktop mode or when no matching renderer was found, which is why the
			// PlayerHue setter uses a null-conditional call.
			return Instance._playerMaterial;
		}
	}

	public static float PlayerHue {
		// A negative stored hue means unset and reads as 0.575.
		get { return _playerHue < 0f ? 0.575f : _playerHue; }
		set {
			// For example, -0.3 is stored as 0.575, while 0.2 tints the hands with HSV (0.2, 0.47,
			// 1).
			_playerHue = value >= 0f ? value : 0.575f;
			PlayerMaterial?.SetColor("_BaseColor", Color.HSVToRGB(_playerHue, 0.47f, 1f));
		}
	}

    protected void Awake()
    {
        if (VREnabled)
        {
            desktopCamera.gameObject.SetActive(false);

            // Set up rig position.
            PlayerRig.SetParent(transform);
            // A zero local pose makes the rig sit exactly on this object.
            PlayerRig.localPosition = Vector3.zero;
            PlayerRig.localRotation = Quaternion.identity;
            PlayerRig.localScale = Vector3.one;
            PlayerRig.gameObject.SetActive(true);
            var obstacleCollider = headGroup.Find("ObstacleCollider");
            if (obstacleCollider) Destroy(obstacleCollider.gameObject);

			// For example, a saved scale of 1.0 sets PlayerController's target to 0.8.
			PlayerScale = Settings.PlayerScale * 0.8f;

			CommandBuffer buf = new CommandBuffer();
            // Clears colour but not depth to black before the G-buffer pass of the player camera.
            buf.ClearRenderTarget(false, true, Color.black);
            PlayerCamera.AddCommandBuffer(CameraEvent.BeforeGBuffer, buf);

            XRSettings.gameViewRenderMode = GameViewRenderMode.RightEye;
        }

        if (VRMode == VRSDK.Oculus)
        {
            // Get modules
            foreach (ProcessModule m in Process.GetCurrentProcess().Modules) {
                if (m.ModuleName.Contains("VirtualDesktop.Injector")) {
                    virtualDesktopInjected = true;
                    break;
                }
            }
        }
        else if (VRMode == VRSDK.OpenVR)
        {
            // Seeds focus from dashboard visibility; OnOpenVRInputFocus updates it later.
            _openVRHasFocus = !Valve.VR.OpenVR.Overlay.IsDashboardVisible();
        }

        var headShadow = headGroup.Find("HeadShadow");
		if (!VREnabled) Destroy(headShadow.gameObject);

 		var nose = headGroup.Find("Nose").GetComponent<Renderer>();
        var clown = headGroup.Find("Nose/Clown").GetComponent<Renderer>();
        // A nose is shown only in VR with a non-empty nose setting; otherwise the nose and its
        // clown child are destroyed.
        if (VREnabled && !string.IsNullOrEmpty(Settings.Nose))
        {
			nose.gameObject.SetActive(true);
			if (headShadow)
            {
                headShadow.localPosition = new Vector3(0f, 0f, -0.02f);
                headShadow.localScale = new Vector3(1.25f, 0.7f, 1.25f);
            }

            // A colour that parses gives a tinted plain nose; any other text falls back to the
            // clown renderer.
            if (ColorUtility.TryParseHtmlString(Settings.Nose, out var c))
            {
				if (!string.IsNullOrEmpty(Settings.NoseOffset)) {
					// Expects three comma-separated values (up, forward, scale); any other count
					// leaves position and scale unchanged.
					var values = Settings.NoseOffset.Split(',');
					if (values.Length == 3) {
						// Up and forward are multiplied by 0.01, so a parsed up value of 1 moves
						// the nose 0.01 units.
						float up = Settings.ParseFloat(values[0], 0f, -2f, 2f) * 0.01f;
						float forward = Settings.ParseFloat(values[1], 0f, -1f, 1f) * 0.01f;
						float scale = Settings.ParseFloat(values[2], 1f, 0.5f, 1.5f);
						nose.transform.Translate(0f, up, forward, Space.Self);
						nose.transform.localScale *= scale;
					}
				}
                nose.material.SetColor("_Color", c);
                nose.enabled = true;
            }
            else
            {
                clown.enabled = true;
            }
        }
        else
        {
            Destroy(nose.gameObject);
		}


        // HMD & head overlay

        headGroup.SetParent(PlayerCamera.transform);
        // A zero local pose keeps the head group fixed to the camera as it moves.
        headGroup.localPosition = Vector3.zero;
        headGroup.localRotation = Quaternion.identity;
        headGroup.localScale = Vector3.one;

        // Keeps geometry a few millimetres from the camera visible.
        PlayerCamera.nearClipPlane = 0.002f;

        // Runs last, once the rig and camera are in place.
        if (LevelSerializer.playerPosition != null)
            LevelSerializer.LoadPlayerPosition();
    }

    protected void Start()
    {
        // Default used in desktop mode and for headsets reporting 45 Hz or less.
        int fps = 60;

        // Set HMD frame rate and set time fixed step & skips equal to the headset framerate
        // Don't go above 90fps since that's the PCs frame cap in multiplayer
        if (VREnabled && XRDevice.refreshRate > 45)
            fps = Mathf.RoundToInt(XRDevice.refreshRate);

        if (VRMode == VRSDK.Oculus)
        {
            // Forcing RGBAHalf makes all extended colours it receives clamped to 1. 
            OVRManager.eyeTextureFormat = OVRManager.EyeTextureFormat.R11G11B10_FP;
            // The guardian colour is applied from a coroutine because it waits for the user.
            StartCoroutine(SetDarkerGuardian());
        }

        // Desktop caps the frame rate directly; in VR the headset paces frames and the hand hue is
        // applied instead.
        if (VREnabled) PlayerHue = Settings.PlayerHue;
        else Application.targetFrameRate = fps;

        // Set the physics to run at a cap of 90fps no matter what
        Time.fixedDeltaTime = 1f/Mathf.Min(fps, 90);

		// Raise solver iterations if framerate is lowered to keep everything feeling solid
		float factor = 60f / Mathf.Min(fps, 90);
 		// Fixed step and solver counts scale with fps capped at 90: 60 fps gives 20 and 4
 		// iterations; 90 fps gives a 1/90 step, 13 and 3; a 120 Hz headset is also treated as 90.
 		Physics.defaultSolverIterations = Mathf.RoundToInt(factor * 20f);
        Physics.defaultSolverVelocityIterations = Mathf.RoundToInt(factor * 4f);
    }

    #region Focus Helpers

    protected void OnEnable()
    {
        if (VRMode == VRSDK.OpenVR)
        {
            // Registered only for OpenVR, matching the removal in OnDisable.
            SteamVR_Events.InputFocus.Listen(OnOpenVRInputFocus);
        }
    }

    protected void OnDisable()
    {
        if (VRMode == VRSDK.OpenVR)
        {
            SteamVR_Events.InputFocus.Remove(OnOpenVRInputFocus);
        }
    }

    void OnOpenVRInputFocus(bool hasFocus) { _openVRHasFocus = hasFocus; }

    #endregion

    IEnumerator SetDarkerGuardian()
    {
        // One wait object is reused for every loop pass.
        WaitForSecondsRealtime wait = new WaitForSecondsRealtime(1f);
        // Waits until the headset reports a user present before touching the boundary.
        yield return new WaitUntil(() => OVRPlugin.userPresent);
        // Reapplies the look twenty times, once per real-time second.
        for (var i = 0; i < 20; i++) {
            yield return wait;
            // Multiplying cyan by 0.05 scales all four channels, giving a very dim, mostly
            // transparent colour.
            OVRManager.boundary.SetLookAndFeel(new OVRBoundary.BoundaryLookAndFeel() { Color = Color.cyan * 0.05f });
        }
    }
}
