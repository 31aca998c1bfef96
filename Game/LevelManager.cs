using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using TMPro;
using FMODUnity;
using FluffyUnderware.Curvy;

[LevelSerialized(typeof(LIMSerializer))]
[RequireComponent(typeof(Animator))]
public class LevelManager : BaseLevelObject, ISoundList, IPreventChildSerialization
{
    public static LevelManager Instance
    {
        get
        {
            if (!Application.isPlaying)
            {
                if (_lastFrameCachedEditorInstance != Time.frameCount)
                {
                    _lastFrameCachedEditorInstance = Time.frameCount;
                    _INTERNAL_CACHED_EDITOR_INSTANCE = FindObjectOfType<LevelManager>();
                }

                return _INTERNAL_CACHED_EDITOR_INSTANCE;
            }

            _instance = _instance ?? FindObjectOfType<LevelManager>();
            return _instance;
        }
        set
        {
            _instance = value;
        }
    }

    /// <summary>
    /// Is the player currently doing the tutorial ?
    /// </summary>
    public bool IsInTutorial
    {
        get
        {
            if (!GenericSingleton<SaveLoadManager>.IsInstantiated)
            {
                return false;
            }

            if (!OptionManager.GameDataIsLoaded)
            {
                return false;
            }

            return OptionManager.GameDataLoaded.TutorialPhaseDone < 3;
        }
    }

    /// <summary>
    /// Is this level ready to receive / do stuff ?
    /// </summary>
    public static bool IsReady;

    /// <summary>
    /// The time update for behaviors in use
    /// </summary>
    [NonSerialized]
    public bool UpdateTime = true;

    /// <summary>
    /// Load the active level with a specific time override.
    /// </summary>
    /// <param name="levelID">Level ID</param>
    /// <param name="timeOverride">Time override to set</param>
    public static void ReplayLevelLoadRequest(string levelID, float timeOverride)
    {
        ReplayTimeOverride = timeOverride;
        Instance.SwitchLevel(GenericSingleton<GameManager>.Instance.LevelPack.GetLevelFromID(levelID, 0));
    }

    #region Callbacks

    public static Action OnCamAnimStart;
    public static Action OnCamAnimEnd;

    public static Action OnCountdownStart;
    public static Action OnCountdownOver;

    public static Action OnLevelEnd;
    public static Action OnLevelStart;
    public static Action OnPreInit;

    public static Action OnLevelRestart;

    #endregion

    #region Debug & Tooling references

    public ALevelBehavior ActiveBehavior { get => _activeBehavior; }

    public Animator LevelAnimator { get => _animator; }

    public bool HasActivatedCheats
    {
        get => _hasActivatedCheats;
        set { _hasActivatedCheats = value; }
    }

    #endregion

    #region References

    [Header("Dynamic Refs")]
    public PlayerController Player;
    private Rigidbody _playerRigidBRef;
    public SO_Level LevelDataSO;
    public EnvPack EnvironmentPack;

    [InspectorButton("ForceEnvUpdate", 200)]
    public bool ForceEnvironnementUpdate;

    [Header("Static Refs")]
    public Camera LevelCamera;
    public CurvySpline LevelSpline;
    public StringParser LevelNameText;
    public Transform SpawnPoint;
    public SoundList LevelSoundList;
    public PostProcessLayer EnvPostProcess;
    public Canvas LevelCanvas;
    public TextMeshProUGUI ReplayName;

    [Space]
    public UnityEngine.Object DefaultLevelBehavior;
    private ALevelBehavior _activeBehavior;
    private Animator _animator;

    [NonSerialized]
    public MusicVariableChanger MusicVariableChanger;

    private List<ILevelDynamic> _dynamicObjects = new List<ILevelDynamic>();
    private int _checkPointIndex = -1;
    private int _previousPackID = -1;

    public bool IsInsideCameraAnimation => _activeBehavior?.IsInsideCameraAnimation ?? false;

    #endregion

    #region Flags 

    private bool _hasActivatedCheats;

    #endregion

    #region Internal execution

    private static int _lastFrameCachedEditorInstance = -1;
    public static float ReplayTimeOverride = 0f;

    #endregion

    #region Meta

    public bool HasCheckPoint => Player.CharacterData._respawnPoint != this.SpawnPoint;
    public int CheckPointIndex => _checkPointIndex;

    #endregion

