// Stand-in for the Oculus Integration's OVRManager, OVRPlugin and OVRBoundary (the Oculus runtime is
// not on this machine): no headset, so the app never has VR focus, no user is present and there
// is no boundary; the eye texture format keeps the value set.
using UnityEngine;

public class OVRManager : MonoBehaviour
{
	public enum EyeTextureFormat { Default = 0, R16G16B16A16_FP = 2, R11G11B10_FP = 3 }

	public static bool hasVrFocus { get { return false; } }

	public static EyeTextureFormat eyeTextureFormat { get; set; }

	public static OVRBoundary boundary { get; } = new OVRBoundary();
}

public static class OVRPlugin
{
	public static bool userPresent { get { return false; } }
}

public class OVRBoundary
{
	public struct BoundaryLookAndFeel
	{
		public Color Color;
	}

	// Fails: there is no headset and no boundary to draw.
	public bool SetLookAndFeel (BoundaryLookAndFeel lookAndFeel) { return false; }
}
