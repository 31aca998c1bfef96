/*
 * Holds shared game state and input handling: static references to the active level, replay and
 * camera, events for star-count changes and world unlocks, and the Rewired player used for input.
 * Start fetches that player and hooks its input and controller events; OnInput then records
 * whether the latest input came from a gamepad or the keyboard, and the cursor state and
 * IsUsingGamepad follow from that. Update scales fixedDeltaTime with timeScale, and the console
 * methods report the key or gamepad chord that DebugManager polls to open or close its panel.
 */
using System.Collections;
using PathCreation;
using Rewired;
using UnityEngine;
using UnityEngine.Serialization;

public class GameManager : GenericSingleton<GameManager>
{
    #region Members
    public static System.Action<Levelpack, int, int> OnStarCountChange;
    public static System.Action<WorldDetail> OnWorldUnlocked;
    private static Camera _gameCam;

    public static ReplayData ReplayDataActive;
    public static SO_Level LastLevelPlayed;
    public static SO_Level ActiveLevel;

    static public bool TriggerWinAnim = false;
    public static bool IsInReplay = false;

    public static float LastInputTimeStamp = -1;
    public static Rewired.Player ActiveRewiredPlayer;
    static System.Action<Rewired.Player> OnRewiredPlayerFound;
    private float _keyboardInputTimeStamp = 1;
    private bool _cursorShouldBeVisible = true;
    public string LastInputControllerName = "Keyboard";
    private int numberOfDebugInput = 4;

    [SerializeField]
    private LevelpackHelper LevelPackSelector;

    public DLCHelper DLCHelperRef;

    #endregion Members

    #region Methods

    public static int GetStarsUnlocked()
    {
        return Instance.LevelPack.GetPackStarsUnlocked();
    }

    public static void UpdateStarCount(Levelpack pack, int oldCount, int newCount)
    {
        // Listeners are notified before the story check, so any state they update is in place when
        // StoryManager.CheckStory runs.
        OnStarCountChange?.Invoke(pack, oldCount, newCount);    
        StoryManager.CheckStory();
    }

    public static Camera GameCam
    {
        // Falls back to Camera.main whenever no camera has been assigned or the assigned one was
        // destroyed.
        get { return _gameCam == null ? Camera.main : _gameCam; }
        set { _gameCam = value; }
    }

    public static void GetRewiredPlayerOrWait(System.Action<Rewired.Player> callBack)
    {
        // A callback registered before Start finds the player runs once Start invokes the event,
        // which is then cleared.
        if(ActiveRewiredPlayer != null) callBack.Invoke(ActiveRewiredPlayer);
        OnRewiredPlayerFound += callBack;
    }

    public Levelpack LevelPack
    {
        get { return LevelPackSelector.GetLevelPack; }
    }
    #endregion Methods

    protected override void Init()
    {
        _startingFixedDeltatime = Time.fixedDeltaTime;
        // Loading is skipped when the pack is already loaded or MainManager has done its base
        // initialisation.
        if (!LevelPack.IsLoaded && !MainManager.IsBaseInit) StartCoroutine(LevelPack.Load());
        
        OnWorldUnlocked += OnWorldUnlockedCallback;
        OnStarCountChange += OnStarCountChangeCallback;
    }

    private void OnStarCountChangeCallback(Levelpack pack, int oldStars, int newStars)
    {
    }

    private void OnWorldUnlockedCallback(WorldDetail obj)
    {
        if (OptionManager.GameDataIsLoaded)
        {
            AchievementData.Instance.UpdateValue("world_clear", obj.Index, false);
            // Mathf.Max keeps progress from moving backwards: with RequestedIndex 5 and
            // StoryIndexOnUnlock 3, the index stays 5.
            StoryManager.Instance.GetTargetStoryProgression(obj.StoryTagUnlocking).RequestedIndex = Mathf.Max(StoryManager.Instance.GetTargetStoryProgression(obj.StoryTagUnlocking).RequestedIndex, obj.StoryIndexOnUnlock);
            OptionManager.GameDataLoaded.LevelSelectIndexRequested = Mathf.Max(OptionManager.GameDataLoaded.LevelSelectIndexRequested, obj.StoryIndexOnUnlock);
            OptionManager.SaveGameData();


        }
    }

    void Start()
    {
        ActiveRewiredPlayer = ReInput.players.GetPlayer("Player");
        if (ActiveRewiredPlayer == null)
        {
            Debug.LogWarning("No rewired player found, cannot figure out if Using Keyboard or Gamepad");
            // Returning here leaves every controller and input handler unregistered, so device
            // tracking and pending OnRewiredPlayerFound callbacks never run.
            return;
        }

        OnRewiredPlayerFound?.Invoke(ActiveRewiredPlayer);
        OnRewiredPlayerFound = null;
        //--------------
        //DEBUG CONTROLLERS 
        ReInput.ControllerDisconnectedEvent += new System.Action<Rewired.ControllerStatusChangedEventArgs>(OnControllerDisconnected);
        ReInput.ControllerPreDisconnectEvent += new System.Action<Rewired.ControllerStatusChangedEventArgs>(OnControllerPreDisconnected);
        ReInput.ControllerConnectedEvent += new System.Action<Rewired.ControllerStatusChangedEventArgs>(OnControllerConnected);
        ActiveRewiredPlayer.controllers.ControllerAddedEvent += new System.Action<Rewired.ControllerAssignmentChangedEventArgs>(OnControllerAddedCallback);

        ActiveRewiredPlayer.AddInputEventDelegate(OnInput, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed);
        ActiveRewiredPlayer.AddInputEventDelegate(OnInput, UpdateLoopType.Update, InputActionEventType.AxisActiveOrJustInactive);
    }