    #region Level Runtime Data

    private float _timeSinceStart;
    public float TimeSinceStart
    {
        get => _timeSinceStart;
        set => _timeSinceStart = value;
    }

    private float _fixedTimeSinceStart;
    public float FixedTimeSinceStart
    {
        get => _fixedTimeSinceStart;
        set => _fixedTimeSinceStart = value;
    }

    #endregion

    protected override void LevelInit()
    {
        EnvPostProcess.antialiasingMode = PostProcessLayer.Antialiasing.TemporalAntialiasing;

        OnPreInit?.Invoke();

        if (AchievementData.Instance != null)
        {
            AchievementData.Instance._temp_sameLevelClear = 0;
            AchievementData.Instance._temp_retriesSameLevel = 0;
        }

        if (Instance != null && Instance != this)
        {
            Debug.LogWarning("LevelInstance was not null, destroying & replacing old instance");
            Destroy(Instance);
        }

        Instance = this;
        MusicVariableChanger = GetComponentInChildren<MusicVariableChanger>(true);

        _animator = GetComponent<Animator>();

        // Fix for levels without data given since they're placed directly in the hierarchy
        if (GameManager.ActiveLevel != null)
        {
            LevelDataSO = GameManager.ActiveLevel;
        }

        if (LevelSpline == null)
        {
            Debug.LogWarning("LevelSpline was null, trying to get default spline");
            LevelSpline = GetComponentInChildren<CurvySpline>();

            if (LevelSpline == null)
            {
                Debug.LogError("Failed to find any CurvySpline in the LevelInstanceManager.", gameObject);
                Debug.Break();
            }
        }

        //Retrieve all sounds in the scene
        LevelSoundList.Init(GetComponentsInChildren<StudioEventEmitter>(true));
        LevelSoundList["world_music"].Event = LevelDataSO?.WorldMusicEvent;

        if (Player == null)
        {
            Debug.LogWarning("No Player given in LevelInstanceManager, trying to find one.", gameObject);
            Player = FindObjectOfType<PlayerController>();

            if (Player == null)
            {
                Debug.LogError("No Player Found in Scene => " + gameObject.scene.name + " !", gameObject);
                Debug.Break(); return;
            }
            else
            {
                Debug.LogWarning($"Player {Player.name} Found, link it in the inspector to avoid scene iteration.", gameObject);
            }
        }

        Player.GunAnimator.SetFloat("IsOut", 1.0f);

        _playerRigidBRef = Player.GetComponent<Rigidbody>();

        SeekDynamicObjects();

        // Get all required objects and wait
        StartCoroutine(CustomStart());
    }

    IEnumerator CustomStart()
    {
        HidSixAxisSensor.StopAllVibrations();

        if (Player == null)
        {
            Debug.LogError("No Player Found in Scene => Preventing scene start", gameObject);
            yield break;
        }

        PauseManager.CanPause = false;

        #region Wait for managers & configs

        yield return new WaitForManager<GameManager>();
        yield return new WaitForManager<MainManager>();

        // Wait until the level pack is loaded
        yield return new WaitUntil(() => GenericSingleton<GameManager>.Instance.LevelPack.IsLoaded);

        #endregion

        #region Level Data & Runtime

        if (LevelDataSO == null)
        {
            LevelDataSO = ScriptableObject.CreateInstance<SO_Level>();
            Debug.LogError("<color=red>No level data added to levelmanager! Please add one manually to avoid future problem</color>");
        }

        if (LevelDataSO.TargetWorld == null)
        {
            Debug.Log("Auto Get level data so since it is not a instance");
            WorldDetail localWorld = GenericSingleton<GameManager>.Instance.LevelPack.GetWorldWithLevel(LevelDataSO);

            if (localWorld == null)
            {
                Debug.LogWarning("Level has not been added to levelpack !");
            }
            else
            {
                LevelDataSO = localWorld.GetLevelWithID(LevelDataSO.LevelUniqueID);
            }
        }

        if (string.IsNullOrWhiteSpace(LevelDataSO.SceneLevel?.SceneName))
        {
            GameManager.LastLevelPlayed = LevelDataSO;
        }
        else if (!LevelDataSO.SceneLevel.SceneName.Contains("hub"))
        {
            GameManager.LastLevelPlayed = LevelDataSO;
        }

        LevelNameText.SetLocalisationKey(LevelDataSO.LevelNameKey);

        if (!LevelDataSO.DataIsLoaded)
        {
            GenericSingleton<SaveLoadManager>.Instance.LoadLevelData(LevelDataSO);
        }

        // Workshop stuff 
        if (LevelDataSO.IsCustomLevel)
        {
            GenericSingleton<GameManager>.Instance.LevelPack.AddCustomLevel(LevelDataSO);
        }

        Debug.Log("Init level => " + LevelDataSO.ToString());
        #endregion

        #region Wait Save & Loading


        // We wait the scene is loaded OR there is no loading instance
        if (!LoadingInstance.IsLoading)
        {
            yield return new WaitUntil(() => gameObject.scene.isLoaded);
        }
        else
        {
            // We wait the loading screen is hidden
            yield return new WaitUntil(() => LoadingInstance.Instance == null || (LoadingInstance.Instance.ActiveState == LoadingInstanceState.FadeOut) || !LoadingInstance.IsLoading || !GenericSingleton<MainManager>.Instance.IsLoadingLevel);
        }

        PauseManager.CanPause = true;

        #endregion

        #region Player

        if (Player.CharacterData._respawnPoint == null)
        {
            Player.SetStartLocationTo(SpawnPoint);
            Player.ApplyCameraRotation(SpawnPoint.rotation);
            Player.transform.rotation = Quaternion.identity;
        }

        #endregion

        yield return new WaitUntil(() => OptionManager.GameDataIsLoaded);

        // Force the current camera fov
        LevelCamera.fieldOfView = OptionManager.GameDataLoaded.CameraFOV;

        IsReady = true;
        InitBehavior();
        OnLevelStart?.Invoke();
        _activeBehavior.Awake();
    }

