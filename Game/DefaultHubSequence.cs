using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// You can use this script whenever it stands that you want something to happen when riley enters and exits a certain hub!
/// </summary>
public class DefaultHubSequence : StorySequence
{
    /// <summary>
    /// The default sequence that will trigger itself at the hub whenever Riley enters it
    /// </summary>
    /// <returns></returns>
    [ScriptedPhase(0)]
    protected IEnumerator PhaseCoroutine_00()
    {

        // Processing
        yield return new WaitForSeconds(0.5f);

        DronRef.ForceLookAt(TargetPlayer.transform);

        PauseManager.CanPause = true;
        StopPlayerLookTarget();
        TargetPlayer.AllowInput = true;
        TargetPlayer.AllowMovement = true;
        // Switch to default player state
        TargetPlayer.ChangeState<PlayerAirborneState>();

        BeginLoop();
        PauseManager.CanPause = true;
        AchievementData.Instance.UpdateValue("tutorial_progress", 2, true);

        if (!HubManager.IsAutoOpenningPanel) // if you're not currently swapping characters, switch to the gameplay input map
            GameManager.ActiveRewiredPlayer.controllers.maps.SwitchToRewiredMap("Default");

        if (OptionManager.GameDataLoaded.TutorialPhaseDone < 3)
        {
            OptionManager.GameDataLoaded.TutorialPhaseDone = 3;
            OptionManager.SaveGameData();
        }

        if (StoryManager.Instance.GetActiveStoryProgression().NeedShowStory())
        {
            StoryManager.Instance.GetActiveStoryProgression().SetHasShownSequence();
            OptionManager.SaveGameData();
        }
    }
}
