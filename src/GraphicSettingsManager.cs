/*
 * Applies saved graphics options to the cameras, the post-process volume and global shader values,
 * and manages screen resolution and display mode. Start pushes every stored option through the
 * static setters. Then, once per process and only outside the editor and headless mode, it
 * reconciles the fullscreen or windowed state with Settings. Resolutions are stored as strings
 * through ResolutionToString and ParseResolution. Their refreshRate is used as a mode flag: in
 * fullscreen, 0 means borderless and any other value means exclusive, and in windowed mode 1 means
 * maximized. Window maximizing can be deferred through a static flag that Update consumes, and
 * OnApplicationQuit saves the windowed size.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityStandardAssets.CinematicEffects;
using MadGoat.SSAA;
using System.Collections.Generic;

public class GraphicSettingsManager : MonoBehaviour
{
    /// <summary>
    /// Found lazily by scene search and then cached. SetSSRQuality and SetBloomIntensity reach the
    /// post-process volume through it, so they need a manager in the scene.
    /// </summary>
    private static GraphicSettingsManager _instance = null;
    public static GraphicSettingsManager Instance
    {
        get
        {
            if (_instance == null)
                _instance = FindObjectOfType<GraphicSettingsManager>();

            return _instance;
        }
    }

    #region

    /// <summary>
    /// Static, so it survives scene reloads: the resolution setup in Start runs at most once per
    /// process, even when later managers start.
    /// </summary>
    private static bool ResolutionInited = false;

    /// <summary>
    /// Filled on first use by ParseResolution from the monitor's modes, one entry per width and
    /// height pair. Fullscreen strings are checked against this list.
    /// </summary>
    public static List<Resolution> Resolutions = new List<Resolution>() { };
    public static List<Resolution> WindowedResolutions = new List<Resolution>
    {
        new Resolution(){ width = 640, height = 480,   },
        new Resolution(){ width = 800, height = 600,   },
        new Resolution(){ width = 1024, height = 768,  },
        new Resolution(){ width = 1280, height = 720,  },
        new Resolution(){ width = 1366, height = 768,  },
        new Resolution(){ width = 1440, height = 900,  },
        new Resolution(){ width = 1600, height = 900,  },
        new Resolution(){ width = 1680, height = 1050, },
        new Resolution(){ width = 1920, height = 1080, },
        new Resolution(){ width = 1920, height = 1200, },
        new Resolution(){ width = 2048, height = 1152, },
        new Resolution(){ width = 2560, height = 1440, },
        new Resolution(){ width = 2560, height = 1600, },
        new Resolution(){ width = 2880, height = 1620, },
        new Resolution(){ width = 3200, height = 1800, },
        new Resolution(){ width = 3840, height = 2160, },
        new Resolution(){ width = 3840, height = 2400, },
    };

    /// <summary>
    /// Set when a window must be maximized after a pending resolution change. Update calls
    /// WindowManager.Maximize on a later frame and clears it.
    /// </summary>
    private static bool shouldMaximize = false;

    #endregion

    /// <summary>
    /// Profile source for SSR and Bloom; it must be assigned before those setters run.
    /// </summary>
    public PostProcessVolume volume;

    /// <summary>
    /// The graphics options are applied before the editor, once-only and headless guards, so they
    /// take effect in every case.
    /// </summary>
    private void Start()
    {
        // Graphics options
        SetSSAALevel(Settings.SSAA);
        SetSMAA(Settings.SMAA);
        SetSSRQuality(Settings.SSR);
        SetAOQuality(Settings.AO);
        SetBloomIntensity(Settings.Bloom);
        SetScreenScratchesIntensity(Settings.ScreenScratchesIntensity);

        if (Application.isEditor)
            return;

        if (ResolutionInited)
            return;

        if (GameManager.isHeadless)
            return;

        ResolutionInited = true;

        // Resolution
        if (Screen.fullScreen)
        {
            PlayerController.SetLockedCursor(true);

            // VR forces a window at the saved windowed size. A saved flag of 1 defers the maximize
            // to Update.
            if (PlayerVRSetup.VREnabled)
            {
                // VR can only be in a window
                Screen.SetResolution(Settings.WindowedScreenResolution.width, Settings.WindowedScreenResolution.height, FullScreenMode.Windowed, 60);

                if (Settings.WindowedScreenResolution.refreshRate == 1)
                    shouldMaximize = true;
            }
            else
            {
                // Keeps the desktop's current resolution and takes only the borderless or
                // exclusive choice from the saved fullscreen entry.
                FullScreenMode mode = (Settings.FullScreenResolution.refreshRate == 0) ? FullScreenMode.FullScreenWindow : FullScreenMode.ExclusiveFullScreen;
                Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, mode, 60);
                SetVsyncMode(mode == FullScreenMode.ExclusiveFullScreen);

                // Update the resolution in case we're fullscreen at a different one (for example, when the window got too large on top of a smaller monitor)
                if (Settings.FullScreenResolution.width != Screen.currentResolution.width || Settings.FullScreenResolution.height != Screen.currentResolution.height)
                {
                    // Adopts the actual size but keeps the saved mode flag. For example, a saved
                    // 2560x1440 with flag 1 on a 1920x1080 display becomes 1920x1080 with flag 1.
                    Resolution resolution = Screen.currentResolution;
                    resolution.refreshRate = Settings.FullScreenResolution.refreshRate;
                    Settings.FullScreenResolution = resolution;
                }
            }
        }
        else
        {
            // The window was maximized at the last quit, so it is restored right away.
            if (Settings.WindowedScreenResolution.refreshRate == 1)
                WindowManager.Maximize();

            SetVsyncMode(false);
        }
    }

    public void Update()
    {
        if (Application.isEditor)
            return;

        if (GameManager.isHeadless)
            return;

        if (shouldMaximize)
        {
            WindowManager.Maximize();
            shouldMaximize = false;
        }

        // Alt+Enter toggles fullscreen only while GameSystem.ControlledSystem is null. GetKeyDown
        // fires once per press of Return.
        if (GameSystem.ControlledSystem == null)
            if (Input.GetKeyDown(KeyCode.Return) && Input.GetKey(KeyCode.LeftAlt))
                SetFullscreen(!Screen.fullScreen);
    }

    #region Resolution/display mode stuff

    /// <summary>
    /// Applies the size in the current mode and saves it to that mode's slot. Fullscreen keeps its
    /// saved mode flag, while windowed resets the flag to 0, meaning not maximized.
    /// </summary>
    public static void SetResolution(int width, int height)
    {
        if (GameManager.isHeadless)
            return;

        if (Screen.fullScreen)
        {
            FullScreenMode mode = (Settings.FullScreenResolution.refreshRate == 0) ? FullScreenMode.FullScreenWindow : FullScreenMode.ExclusiveFullScreen;
            Screen.SetResolution(width, height, mode, 60);
            SetVsyncMode(mode == FullScreenMode.ExclusiveFullScreen);
            Settings.FullScreenResolution = new Resolution() { width = width, height = height, refreshRate = Settings.FullScreenResolution.refreshRate }; // save
        }
        else
        {
            Screen.SetResolution(width, height, FullScreenMode.Windowed, 60);
            SetVsyncMode(false);
            Settings.WindowedScreenResolution = new Resolution() { width = width, height = height, refreshRate = 0 }; // save
        }
    }

    public static void SetFullscreen(bool fullscreen)
    {
        if (GameManager.isHeadless)
            return;

        // Takes the saved resolution of the mode opposite to the current one. This fits callers
        // such as Update that pass the negation of Screen.fullScreen.
        Resolution resolution = (Screen.fullScreen) ? Settings.WindowedScreenResolution : Settings.FullScreenResolution;
        FullScreenMode mode;

        if (fullscreen)
        {
            mode = (resolution.refreshRate == 0) ? FullScreenMode.FullScreenWindow : FullScreenMode.ExclusiveFullScreen;
            PlayerController.SetLockedCursor(true);
        }
        else
        {
            mode = FullScreenMode.Windowed;
            // The cursor stays locked when Settings.StartMouseLocked is set.
            if (!Settings.StartMouseLocked) PlayerController.SetLockedCursor(false);

            if (resolution.refreshRate == 1)
                shouldMaximize = true;
        }

        Screen.SetResolution(resolution.width, resolution.height, mode, 60);
        SetVsyncMode(mode == FullScreenMode.ExclusiveFullScreen);
    }

    /// <summary>
    /// In VR this scales the eye textures; otherwise it sets the SSAA render scale and picks a
    /// downsampling filter. For example, 0.5 gives point, 0.75 gives bilinear, and 1.0 or above
    /// turns downsampling settings off.
    /// </summary>
    public static void SetSSAALevel(float level)
    {
        if (PlayerVRSetup.VREnabled)
        {
            UnityEngine.XR.XRSettings.eyeTextureResolutionScale = level;
        }
        else
        {
            MadGoatSSAA.SetAllAsScale(level);

            if (level <= 0.5f)
                MadGoatSSAA.SetAllDownsamplingSettings(Filter.POINT, 0, 0.5f);
            else if (level < 1.0f)
                MadGoatSSAA.SetAllDownsamplingSettings(Filter.BILINEAR, 0, 0.5f);
            else
                MadGoatSSAA.SetAllDownsamplingSettings(false);
        }

        // Shaders see at least 0.98: a level of 0.5 sends 0.98, and 1.5 sends 1.5.
        Shader.SetGlobalFloat("_SSAALevel", Mathf.Max(0.98f, level));
    }

    /// <summary>
    /// VR toggles the AntiAliasing component on the eye camera, and otherwise switches the
    /// PostProcessLayer mode. A missing component leaves things unchanged.
    /// </summary>
    public static void SetSMAA(bool enabled)
    {
        if (PlayerVRSetup.VREnabled)
        {
            var eyeAA = PlayerVRSetup.PlayerCamera.GetComponent<AntiAliasing>();
            if (eyeAA)
                eyeAA.enabled = enabled;
        }
        else
        {
            var aa = PlayerVRSetup.PlayerCameraRenderer.GetComponent<PostProcessLayer>();
            if (aa)
                aa.antialiasingMode = enabled ? PostProcessLayer.Antialiasing.SubpixelMorphologicalAntialiasing : PostProcessLayer.Antialiasing.None;
        }
    }

    public static void SetSSRQuality(int quality)
    {
        // Quality 0 disables SSR, and higher values pick the preset at index quality-1, so 3
        // selects preset 2. A profile without SSR is left unchanged.
        int qual = quality - 1;
        ScreenSpaceReflections ssr = null;
        if (Instance.volume.profile.TryGetSettings(out ssr))
        {
            if (qual < 0)
            {
                ssr.active = false;
            }
            else
            {
                ssr.active = true;
                // The override state must be set, or the volume does not apply this preset value.
                ssr.preset.overrideState = true;
                ssr.preset.value = new ScreenSpaceReflectionPresetParameter()
                {
                    value = (ScreenSpaceReflectionPreset)qual
                };
            }
        }
    }

    public static void SetAOQuality(int quality)
    {
        var ao = PlayerVRSetup.PlayerCameraRenderer.GetComponent<AmplifyOcclusionEffect>();
        if(ao != null)
        {
            // Levels 0 to 4, where 0 disables the effect. At levels 1, 3 and 4, VR uses one
            // sample-count step lower; at level 2 it also downsamples. Other values leave the
            // effect as it was.
            switch(quality)
            {
                case 0:
                    ao.enabled = false;
                    break;
                case 1:
                    ao.enabled = true;
                    ao.Downsample = true;
                    ao.SampleCount = PlayerVRSetup.VREnabled ? AmplifyOcclusion.SampleCountLevel.Low : AmplifyOcclusion.SampleCountLevel.Medium;
                    break;
                case 2:
                    ao.enabled = true;
                    ao.Downsample = PlayerVRSetup.VREnabled;
                    ao.SampleCount = AmplifyOcclusion.SampleCountLevel.Medium;
                    break;
                case 3:
                    ao.enabled = true;
                    ao.Downsample = false;
                    ao.SampleCount = PlayerVRSetup.VREnabled ? AmplifyOcclusion.SampleCountLevel.Medium : AmplifyOcclusion.SampleCountLevel.High;
                    break;
                case 4:
                    ao.enabled = true;
                    ao.Downsample = false;
                    ao.SampleCount = PlayerVRSetup.VREnabled ? AmplifyOcclusion.SampleCountLevel.High : AmplifyOcclusion.SampleCountLevel.VeryHigh;
                    break;
                default:
                    break;
            }
        }
    }

    public static void SetBloomIntensity(float intensity)
    {
        UnityEngine.Rendering.PostProcessing.Bloom bloom;
        if (Instance.volume.profile.TryGetSettings(out bloom))
        {
            bloom.active = (intensity > 0f);
            // Diffusion spans 2 to 8 as intensity goes from 0 to 2, clamped at the ends. An
            // intensity of 1 gives 5.
            bloom.diffusion.value = Mathf.Lerp(2f, 8f, intensity / 2f);
        }
    }

    public static void SetScreenScratchesIntensity(float intensity)
    {
        // Higher intensity gives lower global smoothness: 0.3 gives 0.7, and values above 1 give
        // 0.
        Shader.SetGlobalFloat("_ScreenSmoothnessGlobal", Mathf.Clamp01(1 - intensity));
    }

    public static string ResolutionToString(Resolution resolution, bool fullscreen)
    {
        // The suffix depends on the mode and is added only when the flag is 1. For example,
        // 1920x1080 gives "1920x1080e" in fullscreen and "1920x1080m" in windowed mode.
        string fsChar = fullscreen ? "e" : "m";
        return resolution.width + "x" + resolution.height + (resolution.refreshRate == 1 ? fsChar : "");
    }

    public static Resolution ParseResolution(string res, bool fullscreen)
    {
        try
        {
            // Done once: a repeated width and height at a different refresh rate is skipped, and
            // each entry is stored with refreshRate 60.
            if (Resolutions.Count <= 0)
                foreach (Resolution resolution in Screen.resolutions)
                    if (Resolutions.FindIndex((Resolution newRes) => { return newRes.width == resolution.width && newRes.height == resolution.height; }) < 0)
                        Resolutions.Add(new Resolution() { width = resolution.width, height = resolution.height, refreshRate = 60 });

            if (string.IsNullOrEmpty(res))
                throw new System.Exception("nulled + empty");

            // Only the current mode's suffix is stripped. "1080m" parsed as fullscreen fails
            // int.Parse and falls to the defaults.
            bool maximized = res.EndsWith(fullscreen ? "e" : "m");
            if (maximized)
                res = res.Substring(0, res.Length - 1);

            string[] parts = res.Split('x');
            if (parts.Length != 2)
                throw new System.Exception("length not enough");

            int width = int.Parse(parts[0]);
            int height = int.Parse(parts[1]);

            // Fullscreen sizes must match a mode the monitor reports; windowed sizes are not
            // checked.
            if (fullscreen)
            {
                bool found = false;
                foreach (Resolution resolution in Resolutions)
                {
                    if (resolution.width == width && resolution.height == height)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                    throw new System.Exception("not found in list");
            }

            return new Resolution() { width = width, height = height, refreshRate = maximized ? 1 : 0 };
        }
        catch (System.Exception)
        {
            // Any failure (empty, malformed or unlisted) returns flag 0. Fullscreen gets the
            // desktop resolution, windowed-while-fullscreen gets 1600x900, and windowed gets the
            // current window size.
            return fullscreen ? new Resolution() { width = Screen.currentResolution.width, height = Screen.currentResolution.height, refreshRate = 0 }
                              : Screen.fullScreen ? new Resolution() { width = 1600, height = 900, refreshRate = 0 }
                                                  : new Resolution() { width = Screen.width, height = Screen.height, refreshRate = 0 };
        }
    }

    public static void SetVsyncMode(bool exclusiveFullscreen)
    {
        if (Application.isEditor || PlayerVRSetup.VREnabled)
            return;

        if (GameManager.isHeadless)
            return;

        // Settings.VSync -1 always turns vsync off. Otherwise vsync is on for VSync 1, for
        // exclusive fullscreen, or for displays at 62 Hz or less. For example, 144 Hz borderless
        // with VSync 0 runs without vsync.
        QualitySettings.vSyncCount = (Screen.currentResolution.refreshRate <= 62 || exclusiveFullscreen || Settings.VSync == 1) && Settings.VSync != -1 ? 1 : 0;
    }

    private void OnApplicationQuit()
    {
        if (Application.isEditor)
            return;

        // Only a windowed quit is saved. The window is un-maximized first, and flag 1 records the
        // maximize so the next Start restores it.
        if (!Screen.fullScreen)
        {
            bool maximized = WindowManager.IsMaximized();
            if (maximized) WindowManager.Maximize(false); // un-maximize window before closing

            Settings.WindowedScreenResolution = new Resolution() { width = Screen.width, height = Screen.height, refreshRate = maximized ? 1 : 0 };
        }
    }

    #endregion

}
