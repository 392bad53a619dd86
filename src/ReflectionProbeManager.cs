/*
 * Keeps the scene's reflection probe either refreshing on its own every frame or rendering only on
 * request. When RealTimeReflections is above zero, Awake switches the probe to per-frame refresh
 * and Update stops handling requests. Otherwise the static request methods set a shared flag or a
 * trigger time on the single instance, and Update turns an elapsed trigger into that flag. The
 * player camera's post-render hook consumes the flag, turns off screen and emitter lights, and
 * renders the probe. The player camera's next pre-cull turns the lights back on.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections;

//server/runtime
[ExecuteInEditMode]
public class ReflectionProbeManager : MonoBehaviour
{
	private static ReflectionProbeManager instance;
	private static bool shouldRenderProbe = false;
	[SerializeField]
	private ReflectionProbe reflectionProbe;
	/// <summary>
	/// -1 means no delayed render is pending; any value above zero is the time at which Update
	/// raises the flag.
	/// </summary>
	private float triggerTime = -1f;

	private void Awake()
	{
		// Set before the early return, so the static methods find an instance in edit mode and on
		// headless builds too; the last component to awaken wins.
		instance = this;
		if (!Application.isPlaying || GameManager.isHeadless)
		{
			return;
		}
		// Values 1 to 3 each select a time-slicing mode; 0 keeps the probe as it is configured on
		// the component.
		if (Settings.RealTimeReflections > 0)
		{
			reflectionProbe.refreshMode = ReflectionProbeRefreshMode.EveryFrame;
			reflectionProbe.resolution = 128;
		}
		if (Settings.RealTimeReflections == 1)
		{
			reflectionProbe.timeSlicingMode = ReflectionProbeTimeSlicingMode.IndividualFaces;
		}
		if (Settings.RealTimeReflections == 2)
		{
			reflectionProbe.timeSlicingMode = ReflectionProbeTimeSlicingMode.AllFacesAtOnce;
		}
		if (Settings.RealTimeReflections == 3)
		{
			reflectionProbe.timeSlicingMode = ReflectionProbeTimeSlicingMode.NoTimeSlicing;
		}
	}

	private void Update()
	{
		// In real-time mode the probe refreshes itself, so pending triggers and the key are
		// ignored and triggerTime is left as it is.
		if (Settings.RealTimeReflections > 0)
		{
			return;
		}
		if (instance && triggerTime > 0f && Time.time >= triggerTime)
		{
			// Cleared so each trigger raises the flag once.
			instance.triggerTime = -1f;
			shouldRenderProbe = true;
		}
		if (Input.GetKeyDown(KeyCode.Alpha2))
		{
			shouldRenderProbe = true;
		}
	}

	public static void ForceReflectionUpdate()
	{
		// Stops any earlier sequence, so repeated calls restart the four-second run instead of
		// stacking. It needs an awakened instance.
		instance.StopAllCoroutines();
		instance.StartCoroutine(ForceReflectionUpdateCoroutine());
	}

	private static IEnumerator ForceReflectionUpdateCoroutine()
	{
		var wait = new WaitForSeconds(1f);
		// Requests a render 1, 2, 3 and 4 seconds after the call.
		for (int i = 0; i < 4; i++)
		{
			yield return wait;
			RenderProbeDelayed(true, 0);
		}
	}

	public static void RenderProbeDelayed(bool immediate = false, float delay = 0.1f)
	{
		if (instance && !GameManager.isHeadless)
		{
			if (immediate)
			{
				shouldRenderProbe = true;
			}
			if (delay > 0f)
			{
				// A burst of calls renders along the way and once more after the last call. At
				// time 10 with delay 0.1 the trigger becomes 10.1. A call at 10.05 raises the flag
				// now and moves the trigger to max(10.15, 10.1) = 10.15.
				if (instance.triggerTime > -1f)
				{
					shouldRenderProbe = true;
				}
				instance.triggerTime = Mathf.Max(Time.time + delay, instance.triggerTime);
			}
		}
	}

	public static void RenderProbe()
	{
		if (GameManager.isHeadless)
		{
			return;
		}
		if (Application.isPlaying)
		{
			// Lights are switched off only in play mode and stay off until the player camera's
			// next pre-cull restores them.
			ScreenController.DisableLights();
			LightEmitter.SaveAndDisableLights();
		}
		if (instance && instance.reflectionProbe)
		{
			instance.reflectionProbe.RenderProbe();
		}
	}

	public void PlayerCameraPostRender(Camera camera)
	{
		// Only the player's camera consumes the flag, so other cameras rendering in the same frame
		// don't trigger probe renders.
		if (Application.isPlaying && shouldRenderProbe && camera == PlayerVRSetup.PlayerCameraRenderer)
		{
			shouldRenderProbe = false;
			RenderProbe();
		}
	}

	public void PlayerCameraPreCull(Camera camera)
	{
		if (Application.isPlaying && camera == PlayerVRSetup.PlayerCameraRenderer)
		{
			ScreenController.RestoreLights();
			LightEmitter.RestoreLights();
		}
	}

	public void OnEnable() //client/runtime
	{
		if (Application.isPlaying && !GameManager.isHeadless)
		{
			Camera.onPreCull += PlayerCameraPreCull;
			Camera.onPostRender += PlayerCameraPostRender;
		}
	}

	public void OnDisable() //client/runtime
	{
		if (GameManager.isHeadless)
		{
			return;
		}
		// This also runs in edit mode, where nothing was subscribed; removing an absent handler
		// does nothing.
		Camera.onPreCull -= PlayerCameraPreCull;
		Camera.onPostRender -= PlayerCameraPostRender;
	}
}
