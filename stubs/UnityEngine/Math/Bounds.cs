// Stand-in for UnityEngine.Bounds: an axis-aligned box given by its center and extents (half its size).
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Bounds : IEquatable<Bounds>
	{
		public Vector3 center;
		public Vector3 extents;

		public Bounds (Vector3 center, Vector3 size)
		{
			this.center = center;
			extents = size * 0.5f;
		}

		public Vector3 size
		{
			get { return extents * 2f; }
			set { extents = value * 0.5f; }
		}

		public Vector3 min
		{
			get { return center - extents; }
			set { SetMinMax(value, max); }
		}

		public Vector3 max
		{
			get { return center + extents; }
			set { SetMinMax(min, value); }
		}

		public void SetMinMax (Vector3 min, Vector3 max)
		{
			extents = (max - min) * 0.5f;
			center = min + extents;
		}

		// Grows the box to hold the point.
		public void Encapsulate (Vector3 point)
		{
			Vector3 lo = min;
			Vector3 hi = max;
			SetMinMax(
				new Vector3(Math.Min(lo.x, point.x), Math.Min(lo.y, point.y), Math.Min(lo.z, point.z)),
				new Vector3(Math.Max(hi.x, point.x), Math.Max(hi.y, point.y), Math.Max(hi.z, point.z)));
		}

		// Grows the box to hold the other box.
		public void Encapsulate (Bounds bounds)
		{
			Encapsulate(bounds.center - bounds.extents);
			Encapsulate(bounds.center + bounds.extents);
		}

		// The box around this one as the matrix places it: its eight corners carried through.
		internal Bounds Transformed (Matrix4x4 matrix)
		{
			Vector3 lo = min;
			Vector3 hi = max;
			var result = new Bounds(matrix.MultiplyPoint3x4(lo), Vector3.zero);
			for (int i = 1; i < 8; i++)
			{
				result.Encapsulate(matrix.MultiplyPoint3x4(new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z)));
			}
			return result;
		}

		public static bool operator == (Bounds lhs, Bounds rhs) { return lhs.center == rhs.center && lhs.extents == rhs.extents; }
		public static bool operator != (Bounds lhs, Bounds rhs) { return !(lhs == rhs); }

		public bool Equals (Bounds other) { return center.Equals(other.center) && extents.Equals(other.extents); }
		public override bool Equals (object other) { return other is Bounds b && Equals(b); }
		public override int GetHashCode () { return HashCode.Combine(center, extents); }

		public override string ToString ()
		{
			return "Center: " + center.ToString() + ", Extents: " + extents.ToString();
		}
	}
}
