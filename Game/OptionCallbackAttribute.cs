/*
 * Field-only attribute that carries one callback name, kept in the public TargetCallback field.
 */
using System;

[AttributeUsage(AttributeTargets.Field)]
public class OptionCallbackAttribute : Attribute
{
    public string TargetCallback;

    public OptionCallbackAttribute(string callbackName)
    {
        this.TargetCallback = callbackName;
    }
}
