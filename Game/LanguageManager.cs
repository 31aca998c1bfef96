/*
 * Maps language keys to language assets and announces the active language through the static
 * OnLanguageChanged delegate. Init fills the dictionary and announces the default key "en".
 * Setting LanguageKey changes the language only for a key already loaded and raises the delegate
 * again.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class LanguageManager : GenericSingleton<LanguageManager>
{
	[SerializeField] private Language_SO DefaultLanguage;
	[SerializeField] private Language_SO[] Languages;

	public string LanguageKey
	{
		get { return __INTERNAL__LanguageKey; }
		set
		{
			// Setting the current key again does nothing and raises no event.
			if (__INTERNAL__LanguageKey != value)
			{
				if (!_languagesDico.ContainsKey(value))
				{
					Debug.LogErrorFormat("LanguageKey {0} does not exist in the LanguageDictionnary! (no CSV loaded with this LanguageKey)", value);
					return;
				}

				__INTERNAL__LanguageKey = value;
				OnLanguageChanged?.Invoke(_languagesDico[__INTERNAL__LanguageKey]);
			}
		}
	}
	private string __INTERNAL__LanguageKey = "en";

	private Dictionary<string, Language_SO> _languagesDico = new Dictionary<string, Language_SO>();

	public List<string> AvailableLocales
	{
		// Builds a new list on each read.
		get { return _languagesDico.Keys.ToList(); }
	}

	/// <summary>
	/// Static, so listeners can subscribe before the singleton exists.
	/// </summary>
	public static ChangeLanguageDelegate OnLanguageChanged;

	protected override void Init()
	{
		for (int i = 0; i < Languages.Length; i++)
		{
			// Dictionary.Add throws on a duplicate key, so each language asset needs a distinct
			// key.
			_languagesDico.Add(Languages[i].LanguageKey, Languages[i]);
		}

		// Requires an entry for the starting key "en", otherwise the indexer throws.
		OnLanguageChanged?.Invoke(_languagesDico[__INTERNAL__LanguageKey]);
	}

	public Language_SO GetActiveLanguage()
	{
		if (!_languagesDico.ContainsKey(__INTERNAL__LanguageKey))
		{
			Debug.LogWarningFormat("LanguageKey {0} does not exist in the LanguageDictionnary! (no CSV loaded with this LanguageKey)\nReturning Default language.", __INTERNAL__LanguageKey);
			return DefaultLanguage;
		}

		return _languagesDico[__INTERNAL__LanguageKey];
	}
	public Language_SO GetLanguage(string languageKey)
	{
		if (!_languagesDico.ContainsKey(languageKey))
		{
			Debug.LogWarningFormat("LanguageKey {0} does not exist in the LanguageDictionnary! (no CSV loaded with this LanguageKey)\nReturning Default language.", languageKey);
			return DefaultLanguage;
		}

		return _languagesDico[languageKey];
	}


	/// <summary>
	/// Indexes without a fallback to DefaultLanguage, unlike GetActiveLanguage; the null check only
	/// covers a null asset stored under the key.
	/// </summary>
	public string QuickTranslate(string key) => _languagesDico[__INTERNAL__LanguageKey]?.GetTranslatedKey(key);


	public delegate void ChangeLanguageDelegate(Language_SO newLanguage);
}
