using UnityEngine;
using Xunit;

public class AchievementTests : LevelSceneTest
{
    // A level run with the GOG stats client in the managers scene, by a player past the tutorial: a death, the retries (the run's start, the
    // respawn and two double resets, which kill the player too) and a beaten personal best raise the stats the client keeps, and the level end's
    // save unlocks the achievements whose stat reached its threshold; an unmet one stays locked.
    [Fact]
    public void LevelRun_DeathsRetriesAndPersonalBest_RaiseTheGogStats_AndUnlockTheirAchievements()
    {
        SO_Level asset = Level("a");
        asset.RecordPlayer = true;
        StartManagers(Pack(asset), typeof(GogGalaxyManager));
        OptionManager.GameDataLoaded.TutorialPhaseDone = 3;
        AchievementUnlock[] achievements =
        {
            new AchievementUnlock { Name = "ACH_DEATHS_3", VariableName = "deaths", VariableValue = 3 },
            new AchievementUnlock { Name = "ACH_RETRIES_4", VariableName = "retry_amount", VariableValue = 4 },
            new AchievementUnlock { Name = "ACH_PB", VariableName = "pb_beat", VariableValue = 1 },
            new AchievementUnlock { Name = "ACH_DEATHS_10", VariableName = "deaths", VariableValue = 10 },
        };
        GenericSingleton<AchievementManager>.Instance.AchievementArray = achievements;
        SO_Level level = GenericSingleton<GameManager>.Instance.LevelPack.GetLevelFromID("a");
        level.SerializedData.BestTime = 100f;
        level.SerializedData.Save();
        Assert.True(level.Launch());
        Assert.True(RunUntil(() => Animate(() => _player != null && _player.AllowInput)));
        RunUntil(() => Animate(() => false), 60);

        _killZone.gameObject.SendMessage("OnTriggerStay", _player.GetComponent<Collider>());
        Rewired.Player input = Rewired.ReInput.players.GetPlayer("Player");
        for (int press = 0; press < 4; press++)
        {
            RunUntil(() => Animate(() => false), press % 2 == 0 ? 60 : 1);
            input.SetButton("Reset", true);
            RunFrames(1);
            input.SetButton("Reset", false);
        }
        RunUntil(() => Animate(() => false), 60);
        _door.gameObject.SendMessage("OnTriggerEnter", _player.GetComponent<Collider>());
        RunFrames(5);

        Assert.Equal(3, GogGalaxyManager.GetStat("deaths", out int _));
        Assert.Equal(4, GogGalaxyManager.GetStat("retry_amount", out int _));
        Assert.Equal(1, GogGalaxyManager.GetStat("pb_beat", out int _));
        Assert.Equal(new[] { true, true, true, false }, System.Array.ConvertAll(achievements, a => a.IsUnlocked));
        Assert.Contains("Success storing GOG stats", Log);
    }

    // The victory screen raises the 3-star stat for a run that earns the third star only: a 2-star run leaves it, a 3-star run, after the
    // victory screen's double reset, raises it.
    [Fact]
    public void TwoStarRun_LeavesThe3StarStat_AndAThreeStarRunRaisesIt()
    {
        SO_Level asset = Level("a");
        asset.Stars = new[] { 60f, 45f, 1f };
        StartManagers(Pack(asset), typeof(GogGalaxyManager));
        OptionManager.GameDataLoaded.TutorialPhaseDone = 3;
        Assert.True(GenericSingleton<GameManager>.Instance.LevelPack.GetLevelFromID("a").Launch());
        for (int run = 0; run < 2; run++)
        {
            Assert.True(RunUntil(() => Animate(() => _player != null && _player.AllowInput && !PauseManager.IsPaused)));
            RunUntil(() => Animate(() => false), run == 0 ? 120 : 10);
            _door.gameObject.SendMessage("OnTriggerEnter", _player.GetComponent<Collider>());
            RunUntil(() => Animate(() => false), 90); // the victory screen counts the stars after its first second
            Assert.Equal(run == 0 ? 2 : 3, _level.LevelDataSO.SerializedData.StarsHighest);
            Assert.Equal(run, AchievementData.Instance.GetInt("got_3_stars"));
            Press("Reset", 2); // Reset pressed twice on the victory screen restarts the level
        }
    }
}
