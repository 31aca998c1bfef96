using GameSparks.Api.Messages;
using GameSparks.Api.Requests;
using GameSparks.Core;
using Rewired;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Child abstract of the LevelBehavior, create your custom behavior with that
/// </summary>
public abstract class ALevelBehavior
{
    // EVENTS
    public Action OnBeginLoopFinished;

    public class SpeedDetect
    {
        float timeDiff;
        long previousTime;
        float totalTime;
        float realTime, gameTime;
        bool detected;
        public Action<float, float> OnCheatDetected;

        public void Start()
        {
            previousTime = DateTime.Now.Ticks;
            gameTime = 0.1f;
            realTime = 0;
            detected = false;
        }
        public void Update()
        {
            long currentTime = DateTime.Now.Ticks;
            float milisDiff = (float)(new TimeSpan(currentTime - previousTime)).TotalMilliseconds;
            if (milisDiff > 100)
            {
                totalTime += milisDiff / 1000f;
                realTime += milisDiff / 1000f;
                previousTime = DateTime.Now.Ticks;
                timeDiff = gameTime - realTime;
                realTime += timeDiff * 0.01f;
                if (Mathf.Abs(timeDiff) > 2 && !detected)
                {
                    detected = true;
                    OnCheatDetected?.Invoke(gameTime, realTime);
                }
            }
            gameTime += Time.unscaledDeltaTime;
        }
    }

    // VARIABLES
    protected float _internalTimeOffset = 0;// SUBTRACTED FROM _TimeSinceStart to RECREATE THE RUN
    protected SO_Level _SO_level_cached;
    protected LevelManager _parentManager;

    protected Camera _childCamRef;
    protected FMODUnity.StudioListener _soundListenerCamera;
    protected FMODUnity.StudioListener _soundListenerPlayer;

    protected SpeedDetect _speedDetector;

    protected bool _isStarting;
    protected bool _levelEnded;
    protected bool _isInsideCameraAnimation;
    protected bool _playerHasRespawned = false;
    protected bool _canUpdate;
    protected bool _countDownDone;
    protected bool _autoSkipIntro;

    // LEADERBOARD
    private float _retrievedPB = -1;       //Leaderboard PB
    private string _retrievedUploadURL = ""; //Leaderboard PB
    private GSData _retrievedLeaderboard = null;

    //time when last entered the cheat detected function
    private float _safetyTimeSent = 0f;

    //Backpipe for all time sent that were not acknoledged by the server
    protected Queue<float> _timesQueuedToSend = new Queue<float>();

    // FUNCTIONS
    public ALevelBehavior(LevelManager parentManager)
    {
        _parentManager = parentManager;
    }

    #region SHORTCUT
    #region LEVELMANAGER SHORTCUT
    protected new Transform transform { get { return _parentManager.transform; } }
    protected new GameObject gameObject { get { return _parentManager.gameObject; } }

    protected T GetComponent<T>() { return _parentManager.GetComponent<T>(); }
    protected T GetComponentInChildren<T>() { return _parentManager.GetComponentInChildren<T>(); }
    protected T GetComponentInChildren<T>(bool findInactive) { return _parentManager.GetComponentInChildren<T>(findInactive); }
    protected T GetComponentInParent<T>() { return _parentManager.GetComponentInParent<T>(); }
    protected T[] GetComponents<T>() { return _parentManager.GetComponents<T>(); }
    protected T[] GetComponentsInChildren<T>() { return _parentManager.GetComponentsInChildren<T>(); }
    protected T[] GetComponentsInParent<T>() { return _parentManager.GetComponentsInParent<T>(); }

    protected T FindObjectOfType<T>() where T : MonoBehaviour { return UnityEngine.Object.FindObjectOfType<T>(); }
    protected T[] FindObjectsOfType<T>() where T : MonoBehaviour { return UnityEngine.Object.FindObjectsOfType<T>(); }

