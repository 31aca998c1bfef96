/*
 * Fallback hub sequence: the drone flies to the player, plays its first dialog and returns, then
 * the hub's default story sequence is set again.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Events;

public class StorySequence_Default : StorySequence
{
    [ScriptedPhaseAttribute(0)]
    protected IEnumerator PhaseCoroutine_00()
    {
        DronRef.ForceLookAt(TargetPlayer.transform);

        yield return new WaitForSeconds(0.75f);
        DronMovementAnimator.SetTrigger("MoveToPlayer");
        yield return new WaitForSeconds(0.75f);
        PlayerLookTarget(DronRef.Body.transform, 0.5f, true);
        yield return new WaitForSeconds(0.75f);

        Dialogs[0].LaunchDialog();
        yield return new WaitUntil(() => HasMadeProgress);
        DronMovementAnimator.SetTrigger("reset");
        yield return new WaitForSeconds(0.5f);
        StopPlayerLookTarget();
        yield return new WaitForSeconds(0.2f);

        // Hands the hub back to its default sequence once the drone has reset and the camera is
        // released.
        GenericSingleton<HubManager>.Instance.ForceDefaultStorySequence();
    }
}
