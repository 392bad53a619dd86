// Stand-in for UnityEngine.RectTransform and RectTransformUtility (the Unity engine is not on this
// machine). A RectTransform keeps pivot and sizeDelta; its anchors stay at Unity's default, the
// middle of the parent's rect (nothing here sets them), so its rect is sizeDelta around the pivot.
// The anchored position is read from and written to the local position through that anchor point,
// so the two always agree. Changing pivot or size keeps the anchored positions of the rect and of
// those below it, as in Unity. No layout pass runs (layout groups and fitters don't move or size
// children).
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		Vector2 m_SizeDelta = new Vector2(100f, 100f);
		Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

		public RectTransform () { }

		public Vector2 sizeDelta
		{
			get { return m_SizeDelta; }
			set { Change(() => m_SizeDelta = value); }
		}

		public Vector2 pivot
		{
			get { return m_Pivot; }
			set { Change(() => m_Pivot = value); }
		}

		public Rect rect { get { return new Rect(-m_Pivot.x * m_SizeDelta.x, -m_Pivot.y * m_SizeDelta.y, m_SizeDelta.x, m_SizeDelta.y); } }

		public Vector2 anchoredPosition
		{
			get { return (Vector2)localPosition - AnchorReference(); }
			set
			{
				Vector2 p = AnchorReference() + value;
				localPosition = new Vector3(p.x, p.y, localPosition.z);
			}
		}

		public Vector3 anchoredPosition3D
		{
			get { Vector2 p = anchoredPosition; return new Vector3(p.x, p.y, localPosition.z); }
			set
			{
				Vector2 p = AnchorReference() + new Vector2(value.x, value.y);
				localPosition = new Vector3(p.x, p.y, value.z);
			}
		}

		// The corners in world space: bottom left, top left, top right, bottom right.
		public void GetWorldCorners (Vector3[] fourCornersArray)
		{
			Rect r = rect;
			fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
			fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
			fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
			fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
		}

		// Where the pivot sits, in the parent's space, when the anchored position is zero.
		Vector2 AnchorReference () { return parent is RectTransform p ? p.rect.center : Vector2.zero; }

		void Change (System.Action apply)
		{
			var kept = new List<(RectTransform, Vector2)>();
			Collect(this, kept);
			apply();
			foreach ((RectTransform t, Vector2 position) in kept) t.anchoredPosition = position;
		}

		static void Collect (RectTransform t, List<(RectTransform, Vector2)> kept)
		{
			kept.Add((t, t.anchoredPosition));
			foreach (Transform child in t.m_Children)
				if (child is RectTransform rt) Collect(rt, kept);
		}
	}

	public static class RectTransformUtility
	{
		// With no camera (a screen space overlay canvas) the screen point is a point of the canvas's
		// plane, so it is carried along the view direction onto the rect's plane. Through a camera
		// nothing is projected here (no camera renders), so the answer is false.
		public static bool ScreenPointToLocalPointInRectangle (RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			if (cam != null) return false;
			Vector3 normal = rect.rotation * Vector3.back;
			float facing = Vector3.Dot(Vector3.forward, normal);
			if (Mathf.Abs(facing) < 1e-6f) return false;
			Vector3 origin = new Vector3(screenPoint.x, screenPoint.y, 0f);
			float distance = Vector3.Dot(rect.position - origin, normal) / facing;
			localPoint = rect.InverseTransformPoint(origin + Vector3.forward * distance);
			return true;
		}
	}
}
