/*
 * Small Color helpers: alpha replacement on a copy, and a blend that interpolates in HSV space.
 */
using UnityEngine;

public static class ColorExtensions
{
    public static Color SetAlpha(this Color target, float a)
    {
        target.a = a;
        return target;
    }

    /// <summary>
    /// Scratch storage shared by every LerpToColorHue call; each call overwrites both fields before
    /// it reads them.
    /// </summary>
    private static Vector3 minHsv = Vector3.zero;
    private static Vector3 maxHsv = Vector3.zero;

    public static Color LerpToColorHue(this Color startColor, Color target, float lerpValue)
    {
        Color.RGBToHSV(startColor, out minHsv.x, out minHsv.y, out minHsv.z);
        Color.RGBToHSV(target, out maxHsv.x, out maxHsv.y, out maxHsv.z);

        // Hue is lerped directly, with no wrap-around: hues 0.9 and 0.1 at lerpValue 0.5 give 0.5,
        // not 0.
        return Color.HSVToRGB(
            Mathf.Lerp(minHsv.x, maxHsv.x, lerpValue),
            Mathf.Lerp(minHsv.y, maxHsv.y, lerpValue),
            Mathf.Lerp(minHsv.z, maxHsv.z, lerpValue)
        );
    }
}