    void OnControllerConnected(ControllerStatusChangedEventArgs obj)
    {

    }

    void OnControllerDisconnected(ControllerStatusChangedEventArgs obj)
    {
        ShowControllerSupport();
    }
    void OnControllerPreDisconnected(ControllerStatusChangedEventArgs obj)
    {
    }

    void OnControllerAddedCallback(ControllerAssignmentChangedEventArgs obj)
    {
        Debug.LogWarning("Controller Added => " + obj.controller.name);
        // Button icons in text are refreshed only if OptionManager already exists.
        if (GenericSingleton<OptionManager>.IsInstantiated) GenericSingleton<OptionManager>.Instance.UpdateTextIcons();
    }

    void ShowControllerSupport()
    {
        Debug.Log("Controller disconnected");
        StartCoroutine(DelayControllerSupportShow());
    }

    IEnumerator DelayControllerSupportShow()
    {
        // Uses real time so the delay still elapses when timeScale is 0.
        yield return new WaitForSecondsRealtime(.5f);
    }

    public void SetAllLevelStates(bool state)
    {
        // Sets the unlock flag on every instantiated level of every world in
        // GetWorldListWithChildren.
        for (int i = 0; i < LevelPack.GetWorldListWithChildren.Count; i++)
        {
            for (int j = 0; j < LevelPack.GetWorldListWithChildren[i].GetInstantiatedLevelList.Count; j++)
            {
                LevelPack.GetWorldListWithChildren[i].GetInstantiatedLevelList[j].SerializedData.IsUnlocked = state;
            }
        }
    }

    float _startingFixedDeltatime;
    /// <summary>
    /// Scales the physics step with timeScale: with a starting step of 0.02 and timeScale 0.5, the
    /// step becomes 0.01, so there are still 50 physics steps per real second. At 0.1 or below the
    /// last value is kept, so a paused game never gets a zero step.
    /// </summary>
    void Update()
    {
        //Always keep the framerate
        if (Time.timeScale > 0.1f) Time.fixedDeltaTime = Time.timeScale * _startingFixedDeltatime;
    }




    //==============================================================

    private void OnInput(InputActionEventData data)
    {
        // Each press or axis change stamps its device, and the cursor is applied again right away,
        // so switching between gamepad and keyboard flips the cursor on the next input.
        LastInputTimeStamp = Time.realtimeSinceStartup;
        if (data.IsCurrentInputSource(ControllerType.Joystick))
        {
            _gamepadInputTimeStamp = LastInputTimeStamp;
        }
        else
        {
            _keyboardInputTimeStamp = LastInputTimeStamp;
        }

        EnforceCursorState(_cursorShouldBeVisible);
        if (data.GetCurrentInputSources().Count > 0) LastInputControllerName = data.GetCurrentInputSources()[0].controller.name;
    }

    public void SetCursorVisible(bool value)
    {
        _cursorShouldBeVisible = value;
        EnforceCursorState(value);
    }
    void EnforceCursorState(bool value)
    {
        // The cursor is shown and unlocked only when the keyboard is in use and visibility is
        // wanted; otherwise it is hidden and locked.
        Cursor.visible = IsUsingKeyboard && value;
        Cursor.lockState = IsUsingKeyboard && value ? CursorLockMode.None : CursorLockMode.Locked;
    }
    float _gamepadInputTimeStamp = 0;
    /// <summary>
    /// Keyboard starts at 1 and gamepad at 0, so the game counts as keyboard-driven until the first
    /// joystick input.
    /// </summary>
    public bool IsUsingGamepad => _gamepadInputTimeStamp > _keyboardInputTimeStamp;
    public bool IsUsingKeyboard => !IsUsingGamepad;

    //--------------
    //DEBUG CONSOLE

    public bool CanOpenConsole()
    {
        // Besides the console keys, a gamepad chord opens it: with numberOfDebugInput 4, "Debug 0"
        // to "Debug 2" must be held while "Debug 3" is pressed in this frame.
        if (!ReInput.isReady)
        {
            return false;
        }

        if (Input.GetKeyDown(KeyCode.Tilde) || Input.GetKeyDown(KeyCode.BackQuote) || Input.GetKeyDown(KeyCode.Quote))
        {
            return true;
        }

        for (int i = 0; i < numberOfDebugInput - 1; ++i)
        {
            if (!ActiveRewiredPlayer.GetButton("Debug " + i))
            {
                return false;
            }
        }

        return ActiveRewiredPlayer.GetButtonDown("Debug " + (numberOfDebugInput - 1));
    }

    public bool CanCloseConsole()
    {
        // Only the last chord button is needed to close, so pressing "Debug 3" alone closes an
        // open console.
        return ActiveRewiredPlayer.GetButtonDown("Debug " + (numberOfDebugInput - 1));
    }

    public void ScanForSwitchControllers()
    {
    }
}
