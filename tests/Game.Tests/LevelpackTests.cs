/*
 * Tests Levelpack lookups, star counting and saving on a pack loaded through a minimal managers
 * scene: the save manager plus a game manager that is given the pack. Pack builds a tagged pack
 * from worlds, and StartManagers activates the managers and waits for the pack to finish loading.
 * The tests then query the loaded pack, unlock levels, and save it and load it into a fresh pack.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

public class LevelpackTests : GameTest
{
    private static Levelpack Pack(StoryKeys tag, params WorldDetail[] worlds)
    {
        Levelpack pack = ScriptableObject.CreateInstance<Levelpack>();
        pack.PackTag = tag;
        pack.LocalWorldList.AddRange(worlds);
        return pack;
    }

    private static void RunUntilLoaded(Levelpack pack)
    {
        // Fails the test unless the pack reports loaded within RunUntil's limit of 100.
        Assert.True(RunUntil(() => pack.IsLoaded, 100));
    }

    // The managers scene: the save manager, and the game manager, whose selector gives the pack and which loads it.
    private static void StartManagers(Levelpack pack)
    {
        // The object is inactive while both components are added, so both are present before
        // either wakes.
        GameObject managers = new GameObject("Managers");
        managers.SetActive(false);
        managers.AddComponent<SaveLoadManager>();
        AddGameManager(managers, pack);
        managers.SetActive(true);
        RunUntilLoaded(pack);
    }

    [Fact]
    public void Lookups_PreferTheStageSelectWorlds_AndStarsCountOnlyThePacksOwnStageSelectLevels()
    {
        // Level ID "a" appears in three worlds: the tutorial (hidden from stage select), the debug
        // world and world 0. Lookups by ID alone must return world 0's copy.
        WorldDetail tutorial = new WorldDetail(-2, new[] { Level("a") }) { DisplayOnStageSelect = false };
        WorldDetail debug = new WorldDetail(99, new[] { Level("a"), Level("b"), Level("c") }) { DebugWorld = true };
        Levelpack dlc = Pack(StoryKeys.DLC_01, new WorldDetail(40, new[] { Level("e") }));
        Levelpack pack = Pack(StoryKeys.Main, tutorial, debug, new WorldDetail(0, new[] { Level("a"), Level("b") }), new WorldDetail(1, new[] { Level("c") }) { UnlockStarsThreshold = 3 });
        pack.ChildPacks.Add(dlc);
        StartManagers(pack);

        WorldDetail world0 = pack.GetWorld(0);
        SO_Level a = pack.GetLevelFromID("a");
        Assert.Same(world0, a.TargetWorld);
        Assert.Same(world0, pack.GetWorldWithLevel("a"));
        Assert.Same(tutorial, pack.GetLevelFromID("a", -2).TargetWorld);
        Assert.Same(debug, pack.GetWorldWithLevel(debug.GetLevel(0)));
        // GetLevels finds all three copies of "a".
        Assert.Equal(3, pack.GetLevels("a").Count);
        Assert.Same(world0.GetLevel(1), pack.GetNextLevel(a));
        // Child packs are searched too, so the scene name Level_e resolves to the level in the DLC
        // pack.
        Assert.Same(dlc.LocalWorldList[0].GetLevel(0), pack.FindLevelWithScene("Level_e"));
        Assert.Same(dlc, pack.GetPackWithLevelID("e"));
        Assert.Same(dlc, pack.GetChildPackWithTag(StoryKeys.DLC_01));
        Assert.Null(pack.GetWorld(7));
        Assert.Null(pack.GetLevel(1, 5));

        SO_Level custom = Level("custom-1-V1");
        pack.AddCustomLevel(custom);
        Assert.Same(custom, pack.GetLevelFromID(custom.LevelUniqueID));
        Assert.Same(pack, pack.GetPackWithLevelID(custom.LevelUniqueID));

        var changes = new List<(Levelpack, int, int)>();
        StoryManager.CheckStoryUpdate = null;
        GameManager.OnStarCountChange = (p, before, after) => changes.Add((p, before, after));
        a.SerializedData.ProcessUnlock(40f);
        Assert.False(pack.GetWorld(1).IsUnlockedWithStars());
        pack.GetLevelFromID("b").SerializedData.ProcessUnlock(25f);
        Assert.True(pack.GetWorld(1).IsUnlockedWithStars());
        debug.GetLevel(2).SerializedData.ProcessUnlock(10f);
        pack.GetLevelFromID("e").SerializedData.ProcessUnlock(20f);
        // This is still 0 here, while world 1's level c has no stars.
        Assert.Equal(0, pack.GetLocalWorlLowestStarCount());
        pack.GetLevelFromID("c").SerializedData.ProcessUnlock(44f);
        GameManager.OnStarCountChange = null;

        // Each unlock reports one change, for the pack that owns the level. Level a gives 0→2, b
        // reaches 5 and opens world 1 with its threshold of 3, the debug level reports 5→5 and so
        // adds nothing, e counts in the DLC as 0→3, and c takes the main pack to 7.
        Assert.Equal(new[] { (pack, 0, 2), (pack, 2, 5), (pack, 5, 5), (dlc, 0, 3), (pack, 5, 7) }, changes);
        Assert.Equal(7, GameManager.GetStarsUnlocked());
        // The lowest count is 2, world 1's, even though the tutorial's own copy of a has no stars,
        // so the tutorial and debug worlds are not counted.
        Assert.Equal(2, pack.GetLocalWorlLowestStarCount());
    }

    [Fact]
    public void Save_WritesEachLevelsData_AndLoadReadsItIntoANewPack()
    {
        SO_Level first = Level("a");
        first.IsAlwaysUnlocked = true;
        Levelpack pack = Pack(StoryKeys.Main, new WorldDetail(0, new[] { first, Level("b") }));
        StartManagers(pack);
        LevelData saved = pack.GetLevelFromID("b").SerializedData;
        Assert.True(pack.GetLevelFromID("a").SerializedData.IsUnlocked);
        Assert.False(saved.IsUnlocked);
        saved.BestTime = 33f;
        saved.IsComplete = true;
        // The reloaded pack is built from new level instances with the same IDs, so anything it
        // reads can only come from the save.
        pack.Save();

        Levelpack reloaded = Pack(StoryKeys.Main, new WorldDetail(0, new[] { Level("a"), Level("b") }));
        // Load is a coroutine, so it runs on the save manager's instance.
        GenericSingleton<SaveLoadManager>.Instance.StartCoroutine(reloaded.Load());
        RunUntilLoaded(reloaded);

        LevelData loaded = reloaded.GetLevelFromID("b").SerializedData;
        Assert.NotSame(saved, loaded);
        Assert.Equal(33f, loaded.BestTime);
        Assert.True(loaded.IsComplete);
        Assert.True(reloaded.GetLevelFromID("a").SerializedData.IsUnlocked);
        // Level b's data is written to its own file, named from LevelDataString("b").
        Assert.True(File.Exists(SaveLoadManager.SavePath + SaveLoadManager.LevelSaveFullPath.Replace("{0}", LevelData.LevelDataString("b"))));
    }
}
