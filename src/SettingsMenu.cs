/*
 * Binds a settings menu's toggles, sliders and dropdowns to the stored Settings values and to the
 * managers that apply them. Start disables controls that do not apply to the current VR or desktop
 * mode. It then copies each stored value into its control, and only after that attaches change
 * listeners, so filling the controls writes nothing back. Each listener calls a Set method that
 * snaps the control's value, refreshes its label, and writes Settings or calls a manager. The menu
 * distance, SSAA, bloom and player scale sliders store their value only when a drag ends. Update
 * polls outside state every frame and pushes it into the controls, and two flags keep some of
 * those writes from being handled as user changes.
 */
using System;
using MelreRa;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


/// <summary>
/// The public fields are the menu's controls, and most sliders are paired with a Text that shows
/// the rounded value. Start dereferences every field without a null check.
/// </summary>
public class SettingsMenu : MonoBehaviour {
    public Toggle realTimeClock;
    public Slider clockTime;
    public Text clockTimeText;
    public Dropdown season;
    public Dropdown gameSpawner;
    public Toggle objectSpawner;
    public Slider retroarchVolume;
    public Text retroarchVolumeText;
    public Slider retroarchDirectionalAudio;
    public Text retroarchDirectionalAudioText;
    public Toggle disableRiftAudio;
    public Slider menuDistance;
    public Text menuDistanceText;
    public Toggle hideClock;
    public Toggle lightUnderDoor;
    public Toggle hideBaseboard;
    public Toggle disableHUD;
    public Dropdown randomEvents;
    public Toggle smaa;
    public Slider ssaa;
    public Text ssaaText;
    public Toggle fullscreen;
    public Dropdown resolution;
    public Dropdown aoQuality;
    public Dropdown ssrQuality;
    public Slider bloom;
    public Text bloomText;
    public Dropdown screenLightColorUpdate;
    public Dropdown screenLightBounceQuality;
    public Dropdown screenLightShadowQuality;
    public Slider screenScratches;
    public Text screenScratchesText;
    public Dropdown labelResolution;
    public Dropdown labelFallbackResolution;
    public Dropdown movementMode;
    public Toggle instantaneousAcceleration;
    public Dropdown rotationMode;
    public Slider snapRotation;
    public Text snapRotationText;
    public Slider smoothRotationSpeed;
    public Text smoothRotationSpeedText;
    public Toggle invertCameraY;
    public Toggle altHandPhysics;
    public Toggle throwInsert;
    public Slider playerScale;
    public Text playerScaleText;
    public Dropdown viveTouchMode;
    public Toggle startMouseLocked;
    public Dropdown gunAlignmentDirection;
    public Slider gunAlignment;
    public Text gunAlignmentText;
    public Dropdown gunGripTrigger;
    public Dropdown gunGripAction;
    public Dropdown gunPointUp;
    public Dropdown gunPointDown;
    public Toggle gunVibration;
    public Toggle gunTwoHanded;
    public Slider gunRecoil;
    public Text gunRecoilText;

    /// <summary>
    /// A value of -1 means there is no previous click. Because realtimeSinceStartup is never
    /// negative, the gap to -1 is always over 0.5 s, so the first drag end after a reset never
    /// counts toward the click streak.
    /// </summary>
    private float lastEggClickTime = -1;

