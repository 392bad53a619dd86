using UnityEngine;

/// <summary>
/// Daylight from the time of day: time follows TimeManager.Time, and luminosity gives the
/// daylight (0 night, 1 full day) at a time. The sun turns once a day and is as bright as the
/// daylight; the Clock dims its glow with the same curve.
/// </summary>
public class SkyManager : MonoBehaviour
{
    public AnimationCurve luminosity = new AnimationCurve(
        new Keyframe(0f, 0f), new Keyframe(0.23f, 0f), new Keyframe(0.3f, 1f),
        new Keyframe(0.75f, 1f), new Keyframe(0.82f, 0f), new Keyframe(1f, 0f));
    public float time;

    [SerializeField]
    private Light sun;

    private void Update()
    {
        time = TimeManager.Time;
        // Straight down at noon, at the horizon at 6:00 and 18:00.
        sun.transform.rotation = Quaternion.Euler(time * 360f - 90f, 170f, 0f);
        sun.intensity = luminosity.Evaluate(time);
    }
}
