using System.Collections.Generic;
using BrainCloud;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LeaderboardTests : GameTest
{
    private static Leaderboard NewLeaderboard(string name, Transform parent, Leaderboard.LeaderboardType type)
    {
        GameObject lbObject = new GameObject(name, typeof(RectTransform), typeof(Animator));
        lbObject.transform.SetParent(parent);
        Leaderboard lb = lbObject.AddComponent<Leaderboard>();
        lb.LeaderboardRequestType = type;
        lb.EntryContainer = new GameObject("Entries", typeof(RectTransform)).transform;
        lb.EntryContainer.SetParent(lbObject.transform);
        lb.OwnTimeContainer = new GameObject("Own Time");
        lb.InternetConnectObject = new GameObject("No Internet");
        lb.InternetConnectObject.AddComponent<Button>();
        lb.ParentSelectable = lbObject.AddComponent<Toggle>();
        return lb;
    }

    [Fact]
    public void LevelLeaderboard_Offline_ShowsNoEntries_RetriesSignIn_AndKeepsTheLocalTime()
    {
        // The managers scene: saves, achievements (the game data loads its stats), brainCloud with its wrapper.
        GameObject managers = new GameObject("Managers");
        managers.SetActive(false);
        managers.AddComponent<SaveLoadManager>();
        Set(managers.AddComponent<AchievementManager>(), "AchievementArray", new AchievementUnlock[0]);
        managers.AddComponent<BrainCloudWrapper>();
        managers.AddComponent<BrainCloudManager>();
        SO_Level level = Level("w0-l1");
        Levelpack pack = ScriptableObject.CreateInstance<Levelpack>();
        pack.LocalWorldList.Add(new WorldDetail(0, new[] { level }));
        AddGameManager(managers, pack);
        managers.SetActive(true);
        OptionManager.LoadGameData(true);
        Assert.True(RunUntil(() => pack.IsLoaded));
        level = pack.GetLevelFromID("w0-l1");
        level.SerializedData.BestTime = 42.5f;
        level.SerializedData.Save();

        // The stage select's level detail with its two long leaderboards.
        GameObject detailObject = new GameObject("Level Detail", typeof(Animator));
        detailObject.SetActive(false);
        LevelDetail detail = detailObject.AddComponent<LevelDetail>();
        detail.StageSelectAnimator = detail.GetComponent<Animator>();
        detail.ButtonPlay = new GameObject("Play").AddComponent<Button>();
        detail.ButtonLeaderboard = new GameObject("Leaderboard").AddComponent<Button>();
        detail.GlobalLeaderboard = NewLeaderboard("Global", detail.transform, Leaderboard.LeaderboardType.Global);
        detail.CountryLeaderboard = NewLeaderboard("Country", detail.transform, Leaderboard.LeaderboardType.Country);
        detailObject.SetActive(true);
        RunFrames(2);

        detail.ChangeTargetLevel(level, null);
        detail.OpenLeaderboard();
        RunFrames(60);

        Leaderboard global = detail.GlobalLeaderboard;
        Assert.True(global.IsOpen);
        Assert.True(global.GetComponent<Animator>().GetBool("IsLoaded"));
        Assert.Empty(global.GetComponentsInChildren<LeaderboardEntry>(true));
        Assert.False(global.OwnTimeContainer.activeSelf);
        Assert.False(global.InternetConnectObject.activeSelf);
        Assert.False(detail.CountryLeaderboard.IsOpen);
        Assert.Same(global.ParentSelectable, detail.ButtonPlay.navigation.selectOnRight);

        // Sign-in fails as offline and is tried again ten seconds later.
        Assert.Single(Log, m => m == "Player Authentication failed, details below");
        RunFrames(11 * 60);
        Assert.Equal(2, Log.FindAll(m => m == "Player Authentication failed, details below").Count);
        Assert.False(BrainCloudManager.IsReady);

        // A time sent while offline fails, and the level's data keeps its best time.
        Assert.DoesNotContain(Log, m => m.StartsWith("Failed | "));
        BrainCloudManager.SendTime(level);
        RunFrames(2);
        Assert.Contains(Log, m => m.StartsWith("Failed | 900  90001"));
        SO_Level reloaded = ScriptableObject.CreateInstance<SO_Level>();
        reloaded.LevelUniqueID = level.LevelUniqueID;
        GenericSingleton<SaveLoadManager>.Instance.LoadLevelData(reloaded);
        Assert.Equal(42.5f, reloaded.SerializedData.BestTime);
    }
}