    /// <summary>
    /// Only width and height are used. Update compares them with Screen.width and Screen.height so
    /// DetectResolution runs only when the window size changes.
    /// </summary>
    private Resolution previousResolution;
    /// <summary>
    /// DetectResolution sets this flag just before it changes the dropdown's value. SetResolution
    /// then swallows that one listener call instead of applying a resolution.
    /// </summary>
    private bool ignoreResolution;
    /// <summary>
    /// This starts false, so if the game starts in fullscreen, the first Update sees a mismatch and
    /// rebuilds the resolution list for fullscreen.
    /// </summary>
    private bool wasFullscreen;
    /// <summary>
    /// This is true only while Update copies TimeManager.RealTime into the toggle, so
    /// SetRealTimeClock does not write the same value back.
    /// </summary>
    private bool realTimeClockIgnoreChange;
    /// <summary>
    /// Counts consecutive qualifying drag ends, and is reset by CheckEasterEggClick.
    /// </summary>
    private int eggClickCount;

/// <summary>
/// Order matters here: interactable states first, then stored values, then listeners, then the
/// resolution list. The resolution list comes last because it relies on ignoreResolution, which
/// only takes effect once a listener is attached.
/// </summary>
private void Start()
    {
        // In VR, options 0 and 2 of aoQuality are relabelled, so that dropdown must have at least
        // three options. Outside VR, every VR-only control is locked.
        if (PlayerVRSetup.VREnabled)
        {
            aoQuality.options[0].text = "Off (Default)";
            aoQuality.options[2].text = "Medium";
            SetInteractable(invertCameraY, false);
        } else {
            SetInteractable(menuDistance, false);
            SetInteractable(movementMode, false);
            SetInteractable(rotationMode, false);
            SetInteractable(snapRotation, false);
            SetInteractable(smoothRotationSpeed, false);
            SetInteractable(altHandPhysics, false);
            SetInteractable(playerScale, false);
            SetInteractable(gunAlignment, false);
            SetInteractable(gunGripTrigger, false);
            SetInteractable(gunPointUp, false);
            SetInteractable(gunPointDown, false);
            SetInteractable(gunVibration, false);
            SetInteractable(gunTwoHanded, false);
            SetInteractable(gunRecoil, false);
        }
        // The manual clock slider is locked while the clock follows real time. SetRealTimeClock
        // and Update keep this in step afterwards.
        if (TimeManager.RealTime)
            SetInteractable(clockTime, false);
        if (PlayerVRSetup.VRMode != PlayerVRSetup.VRSDK.Oculus)
            SetInteractable(disableRiftAudio, false);

        // This is locked at start; Update unlocks it whenever SteamVRInput.IsViveController is
        // true.
        SetInteractable(viveTouchMode, false);

        realTimeClock.isOn = TimeManager.RealTime;
        clockTime.value = TimeManager.Time;
        SetClockText(clockTime.value);
        season.value = Settings.Season;
        gameSpawner.value = Settings.StartSpawn;
        objectSpawner.isOn = Settings.StartSpawnObjects;
        retroarchVolume.value = Settings.RetroarchVolume;
        retroarchVolumeText.text = (retroarchVolume.value * 100).ToString("f0") + "%";
        retroarchDirectionalAudio.value = Settings.RetroarchDirectionalAudio;
        retroarchDirectionalAudioText.text = (retroarchDirectionalAudio.value * 100).ToString("f0") + "%";
        disableRiftAudio.isOn = Settings.DisableRiftHeadphones;
        menuDistance.value = Settings.MenuDistance;
        menuDistanceText.text = menuDistance.value.ToString("f1");
        // The control shows "hide", but the stored setting is "show", so the value is inverted in
        // both directions.
        hideClock.isOn = !Settings.ShowClock;
        lightUnderDoor.isOn = Settings.LightUnderDoor;
        hideBaseboard.isOn = Settings.HideBaseboard;
        disableHUD.isOn = Settings.HideHUD;
        // RandomEvents can be negative. A negative value is shown as option 0, and Update leaves
        // the dropdown alone while it stays negative.
        randomEvents.value = Mathf.Max(0, Settings.RandomEvents);
        smaa.isOn = Settings.SMAA;
        ssaa.value = Settings.SSAA;
        ssaaText.text = ssaa.value.ToString("f1");
        fullscreen.isOn = Screen.fullScreen;
        aoQuality.value = Settings.AO;
        ssrQuality.value = Settings.SSR;
        bloom.value = Settings.Bloom;
        bloomText.text = bloom.value.ToString("f1");
        screenLightColorUpdate.value = Settings.ScreenLightColorUpdate;
        screenLightBounceQuality.value = Settings.ScreenLightBounceQuality;
        screenLightShadowQuality.value = Settings.ScreenLightShadowQuality;
        screenScratches.value = Settings.ScreenScratchesIntensity;
        screenScratchesText.text = (screenScratches.value * 100).ToString("f0") + "%";
        labelResolution.value = Settings.LabelTextureQuality;
        labelFallbackResolution.value = Settings.LabelTextFallbackQuality;
        // Option 0 means teleport and option 1 means the other mode. The read uses TeleportModeUI,
        // while SetMovementMode writes TeleportMode.
        movementMode.value = Settings.TeleportModeUI ? 0 : 1;
        instantaneousAcceleration.isOn = Settings.InstantaneousAcceleration;
        rotationMode.value = Settings.SmoothRotation ? 1 : 0;
        snapRotation.value = Settings.SnapRotationValue;
        snapRotationText.text = Settings.SnapRotationValue.ToString();
        smoothRotationSpeed.value = Settings.SmoothRotationSpeed;
        smoothRotationSpeedText.text = Settings.SmoothRotationSpeed.ToString();
        invertCameraY.isOn = Settings.InvertCameraY;
        altHandPhysics.isOn = Settings.AltHandPhysics;
        throwInsert.isOn = Settings.ThrowInsert;
        // Lowers the slider minimum so that a stored scale below it is not clamped. For example, a
        // minimum of 0.5 and a stored 0.2 gives a minimum of 0.2.
        playerScale.minValue = Mathf.Min(playerScale.minValue, Settings.PlayerScale);
        playerScale.value = Settings.PlayerScale;
        playerScaleText.text = Settings.PlayerScale.ToString("f1");
        viveTouchMode.value = (int)Settings.ViveTouchMode;
        startMouseLocked.isOn = Settings.StartMouseLocked;
        // A signed alignment is split into a direction and a magnitude. For example, -2.5 selects
        // direction 1 and puts 2.5 on the slider. The maximum is widened so large magnitudes fit.
        gunAlignmentDirection.value = Settings.GunAlignment >= 0 ? 0 : 1;
        gunAlignment.maxValue = Mathf.Max(gunAlignment.maxValue, Mathf.Abs(Settings.GunAlignment));
        gunAlignment.value = Mathf.Abs(Settings.GunAlignment);
        gunAlignmentText.text = Mathf.Abs(Settings.GunAlignment).ToString("f1");
        gunGripTrigger.value = Settings.GunGripTrigger;
        gunGripAction.value = Settings.GunGripAction;
        gunPointUp.value = Settings.GunPointUp;
        gunPointDown.value = Settings.GunPointDown;
        gunVibration.isOn = Settings.GunVibration;
        gunTwoHanded.isOn = !Settings.GunOneHanded;
        gunRecoil.value = Settings.GunRecoil;
        gunRecoilText.text = Settings.GunRecoil.ToString();

        // Each listener ignores the event argument and reads the control itself, so a Set method
        // always sees the control's current value.
        realTimeClock.onValueChanged.AddListener((a) => SetRealTimeClock());
        clockTime.onValueChanged.AddListener((a) => SetClockTime());
        season.onValueChanged.AddListener((a) => SetSeason());
        gameSpawner.onValueChanged.AddListener((a) => SetGameSpawner());
        objectSpawner.onValueChanged.AddListener((a) => SetObjectSpawner());
        retroarchVolume.onValueChanged.AddListener((a) => SetRetroarchVolume());
        retroarchDirectionalAudio.onValueChanged.AddListener((a) => SetRetroarchDirectionalAudio());
        disableRiftAudio.onValueChanged.AddListener((a) => SetDisableRiftAudio());
        menuDistance.onValueChanged.AddListener((a) => SetMenuDistance());
        // While dragging, SetMenuDistance only rounds and relabels. The added DragEventHandler's
        // drag-end event is what stores the value and calls MainMenu.UpdateDistance. SSAA, bloom
        // and player scale follow the same split.
        menuDistance.gameObject.AddComponent<DragEventHandler>().onDragEnded.AddListener(() => SetDelayedMenuDistance());
        hideClock.onValueChanged.AddListener((a) => SetHideClock());
        lightUnderDoor.onValueChanged.AddListener((a) => SetLightUnderDoor());
        hideBaseboard.onValueChanged.AddListener((a) => SetHideBaseboard());
        disableHUD.onValueChanged.AddListener((a) => SetDisableHUD());
        randomEvents.onValueChanged.AddListener((a) => SetRandomEvents());
        smaa.onValueChanged.AddListener((a) => SetSMAA());
        ssaa.onValueChanged.AddListener((a) => SetSSAA());
        ssaa.gameObject.AddComponent<DragEventHandler>().onDragEnded.AddListener(() => SetDelayedSSAA());
        fullscreen.onValueChanged.AddListener((a) => SetFullscreen());
        resolution.onValueChanged.AddListener((a) => SetResolution());
        aoQuality.onValueChanged.AddListener((a) => SetAOQuality());
        ssrQuality.onValueChanged.AddListener((a) => SetSSRQuality());
        bloom.onValueChanged.AddListener((a) => SetBloom());
        bloom.gameObject.AddComponent<DragEventHandler>().onDragEnded.AddListener(() => SetDelayedBloom());
        screenLightColorUpdate.onValueChanged.AddListener((a) => SetScreenLightColorUpdate());
        screenLightBounceQuality.onValueChanged.AddListener((a) => SetScreenLightBounceQuality());
        screenLightShadowQuality.onValueChanged.AddListener((a) => SetScreenLightShadowQuality());
        screenScratches.onValueChanged.AddListener((a) => SetScreenScratches());
        labelResolution.onValueChanged.AddListener((a) => SetLabelResolution());
        labelFallbackResolution.onValueChanged.AddListener((a) => SetLabelFallbackResolution());
        movementMode.onValueChanged.AddListener((a) => SetMovementMode());
        instantaneousAcceleration.onValueChanged.AddListener((a) => SetInstantaneousAcceleration());
        rotationMode.onValueChanged.AddListener((a) => SetRotationMode());
        snapRotation.onValueChanged.AddListener((a) => SetSnapRotationValue());
        smoothRotationSpeed.onValueChanged.AddListener((a) => SetSmoothRotationSpeed());
        invertCameraY.onValueChanged.AddListener((a) => SetInvertCameraY());
        altHandPhysics.onValueChanged.AddListener((a) => SetAltHandPhysics());
        throwInsert.onValueChanged.AddListener((a) => SetThrowInsert());
        playerScale.onValueChanged.AddListener((a) => SetPlayerScale());
        playerScale.gameObject.AddComponent<DragEventHandler>().onDragEnded.AddListener(() => SetDelayedPlayerScale());
        viveTouchMode.onValueChanged.AddListener((a) => SetViveTouchMode());
        startMouseLocked.onValueChanged.AddListener((a) => SetStartMouseLocked());
        // The direction dropdown and the magnitude slider both call SetGunAlignment, which
        // rebuilds the signed value from the two.
        gunAlignmentDirection.onValueChanged.AddListener((a) => SetGunAlignment());
        gunAlignment.onValueChanged.AddListener((a) => SetGunAlignment());
        gunGripTrigger.onValueChanged.AddListener((a) => SetGunGripTrigger());
        gunGripAction.onValueChanged.AddListener((a) => SetGunGripAction());
        gunPointUp.onValueChanged.AddListener((a) => SetGunPointUp());
        gunPointDown.onValueChanged.AddListener((a) => SetGunPointDown());
        gunVibration.onValueChanged.AddListener((a) => SetGunVibration());
        gunTwoHanded.onValueChanged.AddListener((a) => SetGunTwoHanded());
        gunRecoil.onValueChanged.AddListener((a) => SetGunRecoil());

        PopulateResolutions();
    }