    private void InitBehavior()
    {
        // Exit the current behavior
        if (_activeBehavior != null)
        {
            _activeBehavior.Exit(false);
        }

        // Check behavior
        if (GenericSingleton<HubManager>.IsInstantiated)
        {
            GameManager.IsInReplay = false;
            GameManager.ReplayDataActive = null;
        }

        if (GameManager.IsInReplay)
        {
            _activeBehavior = new LevelBehavior_Replay(this);
        }
        else if (MarathonManager.MARATHON_ACTIVE)
        {
            _activeBehavior = new LevelBehavior_Marathon(this);
        }
        else
        {
            _activeBehavior = (ALevelBehavior)Activator.CreateInstance(Type.GetType(DefaultLevelBehavior.name), new object[] { this });
        }

        _activeBehavior.Init();
    }

    /// <summary>
    /// Called by animator when the start intro camera anim is finished
    /// </summary>
    void OnStartCameraAnimationDone()
    {
        _activeBehavior?.OnCameraAnimationFinished();
    }

    /// <summary>
    /// Called by animators
    /// </summary>
    public void ForceCountDown() => _animator.SetTrigger("CountDown");

    /// <summary>
    /// Callback for respawn
    /// </summary>
    public void PlayerHasRespawned()
    {
        _activeBehavior.OnPlayerRespawn();
    }

    /// <summary>
    /// Saving data in case a respawn plane or something didn't
    /// </summary>
    public void SaveFailedData()
    {
        if (LevelDataSO == null) return;

        LevelDataSO.SerializedData.ActiveReplay.EndRecording();
    }

    /// <summary>
    /// Force a kill on the player (Called by pause menu).
    /// </summary>
    public void ForceKillPlayer()
    {
        Player.OnKill.Invoke(gameObject);
    }

    /// <summary>
    /// Called when replay finished and we're looping a vy/lvl replay
    /// </summary>
    public void ReplayKillPlayer()
    {
        Player.OnKill.Invoke(gameObject);
    }

    /// <summary>
    /// Force a restart on the level (Called by pause menu).
    /// </summary>
    public void RestartLevel(bool hardReset, bool autoSkipAnim = false)
    {
        _activeBehavior?.Exit(true);
        InitBehavior();

        if (autoSkipAnim)
        {
            _activeBehavior.AutoSkipIntro();
        }

        // Non pausemanager hard reset
        if (hardReset)
        {
            _activeBehavior.Awake();
            return;
        }

        Player.OnKill.Invoke(gameObject);
    }

