// Stand-in for UnityEngine.RectTransform and RectTransformUtility (the Unity engine is not on this
// machine). A RectTransform keeps its anchors (the middle of the parent's rect unless set), pivot
// and sizeDelta; its rect is sizeDelta plus the anchors' span of the parent's rect, around the
// pivot. The anchored position is read from and written to the local position through the anchor
// point, so the two always agree. Changing anchors, pivot or size keeps the anchored positions of
// the rect and of those below it, as in Unity. Layout groups set their children's anchors, size
// and place (see GridLayoutGroup).
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
		Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
		Vector2 m_SizeDelta = new Vector2(100f, 100f);
		Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

		public RectTransform () { }

		public Vector2 anchorMin
		{
			get { return m_AnchorMin; }
			set { Change(() => m_AnchorMin = value); }
		}

		public Vector2 anchorMax
		{
			get { return m_AnchorMax; }
			set { Change(() => m_AnchorMax = value); }
		}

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

		public Rect rect
		{
			get
			{
				Vector2 size = m_SizeDelta + (parent is RectTransform p ? Vector2.Scale(p.rect.size, m_AnchorMax - m_AnchorMin) : Vector2.zero);
				return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
			}
		}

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

		// Where the pivot sits, in the parent's space, when the anchored position is zero: the
		// anchors' point (between them, by the pivot) in the parent's rect.
		Vector2 AnchorReference ()
		{
			if (!(parent is RectTransform p)) return Vector2.zero;
			Rect r = p.rect;
			return r.position + Vector2.Scale(r.size, m_AnchorMin + Vector2.Scale(m_AnchorMax - m_AnchorMin, m_Pivot));
		}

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
		// plane, carried along the view direction onto the rect's plane; through a camera (a world
		// space canvas) it is the camera's ray through that pixel, found from the camera's own
		// projection, that meets the rect's plane. False when the ray runs along the plane.
		public static bool ScreenPointToLocalPointInRectangle (RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			Vector3 origin = new Vector3(screenPoint.x, screenPoint.y, 0f), direction = Vector3.forward;
			if (cam != null)
			{
				Transform view = cam.transform;
				Vector3 centre = cam.WorldToScreenPoint(view.position + view.forward);
				float perUnit = cam.WorldToScreenPoint(view.position + view.rotation * new Vector3(1f, 0f, 1f)).x - centre.x;
				origin = view.position;
				direction = view.rotation * new Vector3((screenPoint.x - centre.x) / perUnit, (screenPoint.y - centre.y) / perUnit, 1f);
			}
			Vector3 normal = rect.rotation * Vector3.back;
			float facing = Vector3.Dot(direction, normal);
			if (Mathf.Abs(facing) < 1e-6f) return false;
			float distance = Vector3.Dot(rect.position - origin, normal) / facing;
			localPoint = rect.InverseTransformPoint(origin + direction * distance);
			return true;
		}
	}
}