    protected Coroutine StartCoroutine(IEnumerator routine) { return _parentManager.StartCoroutine(routine); }
    protected Coroutine StartCoroutine(string routine) { return _parentManager.StartCoroutine(routine); }

    protected void StopCoroutine(string routine) { _parentManager.StopCoroutine(routine); }
    protected void StopCoroutine(IEnumerator routine) { _parentManager.StopCoroutine(routine); }
    protected void StopCoroutine(Coroutine routine) { _parentManager.StopCoroutine(routine); }
    protected void StopAllCoroutine() { _parentManager.StopAllCoroutines(); }

    protected bool _hasActivatedCheats
    {
        get { return _parentManager.HasActivatedCheats; }
        set { _parentManager.HasActivatedCheats = value; }
    }

    protected virtual float TimeSinceStart { get { return _parentManager.TimeSinceStart; } set { _parentManager.TimeSinceStart = value; } }
    protected float FixedTimeSinceStart { get { return _parentManager.FixedTimeSinceStart; } set { _parentManager.FixedTimeSinceStart = value; } }
    public virtual float TimeWithOffset { get { return _parentManager.TimeSinceStart + _internalTimeOffset; } }

    protected virtual SO_Level LevelDataSO
    {
        get
        {
            _SO_level_cached = _SO_level_cached ?? _parentManager.LevelDataSO;
            return _SO_level_cached;
        }
    }

    protected PlayerController Player { get { return _parentManager.Player; } }
    protected MusicVariableChanger ParentMusicVariableChanger { get { return _parentManager.MusicVariableChanger; } }
    protected SoundList LevelSoundList { get { return _parentManager.LevelSoundList; } }

    protected Animator LevelAnimator { get { return _parentManager.LevelAnimator; } }

    public bool IsInsideCameraAnimation { get { return _isInsideCameraAnimation; } }
    #endregion

    protected virtual float RetrievedPB { get { return _retrievedPB; } set { _retrievedPB = value; } }
    protected virtual string RetrievedUploadURL { get { return _retrievedUploadURL; } set { _retrievedUploadURL = value; } }
    protected virtual GSData RetrievedLeaderboard { get { return _retrievedLeaderboard; } set { _retrievedLeaderboard = value; } }

    #endregion
    //AUTOSKIP INTRO
    public void AutoSkipIntro() { _autoSkipIntro = true; }

