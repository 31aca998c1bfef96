/*
 * Formats seconds as minutes:seconds timer text, with float versions of the integer reduce and
 * range helpers.
 */
using System;
using UnityEngine;
public static class FloatExtensions
{
    public static string ToTimerString(this float time)
    {
        // Rounding before splitting keeps 59.999 from printing "00:60.00"; it gives "01:00.00".
        // E.g. 125.456 gives "02:05.46".
        time = (float)Math.Round(time, 2);

        var str = Mathf.Floor(time / 60).ToString("00") + ":" + (time % 60).ToString("00.00");
        return str;
    }
    public static string ToTimerString(this float time, bool millisecs)
    {
        // Same layout with three decimals; e.g. 125.4567 gives "02:05.457".
        time = (float)Math.Round(time, 3);

        var str = Mathf.Floor(time / 60).ToString("00") + ":" + (time % 60).ToString("00.000");
        return str;
    }
    /// <summary>
    /// Max(abs(No)-Amount,0)*signOf(No)
    /// </summary>
    /// <returns>If the number is not zero, the value is always moving towards zero.</returns>
    public static float Reduce(this float number, float amount)
    {
        // Same rule as the int Reduce: moves toward zero and stops at 0.
        if (number >= 0)
        {
            return Math.Max(number - amount, 0);
        }
        else
        {
            return Mathf.Min(number + amount, 0);
        }
    }

    public static bool IsBetween(this float num, float lower, float upper, bool inclusive = false)
    {
        return inclusive
            ? lower <= num && num <= upper
            : lower < num && num < upper;
    }
}
