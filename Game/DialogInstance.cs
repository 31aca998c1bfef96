/*
 * Plays a chain of dialog lines in its box. LaunchDialog opens the box and plays from StartingLine:
 * each text line of each DialogLine is translated with the integrated values filled in, typed
 * through the child DialogTextDisplay at the speaker's pace (Submit completes a skippable line or
 * turns a page), and its end-line event launched; a blocking line then waits for Submit. The chain
 * follows NextLine and closes the box at its end. Sequences can stop and resume the typing, pause
 * it, skip to the next line, and close and reopen the box while the chain waits; OnOpenComplete is
 * raised once the box has opened. Everything runs on unscaled time.
 */
using System.Collections;
using RichTextSubstringHelper;
using UnityEngine;
using UnityEngine.Events;

public class DialogInstance : MonoBehaviour
{
    [System.Serializable]
    public class DialogEvents
    {
        public UnityEvent OnOpenComplete = new UnityEvent();
    }

    [SerializeField] private DialogLine _startingLine;
    [Tooltip("Time the box takes to open, in seconds")]
    public float OpenDuration = 0.3f;
    public bool AllowEvents = true;
    public CustomShaker BoxShaker;
    public ShakePack BoxShakes;
    public DialogEvents _dialogEvents = new DialogEvents();

    private DialogTextDisplay _textDisplay;
    private Animator _animator;
    private TranslatedString _translatedString = new TranslatedString();
    private Coroutine _dialogCoroutine;
    private DialogLine _activeLine;
    private string _pageText = "";
    private float _characterProgress;
    private bool _isOpen;
    private bool _isDisplayStopped;
    private bool _skipLine;

    public DialogLine StartingLine
    {
        get { return _startingLine; }
        set { _startingLine = value; }
    }
    /// <summary>
    /// Before any line has played, this falls back to the starting line's speaker, so a starting
    /// line must be set.
    /// </summary>
    public DialogSpeaker ActiveSpeaker => (_activeLine != null ? _activeLine : _startingLine).Speaker;
    /// <summary>
    /// Progress is fractional and truncated here: 12.7 characters typed reads as 12.
    /// </summary>
    public int CharacterCount => (int)_characterProgress;
    public bool IsPaused { get; set; }

    /// <summary>
    /// GetButtonDown is true only in the frame the button goes down, and the press is ignored while
    /// the box is closed or the dialog paused.
    /// </summary>
    private bool SubmitPressed => _isOpen && !IsPaused && GameManager.ActiveRewiredPlayer != null && GameManager.ActiveRewiredPlayer.GetButtonDown("Submit");

    private void Awake()
    {
        _animator = GetComponent<Animator>();
        _textDisplay = GetComponentInChildren<DialogTextDisplay>(true);
        _textDisplay.Init();
    }

    public void LaunchDialog()
    {
        OpenDialog();
        StartDialog();
    }

    public void OpenDialog()
    {
        if (_animator != null)
        {
            _animator.SetBool("Open", true);
        }
        StartCoroutine(OpenCoroutine());
    }

    private IEnumerator OpenCoroutine()
    {
        // The box counts as open only after OpenDuration real seconds; PlayDialog waits for this
        // before typing.
        yield return new WaitForSecondsRealtime(OpenDuration);
        _isOpen = ActiveSpeaker.IsInDialog = true;
        _dialogEvents.OnOpenComplete.Invoke();
    }

    public void CloseDialog()
    {
        if (_animator != null)
        {
            _animator.SetBool("Open", false);
        }
        // Closing also stops the speaker's mouth.
        _isOpen = ActiveSpeaker.IsInDialog = ActiveSpeaker.IsSpeaking = false;
    }

    public void StartDialog()
    {
        // Only one chain runs at a time; relaunching stops the old one, and the flags are cleared
        // so a skip or stop left from it does not leak into the new chain.
        if (_dialogCoroutine != null)
        {
            StopCoroutine(_dialogCoroutine);
        }
        _skipLine = _isDisplayStopped = IsPaused = false;
        _dialogCoroutine = StartCoroutine(PlayDialog());
    }

    public void ForceNextLine()
    {
        // Skips only the current text line, including its end-line event, closing expression and
        // pauses; PlayTextLine clears the flag at its end.
        _skipLine = true;
    }

    public void StopTextDisplay()
    {
        _isDisplayStopped = true;
    }

    public void ResumeTextDisplay()
    {
        _isDisplayStopped = false;
    }

    public void SetCharacterCount(int characterCount, bool switchPage)
    {
        // Typing resumes from this count on the next frame, as progress is read from this field.
        _characterProgress = characterCount;
        _textDisplay.SetTextCharacterCount(characterCount, switchPage);
    }

    public void Shake(string shakeName)
    {
        BoxShaker.Shake(BoxShakes.GetShakeData(shakeName));
    }

