/*
 * Checks that a leaderboard entry's CountryFlag image shows the sprite registered under "Flags/"
 * plus the country code, whatever the code's letter case, and hides the image for a null, empty or
 * unregistered code.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The flags, as the Resources folder holds them, loaded when the save manager starts: a leaderboard entry shows its country's flag.
public class CountriesFlagsTests : GameTest
{
    [Fact]
    public void LeaderboardEntry_ShowsItsCountrysFlagWhateverTheCodesCase_AndNoneForNoOrAnUnknownCode()
    {
        Sprite france = Sprite.Create(null, new Rect(0, 0, 16, 11), Vector2.zero);
        france.name = "fr";
        Resources.Add("Flags/fr", france);
        new GameObject("Managers").AddComponent<SaveLoadManager>();
        // One frame lets the save manager start, so the flag is loaded before any entry asks for
        // it.
        RunFrames(1);
        GameObject go = new GameObject("Entry", typeof(RectTransform));
        // Built inactive so that Fill can set the entry's references before the component first
        // runs.
        go.SetActive(false);
        LeaderboardEntry entry = ReplayTests.Fill(go.AddComponent<LeaderboardEntry>());
        go.SetActive(true);
        Image flag = entry.transform.Find("CountryFlag").GetComponent<Image>();

        foreach (string code in new[] { "fr", "FR", "Fr" })
        {
            entry.Init(1, null, "Runner", "0:10.00", code, "");
            Assert.Same(france, flag.sprite);
            Assert.True(flag.gameObject.activeSelf);
        }
        // "fra" starts with the registered "fr" but is still refused, so only an exact code
        // (ignoring case) finds a flag.
        foreach (string code in new[] { null, "", "zz", "fra" })
        {
            entry.Init(1, null, "Runner", "0:10.00", code, "");
            Assert.False(flag.gameObject.activeSelf);
        }
    }
}
