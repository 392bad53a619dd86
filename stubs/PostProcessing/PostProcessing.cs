// Stand-in for Unity's Post Processing Stack v2 (UnityEngine.Rendering.PostProcessing; the package
// is not on this machine): nothing is drawn; volumes, profiles, effect settings and their
// parameters keep their values.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
	public abstract class ParameterOverride
	{
		public bool overrideState;
	}

	[Serializable]
	public class ParameterOverride<T> : ParameterOverride
	{
		public T value;

		public static implicit operator T (ParameterOverride<T> prop) { return prop.value; }
	}

	[Serializable]
	public sealed class FloatParameter : ParameterOverride<float> { }

	public class PostProcessEffectSettings : ScriptableObject
	{
		public bool active = true;
	}

	public enum ScreenSpaceReflectionPreset { Lower, Low, Medium, High, Higher, Ultra, Overkill, Custom }

	[Serializable]
	public sealed class ScreenSpaceReflectionPresetParameter : ParameterOverride<ScreenSpaceReflectionPreset> { }

	public sealed class ScreenSpaceReflections : PostProcessEffectSettings
	{
		public ScreenSpaceReflectionPresetParameter preset = new ScreenSpaceReflectionPresetParameter { value = ScreenSpaceReflectionPreset.Medium };
	}

	public sealed class Bloom : PostProcessEffectSettings
	{
		public FloatParameter diffusion = new FloatParameter { value = 7f };
	}

	public sealed class PostProcessProfile : ScriptableObject
	{
		public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

		public bool TryGetSettings<T> (out T outSetting) where T : PostProcessEffectSettings
		{
			foreach (PostProcessEffectSettings setting in settings)
			{
				if (setting is T found)
				{
					outSetting = found;
					return true;
				}
			}
			outSetting = null;
			return false;
		}
	}

	public sealed class PostProcessVolume : MonoBehaviour
	{
		[NonSerialized] PostProcessProfile m_Profile;

		// The volume's profile (an empty one until settings are added to it).
		public PostProcessProfile profile
		{
			// This getter makes an empty profile on the first read, while the package's getter
			// starts the profile as a copy of the volume's sharedProfile, a field this stub does
			// not have.
			get
			{
				if (m_Profile == null) m_Profile = ScriptableObject.CreateInstance<PostProcessProfile>();
				return m_Profile;
			}
		}
	}

	public sealed class PostProcessLayer : MonoBehaviour
	{
		public enum Antialiasing { None, FastApproximateAntialiasing, SubpixelMorphologicalAntialiasing, TemporalAntialiasing }

		public Antialiasing antialiasingMode = Antialiasing.None;
	}
}
