/*
 * Opening DLC scene that plays three dialogs between animator beats. Each dialog waits on
 * HasMadeProgress before the next trigger fires. It then marks the sequence shown, saves, unlocks
 * LevelToLoad and launches it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class StorySequence_DLC_01 : StorySequence
{
    public SO_Level GMIFLevelToLoad;

    public SO_Level LevelToLoad;

    [ScriptedPhaseAttribute(0)]
    protected IEnumerator PhaseCoroutine_00()
    {
        // A HubManager is needed when the player reference is missing.
        if (TargetPlayer == null)
        {
            PopulateDynamicReferences(GenericSingleton<HubManager>.Instance.SceneReferences);
        }

        TargetPlayer.AllowInput = true;
        TargetPlayer.AllowMovement = false;
        TargetPlayer.GunAnimator.SetTrigger("Out");

        yield return new WaitForSeconds(0.75f);
        _animator.SetTrigger("Start");

        yield return new WaitForSeconds(3f);
        Dialogs[0].LaunchDialog();

        yield return new WaitUntil(() => HasMadeProgress);
        _animator.SetTrigger("TalkToNumero");

        yield return new WaitForSeconds(0.75f);
        Debug.Log("Launch dialog");
        Dialogs[1].LaunchDialog();
        yield return new WaitForSeconds(1f);

        yield return new WaitUntil(() => HasMadeProgress);
        _animator.SetTrigger("NumeroEscape");

        // The 19 s wait covers the NumeroEscape animator beat before the third dialog opens.
        yield return new WaitForSeconds(19f);

        Dialogs[2].LaunchDialog();
        yield return new WaitUntil(() => HasMadeProgress);

        _animator.SetTrigger("BossAttack");
        yield return new WaitForSeconds(4);

        GenericSingleton<StoryManager>.Instance.GetTargetStoryProgression(StoryKeys.DLC_01).SetHasShownSequence();

        OptionManager.SaveGameData();

        // The unlock flag is saved on the level's own data as well as in the game data saved just
        // above, and both happen before the launch.
        LevelToLoad.SerializedData.IsUnlocked = true;
        LevelToLoad.SerializedData.Save();

        LevelToLoad.Launch();

    }
}
