/*
 * Strips every leading slash from a path string and leaves the rest unchanged.
 */
using UnityEngine;
using System;

public class NXPath
{
    public static string Sanitize(string aPath)
    {
        string temp = aPath;
        while (temp.StartsWith("/"))
            temp = temp.Substring(1);
        return temp;
    }
}
