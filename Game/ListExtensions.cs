/*
 * Random-order and empty-safe access helpers for any IList. By default the random helpers draw
 * from one static System.Random shared by all callers. First, Last and the random pickers return
 * default(T) on an empty list instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
public static class ListExtensions
{
    static System.Random rng = new System.Random();
    public static void Shuffle<T>(this IList<T> list)
    {
        int n = list.Count;
        // Fisher–Yates: as n walks down from the end, each slot swaps with a random index in 0..n,
        // so every order is equally likely.
        while (n > 1)
        {
            n--;
            int k = rng.Next(n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }
    public static T First<T>(this IList<T> list)
    {
        if (list.Count == 0)
        {
            return default;
        }
        return list[0];
    }
    public static T Last<T>(this IList<T> list)
    {
        if (list.Count == 0)
        {
            return default;
        }
        return list[list.Count-1];
    }
    public static T RandomElement<T>(this IList<T> list)
    {
        if (list.Count == 0)
        {
            return default;
        }
        int indexTarget = rng.Next(0, list.Count);
        return list[indexTarget];
    }
    public static T ShiftRandomElement<T>(this IList<T> list,System.Random customRandom=null)
    {
        if (list.Count == 0)
        {
            return default;
        }
        // Passing a seeded Random gives a repeatable sequence of picks.
        customRandom = customRandom??rng;
        int indexTarget = customRandom.Next(0, list.Count);
        T output = list[indexTarget];
        // RemoveAt shifts later items down one place, so on a List each pick can cost a pass over
        // the rest.
        list.RemoveAt(indexTarget);
        return output;
    }
    /// <summary>
    /// Doesnt break when the element is null.
    /// </summary>
    public static void Add<T>(this IList<T> list, List<T> elements)
    {
        if (elements == null) { return; }
        for (int i = 0; i < elements.Count; i++)
        {
            list.Add(elements[i]);
        }
    }
    /// <summary>
    /// Doesnt break when the element is null.
    /// </summary>
    public static void Add<T>(this IList<T> list, params T[] elements)
    {
        if (elements == null) { return; }
        for (int i = 0; i < elements.Length; i++)
        {
            list.Add(elements[i]);
        }
    }
}
