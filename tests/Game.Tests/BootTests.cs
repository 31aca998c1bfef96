using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class BootTests : GameTest
{
    // The boot never ends here, so its flag stays up: the managers of later tests would wait for it.
    public override void Dispose()
    {
        MainManager.IsBaseInit = false;
        base.Dispose();
    }

    [Fact]
    public void Host_StartsMainManagersBoot_WhichLoadsTheLoaderSceneAndWaitsForItsLoadingScreen()
    {
        var log = new List<string>();
        Application.LogCallback collect = (condition, stack, type) => log.Add(condition);
        Application.logMessageReceived += collect;
        try
        {
            Program.Boot();
            RunFrames(120);
        }
        finally
        {
            Application.logMessageReceived -= collect;
        }

        Assert.Contains("Start game with data version \"1.1.0\" and leaderboard version \"1.0\"", log);
        Assert.True(GenericSingleton<MainManager>.IsInstantiated);
        Assert.True(MainManager.IsBaseInit);
        Assert.True(UnityEngine.SceneManagement.SceneManager.GetSceneByName("Loader Scene").isLoaded);
    }
}
