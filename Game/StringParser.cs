/*
 * Keeps a TextMeshPro label translated from a localisation key. Start resolves the key, using the
 * label's own text when the key is blank, then subscribes to language changes and translates at
 * once if the language manager exists. Each translation can swap in a per-language font, formats
 * the key through a TranslatedString that holds positional values, and rebuilds the parent layout.
 * UpdateVariable stores a value but shows the text as it was last built, so the new value appears
 * only from the next translation.
 */
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StringParser : MonoBehaviour
{
    /// <summary>
    /// A key of "-" turns translation off. The _text_update_ marker waits for the label text to
    /// change once, then adopts that text as the key without translating or subscribing.
    /// </summary>
    [Header("Localisation"), SerializeField, Tooltip("Set as \"-\" to prevent localisation.\nSet as _text_update_ to update with the text value.")]
    private string _localisationKey = "-";
    /// <summary>
    /// Index into the language's CustomFonts. The value -1 keeps the current font, and an index
    /// past the end of the array is ignored.
    /// </summary>
    [SerializeField] private int CustomFontIndex = -1;

    public TextMeshProUGUI TargetTextField;
    private string _textUpdateCache = "";
    private const string TEXT_UPDATE_STRING = "_text_update_";
    private bool _forceTextUpdate;
    private UnityEngine.UI.LayoutGroup _parentLayoutGroup;
    private TranslatedString _translatedString = new TranslatedString("");

    private bool _keyIsValid;
    public bool KeyIsValid => _keyIsValid;

    void Awake()
    {
        _parentLayoutGroup = GetComponentInParent<UnityEngine.UI.LayoutGroup>();

        if (TargetTextField == null)
            TargetTextField = GetComponent<TextMeshProUGUI>();

        if (TargetTextField == null)
        {
            Debug.LogWarning("StringParser has no TextMeshProUGUI Reference !");
            this.enabled = false;
            return;
        }

        // This comparison runs before Start trims the key, so the marker must match exactly, with
        // no surrounding spaces.
        _forceTextUpdate = _localisationKey == TEXT_UPDATE_STRING;
        // Snapshot of the authored text, which lets Update spot the first change made after Awake.
        _textUpdateCache = TargetTextField.text;
    }

    void Start()
    {
        if (string.IsNullOrWhiteSpace(_localisationKey))
            _localisationKey = TargetTextField.text;

        _localisationKey = _localisationKey.Trim();
        _translatedString = new TranslatedString(_localisationKey);
        if (_localisationKey != "-" && !_forceTextUpdate)
        {
            LanguageManager.OnLanguageChanged += Translate;

            if (LanguageManager.IsInstantiated)
                Translate(LanguageManager.Instance.GetActiveLanguage());
        }
    }

    private void Update()
    {
        if (_forceTextUpdate && TargetTextField.text != _textUpdateCache)
        {
            _localisationKey = TargetTextField.text;
            _forceTextUpdate = false;
        }
    }

    public void SetLocalisationKey(string newKey)
    {
        SetLocalisationKey(newKey, true);
    }

    public void SetLocalisationKey(string newKey, bool autoTranslate)
    {
        _localisationKey = newKey;

        // Removing the handler before adding it stops repeated calls from stacking duplicate
        // handlers. Without a language manager the key is only stored.
        if (LanguageManager.IsInstantiated & autoTranslate)
        {
            LanguageManager.OnLanguageChanged -= Translate;
            LanguageManager.OnLanguageChanged += Translate;
            Translate(LanguageManager.Instance.GetActiveLanguage());
        }
    }

    public void TranslateWithOwnText()
    {
        _localisationKey = TargetTextField.text;
        Translate(LanguageManager.Instance.GetActiveLanguage());
    }

    public void TranslateWithCustomLanguage(Language_SO customLanguage)
    {
        Translate(customLanguage);
    }
    
    private void Translate(Language_SO newLanguage)
    {
        // An empty key returns before the font swap as well.
        if (_localisationKey.Length == 0) { return; }
        
        if (CustomFontIndex > -1 && newLanguage.CustomFonts.Length > CustomFontIndex)
            TargetTextField.font = newLanguage.CustomFonts[CustomFontIndex];

        _translatedString._localisationKey = _localisationKey;
        
        // A missing key leaves the label text and layout alone, although the font may already have
        // changed.
        if (newLanguage.KeyExists(_localisationKey))
        {
            TargetTextField.text = _translatedString.Translate(newLanguage);
            _keyIsValid = _translatedString.KeyIsValid;

            // Rebuilds now so that the layout group fits the new text in this frame rather than
            // later.
            if (_parentLayoutGroup != null)
                UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(_parentLayoutGroup.GetComponent<RectTransform>());
        }
        else
        {
            _keyIsValid = false;
        }
    }

    public void ForceText(string text)
    {
        _translatedString.StringValue = text;
        TargetTextField.text = _translatedString.StringValue;
    }

    public void UpdateVariable(int valueIndex, string newValue)
    {
        _translatedString.UpdateIntegratedValue(valueIndex, newValue);
        TargetTextField.text = _translatedString.ToString();
    }

    public void UpdateLocalisationKeyFromContent()
    {
        if (LanguageManager.IsInstantiated)
        {
            // Adopts the label text as the key only when the active language has it, so plain text
            // is left untouched.
            if (LanguageManager.Instance.GetActiveLanguage().KeyExists(TargetTextField.text))
            {
                _localisationKey = TargetTextField.text;
                Translate(LanguageManager.Instance.GetActiveLanguage());
            }
        }
    }

    private void OnDestroy()
    {
        LanguageManager.OnLanguageChanged -= Translate;
    }
}

