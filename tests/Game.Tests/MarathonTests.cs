using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Marathons from the marathon menu's divs: the full marathon's record made, its levels loaded in order as each end door is reached, the whole run's time recorded as the record's best time and saved when the victory screen is left,
// and with the server online posted to the marathon's boards; the monthly marathon's seed and levels from the server.
public class MarathonTests : LevelSceneTest
{
    public override void Dispose()
    {
        MarathonManager.StopMarathon();
        MarathonManager.OwnMarathonSerializer = new MarathonSerializer();
        base.Dispose();
    }

    private float RunToTheDoor(string id, int frames = 60)
    {
        Assert.True(RunUntil(() => Animate(() => _level != null && _level.LevelDataSO?.LevelUniqueID == id && _player.AllowInput && _player.ActiveState is PlayerAirborneState)));
        RunUntil(() => Animate(() => false), frames);
        float time = MarathonManager.MarathonTime;
        _door.gameObject.SendMessage("OnTriggerEnter", _player.GetComponent<Collider>());
        return time;
    }

    // The managers with brainCloud and the marathon's, the levels in the pack's marathon world.
    private void StartManagers(params SO_Level[] levels)
    {
        Levelpack pack = Pack(levels);
        pack.MarathonSelectWorld = new WorldDetail(42, levels);
        StartManagers(pack, typeof(BrainCloud.BrainCloudWrapper), typeof(BrainCloudManager), typeof(MarathonManager));
        new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
        MarathonManager.OwnMarathonSerializer = new MarathonSerializer();
        Assert.True(RunUntil(() => MarathonManager.OwnMarathonSerializer.IsReady));
    }

    // The menu: the marathon panel and one of its divs, which asks the server for its marathon once brainCloud is ready.
    private static MarathonDiv Menu<T>() where T : MarathonDiv
    {
        GameObject menu = new GameObject("Marathon");
        menu.SetActive(false);
        menu.AddComponent<Animator>();
        menu.AddComponent<MarathonPanel>().ImageArrayTitle = new Image[0];
        GameObject divObject = new GameObject(typeof(T).Name);
        divObject.transform.SetParent(menu.transform);
        MarathonDiv div = divObject.AddComponent<T>();
        div.MainContentDiv = (RectTransform)new GameObject("Content", typeof(RectTransform)).transform;
        div.MarathonLevelFieldPrefab = Fill(new GameObject("Field").AddComponent<MarathonLevelField>());
        menu.SetActive(true);
        return div;
    }

