/*
 * Runs a networked TV screen: it finds the screen and bezel meshes and gives them one per-instance
 * copy of a shared screen material. On clients it adds the receiver, overlay, lightgun and UV
 * components and builds lights that follow the picture. Power and volume are Mirror SyncVars
 * changed through commands that need no authority; the power hook restarts a 0-to-1 switch
 * animation that Update advances, and the curves drive stretch, emission, light intensity and the
 * sound gain multiplier. The OnTextureShare methods switch between the live picture and an off
 * texture and recompute the aspect stretch. Two coroutines keep light strength in step with the
 * object's scale and send four pan gains to the running retroarch. A static list of enabled
 * instances lets static helpers dim, restore, rate or requalify every screen's lights at once.
 */
using MelreRa.InputManager;
using Mirror;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.Rendering;

[SelectionBase]
public class ScreenController : NetworkBehaviour, ISwitchable
{
	/// <summary>
	/// Selects which curve set UpdateTVSwitchAnimation evaluates.
	/// </summary>
	private enum TvState
	{
		TurningOn,
		TurningOff
	}

	/// <summary>
	/// Slots for the halving chain in GetBlitTexture; ten slots cap the chain at ten levels.
	/// </summary>
	private RenderTexture[] screenRT = new RenderTexture[10];
	/// <summary>
	/// Every enabled instance, kept by OnEnable and OnDisable; the static light helpers iterate it.
	/// </summary>
	public static List<ScreenController> screenControllers = new List<ScreenController>();
	[NonSerialized]
	public List<GameObject> screens = new List<GameObject>();
	/// <summary>
	/// Set by DisableLights and cleared by RestoreLights, so repeated calls of either act only once
	/// per pair.
	/// </summary>
	public static bool lightSaved = false;
	/// <summary>
	/// Pan gains used with directional audio off: slots 0 and 3 get 1.2 and the cross terms 0;
	/// UpdateSoundPosition lerps from these toward the positional gains.
	/// </summary>
	private static float[] noPan = new float[]
	{
		1.2f,
		0f,
		0f,
		1.2f
	};
	/// <summary>
	/// Shared assets, loaded from Resources the first time any instance needs them.
	/// </summary>
	private static Material mainScreenMaterial;
	private static Texture2D noiseTexture;
	private static Texture2D darkGrayTexture;
	private ScreenReceiver screenReceiver;
	private ScreenOverlayController overlayController;
	[NonSerialized]
	public bool receivingTexture;
	[NonSerialized]
	public Material screenMaterial;
	[NonSerialized]
	public FilterMode filterMode;
	[NonSerialized]
	public Retroarch retroarch;
	[NonSerialized]
	public LightgunTarget lightgunTarget;
	[SyncVar(hook = "OnTvOnChanged")]
	[NonSerialized]
	public bool tvOn = false;
	[NonSerialized]
	[SyncVar(hook = "OnVolumeChanged")]
	public float volume = 1f;
	private static TVCurves tvCurves;
	[SerializeField]
	private Texture2D offTexture;
	[SerializeField]
	private Pixel.PixelMode pixelMode = Pixel.PixelMode.TV_SlotMask;
	[SerializeField]
	private string aspectRatio = "4:3";
	[SerializeField]
	private float maxScratches = 1f;
	[SerializeField]
	private float glassThickness = 1f;
	[SerializeField]
	private bool enableBezel = true;
	/// <summary>
	/// Stays -1 until OnStartClient, which keeps Update idle; 0 to 1 while animating. The 0.9999
	/// start lets a single frame finish the animation, so the end state appears at once.
	/// </summary>
	private float tvSwitchAnimationTime = -1f;
	private Vector2 screenStretch;
	private Vector2 overscan;
	/// <summary>
	/// Per-axis scale set in OnTextureShareChange and reset to one in EnableOffTexture.
	/// </summary>
	private Vector2 aspectRatioMultiplier = Vector2.one;
	private float screenAspectRatio = 1.3333334f;
	/// <summary>
	/// Runs 0.1 to 1 from the screen's size in UpdateLightScale; scales the screen and ambient
	/// light intensity.
	/// </summary>
	private float lightScale = 1f;
	private bool isNoiseTexture;
	/// <summary>
	/// Set when sharing stops and cleared on restart or switch; the late check in
	/// DelayedEnableOffTexture only switches while it is still set.
	/// </summary>
	private bool tempDisabling;
	private Texture2D screenTexture;
	private WaitForSecondsRealtime soundUpdateWait = new WaitForSecondsRealtime(0.05f);
	private WaitForSecondsRealtime lightScaleUpdateWait = new WaitForSecondsRealtime(0.16f);
	private Transform playerHead;
	private Transform[] speakers;
	/// <summary>
	/// Follows the switch light curves, so sound fades with the picture; zero leaves the pan gains
	/// at zero.
	/// </summary>
	private float volumePowerMultiplier;
	private Color offColor = Color.gray;
	/// <summary>
	/// Last pan gains sent; writing -1 to slot 0 marks them stale so the next sound pass sends
	/// again.
	/// </summary>
	private float[] lastPan = new float[4];
	private float soundMaxVolume = 1f;
	private bool _scanlines;
	private Color _lightColor = Color.black;
	private float _lightIntensity;
	private string _sharingName;
	private ScreenUV screenUV;
	private Light screenLight;
	private Light bezelLight;
	private Light ambientLight;
	private ScreenController.TvState tvState = ScreenController.TvState.TurningOff;
	private GameObject bezelMesh;
	private Selectable selectable;
	/// <summary>
	/// Sets the SyncVar directly rather than going through CmdSetTVOn.
	/// </summary>
	public bool Switched { get{ return tvOn; } set{ tvOn = value; } }
	public GameSystem connectedGameSystem;
	/// <summary>
	/// Without a material, only the stored value changes.
	/// </summary>
	public bool Scanlines
	{
		get
		{
			return this._scanlines;
		}
		set
		{
			this._scanlines = value;
			if (this.screenMaterial != null)
			{
				this.screenMaterial.SetKeywordEnabled("SCANLINE_MODE", this._scanlines);
			}
		}
	}
	/// <summary>
	/// Pushes the color to each light that exists; a missing light is skipped.
	/// </summary>
	public Color LightColor
	{
		get
		{
			return this._lightColor;
		}
		set
		{
			this._lightColor = value;
			if (this.screenLight)
			{
				this.screenLight.color = value;
			}
			if (this.bezelLight)
			{
				this.bezelLight.color = value;
			}
			if (this.ambientLight)
			{
				this.ambientLight.color = value;
			}
		}
	}
	/// <summary>
	/// Screen light is scaled by lightScale, bezel by 3 alone, ambient by lightScale times 0.1;
	/// e.g. value 2 with lightScale 0.5 gives 1, 6 and 0.1.
	/// </summary>
	public float LightIntensity
	{
		get
		{
			return this._lightIntensity;
		}
		set
		{
			this._lightIntensity = value;
			if (this.screenLight)
			{
				this.screenLight.intensity = value * this.lightScale;
			}
			if (this.bezelLight)
			{
				this.bezelLight.intensity = value * 3f;
			}
			if (this.ambientLight)
			{
				this.ambientLight.intensity = value * this.lightScale * 0.1f;
			}
		}
	}
	/// <summary>
	/// Needs a texture being received, power on, a receiver, and that receiver actually receiving.
	/// </summary>
	public bool IsRenderingLight
	{
		get
		{
			return this.receivingTexture && this.tvOn && this.screenReceiver != null && this.screenReceiver.receiving;
		}
	}
	public bool HasScreen
	{
		get
		{
			return this.screens.Count > 0;
		}
	}
	/// <summary>
	/// Before OnStartClient there is no receiver, so OnStartClient copies the stored name across
	/// later.
	/// </summary>
	public string SharingName
	{
		get
		{
			return this._sharingName;
		}
		set
		{
			this._sharingName = value;
			if (this.screenReceiver)
			{
				this.screenReceiver.SharingName = value;
			}
			this.lastPan[0] = -1f;
		}
	}
	public Vector2 UVScale
	{
		get
		{
			return this.overscan * this.aspectRatioMultiplier;
		}
	}
	public bool IsRenderingNoise
	{
		get
		{
			return this.isNoiseTexture && !this.receivingTexture;
		}
	}

