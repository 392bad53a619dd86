// Stand-in for UnityEngine.AnimationClip (the Unity engine is not on this machine): a clip keeps the
// curves set on it and gives its length (the animator's state times are taken over it); nothing
// plays it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class AnimationClip : Object
	{
		readonly List<(string path, Type type, string property, AnimationCurve curve)> m_Curves = new List<(string, Type, string, AnimationCurve)>();

		public float frameRate { get; set; } = 60f;

		// The time of the last key of its longest curve, 0 without keys.
		public float length
		{
			get
			{
				float length = 0f;
				foreach ((string, Type, string, AnimationCurve curve) c in m_Curves)
					if (c.curve.length > 0) length = Mathf.Max(length, c.curve[c.curve.length - 1].time);
				return length;
			}
		}

		public void SetCurve (string relativePath, Type type, string propertyName, AnimationCurve curve)
		{
			m_Curves.RemoveAll(c => c.path == relativePath && c.type == type && c.property == propertyName);
			if (curve != null) m_Curves.Add((relativePath, type, propertyName, curve));
		}

		// Where the localRotation keys of one object turn more than half a turn from one key to the
		// next, the later quaternion is negated, so that the rotation takes the short way.
		public void EnsureQuaternionContinuity ()
		{
			var byPath = new Dictionary<string, AnimationCurve[]>();
			foreach ((string path, Type type, string property, AnimationCurve curve) in m_Curves)
			{
				int axis = "xyzw".IndexOf(property.StartsWith("localRotation.") && property.Length == 15 ? property[14] : '?');
				if (axis < 0) continue;
				if (!byPath.TryGetValue(path, out AnimationCurve[] parts)) byPath[path] = parts = new AnimationCurve[4];
				parts[axis] = curve;
			}
			foreach (AnimationCurve[] parts in byPath.Values)
			{
				if (Array.IndexOf(parts, null) >= 0) continue;
				Keyframe[][] keys = Array.ConvertAll(parts, p => p.keys);
				int count = keys[0].Length;
				if (Array.Exists(keys, k => k.Length != count)) continue;
				for (int i = 1; i < count; i++)
				{
					float dot = 0f;
					for (int a = 0; a < 4; a++) dot += keys[a][i - 1].value * keys[a][i].value;
					if (dot >= 0f) continue;
					for (int a = 0; a < 4; a++) keys[a][i].value = -keys[a][i].value;
				}
				for (int a = 0; a < 4; a++) parts[a].keys = keys[a];
			}
		}
	}
}
