// Stand-in for UnityEngine.Random: the engine's shared random numbers, drawn from System.Random.
using System;

namespace UnityEngine
{
	public static class Random
	{
		private static readonly System.Random generator = new System.Random();

		private const int Steps = 1 << 24;

		// A float in 0..1, both ends included.
		public static float value
		{
			get { return generator.Next(0, Steps + 1) / (float)Steps; }
		}

		// A float in min..max, both ends included (in either order).
		public static float Range (float minInclusive, float maxInclusive)
		{
			return minInclusive + (maxInclusive - minInclusive) * value;
		}

		// An int in min..max-1; max itself is never returned. Equal bounds give min; when max is
		// below min the two swap roles, giving max+1..min.
		public static int Range (int minInclusive, int maxExclusive)
		{
			if (maxExclusive == minInclusive)
			{
				return minInclusive;
			}
			if (maxExclusive < minInclusive)
			{
				return generator.Next(maxExclusive + 1, minInclusive + 1);
			}
			return generator.Next(minInclusive, maxExclusive);
		}

		// A point on the sphere of radius 1, evenly spread.
		public static Vector3 onUnitSphere
		{
			get
			{
				double z = generator.NextDouble() * 2.0 - 1.0;
				double angle = generator.NextDouble() * 2.0 * Math.PI;
				double r = Math.Sqrt(1.0 - z * z);
				return new Vector3((float)(r * Math.Cos(angle)), (float)(r * Math.Sin(angle)), (float)z);
			}
		}
	}
}
