/*
 * Each test starts from a managers object (save, game and language managers, with "en" and "fr"
 * locales) and a debug canvas holding DebugManager and the console with its child UI parts. Tests
 * open the console with a key press, then Submit types a command, presses Return and returns only
 * the log text that the command added. Between them, the tests cover a working command, warnings
 * for bad input, the export to the desktop and the preview command list.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// The debug console: opened by its key, a command typed in its input field and submitted with Return.
public class ConsoleTests : GameTest
{
    /// <summary>
    /// Built in the constructor; the tests read its open state, input field and log through it.
    /// </summary>
    private readonly ConsoleV _console;

    /// <summary>
    /// UI components need a RectTransform, so the child is created with one before T is added.
    /// </summary>
    private static T Child<T>(GameObject parent) where T : Component
    {
        GameObject child = new GameObject(typeof(T).Name, typeof(RectTransform));
        child.transform.SetParent(parent.transform);
        return child.AddComponent<T>();
    }

    private static Language_SO Language(string key)
    {
        Language_SO language = ScriptableObject.CreateInstance<Language_SO>();
        language.LanguageKey = key;
        return language;
    }

    // The managers scene (game and language managers) and the debug canvas: DebugManager over the console's objects.
    public ConsoleTests()
    {
        // Created inactive so the components and fields set below are in place before the objects
        // are activated and their components start.
        GameObject managers = new GameObject("Managers");
        managers.SetActive(false);
        managers.AddComponent<SaveLoadManager>();
        AddGameManager(managers, ScriptableObject.CreateInstance<Levelpack>());
        Set(managers.AddComponent<LanguageManager>(), "Languages", new[] { Language("en"), Language("fr") });
        new GameObject("EventSystem").AddComponent<EventSystem>();

        GameObject debug = new GameObject("Debug", typeof(Canvas), typeof(CanvasGroup), typeof(ScrollRect));
        debug.SetActive(false);
        debug.AddComponent<DebugManager>();
        _console = debug.AddComponent<ConsoleV>();
        _console.InputField = Child<TMP_InputField>(debug);
        _console.PrevisionDiv = Child<CanvasGroup>(debug).transform;
        _console.FPSCounter = Child<TextMeshProUGUI>(debug);
        _console.LogText = Child<TextMeshProUGUI>(debug);
        _console.Layout = Child<VerticalLayoutGroup>(debug);
        managers.SetActive(true);
        debug.SetActive(true);
        // Two frames let the managers and the console finish starting before a test runs.
        RunFrames(2);
    }

    /// <summary>
    /// The key is down for one frame and up for the next, so the game sees a single press.
    /// </summary>
    private static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        RunFrames(1);
        Input.SetKey(key, false);
        RunFrames(1);
    }

    private string Submit(string command)
    {
        // The log's length is taken before typing, so the Substring returns only this command's
        // output. If the log held 40 characters, the answer starts at index 40.
        int start = _console.LogText.text.Length;
        Input.Type(command);
        RunFrames(1);
        Press(KeyCode.Return);
        return _console.LogText.text.Substring(start);
    }

    [Fact]
    public void Command_TypedInTheOpenedConsole_RunsAndPrintsItsAnswer()
    {
        Assert.False(_console.IsOpen);
        Press(KeyCode.Tilde);
        Assert.True(_console.IsOpen);
        Assert.Same(_console.InputField.gameObject, EventSystem.current.currentSelectedGameObject);

        // The answer is a newline, the echoed command, then the reply line.
        Assert.Equal("\nchangeLanguage fr\nLanguage locale changed to => fr", Submit("changeLanguage fr"));
        Assert.Equal("fr", LanguageManager.Instance.LanguageKey);
        Assert.Equal("", _console.InputField.text);

        Press(KeyCode.Escape);
        Assert.False(_console.IsOpen);
        // With the console closed, the typed command adds nothing to the log.
        Assert.Equal("", Submit("Clear"));

        Press(KeyCode.BackQuote); // the same key, as most keyboards report it
        Assert.True(_console.IsOpen);
    }

    [Theory]
    [InlineData("Nope 1", "Function \"Nope\" was not found.")]
    [InlineData("LoadLevel 0 0", "Function \"LoadLevel\" was not found.")]
    [InlineData("ChangeLanguage", "Need to specify a locale. Valid locales are => en - fr")]
    [InlineData("ChangeLanguage de", "Locale not defined in LanguageManager, valid locales are => en - fr")]
    public void UnknownCommandsAndWrongArguments_AreAnsweredWithAWarning_AndChangeNothing(string command, string answer)
    {
        Press(KeyCode.Tilde);
        // Warnings are wrapped in a colour tag and follow the echoed command, so only the ending
        // is compared.
        Assert.EndsWith("<color=#FFD800>" + answer + "</color>", Submit(command));
        Assert.Equal("en", LanguageManager.Instance.LanguageKey);
    }

    // The player has a log file: the console exports what it shows to the user's desktop.
    [Fact]
    public void ExportConsole_WritesTheConsoleToTheDesktop()
    {
        Press(KeyCode.Tilde);
        Submit("changeLanguage fr");
        // The export is written to the Desktop folder under the test's Folder, which must exist
        // first.
        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Folder, "Desktop"));
        Assert.Contains("Exported console to", Submit("ExportConsole"));
        Assert.Contains("Language locale changed to => fr", System.IO.File.ReadAllText(System.IO.Path.Combine(Folder, "Desktop", "Console_export.txt")));
    }

    [Fact]
    public void ListCommands_ShowsOnlyTheReleaseCommandsInPreview()
    {
        Press(KeyCode.Tilde);
        string help = Submit("ListCommands");
        Assert.Contains("\nChangeLanguage\n", help);
        Assert.Contains("\nImportCustomLevel", help);
        // LoadLevel is absent from the preview, just as submitting it gets the "not found" answer.
        Assert.DoesNotContain("LoadLevel", help);
        Assert.DoesNotContain("NUMERODATABREACH", help);
    }
}
