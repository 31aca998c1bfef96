/*
 * Final hub story beat. The drone gives its closing dialog and the player is turned toward the
 * marathon crystal. The scene then hands back to the default hub sequence and records the
 * game-finished achievement, and LookAtMarathon is the hook that turns the camera and advances the
 * phase.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Playables;

public class StorySequence_08 : StorySequence
{
    public GameObject MarathonCrystal
    {
        // The crystal is looked up in DynamicReferences on every access, so the key must be
        // present by the time LookAtMarathon runs.
        get { return DynamicReferences["MarathonCrystal"]; }
    }

    [ScriptedPhaseAttribute(0)]
    protected IEnumerator PhaseCoroutine_00()
    {
        DronRef.ForceLookAt(TargetPlayer.transform);

        // Init
        OptionManager.GameDataLoaded.TutorialPhaseDone = 3;
        OptionManager.GameDataLoaded.Save();

        yield return new WaitForSeconds(0.75f);
        DronMovementAnimator.SetTrigger("MoveToPlayer");
        yield return new WaitForSeconds(0.3f);
        PlayerLookTarget(DronRef.Body.transform, 0.5f, true);

        // Speak dialog 1
        Dialogs[0].LaunchDialog();
        yield return new WaitUntil(() => HasMadeProgress);
        yield return new WaitForSecondsRealtime(3);

        // Look at drone
        PlayerLookTarget(DronRef.Body.transform, 0.5f, true);

        // Last dialog
        yield return new WaitUntil(() => HasMadeProgress);

        DronMovementAnimator.SetTrigger("reset");
        yield return new WaitForSeconds(0.5f);
        StopPlayerLookTarget();
        yield return new WaitForSeconds(0.2f);

        GenericSingleton<HubManager>.Instance.ForceDefaultStorySequence();

        AchievementData.Instance.UpdateValue("game_finished", 1, true);
    }

    public void LookAtMarathon()
    {
        PlayerLookTarget(MarathonCrystal.transform, 0.5f, true);
        ProgressPhase();
    }
}
