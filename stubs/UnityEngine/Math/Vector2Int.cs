// Stand-in for UnityEngine.Vector2Int: a 2D integer vector with exact equality.
using System;
using System.Globalization;

namespace UnityEngine
{
	[Serializable]
	public struct Vector2Int : IEquatable<Vector2Int>
	{
		public int x;
		public int y;

		public Vector2Int (int x, int y)
		{
			this.x = x;
			this.y = y;
		}

		public static Vector2Int zero { get { return new Vector2Int(0, 0); } }
		public static Vector2Int one { get { return new Vector2Int(1, 1); } }

		public static Vector2Int RoundToInt (Vector2 v)
		{
			return new Vector2Int(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y));
		}

		public static bool operator == (Vector2Int lhs, Vector2Int rhs) { return lhs.x == rhs.x && lhs.y == rhs.y; }
		public static bool operator != (Vector2Int lhs, Vector2Int rhs) { return !(lhs == rhs); }

		public bool Equals (Vector2Int other) { return this == other; }
		public override bool Equals (object other) { return other is Vector2Int v && this == v; }
		/// <summary>
		/// Seeded per process, so the hash changes between runs, unlike Unity's fixed mix of x and
		/// y.
		/// </summary>
		public override int GetHashCode () { return HashCode.Combine(x, y); }

		public override string ToString ()
		{
			CultureInfo c = CultureInfo.InvariantCulture;
			return "(" + x.ToString(c) + ", " + y.ToString(c) + ")";
		}
	}
}
