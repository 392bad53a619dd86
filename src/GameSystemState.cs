/*
 * Drives a console's power, reset, lid and disc animations through an Animator whose placeholder
 * clips are swapped for this console's own, and mirrors actions to all players over Mirror. Public
 * calls such as Power and Open check local state, then send a command that the server turns into a
 * client RPC, so each client applies the same animator changes and GameSystemSFX sounds. Update
 * reads the animator layers back every frame to rebuild isOn, the lid flags and isInserted, which
 * those calls test before acting. A disc spindle, if present, eases up on power-on and down on
 * power-off.
 */
using Mirror;
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Manages animation state of game systems including power, reset, disc access 
/// and cleanup animations triggered by the power button, reset button and eject button on
/// consoles instantiated by GameSystem.
/// </summary>
public class GameSystemState : NetworkBehaviour
{
	/// <summary>
	/// Each value is an animator layer index. animatorIDs is indexed by State, so a Layer used as
	/// an index picks the State of the same number: Layer.Power (0) gives the hash of "On" and
	/// Layer.Lid (3) the hash of "Open".
	/// </summary>
	enum Layer { Power, Reset, Remove, Lid, Insertion };

	enum State { On, Off, Reset, Open, Remove, Insert, RemoveSkip, InsertSkip, Idle };

	private const float SPINDLE_MAX_VELOCITY = 40f;

	[System.NonSerialized]
	public GameSystem gameSystem;

	[SerializeField]
	private Vector3 spindleAxis = Vector3.forward;

	public AnimationClip onAnimation;
	public AnimationClip offAnimation;
	public AnimationClip resetAnimation;
	public AnimationClip openAnimation;
	public AnimationClip closeAnimation;
	public AnimationClip insertAnimation;
	public AnimationClip removeAnimation;

	[Space]
	[SerializeField]
	private GameObject powerIndicatorObject;
	[SerializeField]
	private Renderer powerEmissiveRenderer;

	[Space]
	[SerializeField]
	private GameObject discSpindle;

	[Space]
	[SerializeField, FormerlySerializedAs("needsMediatoClose")]
	private bool needsMediaToClose;
	[SerializeField]
	private bool canPlayWhileOpen;
	[SerializeField]
	private bool buttonSoundOnClose;

	private Animator animator;

	private GameSystemSFX gameSystemSFX;

	private bool isOn;
	#region Public variables
	public bool IsOn
	{
		get
		{
			return isOn;
		}
	}

	/// <summary>
	/// Whether the "insert" and "eject" actions are available.
	/// </summary>
	public bool IsSocketAvailable
	{
		get;
		private set;
	}

	public bool HasMedia
	{
		get
		{
			return gameSystem.GameMedium != null;
		}
	}

	public bool HasSpindle
	{
		get
		{
			return discSpindle != null;
		}
	}
	#endregion
	#region Private variables
	private bool isOpen = true;
	private bool isOpening;
	private bool isClosing;

	private bool isInserted = true;

	private bool wasOn;

	private float spindleEasing;
	private float spindleVelocity;
	private int spindleAcceleration;
	private Quaternion initialSpindleRotation;

	private AnimatorStateInfo powerState;
	private AnimatorStateInfo lidState;
	private AnimatorStateInfo insertionState;
	#endregion

