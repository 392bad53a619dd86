/*
 * Plays door open and close sounds through one persistent instance, with each sound allowed at
 * most once per 0.3 s of real time.
 */
using UnityEngine;

public class DoorAudio : MonoBehaviour
{
	private static float[] lastPlayedTime = new float[2];

	static DoorAudio Instance;

	[SerializeField]
	private AudioSource audioSource;
	[SerializeField]
	private AudioClip doorOpen;
	[SerializeField]
	private AudioClip doorClose;

	private void Awake()
	{
		// Copies from scenes loaded later destroy themselves, keeping the first instance.
		if (Instance)
		{
			Destroy(gameObject);
			return;
		}
		Instance = this;
		transform.SetParent(null);
		DontDestroyOnLoad(gameObject);
	}

	public static void Play(bool open)
	{
		if (!Instance) return;

		// Index 0 tracks open and 1 tracks close, so each sound has its own cooldown.
		int ind = open ? 0 : 1;

		if (Time.realtimeSinceStartup - lastPlayedTime[ind] > 0.3f)
		{
			lastPlayedTime[ind] = Time.realtimeSinceStartup;
			Instance.audioSource.PlayOneShot(open ? Instance.doorOpen : Instance.doorClose);
		}
	}
}