    public void UpdateIntegratedValue(int index, string value)
    {
        _translatedString.UpdateIntegratedValue(index, value);
    }

    private IEnumerator PlayDialog()
    {
        while (!_isOpen)
        {
            yield return null;
        }
        for (DialogLine line = _startingLine; line != null; line = line.NextLine)
        {
            // The outgoing speaker is cleared before _activeLine changes, so when the speaker
            // changes the in-dialog flag moves to the new one.
            ActiveSpeaker.IsInDialog = false;
            _activeLine = line;
            ActiveSpeaker.IsInDialog = _isOpen;
            for (int i = 0; i < line.LineTextKeys.Length; i++)
            {
                yield return PlayTextLine(line, line.LineTextKeys[i]);
            }
        }
        // Cleared before closing, so a later StartDialog does not stop a finished coroutine.
        _dialogCoroutine = null;
        CloseDialog();
    }

    private IEnumerator PlayTextLine(DialogLine line, DialogLine.DialogTextLine textLine)
    {
        DialogSpeaker speaker = line.Speaker;
        if (textLine.IN_FacialExpression != FacialExpression.None)
        {
            speaker.ActiveFacialExpression = textLine.IN_FacialExpression;
        }

        _translatedString._localisationKey = textLine.TextKey;
        string text = _translatedString.Translate(LanguageManager.IsInstantiated ? LanguageManager.Instance.GetActiveLanguage() : null);
        // An additive line is appended to the page and keeps the display indexes and progress, so
        // typing continues where the previous line stopped.
        _pageText = textLine.IsAdditive ? _pageText + text : text;
        if (!textLine.IsAdditive)
        {
            _textDisplay.ResetTextIndexes();
            _characterProgress = 0f;
        }
        _textDisplay.DialogTextUpdate(line, _pageText);

        int length = _pageText.RichTextLength();
        // Without a LanguageManager the key "en" is used; a language missing from the speaker's
        // table gets a multiplier of 1.
        if (!speaker.LanguageSpeedMultiplier.TryGetValue(LanguageManager.IsInstantiated ? LanguageManager.Instance.LanguageKey : "en", out float languageMultiplier))
        {
            languageMultiplier = 1f;
        }
        // Characters per second. With CharactersPerDelay 2 and a delay of 0.05, speed is 40; a
        // delay of 0 is clamped to 0.016, giving 125.
        float typingSpeed = speaker.CharactersPerDelay / Mathf.Clamp(speaker.CharactersDisplayDelay, 0.016f, 100f) * textLine.TextSpeedMultiplier * languageMultiplier;

        speaker.IsSpeaking = textLine.MouthMove;
        while (_characterProgress < length && !_skipLine)
        {
            // A Submit frame never advances the typing: it first resumes stopped text, otherwise
            // it completes a skippable line, and on a non-skippable line it is ignored.
            if (SubmitPressed)
            {
                if (_isDisplayStopped)
                {
                    ResumeTextDisplay();
                }
                else if (textLine.IsSkippable)
                {
                    _textDisplay.EndLineSkip = true;
                    _characterProgress = length;
                    _textDisplay.DialogProgress(line, length);
                }
            }
            else if (!_isDisplayStopped && !IsPaused)
            {
                // At 40 characters per second and 60 fps this adds about 0.67 per frame, capped at
                // the full length.
                _characterProgress = Mathf.Min(_characterProgress + typingSpeed * Time.unscaledDeltaTime, length);
                _textDisplay.DialogProgress(line, CharacterCount);
            }
            yield return null;
        }
        speaker.IsSpeaking = false;

        // A skipped line fires no end-line event, sets no closing expression and does not wait.
        if (!_skipLine)
        {
            if (AllowEvents && !string.IsNullOrWhiteSpace(textLine.EndLineEvent))
            {
                _textDisplay.LaunchTargetEvent(textLine.EndLineEvent);
            }
            if (textLine.OUT_FacialExpression != FacialExpression.None)
            {
                speaker.ActiveFacialExpression = textLine.OUT_FacialExpression;
            }
            for (float eT = 0f; eT < textLine.PauseOnComplete && !_skipLine; eT += Time.unscaledDeltaTime)
            {
                yield return null;
            }
            // A non-blocking line continues once it is neither stopped nor paused; a blocking one
            // also needs Submit, which SubmitPressed refuses while paused or closed.
            while (!_skipLine && (_isDisplayStopped || IsPaused || textLine.IsBlocking && !SubmitPressed))
            {
                yield return null;
            }
            if (textLine.IsBlocking && !_skipLine)
            {
                yield return null; // the Submit that ended the wait is not seen again by the next line
            }
        }
        // Reset here so the next text line types normally.
        _skipLine = false;
    }
}
