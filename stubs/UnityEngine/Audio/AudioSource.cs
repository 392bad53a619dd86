// Stand-in for UnityEngine.AudioSource, AudioClip and AudioListener (the Unity engine is not on this
// machine): they keep their settings, and nothing is heard.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }

		public float volume { get; set; } = 1f;

		public float pitch { get; set; } = 1f;

		public bool playOnAwake { get; set; } = true;

		public float spatialBlend { get; set; }

		public float minDistance { get; set; } = 1f;

		public void Play () { }

		public void PlayOneShot (AudioClip clip) { }

		// Plays the clip from a temporary "One shot audio" object at the position, removed once the
		// clip is over (clips have no length here, so at the end of the frame).
		public static void PlayClipAtPoint (AudioClip clip, Vector3 position, float volume)
		{
			var go = new GameObject("One shot audio");
			go.transform.position = position;
			AudioSource source = go.AddComponent<AudioSource>();
			source.clip = clip;
			source.volume = volume;
			source.spatialBlend = 1f;
			source.Play();
			Object.Destroy(go);
		}
	}

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
	}
}