    [Fact]
    public void MarathonStartedFromTheMenu_RunsItsLevelsInOrder_AndSavesTheWholeRunsTimeInItsRecord()
    {
        Environment.SetEnvironmentVariable("BRAINCLOUD_OFFLINE", "1");
        StartManagers(Level("a"), Level("b"));
        // The full-marathon div's seed answer comes from the server (unreachable here: the answer is given as it arrives).
        MarathonDiv div = Menu<MarathonDiv_Full>();
        RunFrames(2);
        typeof(MarathonDiv).GetMethod("OnMarathonSeedResponse", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(div, new object[] { new BrainCloudManager.BCMarathonData() });
        Assert.True(MarathonManager.OwnMarathonSerializer.TryGetSerializedData("MarathonSeed-Beta", "1.0", out MarathonSerializedData record));
        Assert.Equal(new[] { "a", "b" }, record.LevelIDs);

        // The first countdown takes seconds of real time to end: the run that follows is not taken for a speed cheat.
        Action stall = () => System.Threading.Thread.Sleep(2500);
        LevelManager.OnCountdownOver += stall;
        div.OnPlay();
        Assert.True(RunUntil(() => Animate(() => _level?.LevelDataSO?.LevelUniqueID == "a" && _player.AllowInput && _player.ActiveState is PlayerAirborneState)));
        LevelManager.OnCountdownOver -= stall;
        System.Threading.Thread.Sleep(150);
        RunFrames(2);
        object detector = typeof(ALevelBehavior).GetField("_speedDetector", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_level.ActiveBehavior);
        Assert.False((bool)detector.GetType().GetField("detected", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(detector));
        float endA = RunToTheDoor("a");
        float endB = RunToTheDoor("b");
        Assert.True(RunUntil(() => Animate(() => PauseManager.Instance.VictoryIsOpen)));
        Assert.InRange(endB - endA, 1f, 1.05f); // the second level's second of play added to the first's time
        Assert.Equal(endB, record.BestTime, 3);
        ReplayData replay = MarathonManager.ActiveMarathonReplayData;
        Assert.Equal("b", replay.RecordHistory.Single(r => !string.IsNullOrEmpty(r.NextLevelToLoadID)).NextLevelToLoadID);

        PauseManager.Instance.ReturnToMainMenu(); // the victory screen's menu button
        Assert.False(MarathonManager.MARATHON_ACTIVE);
        MarathonSerializer saved = new MarathonSerializer();
        saved.Init();
        Assert.True(saved.TryGetSerializedData("MarathonSeed-Beta", "1.0", out MarathonSerializedData found));
        Assert.Equal(endB, found.BestTime, 3);
    }

    [Fact]
    public void MarathonOnline_PostsItsTimeToTheMarathonsBoards_WhoseTimeARunAfterStartsFrom_SoASlowerRunKeepsTheRecord()
    {
        StartManagers(Level("a"));
        MarathonDiv div = Menu<MarathonDiv_Full>();
        Assert.True(RunUntil(() => div.MarathonSeed != null)); // the server's answer
        Assert.True(MarathonManager.OwnMarathonSerializer.TryGetSerializedData("MarathonSeed-Beta", "1.0", out MarathonSerializedData record));
        div.OnPlay();
        float first = RunToTheDoor("a");
        Assert.True(RunUntil(() => Animate(() => PauseManager.Instance.VictoryIsOpen)));
        PauseManager.Instance.ReturnToMainMenu();
        Assert.True(RunUntil(() => Animate(() => !PauseManager.IsPaused)));

        // The next marathon reads its record's time and ranks back from the marathon's boards as it starts, and a slower run leaves the time.
        div.OnPlay();
        Assert.True(RunToTheDoor("a", 120) > first + 0.9f);
        Assert.True(RunUntil(() => Animate(() => PauseManager.Instance.VictoryIsOpen)));
        Assert.Equal(first, record.BestTime, 0.002f); // posted in whole ms
        Assert.Equal(new[] { 1, 1, 1, 1 }, new[] { record.LeaderboardRanks.Country_Rank, record.LeaderboardRanks.Country_Max, record.LeaderboardRanks.Global_Rank, record.LeaderboardRanks.Global_Max });
    }

    [Fact]
    public void MonthlyMarathon_HasTheServersSeedOfTheMonth_ShowsTheNineLevelsItGives_AndTheServerKeepsThem()
    {
        StartManagers(Enumerable.Range(0, 12).Select(i => Level("m" + i)).ToArray());
        MarathonDiv div = Menu<MarathonDiv_Monthly>();
        string seed = DateTime.Now.ToString("yyyyMM");
        Assert.True(RunUntil(() => Log.Contains("Updated local marathon data => " + seed))); // the level list created on the server, answered with the seed
        Assert.Equal(seed, div.MarathonSeed);
        Assert.True(MarathonManager.OwnMarathonSerializer.TryGetSerializedData(seed, "1.0", out MarathonSerializedData record));
        Assert.Equal(div.GetLevelListFromSeed(seed).Select(l => l.LevelUniqueID), record.LevelIDs);
        Assert.Equal(9, record.LevelIDs.Distinct().Count());
        Assert.Equal(9, div.MainContentDiv.GetComponentsInChildren<MarathonLevelField>().Length);
    }
}
