// Stand-in for UnityEngine.Audio.AudioMixer (the Unity engine is not on this machine): the exposed
// parameters keep the values set on them; nothing is mixed.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> m_Parameters = new Dictionary<string, float>();

		public bool SetFloat (string name, float value)
		{
			m_Parameters[name] = value;
			return true;
		}

		public bool GetFloat (string name, out float value)
		{
			return m_Parameters.TryGetValue(name, out value);
		}
	}
}
