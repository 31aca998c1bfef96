/*
 * Boots the game and switches levels by loading Unity scenes additively. At startup a coroutine
 * picks asset-bundle or plain loading. It brings up the loader scene, the managers scene and the
 * main menu, then waits for input initialisation before ending the loading screen. Level changes
 * go through ChangeGameLevel, which runs one loading coroutine at a time, guarded by
 * _isLoadingLevel. That coroutine shows the loader, unloads the tracked scene group, swaps level
 * bundles, then activates the new scenes together and tracks them as the next group.
 * _levelToUnload carries the outgoing level from the launch call to the bundle switch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

public class MainManager : GenericSingleton<MainManager>
{
    [Header("Scene Refs")]
    public string ManagersScenePath;
    public string MainMenuScenePath;
    public string PauseMenuPath;
    public string LoaderScenePath;
    public TextAsset GameSparkUploadCertificate;

    [Header("Bundle Refs")]
    public string[] BundleNoDependencyPreLoad;
    public string[] InitBundlesToLoad;
    public string[] BasicBundlesToLoad;
    private string[] PlatformSpecificBundles = new string[] { };

    /// <summary>
    /// Level whose bundles are released at the next bundle switch; cleared once that switch
    /// completes.
    /// </summary>
    private SO_Level _levelToUnload;

    public Camera TrailerCam;
    public VideoPlayer TrailerObj;

    public static bool CONVENTION_MODE = false;
    public static bool ALLOW_CONV_DEBUG = false;
    public static bool USING_ASSETBUNDLES = true;
    /// <summary>
    /// Increments a counter persisted in PlayerPrefs and seeds System.Random with it, so each call
    /// gives a new id in 0..999998 that is repeatable for the same counter value; e.g. a stored 4
    /// becomes 5 and the id is Random(5).Next(0, 999999).
    /// </summary>
    public static int GetNewConvPlayerId()
    {
        int index = PlayerPrefs.GetInt("CH-convPlayerIndex");
        ++index;
        PlayerPrefs.SetInt("CH-convPlayerIndex", index);
        return new System.Random(index).Next(0, 999999);
    }

    
    /// <summary>
    /// True only while Start is running its boot sequence; reset after the main menu becomes the
    /// active scene.
    /// </summary>
    public static bool IsBaseInit;

    public static bool IsFirstTimePlaying = false;

    public List<Scene> ActiveSceneGroup => _activeSceneGroup;

    
    /// <summary>
    /// Invalid scenes are ignored and duplicates are skipped, so a scene in the group is unloaded
    /// only once at the next level change.
    /// </summary>
    public void AddSceneToActiveGroup(Scene targetScene)
    {
        if(!targetScene.IsValid()) return;
        if(!_activeSceneGroup.Contains(targetScene))
            _activeSceneGroup.Add(targetScene);
    }

    /// <summary>
    /// Scenes unloaded as a group when the next level loads; emptied and refilled by
    /// LoadGameLevelEnumerator.
    /// </summary>
    [HideInInspector]
    private List<Scene> _activeSceneGroup = new List<Scene>();

    // Start is called before the first frame update
    private IEnumerator Start()
    {
        // Global shader keywords persist across scenes, so setting them once at boot affects every
        // material that checks them.
        Shader.DisableKeyword("REFLECTION_OFF");//Keyword for tweaks
        Shader.EnableKeyword("REFLECTION_ON");

        Debug.LogFormat("Start game with data version \"{0}\" and leaderboard version \"{1}\"", GameData.GameVersion, GameData.LeaderboardVersion);

        // Boot runs at normal background priority and drops to BelowNormal once the menu is shown.
        Application.backgroundLoadingPriority = ThreadPriority.Normal;

        // If GameManager already exists, the input flag is set directly and the whole boot
        // sequence is skipped.
        if (GameManager.IsInstantiated)//Shouldn't happen
        {
            _rewiredIsInit = true;
            yield break;
        }
        // The flag is set from the input library's event; the final WaitUntil below blocks until
        // then.
        ReInput.InitializedEvent += () => _rewiredIsInit = true;

        IsBaseInit = true;

        #region Loading Enumerator
        if (USING_ASSETBUNDLES)
        {
            yield return StartCoroutine(BundleLoading());
        }
        else
        {
            yield return StartCoroutine(NormalLoading());
        }
        #endregion

        // A leftover crash report from the previous run is mailed once the managers have loaded,
        // since the mail body uses the loaded player data.
        if (CrashReport.lastReport != null)
        {
            Debug.Log("Detected crashed last instance, sending crash report");
            SendCrashReport();
        }

        // Text icons depend on the input system, so they are updated only after initialisation has
        // been signalled.
        yield return new WaitUntil(() => _rewiredIsInit);
        GenericSingleton<OptionManager>.Instance.UpdateTextIcons();
        LoadingInstance.Instance.LoadingFinished();
        // The main menu joins the active group here so that it is unloaded on the first level
        // change.
        _activeSceneGroup.Add(SceneManager.GetSceneByName(MainMenuScenePath));
        SceneManager.SetActiveScene(SceneManager.GetSceneByName(MainMenuScenePath));
        IsBaseInit = false;
        Application.backgroundLoadingPriority = ThreadPriority.BelowNormal;
    }

    private IEnumerator NormalLoading()
    {
        AsyncOperation loaderScene = SceneManager.LoadSceneAsync(LoaderScenePath, LoadSceneMode.Additive);
        // The fade stays black until the loader scene finishes.
        AutoFade.YieldFade(0.1f, new WaitUntil(() => loaderScene.isDone), 2f, Color.black);
        // Activation is held for 0.5 s of real time, then released.
        loaderScene.allowSceneActivation = false;
        yield return new WaitForSecondsRealtime(0.5f);
        loaderScene.allowSceneActivation = true;
        yield return loaderScene;
        // Waits until the loader scene reports it is showing the loading screen before the heavier
        // scenes start.
        yield return new WaitUntil(() => LoadingInstance.IsLoading);

        AsyncOperation managerScene = SceneManager.LoadSceneAsync(ManagersScenePath, LoadSceneMode.Additive);
        yield return managerScene;

        // Level pack loading needs the saved game data, so it waits for OptionManager to finish.
        yield return new WaitUntil(() => OptionManager.GameDataIsLoaded);

        // Resets the input timestamp so the time spent loading is not counted as idle time.
        GameManager.LastInputTimeStamp = Time.realtimeSinceStartup;
        yield return StartCoroutine(GenericSingleton<GameManager>.Instance.LevelPack.Load());

        // Makes the menu open on its default panel after boot.
        MenuManager.LandingPanelName = "Landing";
        AsyncOperation mainMenuScene = SceneManager.LoadSceneAsync(MainMenuScenePath, LoadSceneMode.Additive);
        yield return mainMenuScene;
    }

    private IEnumerator BundleLoading()
    {
        // Bundles can only be requested once the bundle manager exists.
        yield return new WaitForManager<BundleManager>();

        // The fade holds black until this flag is raised, 0.5 s after the loader scene is
        // requested.
        bool loaderSceneIsComplete = false;
        AutoFade.YieldFade(0f, new WaitUntil(() => loaderSceneIsComplete), 2f, Color.black);

        // Preload bundles pass false and every later group passes true as the second argument.
        // Each bundle is awaited before the next starts.
        for (int i = 0; i < BundleNoDependencyPreLoad.Length; i++)
        {
            yield return StartCoroutine(BundleManager.Instance.LoadBundleAsync(BundleNoDependencyPreLoad[i], false));
        }

        for (int i = 0; i < InitBundlesToLoad.Length; i++)
        {
            yield return StartCoroutine(BundleManager.Instance.LoadBundleAsync(InitBundlesToLoad[i], true));
        }

        // The loader scene itself comes from the init bundles, so it is requested only after they
        // are loaded.
        SceneManager.LoadSceneAsync(LoaderScenePath, LoadSceneMode.Additive);
        yield return new WaitForSecondsRealtime(0.5f);
        loaderSceneIsComplete = true;
        yield return new WaitUntil(() => LoadingInstance.IsLoading);
        

        for (int i = 0; i < BasicBundlesToLoad.Length; i++)
        {
            yield return StartCoroutine(BundleManager.Instance.LoadBundleAsync(BasicBundlesToLoad[i], true));
        }

        AsyncOperation managerScene = SceneManager.LoadSceneAsync(ManagersScenePath, LoadSceneMode.Additive);
        yield return managerScene;

        // The managers scene must instantiate GameManager before its level pack can be loaded.
        yield return new WaitForManager<GameManager>();
        yield return new WaitUntil(() => OptionManager.GameDataIsLoaded);

        GameManager.LastInputTimeStamp = Time.realtimeSinceStartup;
        yield return StartCoroutine(GenericSingleton<GameManager>.Instance.LevelPack.Load());

        for (int i = 0; i < PlatformSpecificBundles.Length; i++)
        {
            yield return StartCoroutine(BundleManager.Instance.LoadBundleAsync(PlatformSpecificBundles[i], true));
        }

        MenuManager.LandingPanelName = "Landing";
        AsyncOperation mainMenuScene = SceneManager.LoadSceneAsync(MainMenuScenePath, LoadSceneMode.Additive);
        yield return mainMenuScene;
    }

    private void Update()
    {
    }

    [Obsolete("Please use SO_level.Launch()")]
    public void _internal_ChangeGameLevel(SO_Level targetLevel, bool forceLoad, bool hideLoading)
    {
        // The old level is queued for unloading only when it differs from the target; relaunching
        // the same level leaves _levelToUnload for ChangeGameLevel to fill.
        if (GameManager.ActiveLevel != null)
        {
            if (targetLevel != GameManager.ActiveLevel)
            {
                _levelToUnload = GameManager.ActiveLevel;
            }
        }

        GameManager.ActiveLevel = targetLevel;

        // Forcing cancels any running load, which would otherwise make LoadGameLevelEnumerator
        // reject this request.
        if (forceLoad) __Internal__CancelAllLoading();

        ChangeGameLevel((string)targetLevel.SceneLevel, hideLoading);
    }

    public void ChangeGameLevel(string newLevelName, bool hideLoading = false)
    {
        // When nothing is queued, the current level is used; after a same-level relaunch this
        // passes the same level as both old and new to the bundle switch.
        if (_levelToUnload == null) _levelToUnload = GameManager.ActiveLevel;

        // The main menu loads alone; every other level loads together with the pause scene and
        // becomes the active scene.
        if (newLevelName == "MainMenuScene")
        {
            LoadGameLevel(newLevelName,hideLoading);
        }
        else
        {
            LoadGameLevel(newLevelName, hideLoading, "Pause Scene", newLevelName);
        }
    }

    public void __Internal__CancelAllLoading()
    {
        LoadingInstance.CancelLoading();
        // Stops every coroutine on this component, including a level load in progress, and clears
        // the busy flag so the next load is accepted.
        StopAllCoroutines();
        _isLoadingLevel = false;
    }

    private void LoadGameLevel(string newActiveScene, bool hideLoading,params string[] sceneNames)
    {
        // Refuses the whole request if any scene name is null or empty, before any unloading
        // starts.
        for (int i = 0; i < sceneNames.Length; i++)
        {
            if (String.IsNullOrEmpty(sceneNames[i]))
            {
                Debug.LogWarning("Received sceneNames => \"" + sceneNames.DebugString() + "\" to load gamelevel, nope !");
                return;
            }
        }
        StartCoroutine(LoadGameLevelEnumerator(newActiveScene, hideLoading, sceneNames));
    }

    /// <summary>
    /// Loads the PausePanel & target level in additive
    /// </summary>
    public IEnumerator LoadGameLevelEnumerator(string newActiveScene, bool hideLoading, params string[] sceneNames)
    {
        // Only one level load runs at a time; later requests are dropped with a warning rather
        // than queued.
        if (_isLoadingLevel)
        {
            Debug.LogWarning("MainManager is already loading a new scene");
            yield break;
        }

        ImpactShaderUtil.ClearImpacts();
        
        _isLoadingLevel = true;

        string oldSceneName = SceneManager.GetActiveScene().name;

        // Unloading takes at least 0.5 s of unscaled time, counted from here.
        float waitTime = Time.unscaledTime + 0.5f;

        LoadingInstance tempLoadingInstance = null;
        bool isLoaderFadeOutStarted = false;

        // The loading screen is brought up before anything is unloaded, so the scene switch
        // happens behind it.
        if (!hideLoading)
        {    
            //Loading Screen
            AsyncOperation li = SceneManager.LoadSceneAsync(LoaderScenePath, LoadSceneMode.Additive);
            li.allowSceneActivation = true;
            yield return li;
            tempLoadingInstance = LoadingInstance.Instance;

            isLoaderFadeOutStarted = false;
            // The listener records when the loader starts fading out so the end of this coroutine
            // can wait for it.
            tempLoadingInstance.OnFadeOutStart.AddListener(() => isLoaderFadeOutStarted = true);
            yield return new WaitUntil(() => tempLoadingInstance.ActiveState == LoadingInstanceState.Loading);
        }
        
        #region Unloading Group
        
        for (int i = 0; i < _activeSceneGroup.Count; i++)
        {
            if (_activeSceneGroup[i].IsValid())
            {
                yield return SceneManager.UnloadSceneAsync(_activeSceneGroup[i]);
            }
        }

        _activeSceneGroup.Clear();

        // Drops all language-change handlers, including those registered by the scenes just
        // unloaded.
        LanguageManager.OnLanguageChanged = null;
        yield return new WaitUntil(() => Time.unscaledTime > waitTime);

        #endregion

        #region AssetBundle__LevelSwitch

        // The bundle target is the active level, else the level found by scene name, else the hub
        // world.
        SO_Level targetLevel;
        if (GameManager.ActiveLevel != null)
        {
            targetLevel = GameManager.ActiveLevel;
        }
        else
        {
            targetLevel = GenericSingleton<GameManager>.Instance.LevelPack.FindLevelWithScene(newActiveScene);
        }

        if (targetLevel == null)
        {
            targetLevel = GenericSingleton<GameManager>.Instance.LevelPack.HubWorld;
        }

        //Handle BundleSwitchingInBackground
        yield return StartCoroutine(BundleManager.Instance.LevelBundleSwitch(_levelToUnload, targetLevel));
        // Cleared so the next change records its own outgoing level.
        _levelToUnload = null;

        #endregion

        #region Load New Scene
        // All scenes load with activation held back, so none activates until every one is ready.
        AsyncOperation[] allScenesLoading = new AsyncOperation[sceneNames.Length];

        for (int i = 0; i < sceneNames.Length; i++)
        {
            try
            {
                allScenesLoading[i] = SceneManager.LoadSceneAsync(sceneNames[i], LoadSceneMode.Additive);
                allScenesLoading[i].allowSceneActivation = false;
            }
            catch(Exception e)
            {
                // If a load request throws, pending loads are cancelled and the main menu is
                // requested before the exception is rethrown.
                __Internal__CancelAllLoading();
                ChangeGameLevel("MainMenuScene");
                throw e;
            }
        }

        yield return new WaitUntil(() => CheckAllScenesHaveLoaded(allScenesLoading));

        // Activation is released for every scene together, and each is tracked for unloading at
        // the next change.
        for (int i = 0; i < sceneNames.Length; i++)
        {
            allScenesLoading[i].allowSceneActivation = true;
            _activeSceneGroup.Add(SceneManager.GetSceneByName(sceneNames[i]));
        }

        yield return new WaitUntil(() => CheckAllScenesHaveLoaded(allScenesLoading));

        // With no scene names, as for the main menu, only newActiveScene itself is loaded and
        // tracked.
        if(sceneNames.Length == 0)
        {
            yield return SceneManager.LoadSceneAsync(newActiveScene,LoadSceneMode.Additive);
            _activeSceneGroup.Add(SceneManager.GetSceneByName(newActiveScene));
        }
        SceneManager.SetActiveScene(SceneManager.GetSceneByName(newActiveScene));
        // The level importer runs after the new scene is active, and the loading screen stays up
        // until it finishes.
        LevelImporter._internal_StartLoading();
        yield return new WaitWhile(LevelImporter.IsLoading);

        if (!hideLoading)
        {
            tempLoadingInstance.LoadingFinished();
            yield return new WaitUntil(() => isLoaderFadeOutStarted);
        }

        _isLoadingLevel = false;

        #endregion
    }

    public bool IsLoadingLevel => _isLoadingLevel;
    private bool _isLoadingLevel = false;
    private bool _rewiredIsInit;
    /// <summary>
    /// A held-back load stops at progress 0.9 and an activated one ends at 1, so ready means at
    /// least 0.9 when held and exactly 1 when released. For example, progresses {0.9, 0.9} with
    /// activation off return true.
    /// </summary>
    private bool CheckAllScenesHaveLoaded(AsyncOperation[] scenesLoading)
    {
        for (int i = 0; i < scenesLoading.Length; i++)
        {
            if (scenesLoading[i].allowSceneActivation)
            {
                if (scenesLoading[i].progress != 1f)
                {
                    return false;
                }
            }
            else
            {
                if (scenesLoading[i].progress < 0.9f)
                {
                    return false;
                }
            }
        }
        return true;
    }

    private void SendCrashReport()
    {
        // The subject is the player's displayed name and unique id, and the body is the last
        // report's text.
        ConsoleV.SendMail("Crash report", OptionManager.GameDataLoaded.DisplayedName + " / " + OptionManager.GameDataLoaded.UniquePlayerID, CrashReport.lastReport.text, null);
        Debug.Log("Crash report sent => \n" + CrashReport.lastReport.text);
        // Removing the stored reports means the same crash is not sent again at the next start.
        CrashReport.RemoveAll();
    }

    void OnApplicationQuit()
    {
        // Closes the first-session analytics timer, then saves the session player data if the save
        // manager and session exist.
        if (IsFirstTimePlaying) BrainCloudManager.SendAnalyticsEventTimeEnd("first_user_experience");
        if (GenericSingleton<SaveLoadManager>.IsInstantiated && PlayerDataPack._SessionInstance != null) PlayerDataPack.SaveSessionPDP();
    }
}
