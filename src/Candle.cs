/*
 * Network-synced candle that lights, shows its flame and glows when switched on. A command sets a
 * synced flag, and that flag's hook updates the light, the flame and the emission. While lit, the
 * flame lags behind the candle's movement and stretches with how upright it points. Outside VR,
 * the light intensity also flickers every frame.
 */
using UnityEngine;
using Mirror;

public class Candle : LightEmitter, ISelectableMessage, ISwitchable
{
	[SerializeField]
	private Transform flame;
	[SerializeField]
	private AnimationCurve scaleCurve;

	private Renderer renderer;
	private Vector3 direction;
	private Vector3 velocity;

	private static Color emissiveEnabled = Color.white * 1.3f;
	private static Color emissiveDisabled = Color.black;

	[SyncVar(hook = nameof(OnSwitched))]
	private bool switched;
	public bool Switched
	{
		get { return switched; }
		// Setting this does not change the value locally: it asks the server, and the hook applies
		// the new value once it syncs back.
		set { CmdSwitch(value); }
	}

	private void Awake()
	{
		base.Awake();
		renderer = GetComponent<Renderer>();
		direction = flame.position;
		// Applies the current synced state at start, so the light, flame and emission match it
		// before any change arrives.
		OnSwitched(Switched, Switched);
	}

	private void Update()
	{
		if(!PlayerVRSetup.VREnabled && Switched)
		{
			light.intensity = UnityEngine.Random.Range(0.35f, 0.4f);
		}
	}

	private void FixedUpdate()
	{
		if (Switched) UpdateFlame();
	}

	private void UpdateFlame()
	{
		// The look target trails the flame over about 0.3 s, so moving the candle bends the flame.
		direction = Vector3.SmoothDamp(direction, flame.position, ref velocity, 0.3f);
		flame.rotation = Quaternion.LookRotation(direction - flame.position - new Vector3(0f, -0.2f, 0f));
		// Maps the dot product from [-1, 1] to [0, 1]: 1 when the flame points along the candle's
		// up, 0 when it points the opposite way.
		float uprightness = Vector3.Dot(flame.forward, transform.up) * 0.5f + 0.5f;
		float length = scaleCurve.Evaluate(uprightness);
		// Width moves half as much as length around 1: a length of 0.6 gives a width of 0.8.
		float width = (1f + length) * 0.5f;
		flame.localScale = new Vector3(width, width, length);
	}

	/// <summary>
	/// With ignoreAuthority, any client can switch the candle, not only its owner.
	/// </summary>
	[Command(ignoreAuthority = true)]
	private void CmdSwitch(bool newSwitched)
	{
		switched = newSwitched;
	}

	private void OnSwitched(bool oldSwitched, bool newSwitched)
	{
		SetLightEnabled(newSwitched);

		// Resets the target 0.2 below and 0.2 ahead of the flame, so every switch starts from the
		// same tilt.
		direction = flame.position - (transform.up - transform.forward) * 0.2f;
		UpdateFlame();
		flame.gameObject.SetActive(newSwitched);

		// A property block changes the emission of this renderer only, leaving the shared material
		// untouched.
		MaterialPropertyBlock block = new MaterialPropertyBlock();
		renderer.GetPropertyBlock(block);

		block.SetColor("_EmissionColor", newSwitched ? emissiveEnabled : emissiveDisabled);

		renderer.SetPropertyBlock(block);
	}

	public void Action1()
	{
		Switched = !Switched;
	}
}
