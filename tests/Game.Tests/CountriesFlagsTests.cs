using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

public class CountriesFlagsTests : GameTest
{
    [Fact]
    public void LoadFlag_FindsAFlagWhateverTheCodesCase_AndGivesNullForNullEmptyOrUnknownCodes()
    {
        CountriesFlags.LoadSpriteAtlas();
        Assert.Null(CountriesFlags.LoadFlag("fr"));

        // The flag atlas is not among the stand-in's resources: the one flag the test needs is put in its place.
        Sprite france = Sprite.Create(null, new Rect(0, 0, 16, 11), Vector2.zero);
        france.name = "fr";
        var flags = (Dictionary<string, Sprite>)typeof(CountriesFlags).GetField("_flags", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        flags[france.name] = france;

        Assert.Same(france, CountriesFlags.LoadFlag("fr"));
        Assert.Same(france, CountriesFlags.LoadFlag("FR"));
        Assert.Same(france, CountriesFlags.LoadFlag("Fr"));
        Assert.Null(CountriesFlags.LoadFlag(null));
        Assert.Null(CountriesFlags.LoadFlag(""));
        Assert.Null(CountriesFlags.LoadFlag("zz"));
        Assert.Null(CountriesFlags.LoadFlag("fra"));
        CountriesFlags.LoadSpriteAtlas();
    }
}
