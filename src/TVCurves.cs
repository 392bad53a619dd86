/*
 * A data-only asset holding eight animation curves, four for turning on and four for turning off.
 */
using UnityEngine;

public class TVCurves : ScriptableObject
{
    public AnimationCurve turnOnBrightness, turnOnLight, turnOnX, turnOnY;
    public AnimationCurve turnOffBrightness, turnOffLight, turnOffX, turnOffY;
}