    #region LEVEL BEHAVIOR CYCLES
    /// <summary>
    /// First Called by LevelManager, work as a Monobehavior's Start
    /// The speed detector is not used on HUB NOR TUTORIAL
    /// </summary>
    public virtual void Init()
    {
        if (!(this is LevelBehavior_HUB || this is LevelBehavior_Tutorial))
        {
            _speedDetector = new SpeedDetect();
            _speedDetector.OnCheatDetected += OnCheatDetected;
        }

        GameManager.IsInReplay = false;
        _childCamRef = _parentManager.LevelCamera;

        _soundListenerCamera = _childCamRef.GetComponent<FMODUnity.StudioListener>();
        _soundListenerPlayer = Player.PlayerCam.GetComponent<FMODUnity.StudioListener>();

        _soundListenerCamera.enabled = _soundListenerPlayer.enabled = false;

        LevelManager.OnLevelEnd -= EndLoop;
        LevelManager.OnLevelEnd += EndLoop;

        LevelManager.OnCountdownOver -= OnCountDownOver;
        LevelManager.OnCountdownOver += OnCountDownOver;

        Player.OnKill -= OnPlayerKilled;
        Player.OnKill += OnPlayerKilled;
    }
    /// <summary>
    /// Triggersed on speed cheat detection
    /// If detected, it reports the suspicious time by mail
    /// </summary>
    async void OnCheatDetected(float gameTime, float realTime)
    {
        // Anti multiple calls of this function if the game lag spikes
        if (Time.time - _safetyTimeSent < 10f)
        {
            return;
        }
        _safetyTimeSent = Time.time;

        string declaredIP = "none found";
        try { declaredIP = await new WebClient().DownloadStringTaskAsync("http://icanhazip.com"); } catch (Exception) { }

        string additionalInfo = $"Suspicious time detected => T:{gameTime} DT:{realTime} / Diff:{gameTime - realTime} \n" +
            $"Ingame Name {OptionManager.GameDataLoaded.DisplayedName} / GS id {OptionManager.GameDataLoaded.UniquePlayerID} / Discord Name {(DiscordManager.IsReady ? "<@" + DiscordManager.CurrentUser.Id + "> " + DiscordManager.CurrentUser.Username : "Discord not connected")} / IP {declaredIP} \n" +
            $" Level: level:{LevelDataSO.GetTranslatedString() + " [" + LevelDataSO.ToString() + "]"} / {LevelDataSO.LevelUniqueID} \n" +
            $"Versions => Gv:1.1.0 - LBv:1.0 - MLBv: 1.0 - FMLBv: 1.0";
        BrainCloudManager.SendMail(new BrainCloudManager.MailStruct("Cheat Detector@studio.example", additionalInfo, "Possible Cheat"));
    }
    /// <summary>
    /// Turn on the level camera, play the intro
    /// </summary>
    public void Awake()
    {
        _parentManager.LevelCanvas.gameObject.SetActive(false);

        PauseManager pauseManger = GenericSingleton<PauseManager>.Instance;
        pauseManger.SetRestartParameters();

        _isStarting = true;
        _canUpdate = false;
        StartCoroutine(EntryCoroutine());
    }
    /// <summary>
    /// Called by Awake(), Entry point, Can be overriden to change base classe behavior
    /// </summary>
    protected virtual IEnumerator EntryCoroutine()
    {
        // SET PAUSE STATE FROM THE PAUSEMANAGER
        PauseManager pauseManger = GenericSingleton<PauseManager>.Instance;

        // MUSIC PARAMETER

        ParentMusicVariableChanger.SetLockStepValue(true);

        // SOUND
        pauseManger.FadeSoundIn();

        // CAMERA
        Player.SetAllCameraEnabled(false); // disable player input

        _soundListenerCamera.enabled = true;
        _soundListenerPlayer.enabled = false;

        // INDICATE BEGINNING
        _isStarting = true;

        // RESET MAP
        ReInput.players.GetPlayer("Player").controllers.maps.SwitchToRewiredMap("Default");

        // SET PLAYER
        Player.AllowInput = false;

        Player.GunAnimator.SetFloat("IsOut", 1);
        Player.ActiveSpeed = Vector3.zero;
        Player.RigidbodyRef.detectCollisions = false;

        Player.ChangeState<PlayerFrozenState>(); // freeze player by becoming Frozen

        // LEVEL CAMERA ENABLE
        _childCamRef.gameObject.SetActive(true);
        GameManager.GameCam = _childCamRef;

        // PREPARE ANIMATION
        LevelAnimator.ResetTrigger("SkipCamAnim");
        LevelAnimator.ResetTrigger("SkipComplete");
        LevelAnimator.SetTrigger("StartCamAnim");
        LevelAnimator.SetBool("GlowActive", true);

        OnCameraAnimationStarted();

        LevelManager.OnCamAnimStart?.Invoke();
        _isInsideCameraAnimation = true;
        _parentManager.ResetCheckPoint(true);

        LevelSoundList["world_intro"]?.Play();

        LevelSoundList["world_music"]?.SetParameter("player_warp_amount", 1f);
        if (LevelSoundList["world_music"]?.IsPlaying() == false)
        {
            LevelSoundList["world_music"]?.Play();
        }

        Time.timeScale = 1;
        ParentMusicVariableChanger.TargetEmitter.SetParameter("camera_progress", 0);

        LevelAnimator.speed = 1;

        if (OptionManager.GameDataIsLoaded && OptionManager.GameDataLoaded.AutoSkipIntro)
        {
            _autoSkipIntro = true;
        }

        // WAIT TO SKIP ANIMATION
        while (_isInsideCameraAnimation && _autoSkipIntro == false)
        {
            LevelAnimator.speed = Time.timeScale;
            ParentMusicVariableChanger.TargetEmitter.SetParameter("camera_progress", LevelAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime);

            LevelAnimator.SetBool("SkipOpen", GameManager.ActiveRewiredPlayer.GetButton("Jump"));

            OnCameraAnimationUpdate();
            yield return null;
        }

        // FINISH
        if (_autoSkipIntro)
        {
            OnCameraAnimationFinished();
        }

        LevelManager.OnCamAnimEnd?.Invoke();

        _autoSkipIntro = false;
        // PLAYER
        Player.SetAllCameraEnabled(true); // enable label de controle and hud

        Player.RigidbodyRef.detectCollisions = true;

        GameManager.GameCam = Player.PlayerCam;

        _soundListenerCamera.enabled = false;
        _soundListenerPlayer.enabled = true;

        ParentMusicVariableChanger.TargetEmitter.SetParameter("camera_progress", 1);
        yield return null;
        ParentMusicVariableChanger.TargetEmitter.SetParameter("camera_progress", -1);
        yield return null;
        ParentMusicVariableChanger.TargetEmitter.SetParameter("camera_progress", 1);

        ParentMusicVariableChanger.SetLockStepValue(false);
        BeginLoop();
    }

