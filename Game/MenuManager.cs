/*
 * Runs the main menu scene. Awake resets time scale and marathon state, turns input off and covers
 * the screen. Start loads the managers and root scenes if the menu was opened without them, fades
 * in, opens the requested landing panel and re-enables menu input. Launching play picks the level
 * from convention settings, a story override or tutorial progress.
 */
using System.Collections;
using FMODUnity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Rewired;

public class MenuManager : GenericSingleton<MenuManager>
{
    /// <summary>
    /// Set by other code before the menu loads; consumed and cleared in Start, and an empty value
    /// falls back to "Landing".
    /// </summary>
    public static string LandingPanelName = "Landing";
    public Image BlackFade;
    public GameObject RewiredEventSystem;

    public GraphicRaycaster CanvasMainRaycaster;

    public StudioEventEmitter MusicEmitter;
    public SO_Bind_Event_Animation MenuGradient;

    private Coroutine _fadeInCoroutine;

    [Space]
    public string[] PlayScenesPath;

    [Header("Convention Overrides")]
    public string ConventionSceneFieldPath;

    /// <summary>
    /// Awake is called when the script instance is being loaded.
    /// </summary>
    protected override void Awake()
    {
        // In this mode the active level is cleared, so the next level load looks its level up by
        // scene name.
        if (MainManager.CONVENTION_MODE)
        {
            GameManager.ActiveLevel = null;
        }
        base.Awake();
        // Restores normal speed, as time may have been scaled elsewhere before returning to the
        // menu.
        Time.timeScale = 1f;

        BlackFade.gameObject.SetActive(true);

        // Input stays off until Start has opened the landing panel.
        RewiredEventSystem.SetActive(false);

        MarathonManager.StopMarathon();
        HubManager.LandingPanelType = null;
        MenuGradient.PlayEvent();
    }

    IEnumerator Start()
    {
        GameManager.LastInputTimeStamp = Time.realtimeSinceStartup;

        // Opened without the boot sequence: the managers and root scenes are loaded here, and this
        // scene is tracked so the next level change unloads it.
        if (!GenericSingleton<GameManager>.IsInstantiated)
        {
            AsyncOperation managerScene = SceneManager.LoadSceneAsync("Managers Scene",LoadSceneMode.Additive);
            yield return managerScene;

            AsyncOperation rootScene = SceneManager.LoadSceneAsync("Scene Root", LoadSceneMode.Additive);
            yield return rootScene;
            
            GenericSingleton<MainManager>.Instance.AddSceneToActiveGroup(gameObject.scene);
        }

        GameManager.ReplayDataActive = null;
        GameManager.IsInReplay = false;

        StartCoroutine(FadeInCoroutine());

        if (string.IsNullOrWhiteSpace(LandingPanelName))
        {
            LandingPanelName = "Landing";
        }

        // Any landing panel other than the default sets the music's "menu" parameter to 1.
        if(LandingPanelName != "Landing") MusicEmitter.SetParameter("menu", 1f);
        MenuPanel.OpenPanel(LandingPanelName);

        LandingPanelName = "";

        ReactivateRewiredEventSystem();
    }

    public void ReactivateRewiredEventSystem()
    {
        RewiredEventSystem.SetActive(true);
        ReInput.players.GetPlayer("Player").controllers.maps.SwitchToRewiredMap("Menu");
    }

    private bool _isQuitting;
    public void Quit()
    {
        if(_isQuitting) return;
        _isQuitting = true;
        Application.Quit();
    }

    /// <summary>
    /// The delays use scaled time, while the cross-fade ignores time scale.
    /// </summary>
    private IEnumerator FadeInCoroutine(float waitBefore = 0f, float timeTaken = 1f)
    {
        yield return new WaitForSeconds(waitBefore);
        FadeInMenu(timeTaken);
        yield return new WaitForSeconds(timeTaken);
    }
    public void FadeInMenu(float time)
    {
        BlackFade.CrossFadeAlpha(0f, time, true);
    }

    public void LoadHubWorldOrTuto()
    {
        MenuGradient.StopEvent();
        RewiredEventSystem.SetActive(false);
        // Input and raycasting stay disabled so no second launch can start while the level loads.
        CanvasMainRaycaster.enabled = false;

        if(MainManager.CONVENTION_MODE)
        {
            GenericSingleton<GameManager>.Instance.LevelPack.FindLevelWithScene(ConventionSceneFieldPath).Launch();
        }
        else
        if (!GenericSingleton<StoryManager>.Instance.CheckCustomSceneToLoad())
        {
            // The tutorial phase is clamped to the array, so with three paths phase 5 picks index
            // 2 and phase -1 picks index 0.
            GenericSingleton<GameManager>.Instance.LevelPack.FindLevelWithScene(PlayScenesPath[Mathf.Clamp(OptionManager.GameDataLoaded.TutorialPhaseDone,0,PlayScenesPath.Length-1)]).Launch();
        }
    }
}