	private void Awake()
	{
		this.SetupScreenMaterial();
	}
	/// <summary>
	/// Matches children whose lowercase name starts with "screen_mesh" and whose mesh is readable,
	/// plus the first "bezel_mesh". All screens share one copy of the base material, so the
	/// settings made here stay with this TV.
	/// </summary>
	public void SetupScreenMaterial()
	{
		List<MeshRenderer> screenRenderers = new List<MeshRenderer>();
		MeshRenderer[] meshRenderers = base.GetComponentsInChildren<MeshRenderer>();
		for (int i = 0; i < meshRenderers.Length; i++)
		{
			MeshRenderer meshRenderer = meshRenderers[i];
			// A renderer with no MeshFilter or mesh yields null, which fails the == true test.
			if (meshRenderer.name.ToLower().StartsWith("screen_mesh") && meshRenderer.GetComponent<MeshFilter>()?.sharedMesh?.isReadable == true)
			{
				this.screens.Add(meshRenderer.gameObject);
				screenRenderers.Add(meshRenderer);
			}
			if (this.bezelMesh == null && meshRenderer.name.ToLower() == "bezel_mesh")
			{
				this.bezelMesh = meshRenderer.gameObject;
			}
		}
		if (screenRenderers.Count > 0)
		{
			if (mainScreenMaterial == null)
			{
				mainScreenMaterial = Resources.Load<Material>("Materials/Screen");
			}
			this.screenMaterial = new Material(mainScreenMaterial);
			foreach (MeshRenderer screenRenderer in screenRenderers)
			{
				screenRenderer.sharedMaterial = this.screenMaterial;
			}
			this.overscan = (this.enableBezel ? new Vector2(1.02f, 1.02f) : new Vector2(1.005f, 1.005f));
			// maxScratches is clamped to 0.1..1, so smoothness runs 0.9..0; e.g. 0.3 gives 0.7.
			this.screenMaterial.SetFloat("_ScreenSmoothness", 1f - Mathf.Clamp(this.maxScratches, 0.1f, 1f));
			this.screenMaterial.SetFloat("_GlassThickness", Mathf.Clamp(this.glassThickness, 0f, 10f));
			this.screenMaterial.SetKeywordEnabled("BEZEL_MODE", this.enableBezel);
		}
	}

