/*
 * Scene singleton that owns the shared game settings. On Start it loads GameData from disk once
 * into the static GameDataLoaded, then pushes it into Unity screen, quality and post-processing
 * settings, FMOD volume channels and the language manager, and finally refreshes the on-screen
 * input icons. Loading raises both OnGameDataLoaded and OnOptionChanged. Applying a different
 * GameData instance replaces the stored one with its clone and raises OnOptionChanged. It also
 * resolves the element name bound to a Rewired action on the last active device, and matches
 * sprite assets by name against those gathered from the icon updaters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using Rewired;
using TMPro;
using System.Linq;
using GameSparks.Api.Requests;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

#region GameSettings

public class OptionManager : GenericSingleton<OptionManager>
{
    #region Options Variables

    #region Static 

    /// <summary>
    /// Raised once per real load, after both GameData and its achievement data are filled in.
    /// </summary>
    public static System.Action<GameData> OnGameDataLoaded;

    /// <summary>
    /// Raised after each load and whenever ApplyGameSettings stores a different GameData instance.
    /// </summary>
    public static System.Action<GameData> OnOptionChanged;
    
    /// <summary>
    /// Shared by all callers and null until LoadGameData runs, which is what GameDataIsLoaded
    /// reports.
    /// </summary>
    public static GameData GameDataLoaded;

    #endregion

    #region Fields

    [SerializeField] private PostProcessProfile _worldPostProcessProfile;
    
    [SerializeField] private PostProcessProfile _generalPostProcessProfile;
    
    [SerializeField] private PostProcessProfile _introCamPostProcessProfile;

    /// <summary>
    /// Rebuilt in Init from every sprite asset listed by the icon updaters; GetUpdatedSpriteAsset
    /// searches it by name.
    /// </summary>
    private static List<TMP_SpriteAsset> _allAssetsLoaded = new List<TMP_SpriteAsset>();

    [Space]
    [SerializeField] private TextInputIconUpdater[] _iconUpdaters;

    #endregion

    #endregion


    public static bool GameDataIsLoaded => GameDataLoaded != null;

    #region Platforms Options

    /// <summary>
    /// Always reports Desktop, so only dependencies that include the Desktop flag, or Any, pass
    /// CheckConsoleIsValid.
    /// </summary>
    public static OptionDynamicAttribute.ConsoleDependencyEnum ActiveConsole
    {
        get
        {
            return OptionDynamicAttribute.ConsoleDependencyEnum.Desktop;
        }
    }
    
    /// <summary>
    /// Any is accepted first because it is zero; otherwise one shared flag is enough, so
    /// Desktop|Switch passes on Desktop while Steam alone does not.
    /// </summary>
    public static bool CheckConsoleIsValid(OptionDynamicAttribute.ConsoleDependencyEnum consoleDepencence)
    {
        if (consoleDepencence == OptionDynamicAttribute.ConsoleDependencyEnum.Any)
            return true;

        return (consoleDepencence & ActiveConsole) != 0;
    }

    #endregion

    #region Unity Default Methods

    /// <summary>
    /// Replaces the list instead of appending to it, so a repeated Init keeps no stale assets; an
    /// asset listed by two updaters is added twice, and lookups take the first name match.
    /// </summary>
    protected override void Init()
    {
        base.Init();
        _allAssetsLoaded = new List<TMP_SpriteAsset>();

        for (int i = 0; i < _iconUpdaters.Length; i++)
        {
            for (int j = 0; j < _iconUpdaters[i].TargetSpriteAssetsToUpdate.Length; j++)
            {
                _allAssetsLoaded.Add(_iconUpdaters[i].TargetSpriteAssetsToUpdate[j]);
            }
        }
    }

    /// <summary>
    /// Returns an empty string when GameManager is missing or when fewer than index+1 bindings
    /// match; with no recently used controller it falls back to the first keyboard.
    /// </summary>
    public static string GetImageNameFromAction(string actionName, Pole axisContribution, int index = 0)
    {
        if (!GenericSingleton<GameManager>.IsInstantiated)
        {
            Debug.Log("GameManager is not instantiated, can't get ImageName From Action");
            return "";
        }

        Rewired.Controller activeController = GameManager.ActiveRewiredPlayer.controllers.GetLastActiveController();
        if (activeController == null)
            activeController = ReInput.controllers.GetController<Keyboard>(0);

        IEnumerable<ActionElementMap> maps;

        // Keyboard and mouse count as one device, so bindings from both kinds of maps are
        // searched; any other controller uses joystick maps.
        if (activeController.type == ControllerType.Keyboard || activeController.type == ControllerType.Mouse)
        {
            maps = GameManager.ActiveRewiredPlayer.controllers.maps.ElementMapsWithAction(actionName).Where(a => a.controllerMap.controllerType == ControllerType.Keyboard || a.controllerMap.controllerType == ControllerType.Mouse);
        }
        else
            maps = GetActionElementMapsForAction(ControllerType.Joystick, actionName);

        InputAction actionWanted = ReInput.mapping.GetAction(actionName);
        int consIndex = index;
        foreach (var map in maps)
        {
            // The pole only filters axis actions; button actions accept every binding.
            if (actionWanted.type != InputActionType.Axis || map.axisContribution == axisContribution)
            {
                // The post-decrement picks the index-th match counting from zero: with index 1,
                // the first match sees 1 and moves on, and the second sees 0 and returns.
                if (consIndex-- <= 0)
                    return map.elementIdentifierName;
            }
        }

        return "";
    }
    
    /// <summary>
    /// Gets the active player's bindings for one controller type; the method above uses it for
    /// every non-keyboard controller.
    /// </summary>
    public static IEnumerable<ActionElementMap> GetActionElementMapsForAction(ControllerType controllerType, string actionName)
    {
        return GameManager.ActiveRewiredPlayer.controllers.maps.ElementMapsWithAction(controllerType, actionName);
    }

        /// <summary>
        /// The order matters: ApplyGameSettings reads GameDataLoaded, so loading must run first,
        /// and the icon text is refreshed last.
        /// </summary>
        private void Start()
    {
        LoadGameData(false);
        
        ApplyGameSettings();
        
        UpdateTextIcons();
    }

    /// <summary>
    /// Matches by asset name rather than by reference and returns the first hit, or null when no
    /// asset shares the name.
    /// </summary>
    public static TMP_SpriteAsset GetUpdatedSpriteAsset(TMP_SpriteAsset source)
    {
        return _allAssetsLoaded?.Find(a => a?.name == source?.name);
    }

    #endregion

    #region Interfaces Events

    /// <summary>
    /// Without forceLoad, a second call only logs and keeps the existing data; with forceLoad, the
    /// data is reread from disk and both events fire again.
    /// </summary>
    public static void LoadGameData(bool forceLoad = false)
    {
        if (forceLoad || !GameDataIsLoaded)
        {
            GameDataLoaded = SaveLoadManager.LoadGameDataFromDisk();        
            GameDataLoaded.UpdateGameData();

            Debug.Log($"Loaded GameData {GameDataLoaded.LanguageEnum}");
            
            // Achievement data is attached before the events fire, so listeners receive a complete
            // GameData.
            GameDataLoaded.AchievementDataLoaded = AchievementData.Load();
            Debug.Log($"Achievement data loaded");

            OnGameDataLoaded?.Invoke(GameDataLoaded);
            
            OnOptionChanged?.Invoke(GameDataLoaded);
        }
        else
        {
            Debug.Log("Skipped GameData loading, (already loaded)");
        }
    }

    /// <summary>
    /// Writes whatever GameDataLoaded holds at the moment; settings applied through
    /// ApplyGameSettings are already stored there.
    /// </summary>
    public static void SaveGameData()
    {
        SaveLoadManager.SaveGameDataToDisk(GameDataLoaded);
    }

    public void ApplyGameSettings()
    {
        ApplyGameSettings(GameDataLoaded);
    }
    
    /// <summary>
    /// A null argument only logs; otherwise GameDataLoaded must already be set, because the
    /// display-name dirty flag is computed by comparing against it.
    /// </summary>
    public void ApplyGameSettings(GameData gameDataToApply)
    {
        if (gameDataToApply == null)
        {
            Debug.LogError("GameData is null when applying settings !");
            return;
        }
        
        //Check dirty state

        gameDataToApply.DisplayNameIsDirty = GameDataLoaded.DisplayedPlayerName != gameDataToApply.DisplayedPlayerName;

        //Apply PostProcessing
        _generalPostProcessProfile.GetSetting<Bloom>().fastMode.value = false; // Bloom always in high quality

        //Apply Resolution
        if (gameDataToApply.Resolution < GameData.AvailableResolutions.Length)
        {
            // Width comes from the resolution table and height is that width times 0.5625,
            // floored, which gives 16:9: 1920 yields 1080 and 1366 yields 768; an index past the
            // table leaves the resolution unchanged.
            Screen.SetResolution(GameData.AvailableResolutions[gameDataToApply.Resolution], Mathf.FloorToInt(GameData.AvailableResolutions[gameDataToApply.Resolution] * 0.5625f), gameDataToApply.FullScreen);
        }

        //Apply Shadows
        QualitySettings.shadows = gameDataToApply.ShadowsActive ? ShadowQuality.All : ShadowQuality.Disable;

        //Apply Vsync
        QualitySettings.vSyncCount = gameDataToApply.Vsync;

        //Apply Fps
        Application.targetFrameRate = GameData.AvailableFPS[gameDataToApply.MaxFps];

        //Apply Motion Blur
        _worldPostProcessProfile.GetSetting<MotionBlur>().active = gameDataToApply.MotionBlur;
        // The intro camera profile copies bloom and motion blur from the other two profiles, so
        // these lines must come after the lines that set them.
        _introCamPostProcessProfile.GetSetting<Bloom>().fastMode.value = _generalPostProcessProfile.GetSetting<Bloom>().fastMode.value;
        _introCamPostProcessProfile.GetSetting<MotionBlur>().active = _worldPostProcessProfile.GetSetting<MotionBlur>().active;

        //Apply Sound
        RuntimeManager.GetVCA("vca:/" + "Master").setVolume(gameDataToApply.MasterVolume / 100f);
        // Volumes are stored on a 0–100 scale and divided by 100 for FMOD, so a stored 75 becomes
        // 0.75.
        RuntimeManager.GetVCA("vca:/" + "Music").setVolume(gameDataToApply.MusicVolume / 100f);
        RuntimeManager.GetVCA("vca:/" + "SFX").setVolume(gameDataToApply.SFXVolume / 100f);

        //Apply Language
        GenericSingleton<LanguageManager>.Instance.LanguageKey = gameDataToApply.GetLanguageKey();

        //Keep track of options changed if it's a copy

        if (gameDataToApply != GameDataLoaded)
        {
            // Applying GameDataLoaded itself skips this block; any other instance is stored as its
            // Clone() result and announced to listeners.
            GameDataLoaded = gameDataToApply.Clone();

            OnOptionChanged?.Invoke(GameDataLoaded);
        }
    }

    /// <summary>
    /// Asks every icon updater, in array order, to refresh its actions.
    /// </summary>
    public void UpdateTextIcons()
    {
        for (int i = 0; i < _iconUpdaters.Length; i++)
        {
            _iconUpdaters[i].UpdateActions();
        }
    }
    #endregion
}

#endregion
