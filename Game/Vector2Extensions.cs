/*
 * Vector2 helpers that edit their own copy of the struct and return it, so the caller's vector
 * changes only if the result is assigned back.
 */
using UnityEngine;
public static class Vector2Extensions
{
    public static Vector2 AllSetTo(this Vector2 vect, float value = 0f)
    {
        vect.x = vect.y = value;
        return vect;
    }
    public static Vector2 ZeroX(this Vector2 vect)
    {
        vect.x = 0f;
        return vect;
    }
    public static Vector2 ZeroY(this Vector2 vect)
    {
        vect.y = 0f;
        return vect;
    }
    public static Vector2 SetAxis(this Vector2 vect, Axis designatedAxis, float value)
    {
        // Any Axis value other than x writes y.
        if (designatedAxis == Axis.x)
        {
            vect.x = value;
        }
        else
        {
            vect.y = value;
        }
        return vect;
    }
}
