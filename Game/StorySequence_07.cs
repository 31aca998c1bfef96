/*
 * Tutorial scene in which Numero appears and then leaves, and a mini version falls in. The game
 * then fades out and returns to the main menu. Phase 0 records tutorial progress and runs the
 * camera and dialog beats, stopping at each HasMadeProgress step. NumeroEnter, and MiniSpawn
 * through Numero's exit event, call ProgressPhase.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Playables;

public class StorySequence_07 : StorySequence
{
    [Space]
    public NumeroBehavior NumeroInstance;
    public NumerMiniBehavior NumeroMiniBehavior;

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
        PlayerLookTarget(NumeroInstance.transform, 0.5f, true);
        DronRef.ForceLookAt(NumeroInstance.transform);

        // NumeroDialog
        yield return new WaitUntil(() => HasMadeProgress);

        // Minispawns
        yield return new WaitForSecondsRealtime(0.2f);
        PlayerLookTarget(NumeroMiniBehavior.MeshObj.transform, 0.5f, true);
        DronRef.ForceLookAt(NumeroMiniBehavior.MeshObj.transform);

        // Look at numeroMini
        yield return new WaitForSecondsRealtime(1.5f);
        PlayerLookTarget(NumeroMiniBehavior.transform, 0.5f, true);
        NumeroMiniBehavior.ActivateLookAt();

        yield return new WaitForSecondsRealtime(2);
        // Look at playercam
        PlayerLookTarget(DronRef.Body.transform, 0.5f, true);
        yield return new WaitForSecondsRealtime(1f);
        DronRef.ForceLookAt(TargetPlayer.PlayerCam.transform);

        yield return new WaitForSecondsRealtime(3);
        NumeroMiniBehavior.SetIsFighting(false);
        NumeroMiniBehavior.Animator.SetTrigger("Neutral");
        yield return new WaitUntil(() => HasMadeProgress);

        yield return new WaitForSeconds(0.5f);
        AutoFade.StartFade(2, 0.5f, 0.5f);

        yield return new WaitForSecondsRealtime(2);

        GenericSingleton<StoryManager>.Instance.GetTargetStoryProgression(StoryKeys.Main).RequestedIndex = 8;
        GenericSingleton<PauseManager>.Instance.ReturnToMainMenu("");
    }

    public void NumeroEnter()
    {
        NumeroInstance.EnterAnim();
        // Numero's look-at target becomes the player's camera rather than the player's root
        // transform.
        NumeroInstance.LookAtScript.ToPoint = TargetPlayer.PlayerCam.transform;
        ProgressPhase();
    }

    public void NumeroMiniSpawn()
    {
        NumeroInstance.ExitAnim();
        // Subscribing means the mini falls only when Numero raises its exit event.
        NumeroInstance.OnNumeroExit += MiniSpawn;
    }



    void MiniSpawn()
    {
        // The handler unsubscribes first, so it runs once even if Numero exits again.
        NumeroInstance.OnNumeroExit -= MiniSpawn;
        NumeroMiniBehavior.Fall();
        ProgressPhase();
    }
}
