// Stand-in for UnityEngine.Canvas, CanvasGroup and CanvasRenderer (the Unity engine is not on this
// machine): nothing is drawn and a renderer's alpha goes nowhere; the sorting order is kept for the
// pointer. Updating the canvases is their layout pass: each active grid layout group on an active
// canvas places its children, parents before children. The frame loop runs it before the cameras render, as Unity does.
using UnityEngine.UI;

namespace UnityEngine
{
	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		// A nested canvas that overrides sorting draws, and takes the pointer, by its own order.
		public bool overrideSorting { get; set; }

		public int sortingOrder { get; set; }

		public static void ForceUpdateCanvases ()
		{
			foreach (Canvas canvas in FindObjectsOfType<Canvas>())
				foreach (GridLayoutGroup grid in canvas.GetComponentsInChildren<GridLayoutGroup>())
					if (grid.enabled) grid.SetLayout();
		}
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
