/*
 * Plays console sound effects through one AudioSource on the same object, adding a mostly 3D
 * source in Awake if none exists. Awake packs the serialized clips into an array in Sounds enum
 * order, and PlaySound uses the enum value as the index, throttles repeats and slightly randomizes
 * pitch and volume.
 */
using System;
using UnityEngine;

/// <summary>
/// Plays sounds on power, reset and eject button.
/// </summary>
public class GameSystemSFX : MonoBehaviour
{
	/// <summary>
	/// Values double as indexes into clips and lastPlayTimes, so their order must match the array
	/// built in Awake.
	/// </summary>
	public enum Sounds
	{
		powerButton,
		resetButton,
		ejectButton,
		open,
		close,
		insert,
		remove
	}

	[SerializeField]
	private AudioClip powerButton;
	[SerializeField]
	private AudioClip resetButton;
	[SerializeField]
	private AudioClip ejectButton;
	[SerializeField]
	private AudioClip open;
	[SerializeField]
	private AudioClip close;
	[SerializeField]
	private AudioClip insert;
	[SerializeField]
	private AudioClip remove;

	private AudioClip[] clips;
	private float[] lastPlayTimes;

	private const float MIN_VOLUME = 0.9f;
	private const float MAX_VOLUME = 1f;
	private const float MIN_PITCH = 0.9f;
	private const float MAX_PITCH = 1.05f;

	private AudioSource audioSource;

	private void Awake()
	{
		audioSource = GetComponent<AudioSource>();

		if (audioSource == null)
		{
			audioSource = gameObject.AddComponent<AudioSource>();
			audioSource.spatialBlend = 0.9f;
		}

		audioSource.playOnAwake = false;

		clips = new[] { powerButton, resetButton, ejectButton, open, close, insert, remove };

		lastPlayTimes = new float[clips.Length];
	}

	public void PlaySound(Sounds sound)
	{
		int typeIndex = (int)sound;

		// Each sound keeps its own timer, so a repeat of the same sound within 0.04 seconds is
		// dropped while a different sound still plays.
		if ((Time.time - lastPlayTimes[typeIndex]) < 0.04f)
		{
			// Too soon
			return;
		}

		lastPlayTimes[typeIndex] = Time.time;

		AudioClip clip = clips[typeIndex];
		// A slot left empty in the Inspector still updates the timer but plays nothing.
		if (clip != null)
		{
			audioSource.pitch = UnityEngine.Random.Range(MIN_PITCH, MAX_PITCH);
			audioSource.volume = UnityEngine.Random.Range(MIN_VOLUME, MAX_VOLUME);

			audioSource.PlayOneShot(clip);
		}
	}
}
