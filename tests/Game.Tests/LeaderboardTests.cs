/*
 * Drives the leaderboard flow through the brainCloud client. The first test follows a finished run
 * as it posts its time, shows its ranks on the victory screen and lists its entry on the stage
 * select, then downloads and plays its replay. The second test runs the level detail offline and
 * checks the sign-in retry, and that a failed post keeps the saved best time. NewLeaderboard and
 * NewDetail build the stage select's UI by hand. Each test sets its environment variable before
 * any manager exists, and Dispose clears the static replay state the first test leaves behind.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BrainCloud;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LeaderboardTests : LevelSceneTest
{
    /// <summary>
    /// Replay state lives in GameManager statics, so the replay started at the end of the first
    /// test would carry into the next test unless it is cleared here, before the base teardown.
    /// </summary>
    public override void Dispose()
    {
        GameManager.IsInReplay = false;
        GameManager.ReplayDataActive = null;
        base.Dispose();
    }

    /// <summary>
    /// Builds a board with every reference it touches. The Animator sits on the board's own object,
    /// which is where tests read IsLoaded. A Toggle serves as the parent selectable, whose down
    /// navigation the board points at its first entry. The offline test passes no prefab because it
    /// expects no entries.
    /// </summary>
    private static Leaderboard NewLeaderboard(string name, Transform parent, Leaderboard.LeaderboardType type, LeaderboardEntry prefab = null)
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
        lb.EntryPrefab = prefab;
        return lb;
    }

    // The level detail's long leaderboards with their entry prefab, and the detail's short ranks; its leaderboard button wired as in the scene file.
    private static LevelDetail NewDetail()
    {
        // Kept inactive so the entry template under it never starts as a live entry in the scene.
        GameObject prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        LeaderboardEntry prefab = (LeaderboardEntry)Child(prefabs.transform, "Entry", typeof(LeaderboardEntry));
        Fill(prefab);
        GameObject detailObject = new GameObject("Level Detail", typeof(Animator));
        // Inactive while its fields are assigned, so LevelDetail only wakes once both leaderboards
        // are in place.
        detailObject.SetActive(false);
        LevelDetail detail = detailObject.AddComponent<LevelDetail>();
        detail.StageSelectAnimator = detail.GetComponent<Animator>();
        detail.GlobalLeaderboard = NewLeaderboard("Global", detail.transform, Leaderboard.LeaderboardType.Global, prefab);
        detail.CountryLeaderboard = NewLeaderboard("Country", detail.transform, Leaderboard.LeaderboardType.Country, prefab);
        Fill(detail).ButtonLeaderboard.onClick.AddListener(detail.OpenLeaderboard);
        detailObject.SetActive(true);
        return detail;
    }

    [Fact]
    public void FinishedRun_PostsItsTimeAndShowsItsRanks_TheLevelsBoardListsIt_AndItsReplayDownloadsAndPlays()
    {
        // Pairs with the sprite named "fr" registered below, which the posted entry's flag is
        // expected to show.
        Environment.SetEnvironmentVariable("BRAINCLOUD_COUNTRY", "FR");
        SO_Level asset = Level("a");
        // A recorded run uploads a replay file, the one the end of this test finds on disk and
        // downloads.
        asset.RecordPlayer = true;
        StartManagers(Pack(asset, Level("b")), typeof(BrainCloudWrapper), typeof(BrainCloudManager));
        new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
        Assert.True(RunUntil(() => BrainCloudManager.TestInternetCo())); // signed in, and the manager's connection check (every 5 s) sees the network
        Sprite france = Sprite.Create(null, new Rect(0, 0, 16, 11), Vector2.zero); // the flag atlas is not among the stand-in's resources
        // The name matters: the reflection write below keys CountriesFlags' private static _flags
        // dictionary by it.
        france.name = "fr";
        ((Dictionary<string, Sprite>)typeof(CountriesFlags).GetField("_flags", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))[france.name] = france;
        SO_Level level = GameManager.Instance.LevelPack.GetLevelFromID("a");
        Assert.True(level.Launch());
        Assert.True(RunUntil(() => Animate(() => _player != null && _player.AllowInput)));
        // A predicate that never holds makes RunUntil spend its whole 120-frame budget, so the run
        // has a real time before the door is reached.
        RunUntil(() => Animate(() => false), 120);
        // Captured before the finish; later compared to the entry's time text and to the replay's
        // FinalTime.
        float time = _level.TimeSinceStart;
        // Sending the trigger message directly finishes the level without moving the player to the
        // door.
        _door.gameObject.SendMessage("OnTriggerEnter", _player.GetComponent<Collider>());

        // The victory screen shows the ranks the posted time got.
        LeaderboardContainer victory = PauseManager.Instance.LBContainer;
        // Ranks arrive asynchronously after the post, so the wait is on the global rank text. With
        // a single posted run, every rank and maximum is "1".
        Assert.True(RunUntil(() => Animate(() => PauseManager.Instance.VictoryIsOpen && victory.GlobalRank.text == "1")));
        Assert.Equal(new[] { "1", "1", "1" }, new[] { victory.GlobalMaxRank.text, victory.CountryRank.text, victory.CountryMaxRank.text });
        PauseManager.Instance.ReturnToMainMenu();
        Assert.True(RunUntil(() => Animate(() => !PauseManager.IsPaused)));

        // The stage select: a level nobody posted to has an empty board; the run's level lists the run.
        LevelDetail detail = NewDetail();
        // Nobody has posted to level b, so the server reports the board as missing. The board
        // still reaches IsLoaded, but with no entries.
        detail.ChangeTargetLevel(GameManager.Instance.LevelPack.GetLevelFromID("b"), null);
        detail.ButtonLeaderboard.onClick.Invoke();
        Assert.True(RunUntil(() => detail.GlobalLeaderboard.GetComponent<Animator>().GetBool("IsLoaded")));
        Assert.Contains("Leaderboard doesn't exist yet", Log);
        Assert.Empty(detail.GlobalLeaderboard.GetComponentsInChildren<LeaderboardEntry>(true));
        detail.CloseLeaderboard();
        // Gives the close time to play out before the board is opened for another level.
        RunFrames(30);
        detail.ChangeTargetLevel(level, null);
        detail.ButtonLeaderboard.onClick.Invoke();
        Assert.True(RunUntil(() => detail.GlobalLeaderboard.GetComponent<Animator>().GetBool("IsLoaded")));
        LeaderboardEntry entry = Assert.Single(detail.GlobalLeaderboard.GetComponentsInChildren<LeaderboardEntry>(true));
        // Reads a named TextMeshPro child of the entry, the fields the board fills per row.
        string Text(string field) => entry.transform.Find(field).GetComponent<TextMeshProUGUI>().text;
        // The time text uses the same ToTimerString format as the run's own timer, so the strings
        // match exactly.
        Assert.Equal(new[] { "1", OptionManager.GameDataLoaded.DisplayedName, time.ToTimerString() }, new[] { Text("Rank"), Text("PlayerName"), Text("Time") });
        Assert.Same(france, entry.transform.Find("CountryFlag").GetComponent<Image>().sprite);
        // The header toggle's down navigation is pointed at the first entry's button.
        Assert.Same(entry.ButtonSelf, detail.GlobalLeaderboard.ParentSelectable.navigation.selectOnDown);

        // Closed and opened again, the board lists the run anew, and moving down from its header reaches the new entry.
        detail.CloseLeaderboard();
        RunFrames(30);
        detail.ButtonLeaderboard.onClick.Invoke();
        Assert.True(RunUntil(() => detail.GlobalLeaderboard.GetComponent<Animator>().GetBool("IsLoaded")));
        entry = Assert.Single(detail.GlobalLeaderboard.GetComponentsInChildren<LeaderboardEntry>(true));
        Assert.Same(entry.ButtonSelf, detail.GlobalLeaderboard.ParentSelectable.navigation.selectOnDown);

        // Its click downloads the replay, the next plays it (the button wired as in the prefab: the stand-in's events keep only listeners added at run time);
        // while the server has lost the file, the download fails and the button comes back for another try.
        string replayFile = Assert.Single(System.IO.Directory.GetFiles(System.IO.Path.Combine(Application.persistentDataPath, "BrainCloud"), "*", System.IO.SearchOption.AllDirectories));
        // Renamed so the server side cannot find it and the first download fails.
        System.IO.File.Move(replayFile, replayFile + ".lost");
        entry.ButtonSelf.onClick.AddListener(entry.OnClickAction);
        entry.ButtonSelf.onClick.Invoke();
        // After the failure, the download button is back and the loading indicator is gone.
        Assert.True(RunUntil(() => entry.DownloadButton.activeSelf && !entry.Loading.activeSelf));
        System.IO.File.Move(replayFile + ".lost", replayFile);
        // With the file restored, this click downloads, and the next click plays.
        entry.ButtonSelf.onClick.Invoke();
        Assert.True(RunUntil(() => entry.ViewButton.activeSelf));
        entry.ButtonSelf.onClick.Invoke();
        Assert.True(RunUntil(() => Animate(() => _level != null && _level.ActiveBehavior is LevelBehavior_Replay)));
        // Compared to three decimal places, since the replay keeps the run's final time as a
        // float.
        Assert.Equal(time, GameManager.ReplayDataActive.FinalTime, 3);
    }

    [Fact]
    public void LevelLeaderboard_Offline_ShowsNoEntries_RetriesSignIn_AndKeepsTheLocalTime()
    {
        // Makes every sign-in attempt fail, which the log assertions below count.
        Environment.SetEnvironmentVariable("BRAINCLOUD_OFFLINE", "1");
        // The managers scene: saves, achievements (the game data loads its stats), brainCloud with its wrapper.
        GameObject managers = new GameObject("Managers");
        // Inactive until all components are added, so they wake together with the pack already
        // given.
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
        // Loading the game data is what loads the pack; its levels are touched only after
        // IsLoaded.
        OptionManager.LoadGameData(true);
        Assert.True(RunUntil(() => pack.IsLoaded));
        // Looked up in the loaded pack so the best time is set on the instance that the detail and
        // SendTime receive.
        level = pack.GetLevelFromID("w0-l1");
        level.SerializedData.BestTime = 42.5f;
        // Saved to disk, so the reload at the end can show the failed post did not overwrite it.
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
        // Lets the detail and boards run their start-up before the level is targeted.
        RunFrames(2);

        detail.ChangeTargetLevel(level, null);
        detail.OpenLeaderboard();
        RunFrames(60);

        Leaderboard global = detail.GlobalLeaderboard;
        // Only the global board opens. Offline it loads with no entries, and both the own-time
        // block and the no-internet prompt stay hidden.
        Assert.True(global.IsOpen);
        Assert.True(global.GetComponent<Animator>().GetBool("IsLoaded"));
        Assert.Empty(global.GetComponentsInChildren<LeaderboardEntry>(true));
        Assert.False(global.OwnTimeContainer.activeSelf);
        Assert.False(global.InternetConnectObject.activeSelf);
        Assert.False(detail.CountryLeaderboard.IsOpen);
        // The play button's right navigation leads into the open board's header toggle.
        Assert.Same(global.ParentSelectable, detail.ButtonPlay.navigation.selectOnRight);

        // Sign-in fails as offline and is tried again ten seconds later.
        Assert.Single(Log, m => m == "Player Authentication failed, details below");
        // Long enough for the ten-second retry, and not for a further attempt, hence a count of
        // two.
        RunFrames(11 * 60);
        Assert.Equal(2, Log.FindAll(m => m == "Player Authentication failed, details below").Count);
        Assert.False(BrainCloudManager.IsReady);

        // A time sent while offline fails, and the level's data keeps its best time.
        Assert.DoesNotContain(Log, m => m.StartsWith("Failed | "));
        BrainCloudManager.SendTime(level);
        RunFrames(2);
        // The failed post is recognised by its logged prefix.
        Assert.Contains(Log, m => m.StartsWith("Failed | 900  90001"));
        // A fresh level holding only the ID, loaded from disk, shows that the saved file still
        // holds 42.5.
        SO_Level reloaded = ScriptableObject.CreateInstance<SO_Level>();
        reloaded.LevelUniqueID = level.LevelUniqueID;
        GenericSingleton<SaveLoadManager>.Instance.LoadLevelData(reloaded);
        Assert.Equal(42.5f, reloaded.SerializedData.BestTime);
    }
}
