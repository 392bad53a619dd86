// Stand-in for Amplify Occlusion (ambient occlusion for the camera; the asset is not on this
// machine): the effect component keeps its settings and draws nothing.
namespace AmplifyOcclusion
{
	public enum SampleCountLevel { Low, Medium, High, VeryHigh }
}

public class AmplifyOcclusionEffect : UnityEngine.MonoBehaviour
{
	public AmplifyOcclusion.SampleCountLevel SampleCount = AmplifyOcclusion.SampleCountLevel.Medium;
	public bool Downsample = true;
}
