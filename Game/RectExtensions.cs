/*
 * Fluent setters and adders for Rect. Rect is a struct, so each method changes and returns a copy,
 * and the caller must keep the result, e.g. r = r.AddX(5).
 */
using UnityEngine;

public static class RectExtensions
{
    public static Rect SetX(this Rect rect, float x)
    {
        rect.x = x;
        return rect;
    }

    public static Rect SetY(this Rect rect, float y)
    {
        rect.y = y;
        return rect;
    }

    public static Rect SetW(this Rect rect, float width)
    {
        rect.width = width;
        return rect;
    }

    public static Rect SetH(this Rect rect, float height)
    {
        rect.height = height;
        return rect;
    }

    /// <summary>
    /// Adding to x or y moves the rect and keeps its size; nothing is clamped, so AddW or AddH can
    /// leave a negative size.
    /// </summary>
    public static Rect AddX(this Rect rect, float x)
    {
        rect.x += x;
        return rect;
    }

    public static Rect AddY(this Rect rect, float y)
    {
        rect.y += y;
        return rect;
    }

    public static Rect AddW(this Rect rect, float width)
    {
        rect.width += width;
        return rect;
    }

    public static Rect AddH(this Rect rect, float height)
    {
        rect.height += height;
        return rect;
    }
}
