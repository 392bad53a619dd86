// Stand-in for UnityEngine.AnimationCurve: keys sorted by time, evaluated as Hermite splines between keys and clamped outside them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Serializable]
	public class AnimationCurve
	{
		private readonly List<Keyframe> curve = new List<Keyframe>();

		public AnimationCurve ()
		{
		}

		public AnimationCurve (params Keyframe[] keys)
		{
			this.keys = keys;
		}

		// A copy of the keys; setting it replaces them, sorted by time.
		public Keyframe[] keys
		{
			get
			{
				return curve.ToArray();
			}
			set
			{
				curve.Clear();
				if (value != null)
				{
					curve.AddRange(value);
				}
				curve.Sort((a, b) => a.time.CompareTo(b.time));
			}
		}

		public int length { get { return curve.Count; } }

		public Keyframe this[int index] { get { return curve[index]; } }

		// Adds a key with smooth tangents: the slope between its neighbours, or towards its one
		// neighbour at either end. Returns its index, or -1 if a key already sits at that time.
		public int AddKey (float time, float value)
		{
			int index = 0;
			while (index < curve.Count && curve[index].time < time)
			{
				index++;
			}
			if (index < curve.Count && curve[index].time == time)
			{
				return -1;
			}
			float tangent = 0f;
			bool hasPrevious = index > 0;
			bool hasNext = index < curve.Count;
			if (hasPrevious && hasNext)
			{
				tangent = (curve[index].value - curve[index - 1].value) / (curve[index].time - curve[index - 1].time);
			}
			else if (hasPrevious)
			{
				tangent = (value - curve[index - 1].value) / (time - curve[index - 1].time);
			}
			else if (hasNext)
			{
				tangent = (curve[index].value - value) / (curve[index].time - time);
			}
			curve.Insert(index, new Keyframe(time, value, tangent, tangent));
			return index;
		}

		public float Evaluate (float time)
		{
			int count = curve.Count;
			if (count == 0)
			{
				return 0f;
			}
			if (count == 1 || time <= curve[0].time)
			{
				return curve[0].value;
			}
			if (time >= curve[count - 1].time)
			{
				return curve[count - 1].value;
			}

			// The last key at or before time.
			int lo = 0;
			int hi = count - 1;
			while (hi - lo > 1)
			{
				int mid = (lo + hi) / 2;
				if (curve[mid].time <= time)
				{
					lo = mid;
				}
				else
				{
					hi = mid;
				}
			}
			Keyframe k0 = curve[lo];
			Keyframe k1 = curve[hi];

			// An infinite tangent makes a step: the value holds until the next key.
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
			{
				return k0.value;
			}

			float dt = k1.time - k0.time;
			float s = (time - k0.time) / dt;
			float s2 = s * s;
			float s3 = s2 * s;
			float m0 = k0.outTangent * dt;
			float m1 = k1.inTangent * dt;
			return (2f * s3 - 3f * s2 + 1f) * k0.value
				+ (s3 - 2f * s2 + s) * m0
				+ (-2f * s3 + 3f * s2) * k1.value
				+ (s3 - s2) * m1;
		}
	}
}
