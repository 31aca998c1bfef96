/*
 * Trailer helper for a landing shot, where keypad numbers start phases. Phase 0 puts the player
 * airborne and starts the scene animator. Phase 1 sends the drone in and turns the camera to it.
 * Phase 2 plays a camera nod and gun animation, skips the level's begin loop and gives full
 * control back. Respawn rewinds every animator involved, and the end of the begin loop freezes the
 * player until phase 2 releases it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TrailerLandingScripting : Tutorial_sequence
{
    IEnumerator Start()
    {
        // Start runs as a coroutine, so the player and the level's active behavior are hooked only
        // after LevelManager reports ready. Removing before adding keeps a single handler on each
        // event.
        yield return new WaitUntil(() => LevelManager.IsReady);

        TargetPlayer.OnRespawn -= OnPlayerRespawn;
        TargetPlayer.OnRespawn += OnPlayerRespawn;

        LevelManager.Instance.ActiveBehavior.OnBeginLoopFinished -= OnBeginLoopFinished;
        LevelManager.Instance.ActiveBehavior.OnBeginLoopFinished += OnBeginLoopFinished;
    }

    void OnPlayerRespawn()
    {
        TargetPlayer.GoOutAnimation();
        DronRef.GetComponent<Animator>().SetTrigger("Reset");
        GetComponent<Animator>().enabled = true;
        // Clearing any pending Reset before setting it leaves exactly one queued trigger.
        GetComponent<Animator>().ResetTrigger("Reset");
        GetComponent<Animator>().SetTrigger("Reset");
        TargetPlayer.PlayerCamRotationY.GetComponent<Animator>().SetTrigger("Reset");
        TargetPlayer.PlayerCamRotationY.GetComponent<Animator>().ResetTrigger("Nod");
        // The camera animator stays off until phase 2 turns it back on for the nod.
        TargetPlayer.PlayerCamRotationY.GetComponent<Animator>().enabled = false;
    }

    void OnBeginLoopFinished()
    {
        TargetPlayer.ChangeState<PlayerFrozenState>();
        TargetPlayer.AllowInput = false;
    }

    protected override void Update()
    {
        base.Update();

        for (int i = 0; i < 10; i++)
        {
            if (Input.GetKeyDown(i.ToString("[0]")))
            {
                StartPhase(i);
            }
        }
    }

    [ScriptedPhaseAttribute(0)]
    IEnumerator PhaseCoroutine_00()
    {
        TargetPlayer.ChangeState<PlayerAirborneState>();

        GetComponent<Animator>().SetTrigger("Go");
        yield return null;
        TargetPlayer.PlayerCamRotationY.GetComponent<Animator>().enabled = false;
    }

    [ScriptedPhaseAttribute(1)]
    IEnumerator PhaseCoroutine_01()
    {
        FindObjectOfType<DronBehavior>().GetComponent<Animator>().SetTrigger("Move");
        DronRef.ForceLookAt(TargetPlayer.transform);
        yield return new WaitForSeconds(0.25f);
        // Turning off this object's animator after 0.25 s stops the scene animation while the
        // drone approaches.
        GetComponent<Animator>().enabled = false;
        PlayerLookTarget(DronRef.transform, 2f, true);
        yield return new WaitForSeconds(0.5f);

        DronRef.ForceTalking(1);
    }

    [ScriptedPhaseAttribute(2)]
    IEnumerator PhaseCoroutine_02()
    {
        TargetPlayer.PlayerCamRotationY.GetComponent<Animator>().enabled = true;
        // Waiting one frame after re-enabling means the animator is active when Nod is set.
        yield return null;
        TargetPlayer.PlayerCamRotationY.GetComponent<Animator>().SetTrigger("Nod");

        TargetPlayer.GunAnimator.SetTrigger("SpecialAnimationTrigger");
        TargetPlayer.GunAnimator.SetInteger("SpecialAnimationIndex", 2);

        LevelManager.Instance.SkipBeginLoop();
        TargetPlayer.EnterAnimation();
        yield return new WaitForSecondsRealtime(1);

        StopPlayerLookTarget();

        MiscExtensions.SwitchToRewiredMap(TargetPlayer.PlayerData._rewiredPlayer.controllers.maps, "Default");

        TargetPlayer.ChangeState<PlayerAirborneState>();
        TargetPlayer.AllowInput = true;
        TargetPlayer.AllowRestart = true;
        TargetPlayer.AllowMovement = true;
    }
}
