using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class AchievementTests : GameTest
{
    // The managers scene: the achievement list as the asset holds it, the GOG stats client, saves; then the game data loads.
    private static AchievementManager StartManagers()
    {
        GameObject managers = new GameObject("Managers");
        managers.SetActive(false);
        managers.AddComponent<SaveLoadManager>();
        managers.AddComponent<GogGalaxyManager>();
        AchievementManager manager = managers.AddComponent<AchievementManager>();
        manager.AchievementArray = new[] { new AchievementUnlock { Name = "ACH_CUBES_10", VariableName = "cubes_destroyed", VariableValue = 10 } };
        managers.SetActive(true);
        OptionManager.LoadGameData(true);
        RunFrames(5);
        return manager;
    }

    [Fact]
    public void StatsUpdated_WithTheGogClientNotRunning_AreIgnored_NothingUnlocksAndNothingIsStored()
    {
        AchievementManager manager = StartManagers();
        AchievementData data = AchievementData.Instance;
        Assert.Same(data, OptionManager.GameDataLoaded.AchievementDataLoaded);

        // A breakable cube explodes ten times, a replay of one's own is watched, and the level end saves.
        for (int i = 0; i < 10; i++) data.AddValue("cubes_destroyed", 1, true);
        data.UpdateValue("watch_own_replay", 1, true);
        data.Save();
        data.QuickStore();
        RunFrames(5);

        Assert.Equal(0, data.cubes_destroyed);
        Assert.Equal(0, data.watch_own_replay);
        Assert.False(manager.AchievementArray[0].IsUnlocked);
        Assert.Contains("Can't use Steam stats, cancelling achievement save!", Log);
        Assert.Contains("Can't store gog stats", Log);
        Assert.False(File.Exists(SaveLoadManager.SavePath + AchievementData.GetSerializationPath()));
    }

    // The rule the stats client hands each stat it sets to: an achievement unlocks once its own stat reaches the threshold.
    [Theory]
    [InlineData("cubes_destroyed", 9.5f, false)]
    [InlineData("cubes_destroyed", 10f, true)]
    [InlineData("deaths", 50f, false)]
    public void CheckAchievements_UnlocksWhenItsStatReachesTheThreshold_AndStaysUnlocked(string stat, float value, bool unlocked)
    {
        AchievementManager manager = StartManagers();
        manager.CheckAchievements(stat, value);
        manager.CheckAchievements(stat, 0f);
        Assert.Equal(unlocked, manager.AchievementArray[0].IsUnlocked);
    }
}
