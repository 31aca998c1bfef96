// The start: does the engine's part of opening the game's first scene (its objects are made here, as no scene
// files are written), then runs the stand-in engine's frames until the game quits or the frame count given is reached.
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    // The scenes of the build, in order; the first one holds MainManager.
    static readonly string[] Scenes = { "Boot Scene", "Loader Scene", "Managers Scene", "MainMenuScene", "Pause Scene", "Scene Root" };

    public static int Main(string[] args)
    {
        Boot();
        RunFrames(args.Length > 0 ? int.Parse(args[0]) : int.MaxValue);
        EngineLoop.Quit();
        return 0;
    }

    // The first scene's objects: MainManager with its scene names and bundle lists, and the BundleManager it waits for.
    public static MainManager Boot()
    {
        EngineLoop.Reset();
        foreach (string scene in Scenes)
            SceneManager.RegisterBuildScene(scene);
        SceneManager.LoadScene(0);
        EngineLoop.RunFrame();

        GameObject root = new GameObject("MainManager");
        root.SetActive(false);
        MainManager main = root.AddComponent<MainManager>();
        main.LoaderScenePath = Scenes[1];
        main.ManagersScenePath = Scenes[2];
        main.MainMenuScenePath = Scenes[3];
        main.PauseMenuPath = Scenes[4];
        main.BundleNoDependencyPreLoad = main.InitBundlesToLoad = main.BasicBundlesToLoad = new string[0];
        root.AddComponent<BundleManager>();
        root.SetActive(true);
        return main;
    }

    public static void RunFrames(int count)
    {
        for (int i = 0; i < count && !Application.IsQuitting; i++)
        {
            EngineLoop.RunFrame();
            Rewired.ReInput.Tick();
        }
    }
}