    /// <summary>
    /// Runs every frame and copies outside state into the controls. Several assignments here fire
    /// the matching listener, which stores an unchanged value.
    /// </summary>
    private void Update()
    {
        // The guard flag is held only around the toggle write, so SetRealTimeClock ignores this
        // one change. Locking the clock slider is then done here directly.
        if (realTimeClock.isOn != TimeManager.RealTime) {
            realTimeClockIgnoreChange = true;
            realTimeClock.isOn = TimeManager.RealTime;
            SetInteractable(clockTime, !realTimeClock.isOn);
            realTimeClockIgnoreChange = false;
        }
        // Assigning the value here fires SetClockTime. That method returns early in real-time mode
        // and otherwise stores the same time back.
        if (clockTime.value != TimeManager.Time) {
            clockTime.value = TimeManager.Time;
            SetClockText(clockTime.value);
        }
        // Acceleration can be changed outside VR, or in VR when teleport mode is off.
        if (instantaneousAcceleration.interactable != (!PlayerVRSetup.VREnabled || !Settings.TeleportModeUI))
            SetInteractable(instantaneousAcceleration, !PlayerVRSetup.VREnabled || !Settings.TeleportModeUI);
        // Whenever the SSAA slider is at or below 0.5, SMAA is switched off and stored.
        if (smaa.isOn && ssaa.value <= 0.5f) {
            smaa.isOn = false;
            SetSMAA();
        }
        if (previousResolution.width != Screen.width || previousResolution.height != Screen.height)
            DetectResolution();
        // Fullscreen and windowed modes use different resolution lists, so a mode change rebuilds
        // the list. Setting fullscreen.isOn fires SetFullscreen, which does nothing because the
        // toggle already matches Screen.fullScreen.
        if (wasFullscreen != Screen.fullScreen) {
            wasFullscreen = Screen.fullScreen;
            fullscreen.isOn = Screen.fullScreen;
            PopulateResolutions();
        }
        if (season.value != SeasonManager.SavedSeason)
            season.value = SeasonManager.SavedSeason;
        // Only one rotation row is visible at a time, chosen by Settings.SmoothRotation. The
        // parent objects are toggled, so each row's label hides with its slider.
        if (smoothRotationSpeed.transform.parent.gameObject.activeSelf != Settings.SmoothRotation) {
            smoothRotationSpeed.transform.parent.gameObject.SetActive(Settings.SmoothRotation);
            snapRotation.transform.parent.gameObject.SetActive(!Settings.SmoothRotation);
        }
        if (randomEvents.value != Settings.RandomEvents && Settings.RandomEvents >= 0)
            randomEvents.value = Settings.RandomEvents;
        if (disableHUD.isOn != Settings.HideHUD)
            disableHUD.isOn = Settings.HideHUD;
        if (viveTouchMode.interactable != SteamVRInput.IsViveController)
            SetInteractable(viveTouchMode, SteamVRInput.IsViveController);
        // season.interactable marks whether the host-only controls currently match
        // NetworkServer.active, so this block runs only when that state flips. That also keeps the
        // tooltip warning from being appended every frame.
        if (season.interactable != NetworkServer.active) {
            // altHandPhysics is treated as host-only only in VR. Outside VR its slot is null and
            // is skipped.
            foreach (var control in new UnityEngine.UI.Selectable[]{season, randomEvents, gameSpawner, objectSpawner, hideClock, lightUnderDoor, hideBaseboard,  PlayerVRSetup.VREnabled ? altHandPhysics : null}) {
                if (control == null)
                    continue;
                SetInteractable(control, NetworkServer.active);
                // The tooltip is looked up under the control, or else under the control's parent.
                // When not hosting, the warning text is appended; when hosting again, that exact
                // text is removed.
                var tooltip = control.GetComponentInChildren<Tooltip>() ??    control.transform.parent.GetComponentInChildren<Tooltip>();
                if (NetworkServer.active) {
                    tooltip.text.text = tooltip.text.text.Replace("\n\n<color=#ff5555>This can't be changed while you're\na guest in your friend's room.</color>", "");
                }
                else
                    tooltip.text.text += "\n\n<color=#ff5555>This can't be changed while you're\na guest in your friend's room.</color>";
            }
        }
    }