    /// <summary>
    /// Calls the main coroutine, allow some actions to be done before the coroutine act
    /// </summary>
    public void BeginLoop()
    {
        _parentManager.Player.PlayDefaultGSEvents();

        LevelManager.OnCountdownStart?.Invoke();

        StartCoroutine(BeginLoopCoroutine());
    }
    /// <summary>
    /// Called when every requirement are done to start the level
    /// </summary>
    protected virtual IEnumerator BeginLoopCoroutine()
    {
        //Disable collider
        Player.RigidbodyRef.detectCollisions = false;

        // LEVEL STARTS
        ParentMusicVariableChanger.SetLockStepValue(true);

        _parentManager.GetSoundList["world_music"].SetParameter("WIN", 0f);

        _playerHasRespawned = false;

        // DISABLE GLOW
        LevelAnimator.SetBool("GlowActive", false);

        // REMOVE CAMERA
        _childCamRef.gameObject.SetActive(false);

        // PAUSE MANAGER
        GenericSingleton<PauseManager>.Instance.ResetLeaderboards();

        _levelEnded = false;

        // UNFREEZE PLAYER
        Player.UnlockStateChange();
        Player.ChangeState<PlayerAirborneState>();

        Player.Restart(false); // reset the player
        Player.LockStateChange(-1); // we lock the state

        _parentManager.ResetDynamicObjects(false);

        // WAIT SPAWN POINT RESPAWN
        yield return new WaitUntil(() => _playerHasRespawned == true);

        // ENABLE INPUT
        PauseManager.CanPause = true;

        if (LevelDataSO != null && LevelSoundList["world_music"].IsPlaying() == false)
        {
            LevelSoundList["world_music"]?.Play();
            LevelSoundList["world_music"]?.SetParameter("player_warp_amount", 1f);
        }
        Player.EnterAnimation();

        // DISABLE GLOW
        LevelAnimator.SetBool("GlowActive", false);

        // START COUNTDOWN COROUTINE
        LevelAnimator.SetTrigger("CountDown");
        _countDownDone = false;

        if (Player.CharacterData._respawnPoint == _parentManager.SpawnPoint && !GameManager.IsInReplay)
            TimeSinceStart = 0;

        yield return new WaitUntil(() => _countDownDone == true);

        // WAIT PAUSE MENU TO CLOSE
        yield return new WaitUntil(() => PauseManager.IsPaused == false);

        // GAMEPLAY CAN START
        Player.RigidbodyRef.detectCollisions = true;

        BeginLoopFinished();
    }
    /// <summary>
    /// End of the intro, allow action to happen after
    /// </summary>
    public virtual void BeginLoopFinished()
    {
        // SET LVL && TIMER START
        if (!_parentManager.HasCheckPoint && !GameManager.IsInReplay)
        {
            TimeSinceStart = 0;
        }
        PauseManager.CanPause = true;

        _isStarting = false;
        _canUpdate = true;
        _speedDetector?.Start();
        ParentMusicVariableChanger.SetLockStepValue(false);

        // RESET MAP
        ReInput.players.GetPlayer("Player").controllers.maps.SwitchToRewiredMap("Default");

        // UNLOCK PLAYER
        Player.UnlockStateChange();
        Player.ChangeState<PlayerAirborneState>();
        Player.AllowInput = true;
    }

