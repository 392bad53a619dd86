// Stand-in for UnityEngine.Vector2: a 2D vector with Unity's operators, approximate equality and conversions.
using System;
using System.Globalization;

namespace UnityEngine
{
	[Serializable]
	public struct Vector2 : IEquatable<Vector2>
	{
		public const float kEpsilon = 0.00001f;

		public float x;
		public float y;

		public Vector2 (float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public static Vector2 zero { get { return new Vector2(0f, 0f); } }
		public static Vector2 one { get { return new Vector2(1f, 1f); } }
		public static Vector2 up { get { return new Vector2(0f, 1f); } }
		public static Vector2 right { get { return new Vector2(1f, 0f); } }

		public float sqrMagnitude { get { return x * x + y * y; } }
		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }

		public static float Distance (Vector2 a, Vector2 b) { return (a - b).magnitude; }
		public static Vector2 Scale (Vector2 a, Vector2 b) { return new Vector2(a.x * b.x, a.y * b.y); }

		public static Vector2 Lerp (Vector2 a, Vector2 b, float t)
		{
			t = Mathf.Clamp01(t);
			return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
		}

		public static Vector2 operator + (Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
		public static Vector2 operator - (Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
		public static Vector2 operator * (Vector2 a, Vector2 b) { return new Vector2(a.x * b.x, a.y * b.y); }
		public static Vector2 operator * (Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
		public static Vector2 operator / (Vector2 a, float d) { return new Vector2(a.x / d, a.y / d); }

		// Unity's rule: equal when the difference is shorter than kEpsilon.
		public static bool operator == (Vector2 lhs, Vector2 rhs) { return (lhs - rhs).sqrMagnitude < kEpsilon * kEpsilon; }
		public static bool operator != (Vector2 lhs, Vector2 rhs) { return !(lhs == rhs); }

		public static implicit operator Vector2 (Vector3 v) { return new Vector2(v.x, v.y); }

		/// <summary>
		/// float.Equals makes a NaN component equal to NaN here, while Unity's Vector2.Equals
		/// compares with ==, where NaN never equals itself.
		/// </summary>
		public bool Equals (Vector2 other) { return x.Equals(other.x) && y.Equals(other.y); }
		public override bool Equals (object other) { return other is Vector2 v && Equals(v); }
		/// <summary>
		/// Seeded per process, so this hash differs between runs, unlike Unity's fixed mix of the
		/// components' hashes.
		/// </summary>
		public override int GetHashCode () { return HashCode.Combine(x, y); }

		public override string ToString () { return ToString("F2"); }

		public string ToString (string format)
		{
			CultureInfo c = CultureInfo.InvariantCulture;
			return "(" + x.ToString(format, c) + ", " + y.ToString(format, c) + ")";
		}
	}
}
