using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// A marathon started from the marathon menu's full div: its record made, its levels loaded in order as each end door is reached, the whole run's time recorded as the record's best time and saved when the victory screen is left.
public class MarathonTests : LevelSceneTest
{
    public override void Dispose()
    {
        MarathonManager.StopMarathon();
        MarathonManager.OwnMarathonSerializer = new MarathonSerializer();
        base.Dispose();
    }

    private float RunToTheDoor(string id)
    {
        Assert.True(RunUntil(() => Animate(() => _level != null && _level.LevelDataSO?.LevelUniqueID == id && _player.AllowInput && _player.ActiveState is PlayerAirborneState)));
        RunUntil(() => Animate(() => false), 60);
        float time = MarathonManager.MarathonTime;
        _door.gameObject.SendMessage("OnTriggerEnter", _player.GetComponent<Collider>());
        return time;
    }

    [Fact]
    public void MarathonStartedFromTheMenu_RunsItsLevelsInOrder_AndSavesTheWholeRunsTimeInItsRecord()
    {
        System.Environment.SetEnvironmentVariable("BRAINCLOUD_OFFLINE", "1");
        SO_Level a = Level("a"), b = Level("b");
        Levelpack pack = Pack(a, b);
        pack.MarathonSelectWorld = new WorldDetail(42, new[] { a, b });
        StartManagers(pack, typeof(BrainCloud.BrainCloudWrapper), typeof(BrainCloudManager), typeof(MarathonManager), typeof(UnityEngine.EventSystems.EventSystem));
        MarathonManager.OwnMarathonSerializer = new MarathonSerializer();
        Assert.True(RunUntil(() => MarathonManager.OwnMarathonSerializer.IsReady));

        // The menu: the panel and its full-marathon div, whose seed answer comes from the server (unreachable here: the answer is given as it arrives).
        GameObject menu = new GameObject("Marathon");
        menu.SetActive(false);
        menu.AddComponent<Animator>();
        MarathonPanel panel = menu.AddComponent<MarathonPanel>();
        panel.ImageArrayTitle = new Image[0];
        GameObject full = new GameObject("Full");
        full.transform.SetParent(menu.transform);
        MarathonDiv div = full.AddComponent<MarathonDiv_Full>();
        div.MainContentDiv = (RectTransform)new GameObject("Content", typeof(RectTransform)).transform;
        div.MarathonLevelFieldPrefab = ReplayTests.Fill(new GameObject("Field").AddComponent<MarathonLevelField>());
        menu.SetActive(true);
        RunFrames(2);
        typeof(MarathonDiv).GetMethod("OnMarathonSeedResponse", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .Invoke(div, new object[] { new BrainCloudManager.BCMarathonData() });
        Assert.True(MarathonManager.OwnMarathonSerializer.TryGetSerializedData("MarathonSeed-Beta", "1.0", out MarathonSerializedData record));
        Assert.Equal(new[] { "a", "b" }, record.LevelIDs);

        div.OnPlay();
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
}
