/*
 * Persists across scene loads and, one frame after starting, maps the operating system's language
 * to a two-letter code. It then maps that code to an AvailableLanguages value stored in a public
 * static field. Languages outside the listed set fall back to English.
 */
using System.Collections;
using UnityEngine;

public class LanguageInitializer : MonoBehaviour
{
    public static OptionEnums.AvailableLanguages systemDefault;

    private IEnumerator Start()
    {
        // Passing the component keeps its whole GameObject alive between scenes.
        DontDestroyOnLoad(this);

        yield return null;

        var lang = "";
        switch (Application.systemLanguage)
        {
            case SystemLanguage.Spanish: lang = "es"; break;
            case SystemLanguage.French: lang = "fr"; break;
            case SystemLanguage.German: lang = "de"; break;
            case SystemLanguage.Russian: lang = "ru"; break;
            case SystemLanguage.Japanese: lang = "ja"; break;
            // All three Chinese variants share the single zh entry.
            case SystemLanguage.Chinese:
            case SystemLanguage.ChineseSimplified:
            case SystemLanguage.ChineseTraditional: lang = "zh"; break;
            case SystemLanguage.Portuguese: lang = "pt"; break;
            default: lang = "en"; break;
        }

        if (string.IsNullOrEmpty(lang))
        {
            systemDefault = OptionEnums.AvailableLanguages.en;
        }
        else if (lang.Contains("es"))
        {
            systemDefault = OptionEnums.AvailableLanguages.es;
        }
        else if (lang.Contains("fr"))
        {
            systemDefault = OptionEnums.AvailableLanguages.fr;
        }
        else if (lang.Equals("de"))
        {
            systemDefault = OptionEnums.AvailableLanguages.de;
        }
        else if (lang.Contains("ru"))
        {
            systemDefault = OptionEnums.AvailableLanguages.ru;
        }
        else if (lang.Contains("zh"))
        {
            systemDefault = OptionEnums.AvailableLanguages.zh;
        }
        else if (lang.Contains("ja"))
        {
            // The code ja maps to the enum member named jp.
            systemDefault = OptionEnums.AvailableLanguages.jp;
        }
        else if (lang.Contains("pt"))
        {
            systemDefault = OptionEnums.AvailableLanguages.pt;
        }
        else
        {
            systemDefault = OptionEnums.AvailableLanguages.en;
        }
    }
}
