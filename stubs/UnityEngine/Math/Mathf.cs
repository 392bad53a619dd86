// Stand-in for UnityEngine.Mathf: float maths over System.Math, with Unity's rounding and angle rules.
using System;

namespace UnityEngine
{
	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = PI * 2f / 360f;
		public const float Infinity = float.PositiveInfinity;

		public static float Abs (float f) { return Math.Abs(f); }
		public static int Abs (int value) { return Math.Abs(value); }

		public static float Min (float a, float b) { return a < b ? a : b; }
		public static int Min (int a, int b) { return a < b ? a : b; }

		public static float Max (float a, float b) { return a > b ? a : b; }
		public static int Max (int a, int b) { return a > b ? a : b; }

		public static float Max (params float[] values)
		{
			if (values.Length == 0)
			{
				return 0f;
			}
			float m = values[0];
			for (int i = 1; i < values.Length; i++)
			{
				if (values[i] > m)
				{
					m = values[i];
				}
			}
			return m;
		}

		public static float Clamp (float value, float min, float max)
		{
			if (value < min)
			{
				return min;
			}
			if (value > max)
			{
				return max;
			}
			return value;
		}

		public static int Clamp (int value, int min, int max)
		{
			if (value < min)
			{
				return min;
			}
			if (value > max)
			{
				return max;
			}
			return value;
		}

		public static float Clamp01 (float value) { return Clamp(value, 0f, 1f); }

		// Unity's Sign gives 1 for zero.
		public static float Sign (float f) { return f >= 0f ? 1f : -1f; }

		// Unity rounds halves to the even number, like System.Math.Round.
		public static float Round (float f) { return (float)Math.Round(f); }
		public static int RoundToInt (float f) { return (int)Math.Round(f); }
		public static int CeilToInt (float f) { return (int)Math.Ceiling(f); }
		public static int FloorToInt (float f) { return (int)Math.Floor(f); }

		public static float Pow (float f, float p) { return (float)Math.Pow(f, p); }
		public static float Sqrt (float f) { return (float)Math.Sqrt(f); }
		public static float Log10 (float f) { return (float)Math.Log10(f); }
		public static float Sin (float f) { return (float)Math.Sin(f); }
		public static float Cos (float f) { return (float)Math.Cos(f); }
		public static float Tan (float f) { return (float)Math.Tan(f); }
		public static float Atan2 (float y, float x) { return (float)Math.Atan2(y, x); }

		public static float Lerp (float a, float b, float t) { return a + (b - a) * Clamp01(t); }
		public static float LerpUnclamped (float a, float b, float t) { return a + (b - a) * t; }

		// Wraps t into 0..length.
		private static float Repeat (float t, float length)
		{
			// Unity's Mathf.Repeat is public, but here it is private, so only DeltaAngle below can
			// use it.
			return Clamp(t - (float)Math.Floor(t / length) * length, 0f, length);
		}

		// The shortest difference between two angles in degrees, in -180..180.
		private static float DeltaAngle (float current, float target)
		{
			// Unity's Mathf.DeltaAngle is public, but here it is private, so only LerpAngle can
			// use it.
			float delta = Repeat(target - current, 360f);
			if (delta > 180f)
			{
				delta -= 360f;
			}
			return delta;
		}

		// Lerps between two angles in degrees the short way round.
		public static float LerpAngle (float a, float b, float t)
		{
			return a + DeltaAngle(a, b) * Clamp01(t);
		}

		public static float MoveTowards (float current, float target, float maxDelta)
		{
			if (Math.Abs(target - current) <= maxDelta)
			{
				return target;
			}
			return current + Sign(target - current) * maxDelta;
		}
	}
}
