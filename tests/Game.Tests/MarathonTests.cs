using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// A marathon started from the marathon menu's full div: its record made, its levels requested in order as each level ends, its replay marking each end.
public class MarathonTests : GameTest
{
    private static SO_Level Level(string id)
    {
        SO_Level level = ScriptableObject.CreateInstance<SO_Level>();
        level.name = level.LevelUniqueID = id;
        level.SceneLevel = new SceneField("Level_" + id);
        level.Stars = new[] { 60f, 45f, 30f };
        return level;
    }

    public override void Dispose()
    {
        MarathonManager.StopMarathon();
        MarathonManager.OwnMarathonSerializer = new MarathonSerializer();
        GameManager.ActiveLevel = null;
        OptionManager.GameDataLoaded = null;
        base.Dispose();
    }

    [Fact]
    public void MarathonStartedFromTheMenu_RequestsItsLevelsInOrder_AndItsReplayRecordsEachLevelsEnd()
    {
        SO_Level a = Level("a"), b = Level("b");
        Levelpack pack = ScriptableObject.CreateInstance<Levelpack>();
        pack.LocalWorldList.Add(new WorldDetail(0, new[] { a, b }));
        pack.MarathonSelectWorld = new WorldDetail(42, new[] { a, b });
        LevelpackHelper selector = ScriptableObject.CreateInstance<LevelpackHelper>();
        selector.ActiveLevelPack = pack;
        OptionManager.GameDataLoaded = new GameData { DisplayedName = "Runner" };
        GameObject managers = new GameObject("Managers");
        managers.SetActive(false);
        managers.AddComponent<SaveLoadManager>();
        Set(managers.AddComponent<GameManager>(), "LevelPackSelector", selector);
        managers.AddComponent<MainManager>();
        managers.AddComponent<BrainCloud.BrainCloudWrapper>();
        managers.AddComponent<BrainCloudManager>();
        managers.AddComponent<MarathonManager>();
        managers.SetActive(true);
        MarathonManager.OwnMarathonSerializer = new MarathonSerializer();
        Assert.True(RunUntil(() => pack.IsLoaded && MarathonManager.OwnMarathonSerializer.IsReady));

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
        Assert.True(MarathonManager.MARATHON_ACTIVE);
        Assert.Equal("a", GameManager.ActiveLevel.LevelUniqueID);

        // Each level, as its marathon behaviour runs it: recording begun, the time counted, the end handing on to the next level.
        GameObject scene = new GameObject("Level");
        scene.SetActive(false);
        LevelManager level = scene.AddComponent<LevelManager>();
        level.Player = scene.AddComponent<PlayerController>();
        level.Player.PlayerCam = scene.AddComponent<Camera>();
        MarathonManager.CheckNeedRecordPlayer(level.Player);
        MarathonManager.MarathonTime = 20f;
        new LevelBehavior_Marathon(level).EndLoop();
        Assert.Equal("b", GameManager.ActiveLevel.LevelUniqueID);
        MarathonManager.CheckNeedRecordPlayer(level.Player);
        MarathonManager.MarathonTime = 45.5f;
        Assert.False(MarathonManager.TryProcessNextLevel(level)); // the last level's end, before its victory screen (whose scene is not built here)

        ReplayData replay = MarathonManager.ActiveMarathonReplayData;
        Assert.Equal(new[] { "a", "b" }, replay.LevelIDList);
        Assert.Equal("MarathonSeed-Beta", replay.MarathonSeed);
        Assert.Equal("b", replay.RecordHistory.Single(r => !string.IsNullOrEmpty(r.NextLevelToLoadID)).NextLevelToLoadID);
        Assert.Equal(20f, replay.RecordHistory.First(r => r.IsWin).TimeStamp);
    }
}
