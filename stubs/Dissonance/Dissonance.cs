// Stand-in for Dissonance, the voice chat library (not on this machine; there is no microphone
// and no voice arrives): the comms component, the broadcast trigger and the voice settings keep
// the values set on them.
using System;
using UnityEngine;

namespace Dissonance
{
	public class DissonanceComms : MonoBehaviour
	{
		public static DissonanceComms Instance { get; private set; }

		// Whether the local player's voice is sent.
		public bool IsMuted { get; set; }

		// The capture device; null for the default one.
		public string MicrophoneName { get; set; }

		// Raised when a remote player joins the voice session (none does here).
		public event Action<VoicePlayerState> OnPlayerJoinedSession;

		void Awake ()
		{
			Instance = this;
		}

		// The state of a player in the voice session by its id; null, as no one is in it here.
		public VoicePlayerState FindPlayer (string playerId)
		{
			if (playerId == null) throw new ArgumentNullException(nameof(playerId));
			return null;
		}
	}

	// A player in the voice session.
	public abstract class VoicePlayerState
	{
		// The loudness of the player's voice, 0 when silent.
		public abstract float Amplitude { get; }
	}

	public class VoiceBroadcastTrigger : MonoBehaviour
	{
		public VolumeFaderSettings ActivationFader { get; private set; } = new VolumeFaderSettings();
	}

	[Serializable]
	public class VolumeFaderSettings
	{
		public float Volume = 1f;
	}
}

namespace Dissonance.Config
{
	using Dissonance.Audio.Capture;

	public sealed class VoiceSettings : ScriptableObject
	{
		static VoiceSettings s_Instance;

		public static VoiceSettings Instance
		{
			get
			{
				if (s_Instance == null) s_Instance = CreateInstance<VoiceSettings>();
				return s_Instance;
			}
		}

		public VadSensitivityLevels VadSensitivity { get; set; } = VadSensitivityLevels.MediumSensitivity;
	}
}

namespace Dissonance.Audio.Capture
{
	public enum VadSensitivityLevels { LowSensitivity, MediumSensitivity, HighSensitivity, VeryHighSensitivity }
}

namespace Dissonance.Audio.Playback
{
	// Plays one remote player's voice; none is made here.
	public class VoicePlayback : MonoBehaviour { }
}
