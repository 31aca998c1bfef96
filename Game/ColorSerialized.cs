/*
 * Holds a Color as four floats so it can be stored. The implicit operators let CopyField convert
 * between the two types, and a null value becomes black.
 */
using UnityEngine;

[System.Serializable]
public class ColorSerialized
{
    public ColorSerialized(Color targetColor)
    {
        r = targetColor.r;
        g = targetColor.g;
        b = targetColor.b;
        a = targetColor.a;
    }

    float r;
    float g;
    float b;
    float a;

    public static implicit operator ColorSerialized(Color c) {
        return new ColorSerialized(c);
    }

    public static implicit operator Color(ColorSerialized c) {
        return c != null ? new Color(c.r, c.g, c.b, c.a) : Color.black;
    }

    public Color ToColor() => new Color(r, g, b, a);
}
