/*
 * Checks that rich-text strings are cut and measured by their visible characters, with tags
 * counting for none.
 */
using RichTextSubstringHelper;
using Xunit;

public class RichTextSubstringTests
{
    [Theory]
    [InlineData("Hello", 3, "Hel")]
    [InlineData("<b>Hel<i>lo</i></b> you", 4, "<b>Hel<i>l</i></b>")]
    [InlineData("<color=#9F9>Player</color>One", 2, "<color=#9F9>Pl</color>")]
    [InlineData("<color=#9F9>Player</color>One", 7, "<color=#9F9>Player</color>O")]
    [InlineData("<b>ab</b>", 10, "<b>ab</b>")]
    [InlineData("<b>Press <sprite=0> to</b> jump", 7, "<b>Press <sprite=0></b>")]
    public void RichTextSubString_CutsVisibleCharactersAndClosesOpenTags(string text, int length, string expected)
    {
        // Open tags are closed innermost first, and a sprite tag counts as one character, so
        // "Press " (6) plus the sprite makes 7.
        Assert.Equal(expected, text.RichTextSubString(length));
    }

    [Theory]
    [InlineData("Hello", 5)]
    [InlineData("<b>Hel<i>lo</i></b> you", 9)]
    [InlineData("<color=#9F9>Player</color>One", 9)]
    [InlineData("<b></b>", 0)]
    [InlineData("Press <sprite name=\"Jump\"> to jump", 15)]
    public void RichTextLength_CountsOnlyVisibleCharacters(string text, int expected)
    {
        // "Press " and " to jump" give 14 visible characters, plus 1 for the sprite tag: 15.
        Assert.Equal(expected, text.RichTextLength());
    }
}