    //Internal Call to call the gameloop properly
    public void __internal__GameLoop()
    {
        if (_canUpdate && !_isStarting)
        {
            if (ConsoleV.ActiveCheats.AnyCheatActive)
            {
                _hasActivatedCheats = true;
            }


            if (PauseManager.IsPaused == false)
            {
                TimeSinceStart += Time.unscaledDeltaTime;
            }

            GameLoop();
        }
        else
        {
            GameManager.LastInputTimeStamp = Time.realtimeSinceStartup;
        }
    }
    //Internal Call to call the FixedUpdateLoop
    public void __internal__FixedUpdate()
    {
        FixedUpdateLoop();
    }
    //FixedUpdate hook for derivated class
    protected virtual void FixedUpdateLoop() { }
    /// <summary>
    /// _GameLoop hook for derivated class 
    /// </summary>
    protected virtual void GameLoop()
    {
        _speedDetector?.Update();
    }

    /// <summary>
    /// Internal restart function, can be derivated
    /// </summary>
    public virtual void Restart()
    {
        _canUpdate = false;

        Player.ChangeState<PlayerFrozenState>();

        if (!(this is LevelBehavior_HUB))
        {
            Player.LockStateChange(-1); // we lock the state
        }

        BeginLoop();
    }
    /// <summary>
    /// Callback of COuntDownOver event
    /// </summary>
    protected void OnCountDownOver()
    {
        _countDownDone = true;
    }

    /// <summary>
    /// Called when the level finishes
    /// </summary>
    public virtual void EndLoop()
    {
        if (_levelEnded)
        {
            return;
        }

        _levelEnded = true;

        // SAVE LEVEL STATS
        LevelData levelData = LevelDataSO.SerializedData;
        Debug.Log($"Secret Stats => Tries: {levelData.TryCounter} - TopSpeed: {levelData.MaxSpeedCounter} - AllTimeTopSpeed: {levelData.OverallMaxSpeedCounter} - Hooks: {levelData.HookCounter} - TotalHooks: {levelData.TotalHookCounter} - Shots: {levelData.ShootCounter} - TotalShots: {levelData.TotalShootCounter} - Clears: {levelData.WinCounter}");

        // PAUSE MANAGER
        GenericSingleton<PauseManager>.Instance.SetNormalVictory();

        // MUSIC
        _parentManager.GetSoundList["world_music"].SetParameter("WIN", 1f);

        // LEADERBOARDS
        ProcessBestTime();

        if (!MarathonManager.MARATHON_ACTIVE)
        {
            LevelDataSO.SerializedData.StarsHighest = Mathf.Max(LevelDataSO.SerializedData.StarsHighest, LevelDataSO.GetStarsUnlocked());
        }

        if (GenericSingleton<PauseManager>.Instance.VictoryIsOpen == false)
        {
            GenericSingleton<PauseManager>.Instance.OpenVictory(TimeSinceStart); // open the victory menu
        }

        if (AchievementData.Instance._temp_retriesSameLevel >= 10 && _parentManager.IsInTutorial == false)
            AchievementData.Instance.UpdateValue("tries_same_level_10", 1);


        if (++AchievementData.Instance._temp_sameLevelClear >= 10 && _parentManager.IsInTutorial == false)
            AchievementData.Instance.UpdateValue("retries_clear_10", 1);

        if (AchievementData.Instance._temp_hasUsedTimeWarp == false && _parentManager.IsInTutorial == false)
            AchievementData.Instance.UpdateValue("no_timewarp_clear", 1);


        AchievementData.Instance.Save();

        StoryManager.CheckStory();
    }

