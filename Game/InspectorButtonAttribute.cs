/*
 * A field-only PropertyAttribute that stores a method name and a button width for the Inspector.
 */
using System;
using UnityEngine;

/// <summary>
/// Unity3d C# Inspector Button
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class InspectorButtonAttribute : PropertyAttribute
{
    /// <summary>
    /// This static value is mutable. Changing it affects only attributes constructed afterwards,
    /// because each attribute copies it into its own width.
    /// </summary>
    public static float kDefaultButtonWidth = 150;

    public readonly string MethodName;

    private float _buttonWidth = kDefaultButtonWidth;

    /// <summary>
    /// Width of Inspector Button
    /// </summary>
    public float ButtonWidth { get { return _buttonWidth; } set { _buttonWidth = value; } }

    /// <summary>
    /// Unity3d C# Inspector Button
    /// </summary>
    /// <param name="MethodName">Name of Method (string)</param>
    public InspectorButtonAttribute(string MethodName)
    {
        this.MethodName = MethodName;
    }

    /// <summary>
    /// Unity3d C# Inspector Button
    /// </summary>
    /// <param name="MethodName">Name of Method (string)</param>
    /// <param name="width">Width of Button</param>
    public InspectorButtonAttribute(string MethodName, float width)
    {
        this.MethodName = MethodName;
        // An explicit width overrides the default for this attribute alone.
        _buttonWidth = width;
    }
}