    /// <summary>
    /// Force restart the current replay
    /// </summary>
    public void RewatchReplay()
    {
        if (GameManager.ReplayDataActive.GetFirstLevel() == LevelDataSO)
        {
            TimeSinceStart = 0;
            _activeBehavior?.Exit(false);
            InitBehavior();
            _activeBehavior.Awake();
            return;
        }

        GameManager.ReplayDataActive.LaunchReplay();
    }

    /// <summary>
    /// Force restart the replay, marathon version
    /// </summary>
    public void RewatchReplayMarathon()
    {
        _activeBehavior?.Exit(false);
        InitBehavior();
        _activeBehavior.Awake();
    }

    /// <summary>
    /// Wrapper for starting loop from cheat or debug
    /// </summary>
    public void ForceBeginLoop()
    {
        _activeBehavior?.BeginLoop();
    }

    /// <summary>
    /// Wrapper for starting loop from cheat or debug
    /// </summary>
    public void ForceEndLoop()
    {
        _activeBehavior?.EndLoop();
    }

    /// <summary>
    /// Force intro skip
    /// </summary>
    public void SkipBeginLoop()
    {
        _activeBehavior?.BeginLoopFinished();
    }

    /// <summary>
    /// Called by Unity for updates
    /// </summary>
    void LateUpdate()
    {
        _activeBehavior?.__internal__GameLoop();

        float playerSpeed = _playerRigidBRef?.velocity.MagnitudeToKPH() ?? 0.0f;

        if (!(Player.ActiveState is PlayerFrozenState))
        {
            LevelSoundList["world_music"].SetParameter("player_warp_amount", Player.PlayerData._activeWarpAmount, false);
        }

        LevelSoundList["world_music"].SetParameter("player_speed", playerSpeed, false);
        LevelSoundList["world_music"].SetParameter("player_speed_music", playerSpeed, false);

        if (Player.GroundCheck.IsGrounded || IsInsideCameraAnimation)
            LevelSoundList["world_music"].SetParameter("player_isFlying", 0.0f, false);
    }

    /// <summary>
    /// Called by Unity for updates
    /// </summary>
    void FixedUpdate()
    {
        _activeBehavior?.__internal__FixedUpdate();
    }