    /// <summary>
    /// Get leaderboard data for the level
    /// </summary>
    protected virtual void GetLeaderboardTime()
    {
        // PB is already known
        if (RetrievedPB > 0) { return; }

        // Server is not accepting time anymore, use the lowest time int he queue
        if (_timesQueuedToSend.Count > 0)
        {
            RetrievedPB = _timesQueuedToSend.Peek();
        }
        // Sever is not updated, use SO time
        else
        {
            if (LevelDataSO == null) { return; }
            if (LevelDataSO.RecordPlayer == false) { return; }
            StartCoroutine(SeekLeaderboardCoroutine());
        }
    }


    /// <summary>
    /// Coroutine that contact leaderboards and update the GUI, if not connected, use local data
    /// </summary>
    protected IEnumerator SeekLeaderboardCoroutine()
    {
        // FILL RETRIEVED WITH BACU UP DATE TIME
        RetrievedPB = LevelDataSO.SerializedData.BestTime;
        RetrievedUploadURL = LevelDataSO.SerializedData.UploadURL;

        // WAIT IF SERVER NOT READY
        float timeStampStart = Time.time;
        yield return new WaitUntil(() =>
        {
            return BrainCloudManager.IsInstantiated ? (BrainCloudManager.IsReady || (Time.time - timeStampStart) > 2f) : false;
        });

        if (!BrainCloudManager.IsReady) { Debug.LogWarning("Could not retrieve playerID for leaderboard, (but we'll try anyway!)"); }

        string lb_code = BrainCloudManager.GetLBGlobalCode(LevelDataSO.LevelUniqueID);

        Debug.Log("Retriving PB from server / local is => " + RetrievedPB);

        Action<float, string> callback = (time, replayURl) =>
        {
            RetrievedPB = time;
            RetrievedUploadURL = replayURl;

            bool hasChanged = LevelDataSO.SerializedData.BestTime != RetrievedPB;

            LevelDataSO.SerializedData.BestTime = RetrievedPB;

            if (hasChanged)
                LevelDataSO.SerializedData.Save();

            Debug.Log($"Retrieved country leaderboard with time_taken => {RetrievedPB}");
        };

        BrainCloudManager.GetPlayerTimeAndURL(lb_code, callback);
    }