    /// <summary>
    /// Also forwards the state to an InteractableUIController on the same object, if there is one.
    /// Public and static, so other code can lock controls the same way.
    /// </summary>
    public static void SetInteractable(UnityEngine.UI.Selectable selectable, bool interactable) {
        selectable.interactable = interactable;
        var controller = selectable.GetComponent<InteractableUIController>();
        if (controller)
            controller.SetInteractable(interactable);
    }

    /// <summary>
    /// Option 0 is always "Custom". Every other option is written as "WIDTHxHEIGHT", and
    /// DetectResolution and SetResolution match and parse that exact format.
    /// </summary>
    private void PopulateResolutions() {
        resolution.ClearOptions();
        resolution.options.Add(new Dropdown.OptionData("Custom"));
        if (Screen.fullScreen) {
            foreach (var res in GraphicSettingsManager.Resolutions) {
                resolution.options.Add(new Dropdown.OptionData(res.width + "x" + res.height));
            }
        } else {
            // Windowed sizes larger than the display are skipped. For example, 2560x1440 is left
            // out on a 1920x1080 display.
            foreach (var res in GraphicSettingsManager.WindowedResolutions) {
                if (res.width > Screen.currentResolution.width || res.height > Screen.currentResolution.height)
                    continue;
                resolution.options.Add(new Dropdown.OptionData(res.width + "x" + res.height));
            }
        }
        resolution.value = -1;
        // The section label is the first Text under the dropdown's parent, and it names the
        // current mode.
        resolution.transform.parent.GetComponentInChildren<Text>().text = Screen.fullScreen ? "Resolution (Fullscreen)" : "Resolution (Windowed)";
        DetectResolution();
    }

