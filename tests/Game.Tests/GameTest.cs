using System;
using System.IO;
using System.Reflection;
using UnityEngine;

// Base of the tests that run the game in the engine stand-in: a clean engine, and the user-data and home folders
// (saves, options, PlayerPrefs, replays under the documents folder) in a temporary folder.
public abstract class GameTest : IDisposable
{
    protected readonly string Folder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
    private readonly string _home = Environment.GetEnvironmentVariable("HOME");

    protected GameTest()
    {
        EngineLoop.Reset();
        Environment.SetEnvironmentVariable("GAME_USERDATA", Folder);
        Environment.SetEnvironmentVariable("HOME", Folder);
    }

    public virtual void Dispose()
    {
        EngineLoop.Reset();
        Environment.SetEnvironmentVariable("HOME", _home);
        if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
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
