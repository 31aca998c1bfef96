/*
 * Starts the managers as the game does and checks what the save files bring back. Each game-data
 * test changes the data the option manager loaded, saves it, resets the engine loop and starts
 * again, then reads what the next start loaded. One save is marked with an older recorded version,
 * which the next start brings up to the current one. The marathon store is checked on its own,
 * written by one store and read by a second.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Xunit;

public class SaveLoadTests : GameTest
{
    // The loaded game data is static: later tests start without it.
    public override void Dispose()
    {
        OptionManager.GameDataLoaded = null;
        base.Dispose();
    }

    /// <summary>
    /// A language asset with its key and a CSV holding only the header row, so it brings no texts.
    /// </summary>
    static Language_SO Language(string key)
    {
        Language_SO language = ScriptableObject.CreateInstance<Language_SO>();
        language.LanguageKey = key;
        language.Text_CSV = new TextAsset("key,text\r\n");
        return language;
    }

    // The managers scene as its file holds it: the option manager loads the game data at its start and
    // applies it. Gives the world's post-processing profile.
    internal static PostProcessProfile StartManagers()
    {
        // Cleared first so the wait below ends on data that this start loads.
        OptionManager.GameDataLoaded = null;
        GameObject managers = new GameObject("Managers");
        // The object stays inactive while components are added and fields set, so their Awake runs
        // only at SetActive(true), with everything in place.
        managers.SetActive(false);
        managers.AddComponent<SaveLoadManager>();
        managers.AddComponent<AchievementManager>();
        Set(managers.AddComponent<LanguageManager>(), "Languages", new[] { Language("en"), Language("fr") });
        OptionManager options = managers.AddComponent<OptionManager>();
        foreach (string profile in new[] { "_generalPostProcessProfile", "_introCamPostProcessProfile", "_worldPostProcessProfile" })
            Set(options, profile, ScriptableObject.CreateInstance<PostProcessProfile>());
        Set(options, "_iconUpdaters", new TextInputIconUpdater[0]);
        managers.SetActive(true);
        Assert.True(RunUntil(() => OptionManager.GameDataIsLoaded));
        // This is the same world profile set above, read back through reflection because the field
        // is private.
        return (PostProcessProfile)typeof(OptionManager).GetField("_worldPostProcessProfile", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(options);
    }

    [Fact]
    public void GameData_MadeAndSavedAtTheFirstStart_ComesBackWithTheGamesChangesAtTheNextStart()
    {
        // No save exists at the first start, so the data is made with the current version and the
        // system user's name, and written to disk.
        StartManagers();
        GameData first = OptionManager.GameDataLoaded;
        Assert.Equal(GameData.GameVersion, first.RecordedGameVersion);
        Assert.Equal(Environment.UserName, first.DisplayedName);
        Assert.True(File.Exists(SaveLoadManager.SavePath + SaveLoadManager.PlayerSavePath));
        // A collectible taken and a story step reached, saved as the game saves them.
        first.UnlockedCollectiblesID.Add("level-a");
        first.StoryProgression.GetStory(StoryKeys.Main).RequestedIndex = 4;
        first.Save();

        EngineLoop.Reset();
        StartManagers();
        GameData loaded = OptionManager.GameDataLoaded;
        // A new instance with the same ID, so the values come from the file, not from memory.
        Assert.NotSame(first, loaded);
        Assert.Equal(first.UniquePlayerID, loaded.UniquePlayerID);
        Assert.Equal(new[] { "level-a" }, loaded.UnlockedCollectiblesID);
        Assert.Equal(4, loaded.StoryProgression.GetStory(StoryKeys.Main).RequestedIndex);
    }

    // A save from a release that brought no update of its own takes only the later updates.
    [Fact]
    public void GameData_SavedByAReleaseWithoutItsOwnUpdate_KeepsTheNameAndProgressAtTheNextStart()
    {
        StartManagers();
        GameData first = OptionManager.GameDataLoaded;
        first.DisplayedName = "Neo";
        first.UnlockedCollectiblesID.Add("level-a");
        first.StoryProgression.GetStory(StoryKeys.Main).RequestedIndex = 4;
        first.RecordedGameVersion = "1.0.7";
        first.Save();

        EngineLoop.Reset();
        StartManagers();
        GameData loaded = OptionManager.GameDataLoaded;
        // The next start records the current version while keeping the name and progress set
        // before the save.
        Assert.Equal(GameData.GameVersion, loaded.RecordedGameVersion);
        Assert.Equal("Neo", loaded.DisplayedName);
        Assert.Equal(new[] { "level-a" }, loaded.UnlockedCollectiblesID);
        Assert.Equal(4, loaded.StoryProgression.GetStory(StoryKeys.Main).RequestedIndex);
    }

    [Fact]
    public void MarathonRecord_UpdatedToAShorterLevelList_IsReadBackFromTheShorterSave()
    {
        MarathonSerializer store = new MarathonSerializer();
        store.Init();
        // Three GUIDs joined with '#' make the entry's long level list, and the file length is
        // taken after this save.
        store.TryAddSerializedData(new MarathonSerializedData("202405", "1.0", string.Join("#", Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid())), true);
        string path = SaveLoadManager.SavePath + SaveLoadManager.MarathonSaveFullPath;
        long longer = new FileInfo(path).Length;
        store.TryUpdateSerializedData("202405", "1.0", new BrainCloudManager.BCMarathonData("monthly", "level-a"), true);

        // A second store reads the file afresh, so the check sees what the update wrote.
        MarathonSerializer readBack = new MarathonSerializer();
        readBack.Init();
        Assert.True(readBack.TryGetSerializedData("202405", "1.0", out MarathonSerializedData found));
        Assert.Equal(new[] { "level-a" }, found.LevelIDs);
        // A shorter file shows that the entry was rewritten, not appended to.
        Assert.True(new FileInfo(path).Length < longer);
    }
}
