/*
 * Field-only attribute that tags an option with a slash-separated path and the console flags it
 * applies to, and takes the option's field name from the last segment of that path.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public class OptionDynamicAttribute : Attribute
{
    [Flags]
    public enum ConsoleDependencyEnum
    {
        /// <summary>
        /// Any is zero, so a bitwise AND test with it would always fail; CheckConsoleIsValid
        /// accepts it as a separate case.
        /// </summary>
        Any = 0,
        Desktop = 1 << 0,
        Steam = 1 << 1,
        Switch = 1 << 2,
    }

    public string Path;

    public ConsoleDependencyEnum ConsoleDependency;

    public string OptionFieldName;

    public OptionDynamicAttribute(string path, ConsoleDependencyEnum consoleDependency = ConsoleDependencyEnum.Any)
    {
        this.Path = path;
        this.ConsoleDependency = consoleDependency;

        // Example: "Audio/MasterVolume" splits into two parts and yields "MasterVolume"; a path
        // with no slash gives one part, which logs an error and falls back to "unknown".
        string[] pathSplit = path.Split('/');

        if (pathSplit.Length > 1)
        {
            OptionFieldName = pathSplit[pathSplit.Length - 1];
        }
        else
        {
            Debug.LogError("No valid name found for dynamic option with paht => " + path);
            OptionFieldName = "unknown";
        }
    }
}