    /// <summary>
    /// Handle the time of the player at the end of the level
    /// </summary>
    protected virtual void ProcessBestTime()
    {
        bool isDirty = false;
        isDirty = true;

        // CHECK IF SO_ DATA EXISTS
        if (LevelDataSO == null)
        {
            Debug.LogError("No SO_Level found for Level => " + gameObject.scene.name);
            return;
        }

        // UNLOCK LEVEL
        isDirty = UnlockLevels();

        if (LevelDataSO.RecordPlayer && _hasActivatedCheats == false)
        {
            bool hasBeaten = false;
            bool firstBeat = false;

            GenericSingleton<PauseManager>.Instance.PreviousBestTime = RetrievedPB;

            if (RetrievedPB <= 0)
            {
                // REMEMBER BEST TIME
                RetrievedPB = TimeSinceStart;
                firstBeat = true;

                GenericSingleton<PauseManager>.Instance.AddFirstTimeBeat();

                isDirty = true;
            }
            else if (TimeSinceStart < RetrievedPB)
            {
                // UPDATE BEST TIME
                RetrievedPB = TimeSinceStart;
                hasBeaten = true;

                if (_parentManager.IsInTutorial == false)
                    AchievementData.Instance.UpdateValue("pb_beat", 1, false);

                GenericSingleton<PauseManager>.Instance.AddPBNotif();
                isDirty = true;
            }

            LevelDataSO.SerializedData.RecordPlayer(Player, TimeSinceStart, true);
            LevelDataSO.SerializedData.EndRecording();
            Debug.Log("End for level " + LevelDataSO);

            if (MainManager.CONVENTION_MODE == false && MarathonManager.MARATHON_ACTIVE == false)
            {
                AchievementData.Instance.UpdateValue("stars_every_level", GenericSingleton<GameManager>.Instance.LevelPack.GetLocalWorlLowestStarCount());
            }

            Tutorial_sect_02_behavior.LastTime = TimeSinceStart;

            if ((hasBeaten || firstBeat) && BrainCloudManager.IsReady)
            {
                _timesQueuedToSend.Enqueue(TimeSinceStart);
                UploadReplay();
            }
            else
            {
                GenericSingleton<PauseManager>.Instance.LBContainer.ForceUpdateLeaderboardRanks(true);

            }
        }
        else
        {
            LevelDataSO.SerializedData.RecordPlayer(Player, TimeSinceStart, true);
            LevelDataSO.SerializedData.EndRecording();
        }

        if (isDirty)
        {
            LevelDataSO.SerializedData.Save();
        }

        // SYNC LEVEL DATA FOR TUTORIAL SAVE FILE
        if (OptionManager.GameDataLoaded.TutorialPhaseDone < 3)
        {
            SO_Level target = GenericSingleton<GameManager>.Instance.LevelPack?.GetWorld(0)?.GetLevelWithID(LevelDataSO.LevelUniqueID);
            if (target != null)
            {
                Debug.Log("Applied to level => " + target.GetTranslatedString());
                target.SerializedData = LevelDataSO.SerializedData;
            }
        }
    }
    /// <summary>
    /// Format a float that represent a level time to a time in milliseconds that the server accept
    /// </summary>
    protected long FormatTimeForServer(float timeSinceStart)
    {
        return (long)(Math.Round(timeSinceStart, 3) * 1000);
    }

    /// <summary>
    /// Unlock levels for next levels, find every level in the next world to unlock every other level
    /// </summary>
    protected virtual bool UnlockLevels()
    {
        // IF COMPLETED, SET TO TRUE (IF UNLOCKED IS TRUE, NO NEED TO SET TRUE)
        // UNLOCK IF NEXT EXIST
        // RETURN WHETHER A CHANGE WAS MADE, IF ITS NOT ACTIVE, THEN WE CAN SAVE

        bool isChanged = !LevelDataSO.SerializedData.IsComplete || !LevelDataSO.SerializedData.IsUnlocked;
        LevelDataSO.SerializedData.IsComplete = true;
        LevelDataSO.SerializedData.IsUnlocked = true;

        if (LevelDataSO.GetNextLevel(false) != null)
        {
            Debug.Log($"Unlocked level => " + LevelDataSO.GetNextLevel(false).LevelNameKey);

            bool hasChanged = !LevelDataSO.GetNextLevel(false).SerializedData.IsUnlocked;
            LevelDataSO.GetNextLevel(false).SerializedData.IsUnlocked = true;

            if (hasChanged)
                SaveLoadManager.SaveLevelData(LevelDataSO.GetNextLevel(false).SerializedData);
        }
        else
        {
            Debug.Log($"No NextLevel Found for => {gameObject.scene.name}. Can't unlock level");
        }

        return isChanged;
    }

    /// <summary>
    /// Make request to send bestime to the servers
    /// </summary>
    /// <param name="targetLevel"></param>
    /// <param name="timeToSend"></param>
    /// <param name="message"></param>
    protected virtual void SendPBTime(SO_Level targetLevel, float timeToSend, UploadCompleteMessage message = null)
    {
        BrainCloudManager.SendTime(targetLevel, -1);
    }

    /// <summary>
    /// Clone data to send to the server, more complex replay 2.0 might not need that
    /// </summary>
    protected virtual ReplayData CloneReplayData()
    {
        return LevelDataSO.SerializedData.GetLastReplay().CloneReplayData();
    }

