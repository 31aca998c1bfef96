/*
 * Drives the in-level pause menu and the end-of-level victory screen, switching Time.timeScale,
 * Rewired input maps, cursor visibility and FMOD snapshot parameters together. Pause freezes time
 * at once, but UnPause only starts a countdown through LevelManager, and the static IsPaused flag
 * stays true until OnCountDownOver runs. OpenVictory starts a slow-down coroutine and a long
 * animation coroutine that works out stars and personal best, then opens the menus and
 * leaderboards; CloseVictory stops both and restores play. The restart and scene-change methods
 * clear active replay data first, and IsChangingScene turns away repeated scene-change requests.
 * The static IsPaused and CanPause flags are shared with other code and reset by Clear.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using System;
using Rewired;
using Rewired.ControllerExtensions;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using FMODUnity;

/// <summary>
/// Script for handling gameplay functionality and UI.
/// </summary>
public class PauseManager : GenericSingleton<PauseManager> {

    /// <summary> State of game pause. </summary>
    public static bool IsPaused = false;
    /// <summary>
    /// Gates pausing from the Pause button, from a controller disconnect and from loss of focus;
    /// OpenVictory sets it false, while CloseVictory and Clear set it back to true.
    /// </summary>
    public static bool CanPause = true;

    #region GameObject References

    [Header("Pause")]
    [SerializeField] private Selectable PauseFirstSelected;
    /// <summary>
    /// Hidden and disabled by SetCanRestart when restarting is not allowed.
    /// </summary>
    [SerializeField] private Selectable PauseRestartButton;
    [SerializeField] private Selectable[] PauseMenuButtons;
    [SerializeField] SelectablePanel PauseMenuButtonPanel;
    [SerializeField] private Animator PauseAnimator;
    [SerializeField] private OptionPanel_Dynamic _optionPanel;
    /// <summary>
    /// Realtime stamp set in Awake and UnPause. Update ignores the Pause button until
    /// _pauseLockOutDelay has passed since then, so unpausing at 10.0 s blocks a new pause until
    /// after 10.5 s. Realtime is used because timeScale may be 0.
    /// </summary>
    private float _pauseLockOutTimeStamp;
    [SerializeField] private StudioEventEmitter _pauseSnapshot;
    private Coroutine _pauseParameterCoroutine;
    private Coroutine _musicParameterCoroutine;
    /// <summary>
    /// When false, RestartLevel, RewatchReplay and the non-marathon path of QuickRestart do
    /// nothing; changed only through SetCanRestart.
    /// </summary>
    private bool _canRestart = true;
    private float _pauseLockOutDelay = 0.5f;
    public StringParser LevelTitlePause;

    [Header("Victory")]
    public GameObject[] MarathonReplayDisallow;
    public StringParser LevelTitleVictory;
    [SerializeField] private Animator VictoryAnimator;
    [SerializeField] private ParticleSystem LightBlast;
    [SerializeField] private StudioEventEmitter _victorySnapshot;
    private Coroutine _victoryParameterCoroutine;
    private Coroutine _victoryAnimCoroutine;
    private Coroutine _slowDownCoroutine;
    /// <summary>
    /// Reads the animator's "Open" bool directly, so it is true from the moment OpenVictory sets it
    /// until CloseVictory clears it.
    /// </summary>
    public bool VictoryIsOpen => VictoryAnimator.GetBool("Open");

    // Pause **********************************************************************************
    [HideInInspector] public Selectable FirstSelected;

    // Victory
    public Animator TimeContainerAnimator;
    public LeaderboardContainer LBContainer;
    public GameObject PBContainer;
    public TextMeshProUGUI PBTime;
    public GameObject TargetTimeContainer;
    public TextMeshProUGUI TargetTimeText;
    [SerializeField] private TextMeshProUGUI TimerVictoryText;

    [Space]
    public GameObject NormalMenuVictory;
    public Animator NormalMenuVictoryAnimator;
    public SelectablePanel NormalVictorySelectablePanel;

    [Space]
    public GameObject ReplayMenuVictory;
    public Animator ReplayMenuVictoryAnimator;
    public SelectablePanel ReplayVictorySelectablePanel;
    public Selectable ReplayButtonNext;

    #endregion

    #region Values

    private bool _isUnPausing;
    private bool _changingScene;
    private PlayerController __internal___activePlayer;
    /// <summary>
    /// Lazily cached; FindObjectOfType runs only while the cache compares equal to null, which in
    /// Unity also covers a destroyed player, so a new one is searched for.
    /// </summary>
    private PlayerController _activePlayer
    {
        get
        {
            if (__internal___activePlayer != null)
                return __internal___activePlayer;

            return __internal___activePlayer = FindObjectOfType<PlayerController>();
        }
    }
    private Rewired.Player _rewiredPlayer;
    /// <summary>
    /// The large default makes any realistic finishing time count as a new best in
    /// ProcessStarsNormal; it is assigned from outside this class.
    /// </summary>
    [HideInInspector] public float PreviousBestTime = 100000000f;

    #endregion

    // ************************************************************************************************
    #region Mono Functions

    protected override void Awake () {
        base.Awake();
        // In a marathon, or in a replay carrying a marathon seed, every object listed in
        // MarathonReplayDisallow is deactivated.
        if (MarathonManager.MARATHON_ACTIVE || (GameManager.IsInReplay && !string.IsNullOrWhiteSpace(GameManager.ReplayDataActive.MarathonSeed))) {
            Debug.LogWarning("Forcing rewatch replay to disabled for now");
            for (int i = 0; i < MarathonReplayDisallow.Length; i++) {
                MarathonReplayDisallow[i].SetActive(false);
            }
        }

        if (MainManager.IsInstantiated)
            MainManager.Instance.AddSceneToActiveGroup(this.gameObject.scene);

        // ----------
        // Pause
        ProcessPauseNavigation();
        // ----------
        // Victory

        FirstSelected = PauseFirstSelected;

        // IsPaused is static, so a value left over from an earlier scene is reset here before
        // Update reads it.
        IsPaused = false;

        _rewiredPlayer = Rewired.ReInput.players.GetPlayer("Player");

        // Removing the handler before adding it keeps the static event from holding two
        // subscriptions; OnDestroy removes it again.
        Rewired.ReInput.ControllerDisconnectedEvent -= OnControllerDisconnected;
        Rewired.ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;

        // Starting the lockout here ignores a Pause press made within half a second of the scene
        // starting.
        _pauseLockOutTimeStamp = Time.realtimeSinceStartup;
    }

    private void Update () {
        // Pause By Input
        if (CanPause) {
            if (_rewiredPlayer.GetButtonDown("Pause") && Time.realtimeSinceStartup > _pauseLockOutTimeStamp + _pauseLockOutDelay && !IsPaused) {
                Pause();
            }
        }
        // UnPause By Input
        if (_rewiredPlayer.GetButtonDown("UnPause") && !VictoryAnimator.GetBool("Open") && !_optionPanel.IsOpen && IsPaused) {
            UnPause();
        }

        // While the victory screen is open, a double press of Reset within 0.4 s, either through
        // Rewired or the raw R key check, closes it and quick-restarts if the player allows
        // restarts.
        if (VictoryIsOpen) {
            if (GameManager.ActiveRewiredPlayer.GetButtonDoublePressDown("Reset", 0.4f) || DoubleResetPatch()) {
                if (_activePlayer.AllowRestart) {
                    if (_victoryParameterCoroutine != null)
                        StopCoroutine(_victoryParameterCoroutine);
                    CloseVictory();
                    QuickRestart();
                }
            }
        }
    }

    private float _resetInputTS;
    /// <summary>
    /// The first R press stores a timestamp; a second press within 0.4 s returns true and zeroes
    /// the stamp, so presses at 5.00 and 5.30 s restart, and a third press at 5.50 s starts a new
    /// pair.
    /// </summary>
    private bool DoubleResetPatch() {
        if (Input.GetKeyDown(KeyCode.R)) {
            if (Time.realtimeSinceStartup - _resetInputTS <= 0.4f) {
                _resetInputTS = 0;
                { return true; }
            } else
                _resetInputTS = Time.realtimeSinceStartup;
        }
        return false;
    }

    #endregion

    // ************************************************************************************************
    // PAUSE ******************************************************************************************
    #region Pause/Unpause

    public void Pause () {
        // Ignored while already paused or while an unpause countdown is still running.
        if (IsPaused || _isUnPausing)
            return;

        // The lookup searches the scene; without a player there is no HUD camera to disable, so
        // pausing is refused.
        if (_activePlayer == null) {
            Debug.Log("No Active Player Found can't Pause");
            return;
        }

        if (_pauseParameterCoroutine != null)
            StopCoroutine(_pauseParameterCoroutine);

        // Ramps the snapshot parameter from 0 to 1 over half a second of unscaled time, so the
        // fade still runs once timeScale is 0.
        _pauseParameterCoroutine = StartCoroutine(ChangeParameterCoroutine(_pauseSnapshot, "anim_progress_pause", 0, 1, 0.5f));

        LevelTitlePause.SetLocalisationKey(LevelManager.Instance.LevelDataSO.LevelNameKey);

        // An invalid localisation key leaves an empty title rather than stale text.
        if (!LevelTitlePause.KeyIsValid)
            LevelTitlePause.ForceText("");

        LevelManager.Instance.GetSoundList["world_music"].SetParameter("game_isPaused", 1);

        // Only gamepad users get a preselected button; mouse users start with no focus.
        if (GameManager.Instance.IsUsingGamepad)
            PauseFirstSelected.Select();

        _activePlayer.HudCam.enabled = false;

        IsPaused = true;
        // Freezing scaled time stops gameplay; all menu coroutines in this class wait on unscaled
        // or real time for this reason.
        Time.timeScale = 0;

        PauseAnimator.SetBool("Open", true);

        // The Menu map stays active until OnCountDownOver switches back to Default.
        _rewiredPlayer.controllers.maps.SwitchToRewiredMap("Menu");

        GameManager.Instance.SetCursorVisible(true);
    }

    public void UnPause () {
        if (!IsPaused || _isUnPausing)
            return;

        // Restarts the pause lockout so the same input burst cannot reopen the menu at once.
        _pauseLockOutTimeStamp = Time.realtimeSinceStartup;

        if (_pauseParameterCoroutine != null)
            StopCoroutine(_pauseParameterCoroutine);

        _pauseParameterCoroutine = StartCoroutine(ChangeParameterCoroutine(_pauseSnapshot, "anim_progress_pause", 1, 0, 1f));

        LevelManager.Instance.GetSoundList["world_music"].SetParameter("game_isPaused", 0);
        _activePlayer.HudCam.enabled = true;

        // From here until OnCountDownOver, both Pause and UnPause return early, while IsPaused
        // stays true and timeScale stays 0.
        _isUnPausing = true;

        PauseAnimator.SetBool("Open", false);

        //* Set mouse visible false
        GameManager.Instance.SetCursorVisible(false);

        //* Once the countdown is over, actually resume gameplay
        LevelManager.OnCountdownOver -= OnCountDownOver;
        // The handler removes itself when it runs, so each UnPause resumes play once.
        LevelManager.OnCountdownOver += OnCountDownOver;

        // During a camera animation LevelManager's own OnCountDownOver is called straight away
        // instead of forcing a countdown.
        if (LevelManager.Instance.IsInsideCameraAnimation) {
            LevelManager.Instance.OnCountDownOver();
        } else {
            LevelManager.Instance.ForceCountDown();
        }
    }

    /// <summary>
    /// Completes the unpause begun by UnPause: clears both flags, restores time, locks the cursor
    /// and switches back to the Default input map.
    /// </summary>
    public void OnCountDownOver () {
        _isUnPausing = false;
        IsPaused = false;
        Time.timeScale = 1;

        LevelManager.OnCountdownOver -= OnCountDownOver;
        Cursor.lockState = CursorLockMode.Locked;
        _rewiredPlayer.controllers.maps.SwitchToRewiredMap("Default");
    }
    /// <summary>
    /// Static reset of the shared flags for use when no instance is involved.
    /// </summary>
    public static void Clear () {
        IsPaused = false;
        CanPause = true;
    }
    #endregion

    // ************************************************************************************************
    // RESTART ****************************************************************************************
    #region Restart

    /// <summary> Restarts the level from the beginning </summary>
    public void RestartLevel () {
        // Replay data is cleared even when the restart itself is refused by _canRestart.
        ClearReplay();

        if (_canRestart)
            LevelManager.Instance.RestartLevel(true, false);
    }

    /// <summary> Restarts the level from the beginning </summary>
    public void QuickRestart () {
        ClearReplay();

        // In a marathon a quick restart restarts the whole marathon and does not check
        // _canRestart.
        if (MarathonManager.MARATHON_ACTIVE) {
            MarathonManager.RestartMarathon();
            return;
        }

        if (_canRestart)
            LevelManager.Instance.RestartLevel(true, true);
    }

    /// <summary> Restarts the marathon from the beginning </summary>
    public void MarathonRestart () {
        if (MarathonManager.MARATHON_ACTIVE) {
            MarathonManager.RestartMarathon();
            return;
        }
        Debug.Log("Can't restart, not in marathon");

    }

    /// <summary> Plays the replay of the level again </summary>
    public void RewatchReplay () {
        if (_canRestart)
            LevelManager.Instance.RewatchReplay();
    }

    /// <summary>
    /// Afterwards GameManager.IsInReplay is false, so the next run is treated as live play by the
    /// code that reads it.
    /// </summary>
    public void ClearReplay () {
        GameManager.ReplayDataActive = null;
        GameManager.IsInReplay = false;
    }

    /// <summary> Sets the relevant parameters needed to reload the level. </summary>
    public void SetRestartParameters () {
        if (_musicParameterCoroutine != null)
            StopCoroutine(_musicParameterCoroutine);
        _musicParameterCoroutine = StartCoroutine(UnPauseMusic(0));

        LevelManager.Instance.GetSoundList["world_music"].SetParameter("game_isPaused", 0);

        IsPaused = false;
        Time.timeScale = 1;

        PauseAnimator.SetBool("Open", false);

        LevelManager.OnCountdownOver -= OnCountDownOver;
        _activePlayer.HudCam.enabled = true;

        //* Set mouse visible false
        GameManager.Instance.SetCursorVisible(false);
    }

    #endregion

    // *************************************************************************************************
    // VICTORY *****************************************************************************************
    #region Victory

    public void ResetLeaderboards () {
        LBContainer.ClearAllLeaderboards();
        LBContainer.Close();
    }

    /// <summary>
    /// _changingScene is set before the guard, so a later CloseVictory skips the victory snapshot
    /// fade. The EventSystem is disabled to stop further UI input and is enabled again by the
    /// loading coroutines.
    /// </summary>
    public void ReturnToMainMenu (string targetPanel = "") {
        _changingScene = true;

        EventSystem.current.SetSelectedGameObject(null);

        EventSystem.current.gameObject.SetActive(false);
        if (IsChangingScene) { Debug.LogError("Please don't spam the menu buttons they are fragile. :<"); return; }
        IsChangingScene = true;

        MarathonManager.StopMarathon();
        ClearReplay();

        if (LevelManager.Instance != null)
            LevelManager.Instance.StopMusic();

        // Without a MainManager the root scene is loaded additively first. Otherwise "Stage
        // Select" goes to the hub unless in convention mode, and the loading coroutine runs on
        // MainManager rather than on this object.
        if (!MainManager.IsInstantiated) {
            StartCoroutine(LoadMainManagerCoroutine(targetPanel));
        } else {

            if (targetPanel == "Stage Select" && !MainManager.CONVENTION_MODE)
                MainManager.Instance.StartCoroutine(LoadHub());
            else
                MainManager.Instance.StartCoroutine(LoadMainMenuCoroutine(targetPanel));
        }
    }

    /// <summary>
    /// Assumes MainManager.Instance exists once the additive load of "Scene Root" completes.
    /// </summary>
    private IEnumerator LoadMainManagerCoroutine (string targetPanel = "") {
        yield return SceneManager.LoadSceneAsync("Scene Root", LoadSceneMode.Additive);
        MainManager.Instance.StartCoroutine(LoadMainMenuCoroutine(targetPanel));
    }

    private IEnumerator LoadMainMenuCoroutine (string targetPanel = "") {
        // An empty or whitespace target, or convention mode, lands on "Landing".
        MenuManager.LandingPanelName = string.IsNullOrWhiteSpace(targetPanel) || MainManager.CONVENTION_MODE ? "Landing" : targetPanel;

        MainManager.Instance.AddSceneToActiveGroup(SceneManager.GetActiveScene());
        MainManager.Instance.AddSceneToActiveGroup(this.gameObject.scene);

        yield return MainManager.Instance.LoadGameLevelEnumerator("MainMenuScene", false);

        // Pause state and time are reset only after the main menu level has loaded.
        IsPaused = false;
        Time.timeScale = 1;
        EventSystem.current?.gameObject.SetActive(true);
    }

    private IEnumerator LoadHub () {
        // Falls back to StageSelectPanel when LevelManager is missing or the behaviour returns no
        // panel type.
        HubManager.LandingPanelType = LevelManager.Instance?.ActiveBehavior.GetHubLandingPanel() ?? typeof(StageSelectPanel);

        MainManager.Instance.AddSceneToActiveGroup(SceneManager.GetActiveScene());
        MainManager.Instance.AddSceneToActiveGroup(this.gameObject.scene);

        GameManager.Instance.LevelPack.HubWorld.Launch(false, false);
        // Polls each frame until MainManager reports the hub has finished loading.
        yield return new WaitUntil(() => !MainManager.Instance.IsLoadingLevel);
        IsPaused = false;
        Time.timeScale = 1;
        EventSystem.current?.gameObject.SetActive(true);
    }

    /// <summary> Loads the next level depending on the current pack. </summary>
    public void LoadNextLevel () {
        if (IsChangingScene) { Debug.LogError("Please don't spam the menu buttons they are fragile. :<"); return; }

        // In a tutorial, if world -2 contains the current level, the level data is swapped for
        // that world's level with the same unique ID before switching.
        if (LevelManager.Instance.IsInTutorial) {
            if (GameManager.Instance.LevelPack.GetWorld(-2)?.HasLevel(LevelManager.Instance.LevelDataSO) == true) {
                Debug.Log("Switching to tuto level");
                LevelManager.Instance.LevelDataSO = GameManager.Instance.LevelPack.GetWorld(-2).GetLevelWithID(LevelManager.Instance.LevelDataSO.LevelUniqueID);
            }
        }
        ClearReplay();

        IsChangingScene = true;
        // The player is frozen before the switch, and timeScale is restored from the victory
        // slow-down.
        _activePlayer.ChangeState<PlayerFrozenState>();
        LevelManager.Instance.SwitchLevel();

        Time.timeScale = 1;
    }

    /// <summary> Activate UI Victory Screen </summary>
    public void OpenVictory (float finalTime) {

        // Guards against a second victory call while the screen is already open.
        if (VictoryIsOpen) {
            Debug.Log("Victory is already open, preventing");
            return;
        }


        if (_victoryParameterCoroutine != null)
            StopCoroutine(_victoryParameterCoroutine);

        _victoryParameterCoroutine = StartCoroutine(ChangeParameterCoroutine(_victorySnapshot, "anim_progress_victory", 0, 1, 1f));

        if (_musicParameterCoroutine != null)
            StopCoroutine(_musicParameterCoroutine);

        // PauseMusic saves the music step value and lock so UnPauseMusic can restore them later.
        _musicParameterCoroutine = StartCoroutine(PauseMusic());

        //* LevelTitle
        if (!MarathonManager.MARATHON_ACTIVE) {
            LevelTitleVictory.SetLocalisationKey(LevelManager.Instance.LevelDataSO.LevelNameKey);
        } else {
            LevelTitleVictory.ForceText("");
        }

        if (!LevelTitleVictory.KeyIsValid)
            LevelTitleVictory.ForceText("");

        // Both coroutine handles are kept so CloseVictory can stop them.
        _slowDownCoroutine = StartCoroutine(SlowDownOverTime());
        _victoryAnimCoroutine = StartCoroutine(VictoryAnimationCoroutine(finalTime));

        IsPaused = true;
        // IsPaused blocks Update's pause check, and CanPause false also blocks pausing on
        // disconnect or focus loss.
        CanPause = false;

        //* Make sure the mouse is free to use
        VictoryAnimator.SetBool("Open", true);

        _activePlayer.OnLevelComplete();
        GameManager.Instance.SetCursorVisible(true);
    }

    /// <summary>
    /// Set by AddPBNotif or AddFirstTimeBeat before the victory screen opens and consumed once by
    /// VictoryAnimationCoroutine.
    /// </summary>
    private bool _isPB;
    /// <summary>
    /// Written through StarUnlockAnimDone; the star animation waits until it reaches the new star
    /// count.
    /// </summary>
    private int _starsUnlockAnimDoneID;
    /// <summary>
    /// Every wait uses real time because SlowDownOverTime is driving timeScale to 0.
    /// </summary>
    private IEnumerator VictoryAnimationCoroutine (float finalTime) {
        LBContainer.ResetTriggerRankGain();

        AutoFade.StartFade(0.05f, 0.5f, 0.5f, new Color(0.9f, 0.95f, 0.95f, 1f));

        // Copying and clearing the flag keeps a later victory from showing a personal best it did
        // not earn.
        var isPB_temp = _isPB;
        _isPB = false;

        if (isPB_temp)
            VictoryAnimator.SetTrigger("PB");

        // Shows the replay's final time in replays and the live time otherwise, using the marathon
        // totals during a marathon.
        if (!MarathonManager.MARATHON_ACTIVE)
            TimerVictoryText.text = GameManager.IsInReplay ? GameManager.ReplayDataActive.FinalTime.ToTimerString(true) : LevelManager.Instance.TimeSinceStart.ToTimerString(true);
        else
            TimerVictoryText.text = GameManager.IsInReplay ? MarathonManager.ActiveMarathonReplayData.FinalTime.ToTimerString(true) : MarathonManager.MarathonTime.ToTimerString(true);


        // The Next button follows whether the next level is unlocked; with no next level its state
        // is left as it was.
        if (!MarathonManager.MARATHON_ACTIVE && LevelManager.Instance.LevelDataSO?.GetNextLevel(false) != null)
            ReplayButtonNext.gameObject.SetActive(LevelManager.Instance.LevelDataSO.GetNextLevel(false).SerializedData.IsUnlocked);

        yield return new WaitForSecondsRealtime(0.1f);

        TimeContainerAnimator.ResetTrigger("Reset");
        TimeContainerAnimator.SetTrigger("Reset");

        _activePlayer.SetAllCameraEnabled(false);
        yield return new WaitForSecondsRealtime(1f);

        // Exactly one of the two menus is active: the replay menu in replays, the normal menu
        // otherwise.
        NormalMenuVictory.SetActive(!GameManager.IsInReplay);
        ReplayMenuVictory.SetActive(!NormalMenuVictory.activeSelf);

        PBContainer.SetActive(false);
        TargetTimeContainer.SetActive(false);

        int previousStarsUnlocked, newStarsUnlocked;

        if (MarathonManager.MARATHON_ACTIVE)
            ProcessStarsMarathon(finalTime, out previousStarsUnlocked, out newStarsUnlocked);
        else
            ProcessStarsNormal(finalTime, LevelManager.Instance.LevelDataSO, out previousStarsUnlocked, out newStarsUnlocked);

        TimeContainerAnimator.SetInteger("StarUnlocked", previousStarsUnlocked);
        TimeContainerAnimator.SetInteger("StarUnlocked", previousStarsUnlocked);

        // After three previous stars the personal-best panel replaces the target-time panel.
        PBContainer.SetActive(previousStarsUnlocked == 3);
        TargetTimeContainer.SetActive(!PBContainer.activeSelf);

        // With no new stars and no personal best the panel stays minimized and the star sequence
        // is skipped; for example two previous and two new stars go straight to the title.
        var skipAnimStarUnlock = newStarsUnlocked - previousStarsUnlocked == 0 && (!isPB_temp);
        TimeContainerAnimator.SetBool("MainOpen", true);
        TimeContainerAnimator.SetBool("IsMinimized", skipAnimStarUnlock);

        _starsUnlockAnimDoneID = previousStarsUnlocked;

        if (!skipAnimStarUnlock) {
            yield return new WaitForSecondsRealtime(0.1f);

            TimeContainerAnimator.ResetTrigger("Reset");
            TimeContainerAnimator.SetTrigger("Reset");
            yield return new WaitForSecondsRealtime(1f);

            TimeContainerAnimator.SetBool("StarAnimBool", true);
            // Fires one trigger per newly earned star, 0.3 s apart; going from one to three stars
            // fires StarUnlock_2 then StarUnlock_3.
            for (int i = previousStarsUnlocked; i < newStarsUnlocked; i++) {
                TimeContainerAnimator.SetTrigger("StarUnlock_" + (i + 1));
                yield return new WaitForSecondsRealtime(0.3f);
            }

            var timeStampStartUnlockAnim = Time.unscaledTime;
            // Waits for StarUnlockAnimDone to report the last new star, or 1.5 s of unscaled time,
            // whichever comes first; the timeout case is logged.
            yield return new WaitUntil(() => (_starsUnlockAnimDoneID >= newStarsUnlocked) || (timeStampStartUnlockAnim + 1.5f < Time.unscaledTime));

            if (timeStampStartUnlockAnim + 1.5f < Time.unscaledTime) Debug.LogError("ENDING SCREEN FREEZE HARD SKIPPED !");
            if (isPB_temp && TimeContainerAnimator.GetInteger("StarUnlocked") == 3)
                VictoryAnimator.SetTrigger("LightWave");


            TimeContainerAnimator.SetBool("DetailOpen", true);
            yield return new WaitForSecondsRealtime(2f);

            TimeContainerAnimator.SetBool("IsMinimized", true);
            TimeContainerAnimator.SetBool("DetailOpen", false);
        }

        VictoryAnimator.SetBool("TitleIn", true);

        if (GameManager.IsInReplay)
            ReplayMenuVictoryAnimator.SetBool("Open", true);
        else
            NormalMenuVictoryAnimator.SetBool("Open", true);

        yield return new WaitForSecondsRealtime(1f);

        ReplayVictorySelectablePanel.ProcessNavigation();
        NormalVictorySelectablePanel.ProcessNavigation();

        // The Menu map is applied only if the screen is still treated as paused.
        if (IsPaused) {
            _rewiredPlayer.controllers.maps.SwitchToRewiredMap("Menu");
        }
        if (GameManager.Instance.IsUsingGamepad) {
            if (GameManager.IsInReplay)
                ReplayVictorySelectablePanel.GetFirstSuitableSelectable().Select();
            else
                NormalVictorySelectablePanel.GetFirstSuitableSelectable().Select();

        }

        //* Open LeaderBoard Windows

        if (LevelManager.Instance.LevelDataSO?.RecordPlayer == true || MainManager.CONVENTION_MODE || MarathonManager.MARATHON_ACTIVE) {
            LBContainer.Open();
            yield return new WaitForSecondsRealtime(0.75f);
            LBContainer.TriggerRankGain();
        }
    }

    /// <summary>
    /// In a replay both counts come from the replay's own time, so previous and new stars always
    /// match unless the cheat is on; in live play previous stars come from PreviousBestTime.
    /// </summary>
    private void ProcessStarsNormal (float testTime, SO_Level dataToTest, out int previousStars, out int newStars) {

        if (dataToTest != null) {
            previousStars = dataToTest.GetStarsUnlocked(GameManager.IsInReplay ? testTime : PreviousBestTime);
            if (ConsoleV.ActiveCheats.ForceStarsDisplay) previousStars = 0;

            // New stars are counted only with no valid previous best or a faster time; a previous
            // best of 40 s and a run of 45 s keep the previous count.
            if (PreviousBestTime <= 0 || testTime < PreviousBestTime || ConsoleV.ActiveCheats.ForceStarsDisplay) {
                newStars = dataToTest.GetStarsUnlocked(testTime);
            } else {
                newStars = previousStars;
            }

            // Shows the stored best time when positive, otherwise this run's time.
            PBTime.text = dataToTest.SerializedData.BestTime > 0 ? dataToTest.SerializedData.BestTime.ToTimerString(true) : testTime.ToTimerString(true);

            if (ConsoleV.ActiveCheats.ForceStarsDisplay) PBTime.text = testTime.ToTimerString();
            // The index is clamped to 0..2, so zero stars shows Stars[0] and three stars shows
            // Stars[2].
            TargetTimeText.text = dataToTest.Stars[Mathf.Clamp(newStars, 0, 2)].ToTimerString();

            // The three-star achievement is recorded only in live play, then stored.
            if (newStars == 3 && !GameManager.IsInReplay) {
                AchievementData.Instance.UpdateValue("got_3_stars", 1, false);
                AchievementData.Instance.QuickStore();
            }
        } else {
            // Without level data both counts are zero.
            previousStars = newStars = 0;
        }
    }
    /// <summary>
    /// Unlike the normal path, new stars are always taken from this run's time, without comparing
    /// against PreviousBestTime.
    /// </summary>
    private void ProcessStarsMarathon (float testTime, out int previousStars, out int newStars) {

        var dataToTest = MarathonManager.GetActiveMarathonData();

        previousStars = dataToTest.GetStars(GameManager.IsInReplay ? testTime : PreviousBestTime);

        newStars = dataToTest.GetStars(testTime);

        PBTime.text = dataToTest.BestTime > 0 ? dataToTest.BestTime.ToTimerString(true) : testTime.ToTimerString(true);

        if (ConsoleV.ActiveCheats.ForceStarsDisplay) PBTime.text = testTime.ToTimerString();
        TargetTimeText.text = dataToTest.Stars[Mathf.Clamp(newStars, 0, 2)].ToTimerString();

        if (newStars == 3 && !GameManager.IsInReplay) AchievementData.Instance.UpdateValue("got_3_stars", 1, false);

    }

    public void StarUnlockAnimDone (int starID) {
        _starsUnlockAnimDoneID = starID;
    }

    /// <summary>
    /// Marks a personal best and cancels any pending Normal Victory trigger.
    /// </summary>
    public void AddPBNotif () {
        _isPB = true;
        VictoryAnimator.ResetTrigger("Normal Victory");
    }
    /// <summary>
    /// Same as AddPBNotif, plus the First Time trigger.
    /// </summary>
    public void AddFirstTimeBeat () {
        _isPB = true;
        VictoryAnimator.SetTrigger("First Time");
        VictoryAnimator.ResetTrigger("Normal Victory");
    }

    public void SetNormalVictory () {
        VictoryAnimator.SetTrigger("Normal Victory");
    }

    /// <summary>
    /// Stops the slow-down and animation coroutines, restores time and pause flags, and skips the
    /// victory snapshot fade while a scene change is underway.
    /// </summary>
    public void CloseVictory () {
        _activePlayer.SetAllCameraEnabled(true);
        if (_slowDownCoroutine != null)
            StopCoroutine(_slowDownCoroutine);
        if (_victoryAnimCoroutine != null)
            StopCoroutine(_victoryAnimCoroutine);

        Time.timeScale = 1;
        if (!_changingScene) {
            if (_victoryParameterCoroutine != null)
                StopCoroutine(_victoryParameterCoroutine);

            _victoryParameterCoroutine = StartCoroutine(ChangeParameterCoroutine(
                _victorySnapshot, "anim_progress_victory", 1, 0, 0.5f));
        }

        IsPaused = false;
        CanPause = true;
        FirstSelected = PauseFirstSelected;

        GameManager.Instance.SetCursorVisible(false);

        VictoryAnimator.SetBool("TitleIn", false);
        VictoryAnimator.SetBool("Open", false);

        // The time container, menus and leaderboards are reset one real second later, after the
        // close animation.
        StartCoroutine(CloseVictoryDelayAnim());
    }

    private IEnumerator CloseVictoryDelayAnim () {
        yield return new WaitForSecondsRealtime(1f);

        TimeContainerAnimator.SetBool("IsMinimized", false);
        TimeContainerAnimator.SetBool("MainOpen", false);
        TimeContainerAnimator.SetTrigger("Reset");

        // Only initialized animators are touched, since the inactive menu's animator may not be.
        if (NormalMenuVictoryAnimator.isInitialized)
            NormalMenuVictoryAnimator.SetBool("Open", false);
        if (ReplayMenuVictoryAnimator.isInitialized)
            ReplayMenuVictoryAnimator.SetBool("Open", false);

        LBContainer.Close();
    }

    /// <summary>
    /// Lerps timeScale from its starting value to 0 over one unscaled second; from 1, a quarter
    /// second in gives 0.75. Then it sets exactly 0 and freezes the player.
    /// </summary>
    private IEnumerator SlowDownOverTime () {
        var startTimeScale = Time.timeScale;
        for (float slowDownTime = 1, t = 0; t < slowDownTime; t += Time.unscaledDeltaTime) {
            Time.timeScale = Mathf.Lerp(startTimeScale, 0, t / slowDownTime);
            yield return new WaitForEndOfFrame();
        }
        Time.timeScale = 0;
        LevelManager.Instance.Player.ChangeState<PlayerFrozenState>();
    }
    /// <summary>
    /// Saves the active replay in replays and the level's last replay otherwise; the GUID suffix
    /// gives each save a distinct name.
    /// </summary>
    public void SaveReplay () {
        if (LevelManager.Instance.LevelDataSO != null) {
            if (LevelManager.Instance.LevelDataSO.RecordPlayer) {
                var replayToSave = GameManager.IsInReplay ? GameManager.ReplayDataActive : LevelManager.Instance.LevelDataSO.SerializedData.GetLastReplay();

                replayToSave.SaveLastReplay(" # " + Guid.NewGuid(), SaveLoadManager.ReplaySaveRoot);

                VictoryAnimator.SetTrigger("Display Saved");
                Debug.Log($"Level Data saved to => {SaveLoadManager.ReplaySaveRoot + SaveLoadManager.LevelSaveFolderPath}");
            } else {
                Debug.Log("Can't save replay, level is not set to record.");
            }
        } else {
            Debug.LogError("Failed to save replay - No LevelDataSO");
        }
    }

    /// <summary>
    /// Uses unscaled deltas so it runs while paused; the final SetParameter lands exactly on the
    /// target, since the loop stops just short of it.
    /// </summary>
    private IEnumerator ChangeParameterCoroutine (StudioEventEmitter targetEvent, string paramName, float from, float to, float time) {
        for (float elapsedTime = 0; elapsedTime < time; elapsedTime += Time.unscaledDeltaTime) {
            targetEvent.SetParameter(paramName, Mathf.Lerp(from, to, elapsedTime / time));
            yield return null;
        }
        targetEvent.SetParameter(paramName, to);
    }

    /// <summary>
    /// Saved by PauseMusic and restored by UnPauseMusic; if UnPauseMusic runs first, it restores
    /// the default values 0 and false.
    /// </summary>
    private int entryStepValue;
    private bool _previousMusicStepLockValue;
    /// <summary>
    /// With no yield before the end, the whole body runs inside the StartCoroutine call.
    /// </summary>
    private IEnumerator PauseMusic () {
        entryStepValue = LevelManager.Instance.MusicVariableChanger.StepValue;
        _previousMusicStepLockValue = LevelManager.Instance.MusicVariableChanger.LockStepChange;
        LevelManager.Instance.MusicVariableChanger.SetLockStepValue(true);
        LevelManager.Instance.MusicVariableChanger.TargetEmitter.SetParameter("step_value", -1);
        LevelManager.Instance.MusicVariableChanger.TargetEmitter.SetParameter("camera_progress", -1);
        yield break;
    }

    /// <summary>
    /// Restores the saved lock and step, then ramps camera_progress from 0 to 1 over the given
    /// seconds, or sets 1 at once when time is 0.
    /// </summary>
    private IEnumerator UnPauseMusic (float time = 1) {
        LevelManager.Instance.MusicVariableChanger.SetLockStepValue(_previousMusicStepLockValue);
        LevelManager.Instance.MusicVariableChanger.TargetEmitter.SetParameter("step_value", entryStepValue);

        for (float elapsedTime = 0; elapsedTime < time; elapsedTime += Time.unscaledDeltaTime) {
            LevelManager.Instance.MusicVariableChanger.TargetEmitter.SetParameter("camera_progress", elapsedTime / time);
            yield return null;
        }
        LevelManager.Instance.MusicVariableChanger.TargetEmitter.SetParameter("camera_progress", 1);
    }

    /// <summary>
    /// Emits a single light-blast particle at the target's world position.
    /// </summary>
    public void UILightBlast (Transform targetTransform) {
        ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams
        {
            position = targetTransform.position,
        };
        LightBlast.Emit(emitParams, 1);
    }

    /// <summary>
    /// Runs only the snapshot fade-back used by UnPause, without the other unpause steps.
    /// </summary>
    public void FadeSoundIn () {
        if (_pauseParameterCoroutine != null)
            StopCoroutine(_pauseParameterCoroutine);
        _pauseParameterCoroutine = StartCoroutine(ChangeParameterCoroutine(_pauseSnapshot,
             "anim_progress_pause", 1, 0, 1f));
    }

    #endregion

    /// <summary>
    /// Acts only on a change: hides and disables the restart button, then rebuilds menu navigation
    /// so the hidden button is skipped.
    /// </summary>
    public void SetCanRestart (bool canRestart) {
        if (_canRestart != canRestart) {
            _canRestart = canRestart;
            PauseRestartButton.enabled = _canRestart;
            PauseRestartButton.gameObject.SetActive(_canRestart);
            ProcessPauseNavigation();
        }
    }

    public void ProcessPauseNavigation () {
        PauseMenuButtonPanel.ProcessNavigation();
    }

    /// <summary>
    /// Set by ReturnToMainMenu and LoadNextLevel and never cleared in this class, so it blocks
    /// later scene changes from this instance.
    /// </summary>
    bool IsChangingScene;

    /// <summary>
    /// The static Rewired event is unsubscribed so it no longer calls into a destroyed object.
    /// </summary>
    void OnDestroy () {
        if (GameManager.IsInstantiated)
            GameManager.Instance.SetCursorVisible(true);
        Rewired.ReInput.ControllerDisconnectedEvent -= OnControllerDisconnected;
    }

    /// <summary>
    /// A controller disconnect opens the pause menu whenever pausing is allowed.
    /// </summary>
    private void OnControllerDisconnected (ControllerStatusChangedEventArgs obj) {
        if (CanPause) Pause();
    }

    void OnApplicationFocus (bool hasFocus) {
        // Focus loss pauses only in builds, not in the editor.
        if (!hasFocus && !Application.isEditor && CanPause) {
            Pause();
        }
    }
}
