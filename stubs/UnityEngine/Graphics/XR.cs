// Stand-in for UnityEngine.XR (the Unity engine is not on this machine): no VR device is present,
// so XR is off, no device is loaded and the device reports no refresh rate; the settings the code
// makes are kept.
namespace UnityEngine.XR
{
	public enum GameViewRenderMode { None = 0, LeftEye = 1, RightEye = 2, BothEyes = 3, OcclusionMesh = 4 }

	public static class XRSettings
	{
		public static bool enabled { get { return false; } set { } }

		public static string loadedDeviceName { get { return ""; } }

		public static float eyeTextureResolutionScale { get; set; } = 1f;

		public static GameViewRenderMode gameViewRenderMode { get; set; } = GameViewRenderMode.LeftEye;

		// With no device there is no eye texture: a zero-size description.
		public static RenderTextureDescriptor eyeTextureDesc { get { return new RenderTextureDescriptor(0, 0, RenderTextureFormat.Default, 0); } }
	}

	public static class XRDevice
	{
		public static float refreshRate { get { return 0f; } }
	}
}
