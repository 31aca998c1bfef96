using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

// Base of the tests that run the game in the engine stand-in: a clean engine, and the user-data and home folders
// (saves, options, PlayerPrefs, replays under the documents folder) in a temporary folder, and the game's log.
public abstract class GameTest : IDisposable
{
    protected readonly string Folder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
    protected readonly List<string> Log = new List<string>();
    private readonly string _home = Environment.GetEnvironmentVariable("HOME");

    protected GameTest()
    {
        EngineLoop.Reset();
        ClearStatics();
        Environment.SetEnvironmentVariable("GAME_USERDATA", Folder);
        Environment.SetEnvironmentVariable("HOME", Folder);
        Environment.SetEnvironmentVariable("BRAINCLOUD_OFFLINE", null); // the brainCloud stand-in answers, from the player's default country
        Environment.SetEnvironmentVariable("BRAINCLOUD_COUNTRY", null);
        // The user's documents folder, where the replays go: without it the documents path is empty.
        Directory.CreateDirectory(Path.Combine(Folder, "Documents"));
        Application.logMessageReceived += OnLog;
    }

    public virtual void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        EngineLoop.Reset();
        ClearStatics();
        Environment.SetEnvironmentVariable("HOME", _home);
        if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
    }

    private void OnLog(string message, string stackTrace, LogType type) => Log.Add(message);

    // The game's static state that outlives the scene objects.
    private static void ClearStatics()
    {
        OptionManager.GameDataLoaded = null;
        BrainCloudManager.IsReady = false;
        LevelManager.IsReady = LoadingInstance.IsLoading = MainManager.IsBaseInit = false;
        StoryManager.CheckStoryUpdate = null;
        GameManager.OnStarCountChange = null;
        GameManager.OnWorldUnlocked = null;
        LevelManager.OnLevelEnd = null;
        LanguageManager.OnLanguageChanged = null;
    }

    // A level asset with its ID, scene and star times.
    protected static SO_Level Level(string id)
    {
        SO_Level level = ScriptableObject.CreateInstance<SO_Level>();
        level.name = level.LevelUniqueID = id;
        level.SceneLevel = new SceneField("Level_" + id);
        level.Stars = new[] { 60f, 45f, 30f };
        return level;
    }

    // Runs frames until the condition holds; false if it still does not after the given count.
    protected static bool RunUntil(Func<bool> condition, int frames = 600)
    {
        for (int i = 0; i < frames && !condition(); i++)
        {
            EngineLoop.RunFrame();
            Rewired.ReInput.Tick();
        }
        return condition();
    }

    protected static void RunFrames(int count) => RunUntil(() => false, count);

    // The managers scene's game manager, whose selector asset gives the pack it loads.
    protected static GameManager AddGameManager(GameObject managers, Levelpack pack)
    {
        LevelpackHelper selector = ScriptableObject.CreateInstance<LevelpackHelper>();
        selector.ActiveLevelPack = pack;
        return Set(managers.AddComponent<GameManager>(), "LevelPackSelector", selector);
    }

    // Sets a serialized field that the scene or asset file would hold.
    protected static T Set<T>(T target, string field, object value)
    {
        Type type = target.GetType();
        FieldInfo info = null;
        for (; info == null && type != null; type = type.BaseType)
            info = type.GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        info.SetValue(target, value);
        return target;
    }
}