    /// <summary>
    /// Selects the option whose text equals the current window size. If no option matches, it
    /// selects option 0 and writes the size into that option's text, for example "Custom
    /// (1366x768)".
    /// </summary>
    private void DetectResolution() {
        previousResolution.width = Screen.width;
        previousResolution.height = Screen.height;
        int selectedValue = -1;
        bool foundInList = false;
        for (int i = 0; i < resolution.options.Count; i ++) {
            if (resolution.options[i].text == Screen.width + "x" + Screen.height) {
                selectedValue = i;
                foundInList = true;
                break;
            }
        }
        if (foundInList) {
            resolution.options[0].text = "Custom";
        } else {
            selectedValue = 0;
            resolution.options[0].text = "Custom (" + Screen.width + "x" + Screen.height + ")";
            // The caption is set directly because the dropdown may already be on option 0. In that
            // case changing the value would not refresh the caption.
            resolution.captionText.text = resolution.options[0].text;
        }
        // The flag is set only when the value really changes. That way the single listener call it
        // is meant for actually happens and clears it.
        if (resolution.value != selectedValue) {
            ignoreResolution = true;
            resolution.value = selectedValue;
        }
    }

    private void SetRealTimeClock() {
        if (realTimeClockIgnoreChange)
            return;
        TimeManager.RealTime = realTimeClock.isOn;
        SetInteractable(clockTime, !realTimeClock.isOn);
    }

