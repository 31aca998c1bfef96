/*
 * Field-only attribute that carries one string, kept in the public ArrayName field.
 */
using System;

[AttributeUsage(AttributeTargets.Field)]
public class OptionArrayAttribute : Attribute
{
    public string ArrayName;

    public OptionArrayAttribute(string arrayToReplay)
    {
        this.ArrayName = arrayToReplay;
    }
}
