/*
 * Drives the game's text pipeline end to end. The first test loads a language CSV into
 * LanguageManager and checks key lookup. The other two start a GameManager, build a dialog box
 * whose child text carries a DialogTextDisplay, and launch single-text lines made by Line. Frames
 * then advance while DialogInstance types characters; the tests read its CharacterCount and the
 * speaker's IsInDialog flag.
 */
using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class DialogTests : GameTest
{
    /// <summary>
    /// Builds a one-text line with no follow-ups. isBlocking makes the dialog hold after the line
    /// until Submit. endLineEvent names the event raised once typing ends, which an
    /// AnimationTriggerName with the same EventName can catch.
    /// </summary>
    private static DialogLine Line(DialogSpeaker speaker, string textKey, bool isBlocking, string endLineEvent = "")
    {
        DialogMonoLine line = ScriptableObject.CreateInstance<DialogMonoLine>();
        line.Speaker = speaker;
        line.LineTextKeys = new[] { new DialogLine.DialogTextLine(textKey, false, true, isBlocking) { EndLineEvent = endLineEvent } };
        line.NextLines = new DialogLine[0];
        return line;
    }

    [Fact]
    public void LanguageManager_TranslatesKeysOfACsvWithQuotedFieldsAndDoubledQuotes()
    {
        Language_SO language = ScriptableObject.CreateInstance<Language_SO>();
        // Rows in order: the header, a blank line, a quoted field holding a comma and doubled
        // quotes, a quoted field spanning a newline, and a key with no text column. Only the last
        // is expected to be left out.
        language.Text_CSV = new TextAsset("key,text\r\n\r\nGreeting,\"Hello, \"\"friend\"\"\"\r\nlines,\"one\ntwo\"\r\nlonely\r\n");
        GameObject managers = new GameObject("Managers");
        managers.SetActive(false);
        LanguageManager manager = managers.AddComponent<LanguageManager>();
        // Languages is private, so it is set through reflection while the object is inactive,
        // before the manager's start-up code reads it.
        typeof(LanguageManager).GetField("Languages", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(manager, new[] { language });
        managers.SetActive(true);

        // The key is asked in capitals against "Greeting" in the file, so the lookup is expected
        // to ignore case.
        Assert.Equal("Hello, \"friend\"", LanguageManager.Instance.QuickTranslate("GREETING"));
        Assert.Equal("one\ntwo", LanguageManager.Instance.QuickTranslate("lines"));
        Assert.False(language.KeyExists("lonely"));
    }

    // The game manager started, and a speaker without typing sounds.
    static DialogSpeaker StartManagersAndSpeaker()
    {
        GameObject managers = new GameObject("Managers");
        managers.SetActive(false);
        AddGameManager(managers, ScriptableObject.CreateInstance<Levelpack>());
        managers.SetActive(true);
        DialogSpeaker speaker = ScriptableObject.CreateInstance<DialogSpeaker>();
        // An empty array rather than null, so a speaker with no typing sounds is still valid.
        speaker.TypingSoundEvents = new DialogSpeaker.TypingData[0];
        return speaker;
    }

    [Fact]
    public void Dialog_OfTwoLines_HoldsOnTheBlockingLine_ThenTheSubmitTypesTheNextOneToItsEndEventAndCloses()
    {
        DialogSpeaker speaker = StartManagersAndSpeaker();
        DialogLine first = Line(speaker, "Hello", true);
        first.NextLines = new[] { Line(speaker, "Press <sprite=0> to go", false, "Done") };

        GameObject box = new GameObject("Dialog");
        GameObject textObject = new GameObject("Text", typeof(RectTransform));
        textObject.transform.SetParent(box.transform);
        TextMeshProUGUI text = textObject.AddComponent<TextMeshProUGUI>();
        textObject.AddComponent<DialogTextDisplay>();
        bool hasEnded = false;
        AnimationTriggerName trigger = box.AddComponent<AnimationTriggerName>();
        trigger.EventName = "Done";
        trigger.EventToTrigger = new UnityEvent();
        trigger.EventToTrigger.AddListener(() => hasEnded = true);
        DialogInstance dialog = box.AddComponent<DialogInstance>();
        dialog.StartingLine = first;

        dialog.LaunchDialog();
        // The blocking line is fully typed but must not close. The count of 5 below is
        // "Hello".Length.
        RunFrames(120);
        Assert.True(speaker.IsInDialog);
        Assert.Equal("Hello", text.text);
        Assert.Equal(5, dialog.CharacterCount);

        // The player's Submit ends the wait; the next line is typed out, not shown whole, up to its sprite and last letter.
        GameManager.ActiveRewiredPlayer.SetButton("Submit", true);
        // Two frames with the button held so that the dialog sees the press before it is released.
        RunFrames(2);
        GameManager.ActiveRewiredPlayer.SetButton("Submit", false);
        Assert.Equal("Press <sprite=0> to go", text.text);
        // Right after the switch the new text is in place, but only 0 to 2 characters have been
        // revealed, so it is being typed, not shown whole.
        Assert.InRange(dialog.CharacterCount, 0, 2);
        RunFrames(120);
        Assert.True(hasEnded);
        // TextMeshPro counts the <sprite=0> tag as one character, so a full reveal equals its
        // characterCount and not the raw string length.
        Assert.Equal(text.textInfo.characterCount, dialog.CharacterCount);
        Assert.False(speaker.IsInDialog);
    }

    [Fact]
    public void Dialog_PauseWrittenInTheLine_LastsItsTimeAlsoWhereTheSystemWritesDecimalsWithAComma()
    {
        System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
        // de-DE writes decimals with a comma, so reading "0.2" by the current culture would not
        // give 0.2. The test expects the pause to hold anyway.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            DialogSpeaker speaker = StartManagersAndSpeaker();
            GameObject box = new GameObject("Dialog");
            GameObject textObject = new GameObject("Text", typeof(RectTransform));
            textObject.transform.SetParent(box.transform);
            TextMeshProUGUI text = textObject.AddComponent<TextMeshProUGUI>();
            textObject.AddComponent<DialogTextDisplay>();
            DialogInstance dialog = box.AddComponent<DialogInstance>();
            dialog.StartingLine = Line(speaker, "Wait<link=\"Pause(0.2)\">!</link> now", false);

            // A fifth of a second's pause at the mark, then the rest is typed: all of it within the second.
            dialog.LaunchDialog();
            RunFrames(60);
            // "Wait! now".Length is 9: the link tags add no characters, so everything was revealed
            // after the 0.2 s pause.
            Assert.Equal("Wait! now".Length, dialog.CharacterCount);
        }
        finally
        {
            // Restored in finally, because CurrentCulture is process-wide and later tests would
            // otherwise run under de-DE.
            System.Globalization.CultureInfo.CurrentCulture = culture;
        }
    }
}
