/*
 * Exports a hand-built level scene to a file and imports it back through the debug console's
 * ImportCustomLevel command. It checks that the level joins the pack as a custom level with its
 * objects, light and lightmaps rebuilt. A theory checks that unreadable files only log a parse
 * message. The constructor registers the scenes, starts the managers with asset bundles off, and
 * hooks a loading screen onto every Loader Scene load. It also stores prefabs under each
 * serializer's PrefabName for the importer to instantiate. Dispose restores the statics, custom
 * level cache and lightmaps for later tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FluffyUnderware.Curvy;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class LevelImportTests : GameTest
{
    /// <summary>
    /// Loaded by the constructor; the imported level is added to it and looked up by ID.
    /// </summary>
    private readonly Levelpack _pack = ScriptableObject.CreateInstance<Levelpack>();
    private readonly ConsoleV _console;

    // The managers (the game runs without asset bundles, as in the editor), the debug console, the loading screen, and the
    // Resources prefabs the importer rebuilds objects from.
    public LevelImportTests()
    {
        // Registered so that loading these scenes by name succeeds.
        foreach (string scene in new[] { "Loader Scene", "Pause Scene", "Level_Src", Globals.InternalKeys.SceneNames.LevelImporter })
            SceneManager.RegisterBuildScene(scene);
        // Turned back on in Dispose, since it is static.
        MainManager.USING_ASSETBUNDLES = false;
        GameObject managers = new GameObject("Managers");
        // Inactive until every manager and console field is set, so they all wake fully wired.
        managers.SetActive(false);
        managers.AddComponent<SaveLoadManager>();
        AddGameManager(managers, _pack);
        managers.AddComponent<BundleManager>();
        MainManager main = managers.AddComponent<MainManager>();
        main.LoaderScenePath = "Loader Scene";
        _console = managers.AddComponent<ConsoleV>();
        _console.InputField = new GameObject("Input").AddComponent<TMP_InputField>();
        // One text object serves as both the log and the FPS counter.
        _console.LogText = _console.FPSCounter = new GameObject("Log").AddComponent<TextMeshProUGUI>();
        _console.PrevisionDiv = new GameObject("Prevision", typeof(CanvasGroup)).transform;
        _console.Layout = managers.AddComponent<VerticalLayoutGroup>();
        managers.AddComponent<DebugManager>();
        new GameObject("DebugCanvas", typeof(Canvas), typeof(CanvasGroup), typeof(ScrollRect)).transform.SetParent(managers.transform);
        managers.SetActive(true);
        Assert.True(RunUntil(() => _pack.IsLoaded));
        // The loader scene's loading screen; its events are set as the scene holds them.
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            // Other scene loads are ignored; only the loader scene needs a loading screen.
            if (scene.name != "Loader Scene") return;
            GameObject loader = new GameObject("Loader", typeof(Animator));
            loader.SetActive(false);
            LoadingInstance instance = loader.AddComponent<LoadingInstance>();
            // Each public UnityEvent field gets a fresh instance, so the screen can invoke them
            // without hitting null.
            foreach (FieldInfo field in typeof(LoadingInstance).GetFields().Where(f => f.FieldType == typeof(UnityEvent)))
                field.SetValue(instance, new UnityEvent());
            loader.SetActive(true);
        };

        // The level manager template carries the post-process, spline, name text, sound list and
        // music emitter child it is given here.
        LevelManager lim = Prefab<LIMSerializer>(new GameObject()).AddComponent<LevelManager>();
        lim.EnvPostProcess = lim.gameObject.AddComponent<PostProcessLayer>();
        lim.LevelSpline = lim.gameObject.AddComponent<CurvySpline>();
        lim.LevelNameText = lim.gameObject.AddComponent<StringParser>();
        lim.LevelSoundList = new SoundList();
        new GameObject("world_music", typeof(StudioEventEmitter)).transform.SetParent(lim.transform);
        PlayerController player = Prefab<PlayerSerializer>(new GameObject()).AddComponent<PlayerController>();
        player.EnvPostProcessLayer = player.gameObject.AddComponent<PostProcessLayer>();
        player.GunAnimator = player.gameObject.AddComponent<Animator>();
        Prefab<CubeSerializer>(Cube("Cube"));
        Prefab<EndDoorSerializer>(Door("Door"));
    }

    public override void Dispose()
    {
        // Resets each static this class changes, so later tests start from the defaults.
        MainManager.USING_ASSETBUNDLES = true;
        GameManager.ActiveLevel = GameManager.LastLevelPlayed = null;
        LevelManager.Instance = null;
        SteamManager.CustomLevelCache.Clear();
        LightmapSettings.lightmaps = new LightmapData[0];
        base.Dispose();
    }

    // A prefab in Resources under the name its serializer rebuilds it from.
    private static GameObject Prefab<T>(GameObject prefab) where T : GOSerializer
    {
        // Inactive so the template itself never runs, and kept across scene loads so the import
        // still finds it.
        prefab.SetActive(false);
        UnityEngine.Object.DontDestroyOnLoad(prefab);
        // The serializer is created without running a constructor, only to read the PrefabName it
        // rebuilds from.
        Resources.Add(((T)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(T))).PrefabName, prefab);
        return prefab;
    }

    private static GameObject Cube(string name)
    {
        GameObject cube = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer), typeof(CubeMaterial));
        // A material with no shader is enough for CubeMaterial to hold.
        cube.GetComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
        return cube;
    }

    private static GameObject Door(string name)
    {
        GameObject door = new GameObject(name, typeof(Light), typeof(LevelEndDoor));
        door.GetComponent<LevelEndDoor>().LightRef = door.GetComponent<Light>();
        return door;
    }

    /// <summary>
    /// Sets the local position and scale together and returns the same object, so creation,
    /// placement and GetComponent chain in one line.
    /// </summary>
    private static GameObject Place(GameObject go, Vector3 position, Vector3 scale)
    {
        (go.transform.localPosition, go.transform.localScale) = (position, scale);
        return go;
    }

    // The console's import command, with the file the dialog answers.
    private void Import(string file)
    {
        // The file dialog's answer is taken from this variable, then the command is submitted as
        // if typed.
        Environment.SetEnvironmentVariable("SFB_PATHS", file);
        _console.InputField.text = "ImportCustomLevel";
        _console.OnPressEnter();
    }

    [Fact]
    public void ExportedLevel_ImportedFromTheConsole_IsACustomLevelOfThePack_RebuiltInPlace()
    {
        SceneManager.LoadScene("Level_Src", LoadSceneMode.Additive);
        // One frame for the additive load to finish before the scene can be made active.
        RunFrames(1);
        // Active, so each new GameObject below is created in this scene, in this order.
        SceneManager.SetActiveScene(SceneManager.GetSceneByName("Level_Src"));
        new GameObject("LIM", typeof(LevelManager));
        Place(new GameObject("Player", typeof(PlayerController)), new Vector3(0, 2, -5), Vector3.one);
        Place(Cube("Floor"), new Vector3(0, -1, 10), new Vector3(10, 1, 30));
        // The Kill type should come back with a KillPlane component added on import.
        CubeMaterial saved = Place(Cube("Wall"), new Vector3(4, 3, 12), new Vector3(1, 6, 4)).GetComponent<CubeMaterial>();
        (saved.CubeDisplayState.CubeTypeDesired, saved.Cutout) = (CubeMaterial.CubeType.Kill, 0.5f); // a half faded-out wall
        Light lamp = Place(new GameObject("Lamp", typeof(Light)), new Vector3(0, 8, 12), Vector3.one).GetComponent<Light>();
        (lamp.intensity, lamp.color) = (3, Color.red);
        Place(Door("Door"), new Vector3(0, 0, 24), Vector3.one);
        // The baked lightmaps: an ARGB32 colour map (alpha first), and an entry with no colour map.
        Texture2D colour = new Texture2D(2, 1, TextureFormat.ARGB32, false);
        // Two pixels of four bytes each; the final assertion checks which of these bytes change.
        colour.LoadRawTextureData(new byte[] { 10, 200, 100, 50, 20, 30, 40, 60 });
        // The second entry has only a direction map, so its colour map must stay null after
        // import.
        LightmapSettings.lightmaps = new[] { new LightmapData { lightmapColor = colour }, new LightmapData { lightmapDir = new Texture2D(2, 1, TextureFormat.ARGB32, false) } };
        // The Steam file ID 7 and version 2 give the pack ID "custom-7-V2" that is looked up after
        // the import.
        LevelMetaData meta = new LevelMetaData { LevelName = "Tower", CreatorName = "Me", _steamFileID = 7, Version = 2, TimeForStars = new[] { 50f, 40f, 30f } };
        meta.LevelSprite = Sprite.Create(new Texture2D(4, 2, TextureFormat.ARGB32, false), new Rect(0, 0, 4, 2), Vector2.zero);
        string file = Path.Combine(Folder, "tower.chcl");
        SaveLoadManager.SaveAsByteArray(file, new LevelExportObject(meta, LevelMap.ScanScene(SceneManager.GetSceneByName("Level_Src"))));
        // Unloading the scene and clearing the lightmaps means everything found afterwards comes
        // from the import.
        SceneManager.UnloadSceneAsync(SceneManager.GetSceneByName("Level_Src"));
        LightmapSettings.lightmaps = new LightmapData[0];
        RunFrames(1);

        Import(file);
        Assert.True(RunUntil(() =>
        {
            // No animation plays on the loader, so its fade events are called here each frame it
            // sits in a fade state; otherwise the load would not move on.
            LoadingInstance loader = LoadingInstance.Instance;
            // The loading screen's animation events.
            if (loader?.ActiveState == LoadingInstanceState.FadeIn) loader.__Internal__FadeInDone();
            if (loader?.ActiveState == LoadingInstanceState.FadeOut) loader.__Internal__FadeOutStart();
            // Done once MainManager has stopped loading and the pack holds the new ID.
            return !GenericSingleton<MainManager>.Instance.IsLoadingLevel && _pack.GetLevelFromID("custom-7-V2") != null;
        }));

        SO_Level level = _pack.GetLevelFromID("custom-7-V2");
        Assert.True(level.IsCustomLevel);
        Assert.Equal("Tower", level.name);
        Assert.Equal(new[] { 50f, 40f, 30f }, level.Stars);
        Assert.Equal((4, 2), (level.LevelDescSprite.texture.width, level.LevelDescSprite.texture.height));
        Scene imported = SceneManager.GetSceneByName(Globals.InternalKeys.SceneNames.LevelImporter);
        // The importer parents the rebuilt objects under a root named after the level.
        Transform root = imported.GetRootGameObjects().Single(go => go.name == "Tower_instance").transform;
        // Children come back in the order the scan found them, which is the order they were
        // created.
        Assert.Equal(new[] { "LIM", "Player", "Floor", "Wall", "Lamp", "Door" }, root.Cast<Transform>().Select(t => t.name));
        Assert.Same(level, root.Find("LIM").GetComponent<LevelManager>().LevelDataSO);
        Assert.Equal(new Vector3(0, 2, -5), root.Find("Player").GetComponent<PlayerController>().transform.localPosition);
        Assert.Equal(new Vector3(10, 1, 30), root.Find("Floor").GetComponent<CubeMaterial>().transform.localScale);
        CubeMaterial wall = root.Find("Wall").GetComponent<CubeMaterial>();
        Assert.Equal((new Vector3(4, 3, 12), CubeMaterial.CubeType.Kill, 0.5f), (wall.transform.localPosition, wall.CubeDisplayState.CubeTypeDesired, wall.Cutout));
        Assert.NotNull(wall.GetComponent<KillPlane>());
        Light light = root.Find("Lamp").GetComponent<Light>();
        Assert.Equal((3f, Color.red), (light.intensity, light.color));
        Assert.Equal(new Vector3(0, 0, 24), root.Find("Door").GetComponent<LevelEndDoor>().transform.localPosition);
        // The colour map comes back at full exposure: its alpha bytes at 255, its colours untouched.
        Assert.Equal(new byte[] { 255, 200, 100, 50, 255, 30, 40, 60 }, LightmapSettings.lightmaps[0].lightmapColor.GetRawTextureData());
        Assert.Null(LightmapSettings.lightmaps[1].lightmapColor);
    }

    [Theory]
    [InlineData("missing")]
    [InlineData("corrupt")]
    [InlineData("version")]
    public void ImportOfAMissingCorruptOrWronglyVersionedFile_LogsThatItCouldNotParseIt_AndLoadsNothing(string fault)
    {
        // The same path serves all three cases; "missing" writes nothing there.
        string file = Path.Combine(Folder, "level.chcl");
        // A short byte run that cannot be read as a level export.
        if (fault == "corrupt") File.WriteAllBytes(file, new byte[] { 0, 1, 0, 0, 0, 255, 255, 255, 255, 9 });
        // A readable export whose SerializedVersion does not match.
        if (fault == "version") SaveLoadManager.SaveAsByteArray(file, new LevelExportObject(null, new LevelMap()) { SerializedVersion = "beta" });
        Import(file);
        RunFrames(5);

        // The last message starting "Couldn't" must be exactly this text, with the file's path.
        Assert.Equal("Couldn't parse Object at " + file, Log.Last(m => m.StartsWith("Couldn't")));
        Assert.Empty(SteamManager.CustomLevelCache);
        // No level was cached, and no load was left running.
        Assert.False(GenericSingleton<MainManager>.Instance.IsLoadingLevel);
    }
}
