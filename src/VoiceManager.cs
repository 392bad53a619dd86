/*
 * Manages voice chat built on Dissonance over Mirror. On the first call, Init creates a persistent
 * object with DissonanceComms and the comms network, then loads enable, mute, volume and
 * muted-player values from Settings. Later calls only reapply the enabled state on clients. The
 * properties and setters write through to Settings and apply to Dissonance or the audio mixer.
 * Each frame, Update finds the local broadcast trigger, eases DuckingMultiplier toward a value
 * based on the loudest remote voice, and reapplies voice falloff when that setting changes.
 */
using Dissonance;
using Dissonance.Integrations.MirrorIgnorance;
using Mirror;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class VoiceManager : MonoBehaviour
{
    /// <summary>
    /// Stays at 1 with no ducking and falls toward Settings.Ducking while remote players speak.
    /// </summary>
    public static float DuckingMultiplier = 1;

    static VoiceManager Instance;
    static bool _isVoiceEnabled = true;
    static AudioMixer _audioMixer = Resources.Load<AudioMixer>("Audio Mixers/AudioMixer");
    static float _micVolume;
    static float _voiceVolume;
    static List<AudioSource> audioSources = new List<AudioSource>();
    static List<string> mutedPlayers = new List<string>();
    static VoiceBroadcastTrigger voiceBroadcastTrigger;
    static float prevVoiceFalloff;

    public static bool IsMuted => DissonanceComms.Instance.IsMuted;

    public static bool IsVoiceEnabled
    {
        get
        {
            return _isVoiceEnabled;
        }
        set
        {
            if (_isVoiceEnabled != value)
            {
                _isVoiceEnabled = value;
                if (Settings.VoiceEnabled != value)
                {
                    Settings.VoiceEnabled = value;
                }
                // The comms network stays enabled whenever this process is the server and
                // otherwise follows the flag; Reconnect applies the change.
                MirrorIgnoranceCommsNetwork.Instance.enabled = NetworkServer.active || _isVoiceEnabled;
                MirrorIgnoranceCommsNetwork.Reconnect();
                if (NetworkServer.active)
                {
                    MirrorIgnorancePlayer.ReconnectVoices();
                }
            }
        }
    }

    public static float MicVolume
    {
        get
        {
            return _micVolume;
        }
        set
        {
            if (_micVolume != value)
            {
                _micVolume = value;
                Settings.MicVolume = value;
                if (voiceBroadcastTrigger)
                {
                    voiceBroadcastTrigger.ActivationFader.Volume = value;
                }
            }
        }
    }

    public static float VoiceVolume
    { 
        get
        {
            return _voiceVolume;
        }
        set
        {
            if (_voiceVolume != value)
            {
                Settings.VoiceVolume = value;
            }
            _voiceVolume = value;
            // Converts linear volume to decibels as 40·log10(v): 1 gives 0, 0.5 gives about -12,
            // and 0.1 gives -40. Zero maps to -144 because log10(0) is negative infinity; the
            // mixer is set even when the value is unchanged.
            _audioMixer.SetFloat("Voice-Volume", value == 0 ? -144 : (40 * Mathf.Log10(value)));
        }
    }

    public static void Init()
    {
        if (DissonanceComms.Instance)
        {
            if (!NetworkServer.active)
            {
                // When Dissonance already exists, a client only re-syncs the enabled state of the
                // comms network.
                MirrorIgnoranceCommsNetwork.Instance.enabled = IsVoiceEnabled;
                MirrorIgnoranceCommsNetwork.Reconnect();
            }
        }
        else
        {
            GameObject gameObject = new GameObject("VoiceManager");
            Instance = gameObject.AddComponent<VoiceManager>();
            gameObject.AddComponent<DissonanceComms>();
            gameObject.AddComponent<MirrorIgnoranceCommsNetwork>();
            DontDestroyOnLoad(gameObject);
            // The setter acts only if the saved value differs from the default of true.
            IsVoiceEnabled = Settings.VoiceEnabled;
            DissonanceComms.Instance.IsMuted = Settings.Muted;
            _micVolume = Settings.MicVolume;
            _voiceVolume = Settings.VoiceVolume;
            _audioMixer.SetFloat("Voice-Volume", _voiceVolume == 0 ? -144 : (40 * Mathf.Log10(_voiceVolume)));
            prevVoiceFalloff = Settings.VoiceFalloff;
            // A quiet saved volume is raised when voice is on, so 0.05 becomes 0.3, and that new
            // value is written back to Settings.
            if (IsVoiceEnabled && VoiceVolume < 0.1f)
            {
                VoiceVolume = 0.3f;
            }

            string savedMutedPlayers = Settings.MutedPlayers;
            if (!string.IsNullOrEmpty(savedMutedPlayers))
            {
                mutedPlayers = new List<string>(savedMutedPlayers.Split(','));
            }

            // Falloff is reapplied whenever a player joins, so new voice sources get the current
            // minDistance.
            DissonanceComms.Instance.OnPlayerJoinedSession += ReloadVoiceFalloff;
        }
    }

    private void Update()
    {
        // Fetched once the local player exists; the player object is expected to carry a
        // VoiceBroadcastTrigger.
        if (voiceBroadcastTrigger == null && NetworkPlayer.Instance != null)
        {
            voiceBroadcastTrigger = NetworkPlayer.Instance.GetComponent<VoiceBroadcastTrigger>();
            voiceBroadcastTrigger.ActivationFader.Volume = MicVolume;
        }

        if (!NetworkPlayer.SinglePlayer && IsVoiceEnabled && Settings.Ducking < 1)
        {
            float highestAmplitude = 0;
            float multiplier = 30;

            foreach (NetworkPlayer networkPlayer in NetworkPlayer.Players.Values)
            {
                if (networkPlayer.voiceAmplitude == 0)
                {
                    continue;
                }
                if (highestAmplitude < networkPlayer.voiceAmplitude)
                {
                    highestAmplitude = networkPlayer.voiceAmplitude;
                }
            }

            if (highestAmplitude > 0)
            {
                // For example, amplitude 0.01 × 30 × VoiceVolume 0.5 gives 0.15, so the target is
                // 1 - 0.15 = 0.85, clamped to the range from Ducking to 1. The multiplier drops at
                // 8 per second and recovers at 1 per second.
                highestAmplitude *= multiplier * VoiceVolume;
            }
            highestAmplitude = Mathf.Clamp(1 - highestAmplitude, Settings.Ducking, 1);
            DuckingMultiplier = Mathf.MoveTowards(DuckingMultiplier, highestAmplitude, (DuckingMultiplier > highestAmplitude ? 8 : 1) * Time.deltaTime);
        }
        else if (DuckingMultiplier < 1)
        {
            // With ducking inactive, the multiplier returns to 1 at 1 per second.
            DuckingMultiplier = Mathf.MoveTowards(DuckingMultiplier, 1, Time.deltaTime);
        }

        if (prevVoiceFalloff != Settings.VoiceFalloff)
        {
            prevVoiceFalloff = Settings.VoiceFalloff;
            ReloadVoiceFalloff(null);
        }
    }

    public static void SetMuted(bool muted)
    {
        if (DissonanceComms.Instance.IsMuted != muted)
        {
            DissonanceComms.Instance.IsMuted = muted;
            Settings.Muted = muted;
        }
    }

    public static void SetLocallyMuted(string identifier, bool mute)
    {
        // Acts only when the state changes, then saves the whole list comma-joined to Settings.
        if (mutedPlayers.Contains(identifier) != mute)
        {
            if (mute)
            {
                mutedPlayers.Add(identifier);
            }
            else
            {
                mutedPlayers.Remove(identifier);
            }
            Settings.MutedPlayers = string.Join(",", mutedPlayers);
        }
    }

    public static bool GetLocallyMuted(string identifier)
    {
        return mutedPlayers.Contains(identifier);
    }

    /// <summary>
    /// Sets minDistance on every AudioSource under the VoiceManager object, inactive ones included;
    /// it is called on player join and from Update with null.
    /// </summary>
    static void ReloadVoiceFalloff(VoicePlayerState state)
    {
        Instance.GetComponentsInChildren(true, audioSources);
        foreach (AudioSource audioSource in audioSources)
        {
            audioSource.minDistance = Settings.VoiceFalloff;
        }
    }

}