    /// <summary>
    /// Add a dynamic object to the cache
    /// </summary>
    public bool AddDynamicObject(ILevelDynamic obj)
    {
        if (!_dynamicObjects.Contains(obj))
        {
            _dynamicObjects.Add(obj);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Remove a dynamic object to the cache
    /// </summary>
    public bool RemoveDynamicObject(ILevelDynamic obj)
    {
        if (_dynamicObjects.Contains(obj))
        {
            _dynamicObjects.Remove(obj);
            return true;
        }

        Debug.LogWarningFormat("Object \"{0}\" was not found when calling RemoveDynamicObject() in LevelInstanceManager", obj.ToString());
        return false;
    }

    /// <summary>
    /// For enviromentsetup, used to reset stuff
    /// Reverse loop to properly destroy nested objects if needed
    /// </summary>
    public void ResetDynamicObjects(bool hardReset)
    {
        for (int i = _dynamicObjects.Count - 1; i >= 0; i--)
        {
            // Fix for clone objects so they get removed from the scene correctly
            if (_dynamicObjects[i] == null || _dynamicObjects[i].Equals(null))
            {
                _dynamicObjects.RemoveAt(i);
            }
            else
            {
                _dynamicObjects[i]?.Restart(hardReset);
            }
        }
    }

    /// <summary>
    /// Called when the level ends
    /// </summary>
    public void EndLevel()
    {
        TimeStampLevelData.SetIsWin();
        OnLevelEnd?.Invoke();
    }

    /// <summary>
    /// Start the next level or go back to Hub
    /// </summary>
    public void SwitchLevel()
    {
        // Check first play (or first play on this game version)
        if (!IsInTutorial && !MarathonManager.MARATHON_ACTIVE && GameManager.ReplayDataActive == null
            && GenericSingleton<StoryManager>.Instance.AnyStoryNeedDisplay())
        {
            // If no cutscene is launched when needed, go to hub
            if (!GenericSingleton<StoryManager>.Instance.CheckCustomSceneToLoad())
                GenericSingleton<GameManager>.Instance.LevelPack.HubWorld.Launch();

            // Otherwise
            return;
        }

        // Try get next level in the planned path
        if (LevelDataSO.GetNextLevel() == null)
            // Otherwise return to hub world
            GenericSingleton<GameManager>.Instance.LevelPack.HubWorld.Launch();
        else
            LevelDataSO.GetNextLevel().Launch();
    }

    public void SwitchLevel(SO_Level targetLevel)
    {
        if (targetLevel == null)
        {
            Debug.LogError("Tried to switch to a null level !");
            GenericSingleton<GameManager>.Instance.LevelPack.HubWorld.Launch();
            return;
        }

        targetLevel.Launch();
    }

    /// <summary>
    /// Set a check point in the scene.
    /// </summary>
    public void SetCheckPoint(CheckPoint checkPoint)
    {
        if (_checkPointIndex >= checkPoint.CheckPointIndex) return;

        _checkPointIndex = checkPoint.CheckPointIndex;
        Player.SetStartLocationTo(checkPoint.RespawnPoint);
    }

    /// <summary>
    /// Reset the death check point.
    /// </summary>
    public void ResetCheckPoint(bool replacePlayer = true)
    {
        _checkPointIndex = -1;
        Player.SetStartLocationTo(SpawnPoint);

        if (replacePlayer)
        {
            Player.transform.position = SpawnPoint.position;
            Player.ApplyCameraRotation(SpawnPoint.rotation);
        }
    }

    #region Music

    public SoundList GetSoundList => LevelSoundList;

    /// <summary>
    /// Stop the "world_music" event
    /// </summary>
    public void StopMusic()
    {
        if (LevelSoundList["world_music"].IsPlaying())
        {
            LevelSoundList["world_music"].Stop();
        }
    }

    /// <summary>
    /// Start the "world_music" event
    /// </summary>
    public void StartMusic()
    {
        if (!LevelSoundList["world_music"].IsPlaying())
        {
            LevelSoundList["world_music"].Play();
        }
    }

    #endregion

    #region Callbacks

    public void OnCountDownOver()
    {
        OnCountdownOver.Invoke();
    }

    #endregion

    #region Misc Functions

    /// <summary>
    /// Fetch dynamic objects among level hierarchy with ILevelDynamic interface
    /// </summary>
    public void SeekDynamicObjects()
    {
        Scene currentScene = gameObject.scene;

        var _rootObjects = currentScene.GetRootGameObjects();

        foreach (GameObject root in _rootObjects)
        {
            MonoBehaviour[] allChildren = root.GetComponentsInChildren<MonoBehaviour>(true);

            //By convention, all objects that inherit from ILevelDynamic should add themselves to _dynamicObject
            foreach (MonoBehaviour child in allChildren)
            {
                if (child == null)
                    continue;

                // Prevent the Player from being added
                if (child.gameObject == Player.gameObject)
                    continue;

                if (child is ILevelDynamic)
                    _dynamicObjects.Add((ILevelDynamic)child);
            }
        }
    }

    #endregion

    #region Editor only

    private static LevelManager _INTERNAL_CACHED_EDITOR_INSTANCE;
    private static LevelManager _instance;

    void ForceEnvUpdate() =>
        DelayedOnValidate(true);

    void OnValidate()
    {
    }

    public void DelayedOnValidate() =>
        DelayedOnValidate(false);

    void DelayedOnValidate(bool force)
    {
        if (this == null)
            return;

        if (SpawnPoint == null)
        {
            SpawnPoint = transform;

        }
    }

    public static void UpdateEnvPackState(EnvPack updatedPack)
    {
        if (Instance && Instance.EnvironmentPack == updatedPack)
        {
            foreach (IEnvDynamic env in Instance.gameObject.scene.GetAllInterfaces<IEnvDynamic>())
                env.OnEnvUpdate(updatedPack);

            RenderSettings.fogColor = updatedPack.FogColor;
            RenderSettings.fogMode = updatedPack.FogMode;
            RenderSettings.fogDensity = updatedPack.FogIntensity;
            RenderSettings.ambientMode = updatedPack.AmbientMode;
            RenderSettings.skybox = updatedPack.SkyboxMaterial;
            RenderSettings.ambientSkyColor = updatedPack.AmbientSkyColor;
        }
    }


    #endregion

    #region Destroy

    void OnDestroy()
    {
        if (LevelSoundList["world_music"].IsPlaying())
        {
            LevelSoundList["world_music"].Stop();
        }

        IsReady = false;
        _activeBehavior?.Exit(true);
        _instance = null;
    }

    #endregion
}
