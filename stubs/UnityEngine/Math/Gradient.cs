// Stand-in for UnityEngine.Gradient with GradientColorKey and GradientAlphaKey: colour and alpha keys over 0..1.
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
	}
}