    /// <summary>
    /// While the clock follows real time, slider changes are not stored. Update then pulls the
    /// slider back to TimeManager.Time.
    /// </summary>
    private void SetClockTime() {
        if (TimeManager.RealTime)
            return;
        TimeManager.Time = clockTime.value;
        SetClockText(TimeManager.Time);
    }

    /// <summary>
    /// The time is a fraction of a day. For example, 0.75 shows 18:00, and 1.0 shows 00:00 because
    /// Hours wraps at a full day.
    /// </summary>
    private void SetClockText(float time) {
        var timeSpan = TimeSpan.FromDays(time);
        clockTimeText.text = timeSpan.Hours.ToString("00") + ":" + timeSpan.Minutes.ToString("00");
    }

    private void SetSeason() {
        SeasonManager.SetSeason(season.value);
    }

    private void SetGameSpawner() {
        Settings.StartSpawn = gameSpawner.value;
    }

    private void SetObjectSpawner() {
        Settings.StartSpawnObjects = objectSpawner.isOn;
    }

    private void SetRetroarchVolume()
    {
        // Snaps to 5% steps. For example, 0.33 becomes 33/5 = 6.6, which rounds to 7 and gives
        // 0.35, shown as "35%". Writing the snapped value fires this listener once more, and that
        // second call changes nothing.
        retroarchVolume.value = Mathf.RoundToInt(retroarchVolume.value * 100 / 5f) * 0.05f;
        retroarchVolumeText.text = (retroarchVolume.value * 100).ToString("f0") + "%";
        Settings.RetroarchVolume = retroarchVolume.value;
    }

    private void SetRetroarchDirectionalAudio()
    {
        retroarchDirectionalAudio.value = Mathf.RoundToInt(retroarchDirectionalAudio.value * 100 / 5f) * 0.05f;
        retroarchDirectionalAudioText.text = (retroarchDirectionalAudio.value * 100).ToString("f0") + "%";
        Settings.RetroarchDirectionalAudio = retroarchDirectionalAudio.value;
    }

    private void SetDisableRiftAudio() {
        Settings.DisableRiftHeadphones = disableRiftAudio.isOn;
    }

    /// <summary>
    /// Rounds to one decimal and updates only the label. The value is stored when the drag ends.
    /// </summary>
    private void SetMenuDistance() {
        menuDistance.value = (float)Math.Round(menuDistance.value, 1);
        menuDistanceText.text = menuDistance.value.ToString("f1");
     }

    private void SetDelayedMenuDistance() {
        Settings.MenuDistance = menuDistance.value;
        MainMenu.UpdateDistance();
    }

    /// <summary>
    /// The toggle means "hide", so its state is inverted before storing.
    /// </summary>
    private void SetHideClock() {
        Settings.ShowClock = !hideClock.isOn;
    }

    private void SetLightUnderDoor() {
        Settings.LightUnderDoor = lightUnderDoor.isOn;
        LightUnderDoorController.Show(lightUnderDoor.isOn);
    }

    private void SetHideBaseboard() {
        Settings.HideBaseboard = hideBaseboard.isOn;
        BaseboardController.SetHidden(hideBaseboard.isOn);
    }

    private void SetDisableHUD() {
        Settings.HideHUD = disableHUD.isOn;
    }

    private void SetRandomEvents() {
        Settings.RandomEvents = randomEvents.value;
    }

    private void SetSMAA() {
        Settings.SMAA = smaa.isOn;
        GraphicSettingsManager.SetSMAA(smaa.isOn);
    }

    private void SetSSAA() {
        // Rounds to one decimal, and anything under 0.5 becomes the single 0.25 step. For example,
        // 0.3 rounds to 0.3 and becomes 0.25, shown as "0.25"; 0.46 rounds to 0.5, shown as "0.5".
        ssaa.value = (float)Math.Round(ssaa.value, 1);
        if (ssaa.value < 0.5f)
            ssaa.value = 0.25f;
        ssaaText.text = ssaa.value.ToString(ssaa.value >= 0.5f ? "f1" : "f2");
     }

