using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// You can use this script whenever it stands that you want something to happen when riley enters and exits a certain hub!
/// </summary>
[RequireComponent(typeof(SequenceCamGlitchEffect))]
public class StorySequence_04 : StorySequence
{

    [Space]
    public NumeroBehavior NumeroInstance = null;
    /// <summary>
    /// The default sequence that will trigger itself at the hub whenever Riley enters it
    /// </summary>
    /// <returns></returns>
    [ScriptedPhase(0)]
    protected IEnumerator PhaseCoroutine_00()
    {
        LevelManager.Instance.StopMusic();
        DronRef.ForceLookAt(TargetPlayer.transform);

        yield return new WaitForSeconds(0.75f);

        DronMovementAnimator.SetTrigger("MoveToPlayer");

        yield return new WaitForSeconds(0.75f);

        PlayerLookTarget(DronRef.Body.transform, 0.5f, true);

        yield return new WaitForSeconds(0.75f);

        Dialogs[0].LaunchDialog();

        yield return new WaitUntil(() => HasMadeProgress);

        yield return new WaitForSeconds(0.5f);

        PlayerLookTarget(NumeroInstance.transform);

        DronRef.ForceLookAt(NumeroInstance.transform);

        yield return new WaitUntil(() => HasMadeProgress);

        yield return new WaitForSeconds(1f);

        DronRef.ForceLookAt(TargetPlayer.transform);
        yield return new WaitForSeconds(0.2f);
        PlayerLookTarget(DronRef.Body.transform, 0.3f, true);

        yield return new WaitUntil(() => HasMadeProgress);

        StopPlayerLookTarget();
        yield return new WaitForSeconds(0.2f);
        GenericSingleton<HubManager>.Instance.ForceDefaultStorySequence();
    }

    public void NumeroEnter()
    {
        Debug.Log("Numero enter");
        NumeroInstance.OnNumeroExit -= ProgressPhase;
        NumeroInstance.OnNumeroExit += ProgressPhase;
        NumeroInstance.EnterAnim();
        NumeroInstance.LookAtScript.ToPoint = TargetPlayer.PlayerCam.transform;
        ProgressPhase();
    }

    public void NumeroExit()
    {
        NumeroInstance.ExitAnim();
    }
}
