/*
 * Builds animation clips for a system's on, off, reset, open, close, insert and remove motions
 * from simple settings. Each SystemProceduralAnimation gives a target transform, begin and end
 * poses, and a curve that is either custom or looked up by name. Init turns every usable entry
 * into a clip by sampling that curve, and GetAnimationClips forces a rebuild so that current field
 * values are used.
 */
using UnityEngine;

[System.Serializable]
public class SystemProceduralAnimation
{
    public bool enabled;
    public Transform transform;
    public AnimationCurve customCurve;
    public string curveName;
    public bool useCustomCurve;

    public Vector3 beginPosition;
    public Vector3 endPosition;
    public Vector3 beginRotation;
    public Vector3 endRotation;

    /// <summary>
    /// Returns the custom curve when useCustomCurve is set; otherwise it looks the curve up by
    /// curveName.
    /// </summary>
    public AnimationCurve Curve
    {
        get
        {
            if (useCustomCurve)
            {
                return customCurve;
            }
            else
            {
                return GameSystemCurveDatabase.FindCurve(curveName);
            }
        }
    }
}

public class SystemProceduralAnimator : MonoBehaviour
{
    [SerializeField] SystemProceduralAnimation on = new SystemProceduralAnimation();
    [SerializeField] SystemProceduralAnimation off = new SystemProceduralAnimation();
    [SerializeField] SystemProceduralAnimation reset = new SystemProceduralAnimation();
    [SerializeField] SystemProceduralAnimation open = new SystemProceduralAnimation();
    [SerializeField] SystemProceduralAnimation close = new SystemProceduralAnimation();
    [SerializeField] SystemProceduralAnimation insert = new SystemProceduralAnimation();
    [SerializeField] SystemProceduralAnimation remove = new SystemProceduralAnimation();

    /// <summary>
    /// The slot order here must match animationNames, because a clip takes its name from the same
    /// index.
    /// </summary>
    SystemProceduralAnimation[] proceduralAnimations;
    AnimationClip[] animationClips;
    bool inited = false;

    const float FRAMERATE = 90;
    readonly string[] curveElements = { "x", "y", "z", "w" };
    readonly string[] animationNames = { "On", "Off", "Reset", "Open", "Close", "Insert", "Remove" };

    public void Init()
    {
        if (inited)
        {
            return;
        }
        inited = true;

        proceduralAnimations = new SystemProceduralAnimation[7] { on, off, reset, open, close, insert, remove };
        animationClips = new AnimationClip[proceduralAnimations.Length];

        for (int i = 0; i < proceduralAnimations.Length; i++)
        {
            var proceduralAnimation = proceduralAnimations[i];

            // A slot is skipped if it is disabled, has no target, or has no curve or an empty
            // curve; skipped slots stay null in animationClips.
            if (proceduralAnimation.enabled
                && proceduralAnimation.transform != null
                && proceduralAnimation.Curve != null
                && proceduralAnimation.Curve.length > 0)
            {
                bool samePosition = proceduralAnimation.beginPosition == proceduralAnimation.endPosition;
                bool sameRotation = proceduralAnimation.beginRotation == proceduralAnimation.endRotation;

                // A clip is built only if the position or the rotation actually changes.
                if ((!samePosition) || (!sameRotation))
                {
                    animationClips[i] = GenerateAnimation(proceduralAnimation);
                    animationClips[i].name = animationNames[i];
                }
            }
        }
    }

    public AnimationClip GenerateAnimation(SystemProceduralAnimation proceduralAnimation)
    {
        // The curves are bound by the target's path relative to this animator's transform.
        string relativePath = Utils.GetRelativePath(transform, proceduralAnimation.transform);

        AnimationClip animationClip = new AnimationClip();
        animationClip.frameRate = FRAMERATE;
        AnimationCurve curveToEvaluate = proceduralAnimation.Curve;
        // The time of the curve's last key sets the clip length.
        float duration = curveToEvaluate[curveToEvaluate.length - 1].time;

        if (proceduralAnimation.beginPosition != proceduralAnimation.endPosition)
        {
            AnimationCurve[] animationCurves = new AnimationCurve[3];
            for (int i = 0; i < 3; i++)
            {
                animationCurves[i] = new AnimationCurve();
                // Keys are added every 1/90 s, and the last key is placed exactly at duration. For
                // example, a 0.5 s curve gives keys at 0, 1/90, 2/90 and so on, ending at 0.5; a
                // zero-length curve gives one key at 0.
                for (float time = 0; ; time += 1 / FRAMERATE)
                {
                    if (time > duration)
                    {
                        time = duration;
                    }
                    // The curve value is the unclamped blend factor, so values above 1 or below 0
                    // overshoot the end or begin position.
                    float value = Mathf.LerpUnclamped(proceduralAnimation.beginPosition[i], proceduralAnimation.endPosition[i], curveToEvaluate.Evaluate(time));
                    animationCurves[i].AddKey(time, value);
                    if (time == duration)
                    {
                        break;
                    }
                }
                animationClip.SetCurve(relativePath, typeof(Transform), "localPosition." + curveElements[i], animationCurves[i]);
            }
        }

        if (proceduralAnimation.beginRotation != proceduralAnimation.endRotation)
        {
            Quaternion beginRotation = Quaternion.Euler(proceduralAnimation.beginRotation);
            Quaternion endRotation = Quaternion.Euler(proceduralAnimation.endRotation);

            AnimationCurve[] animationCurves = new AnimationCurve[4];
            for (int i = 0; i < 4; i++)
            {
                animationCurves[i] = new AnimationCurve();
            }

            for (float time = 0; ; time += 1 / FRAMERATE)
            {
                if (time > duration)
                {
                    time = duration;
                }
                // Euler angles become quaternions so the blend follows a rotation path, with one
                // curve for each of x, y, z and w.
                Quaternion keyFrameValue = Quaternion.LerpUnclamped(beginRotation, endRotation, curveToEvaluate.Evaluate(time));

                for (int i = 0; i < 4; i++)
                {
                    animationCurves[i].AddKey(time, keyFrameValue[i]);
                }

                if (time == duration)
                {
                    break;
                }
            }

            for (int i = 0; i < 4; i++)
            {
                animationClip.SetCurve(relativePath, typeof(Transform), "localRotation." + curveElements[i], animationCurves[i]);
            }
        }

        // Flips quaternion key signs where needed so that the rotation does not spin the long way
        // between neighboring keys.
        animationClip.EnsureQuaternionContinuity();
        return animationClip;
    }

    public AnimationClip[] GetAnimationClips()
    {
        // Resetting the guard makes Init rebuild every clip from the current settings.
        inited = false;
        Init();
        return animationClips;
    }
}