    private void SetDelayedSSAA() {
        // Outside VR, five drag ends in a row that leave the value equal to the stored one trigger
        // the branch. It lowers the minimum to 0.25, calls GameManager.SecretFound, and locks the
        // slider for 1.5 s. The value is stored in every case.
        if (!PlayerVRSetup.VREnabled && CheckEasterEggClick(Settings.SSAA == ssaa.value)) {
            ssaa.minValue = 0.25f;
            SetInteractable(ssaa, false);
            GameManager.SecretFound();
            CoroutineManager.Instance.Invoke(() => SetInteractable(ssaa, true), 1.5f);
        }
        Settings.SSAA = ssaa.value;
        GraphicSettingsManager.SetSSAALevel(ssaa.value);
    }

    private void SetFullscreen() {
        // In the editor the toggle is forced back off. That write fires this listener again, and
        // the second call returns here too.
        if (Application.isEditor) {
            fullscreen.isOn = false;
            return;
        }
        if (fullscreen.isOn != Screen.fullScreen)
        GraphicSettingsManager.SetFullscreen(fullscreen.isOn);
    }

    private void SetResolution() {
        // Consumes the flag set by DetectResolution, so a selection made in code is never applied
        // as a resolution change.
        if (ignoreResolution) {
            ignoreResolution = false;
            return;
        }
        // Choosing "Custom" applies nothing; it just re-detects the current size and reselects the
        // matching entry.
        if (resolution.value == 0) {
            DetectResolution();
            return;
        }
        // For example, "1920x1080" splits into 1920 and 1080. Text that does not give exactly two
        // integers is ignored. The editor check comes after parsing.
        var res = resolution.options[resolution.value].text.Split('x');
        if (res.Length != 2)
            return;
        if (!int.TryParse(res[0], out var width))
            return;
        if (!int.TryParse(res[1], out var height))
            return;
        if (Application.isEditor)
            return;
        GraphicSettingsManager.SetResolution(width, height);
    }

    private void SetAOQuality() {
        Settings.AO = aoQuality.value;
        GraphicSettingsManager.SetAOQuality(aoQuality.value);
    }

    private void SetSSRQuality() {
        Settings.SSR = ssrQuality.value;
        GraphicSettingsManager.SetSSRQuality(ssrQuality.value);
    }

    /// <summary>
    /// Only rounds and relabels; the bloom intensity is applied when the drag ends.
    /// </summary>
    private void SetBloom() {
        bloom.value = (float)Math.Round(bloom.value, 1);
        bloomText.text = bloom.value.ToString("f1");
    }

    private void SetDelayedBloom() {
        Settings.Bloom = bloom.value;
        GraphicSettingsManager.SetBloomIntensity(bloom.value);
    }

    private void SetScreenLightColorUpdate() {
        Settings.ScreenLightColorUpdate = screenLightColorUpdate.value;
    }

    private void SetScreenLightBounceQuality() {
        Settings.ScreenLightBounceQuality = screenLightBounceQuality.value;
    }

    private void SetScreenLightShadowQuality() {
        Settings.ScreenLightShadowQuality = screenLightShadowQuality.value;
    }

    /// <summary>
    /// Unlike the drag-delayed sliders, scratch intensity is applied and stored on every change, in
    /// 5% steps.
    /// </summary>
    private void SetScreenScratches() {
        screenScratches.value = Mathf.RoundToInt(screenScratches.value * 100 / 5f) * 0.05f;
        screenScratchesText.text = (screenScratches.value * 100).ToString("f0") + "%";
        GraphicSettingsManager.SetScreenScratchesIntensity(screenScratches.value);
        Settings.ScreenScratchesIntensity = screenScratches.value;
    }

    private void SetLabelResolution() {
        Settings.LabelTextureQuality = labelResolution.value;
    }

    private void SetLabelFallbackResolution() {
        Settings.LabelTextFallbackQuality = labelFallbackResolution.value;
    }

    private void SetMovementMode() {
        Settings.TeleportMode = movementMode.value == 0;
    }

    private void SetInstantaneousAcceleration() {
        Settings.InstantaneousAcceleration = instantaneousAcceleration.isOn;
    }

    private void SetRotationMode() {
        Settings.SmoothRotation = rotationMode.value == 1;
    }

    private void SetSnapRotationValue() {
        // Snaps to a multiple of 5. For example, 37 becomes 7.4, rounds to 7, and gives 35.
        // Math.Round rounds halves to even, so 12.5 gives 2.5, rounds to 2, and becomes 10.
        // Writing the snapped value back fires this listener once more with the same result.
        Settings.SnapRotationValue = (int)(5 * Math.Round(snapRotation.value / 5));
        snapRotation.value = Settings.SnapRotationValue;
        snapRotationText.text = Settings.SnapRotationValue.ToString();
    }

