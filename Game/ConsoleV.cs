/*
 * Runs an in-game developer console: it mirrors Unity log messages into a scrolling text panel,
 * reads typed commands, and calls methods on this class by name through reflection. Init gathers
 * methods tagged with ConsoleFunctionAttribute. Update handles Enter, history and suggestion
 * navigation, and Tab completion. OnPressEnter splits the input and CallBackHandler invokes the
 * matching method with a string[] of arguments. Because the scope compared against is fixed at
 * None, only commands tagged FunctionScope.None are ever callable. Shared static state
 * (ActiveCheats and the accumulated log texts) lets gameplay code and the static Write* helpers
 * reach the console without holding a reference to it.
 */
using BrainCloud;
using BrainCloud.LitJson;
using FMOD.Studio;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using RichTextSubstringHelper;
using SFB;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using DEBUG_OBJ = UnityEngine.Object;
using SCENE = UnityEngine.SceneManagement.SceneManager;
using SCENE_MODE = UnityEngine.SceneManagement.LoadSceneMode;
using Object = UnityEngine.Object;
using System.Threading.Tasks;

public class ConsoleV : GenericSingleton<ConsoleV>
{
    /// <summary>
    /// Toggle flags that gameplay code reads through the static ActiveCheats instance; console
    /// commands flip them.
    /// </summary>
    public class Cheats
    {
        public bool InfiniteAirDash;
        public bool InfiniteEnergy;
        public bool God;
        public bool ForceStarsDisplay;
        public bool ShowSpecialAnimations;
        public bool HideHands;
        /// <summary>
        /// Counts only InfiniteAirDash and God as cheating; the display-only toggles below do not
        /// set it.
        /// </summary>
        public bool AnyCheatActive => InfiniteAirDash || God;
    }

    /// <summary>
    /// Alpha values that Update reapplies every frame while the matching _isForcing flag is set.
    /// The Set*Alpha commands keep them in the 0..1 range.
    /// </summary>
    private float _targetUIAlpha = 1, _targetReplayNameAlpha = 1, _targetTimerAlpha = 1;


    /// <summary>
    /// Covers public, non-public, instance and static members, so private command methods are found
    /// as well.
    /// </summary>
    private BindingFlags _functionSearchBindingFlags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static;
    /// <summary>
    /// Commands that CallBackHandler may invoke; ShowPrevision and ListCommands also read it.
    /// </summary>
    private List<MethodInfo> _exposedMethods = new List<MethodInfo>();
    /// <summary>
    /// Subset of _exposedMethods kept out of suggestions and out of ListCommands, although these
    /// methods can still be invoked by typing their full name.
    /// </summary>
    private List<MethodInfo> _hiddenMethods = new List<MethodInfo>();
    /// <summary>
    /// Paths drawn by DisplayPP; filled either from the downloaded PDP list or from the async path
    /// loader.
    /// </summary>
    private List<PlayerPathData> _pathToDisplay = new List<PlayerPathData>();
    /// <summary>
    /// Submitted commands, newest first, because OnPressEnter inserts at index 0.
    /// </summary>
    private List<string> _history = new List<string>();
    /// <summary>
    /// Used both as the redraw period and as the lifetime of the debug lines, so each batch of
    /// lines lasts until the next batch is drawn.
    /// </summary>
    private int _playerPathTimeDisplayed = 2; //in seconds
    private const int C_fpsValuesCapacity = 5;
    private const int C_minMaxfpsValuesCapacity = 300;
    /// <summary>
    /// Rolling window for the average FPS; holds at most C_fpsValuesCapacity samples after each
    /// trim.
    /// </summary>
    private Queue<float> _storedFPSvalues = new Queue<float>(C_fpsValuesCapacity);
    /// <summary>
    /// Longer window for the min/max readouts: 300 frames, about five seconds at 60 FPS.
    /// </summary>
    private Queue<float> _minMaxFPSvalues = new Queue<float>(C_minMaxfpsValuesCapacity);
    /// <summary>
    /// Lazily filled by ToggleTV and emptied on every scene load, so it never refers to objects
    /// from a previous scene.
    /// </summary>
    private Teloche[] telocheCache = new Teloche[0];

    public Transform StackContainer;
    public TMP_InputField InputField;
    public Transform PrevisionDiv;
    public Scrollbar ConsoleScrollBar;

    public TextMeshProUGUI FPSCounter;
    public TextMeshProUGUI FPSCounterMin, FPSCounterMax;

    public LayoutGroup Layout;

    [Space]
    public TextMeshProUGUI LogText;
    [Space]
    public TextMeshProUGUI NormalLogText;
    public TextMeshProUGUI WarningLogText, ErrorLogText, StackTraceText;
    public bool IsOpen => _isOpen;

    /// <summary>
    /// Full log text that is never trimmed, unlike LogText; the second field also stores a Unity
    /// stack trace after every line. The export commands write them to disk.
    /// </summary>
    public static string _consoleAllTXT, _stackTraceAllTXT;

    /// <summary>
    /// Static, so it is shared for the whole session regardless of which scene is loaded.
    /// </summary>
    public static Cheats ActiveCheats = new Cheats();

    /// <summary>
    /// Cached by the alpha-forcing methods; once the player object is destroyed, Unity's null check
    /// causes a fresh FindObjectOfType search.
    /// </summary>
    private PlayerController targetController = default;
    private bool _isOpen, _needReselect,
        _isDisplayingPP, _isDisplayingFPS,
        _isForcingUIAlpha, _isForcingTimerAlpha, _isForcingReplayNameAlpha;
    /// <summary>
    /// The parameter is only there to match TMP_InputField.onSelect's string signature; the text is
    /// ignored.
    /// </summary>
    private void ShowKeyboard(string selectedText)
    {
        SwitchKeyboardOpen.ShowKeyboard(InputField);
    }
    /// <summary>
    /// The order matters: commands must be collected before any input arrives, and LogText is
    /// cleared and capped before the first WriteLog call appends to it.
    /// </summary>
    protected override void Init()
    {
        // Location later used by DownloadPDPCoroutine to save the downloaded pack list and by
        // DisplayDownloadedPDPL to read it.
        _savePathPDPL = SaveLoadManager.SavePath + "/CyberHook/PDPList.lpdp";

        InputField.onSelect.AddListener(ShowKeyboard);
        ExposeFunctions();
        FPSCounter.gameObject.SetActive(false);
        Application.logMessageReceived += LogHandler;
        LogText.text = "";
        // Also serves as the trim threshold in InstantiateNewText, so the on-screen log keeps only
        // its last 10000 characters.
        LogText.maxVisibleCharacters = 10000;
        HideSelection();
        WriteLog("Console Init() finished at framecount => " + Time.frameCount);
    }
    /// <summary>
    /// Ordered from least to most restricted; ExposeFunctions compares with &lt;=, so a larger
    /// value never passes a smaller limit.
    /// </summary>
    public enum FunctionScope
    {
        None,
        Debug,
        Editor
    }
    /// <summary>
    /// Scans every method on the runtime type. A method counts as a command only if it has the
    /// attribute and its scope is &lt;= None. Each accepted command must take exactly one string[]
    /// parameter, because CallBackHandler invokes it with a single object array.
    /// </summary>
    private void ExposeFunctions()
    {
        foreach (MethodInfo method in GetType().GetMethods(_functionSearchBindingFlags))
        {
            ConsoleFunctionAttribute attribute = method.GetCustomAttribute<ConsoleFunctionAttribute>();
            FunctionScope currentScope = FunctionScope.None;
            if (attribute != null && attribute.SecurityLevel <= currentScope)
            {
                _exposedMethods.Add(method);
                if (!attribute.ShowInPreview)
                {
                    _hiddenMethods.Add(method);
                }
            }
        }
    }
    /// <summary>
    /// Tags a method as a console command. ShowInPreview = false keeps it callable but leaves it
    /// out of suggestions and the command list.
    /// </summary>
    public class ConsoleFunctionAttribute : Attribute
    {
        public FunctionScope SecurityLevel;
        public bool ShowInPreview = true;

