/*
 * Vector3 helpers in the manner of Vector2Extensions: each edits its own copy and returns it.
 */
using UnityEngine;
public static class Vector3Extensions
{
    /// <summary>
    /// Adds a push without growing past maxMagnitude, or past the magnitude already held above it; a negative maxMagnitude sets no cap.
    /// </summary>
    public static Vector3 Push(this Vector3 vect, Vector3 add, float maxMagnitude)
    {
        Vector3 result = vect + add;
        if (maxMagnitude < 0f || result.sqrMagnitude <= maxMagnitude * maxMagnitude)
        {
            return result;
        }
        return Vector3.ClampMagnitude(result, Mathf.Max(maxMagnitude, vect.magnitude));
    }
    public static Vector3 ZeroX(this Vector3 vect)
    {
        vect.x = 0f;
        return vect;
    }
    public static Vector3 ZeroY(this Vector3 vect)
    {
        vect.y = 0f;
        return vect;
    }
    public static Vector3 ZeroZ(this Vector3 vect)
    {
        vect.z = 0f;
        return vect;
    }
    /// <summary>
    /// Speed in m/s to km/h.
    /// </summary>
    public static float MagnitudeToKPH(this Vector3 vect)
    {
        return vect.magnitude * 3.6f;
    }
    /// <summary>
    /// 1 when both point the same way, 0 at right angle, -1 when opposite, linear in the angle.
    /// </summary>
    public static float AnglePercent(this Vector3 vect, Vector3 other)
    {
        return 1f - Vector3.Angle(vect, other) / 90f;
    }
    public static Vector3 Multiply(this Vector3 vect, Axis designatedAxis, float value)
    {
        vect[(int)designatedAxis] *= value;
        return vect;
    }
    public static float HighestAxis(this Vector3 vect)
    {
        return Mathf.Max(vect.x, Mathf.Max(vect.y, vect.z));
    }
    public static Vector3 SetAxis(this Vector3 vect, Axis designatedAxis, float value)
    {
        vect[(int)designatedAxis] = value;
        return vect;
    }
    public static Vector3 Abs(this Vector3 vect)
    {
        return new Vector3(Mathf.Abs(vect.x), Mathf.Abs(vect.y), Mathf.Abs(vect.z));
    }
    public static Vector3 Round(this Vector3 vect, int digits)
    {
        return new Vector3((float)System.Math.Round(vect.x, digits), (float)System.Math.Round(vect.y, digits), (float)System.Math.Round(vect.z, digits));
    }
}
