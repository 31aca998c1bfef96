/*
 * DLC intro cutscene: the player's gun is put away, and the scene animator and a dialog play. The
 * screen then fades white while the DLC sequence is marked shown and the world holding the target
 * level is unlocked. Data is saved and that level launches.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class StorySequence_DLC_00_intro : StorySequence
{
    public SO_Level TargetLevelToLoad;

    [ScriptedPhaseAttribute(0)]
    protected IEnumerator PhaseCoroutine_00()
    {
        // Unlike the base InitPhase, there is no fallback here, so a HubManager instance must
        // exist.
        if (TargetPlayer == null)
        {
            PopulateDynamicReferences(GenericSingleton<HubManager>.Instance.SceneReferences);
        }

        TargetPlayer.AllowInput = true;
        TargetPlayer.AllowMovement = false;
        TargetPlayer.GunAnimator.SetTrigger("Out");
        yield return new WaitForSeconds(1f);

        _animator.SetTrigger("Start");
        yield return new WaitForSeconds(2f);

        Dialogs[0].LaunchDialog();
        yield return new WaitUntil(() => HasMadeProgress);

        _animator.SetTrigger("Go");
        yield return new WaitForSeconds(12.5f);

        AutoFade.StartFade(0.5f, 0.5f, 0.5f, Color.white);
        GenericSingleton<StoryManager>.Instance.GetTargetStoryProgression(StoryKeys.DLC_01).SetHasShownSequence();

        GenericSingleton<GameManager>.Instance.LevelPack.GetWorldWithLevel(TargetLevelToLoad)?.ForceUnlockWorld();

        OptionManager.SaveGameData();

        // The null-conditional call skips the launch when no level is assigned.
        TargetLevelToLoad?.Launch();
    }
}