        public ConsoleFunctionAttribute(FunctionScope securityLevel = FunctionScope.None, bool showInPreview = true)
        {
            SecurityLevel = securityLevel;
            ShowInPreview = showInPreview;
        }
    }
    /// <summary>
    /// Does keyboard handling only while the console is open. The FPS counter, player-path drawing
    /// and forced alphas keep running even when it is closed.
    /// </summary>
    void Update()
    {
        Layout.enabled = _isOpen;

        if (_isOpen)
        {
            // Removes every '+' character from the input on each frame, so a plus sign can never
            // reach the parser.
            InputField.text = InputField.text.Replace("+", "");

            // Set by OnPressEnter: deselecting first and then calling Select puts focus back in
            // the field after a submit, and the caret is moved to the end one frame later.
            if (_needReselect)
            {
                EventSystem.current?.SetSelectedGameObject(null);
                InputField.Select();
                StartCoroutine(MoveToEndNextFrame(InputField));
                _needReselect = false;
            }

            if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
            {
                OnPressEnter();
            }
            // Up moves into older history, capped at the history count. Example: with 3 entries,
            // pressing Up twice gives index 2, which shows _history[1], the second newest command.
            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                _historyIndex = Mathf.Min(_historyIndex + 1, _history.Count);
                ProcessHistory();
            }
            else if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                // Down goes past 0 into negative values, which point at the visible suggestion
                // rows. The floor is the number of rows actually shown: with 2 suggestions and 5
                // child slots it stops at -2.
                _historyIndex = Mathf.Max(_historyIndex - 1, -Mathf.Min(_methodsDisplayed, PrevisionDiv.childCount));
                ProcessHistory();
            }
            // Tab only does something when a suggestion row is highlighted (negative index). It
            // copies that row's text into the field and returns the index to 0.
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                if (_historyIndex < 0)
                {
                    InputField.text = PrevisionDiv.GetChild(Mathf.Abs(_historyIndex) - 1).GetComponent<TextMeshProUGUI>().text;
                    InputField.Select();
                    StartCoroutine(MoveToEndNextFrame(InputField));
                    _historyIndex = 0;
                }
            }
        }

        if (_isDisplayingPP)
        {
            DisplayPP();
        }

        if (_isDisplayingFPS)
        {
            DisplayFPS();
        }
        else
        {
            FPSCounter.gameObject.SetActive(false);
        }
        if (_isForcingUIAlpha) { ForceUIAlpha(); }
        if (_isForcingTimerAlpha) { ForceTimerAlpha(); }
        if (_isForcingReplayNameAlpha) { ForceReplayNameAlpha(); }
    }
    /// <summary>
    /// Waits one frame so the caret move happens after the selection made this frame has been
    /// processed by the field.
    /// </summary>
    private IEnumerator MoveToEndNextFrame(TMP_InputField field)
    {
        yield return null;
        field.MoveTextEnd(false);
    }
    /// <summary>
    /// Maps _historyIndex to the UI. A negative index highlights suggestion row |index|-1, zero
    /// focuses the input field, and a positive index loads history entry index-1 into the field.
    /// </summary>
    private void ProcessHistory()
    {
        if (_historyIndex < 0)
        {
            PrevisionDiv.GetChild(Mathf.Abs(_historyIndex) - 1).GetComponent<Selectable>().Select();
            return;
        }
        if (_historyIndex == 0)
        {
            InputField.Select();
            return;
        }

        InputField.text = _history[_historyIndex - 1];
        StartCoroutine(MoveToEndNextFrame(InputField));
    }
    /// <summary>
    /// Draws each stored path as green (win) or red (loss) line segments, with a sphere at the last
    /// position.
    /// </summary>
    void DisplayPP()
    {
        if (_pathToDisplay.Count <= 0) { return; }
        // Only draws on the first frame of each display period. Example: with a 2 s period and
        // deltaTime 0.016, time 4.01 gives 0.01 < 0.016 and draws, while 4.5 skips. The lines live
        // for the full period, so they appear continuous without being redrawn every frame.
        if (Time.time % _playerPathTimeDisplayed >= Time.deltaTime) { return; }

        for (int z = 0; z < _pathToDisplay.Count; z++)
        {
            Color c = _pathToDisplay[z].IsWin ? Color.green : Color.red;
            for (int i = 1; i < _pathToDisplay[z].Positions.Length; i++)
            {
                Debug.DrawLine(_pathToDisplay[z].Positions[i - 1], _pathToDisplay[z].Positions[i], c, _playerPathTimeDisplayed);
            }
            
            Utils.DrawSphere(_pathToDisplay[z].Positions.Last(), 1, c, _playerPathTimeDisplayed);
        }
    }
    /// <summary>
    /// Samples the instantaneous FPS from unscaledDeltaTime, so time-scale changes do not affect
    /// it. Example: a 0.02 s frame records 50.
    /// </summary>
    void DisplayFPS()
    {
        _storedFPSvalues.Enqueue(1 / Time.unscaledDeltaTime);
        _minMaxFPSvalues.Enqueue(1 / Time.unscaledDeltaTime);

        if (_storedFPSvalues.Count > C_fpsValuesCapacity) { _storedFPSvalues.Dequeue(); }
        if (_minMaxFPSvalues.Count > C_minMaxfpsValuesCapacity) { _minMaxFPSvalues.Dequeue(); }
        // The text is refreshed only on frames whose count is a multiple of 5; the samples are
        // still collected on every frame in between.
        if (Time.frameCount % C_fpsValuesCapacity != 0) { return; } //every 5 frames

        FPSCounter.gameObject.SetActive(true);
        // Average of up to the last 5 samples; Min and Max cover up to the last 300.
        FPSCounter.text = (_storedFPSvalues.Sum() / _storedFPSvalues.Count).ToString("0");
        FPSCounterMin.text = _minMaxFPSvalues.Min().ToString("0");
        FPSCounterMax.text = _minMaxFPSvalues.Max().ToString("0");
    }


    private void ForceUIAlpha()
    {
        if (targetController == null)
        {
            targetController = FindObjectOfType<PlayerController>();
        }

        // Returns quietly if no PlayerController exists, for example in menus; Update calls it
        // again on the next frame.
        if (targetController == null) { return; }

        targetController.HudGlitchCanvasGroup.alpha = _targetUIAlpha;
    }
    private void ForceTimerAlpha()
    {
        if (targetController == null)
        {
            targetController = FindObjectOfType<PlayerController>();
        }

        if (targetController == null) { return; }

        targetController.TimerCanvasGroup.alpha = _targetTimerAlpha;
    }
    private void ForceReplayNameAlpha()
    {
        if (LevelManager.Instance != null)
        {
            LevelManager.Instance.ReplayName.alpha = _targetReplayNameAlpha;
        }
    }
    /// <summary>
    /// Sets _isOpen, which Update uses to decide whether to read keyboard input.
    /// </summary>
    public void OnOpen()
    {
        InputField.Select();
        InputField.MoveToEndOfLine(false, false);

        _isOpen = true;
    }
    public void OnClose()
    {
        _isOpen = false;
        // Only clears the selection if the input field holds it, so closing does not steal focus
        // from other UI.
        if (EventSystem.current?.currentSelectedGameObject == InputField.gameObject)
        {
            EventSystem.current?.SetSelectedGameObject(null);
        }
    }

    /// <summary>
    /// Focusing the field by hand resets history and suggestion navigation.
    /// </summary>
    public void OnInputFieldSelect()
    {
        _historyIndex = 0;
    }

    /// <summary>
    /// Subscribed to Application.logMessageReceived in Init and removed in OnDestroy. Errors and
    /// exceptions go to WriteError together with their stack trace, warnings go to WriteWarning,
    /// and everything else goes to WriteLog.
    /// </summary>
    void LogHandler(string logString, string stackTrace, LogType type)
    {
        logString = logString.Replace("\t", "  ").Replace("\t", "  ");
        if (type == LogType.Error || type == LogType.Exception)
        {
            string[] splitted = (stackTrace.Split('\n'));

            // When the trace has more than one line, the params overload is used, which prints at
            // most the first three lines.
            if (splitted.Length > 1)
            {
                WriteError(logString, splitted.ToArray());
            }
            else
            {
                WriteError(logString, stackTrace);
            }
        }
        else if (type == LogType.Warning)
        {
            WriteWarning(logString);
        }
        else
        {
            WriteLog(logString);
        }
    }

    /// <summary>
    /// This message is dropped by every Write* method before anything is appended.
    /// </summary>
    public static void WriteLog(string logString)
    {
        if (logString.Contains("Screen position out of view frustum")) { return; }

        InstantiateNewText(logString, "\n{0}");
    }
    public static void WriteWarning(string logString)
    {

        // Allocation-related warnings are always dropped. TLA_DEBUG warnings pass only when
        // unscaledTime % 1 is within one frame's delta, which lets through roughly one per second.
        if (logString.Contains(@"JobTempAlloc") || logString.Contains(@"deleting an allocation")
            || (logString.Contains(@"TLA_DEBUG") && Time.unscaledTime % 1 > Time.unscaledDeltaTime))
        {
            return;
        }
        if (logString.Contains("Screen position out of view frustum")) { return; }

        InstantiateNewText(logString, "\n<color=#FFD800>{0}</color>");
    }
    /// <summary>
    /// Single-line variant. An empty trace line is skipped by InstantiateNewText, so only the red
    /// message appears.
    /// </summary>
    public static void WriteError(string logString, string stackTraceLine = "")
    {
        if (logString.Contains("Screen position out of view frustum")) { return; }

        InstantiateNewText(logString, "\n<color=#FF3E3E>{0}</color>");
        InstantiateNewText(stackTraceLine, "\n<size=8>{0}</size>");
    }
    /// <summary>
    /// Prints the red message followed by up to three small trace lines; any further lines are
    /// discarded.
    /// </summary>
    public static void WriteError(string logString, params string[] stackTraceLine)
    {
        if (logString.Contains("Screen position out of view frustum")) { return; }

        InstantiateNewText(logString, "\n<color=#FF3E3E>{0}</color>");
        for (int i = 0; i < stackTraceLine.Length && i < 3; i++)
        {
            InstantiateNewText(stackTraceLine[i], "\n<size=8>{0}</size>");
        }
    }


    /// <summary>
    /// Appends one formatted line to three places: the on-screen text, the full console log and the
    /// stack-trace log. Whitespace-only text adds nothing. Writes through the singleton's
    /// _instance, so a console instance must exist before any static Write* call.
    /// </summary>
    private static void InstantiateNewText(string text, string format = "{0}")
    {
        if (string.IsNullOrWhiteSpace(text)) { return; }

        GenericSingleton<ConsoleV>._instance.LogText.text += string.Format(format, text);
        _consoleAllTXT += string.Format(format, text);
        // Each entry is followed by the Unity stack trace at the moment it was written, which is
        // what ExportStackTrace saves.
        _stackTraceAllTXT += string.Format(format, text) + "\n" + StackTraceUtility.ExtractStackTrace();

        // Keeps only the tail of the on-screen text. Example: 10050 characters with a 10000 cap
        // drops the first 50. _consoleAllTXT keeps everything.
        if (GenericSingleton<ConsoleV>._instance.LogText.text.Length > GenericSingleton<ConsoleV>._instance.LogText.maxVisibleCharacters)
        {
            GenericSingleton<ConsoleV>._instance.LogText.text = GenericSingleton<ConsoleV>._instance.LogText.text.Substring(GenericSingleton<ConsoleV>._instance.LogText.text.Length - GenericSingleton<ConsoleV>._instance.LogText.maxVisibleCharacters);
        }
    }
    void ScrollDownCoroutine()
    {
        ConsoleScrollBar.value = 1;
    }

    /// <summary>
    /// Submits the current input. If a suggestion row is highlighted, its text replaces what was
    /// typed.
    /// </summary>
    public void OnPressEnter()
    {
        if (_historyIndex < 0)
        {
            InputField.text = PrevisionDiv.GetChild(Mathf.Abs(_historyIndex) - 1).GetComponent<TextMeshProUGUI>().text;
        }

        // Every '.' becomes ',' before parsing, so "SetUIAlpha 0.5" reaches the command as "0,5".
        string remappedInput = InputField.text.Replace('.', ',');
        InputField.text = "";

        _needReselect = true;

        // An empty submit still clears the field and triggers reselection, but it is neither
        // recorded nor executed.
        if (remappedInput.Length == 0) { return; }

        string[][] parsedInput = InputParser(remappedInput);
        // Stored after the dot-to-comma remap, so recalled history shows the remapped text.
        _history.Insert(0, remappedInput);
        WriteLog(remappedInput);


        CallBackHandler(parsedInput[0][0], parsedInput[1]);
    }

    /// <summary>
    /// Returns a jagged pair: [0] holds the single command name and [1] holds the remaining words.
    /// Example: "LoadLevel 1 3" gives [["LoadLevel"], ["1","3"]]. A bare name gives an empty
    /// argument array, and consecutive spaces produce empty-string arguments because Split keeps
    /// them.
    /// </summary>
    string[][] InputParser(string input)
    {
        string[][] output = new string[2][];
        string[] splitted = input.Split(' ');

        output[1] = new string[splitted.Length - 1];

        for (int i = 0; i < splitted.Length; i++)
        {
            if (i == 0)
            {
                output[0] = new string[1] { splitted[0] };
            }
            else
            {
                output[1][i - 1] = splitted[i];
            }
        }
        return output;
    }
    /// <summary>
    /// The name match ignores case, and the first match in _exposedMethods wins. The argument array
    /// is wrapped in an object[] so reflection passes it as the method's single string[] parameter.
    /// </summary>
    void CallBackHandler(string methodName, params string[] parameters)
    {
        MethodInfo methodFound = _exposedMethods.Find(a => a.Name.ToLower() == methodName.ToLower());
        if (methodFound == null)
        {
            WriteWarning("Function \"" + methodName + "\" was not found.");
            return;
        }
        methodFound.Invoke(this, new object[] { parameters });
    }
    /// <summary>
    /// Number of names that matched in the last ShowPrevision call. It limits how far Down can move
    /// into suggestions.
    /// </summary>
    int _methodsDisplayed = 0;
    /// <summary>
    /// Navigation cursor: positive values index history, 0 is the input field, and negative values
    /// index suggestion rows.
    /// </summary>
    int _historyIndex = 0;
    /// <summary>
    /// Suggests visible commands whose name starts with the input, ignoring case. A name exactly as
    /// long as the input is left out, since it is already complete. Example: "clear" leaves out
    /// Clear but keeps ClearHistory.
    /// </summary>
    public void ShowPrevision(string input)
    {
        if (input.Length == 0) { return; }

        List<string> methodsFound = new List<string>();
        for (int i = 0; i < _exposedMethods.Count; i++)
        {
            if (!_hiddenMethods.Contains(_exposedMethods[i]))
            {
                if (_exposedMethods[i].Name.ToLower().StartsWith(input.ToLower()) && _exposedMethods[i].Name.Length != input.Length)
                {
                    methodsFound.Add(_exposedMethods[i].Name);
                }
            }

        }

        _methodsDisplayed = methodsFound.Count;
        if (_methodsDisplayed == 0) { HideSelection(); return; }

        PrevisionDiv.GetComponent<CanvasGroup>().alpha = 1;

        // Fills only as many rows as exist; any matches beyond the child count are not shown.
        for (int i = 0; i < Mathf.Min(_methodsDisplayed, PrevisionDiv.childCount); i++)
        {

            PrevisionDiv.GetChild(i).GetComponent<TextMeshProUGUI>().text = methodsFound[i];
        }

        // Activates rows 1.._methodsDisplayed and hides the rest, walking from the last child down
        // to the first.
        for (int i = PrevisionDiv.childCount; i >= 1; i--)
        {
            PrevisionDiv.GetChild(i - 1).gameObject.SetActive(i <= _methodsDisplayed);
        }
    }

    public void HideSelection()
    {
        PrevisionDiv.GetComponent<CanvasGroup>().alpha = 0;
    }
    /// <summary>
    /// Non-null while RegisterOverTime is running; calling FloodLeaderboard again stops it.
    /// </summary>
    Coroutine FloodCoroutine = default;

    [ConsoleFunction(FunctionScope.Editor, true)]
    void FloodLeaderboard(string[] parameters)
    {
        if (FloodCoroutine != null)
        {
            Debug.Log("Stopping Level Flood");
            StopCoroutine(FloodCoroutine);
            FloodCoroutine = null;
            return;

        }

        Debug.Log("Starting the flood");
        FloodCoroutine = StartCoroutine(RegisterOverTime());
    }
    /// <summary>
    /// Ten times in a row: waits until the demo-player registration callback fires, then submits a
    /// time between 0.5 and 1.5 times the level's Stars[1] value, then pauses 0.25 s. It reads
    /// LevelManager.Instance, so it needs a loaded level.
    /// </summary>
    IEnumerator RegisterOverTime()
    {

        SO_Level targetLevel = LevelManager.Instance.LevelDataSO;

        bool isWaiting;
        for (int i = 0; i < 10; i++)
        {
            isWaiting = true;
            GenericSingleton<BrainCloudManager>.Instance.RegisterNewDemoPlayer(() =>
            {
                isWaiting = false;
            });
            yield return new WaitWhile(() => isWaiting);
            BrainCloudManager.SendTime(targetLevel, UnityEngine.Random.Range(.5f, 1.5f) * targetLevel.Stars[1]);
            yield return new WaitForSeconds(0.25f);
        }
        FloodCoroutine = null;
    }

    [ConsoleFunction(FunctionScope.None, true)]
    void Clear(string[] unused)
    {
        // Resets the on-screen and full console text. The stack-trace accumulation is kept.
        _consoleAllTXT = GenericSingleton<ConsoleV>._instance.LogText.text = "";
    }
    [ConsoleFunction(FunctionScope.None, true)]
    void ClearHistory(string[] unused)
    {
        _history.Clear();
        _historyIndex = 0;
        // With the index at 0, this puts focus back in the input field.
        ProcessHistory();
    }
    [ConsoleFunction(FunctionScope.None, true)]
    void ListCommands(string[] unused)
    {
        // Lists only what suggestions could show; hidden commands are left out.
        foreach (var v in _exposedMethods.Except(_hiddenMethods).ToArray())
        {
            WriteLog(v.Name);
        }
    }

    #region Player Data Path 

    /// <summary>
    /// Confirmation phrase that DownLoadAllPDP requires as its arguments.
    /// </summary>
    string _PDPneededPassWord = "oui";
    [ConsoleFunction(FunctionScope.Editor, true)]
    void TogglePlayerPath(string[] parameters)
    {
        if (!Application.isEditor)
        {
            WriteLog("This function only works in editor, that's for me (Kestrel) to see where players have trouble progressing.");
            return;
        }
        if (_loadingPDP) { WriteWarning("Already loading PlayerPaths, please wait until the loading is complete"); return; }

        if (parameters.Length < 2)
        {
            LevelManager currLevelInstanceManager = FindObjectOfType<LevelManager>();
            if (currLevelInstanceManager != null)
            {
                WriteLog("Found LevelInstanceManager");
                __internal__TogglePlayerPathAsync(currLevelInstanceManager.LevelDataSO.LevelUniqueID, !_isDisplayingPP);
            }
            else
            {
                WriteWarning("LevelInstanceManager not found, this function can only be called inside a level");
            }
            return;
        }

    }


    /// <summary>
    /// Saves the current session's data pack, then zips the CyberHook folder under
    /// persistentDataPath to the desktop. Slashes in the date are replaced by dashes because they
    /// cannot appear in a file name.
    /// </summary>
    void ExportPlaytestPackage(string[] unused)
    {
        PlayerDataPack.SaveSessionPDP();

        string directoryPath = Application.persistentDataPath + "/CyberHook";
        DirectoryInfo d = new DirectoryInfo(directoryPath);

        GenericSingleton<SaveLoadManager>.Instance.ZipPackFiles(
                Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "/",
                "CyberHook PlayTestPackage " + DateTime.Now.ToShortDateString().Replace('/', '-') + ".zip",
                null,
                new string[1] { d.FullName });
    }

    [ConsoleFunction(FunctionScope.Debug, true)]
    void UnlockAllLevels(string[] unused)
    {
        for (int i = 0; i < GenericSingleton<GameManager>.Instance.LevelPack.GetLevelListWithChildren.Count; i++)
        {
            var level = GenericSingleton<GameManager>.Instance.LevelPack.GetLevelListWithChildren[i];
            level.SerializedData.IsUnlocked = true;
            level.SerializedData.ProcessUnlock(level.Stars.Last() * 0.99f);
            level.SerializedData.Save();
            SaveLoadManager.SaveLevelData(level.SerializedData);
        }

        StageSelectPanel stageSelect = FindObjectOfType<StageSelectPanel>();
        if (stageSelect != null)
        {
            stageSelect.CheckAllDivLockedState();
            stageSelect.ProcessWholeNavigation();
        }
        Debug.Log("Unlocked all levels");
    }

    [ConsoleFunction(FunctionScope.Debug, true)]
    void SetLevelUnlocked(string[] parameters)
    {
        bool state;
        if (parameters[0] == "all")
        {
            if (bool.TryParse(parameters[1], out state))
            {
                GenericSingleton<GameManager>.Instance.SetAllLevelStates(state);
            }
            else
            {
                WriteWarning("Wrong 2# parameter");
            }
        }
        else
        {
            if (int.TryParse(parameters[0], out int worldIndex))
            {
                if (int.TryParse(parameters[1], out int levelIndex))
                {
                    if (bool.TryParse(parameters[2], out state))
                    {
                        GenericSingleton<GameManager>.Instance.LevelPack.GetLevel(worldIndex, levelIndex).SerializedData.IsUnlocked = state;
                        if (GenericSingleton<SaveLoadManager>.IsInstantiated)
                        {
                            SaveLoadManager.SaveLevelData(GenericSingleton<GameManager>.Instance.LevelPack.GetLevel(worldIndex, levelIndex).SerializedData);
                        }
                    }
                    else
                    {
                        WriteWarning("Could not parse " + parameters[2] + " as state");
                    }
                }
                else
                {
                    WriteWarning("Could not parse " + parameters[1] + " as levelIndex");
                }
            }
            else
            {
                WriteWarning("Could not parse " + parameters[0] + " as worldIndex");
            }
        }

        StageSelectPanel stageSelect = FindObjectOfType<StageSelectPanel>();
        if (stageSelect != null)
        {
            stageSelect.CheckAllDivLockedState();
        }
    }

    [ConsoleFunction(FunctionScope.Editor, true)]
    public void SaveLevelDataAsDevTime(string[] parameters)
    {
        LevelManager levelManager = FindObjectOfType<LevelManager>();
        if (levelManager == null)
        {
            Debug.LogWarning("This function can only be called inside a level");
            return;
        }

        Debug.Log("trying to set new devTime");
        levelManager.LevelDataSO.SerializedData.GetReplay((ReplayData replay) =>
        {
            if (replay == null)
            {
                Debug.LogError("Replay was null :/");
                return;
            }
            DevTime_SO.CreateFromReplay(replay);
        });
    }

    [ConsoleFunction(FunctionScope.Debug, true)]
    public void LoadLevel(string[] parameters)
    {
        if (parameters[0]?.ToLower() == "hub")
        {
            GenericSingleton<GameManager>.Instance.LevelPack.HubWorld.Launch(false, false);
            return;
        }

        if (int.TryParse(parameters[0], out int worldIndex))
        {
            if (int.TryParse(parameters[1], out int levelIndex))
            {
                SO_Level level = GenericSingleton<GameManager>.Instance.LevelPack.GetLevel(worldIndex, levelIndex);
                if (level == null)
                {
                    Debug.LogErrorFormat("Level {0}-{1} not found", worldIndex, levelIndex);
                    return;
                }
                if (!GenericSingleton<MainManager>.IsInstantiated)
                {
                    Debug.LogError("MainManager is not instantiated, wat ?");
                    return;
                }
                level.Launch(false, false);
                return;
            }
            WriteWarning("Could not parse " + parameters[1] + " as levelIndex");
            return;
        }
        WriteWarning("Could not parse " + parameters[0] + " as worldIndex");
    }

    [ConsoleFunction(FunctionScope.Debug, true)]
    public void InfiniteAirDash(string[] unused)
    {
        // Each call flips the flag, so calling it twice restores the previous state.
        ActiveCheats.InfiniteAirDash = !ActiveCheats.InfiniteAirDash;
        Debug.Log("Toggled InfiniteAirDash to => " + ActiveCheats.InfiniteAirDash);
    }

    [ConsoleFunction(FunctionScope.Debug, true)]
    public void God(string[] unused)
    {
        ActiveCheats.God = !ActiveCheats.God;
        Debug.Log("Toggled Godmode to => " + ActiveCheats.God);
    }

    [ConsoleFunction(FunctionScope.Editor, true)]
    public void PreventGlitchDestroy(string[] unused)
    {
        foreach (EyeGlitchAnimation glitch in FindObjectsOfType<EyeGlitchAnimation>())
        {
            glitch._destroyOnGet = false;
        }
    }

    [ConsoleFunction(FunctionScope.None, true)]
    public void FPSToggle(string[] unused)
    {
        // Update hides the counter on every frame while this flag is off.
        _isDisplayingFPS = !_isDisplayingFPS;
    }

    [ConsoleFunction(FunctionScope.Debug, true)]
    public void SetUIAlpha(string[] parameters)
    {
        if (parameters.Length < 1)
        {
            Debug.LogError("Need alpha value between 0 - 1");
            return;
        }
        if (float.TryParse(parameters[0], out float alpha))
        {
            if (alpha != Mathf.Clamp01(alpha))
            {
                Debug.LogError("Need alpha value between 0 - 1");
                return;
            }

            _isForcingUIAlpha = alpha != 1;
            _targetUIAlpha = alpha;
            ForceUIAlpha();
        }
        else
        {
            Debug.LogError("Could not parse alpha value");
        }
    }

    [ConsoleFunction(FunctionScope.Debug, true)]
    public void SetTimerAlpha(string[] parameters)
    {
        if (parameters.Length < 1)
        {
            Debug.LogError("Need alpha value between 0 - 1");
            return;
        }
        if (float.TryParse(parameters[0], out float alpha))
        {
            if (alpha != Mathf.Clamp01(alpha))
            {
                Debug.LogError("Need alpha value between 0 - 1");
                return;
            }

            _isForcingTimerAlpha = alpha != 1;
            _targetTimerAlpha = alpha;
            ForceTimerAlpha();
        }
        else
        {
            Debug.LogError("Could not parse alpha value");
        }
    }

    /// <summary>
    /// Set in Init and shared by the download and display commands.
    /// </summary>
    string _savePathPDPL = "";
    [ConsoleFunction(FunctionScope.Editor, true)]
    void ClearLocalPDP(string[] unused)
    {
        PlayerDataPack.ClearLocalPDP();
    }

    [ConsoleFunction(FunctionScope.Editor, true)]
    void DownLoadAllPDP(string[] safety)
    {
        if (string.Join(" ", safety) != _PDPneededPassWord)
        {
            Debug.LogWarning("You need to type \"" + _PDPneededPassWord + "\"  /// Just to be sure that you want to download everything");
            return;
        }
        if (_retrievingPDP) { Debug.Log("Already retrieving PDP, please wait"); return; }
        _retrievingPDP = true;
        Debug.Log("Starting retrieve");

        new LogEventRequest().SetEventKey("retrieve_all_PDP").Send(message =>
        {
            if (message.HasErrors) //its an error
            {
                Debug.LogError(message.Errors);
                _retrievingPDP = false;
                return;
            }
            else
            {
                Debug.Log("Got the uploadIds => " + message.ScriptData);
                StartCoroutine(
                    DownloadPDPCoroutine(message.ScriptData.GetStringList("uploadIDArray").ToArray()));
            }
        });
    }

    /// <summary>
    /// Downloads one pack at a time: each pass waits for the callback before starting the next.
    /// Packs that come back null are skipped, so the saved list can be shorter than the ID array.
    /// </summary>
    IEnumerator DownloadPDPCoroutine(string[] uploadID_array)
    {
        PDPList newPDPList = new PDPList();
        bool DLDone = false;
        for (int i = 0; i < uploadID_array.Length; i++)
        {
            Debug.Log("Downloading " + (i + 1) + "/" + uploadID_array.Length + " PDP. ");
            GenericSingleton<SaveLoadManager>.Instance.DownloadFileFromBC<PlayerDataPack>(uploadID_array[i], (downLoadedPack) =>
            {
                DLDone = true;
                if (downLoadedPack != null)
                {
                    newPDPList.StoredList.Add(downLoadedPack);
                }
            });

            yield return new WaitUntil(() => DLDone);
            DLDone = false;
        }
        Debug.Log("Download complete, saving data to => " + _savePathPDPL);
        GenericSingleton<SaveLoadManager>.Instance.SaveFileTo(_savePathPDPL, newPDPList);

        Debug.Log("<color=#99FF99><b>! Done !</b></color>\n ");
        Debug.Log("<color=#99FF99>You can now call <b>DisplayDownloadedPDPL</b></color>\n ");
        _retrievingPDP = false;
    }
    bool _retrievingPDP = false;

    [ConsoleFunction(FunctionScope.Editor, true)]
    void DisplayDownloadedPDPL(string[] parameters)
    {
        if (_retrievingPDP) { Debug.LogWarning("Calm your ass and wait for the download to finish."); return; }

        if (!File.Exists(_savePathPDPL))
        {
            Debug.LogWarning("NO PDPL found at " + _savePathPDPL);
            return;
        }

        PDPList data = GenericSingleton<SaveLoadManager>.Instance.OpenFile<PDPList>(_savePathPDPL);
        _pathToDisplay = new List<PlayerPathData>();
        LevelManager levelManager = FindObjectOfType<LevelManager>();
        if (levelManager == null) { Debug.LogError("This function needs to be called while inside a level."); return; }

        for (int i = 0; i < data.StoredList.Count; i++)
        {
            for (int j = 0; j < data.StoredList[i].StoredPlayerPathDataList.Count; j++)
            {
                if (data.StoredList[i].StoredPlayerPathDataList[j].UniqueLevelID == levelManager.LevelDataSO.LevelUniqueID)
                {
                    _pathToDisplay.Add(data.StoredList[i].StoredPlayerPathDataList[j]);
                }
            }
        }
        Debug.Log("Found " + _pathToDisplay.Count + " path to display");
        _isDisplayingPP = _pathToDisplay.Count != 0;
    }

    void ForceSendPDPToServer(string[] unused)
    {
        PlayerDataPack.SendPDPToServer();
    }

    [ConsoleFunction(FunctionScope.Editor, true)]
    void SetTargetFPS(string[] parameters)
    {
        int requestedFPS = -1;
        if (int.TryParse(parameters[0], out requestedFPS))
        {
            Application.targetFrameRate = requestedFPS;
            QualitySettings.vSyncCount = requestedFPS == -1 ? 1 : 0;
        }
    }

    [ConsoleFunction(FunctionScope.Debug, true)]
    void AllowDebugScreenShot(string[] unused)
    {
        if (!GenericSingleton<MainManager>.IsInstantiated)
        {
            Debug.LogWarning("No MainManager found, aborting command.");
            return;
        }
        if (GenericSingleton<MainManager>.Instance.GetComponent<ScreenShotTaker>() != null)
        {
            Debug.Log("MainManager already has a screenShotTaker component.");
            return;
        }

        GenericSingleton<MainManager>.Instance.gameObject.AddComponent<ScreenShotTaker>();
        Debug.Log("Added ScreenShotTaker component to the MainManager");
    }
    #endregion
    #region Te Quiero Puta Patate
    [ConsoleFunction(FunctionScope.Debug, true)]
    void SetStoryPhase(string[] parameters)
    {
        int arrayOffset = 0;
        if (parameters.Length > 1)
        {
            StoryKeys targetKey = StoryKeys.Main;
            // get storyKey
            {
                // Looks the name up in the enum's names, then takes the value at the same index.
                // This works because Enum.GetNames and Enum.GetValues return members in the same
                // order.
                int storyTargetIndex = Array.IndexOf(Enum.GetNames(typeof(StoryKeys)).ToArray(), parameters[arrayOffset]);

                if (storyTargetIndex != -1)
                {
                    targetKey = (StoryKeys)Enum.GetValues(typeof(StoryKeys)).GetValue(storyTargetIndex);
                    arrayOffset++;
                }
            }

            int parsedRequested = 0, parsedShown = 0;
            if (int.TryParse(parameters[arrayOffset], out parsedRequested))
            {
                arrayOffset++;
                if (int.TryParse(parameters[arrayOffset], out parsedShown))
                {
                    GenericSingleton<StoryManager>.Instance.GetTargetStoryProgression(targetKey).SetStoryRequestedNShown(
                        parsedRequested,
                        parsedShown);

                    Debug.Log($"Story set to => {targetKey} - {parsedRequested}/{parsedShown}");

                    // Only the story branch saves explicitly; the tutorial branch changes the
                    // loaded game data without saving.
                    OptionManager.SaveGameData();
                }
                else
                {
                    WriteError("Couldn't parse third parameter, Usage => SetStoryPhase (requested) (shown) [OR] SetStoryPhase (" + string.Join(",", (StoryKeys[])Enum.GetValues(typeof(StoryKeys))) + ") (requested) (shown)");
                }
            }
            else
            {
                WriteError("Couldn't parse second parameter, Usage => SetStoryPhase (requested) (shown) [OR] SetStoryPhase (" + string.Join(",", (StoryKeys[])Enum.GetValues(typeof(StoryKeys))) + ") (requested) (shown)");
            }

        }
        else
        {
            int parsedTut = 0;
            if (int.TryParse(parameters[arrayOffset], out parsedTut))
            {
                OptionManager.GameDataLoaded.TutorialPhaseDone = Mathf.Clamp(parsedTut, 0, 3);
            }
            else
            {
                WriteError("Couldn't parse first parameter, Usage => SetStoryPhase (TutorialPhaseDone)");
            }
        }
    }

    [ConsoleFunction(FunctionScope.Debug, true)]
    public void LaunchBoss(string[] phase)
    {
        string[] bossScene = new string[] { "HUB_IntroBoss", "BossPhase1", "BossPhase2", "BossPhase3", "Scene_Ending" };

        int targetIndex;

        if (phase.Length == 0 || !int.TryParse(phase[0], out targetIndex))
        {
            Debug.LogWarning("Couldn't parse boss phase, LaunchBoss should be followed by the index of the scene you want to load.");
            Debug.Log("Here's a list of indexes for boss loading:");
            bossScene.LogAll((index, a) => index.ToString() + " - " + a);

            return;
        }

        if (targetIndex == 0)
        {
            GenericSingleton<StoryManager>.Instance.GetSpecialStoryLevel(bossScene[targetIndex], StoryKeys.DLC_01)
                .Launch(true);

            return;
        }

        GenericSingleton<GameManager>.Instance.LevelPack.FindLevelWithScene(bossScene[targetIndex])
            .Launch(true);
    }
    [ConsoleFunction(FunctionScope.Debug, true)]
    void SetLevelSelectPhase(string[] parameters)
    {
        if (parameters.Length > 1)
        {
            if (int.TryParse(parameters[0], out int parsedRequested))
            {
                if (int.TryParse(parameters[1], out int parsedShown))
                {
                    OptionManager.GameDataLoaded.LevelSelectIndexRequested = parsedRequested;
                    OptionManager.GameDataLoaded.LevelSelectIndexShown = parsedShown;
                }
                else
                {
                    WriteError("Couldn't parse second parameter, Usage => SetLevelSelectPhase (requested) (shown)");
                }
            }
            else
            {
                WriteError("Couldn't parse first parameter, Usage => SetLevelSelectPhase (requested) (shown)");
            }

        }
        else
        {
            WriteError("Usage => SetLevelSelectPhase (requested) (shown)");
        }
    }
    [ConsoleFunction(FunctionScope.Debug, true)]
    void SetStars(string[] parameters)
    {
        // Passes the current unlocked star count together with the requested one to the shared
        // update routine for the main pack.
        if (int.TryParse(parameters[0], out int parsedRequested))
        {
            GameManager.UpdateStarCount(GenericSingleton<GameManager>.Instance.LevelPack, GameManager.GetStarsUnlocked(), parsedRequested);
        }
        else
        {
            WriteError("Usage => SetStars (starCount)");
        }
    }
    [ConsoleFunction(FunctionScope.Debug, true)]
    void SetStarsDLC(string[] parameters)
    {
        if (int.TryParse(parameters[0], out int parsedRequested))
        {
            GameManager.UpdateStarCount(GenericSingleton<GameManager>.Instance.LevelPack.GetChildPackWithTag(StoryKeys.DLC_01), GameManager.GetStarsUnlocked(), parsedRequested);
        }
        else
        {
            WriteError("Usage => SetStarsDLC (starCount)");
        }
    }
    /// <summary>
    /// Not tagged as a command. It joins all arguments back into one string before passing them on.
    /// </summary>
    void TestVibration(string[] parameters)
    {
        HidSixAxisSensor.PlayVibration(String.Join(" ", parameters));
    }

    [ConsoleFunction(FunctionScope.Debug, true)]
    void ForceStars(string[] unused)
    {
        ActiveCheats.ForceStarsDisplay = !ActiveCheats.ForceStarsDisplay;

        Debug.Log("Toggled ForceStarsDisplay to => " + ActiveCheats.ForceStarsDisplay);
    }
    [ConsoleFunction(FunctionScope.None, true)]
    void ChangeLanguage(string[] parameters)
    {
        if (GenericSingleton<LanguageManager>.IsInstantiated)
        {
            if (parameters.Length == 0)
            {
                Debug.LogWarning("Need to specify a locale. Valid locales are => " + string.Join(" - ", GenericSingleton<LanguageManager>.Instance.AvailableLocales));
                return;
            }

            string requestedLanguage = parameters[0];
            if (GenericSingleton<LanguageManager>.Instance.AvailableLocales.Contains(requestedLanguage))
            {
                GenericSingleton<LanguageManager>.Instance.LanguageKey = requestedLanguage;
                WriteLog("Language locale changed to => " + requestedLanguage);
            }
            else
            {
                Debug.LogWarning("Locale not defined in LanguageManager, valid locales are => " + string.Join(" - ", GenericSingleton<LanguageManager>.Instance.AvailableLocales));
            }
            return;
        }
        Debug.Log("LanguageManager is not instantiated, can't change locale");
    }

    [ConsoleFunction(FunctionScope.Editor, true)]
    public void ExportMissingTranslationKeys(string[] unused)
    {
        // Both export commands use consoleLogPath only as a check that this build writes a player
        // log.
        if (string.IsNullOrWhiteSpace(Application.consoleLogPath))
        {
            Debug.Log("Build doesn't seem to support console, can't export the file");
            return;
        }

        string tempPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "/TempConsole.txt";
        // Works on a temporary copy that is deleted right after reading, so the live log file is
        // never read directly.
        File.Copy(Application.consoleLogPath, tempPath);


        List<string> missingKeyList = new List<string>();

        string[] log = File.ReadAllLines(tempPath);

        File.Delete(tempPath);

        for (int i = 0; i < log.Length; i++)
        {
            // Matches two missing-translation message formats. Each one is stripped of markup and
            // quotes and reduced to "key;language", and duplicates are removed, producing one CSV
            // row per missing key.
            if (log[i].Contains(@"<color=#0B0>") && log[i].Contains("not found for language")
                || log[i].Contains(@"does not exist in the loaded Language"))
            {
                string miss = log[i].Replace(@"<color=#0B0>", "").Replace("</color>", "").Replace("Key ", "")
                    .Replace(" not found for language => ", ";").Replace("does not exist in the loaded Language CSV => ", ";").Replace("\"", "");

                if (!missingKeyList.Contains(miss))
                {
                    missingKeyList.Add(miss);
                }
            }

        }

        string exportPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "/Missing translation keys - " + SCENE.GetActiveScene().name + ".csv";
        File.WriteAllLines(exportPath, missingKeyList);
        Debug.Log("Written to => " + exportPath);
    }

    [ConsoleFunction(FunctionScope.None, true)]
    public void ExportConsole(string[] unused)
    {
        if (string.IsNullOrWhiteSpace(Application.consoleLogPath))
        {
            Debug.Log("Build doesn't seem to support console, can't export the file");
            return;
        }

        string exportPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "/Console_export.txt";
        // Writes the full, untrimmed console text, not the capped on-screen version.
        File.WriteAllText(exportPath, _consoleAllTXT);
        Debug.Log("Exported console to => " + exportPath);
    }

    [ConsoleFunction(FunctionScope.None, true)]
    public void ExportStackTrace(string[] unused)
    {
        File.WriteAllText(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "/StackTraceExport.txt", _stackTraceAllTXT);
    }
    [ConsoleFunction(FunctionScope.Debug, true)]
    void SkipLevel(string[] obj)
    {
        if (LevelManager.Instance != null)
        {
            LevelManager.Instance.SwitchLevel();
            return;
        }
        Debug.Log("You are not in a level, silly :P");

    }
    /// <summary>
    /// True from the start of PlayAllTopLevelRecords until the queue is empty or the batch is
    /// cancelled.
    /// </summary>
    bool _batchReplayInProgress;
    public bool IsBatchPlayingReplays => _batchReplayInProgress;

    [ConsoleFunction(FunctionScope.Debug, true)]
    public void PlayAllTopLevelRecords(string[] parameters)
    {
        if (_batchReplayInProgress)
        {
            Debug.LogError("Already playing all top replays");
            return;
        }
        if (!BrainCloudManager.IsReady)
        {
            Debug.LogError("Gamesparks manager is not ready, maybe try in a few seconds or cry on kestrel :p");
            return;
        }

        Debug.Log("Start loading all replays");
        _batchReplayInProgress = true;
        _tempBatchReplayList = new List<ReplayData>();
        _allReplaysIds = new List<string>();

        leaderboardInfoWaiting = replayDownloadWaiting = 0;

        for (int i = 0; i < GenericSingleton<GameManager>.Instance.LevelPack.GetWorldListWithChildren.Count; i++)
        {
            // Skips debug worlds and worlds hidden from stage select, as well as levels that are
            // hidden or do not record the player.
            if (GenericSingleton<GameManager>.Instance.LevelPack.GetWorldListWithChildren[i].DebugWorld
                || !GenericSingleton<GameManager>.Instance.LevelPack.GetWorldListWithChildren[i].DisplayOnStageSelect)
            {
                Debug.Log("Skipping world => " + GenericSingleton<GameManager>.Instance.LevelPack.GetWorldListWithChildren[i].WorldNameKey);
                continue;
            }

            for (int j = 0; j < GenericSingleton<GameManager>.Instance.LevelPack.GetWorldListWithChildren[i].GetInstantiatedLevelList.Count; j++)
            {
                if (!GenericSingleton<GameManager>.Instance.LevelPack.GetWorldListWithChildren[i].GetInstantiatedLevelList[j].DisplayOnStageSelect
                    || !GenericSingleton<GameManager>.Instance.LevelPack.GetWorldListWithChildren[i].GetInstantiatedLevelList[j].RecordPlayer)
                {
                    Debug.Log("Skipping level => " + GenericSingleton<GameManager>.Instance.LevelPack.GetWorldListWithChildren[i].GetInstantiatedLevelList[j].LevelNameKey);
                    continue;
                }
                {
                    leaderboardInfoWaiting++;

                    string leaderboardCode = BrainCloudManager.GetLBGlobalCode(GenericSingleton<GameManager>.Instance.LevelPack.GetWorldListWithChildren[i].GetInstantiatedLevelList[j].LevelUniqueID);
                    new LeaderboardDataRequest().SetLeaderboardShortCode(leaderboardCode).SetEntryCount(1).
                       Send((LeaderboardDataResponse response) =>
                       {
                           leaderboardInfoWaiting--;
                           if (response.HasErrors)
                           {
                               Debug.LogError(response.Errors.JSON);
                               return;
                           }
                           string levelID = response.LeaderboardShortCode.Substring(response.LeaderboardShortCode.LastIndexOf('.')
                               , (response.LeaderboardShortCode.Length - response.LeaderboardShortCode.LastIndexOf('.')) - 1);
                           foreach (var v in response.Data)
                           {
                               replayDownloadWaiting++;
                               _allReplaysIds.Add(v.GetStringValue("upload_record_id"));
                           }
                       });
                }
            }
        }

        StartCoroutine(BatchReplayPlayCoroutine());
    }

    /// <summary>
    /// Waits until every leaderboard reply has arrived, then downloads every replay and waits for
    /// all downloads. It sorts the replays by level index, queues them, and hooks the level events.
    /// </summary>
    IEnumerator BatchReplayPlayCoroutine()
    {
        Debug.Log("Waiting for leaderboard info => " + leaderboardInfoWaiting);

        yield return new WaitUntil(() => 0 == leaderboardInfoWaiting);

        Debug.Log("All leaderboards info retrieved");
        Debug.Log("________");

        Debug.Log("Loading all replays => " + replayDownloadWaiting);

        for (int j = 0; j < _allReplaysIds.Count; j++)
        {
            GenericSingleton<SaveLoadManager>.Instance.DownloadFileFromBC<ReplayData>(_allReplaysIds[j], OnReplayDownloadResponse);
        }

        yield return new WaitUntil(() => 0 == replayDownloadWaiting);
        Debug.Log("############");
        Debug.Log("All replays downloaded, starting batch display");

        // Orders playback by each replay's level index in the pack, so levels play in pack order.
        _tempBatchReplayList.Sort((replay1, replay2) =>
        {
            return GenericSingleton<GameManager>.Instance.LevelPack.GetLevelIndex(replay1.SingleLevelUniqueID).CompareTo(GenericSingleton<GameManager>.Instance.LevelPack.GetLevelIndex(replay2.SingleLevelUniqueID));
        });

        _batchReplayQueue = new Queue<ReplayData>(_tempBatchReplayList);
        _tempBatchReplayList.Clear();

        yield return new WaitForSecondsRealtime(1);

        // Removing each handler before adding it keeps one subscription even if a previous batch
        // left handlers attached.
        LevelManager.OnLevelEnd -= LoadNextBatchReplay;
        LevelManager.OnLevelEnd += LoadNextBatchReplay;
        LevelManager.OnPreInit -= OnLevelManagerPreInitBatchReplay;
        LevelManager.OnPreInit += OnLevelManagerPreInitBatchReplay;

        LoadNextBatchReplay();
    }
    /// <summary>
    /// Launches the level of the replay at the head of the queue without removing it;
    /// OnLevelManagerPreInitBatchReplay dequeues it once that level starts. When the queue is empty
    /// it unhooks both events, clears the replay state and returns to the main menu.
    /// </summary>
    void LoadNextBatchReplay()
    {
        if (_batchReplayQueue.Count == 0)
        {
            Debug.Log("All replays finished !");
            LevelManager.OnPreInit -= OnLevelManagerPreInitBatchReplay;
            LevelManager.OnLevelEnd -= LoadNextBatchReplay;
            _batchReplayInProgress = false;
            GameManager.ReplayDataActive = null;
            GameManager.IsInReplay = false;
            GenericSingleton<MainManager>.Instance.ChangeGameLevel("MainMenuScene", false);
            return;
        }

        ReplayData rd = _batchReplayQueue.Peek();
        GenericSingleton<GameManager>.Instance.LevelPack.GetLevelFromID(rd.SingleLevelUniqueID, 0)
            .Launch(false);
    }
    /// <summary>
    /// Runs before each level initialises, so the replay becomes active before the level reads it.
    /// </summary>
    void OnLevelManagerPreInitBatchReplay()
    {
        GameManager.ReplayDataActive = _batchReplayQueue.Dequeue();
        GameManager.IsInReplay = true;
    }
    /// <summary>
    /// Decrements the pending count whether or not the download succeeded, so the coroutine's wait
    /// still ends when some replays fail.
    /// </summary>
    void OnReplayDownloadResponse(ReplayData obj)
    {
        replayDownloadWaiting--;
        if (obj == null)
        {
            // Progress is worked out as total minus pending. Example: with 10 IDs and 7 still
            // pending, this reports 3/10.
            Debug.LogWarningFormat("Received null replay skipping {0}/{1}", _allReplaysIds.Count - replayDownloadWaiting, _allReplaysIds.Count);
            return;
        }

        _tempBatchReplayList.Add(obj);
        Debug.LogFormat("Loaded replay {0}/{1} => {2} - {3} - {4}",
            _allReplaysIds.Count - replayDownloadWaiting, _allReplaysIds.Count,
            obj.PlayerName.RichTextSubString(obj.PlayerName.RichTextLength()),
            obj.FinalTime,
            GenericSingleton<GameManager>.Instance.LevelPack.GetLevelFromID(obj.SingleLevelUniqueID, -1).LevelNameKey);

    }


    [ConsoleFunction(FunctionScope.Debug, true)]
    void CancelReplayBatch(string[] obj)
    {
        // Resets all batch state and unhooks the level events. StopAllCoroutines stops every
        // coroutine on this component, including any flood, PDP download or caret move that is
        // running.
        _batchReplayInProgress = false;
        _tempBatchReplayList?.Clear();
        _batchReplayQueue?.Clear();
        _allReplaysIds?.Clear();
        replayDownloadWaiting = 0;
        leaderboardInfoWaiting = 0;
        LevelManager.OnPreInit -= OnLevelManagerPreInitBatchReplay;
        LevelManager.OnLevelEnd -= LoadNextBatchReplay;

        StopAllCoroutines();
        Debug.Log("Stopped replay batch");
    }

    /// <summary>
    /// Pending leaderboard replies.
    /// </summary>
    int leaderboardInfoWaiting;
    /// <summary>
    /// Pending replay downloads.
    /// </summary>
    int replayDownloadWaiting;
    /// <summary>
    /// Head stays in place until the level's pre-init handler dequeues it.
    /// </summary>
    Queue<ReplayData> _batchReplayQueue;
    List<string> _allReplaysIds;
    List<ReplayData> _tempBatchReplayList;

    [ConsoleFunction(FunctionScope.Debug, true)]
    void SetReplayNameAlpha(string[] parameters)
    {

        if (parameters.Length < 1)
        {
            Debug.LogError("Need alpha value between 0 - 1");
            return;
        }
        if (float.TryParse(parameters[0], out float alpha))
        {
            if (alpha != Mathf.Clamp01(alpha))
            {
                Debug.LogError("Need alpha value between 0 - 1");
                return;
            }

            _isForcingReplayNameAlpha = alpha != 1;
            _targetReplayNameAlpha = alpha;
            ForceReplayNameAlpha();
        }
        else
        {
            Debug.LogError("Could not parse alpha value");
        }
    }

    [ConsoleFunction(FunctionScope.Debug, true)]
    void EnableSpecialAnimations(string[] obj)
    {
        ActiveCheats.ShowSpecialAnimations = !ActiveCheats.ShowSpecialAnimations;


        Debug.Log("Toggled special animations to => " + ActiveCheats.ShowSpecialAnimations);
    }

    [ConsoleFunction(FunctionScope.Debug, true)]
    void HideHands(string[] obj)
    {
        ActiveCheats.HideHands = !ActiveCheats.HideHands;
    }

    [ConsoleFunction(FunctionScope.None, true)]
    void ImportCustomLevel(string[] obj)
    {
        string[] p = StandaloneFileBrowser.OpenFilePanel("Load CyberHook Custom Level",
            "",
            new[] { new ExtensionFilter("CyberHook Custom Level", LevelExporter.LevelFileExtension) },
            false);

        if (p.Length == 0)
        {
            Debug.Log("Cancelled");
            return;
        }

        if (string.IsNullOrWhiteSpace(p[0])) { return; }

        LevelImporter.PrepareLevelLoading(p[0]);
        GenericSingleton<DebugManager>.Instance.Close();
    }

    [ConsoleFunction(FunctionScope.Editor, true)]
    void ImportCustomLevelBundle(string[] obj)
    {
        LevelImporter.LoadLevelFromBundle();
        GenericSingleton<DebugManager>.Instance.Close();
    }

    #region CHEATS

    [ConsoleFunction(FunctionScope.Editor, true)]
    void GiveWorldCollectible(string[] obj)
    {
        if (obj.Length != 0 && int.TryParse(obj[0], out int worldIndex))
        {
            GenericSingleton<GameManager>.Instance.LevelPack.GetWorldListWithChildren
            .Find(a => a.Index == worldIndex).GetInstantiatedLevelList
            .ForEach(a =>
            {
                OptionManager.GameDataLoaded.UnlockedCollectiblesID.Add(a.LevelUniqueID);
            });
            OptionManager.GameDataLoaded.UnlockedCollectiblesID = OptionManager.GameDataLoaded.UnlockedCollectiblesID.Distinct().ToList();
            OptionManager.GameDataLoaded.UnlockedCollectiblesID.ToArray().LogAll();
            OptionManager.GameDataLoaded.Save();
            GenericSingleton<GameManager>.Instance.LevelPack.GetWorldListWithChildren.ForEach(a => a.UpdateTimedUnlockableLevel());
        }
        else
        {
            Debug.LogWarning("Couldn't parse world index");
        }
    }
    [ConsoleFunction(FunctionScope.Editor, true)]
    void ClearWorldCollectible(string[] obj)
    {
        if (obj.Length != 0 && int.TryParse(obj[0], out int worldIndex))
        {
            GenericSingleton<GameManager>.Instance.LevelPack.GetWorldListWithChildren
            .Find(a => a.Index == worldIndex).GetInstantiatedLevelList
            .ForEach(a =>
            {
                Debug.Log("Remove " + a.LevelUniqueID);
                OptionManager.GameDataLoaded.UnlockedCollectiblesID.Remove(a.LevelUniqueID);
            });
            OptionManager.GameDataLoaded.UnlockedCollectiblesID = OptionManager.GameDataLoaded.UnlockedCollectiblesID.Distinct().ToList();
            OptionManager.GameDataLoaded.UnlockedCollectiblesID.ToArray().LogAll();
            OptionManager.GameDataLoaded.Save();
        }
        else
        {
            Debug.LogWarning("Couldn't parse world index");
        }
    }
    [ConsoleFunction(FunctionScope.None, false)]
    void NUMERODATABREACH(string[] obj)
    {
        Debug.Log("<size=30><color=#9F9>You're too late! I've fixed it! SHOULD HAVE BEEN HERE SOONER !</color></size>");
    }
    #endregion

    [ConsoleFunction(FunctionScope.Debug, true)]
    void ClearLevel(string[] obj)
    {
        if (!LevelManager.IsReady)
        {
            Debug.Log("Not in a level, can't skip :P");
            return;
        }

        float targetTime = LevelManager.Instance.LevelDataSO.Stars.Last() - 0.1f;
        if (obj.Length != 0)
        {
            if (float.TryParse(obj[0], out float parsedTime))
            {
                targetTime = parsedTime;
            }
        }
        LevelManager.Instance.TimeSinceStart = targetTime;
        LevelManager.Instance.EndLevel();
    }
    /// <summary>
    /// Time.time of the last accepted attempt; 0 means no attempt has been made yet.
    /// </summary>
    private static float _timeMailSent;
    /// <summary>
    /// Enforces a 5 s gap between attempts. The timestamp is stored before validation, so an
    /// attempt that fails validation also starts the wait. Returns true once the request is sent;
    /// the real outcome arrives later through onMailResolved.
    /// </summary>
    public static bool SendMail(string subject, string sender, string body, Action<bool> onMailResolved)
    {

        if (_timeMailSent > 0 && Time.time - _timeMailSent < 5)
        {
            Debug.LogError("Can't send mail, need to wait at least 5 seconds.");
            return false;
        }
        _timeMailSent = Time.time;
        try
        {
            if (string.IsNullOrWhiteSpace(body))
                throw new Exception("Mail body cannot be empty.");

            if (string.IsNullOrWhiteSpace(sender))
                throw new Exception("Email adress cannot be empty.");

            // Only checks that the text contains '@' and '.' somewhere, not a full address format.
            if (!sender.Contains("@") || !sender.Contains("."))
                throw new Exception("Email adress isn't valid.");
        }
        catch (Exception e)
        {
            Debug.LogError("Error sending mail => " + e.Message);
            return false;
        }

        BrainCloudManager.SendMail(sender, body, subject, (json, obj) =>
        {
            onMailResolved?.Invoke(true);
        },
        () => onMailResolved?.Invoke(false));

        return true;
    }

    /// <summary>
    /// Loads paths only when switching from off to on. Turning display off only clears the flag and
    /// keeps _pathToDisplay. If loading returns null, the flag stays unchanged.
    /// </summary>
    private async void __internal__TogglePlayerPathAsync(string levelID, bool active)
    {
        if (_isDisplayingPP != active && active)
        {
            _pathToDisplay = await __internal__SelectAllLevelPlayerPath(levelID);

            if (_pathToDisplay == null)
            {
                WriteError("Error, no _loadedPlayerPathData");
                return;
            }
        }

        _isDisplayingPP = active;
    }
    bool _loadingPDP = false;
    PlayerDataPack[] _loadedPlayerPathData;
    /// <summary>
    /// Raises _loadingPDP for the whole await, so TogglePlayerPath rejects new requests until it
    /// finishes.
    /// </summary>
    async Task __internal__LoadAllPDP()
    {
        _loadingPDP = true;
        _loadedPlayerPathData = await GenericSingleton<SaveLoadManager>.Instance.LoadAllPDP(10);
        WriteLog("Loaded " + _loadedPlayerPathData.Length + " packs");
        _loadingPDP = false;
    }
    /// <summary>
    /// Loads all packs, then keeps each path that matches levelID. Paths without a UniqueLevelID
    /// are matched by the world and level indices resolved from levelID instead.
    /// </summary>
    async Task<List<PlayerPathData>> __internal__SelectAllLevelPlayerPath(string levelID)
    {
        await __internal__LoadAllPDP();
        if (_loadedPlayerPathData == null) { return null; }

        WorldDetail level = GenericSingleton<GameManager>.Instance.LevelPack.GetWorldWithLevel(levelID);
        int worldIndex = level.Index;
        int levelIndex = level.GetLevelIndex(levelID);

        WriteLog("Selecting packs for level => " + levelID);
        List<PlayerPathData> output = new List<PlayerPathData>();
        for (int i = 0; i < _loadedPlayerPathData.Length; i++)
        {
            var requested = _loadedPlayerPathData[i].StoredPlayerPathDataList
                .Where(ppd => string.IsNullOrWhiteSpace(ppd.UniqueLevelID) ? ppd.WorldIndex == worldIndex && ppd.LevelIndex == levelIndex : ppd.UniqueLevelID == levelID);
            if (requested != null)
            {
                output.AddRange(requested.ToArray());
            }
        }
        WriteLog("Found " + output.Count + " paths");
        return output;

    }
    /// <summary>
    /// Removes the handler so log callbacks do not reach a destroyed console.
    /// </summary>
    private void OnDestroy()
    {
        Application.logMessageReceived -= LogHandler;

    }

    private void ClearTelocheCache(Scene notUsed, SCENE_MODE notUsedEither)
    {
        telocheCache = new Teloche[0];
    }
    /// <summary>
    /// Not tagged as a command. The scene-load hook is removed before being added again, so
    /// repeated calls keep one subscription. The cache matters because FindObjectsOfType skips
    /// inactive objects: without it, objects switched off here could not be found again to switch
    /// back on.
    /// </summary>
    public void ToggleTV(string[] unused)
    {

        SCENE.sceneLoaded -= ClearTelocheCache;
        SCENE.sceneLoaded += ClearTelocheCache;

        if (telocheCache.Length == 0)
        {
            telocheCache = FindObjectsOfType<Teloche>();
        }

        for (int i = 0; i < telocheCache.Length; i++)
        {
            telocheCache[i].gameObject.SetActive(!telocheCache[i].gameObject.activeSelf);
        }
    }
    #endregion
}
