// Stand-in for Unity's lights, reflection probes and render settings (the Unity engine is not on
// this machine): nothing is lit or baked; the settings are kept.
using UnityEngine.Rendering;

namespace UnityEngine
{
	public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

	public sealed class Light : Behaviour
	{
		public Color color { get; set; } = Color.white;

		public float intensity { get; set; } = 1f;

		public float bounceIntensity { get; set; } = 1f;

		public float range { get; set; } = 10f;

		public LightShadows shadows { get; set; } = LightShadows.None;

		public LightShadowResolution shadowResolution { get; set; } = LightShadowResolution.FromQualitySettings;
	}

	public sealed class ReflectionProbe : Behaviour
	{
		public ReflectionProbeRefreshMode refreshMode { get; set; } = ReflectionProbeRefreshMode.OnAwake;

		public ReflectionProbeTimeSlicingMode timeSlicingMode { get; set; } = ReflectionProbeTimeSlicingMode.AllFacesAtOnce;

		public int resolution { get; set; } = 128;

		// Nothing is rendered; Unity answers an id for the render job.
		public int RenderProbe () { return GetInstanceID(); }
	}
}