	#region Animator setup
	private int[] animatorIDs;
	private void Awake()
	{
		animator = GetComponentInChildren<Animator>() ?? gameObject.AddComponent<Animator>();

		AnimatorOverrideController overrideController = new AnimatorOverrideController(Resources.Load<RuntimeAnimatorController>("Animations/GameSystemState/GameSystemAnimator"));
		overrideController.name = "Override";
		overrideController["On_Empty"] = onAnimation;
		overrideController["Off_Empty"] = offAnimation;
		overrideController["Reset_Empty"] = resetAnimation;
		overrideController["Remove_Empty"] = removeAnimation;
		overrideController["Open_Empty"] = openAnimation;
		overrideController["Close_Empty"] = closeAnimation;
		overrideController["Insert_Empty"] = insertAnimation;
		animator.runtimeAnimatorController = overrideController;

		animatorIDs = new int[System.Enum.GetValues(typeof(State)).Length];
		for (int i = 0; i < animatorIDs.Length; i++)
		{
			animatorIDs[i] = Animator.StringToHash(System.Enum.GetName(typeof(State), i));
		}

		if (discSpindle)
		{
			initialSpindleRotation = discSpindle.transform.localRotation;
		}

		gameSystemSFX = GetComponent<GameSystemSFX>();
		if (gameSystemSFX == null) gameSystemSFX = gameObject.AddComponent<GameSystemSFX>();

		// Fixes NetworkBehaviour start-up bug
		gameObject.SetActive(false);
		// The NetworkAnimator is added while the object is inactive, and the identity's behaviour
		// cache is rebuilt so it includes the new component before reactivation.
		var netAnimator = gameObject.AddComponent<NetworkAnimator>();
		netAnimator.animator = animator;
		netIdentity.CreateNetworkBehavioursCache();
		gameObject.SetActive(true);
	}
	#endregion

	private void Start()
	{
		SetPowerLight(isOn);
		wasOn = isOn;

		// Setting isOpen to false makes Update see a closed-to-open change once the lid reaches
		// its open state, so the matching skip trigger fires.
		if (isServer && needsMediaToClose && !HasMedia)
		{
			isOpen = false;
			animator.SetBool(animatorIDs[(int)Layer.Lid], true);
		}
	}

	private void Update()
	{
		#region Power
		powerState = animator.GetCurrentAnimatorStateInfo((int)Layer.Power);
		lidState = animator.GetCurrentAnimatorStateInfo((int)Layer.Lid);
		insertionState = animator.GetCurrentAnimatorStateInfo((int)Layer.Insertion);

		// isOn follows the animator rather than Power's return value, so it turns true only once
		// the power layer is in the On state.
		isOn = powerState.shortNameHash == animatorIDs[(int)State.On];
		if (isOn != wasOn)
		{
			SetPowerLight(isOn);
			wasOn = isOn;
		}
		#endregion

		#region Lid
		bool wasOpen = isOpen;
		isOpen = false;
		isOpening = false;
		isClosing = false;
		// In the Open state the lid counts as opening until normalizedTime 1, then open. In any
		// other state it counts as closing until 1, then closed. With neither lid clip it is
		// always open.
		if (openAnimation != null || closeAnimation != null)
		{
			if (lidState.shortNameHash == animatorIDs[(int)Layer.Lid])
			{
				if (lidState.normalizedTime < 1f && openAnimation != null)
				{
					isOpening = true;
				}
				else
				{
					isOpen = true;
				}
			}
			else
			{
				if (lidState.normalizedTime < 1f && closeAnimation != null)
				{
					isClosing = true;
				}
			}
		}
		else
		{
			isOpen = true;
		}

		// On the frame the lid becomes open, fires InsertSkip if a medium is present, otherwise
		// RemoveSkip.
		if (isOpen && !wasOpen)
		{
			animator.SetTrigger(animatorIDs[HasMedia ? (int)State.InsertSkip : (int)State.RemoveSkip]);
		}
		#endregion

		#region Disk section
		isInserted = insertAnimation == null || insertionState.normalizedTime >= 1f;

		if (spindleAcceleration != 0)
		{
			// Easing moves at -4.5 per second when starting (acceleration 10) and +0.45 when
			// stopping (-1). Starting from 1, velocity climbs from 0 to 40 in about 0.22 s.
			// Stopping from 0, it falls from 40 to 0 in about 2.2 s. The end check then snaps it
			// to exactly 40 or 0.
			spindleEasing += Time.deltaTime * spindleAcceleration * -0.45f;
			spindleVelocity = Mathf.Lerp(SPINDLE_MAX_VELOCITY, 0f, Mathf.Sin(spindleEasing * Mathf.PI * 0.5f));

			if (spindleEasing <= 0f || spindleEasing >= 1f)
			{
				spindleVelocity = (spindleAcceleration > 0 ? SPINDLE_MAX_VELOCITY : 0f);
				spindleAcceleration = 0;
			}
		}

		if (discSpindle && spindleVelocity > 0f && HasMedia && isInserted)
		{
			discSpindle.transform.Rotate(spindleAxis, spindleVelocity, Space.Self);
		}

		// Updated only on change. When the socket closes in VR, the medium's object is removed
		// from SelectableManager's hovered objects.
		if (IsSocketAvailable != (isInserted && isOpen))
		{
			IsSocketAvailable = isInserted && isOpen;
			if (!IsSocketAvailable && PlayerVRSetup.VREnabled && gameSystem.GameMedium)
			{
				SelectableManager.RemoveHovered(gameSystem.GameMedium.gameObject);
			}
		}
		#endregion
	}

