using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PAX_HUB_behavior : Tutorial_sequence
{
    protected override void Awake()
    {
        // We call the base class Awake function. This function assigns all known references needed in the
        // story sequence to the ones pertaining to the current character.
        base.Awake();

        // This function kicks off a specific Phase.
        // here, we start at Phase 0
        StartPhase(0);
    }

    /// <summary>
    /// The default sequence that will trigger itself at the hub whenever Riley enters it
    /// </summary>
    /// <returns></returns>
    [ScriptedPhase(0)]
    protected IEnumerator PhaseCoroutine_00()
    {
        // wait for the loading screen to fade out
        yield return new WaitUntil(() => !LoadingInstance.IsLoading);

        // Start Music
        TargetManager.LevelSoundList["world_music"]?.Play();
        TargetManager.LevelSoundList["world_music"]?.SetParameter("player_warp_amount", 1f, false);

        // Force the dron to show up looking at the player as he leaves the room
        DronRef.ForceLookAt(TargetPlayer.transform);
        yield return new WaitForSeconds(1f);

        // triggers parameters in the dron animator, have a look at the dron's animator to view how these parameters work together
        DronMovementAnimator.SetTrigger("MoveToPlayer");
        yield return new WaitForSeconds(0.75f);

        PlayerLookTarget(DronRef.Body.transform, 0.5f, true);
        yield return new WaitForSeconds(0.75f);

        Dialogs[0].LaunchDialog();
        yield return new WaitUntil(() => HasMadeProgress);

        DronMovementAnimator.SetTrigger("reset");
        yield return new WaitForSeconds(0.5f);
        StopPlayerLookTarget();
        BeginLoop();
    }
}
