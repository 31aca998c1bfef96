using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class BootTests : GameTest
{
    // The manifest bundle, named after the platform's bundle folder, where the game looks for it.
    private static string ManifestBundle => BundleManager.GetAssetBundlePathForPlatform(Path.GetFileName(Path.GetDirectoryName(BundleManager.GetAssetBundlePathForPlatform("x"))));

    // The bundles as Unity's build writes them: each bundle's file, and the manifest bundle with its text manifest beside it, listing each
    // bundle ("name: dependencies" here) with its direct dependencies.
    internal static void WriteBundles(params string[] bundles)
    {
        string manifest = "ManifestFileVersion: 0\nAssetBundleManifest:\n  AssetBundleInfos:\n";
        for (int i = 0; i < bundles.Length; i++)
        {
            string[] parts = bundles[i].Split(':');
            string[] dependencies = parts.Length > 1 ? parts[1].Split(' ', System.StringSplitOptions.RemoveEmptyEntries) : new string[0];
            manifest += $"    Info_{i}:\n      Name: {parts[0]}\n      Dependencies:\n" + string.Concat(dependencies.Select((d, j) => $"        Dependency_{j}: {d}\n"));
            string file = BundleManager.GetAssetBundlePathForPlatform(parts[0]);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "");
        }
        File.WriteAllText(ManifestBundle, "");
        File.WriteAllText(ManifestBundle + ".manifest", manifest);
    }

    // No bundle in place: the log tells of the missing manifest bundle, as Unity's does, and the boot goes on with the loader scene.
    [Fact]
    public void Host_StartsMainManagersBoot_WhichLoadsTheLoaderSceneAndWaitsForItsLoadingScreen()
    {
        Program.Boot();
        RunFrames(120);

        Assert.Contains("Start game with data version \"1.1.0\" and leaderboard version \"1.0\"", Log);
        Assert.Contains("Unable to open archive file: " + ManifestBundle, Log);
        Assert.True(GenericSingleton<MainManager>.IsInstantiated);
        Assert.True(MainManager.IsBaseInit);
        Assert.True(UnityEngine.SceneManagement.SceneManager.GetSceneByName("Loader Scene").isLoaded);
    }

    // With the bundles in place, the boot loads the bundles it lists with their dependencies, the dependencies' own included.
    [Fact]
    public void Boot_WithTheBundlesInPlace_LoadsTheListedBundlesAndAllTheirDependencies()
    {
        WriteBundles("ui: env", "env: shared", "shared", "other");
        MainManager main = Program.Boot();
        main.InitBundlesToLoad = new[] { "ui" };
        RunFrames(120);

        Assert.Equal(new[] { "env", "shared", "ui" }, BundleManager.Instance._loadedBundlesDico.Where(b => b.Value != null).Select(b => b.Key).OrderBy(b => b));
        Assert.True(UnityEngine.SceneManagement.SceneManager.GetSceneByName("Loader Scene").isLoaded);
    }
}

// A level launched with the bundles in place.
public class LevelBundleTests : LevelSceneTest
{
    [Fact]
    public void LevelLaunch_WithTheBundlesInPlace_LoadsTheLevelsBundleAndAllItsDependencies()
    {
        MainManager.USING_ASSETBUNDLES = true;
        SO_Level level = Level("a");
        Levelpack pack = Pack(level);
        BootTests.WriteBundles(level.AssetBundleName + ": env", "env: shared", "shared", "ui");
        StartManagers(pack);
        Assert.True(level.Launch());
        Assert.True(RunUntil(() => Animate(() => _player != null && _player.AllowInput)));

        Assert.Equal(new[] { "env", level.AssetBundleName, "shared" }, BundleManager.Instance._loadedBundlesDico.Where(b => b.Value != null).Select(b => b.Key).OrderBy(b => b));
    }
}
