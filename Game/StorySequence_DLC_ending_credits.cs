/*
 * End credits: after one dialog the credits animation runs for 60 s. The active scene is then
 * unloaded and the main menu scene loaded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class StorySequence_DLC_ending_credits : StorySequence
{
    [ScriptedPhaseAttribute(0)]
    protected IEnumerator PhaseCoroutine_00()
    {
        yield return new WaitForSeconds(9.25f);

        Dialogs[0].LaunchDialog();
        yield return new WaitUntil(() => HasMadeProgress);

        _animator.SetTrigger("Credits");
        yield return new WaitForSeconds(60);

        // A coroutine stops when its host is destroyed. Running this one on MainManager keeps it
        // alive if this object goes away with the unloaded scene.
        GenericSingleton<MainManager>.Instance.StartCoroutine(LoadSceneAsync("MainMenuScene"));
    }

    private IEnumerator LoadSceneAsync(string newScene)
    {
        yield return SceneManager.UnloadSceneAsync(SceneManager.GetActiveScene(), UnloadSceneOptions.UnloadAllEmbeddedSceneObjects);
        yield return new WaitForSeconds(0.5f);
        GenericSingleton<MainManager>.Instance.ChangeGameLevel(newScene, false);
    }
}