	/// <summary>
	/// Order matters here: UV components must exist before CreateScreenLights reads screenUV.data,
	/// and filterMode is read from the LCD_MODE keyword only after Pixel.SetupMaterial has run.
	/// </summary>
	public override void OnStartClient()
	{
		if (this.HasScreen)
		{
			// Runs backward so screenUV ends up holding the component on screens[0], which
			// CreateScreenLights uses.
			for (int i = this.screens.Count - 1; i >= 0; i--)
			{
				this.screenUV = this.screens[i].AddComponent<ScreenUV>();
				this.lightgunTarget = this.screens[i].AddComponent<LightgunTarget>();
				this.lightgunTarget.screenController = this;
			}
			this.overlayController = base.gameObject.AddComponent<ScreenOverlayController>();
			this.overlayController.Init(this.screenMaterial);
			this.CreateScreenLights();
			Pixel.SetupMaterial(this.screenMaterial, this.pixelMode);
			this.filterMode = (this.screenMaterial.IsKeywordEnabled("LCD_MODE") ? FilterMode.Point : FilterMode.Trilinear);
			// With no off texture assigned, LCD-style screens get dark gray and the rest get
			// scrolling noise with a gray light.
			if (this.offTexture == null)
			{
				if (this.filterMode == FilterMode.Point)
				{
					if (darkGrayTexture == null)
					{
						darkGrayTexture = Resources.Load<Texture2D>("Textures/dark_gray");
					}
					this.offTexture = darkGrayTexture;
				}
				else
				{
					if (noiseTexture == null)
					{
						noiseTexture = Resources.Load<Texture2D>("Textures/tv_noise");
					}
					this.offTexture = noiseTexture;
					this.offColor = Color.gray;
					this.isNoiseTexture = true;
				}
			}
			if (!this.isNoiseTexture && offTexture.isReadable)
			{
				// Reads the first pixel of the smallest mip level; with a full mip chain that
				// level is 1x1, with no mips it is the first pixel of the full texture.
				this.offColor = offTexture.GetPixels32(offTexture.mipmapCount - 1)[0];
			}
			this.screenReceiver = base.gameObject.AddComponent<ScreenReceiver>();
			this.screenReceiver.screenController = this;
			this.screenReceiver.SharingName = this.SharingName;
			this.screenReceiver.Texture = this.offTexture;
			if (!GameManager.isHeadless)
			{
				base.StartCoroutine(UpdateLightScale());
			}
		}
		this.playerHead = PlayerVRSetup.PlayerCamera.transform;
		this.soundMaxVolume = (PlayerVRSetup.VREnabled ? 0.2f : this.soundMaxVolume);
		this.speakers = new Transform[2];
		// Speakers fall back to their parent when the named child is missing, so both channels
		// then share one position.
		Transform speakerParent = (this.HasScreen ? this.screens[0].transform : base.transform);
		this.speakers[0] = (speakerParent.Find("left_speaker") ?? speakerParent);
		this.speakers[1] = (speakerParent.Find("right_speaker") ?? speakerParent);
		if (!GameManager.isHeadless)
		{
			base.StartCoroutine(UpdateSoundPosition());
		}
		this.selectable = base.GetComponentInChildren<Selectable>();
		this.screenStretch = Vector2.one;
		// "16:9" parses to about 1.778; anything else, including "0:3", goes to
		// Settings.ParseFloat.
		if (!string.IsNullOrEmpty(aspectRatio))
		{
			string[] parts = aspectRatio.Split(':');
			if (parts.Length == 2 && int.TryParse(parts[0], out int x) && int.TryParse(parts[1], out int y) && x > 0 && y > 0)
			{
				screenAspectRatio = (float) x / y;
			}
			else
			{
				screenAspectRatio = Settings.ParseFloat(aspectRatio, 1.3333334f, 0.1f, 10f);
			}
		}
		if (!tvCurves)
		{
			tvCurves = Resources.Load<TVCurves>("Curves/TVCurves");
		}
		if (this.powerSwitchSound != null){
			audioSource = GetComponent<AudioSource>();
			if (audioSource == null) {
				audioSource = gameObject.AddComponent<AudioSource>();
			}
		}
		SetPowerLight(false);
		// A client that is not the host and receives tvOn already set runs the hook itself, so the
		// screen starts on.
		this.tvSwitchAnimationTime = 0.9999f;
		if (base.isClientOnly && this.tvOn)
		{
			this.OnTvOnChanged(true, true);
		}
	}
	private void OnEnable()
	{
		if (!screenControllers.Contains(this))
		{
			screenControllers.Add(this);
		}
	}

