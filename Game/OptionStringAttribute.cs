/*
 * Field-only attribute that holds a maximum length and an optional banned pattern string, both
 * stored exactly as given.
 */
using System;

[AttributeUsage(AttributeTargets.Field)]
public class OptionStringAttribute : Attribute
{
    public int MaxLength;

    public string BannedRegEx;

    public OptionStringAttribute(int maxLength, string bannedRegex = "")
    {
        this.MaxLength = maxLength;
        this.BannedRegEx = bannedRegex;
    }
}
