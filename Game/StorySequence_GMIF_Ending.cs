/*
 * Ending scene: after one dialog, the active story progression is marked shown and the world
 * holding LevelToUnlock is unlocked. The hub level then launches.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class StorySequence_GMIF_Ending : StorySequence
{
    public SO_Level HubLevel;
    public SO_Level LevelToUnlock;

    [ScriptedPhaseAttribute(0)]
    protected IEnumerator PhaseCoroutine_00()
    {
        Dialogs[0].LaunchDialog();
        yield return new WaitUntil(() => HasMadeProgress);
        GenericSingleton<StoryManager>.Instance.GetActiveStoryProgression().SetHasShownSequence();
        // The null checks skip the unlock when there is no GameManager or no world holds that
        // level.
        GenericSingleton<GameManager>.Instance?.LevelPack.GetWorldWithLevel(LevelToUnlock)?.ForceUnlockWorld();
        HubLevel.Launch();
    }
}
