/*
 * Shared preset curves over time and value 0..1. Each field holds one mutable instance, so editing
 * its keys changes it for every user.
 */
using UnityEngine;
public static class Curves
{
    public static AnimationCurve EaseInOutCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    public static AnimationCurve LinearCurve = AnimationCurve.Linear(0, 0, 1, 1);
    /// <summary>
    /// Tangent 3 at the start and 0 at the end makes LogCurve rise fast and then flatten;
    /// ExponetialCurve does the reverse.
    /// </summary>
    public static AnimationCurve LogCurve = new AnimationCurve(new Keyframe[] { new Keyframe(0, 0, 3, 3), new Keyframe(1, 1, 0, 0) });
    public static AnimationCurve ExponetialCurve = new AnimationCurve(new Keyframe[] { new Keyframe(0, 0, 0, 0), new Keyframe(1, 1, 3, 3) });
}