/// <summary>
/// Holds one key, the values substituted into its translation, and the last formatted result in a
/// reused StringBuilder.
/// </summary>
[System.Serializable]
public class TranslatedString
{
    private bool _keyIsValid;

    public bool KeyIsValid => _keyIsValid;

    private StringBuilder _stringBuilder = new StringBuilder(300);
    public string _localisationKey;
    private List<string> _integratedValues = new List<string>();

    public string StringValue
    {
        get => _stringBuilder.ToString();
        set
        {
            _stringBuilder.Clear();
            _stringBuilder.Append(value);
        }
    }

    public TranslatedString(string newLocalisationKey = "") { _localisationKey = newLocalisationKey; }

    public string Translate()
    {
        if (LanguageManager.IsInstantiated)
            return Translate(LanguageManager.Instance.GetActiveLanguage());

        return StringValue;
    }

    public string Translate(Language_SO targetLanguage_SO)
    {
        // With no language, the raw key is returned and the stored text and validity are left as
        // they were.
        if (targetLanguage_SO == null)
            return _localisationKey;

        _stringBuilder.Clear();

        if (targetLanguage_SO.KeyExists(_localisationKey))
        {
            // Values fill the pattern's slots by position. For example, the pattern "{0} of {1}"
            // with the values 3 and 5 gives "3 of 5".
            try
            {
                _stringBuilder.AppendFormat(targetLanguage_SO.GetTranslatedKey(_localisationKey), _integratedValues.ToArray());
            }
            catch (System.FormatException)
            {
                // Until every slot has a value, the pattern is shown as it is.
                _stringBuilder.Clear();
                _stringBuilder.Append(targetLanguage_SO.GetTranslatedKey(_localisationKey));
            }
            _keyIsValid = true;
        }
        else
        {
            _keyIsValid = false;
            Debug.LogFormat("Key <color=#0B0>{0}</color> not found for language => {1}", _localisationKey, targetLanguage_SO.LanguageKey);
            // A missing key becomes the format pattern itself, so any placeholders in it still
            // take the values.
            _stringBuilder.AppendFormat(_localisationKey, _integratedValues.ToArray());
        }

        return StringValue;
    }

    public void UpdateIntegratedValue(int index, string value)
    {
        if(string.IsNullOrWhiteSpace(StringValue))
            Debug.LogWarning("Updating value of untranslated string");

        // Pads with null slots up to the index. For example, with one value stored, index 3 adds
        // three slots, giving slots 0 to 3. The null slots format as empty text.
        if (index > _integratedValues.Count - 1)
            _integratedValues.AddRange(new string[index - _integratedValues.Count + 1]);

        _integratedValues[index] = value;
    }

    public void ClearIntegratedValues()
    {
        _integratedValues.Clear();
    }

    public override string ToString()
    {
        return StringValue;
    }
}
