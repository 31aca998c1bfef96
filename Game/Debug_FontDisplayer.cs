/*
 * Fills a font preview screen. When the screen is enabled it first makes sure LanguageManager
 * exists, loading the managers scene additively and waiting for the singleton to register if it
 * does not. It then refreshes the icon updaters. Each language in LanguagesToDebug is paired by
 * index with a div in LanguageDivs, and each of the language's custom fonts is shown on a matching
 * text object inside that div.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Debug_FontDisplayer : MonoBehaviour
{
    public List<Language_SO> LanguagesToDebug;
    public List<GameObject> LanguageDivs;
    public TextInputIconUpdater[] _iconUpdaters;

    private IEnumerator CustomStart()
    {
        if(!LanguageManager.IsInstantiated)
        {
            yield return SceneManager.LoadSceneAsync("Managers Scene", LoadSceneMode.Additive);
            yield return new WaitForManager<LanguageManager>();

            Debug.Log("Done Loading");
        }
        for(int i = 0; i < _iconUpdaters.Length;i++)
        {
            _iconUpdaters[i].UpdateActions();
        }
        for(int i = 0; i < LanguagesToDebug.Count; i++)
        {
            // Processing stops at the first language with no matching div, so any later languages
            // are not shown.
            if(LanguageDivs.Count <= i)
            {
                Debug.Log("Could not display language " + LanguagesToDebug[i].LanguageKey + " because there is no di" );
                yield break;
            }

            DisplayInDiv(LanguagesToDebug[i], LanguageDivs[i]);
        }
    }

    private void DisplayInDiv(Language_SO languageToDisplay,GameObject div)
    {
        // The i-th custom font goes to the i-th StringParser found under the div. Fonts beyond the
        // number of text objects are logged and skipped.
        StringParser[] textsToDisplay = div.GetComponentsInChildren<StringParser>();

        for (int i = 0; i < languageToDisplay.CustomFonts.Length; i++)
        {
            if (textsToDisplay.Length <= i)
            {
                Debug.LogWarning("Could not display font => " + languageToDisplay.CustomFonts[i].name + " for language " + languageToDisplay.LanguageKey + " because there is not enough text objects");
                continue;
            }

            textsToDisplay[i].SetLocalisationKey("hello_world", false);
            textsToDisplay[i].TranslateWithCustomLanguage(languageToDisplay);

            textsToDisplay[i].TargetTextField.font = languageToDisplay.CustomFonts[i];
        }
    }

    private void OnEnable()
    {
        // Stopping first means that enabling the object again restarts the preview instead of
        // running two passes at once.
        StopAllCoroutines();

        StartCoroutine(CustomStart());
    }
}