	public void SetPowerLight(bool enabled)
	{
		// colored powered light
		if (powerIndicatorObject != null)
		{
			powerIndicatorObject.SetActive(enabled);
		}

		// white emissive light
		if (powerEmissiveRenderer != null)
		{
			MaterialPropertyBlock block = new MaterialPropertyBlock();
			powerEmissiveRenderer.GetPropertyBlock(block);
			block.SetColor("_EmissionColor", enabled ? Color.white : Color.black);
			powerEmissiveRenderer.SetPropertyBlock(block);
		}
	}

	private void StartSpindle()
	{
		if (!discSpindle)
		{
			return;
		}

		spindleAcceleration = 10;
		spindleEasing = 1f;
	}

	public void StopSpindle()
	{
		if (!discSpindle)
		{
			return;
		}

		spindleAcceleration = -1;
		spindleEasing = 0f;
	}

	public void CancelSpindle()
	{
		if (!discSpindle)
		{
			return;
		}

		spindleAcceleration = 0;
		spindleVelocity = 0f;
		discSpindle.transform.localRotation = initialSpindleRotation;
	}

	public void OnGestureMessage(FingerGestureMessage message)
	{
		if (message.Validate(GestureActionType.TogglePower))
		{
			message.success = TogglePower();
		}
		else if (message.Validate(GestureActionType.PowerOn))
		{
			message.success = Power(message.forward);
		}
		else if (message.Validate(GestureActionType.PowerOff))
		{
			message.success = Power(false);
		}
		else if (message.Validate(GestureActionType.Reset))
		{
			ResetSystem();
		}
		else if (message.Validate(GestureActionType.ToggleOpen))
		{
			message.success = ToggleOpen();
		}
		else if (message.Validate(GestureActionType.Open))
		{
			message.success = Open(message.forward);
		}
		else if (message.Validate(GestureActionType.Close))
		{
			message.success = Open(false);
		}
		else if (message.Validate(GestureActionType.Remove))
		{
			Remove();
		}
		else if (message.Validate(GestureActionType.Insert))
		{
			Insert();
		}
	}

	#region Power
	public bool TogglePower()
	{
		return Power(!isOn);
	}

	public bool Power(bool on, bool forceClient = false)
	{
		// A client-only caller with forceClient skips the network and the lid check and calls
		// gameSystem.Power directly.
		if (isClientOnly && forceClient)
		{
			gameSystem.Power(on);
			return true;
		}

		// Power-on is refused while the lid moves. The returned value only predicts a change,
		// because isOn updates later from the animator.
		if (on && (isOpening || isClosing))
		{
			return false;
		}

		CmdPower(on);
		return on != isOn;
	}

	/// <summary>
	/// ignoreAuthority lets any client send this. For power-on the server first asks gameSystem for
	/// a port, so the index sent to clients matches its own, and then it applies the change itself.
	/// </summary>
	[Command(ignoreAuthority = true)]
	private void CmdPower(bool on)
	{
		if (on)
		{
			gameSystem.GetAvailablePort();
		}

		RpcPower(on, gameSystem.portIndex);
		InternalPower(on);
	}

