// Stand-in for UnityEngine.Gradient with GradientColorKey and GradientAlphaKey: colour and alpha keys blended over 0..1.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey (Color col, float time)
		{
			color = col;
			this.time = time;
		}
	}

	[Serializable]
	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey (float alpha, float time)
		{
			this.alpha = alpha;
			this.time = time;
		}
	}

	[Serializable]
	public class Gradient
	{
		// A new gradient is opaque white, as in Unity: keys at times 0 and 1.
		private GradientColorKey[] colors =
		{
			new GradientColorKey(Color.white, 0f),
			new GradientColorKey(Color.white, 1f),
		};

		private GradientAlphaKey[] alphas =
		{
			new GradientAlphaKey(1f, 0f),
			new GradientAlphaKey(1f, 1f),
		};

		// Copies of the keys, sorted by time.
		public GradientColorKey[] colorKeys { get { return (GradientColorKey[])colors.Clone(); } }
		public GradientAlphaKey[] alphaKeys { get { return (GradientAlphaKey[])alphas.Clone(); } }

		public void SetKeys (GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
		{
			GradientColorKey[] c = (GradientColorKey[])(colorKeys ?? new GradientColorKey[0]).Clone();
			GradientAlphaKey[] a = (GradientAlphaKey[])(alphaKeys ?? new GradientAlphaKey[0]).Clone();
			Array.Sort(c, (p, q) => p.time.CompareTo(q.time));
			Array.Sort(a, (p, q) => p.time.CompareTo(q.time));
			colors = c;
			alphas = a;
		}

		// The colour at time (0..1): each channel is blended linearly between the keys around it
		// and held at the first and last key outside them.
		public Color Evaluate (float time)
		{
			Color rgb = Color.white;
			if (colors.Length > 0)
			{
				int i = Segment(colors.Length, k => colors[k].time, time, out float f);
				rgb = Color.Lerp(colors[i].color, colors[Math.Min(i + 1, colors.Length - 1)].color, f);
			}
			float alpha = 1f;
			if (alphas.Length > 0)
			{
				int i = Segment(alphas.Length, k => alphas[k].time, time, out float f);
				alpha = Mathf.Lerp(alphas[i].alpha, alphas[Math.Min(i + 1, alphas.Length - 1)].alpha, f);
			}
			return new Color(rgb.r, rgb.g, rgb.b, alpha);
		}

		// The index of the key at or before time and the fraction of the way to the next key.
		private static int Segment (int count, Func<int, float> timeOf, float time, out float fraction)
		{
			fraction = 0f;
			if (time <= timeOf(0))
			{
				return 0;
			}
			for (int i = 0; i < count - 1; i++)
			{
				float t0 = timeOf(i);
				float t1 = timeOf(i + 1);
				if (time < t1)
				{
					fraction = t1 > t0 ? (time - t0) / (t1 - t0) : 0f;
					return i;
				}
			}
			return count - 1;
		}
	}
}
