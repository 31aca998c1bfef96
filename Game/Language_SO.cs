using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;


#if UNITY_EDITOR
using UnityEditor;
#endif

[CreateAssetMenu(fileName = "Language_SO", menuName = "CyberHook/New Language_SO")]
public class Language_SO : ScriptableObject
{
	public TextAsset Text_CSV;

	[Tooltip("0 => h1\n" +
	         "1 => p")]
	public TMP_FontAsset[] CustomFonts; //0 => h1 / 1 => p
	public string LanguageKey = "en";

	[Space]
	public Language_SO FallbackLanguage;
	
	[NonSerialized]
	public Dictionary<string, string> LanguageDico; 

	public string GetTranslatedKey(string key)
	{
		if (LanguageDico == null)
		{
			LanguageDico = ParseLanguageFile();
		}

		if (LanguageDico == null)
		{
			Debug.LogWarning("Language dico parse failed ! " + name);
			return "";
		}
		if (LanguageDico.ContainsKey(key) == false)
		{
			var lowerKey = key.ToLower();
			if (LanguageDico.ContainsKey(lowerKey)) {
				return	LanguageDico[lowerKey];
			}
			
			// Second chance for fallback
			if (FallbackLanguage?.KeyExists(lowerKey) == true)
			{
				return  FallbackLanguage.GetTranslatedKey(lowerKey);
			}

			return key;
		}

		return LanguageDico[key];
	}
	
	public bool KeyExists(string key)
	{
		if (LanguageDico == null)
		{
			LanguageDico = ParseLanguageFile();
		}

		if (LanguageDico == null)
		{
			return false;
		}
		
		if (LanguageDico.ContainsKey(key) == false && LanguageDico.ContainsKey(key.ToLower()) == false)
		{
			return FallbackLanguage?.KeyExists(key.ToLower()) == true;
		}

		return true;
	}

	Dictionary<string, string> ParseLanguageFile()
	{
		var entries = CSVReader.Read(Encoding.UTF8.GetString(Text_CSV.bytes));
		
		if (Text_CSV.text.Length == 0 && Text_CSV.bytes.Length != 0)
		{
			Debug.LogWarningFormat("Language CSV {0} has not been loaded with UTF-8 Encoding, some characters will be missing !", Text_CSV.name);
		}

		var output = new Dictionary<string, string>();
		for (int i = 0; i < entries.Count; i++)
		{
			if (entries[i].Length < 2)
			{
				entries[i].LogAll();
				continue;
			}

			if (string.IsNullOrWhiteSpace(entries[i][0]) == false)
			{
				var entryKey = entries[i][0].ToLower().Trim();
				if (output.ContainsKey(entryKey) == false)
				{
					output.Add(entryKey, entries[i][1].Replace("\"\"", "\"").Trim());
				}
				else
				{
					Debug.LogWarningFormat("csv {0} has key {1} multiple times!", Text_CSV.name, entries[i][0]);
				}
			}
		}

		return output;
	}

	public void Reload()
	{
		LanguageDico = ParseLanguageFile();
	}
	
	#region Editor_Dependant_Methods

	private void OnValidate()
	{
		if (FallbackLanguage == this)
		{
			Debug.LogError("<color=red>Fallback Language can't be self !</color>");
			FallbackLanguage = null;
		}
	}
    #endregion
}
