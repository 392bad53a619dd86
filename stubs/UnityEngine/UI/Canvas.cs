// Stand-in for UnityEngine.Canvas, CanvasGroup and CanvasRenderer (the Unity engine is not on this
// machine): nothing is drawn and no layout pass runs, so forcing the canvases to update has nothing
// to do and a renderer's alpha goes nowhere.
namespace UnityEngine
{
	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		public static void ForceUpdateCanvases () { }
	}

	public sealed class CanvasGroup : Behaviour
	{
		public bool interactable { get; set; } = true;
	}

	public sealed class CanvasRenderer : Component
	{
		public void SetAlpha (float alpha) { }
	}
}
