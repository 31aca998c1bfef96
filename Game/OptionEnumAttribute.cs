/*
 * Field-only attribute that carries one Type, kept in the public TargetEnum field.
 */
using System;

[AttributeUsage(AttributeTargets.Field)]
public class OptionEnumAttribute : Attribute
{
    public Type TargetEnum;

    public OptionEnumAttribute(Type enumToReplace)
    {
        this.TargetEnum = enumToReplace;
    }
}