	private void OnDisable()
	{
		if (screenControllers.Contains(this))
		{
			screenControllers.Remove(this);
		}
	}

	/// <summary>
	/// Input is read only with no controlled system and this TV selected or carried. Volume changes
	/// by 0.01 each frame a button is held.
	/// </summary>
	private void Update()
	{
		if (this.tvSwitchAnimationTime < 0f)
		{
			return;
		}
		if (GameSystem.ControlledSystem == null && (SelectableManager.SelectedObject == base.gameObject || ObjectGrabber.carriedObject == base.gameObject)) {
			// A press during the switch animation is ignored until it reaches 1.
			if (PlayerController.ToggleTVPressed && this.tvSwitchAnimationTime >= 1f)
			{
				this.TVToggle(!this.tvOn);
			}
			if (this.tvOn && !InputManager.GetButton(Button.UberModifier))
			{
				if (InputManager.GetButton(Button.VolumeUp))
				{
					this.CmdChangeVolume(0.01f);
				}
				else if (InputManager.GetButton(Button.VolumeDown))
				{
					this.CmdChangeVolume(-0.01f);
				}
			}
		}
		if (this.tvSwitchAnimationTime < 1f)
		{
			this.UpdateTVSwitchAnimation();
		}
		if (!this.receivingTexture && (this.tvOn || this.tvSwitchAnimationTime < 1f))
		{
			if (this.isNoiseTexture)
			{
				Vector2 noiseOffset = new Vector2(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f));
				this.screenMaterial?.SetTextureOffset("_EmissionMap", noiseOffset);
			}
			this.LightColor = this.offColor;
		}
		// wasPoweredOn holds last frame's tvOn, so the power light changes only on an edge.
		if (this.tvOn != this.wasPoweredOn)
		{
			this.SetPowerLight(this.tvOn);
		}
		this.wasPoweredOn = this.tvOn;
	}

	/// <summary>
	/// When the system uses its embedded screen, the TV follows the system's power: a request that
	/// differs from IsOn is dropped.
	/// </summary>
	public void TVToggle(bool turnOn)
	{
		if (this.connectedGameSystem && this.connectedGameSystem.IsUsingEmbeddedScreen && this.connectedGameSystem.SystemState.IsOn != turnOn)
		{
			return;
		}
		this.CmdSetTVOn(turnOn);
	}

	[Command(ignoreAuthority = true)]
	public void CmdSetTVOn(bool turnOn)
	{
		tvOn = turnOn;
	}
	/// <summary>
	/// LCD screens and level loads skip to the animation's end; skipped turn-ons show full emission
	/// now, animated ones start black so the curve fades them in.
	/// </summary>
	private void OnTvOnChanged(bool wasOn, bool turnOn)
	{
		this.tvSwitchAnimationTime = ((NetworkPlayer.JustLoadedLevel || this.filterMode == FilterMode.Point) ? 0.9999f : 0f);
		this.tvState = (turnOn ? ScreenController.TvState.TurningOn : ScreenController.TvState.TurningOff);
		if (turnOn)
		{
			this.screenMaterial?.SetColor("_EmissionColor", (this.tvSwitchAnimationTime > 0.5) ? Color.white : Color.black);
		}
		if (!NetworkPlayer.JustLoadedLevel)
		{
			this.PlayButtonSoundLocal();
		}
	}

	/// <summary>
	/// Clamps to 0..2; e.g. 1.995 + 0.01 gives 2.
	/// </summary>
	[Command(ignoreAuthority = true)]
	private void CmdChangeVolume(float delta)
	{
		volume = Mathf.Clamp(volume + delta, 0f, 2f);
	}

	private void OnVolumeChanged(float oldVolume, float newVolume)
	{
		if (!NetworkPlayer.JustLoadedLevel)
		{
			this.overlayController?.SetVolume(this.volume + 0.001f);
		}
	}

	/// <summary>
	/// Runs on the server and relays the sound to every client.
	/// </summary>
	[Command(ignoreAuthority = true)]
	public void CmdPlayButtonSound()
	{
		RpcPlayButtonSound();
	}
	[ClientRpc]
	private void RpcPlayButtonSound()
	{
		PlayButtonSoundLocal();
	}
	public void PlayButtonSoundLocal()
	{
		if (powerSwitchSound != null)
		{
			audioSource?.PlayOneShot(powerSwitchSound);
		}
	}

	/// <summary>
	/// The first matching action wins. PowerOn uses forward as the target state, and VolumeUp steps
	/// by 0.2 in forward's direction; each volume gesture plays the button sound everywhere.
	/// </summary>
	public void OnGestureMessage(FingerGestureMessage message)
	{
		if (message.Validate(GestureActionType.PowerOn))
		{
			this.TVToggle(message.forward);
			return;
		}
		if (message.Validate(GestureActionType.PowerOff))
		{
			this.TVToggle(false);
			return;
		}
		if (message.Validate(GestureActionType.TogglePower))
		{
			this.TVToggle(!this.tvOn);
			return;
		}
		if (message.Validate(GestureActionType.VolumeUp))
		{
			this.CmdChangeVolume(message.forward ? 0.2f : -0.2f);
			CmdPlayButtonSound();
			return;
		}
		if (message.Validate(GestureActionType.VolumeDown))
		{
			this.CmdChangeVolume(-0.2f);
			this.CmdPlayButtonSound();
		}
	}

	/// <summary>
	/// Progress grows by deltaTime/0.55, so a run lasts 0.55 s; at 60 fps that is about 0.03 a
	/// frame, roughly 33 frames. Finishing the turn-on sets the state to TurningOff at 1, so
	/// nothing runs again until the hook resets the time.
	/// </summary>
	private void UpdateTVSwitchAnimation()
	{
		if (this.tvState == ScreenController.TvState.TurningOn)
		{
			this.tvSwitchAnimationTime += Time.deltaTime / 0.55f;
			if (this.tvSwitchAnimationTime >= 1f)
			{
				this.tvSwitchAnimationTime = 1f;
				this.tvState = ScreenController.TvState.TurningOff;
			}
			this.screenStretch.x = tvCurves.turnOnX.Evaluate(this.tvSwitchAnimationTime) * 100f * this.overscan.x * this.aspectRatioMultiplier.x;
			this.screenStretch.y = tvCurves.turnOnY.Evaluate(this.tvSwitchAnimationTime) * 100f * this.overscan.y * this.aspectRatioMultiplier.y;
			this.screenMaterial?.SetVector("_ScreenStretch", this.screenStretch);
			this.screenMaterial?.SetColor("_EmissionColor", Color.white * tvCurves.turnOnBrightness.Evaluate(this.tvSwitchAnimationTime));
			this.LightIntensity = tvCurves.turnOnLight.Evaluate(this.tvSwitchAnimationTime);
			this.volumePowerMultiplier = tvCurves.turnOnLight.Evaluate(this.tvSwitchAnimationTime);
			return;
		}
		// Turn-off shrinks and dims the lights by curve but blackens the emission only at the end.
		if (this.tvState == ScreenController.TvState.TurningOff)
		{
			this.tvSwitchAnimationTime += Time.deltaTime / 0.55f;
			if (this.tvSwitchAnimationTime >= 1f)
			{
				this.tvSwitchAnimationTime = 1f;
				this.tvState = ScreenController.TvState.TurningOff;
				this.screenMaterial?.SetColor("_EmissionColor", Color.black);
			}
			this.screenStretch.x = tvCurves.turnOffX.Evaluate(this.tvSwitchAnimationTime) * 100f * this.overscan.x * this.aspectRatioMultiplier.x;
			this.screenStretch.y = tvCurves.turnOffY.Evaluate(this.tvSwitchAnimationTime) * 100f * this.overscan.y * this.aspectRatioMultiplier.y;
			this.screenMaterial?.SetVector("_ScreenStretch", this.screenStretch);
			this.LightIntensity = tvCurves.turnOffLight.Evaluate(this.tvSwitchAnimationTime);
			this.volumePowerMultiplier = tvCurves.turnOffLight.Evaluate(this.tvSwitchAnimationTime);
		}
	}

	/// <summary>
	/// Only TVs whose client set up a receiver react. The emission offset is zeroed to stop the
	/// noise scroll.
	/// </summary>
	public void OnTextureShareStart()
	{
		if (!this.screenReceiver)
		{
			return;
		}
		this.tempDisabling = false;
		this.receivingTexture = true;
		this.screenMaterial?.SetTextureOffset("_EmissionMap", Vector2.zero);
		// Clearing tempDisabling above keeps the late check in DelayedEnableOffTexture from
		// switching back.
		this.Scanlines = (filterMode != FilterMode.Point && connectedGameSystem?.Game?.scanlines == true);
		if (this.filterMode == FilterMode.Point)
		{
			this.screenMaterial?.EnableKeyword("SUBPIXEL_MODE");
		}
	}

	/// <summary>
	/// gameAspect is -1 with no game (automatic), 0 to follow the texture, positive for a fixed
	/// ratio. Other negatives take the automatic path, then shrink both axes by 1/|gameAspect|;
	/// e.g. -2 halves them. A 1:1 texture on a 4:3 screen with gameAspect 0 gives 0.75, so the
	/// multiplier becomes (1.333, 1).
	/// </summary>
	public void OnTextureShareChange(Texture2D texture)
	{
		this.screenTexture = texture;
		float textureAspectRatio = (float) screenTexture.width / screenTexture.height;
		float aspectRatioMultiplierY = 1f;
		float gameAspect = connectedGameSystem?.Game != null ? connectedGameSystem.Game.aspect : -1;
		if (gameAspect >= 0f)
		{
			if (gameAspect == 0f)
			{
				aspectRatioMultiplierY = textureAspectRatio / screenAspectRatio;
			}
			else
			{
				aspectRatioMultiplierY = Mathf.Clamp(gameAspect, 0.2f, 10f) / screenAspectRatio;
			}
		}
		// Automatic mode
		else if (Mathf.Abs(textureAspectRatio - screenAspectRatio) > 0.1f)
		{
			// The game's aspect ratio is different from the screen's,
			// so we need to adjust the screen's aspect ratio to match the game's
			if (textureAspectRatio >= 1.5f && connectedGameSystem?.Game?.core == "ffmpeg_libretro" || (screenAspectRatio >= 1.5f || screenAspectRatio < 0.9f))
			{
				aspectRatioMultiplierY = textureAspectRatio / screenAspectRatio;
			}
		}
		// Below 1 the factor moves to x as its inverse, so one axis stays 1 before any negative
		// scaling.
		this.aspectRatioMultiplier.x = (aspectRatioMultiplierY < 1f) ? (1f / aspectRatioMultiplierY) : 1f;
		this.aspectRatioMultiplier.y = (aspectRatioMultiplierY < 1f) ? 1f : aspectRatioMultiplierY;
		if (gameAspect < 0f && gameAspect != -1)
		{
			aspectRatioMultiplierY = 1f / (gameAspect * -1f);
			aspectRatioMultiplier.x *= aspectRatioMultiplierY;
			aspectRatioMultiplier.y *= aspectRatioMultiplierY;
		}
		// Below 0.9 the running switch animation writes _ScreenStretch itself.
		if (this.tvSwitchAnimationTime >= 0.9f)
		{
			this.screenStretch.x = this.overscan.x * this.aspectRatioMultiplier.x;
			this.screenStretch.y = this.overscan.y * this.aspectRatioMultiplier.y;
			this.screenMaterial?.SetVector("_ScreenStretch", this.screenStretch);
		}
		this.lastPan[0] = -1f;
	}

	/// <summary>
	/// Started by name so StopCoroutine by name can cancel a pending run first.
	/// </summary>
	public void OnTextureShareStop()
	{
		this.tempDisabling = true;
		base.StopCoroutine("DelayedEnableOffTexture");
		base.StartCoroutine("DelayedEnableOffTexture");
	}

	/// <summary>
	/// Waits one frame, then polls up to 30 frames and switches at once if retroarch is missing or
	/// stopped. Otherwise it waits a further 1.5 scaled seconds and switches only if sharing has
	/// not restarted.
	/// </summary>
	private IEnumerator DelayedEnableOffTexture()
	{
		yield return null;
		// Wait for a few frames
		for (int i = 0; i < 30; i++)
		{
			if (retroarch == null || !retroarch.isRunning)
			{
				EnableOffTexture();
				yield break;
			}
			yield return null;
		}
		yield return new WaitForSeconds(1.5f);
		if (tempDisabling)
		{
			EnableOffTexture();
		}
	}

	/// <summary>
	/// Stops any pending delayed switch, restores the off texture and unit aspect, and closes
	/// retroarch only on the server.
	/// </summary>
	public void EnableOffTexture()
	{
		this.StopCoroutine("DelayedEnableOffTexture");
		this.receivingTexture = false;
		this.tempDisabling = false;
		if (this.screenReceiver)
		{
			this.screenReceiver.Texture = this.offTexture;
			this.screenReceiver.ResetReceiver();
			this.Scanlines = false;
			if (filterMode == FilterMode.Point)
			{
				this.screenMaterial?.DisableKeyword("SUBPIXEL_MODE");
			}
			aspectRatioMultiplier = Vector2.one;
			if (this.tvSwitchAnimationTime >= 0.9f)
			{
				this.screenStretch.x = this.overscan.x * this.aspectRatioMultiplier.x;
				this.screenStretch.y = this.overscan.y * this.aspectRatioMultiplier.y;
				this.screenMaterial?.SetVector("_ScreenStretch", this.screenStretch);
			}
		}

		if (this.retroarch && this.isServer) {
			this.retroarch.Close();
		}
		connectedGameSystem?.OnLostRetroarch();
	}

	/// <summary>
	/// Returns 0 with no instances; e.g. grayscale 0.5, intensity 2, scale 0.5 gives 0.5.
	/// </summary>
	public static float GetMaxLightsIntensity()
	{
		float max = 0f;
		foreach (ScreenController screenController in ScreenController.screenControllers)
		{
			float val = screenController.LightColor.grayscale * screenController.LightIntensity * screenController.lightScale;
			if (max < val)
			{
				max = val;
			}
		}
		return max;
	}

	/// <summary>
	/// Halves the shared texture until a level is 20 wide or less, or ten levels exist. A 640x480
	/// source gives 320, 160, 80, 40, then 20x15, which is returned. Intermediates are released,
	/// but the returned temporary is not released here.
	/// </summary>
	public RenderTexture GetBlitTexture()
	{
		int rtLayer = 0;
		screenRT[rtLayer] = RenderTexture.GetTemporary(screenTexture.width / 2, screenTexture.height / 2, 0, RenderTextureFormat.ARGB32);
		while (rtLayer < screenRT.Length - 1 && screenRT[rtLayer].width > 20)
		{
			rtLayer++;
			screenRT[rtLayer] = RenderTexture.GetTemporary(screenRT[rtLayer - 1].width / 2, screenRT[rtLayer - 1].height / 2, 0, RenderTextureFormat.ARGB32);
		}

		Graphics.Blit(screenTexture, screenRT[0]);
		for (int i = 0; i < rtLayer; i++)
		{
			Graphics.Blit(screenRT[i], screenRT[i + 1]);
			RenderTexture.ReleaseTemporary(screenRT[i]);
		}
		return screenRT[rtLayer];
	}

	private void DisableLight()
	{
		if (this.screenMaterial)
		{
			this.screenMaterial.SetColor("_EmissionColor", Color.black);
			this.LightIntensity = 0f;
		}
	}

	/// <summary>
	/// Reapplies the turn-on curves at the current animation time; a TV that is off stays dark.
	/// </summary>
	private void RestoreLight()
	{
		if (this.tvOn && this.screenMaterial)
		{
			this.screenMaterial.SetColor("_EmissionColor", Color.white * tvCurves.turnOnBrightness.Evaluate(this.tvSwitchAnimationTime));
			this.LightIntensity = tvCurves.turnOnLight.Evaluate(this.tvSwitchAnimationTime);
		}
	}

	public static void DisableLights()
	{
		if (ScreenController.lightSaved)
		{
			return;
		}
		foreach (ScreenController screenController in ScreenController.screenControllers)
		{
			screenController.DisableLight();
		}
		ScreenController.lightSaved = true;
	}

	public static void RestoreLights()
	{
		if (!ScreenController.lightSaved)
		{
			return;
		}
		foreach (ScreenController screenController in ScreenController.screenControllers)
		{
			screenController.RestoreLight();
		}
		ScreenController.lightSaved = false;
	}

	public static void RefreshLightsQuality()
	{
		foreach (ScreenController screenController in ScreenController.screenControllers)
		{
			screenController.RefreshLightQuality();
		}
	}

	public GameObject powerIndicatorObject;    // Assign in Inspector
	public Renderer powerEmissiveRenderer;     // Assign your glowing bulb Renderer in Inspector
	public AudioClip powerSwitchSound;         // Assign in Inspector
	private AudioSource audioSource;           // For playing the sound
	/// <summary>
	/// Previous frame's tvOn, compared in Update.
	/// </summary>
	private bool wasPoweredOn = false;
	public void SetPowerLight(bool enabled)
	{
		if (this.powerIndicatorObject != null)
			this.powerIndicatorObject.SetActive(enabled);

		if (this.powerEmissiveRenderer != null)
		{
			// A property block changes the bulb on this renderer only, leaving its shared material
			// alone; reading the block first keeps other overrides.
			MaterialPropertyBlock block = new MaterialPropertyBlock();
			powerEmissiveRenderer.GetPropertyBlock(block);
			block.SetColor("_EmissionColor", enabled ? Color.white : Color.black);
			powerEmissiveRenderer.SetPropertyBlock(block);
		}
	}

	/// <summary>
	/// Every 0.05 real seconds while retroarch runs, computes four gains from each speaker's side
	/// of the head and sends them when they change. If any volume factor is zero, the gains stay
	/// zero and go out once as silence.
	/// </summary>
	private IEnumerator UpdateSoundPosition()
	{
		float[] pan = new float[4];
		float[] gain = new float[2];
		float[] distance = new float[2];
		Vector3[] heading = new Vector3[2];
		Vector3[] direction = new Vector3[2];
		bool nonZeroValue = false;
		StringBuilder panning = new StringBuilder(50);
		while (true)
		{
			yield return soundUpdateWait;
			if (retroarch == null)
			{
				continue;
			}
			if (!retroarch.isRunning)
			{
				continue;
			}
			pan[0] = (pan[1] = (pan[2] = (pan[3] = 0f)));
			nonZeroValue = false;
			if (volume > 0f && volumePowerMultiplier > 0f && soundMaxVolume > 0f && Settings.RetroarchVolume > 0f && VoiceManager.DuckingMultiplier > 0f)
			{
				// Volume is cubed and RetroarchVolume squared; e.g. volume 0.5 with every other
				// factor at 1 gives 0.5 times 0.125, or 0.0625.
				float mult = 0.5f * volumePowerMultiplier * soundMaxVolume * (volume * volume * volume) * (Settings.RetroarchVolume * Settings.RetroarchVolume) * VoiceManager.DuckingMultiplier;
				for (int i = 0; i < 2; i++)
				{
					heading[i] = speakers[i].position - playerHead.position;
					distance[i] = heading[i].magnitude;
					direction[i] = playerHead.InverseTransformDirection(heading[i] / distance[i]);
					// Gain falls as distance to the 1.5 power, capped at 1; e.g. 1 m gives 1 and 4
					// m gives 0.125.
					gain[i] = Mathf.Clamp01(1f / Mathf.Pow(distance[i], 1.5f));
				}
				// A speaker straight to the right (x = 1) sends nothing to its left slot and twice
				// its gain to its right slot.
				pan[0] = (1f - direction[0].x) * gain[0];
				pan[1] = (1f - direction[1].x) * gain[1];
				pan[2] = (1f + direction[0].x) * gain[0];
				pan[3] = (1f + direction[1].x) * gain[1];
				for (int j = 0; j < 4; j++)
				{
					pan[j] = Mathf.Lerp(noPan[j], pan[j], Settings.RetroarchDirectionalAudio) * mult;
				}
				nonZeroValue = true;
			}
			if (pan[0] == lastPan[0] && pan[1] == lastPan[1] && pan[2] == lastPan[2] && pan[3] == lastPan[3])
			{
				continue;
			}
			// Non-silent gains are held back while a TV with screens shows no lit picture; lastPan
			// is left unchanged, so they go out once it lights.
			if (nonZeroValue && !IsRenderingLight && (HasScreen || !retroarch.isRunning))
			{
				continue;
			}
			panning.Clear();
			panning.Append("VRCMD PAN");
			for (int i = 0; i < 4; i++)
			{
				panning.Append(' ').Concat(pan[i], 5);
				lastPan[i] = pan[i];
			}
			retroarch.SendCommand(panning.ToCharArray());
		}
	}

	/// <summary>
	/// Every 0.16 real seconds, recomputes lightScale from the renderer's bounds diagonal, but only
	/// when the transform changed and its world scale differs. Assigning LightIntensity to itself
	/// reapplies the new scale to the lights.
	/// </summary>
	private IEnumerator UpdateLightScale()
	{
		Vector3 prevScale = Vector3.zero;
		Renderer screenRenderer = screens[0].GetComponent<Renderer>();
		while (true)
		{
			if (base.transform.hasChanged && prevScale != base.transform.lossyScale)
			{
				base.transform.hasChanged = false;
				prevScale = base.transform.lossyScale;
				this.lightScale = Utils.Remap(screenRenderer.bounds.size.magnitude, 0.18f, 0.4f, 0.1f, 1f, true);
				this.LightIntensity = this.LightIntensity;
			}
			yield return lightScaleUpdateWait;
		}
	}

	/// <summary>
	/// Places the light prefab at the screen's center facing its forward; the first light found is
	/// the screen light, the second the ambient. A bezel light is created only for a bezel mesh
	/// with no BezelLight child, and is aligned only when the mesh exists.
	/// </summary>
	private void CreateScreenLights()
	{
		GameObject prefab = Resources.Load<GameObject>("Prefabs/screen_light");
		GameObject screenLightObject = UnityEngine.Object.Instantiate<GameObject>(prefab, this.screens[0].transform);
		screenLightObject.transform.localPosition = this.screenUV.data.screenCenter;
		screenLightObject.transform.localRotation = Quaternion.LookRotation(this.screenUV.data.screenForward, this.screenUV.data.screenUp);
		Light[] lights = screenLightObject.GetComponentsInChildren<Light>();
		this.screenLight = lights[0];
		this.ambientLight = lights[1];
		BezelLight bezelLight = base.GetComponentInChildren<BezelLight>();
		if (this.bezelMesh || bezelLight)
		{
			if (!bezelLight)
			{
				prefab = Resources.Load<GameObject>("Prefabs/bezel_light");
				bezelLight = UnityEngine.Object.Instantiate<GameObject>(prefab, this.screens[0].transform).GetComponent<BezelLight>();
			}
			if (this.bezelMesh)
			{
				bezelLight.Align(this.bezelMesh, screenLightObject.transform);
				this.bezelMesh.gameObject.layer = LayerDatabase.Instance.Bezel;
			}
			this.bezelLight = bezelLight.light;
		}
		this.RefreshLightQuality();
	}

	/// <summary>
	/// Values outside the listed cases leave the current light settings unchanged.
	/// </summary>
	private void RefreshLightQuality()
	{
		switch (Settings.ScreenLightBounceQuality)
		{
		case 0:
			this.screenLight.bounceIntensity = 0f;
			this.ambientLight.enabled = false;
			break;
		case 1:
			this.screenLight.bounceIntensity = 0f;
			this.ambientLight.enabled = true;
			break;
		case 2:
			this.screenLight.bounceIntensity = 1f;
			this.ambientLight.enabled = false;
			break;
		}
		switch (Settings.ScreenLightShadowQuality)
		{
		case 0:
			this.screenLight.shadows = LightShadows.None;
			return;
		case 1:
			this.screenLight.shadows = LightShadows.Soft;
			this.screenLight.shadowResolution = LightShadowResolution.Low;
			return;
		case 2:
			this.screenLight.shadows = LightShadows.Soft;
			this.screenLight.shadowResolution = LightShadowResolution.Medium;
			return;
		case 3:
			this.screenLight.shadows = LightShadows.Soft;
			this.screenLight.shadowResolution = LightShadowResolution.High;
			return;
		case 4:
			this.screenLight.shadows = LightShadows.Soft;
			this.screenLight.shadowResolution = LightShadowResolution.VeryHigh;
			return;
		default:
			return;
		}
	}

	/// <summary>
	/// Closes a running retroarch and releases the connected system.
	/// </summary>
	private void OnDestroy() {
		if (retroarch != null && retroarch.isRunning) {
			retroarch.Close();
		}
		connectedGameSystem?.EmptyControlledSystem();
	}
}
