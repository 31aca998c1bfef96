using UnityEngine;
using Xunit;

public class BootTests : GameTest
{
    [Fact]
    public void Host_StartsMainManagersBoot_WhichLoadsTheLoaderSceneAndWaitsForItsLoadingScreen()
    {
        Program.Boot();
        RunFrames(120);

        Assert.Contains("Start game with data version \"1.1.0\" and leaderboard version \"1.0\"", Log);
        Assert.True(GenericSingleton<MainManager>.IsInstantiated);
        Assert.True(MainManager.IsBaseInit);
        Assert.True(UnityEngine.SceneManagement.SceneManager.GetSceneByName("Loader Scene").isLoaded);
    }
}
