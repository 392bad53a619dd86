/*
 * Turns the hands of a clock: minute and hour follow TimeManager's game time, and seconds follow
 * the system clock. While the clock is selected or carried, left or right input makes game time
 * flow backwards or forwards, and arrow markers animate. The clock with a SkyManager becomes
 * MainInstance and owns a copied material. Every clock's Start puts that copy on its renderers
 * whose material is named "Clock". The main clock sets the copy's emission from the sky luminosity
 * and the fan light. On the server, it also copies the show-clock setting into a synced flag whose
 * hook shows or hides the container.
 */
using UnityEngine;
using Mirror;
using System;
using Application = UnityEngine.Application;
using Time = UnityEngine.Time;
using MelreRa.InputManager;

public class Clock : NetworkBehaviour, ISelectableMessage
{
	public static Clock MainInstance;

	[SerializeField]
	private GameObject container;
	[SerializeField]
	private GameObject pointerSeconds;
	[SerializeField]
	private GameObject pointerHours;
	[SerializeField]
	private GameObject pointerMinutes;
	[SerializeField]
	private GameObject left;
	[SerializeField]
	private GameObject right;
	[SerializeField]
	private SkyManager skyManager;
	[SerializeField]
	private FanController fanController;

	private float hour;
	private float minute;
	private float second;
	private Material material;

	private float emissionIntensity = -1;

	[SyncVar(hook = nameof(OnShowChanged))]
	private bool show;

	private void Awake()
	{
		// Clocks without a sky manager neither become MainInstance nor copy the material.
		if(skyManager == null)
		{
			return;
		}
		MainInstance = this;
		name = "Main Clock";
		container.SetActive(false);
		// A copy, so emission changes affect only the clocks using it and not the shared asset.
		material = Instantiate(pointerHours.GetComponent<MeshRenderer>().sharedMaterial);
	}

	private void Start()
	{
		foreach(MeshRenderer renderer in GetComponentsInChildren<MeshRenderer>(true))
		{
			if(renderer.sharedMaterial.name == "Clock")
			{
				// Relies on the main clock's Awake having already set MainInstance and its
				// material.
				renderer.sharedMaterial = MainInstance.material;
			}
		}
	}

	private void Update()
	{
		float flowDirection = 0;

		if (SelectableManager.SelectedObject == gameObject || ObjectGrabber.carriedObject == gameObject)
		{
			if (XInput.Get(XInput.Button.DpadLeft) || Input.GetKey(KeyCode.LeftArrow) || (InputManager.GetButton(Button.HandPointerLeft) && InputManager.GetButton(Button.LLeft)) || (InputManager.GetButton(Button.HandPointerRight) && InputManager.GetButton(Button.RLeft))) flowDirection = -1;
			else if (XInput.Get(XInput.Button.DpadRight) || Input.GetKey(KeyCode.RightArrow) || (InputManager.GetButton(Button.HandPointerLeft) && InputManager.GetButton(Button.LRight)) || (InputManager.GetButton(Button.HandPointerRight) && InputManager.GetButton(Button.RRight))) flowDirection = 1;
		}

		// Left is checked first, so holding both directions runs time backwards.
		if (flowDirection != 0) TimeManager.FlowTime(flowDirection);

		second = DateTime.Now.Second;
		// Fractional minutes make the minute hand move smoothly: 10 min 30 s gives 10.5.
		minute = TimeManager.TimeSpan.Minutes + TimeManager.TimeSpan.Seconds / 60f;
		hour = TimeManager.TimeSpan.Hours;

		float secondAngle = 6f * second;
		float minuteAngle = 6f * minute;
		// 6 degrees per second or minute and 30 per hour, plus a twelfth of the minute angle. At
		// 3:30 the hour hand sits at 90 + 180/12 = 105 degrees.
		float hourAngle = 30f * hour + minuteAngle / 12f;

		pointerSeconds.transform.localEulerAngles = new Vector3(0, 0, secondAngle);
		pointerMinutes.transform.localEulerAngles = new Vector3(0, 0, minuteAngle);
		pointerHours.transform.localEulerAngles = new Vector3(0, 0, hourAngle);

		// Selector pos animation
		if (MainInstance == this && SelectableManager.SelectedObject == gameObject)
		{
			if (!left.activeSelf)
			{
				left.SetActive(true);
				right.SetActive(true);
				// The arrows just appeared, so the highlight is rebuilt to include them.
				SelectableManager.UpdateHighlightCommandBuffer();
			}
			// The 'time flow' buttons animation
			if (flowDirection == 0)
			{
				// Oscilation
				float selectorOffset = (Mathf.Sin(Time.realtimeSinceStartup * 8) * 0.5f + 0.5f) * 0.025f;
				// The offset swings between 0 and 0.025 and moves the two arrows in opposite
				// directions.
				Vector3 leftOffset = new Vector3(selectorOffset, 0, 0);
				Vector3 rightOffset = new Vector3(-selectorOffset, 0, 0);
				left.transform.localPosition = leftOffset;
				right.transform.localPosition = rightOffset;
			}
			else if (flowDirection == -1)
			{
				// Press left
				left.transform.localPosition = new Vector3(0.04f, 0, 0);
				right.transform.localPosition = Vector3.zero;
			}
			else if (flowDirection == 1)
			{
				// Press right
				left.transform.localPosition = Vector3.zero;
				right.transform.localPosition = new Vector3(-0.04f, 0, 0);
			}
		}
		else if(left.activeSelf)
		{
			left.SetActive(false);
			right.SetActive(false);
		}

		if (MainInstance == this)
		{
			if (isServer)
			{
				// Only the server writes the synced flag; clients receive it through
				// OnShowChanged.
				show = Settings.ShowClock;
			}

			// Only update when needed
			float emission = (1 - skyManager.luminosity.Evaluate(skyManager.time)) * (fanController.LightEnabled ? 1 : 0.3f);

			// Exact comparison, so the material and the global shader value are only written when
			// the result changes. Luminosity 0.8 with the fan light off gives (1 - 0.8) * 0.3 =
			// 0.06.
			if (emission != emissionIntensity)
			{
				emissionIntensity = emission;

				material.SetColor("_EmissionColor", Color.white * emissionIntensity);

				// This global value reaches every shader reading _GlobalEmission, not only this
				// material.
				Shader.SetGlobalFloat("_GlobalEmission", emissionIntensity);
			}
		}
	}

	private void OnShowChanged(bool oldShow, bool newShow)
	{
		container.SetActive(newShow);
		// Re-renders the reflection probes so the change shows in reflections; this is skipped
		// right after a level load.
		if(!NetworkPlayer.JustLoadedLevel) ReflectionProbeManager.RenderProbeDelayed();
	}

	public void Action1()
	{
		// Toggles only on the frame the button goes down, not while it is held.
		if (InputManager.GetButtonDown(Button.EngageSystem)) TimeManager.RealTime = !TimeManager.RealTime;
	}
}