	[ClientRpc]
	private void RpcPower(bool on, int portIndex)
	{
		// The host already ran InternalPower in CmdPower, so only pure clients apply it here.
		if (isClientOnly)
		{
			if (on)
			{
				gameSystem.portIndex = portIndex;
			}
			InternalPower(on);
		}
	}

	private void InternalPower(bool on)
	{
		// Acts only on a real change and only once the disc is inserted. A connection is required
		// to power on, not to power off.
		if (on != isOn && (!on || gameSystem.IsConnected) && isInserted)
		{
			if (gameSystem.Power(on))
			{
				if (on)
				{
					// close on power
					if (!canPlayWhileOpen)
					{
						// ignoreLidState lets the lid close before its open clip reaches
						// normalizedTime 1.2.
						Open(false, true);
					}
					StartSpindle();
				}
				else
				{
					StopSpindle();
				}

				gameSystemSFX.PlaySound(GameSystemSFX.Sounds.powerButton);
				animator.SetBool(animatorIDs[(int)Layer.Power], on);
			}
		}
	}
	#endregion

	#region Reset
	public IEnumerator RestartDelayed()
	{
		Power(false);
		yield return new WaitForSecondsRealtime(1f);
		Power(true);
	}

	public void ResetSystem()
	{
		animator.SetTrigger(animatorIDs[(int)State.Reset]);
		gameSystem.ResetSystem();

		gameSystemSFX.PlaySound(GameSystemSFX.Sounds.resetButton);
	}
	#endregion

	#region Disk tray
	public bool ToggleOpen()
	{
		return Open(!isOpen);
	}

	public bool Open(bool open, bool ignoreLidState = false)
	{
		// Refuses while the lid or disc is animating, when there are no lid clips, when already in
		// the requested state, or when closing would leave a lid that needs media empty. Closing
		// also waits until the open state's normalizedTime reaches 1.2.
		if (isOpening || isClosing || (insertAnimation != null && !isInserted) ||
			(openAnimation == null && closeAnimation == null) ||
			open == isOpen ||
			(needsMediaToClose && !open && !HasMedia) ||
			(openAnimation != null && !open && !ignoreLidState && lidState.normalizedTime < 1.2f))
		{
			return false;
		}

		if (open && isOn && !canPlayWhileOpen)
		{
			Power(false);
		}

		CmdOpen(open);
		return open != isOpen;
	}

	[Command(ignoreAuthority = true)]
	private void CmdOpen(bool open)
	{
		RpcOpen(open);
	}

	[ClientRpc]
	private void RpcOpen(bool open)
	{
		// Runs on every client, host included, so each one plays the sounds locally. The
		// eject-button sound plays on open, and on close only with buttonSoundOnClose.
		animator.SetBool(animatorIDs[(int)Layer.Lid], open);
		animator.SetTrigger(animatorIDs[(int)State.Idle]);

		if (open)
		{
			gameSystemSFX.PlaySound(GameSystemSFX.Sounds.open);
		}
		else
		{
			gameSystemSFX.PlaySound(GameSystemSFX.Sounds.close);
		}

		if (open || buttonSoundOnClose)
		{
			gameSystemSFX.PlaySound(GameSystemSFX.Sounds.ejectButton);
		}
	}

	public void Remove()
	{
		animator.SetTrigger(animatorIDs[(int)State.Remove]);
		gameSystemSFX.PlaySound(GameSystemSFX.Sounds.remove);
	}

	public void Insert(bool animate = true)
	{
		if (animate)
		{
			animator.SetTrigger(animatorIDs[(int)State.Insert]);
			gameSystemSFX.PlaySound(GameSystemSFX.Sounds.insert);
		}
		else
		{
			// Without animation, only consoles with no lid clips snap the insertion layer to match
			// HasMedia. Consoles with a lid get this from Update when it opens.
			if (openAnimation == null && closeAnimation == null)
			{
				animator.SetTrigger(animatorIDs[HasMedia ? (int)State.InsertSkip : (int)State.RemoveSkip]);
			}
		}
	}
	#endregion
}
