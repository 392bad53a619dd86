// Stand-in for UnityEngine.Rect: a 2D rectangle given by its corner (x, y), width and height.
using System;
using System.Globalization;

namespace UnityEngine
{
	[Serializable]
	public struct Rect : IEquatable<Rect>
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect (float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		public Vector2 position
		{
			get { return new Vector2(x, y); }
			set { x = value.x; y = value.y; }
		}

		public Vector2 size
		{
			get { return new Vector2(width, height); }
			set { width = value.x; height = value.y; }
		}

		public Vector2 center
		{
			get { return new Vector2(x + width / 2f, y + height / 2f); }
			set { x = value.x - width / 2f; y = value.y - height / 2f; }
		}

		// Setting an edge moves that edge only; the opposite edge stays where it is.
		public float xMin
		{
			get { return x; }
			set { float oldMax = xMax; x = value; width = oldMax - x; }
		}

		public float yMin
		{
			get { return y; }
			set { float oldMax = yMax; y = value; height = oldMax - y; }
		}

		public float xMax
		{
			get { return x + width; }
			set { width = value - x; }
		}

		public float yMax
		{
			get { return y + height; }
			set { height = value - y; }
		}

		public static bool operator == (Rect lhs, Rect rhs)
		{
			return lhs.x == rhs.x && lhs.y == rhs.y && lhs.width == rhs.width && lhs.height == rhs.height;
		}

		public static bool operator != (Rect lhs, Rect rhs) { return !(lhs == rhs); }

		public bool Equals (Rect other) { return x.Equals(other.x) && y.Equals(other.y) && width.Equals(other.width) && height.Equals(other.height); }
		public override bool Equals (object other) { return other is Rect r && Equals(r); }
		/// <summary>
		/// HashCode.Combine is seeded anew in each process, so a Rect's hash changes from run to
		/// run, while Unity's Rect hash is mixed from the fields' own hashes and stays the same
		/// every run.
		/// </summary>
		public override int GetHashCode () { return HashCode.Combine(x, y, width, height); }

		public override string ToString ()
		{
			CultureInfo c = CultureInfo.InvariantCulture;
			return "(x:" + x.ToString("F2", c) + ", y:" + y.ToString("F2", c) + ", width:" + width.ToString("F2", c) + ", height:" + height.ToString("F2", c) + ")";
		}
	}
}
