// Stand-in for UnityEngine.UI.ScrollRect, GridLayoutGroup and LayoutElement (the Unity engine is
// not on this machine). ScrollRect moves its content by the drags and scrolls it is sent and works
// out the normalized position from the content's and the viewport's rects, as Unity does; the
// content is kept inside the viewport at once (Unity's elastic overshoot and inertia, which
// animate over frames, are left out). GridLayoutGroup places its active children in cells of its
// cell size and spacing, row by row from its upper left corner (Unity's default corner, axis and
// alignment; no padding; a child whose LayoutElement ignores layout is left out), as many to a row
// as its width holds or as its constraint says, at each layout pass (Canvas.ForceUpdateCanvases,
// run once a frame before rendering as Unity's canvases do), and a ContentSizeFitter on the grid
// fits its height to the rows. RectMask2D clips what the pointer finds (EventSystem).
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
	{
		[SerializeField] RectTransform m_Content;
		[SerializeField] RectTransform m_Viewport;
		[SerializeField] bool m_Horizontal = true;
		[SerializeField] bool m_Vertical = true;
		[SerializeField] float m_ScrollSensitivity = 1f;
		[NonSerialized] Vector2 m_PointerStartLocalCursor;
		[NonSerialized] Vector2 m_ContentStartPosition;
		[NonSerialized] bool m_Dragging;

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }

		public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }

		RectTransform viewRect { get { return m_Viewport != null ? m_Viewport : (RectTransform)transform; } }

		// 0 at the bottom, 1 at the top.
		public float verticalNormalizedPosition
		{
			get { return GetNormalizedPosition(1); }
			set { SetNormalizedPosition(value, 1); }
		}

		// The view's and the content's extents in the view's space; content smaller than the view
		// counts as view-sized, placed by its pivot, as Unity does.
		void Bounds (out Vector2 viewMin, out Vector2 viewMax, out Vector2 contentMin, out Vector2 contentMax)
		{
			Rect view = viewRect.rect;
			viewMin = new Vector2(view.xMin, view.yMin);
			viewMax = new Vector2(view.xMax, view.yMax);
			contentMin = contentMax = Vector2.zero;
			if (m_Content == null) return;
			var corners = new Vector3[4];
			m_Content.GetWorldCorners(corners);
			contentMin = contentMax = viewRect.InverseTransformPoint(corners[0]);
			foreach (Vector3 corner in corners)
			{
				Vector3 p = viewRect.InverseTransformPoint(corner);
				contentMin = new Vector2(Mathf.Min(contentMin.x, p.x), Mathf.Min(contentMin.y, p.y));
				contentMax = new Vector2(Mathf.Max(contentMax.x, p.x), Mathf.Max(contentMax.y, p.y));
			}
			Vector2 excess = (viewMax - viewMin) - (contentMax - contentMin);
			Vector2 pivot = m_Content.pivot;
			if (excess.x > 0f)
			{
				contentMin.x -= excess.x * pivot.x;
				contentMax.x += excess.x * (1f - pivot.x);
			}
			if (excess.y > 0f)
			{
				contentMin.y -= excess.y * pivot.y;
				contentMax.y += excess.y * (1f - pivot.y);
			}
		}

		static float Axis (Vector2 v, int axis) { return axis == 0 ? v.x : v.y; }

		float GetNormalizedPosition (int axis)
		{
			Bounds(out Vector2 viewMin, out Vector2 viewMax, out Vector2 contentMin, out Vector2 contentMax);
			float hidden = Axis(contentMax - contentMin, axis) - Axis(viewMax - viewMin, axis);
			if (hidden <= 1e-4f) return Axis(viewMin, axis) > Axis(contentMin, axis) ? 1f : 0f;
			return (Axis(viewMin, axis) - Axis(contentMin, axis)) / hidden;
		}

		void SetNormalizedPosition (float value, int axis)
		{
			if (m_Content == null) return;
			Bounds(out Vector2 viewMin, out Vector2 viewMax, out Vector2 contentMin, out Vector2 contentMax);
			float hidden = Axis(contentMax - contentMin, axis) - Axis(viewMax - viewMin, axis);
			float contentMinPosition = Axis(viewMin, axis) - value * hidden;
			Vector3 local = m_Content.localPosition;
			float newPosition = local[axis] + contentMinPosition - Axis(contentMin, axis);
			if (Mathf.Abs(local[axis] - newPosition) <= 0.01f) return;
			local[axis] = newPosition;
			m_Content.localPosition = local;
		}

		// How far the content, moved by delta, must go back to stay over the view.
		Vector2 CalculateOffset (Vector2 delta)
		{
			Bounds(out Vector2 viewMin, out Vector2 viewMax, out Vector2 min, out Vector2 max);
			Vector2 offset = Vector2.zero;
			min += delta;
			max += delta;
			if (m_Horizontal)
			{
				if (min.x > viewMin.x) offset.x = viewMin.x - min.x;
				else if (max.x < viewMax.x) offset.x = viewMax.x - max.x;
			}
			if (m_Vertical)
			{
				if (max.y < viewMax.y) offset.y = viewMax.y - max.y;
				else if (min.y > viewMin.y) offset.y = viewMin.y - min.y;
			}
			return offset;
		}

		void SetContentAnchoredPosition (Vector2 position)
		{
			Vector2 current = m_Content.anchoredPosition;
			if (!m_Horizontal) position.x = current.x;
			if (!m_Vertical) position.y = current.y;
			position += CalculateOffset(position - current);
			if (position != current) m_Content.anchoredPosition = position;
		}

		public virtual void OnBeginDrag (PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out m_PointerStartLocalCursor);
			m_ContentStartPosition = m_Content.anchoredPosition;
			m_Dragging = true;
		}

		public virtual void OnDrag (PointerEventData eventData)
		{
			if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
			if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out Vector2 localCursor)) return;
			SetContentAnchoredPosition(m_ContentStartPosition + localCursor - m_PointerStartLocalCursor);
		}

		public virtual void OnEndDrag (PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			m_Dragging = false;
		}

		public virtual void OnScroll (PointerEventData data)
		{
			if (!IsActive() || m_Content == null) return;
			Vector2 delta = data.scrollDelta;
			// Scrolling down gives a negative y; moving the content up is positive.
			delta.y *= -1f;
			if (m_Vertical && !m_Horizontal)
			{
				if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x;
				delta.x = 0f;
			}
			if (m_Horizontal && !m_Vertical)
			{
				if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y;
				delta.y = 0f;
			}
			SetContentAnchoredPosition(m_Content.anchoredPosition + delta * m_ScrollSensitivity);
		}

		protected override void OnDisable ()
		{
			m_Dragging = false;
			base.OnDisable();
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public class GridLayoutGroup : UIBehaviour
	{
		public enum Constraint { Flexible = 0, FixedColumnCount = 1 }

		[SerializeField] Vector2 m_CellSize = new Vector2(100f, 100f);
		[SerializeField] Vector2 m_Spacing = Vector2.zero;
		[SerializeField] Constraint m_Constraint = Constraint.Flexible;
		[SerializeField] int m_ConstraintCount = 2;

		public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }

		public Vector2 spacing { get { return m_Spacing; } set { m_Spacing = value; } }

		public Constraint constraint { get { return m_Constraint; } set { m_Constraint = value; } }

		public int constraintCount { get { return m_ConstraintCount; } set { m_ConstraintCount = Mathf.Max(1, value); } }

		// Anchors each active child at the upper left corner, sizes it to a cell and puts it in its
		// cell, as Unity's grid does; a content size fitter on it fitting the preferred height makes
		// it as tall as its rows.
		internal void SetLayout ()
		{
			var rect = (RectTransform)transform;
			var children = new List<RectTransform>();
			foreach (Transform child in rect)
				if (child is RectTransform r && child.gameObject.activeInHierarchy && !(child.GetComponent<LayoutElement>() is LayoutElement e && e.enabled && e.ignoreLayout))
					children.Add(r);
			Vector2 step = m_CellSize + m_Spacing;
			int columns = m_Constraint == Constraint.FixedColumnCount ? m_ConstraintCount
				: step.x <= 0f ? int.MaxValue : Mathf.Max(1, Mathf.FloorToInt((rect.rect.width + m_Spacing.x + 0.001f) / step.x));
			ContentSizeFitter fitter = GetComponent<ContentSizeFitter>();
			if (fitter != null && fitter.enabled && fitter.verticalFit == ContentSizeFitter.FitMode.PreferredSize)
			{
				int rows = (children.Count + columns - 1) / columns;
				float height = rows > 0 ? rows * step.y - m_Spacing.y : 0f;
				if (rect.sizeDelta.y != height) rect.sizeDelta = new Vector2(rect.sizeDelta.x, height);
			}
			for (int i = 0; i < children.Count; i++)
			{
				RectTransform child = children[i];
				Vector2 corner = new Vector2(i % columns * step.x, i / columns * step.y);
				Vector2 position = new Vector2(corner.x + m_CellSize.x * child.pivot.x, -corner.y - m_CellSize.y * (1f - child.pivot.y));
				if (child.anchorMin != Vector2.up || child.anchorMax != Vector2.up) child.anchorMin = child.anchorMax = Vector2.up;
				if (child.sizeDelta != m_CellSize) child.sizeDelta = m_CellSize;
				if (child.anchoredPosition != position) child.anchoredPosition = position;
			}
		}
	}

	// With ignoreLayout set, keeps its object out of its parent's grid.
	public class LayoutElement : UIBehaviour
	{
		public bool ignoreLayout { get; set; }
	}

	// Sizes its object to its layout: with the grid's layout pass, the preferred height (the
	// grid's rows); the other modes leave the size as it is.
	public class ContentSizeFitter : UIBehaviour
	{
		public enum FitMode { Unconstrained = 0, MinSize = 1, PreferredSize = 2 }

		public FitMode verticalFit { get; set; }
	}

	// Clips its children to its rect: the pointer finds no graphic of theirs outside it.
	public class RectMask2D : UIBehaviour
	{
	}
}
