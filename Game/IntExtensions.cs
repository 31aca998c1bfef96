/*
 * Integer helpers for stepping toward zero, wrapping into a range, non-negative modulo and range
 * tests.
 */
using System;
using UnityEngine;

public static class IntExtensions
{
    /// <summary>
    /// Max(abs(No)-Amount,0)*signOf(No)
    /// </summary>
    /// <returns>If the number is not zero, the value is always moving towards zero.</returns>
    public static int Reduce(this int number, int amount)
    {
        // Zero counts as non-negative; e.g. 2.Reduce(5) gives 0 and -5.Reduce(3) gives -2, never
        // crossing zero.
        if (number>= 0)
        {
            return Math.Max(number - amount, 0);
        }
        else
        {
            return Mathf.Min(number + amount, 0);
        }
    }
    /// <summary>
    /// If number exceeds the maxInclusive, it loops back at the minInclusive.
    /// if number is less than minInclusive, it loops through at the maxInclusive.
    /// Vice versa works as well.
    /// </summary>
    public static int LoopAround(this int number, int minInclusive, int maxInclusive)
    {
        // Only one wrap is applied: in 0..9, 10 becomes 0, 12 becomes 2 and -1 becomes 9, but 25
        // becomes 15.
        if (number > maxInclusive)
        {
            number = number - maxInclusive + minInclusive-1;
        }
        else if (number < minInclusive)
        {
            number = number - minInclusive + maxInclusive + 1;
        }
        return number;
    }
    public static int Modulo(this int a, int n)
    {
        // A zero divisor returns 0 instead of throwing DivideByZeroException.
        if (n == 0)
            return 0;
        int r = a % n;
        // C# % keeps the sign of a, so -3 % 5 is -3, shifted here to 2.
        return r < 0 ? r + n : r;
    }
    public static float Percentage(this int number, float min, float max, float maxPercent=1)
    {
        // InverseLerp clamps to 0..1; e.g. 5 in 0..10 with maxPercent 100 gives 50, and 15 gives
        // 100.
        return Mathf.InverseLerp(min, max, number) * maxPercent;
    }
    public static bool IsBetween(this int num, float lower, float upper, bool inclusive = false)
    {
        return inclusive
            ? lower <= num && num <= upper
            : lower < num && num < upper;
    }
}