    /// <summary>
    /// Return the name for the replay data on servers
    /// </summary>
    protected virtual string GetReplayDataName(string levelName)
    {
        return "ReplayData " + levelName + ".shr";
    }

    /// <summary>
    /// Upload the replay on server
    /// </summary>
    protected virtual void UploadReplay()
    {
        BrainCloudManager.SendHighScore(CloneReplayData(), GetReplayDataName(LevelDataSO.LevelUniqueID), OnUploadComplete);
    }
    protected virtual void OnUploadComplete(string newUploadURL)
    {
        LevelDataSO.SerializedData.UploadURL = newUploadURL;
        LevelDataSO.SerializedData.Save();

        _timesQueuedToSend.Dequeue();
    }

    /// <summary>
    /// Called at the end when the scene transition back to menu
    /// Exit hook for derivated class
    /// </summary>
    public virtual void Exit(bool isHardReset)
    {
        _canUpdate = false;
        StopAllCoroutine();

        Player.OnKill -= OnPlayerKilled;
        LevelManager.OnLevelEnd -= EndLoop;
        LevelManager.OnCountdownOver -= OnCountDownOver;

        if (isHardReset) OnLevelExit();
    }

    /// <summary>
    /// Main function for external call, the base classe might not be the best place to handle the kill, it doesn't disable the behavior
    /// Trigger when the player got killed by a kill trigger
    /// </summary>
    public void OnPlayerKilled(GameObject killer)
    {
        // GOD MODE FOR DEBUG
        if (ConsoleV.ActiveCheats.God) { return; }

        // IGNORE IF RESTARTING THE LEVEL
        if (_isStarting) { return; }

        _canUpdate = false;
        PauseManager.CanPause = false;

        OnPlayerKilledCallBack(killer);
        OnDeathRestart();
    }
    /// <summary>
    /// Hook for derivated class, anything to call when the player is killed
    /// </summary>
    protected virtual void OnPlayerKilledCallBack(GameObject killer) { }
    /// <summary>
    /// Triggered event after the restart, an action parameter might do the job instead
    /// An action parameter might be the best way to allow any derivated class to trigger a restart
    /// </summary>
    protected virtual void OnDeathRestart()
    {
        Restart();
        LevelManager.OnLevelRestart?.Invoke();
    }
    /// <summary>
    /// Maybe this event could be combined with the first inner countdown
    /// </summary>
    public virtual void OnPlayerRespawn()
    {
        _playerHasRespawned = true;
    }
    /// <summary>
    /// Hook for when the replay is over, allow camera to return to players for exemple
    /// </summary>
    public virtual void OnReplayFinished() { }

    // CAMERA ANIMATION

    /// <summary>
    /// Called when the animation of the intro has started, is not at the very beginning
    /// </summary>
    protected virtual void OnCameraAnimationStarted() { }
    /// <summary>
    /// Hook for during the animation of the intro
    /// </summary>
    protected virtual void OnCameraAnimationUpdate() { }

    // SWITCH
    /// <summary>
    /// Called at the end of the cototuine, when _isInsideCameraAnimation is false, can be custom to a class
    /// </summary>
    public virtual void OnCameraAnimationFinished()
    {
        LevelAnimator.SetTrigger("SkipCamAnim");
        LevelAnimator.SetTrigger("SkipComplete");
        LevelAnimator.SetBool("SkipOpen", false);

        _isInsideCameraAnimation = false;
        _childCamRef.gameObject.SetActive(false);
    }

    /// <summary>
    /// Hook called when the level exits with a hard reset
    /// </summary>
    protected virtual void OnLevelExit() { }

    /// <summary>
    /// Return the type of a landing panel on exit, use this for specific panel on hub scene
    /// </summary>
    public virtual Type GetHubLandingPanel() { return typeof(StageSelectPanel); }
    #endregion
}
