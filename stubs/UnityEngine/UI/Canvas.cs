// Stand-in for UnityEngine.Canvas, CanvasGroup and CanvasRenderer (the Unity engine is not on this
// machine): they keep their values; nothing is drawn and no layout pass runs, so forcing the
// canvases to update has nothing to do.
namespace UnityEngine
{
	public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;

		public static void ForceUpdateCanvases () { }
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;

		public bool interactable { get; set; } = true;

		public bool blocksRaycasts { get; set; } = true;
	}

	// Holds the alpha that Graphic.CrossFadeAlpha and the game set.
	public sealed class CanvasRenderer : Component
	{
		float m_Alpha = 1f;

		public void SetAlpha (float alpha) { m_Alpha = alpha; }

		public float GetAlpha () { return m_Alpha; }
	}
}