    private void SetSmoothRotationSpeed() {
        smoothRotationSpeed.value = (float)Math.Round(smoothRotationSpeed.value, 1);
        smoothRotationSpeedText.text = smoothRotationSpeed.value.ToString("f1");
        Settings.SmoothRotationSpeed = smoothRotationSpeed.value;
    }

    private void SetInvertCameraY() {
        Settings.InvertCameraY = invertCameraY.isOn;
    }

    private void SetAltHandPhysics() {
        // The choice is stored and applied only while hosting. Outside that, toggling has no
        // effect on Settings.
        if (NetworkServer.active) {
            Settings.AltHandPhysics = altHandPhysics.isOn;
            HandGrabber.RefreshHandPhysicsMode();
        }
    }

    private void SetThrowInsert() {
        Settings.ThrowInsert = throwInsert.isOn;
    }

    private void SetPlayerScale() {
        playerScale.value = (float)Math.Round(playerScale.value, 1);
        playerScaleText.text = playerScale.value.ToString("f1");
    }

    private void SetDelayedPlayerScale() {
        // Same five-drag rule as SSAA, but only in VR. It lowers the minimum to 0.2. The applied
        // scale is 0.8 times the stored one, so a stored 1.0 gives 0.8.
        if (PlayerVRSetup.VREnabled && CheckEasterEggClick(Settings.PlayerScale == playerScale.value)) {
            playerScale.minValue = 0.2f;
            SetInteractable(playerScale, false);
            GameManager.SecretFound();
            CoroutineManager.Instance.Invoke(() => SetInteractable(playerScale, true), 1.5f);
        }
        Settings.PlayerScale = playerScale.value;
        PlayerVRSetup.PlayerScale = Settings.PlayerScale * 0.8f;
    }

    /// <summary>
    /// Returns true when this is the fifth call in a row where sameValue is true and each gap is at
    /// most 0.5 s of real time. The first call only sets the timestamp, and each of the next four
    /// increments the count. A true result resets the streak.
    /// </summary>
    private bool CheckEasterEggClick(bool sameValue) {
        if (sameValue && Time.realtimeSinceStartup - lastEggClickTime <= 0.5f) {
            eggClickCount ++;
            if (eggClickCount >= 4) {
                lastEggClickTime = -1;
                eggClickCount = 0;
                return true;
            }
        } else {
            eggClickCount = 0;
        }
        lastEggClickTime = Time.realtimeSinceStartup;
        return false;
    }

    private void SetViveTouchMode() {
        // The dropdown index is cast straight to the enum, so the option order must match the
        // enum's values.
        Settings.ViveTouchMode = (MelreRa.InputManager.ViveTouchMode)viveTouchMode.value;
    }

    private void SetStartMouseLocked() {
        Settings.StartMouseLocked = startMouseLocked.isOn;
    }

    private void SetGunAlignment() {
        // Direction 0 keeps the slider value, and direction 1 negates it. For example, direction 1
        // with 2.5 stores -2.5, while the label still shows 2.5. Stamping ForceShowHandsTime with
        // the current time hands LightgunController the moment of this change.
        var value = gunAlignmentDirection.value == 0 ? gunAlignment.value : -gunAlignment.value;
        gunAlignmentText.text = Mathf.Abs(value).ToString("f1");
        Settings.GunAlignment = value;
        LightgunController.ForceShowHandsTime = Time.realtimeSinceStartup;
    }

    private void SetGunGripTrigger() {
        Settings.GunGripTrigger = gunGripTrigger.value;
    }

    private void SetGunGripAction() {
        Settings.GunGripAction = gunGripAction.value;
    }

    private void SetGunPointUp() {
        Settings.GunPointUp = gunPointUp.value;
    }

    private void SetGunPointDown() {
        Settings.GunPointDown = gunPointDown.value;
    }

    private void SetGunVibration() {
        Settings.GunVibration = gunVibration.isOn;
    }

    private void SetGunTwoHanded() {
        // The toggle means two-handed, while the setting stores one-handed, so the value is
        // inverted.
        Settings.GunOneHanded = !gunTwoHanded.isOn;
    }

    private void SetGunRecoil() {
        // The slider value is truncated to an int before it is stored and shown.
        Settings.GunRecoil = (int)gunRecoil.value;
        gunRecoilText.text = Settings.GunRecoil.ToString();
    }
}
