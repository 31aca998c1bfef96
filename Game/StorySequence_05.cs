/*
 * Scripted scene in which the drone's dialog is cut off by a glitch and enemy drones spawn. The
 * player must shoot every drone during a forced time warp, after which the dialog resumes and
 * control returns to the hub's default sequence. Phase 0 drives the whole timeline and pauses at
 * each HasMadeProgress wait. The public DronSpawn and DeactivateGlitch hooks call ProgressPhase.
 * Dialogs reopen through one-shot OnOpenComplete listeners, and enemy drone states stay locked
 * except when ForceDroneStateChange briefly unlocks them.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using FMODUnity;

public class StorySequence_05 : StorySequence
{
    public StudioEventEmitter DronEnterEvent;
    public NumeroBehavior NumeroRef;
    public EnemyDronController[] AllEnemyDrones;

    protected override void Awake()
    {
        base.Awake();

        // Locking stops the drones' own logic from changing their state, so they stay as they are
        // until the phase forces each change.
        for (int i = 0; i < AllEnemyDrones.Length; i++)
        {
            AllEnemyDrones[i].IsStateChangeLocked = true;
        }
    }

    void OnFirstDialogOpen()
    {
        // The handler removes itself first, so it runs only once and later reopenings of this
        // dialog do not restart it.
        Dialogs[0]._dialogEvents.OnOpenComplete.RemoveListener(OnFirstDialogOpen);
        Dialogs[0].StartDialog();
    }

    void ResumeDialogCallBack()
    {
        // Also a one-shot handler. It unpauses the dialog and advances to the next line, so each
        // ResumeDialog continues past the line that was showing when the dialog closed.
        Dialogs[0]._dialogEvents.OnOpenComplete.RemoveListener(ResumeDialogCallBack);
        Dialogs[0].IsPaused = false;
        Dialogs[0].ForceNextLine();
        Dialogs[0].ResumeTextDisplay();
    }

    [ScriptedPhaseAttribute(0)]
    protected IEnumerator PhaseCoroutine_00()
    {
        // Infinite energy stays on for the whole phase and is switched off only in its last step.
        ConsoleV.ActiveCheats.InfiniteEnergy = true;
        DronRef.ForceLookAt(TargetPlayer.transform);

        NumeroRef.SetFastMode(true);
        LevelManager.Instance.StopMusic();

        // The listener is registered before LaunchDialog, so the first completed open starts the
        // dialog.
        Dialogs[0]._dialogEvents.OnOpenComplete.AddListener(OnFirstDialogOpen);

        // Launch and prepare Numero Entrance
        yield return new WaitForSeconds(0.75f);
        DronMovementAnimator.SetTrigger("MoveToPlayer");
        yield return new WaitForSeconds(0.75f);
        PlayerLookTarget(DronRef.Body.transform, 0.5f, true);
        yield return new WaitForSeconds(0.75f);

        // Speak dialog 1 and 2
        Dialogs[0].LaunchDialog();
        yield return new WaitUntil(() => HasMadeProgress);

        // Trigger glitch
        DronRef.ForceLookAt(AllEnemyDrones[2].transform);
        NumeroRef.SetGlitchMode(true);
        Dialogs[0].StopTextDisplay();
        Dialogs[0].CloseDialog();
        // Each drone's OnKill lambda below captures this counter, and the kill loop reads it every
        // frame.
        int enemyKilled = 0;
        PlayerLookTarget(AllEnemyDrones[1].transform, 0.5f, true);

        // Spawn all the enemies
        for (int i = 0; i < AllEnemyDrones.Length; i++)
        {
            // Awake locked every drone's state changes, so each change goes through
            // ForceDroneStateChange.
            ForceDroneStateChange<EnemyDronSpawningState>(AllEnemyDrones[i]);
            AllEnemyDrones[i].AnimatorEnemy.SetTrigger("Reset");
            DronEnterEvent.Play();

            AllEnemyDrones[i].OnKill += (GameObject killer) =>
            {
                enemyKilled++;
            };

            // Spawns are spaced 0.2 s apart in real time, so four drones take 0.8 s.
            yield return new WaitForSecondsRealtime(0.2f);
        }

        PlayerLookTarget(AllEnemyDrones[1].transform, 0.5f, true);
        yield return new WaitForSecondsRealtime(0.3f);

        // Speak dialog 3
        ResumeDialog(Dialogs[0]);
        DronRef.ForceLookAt(TargetPlayer.transform);
        yield return new WaitForSecondsRealtime(0.3f);

        // Make Drons Aggressive
        for (int i = 0; i < AllEnemyDrones.Length; i++)
        {
            ForceDroneStateChange<EnemyDronAlertState>(AllEnemyDrones[i]);
            yield return new WaitForSecondsRealtime(0.2f);
        }

        // Speak dialog 4
        yield return new WaitUntil(() => HasMadeProgress);
        yield return new WaitForSecondsRealtime(0.5f);
        Dialogs[0].CloseDialog();

        // Time warp & kill the enemies scripted section goes here
        InputPrompt inputPrompt = Instantiate(InputPromptPrefab);
        inputPrompt.Open("Shoot");

        TargetPlayer.ChangeState<PlayerAirborneState>();
        MiscExtensions.SwitchToRewiredMap(GameManager.ActiveRewiredPlayer.controllers.maps, "Default");

        TargetPlayer.ForceTimeWarpStart(true);

        PlayerLookTarget(AllEnemyDrones[0].transform, 2f, true);
        yield return new WaitForSecondsRealtime(0.2f);
        TargetPlayer.AllowInput = true;
        TargetPlayer.AllowMovement = false;

        int previousEnemyKilled = 0;
        // enemyKilled also works as the next index to look at. After the first kill it is 1, so
        // the camera turns to AllEnemyDrones[1] no matter which drone died. The loop ends once the
        // count equals the array length, before that index can run past the end.
        while (enemyKilled < AllEnemyDrones.Length)
        {
            if (previousEnemyKilled != enemyKilled)
            {
                PlayerLookTarget(AllEnemyDrones[enemyKilled].transform, 2f, false);
            }

            previousEnemyKilled = enemyKilled;
            yield return null;
        }

        TargetPlayer.AllowInput = false;
        TargetPlayer.AllowMovement = true;
        yield return new WaitForSecondsRealtime(0.2f);
        TargetPlayer.ForceTimeWarpStop();
        yield return new WaitForSecondsRealtime(0.2f);

        // Tell player to uninstall virus
        PlayerLookTarget(NumeroRef.transform, 0.25f, true);
        NumeroRef.EnterAnim();
        inputPrompt.Close();
        ResumeDialog(Dialogs[0]);
        DronRef.ForceLookAt(NumeroRef.transform);
        yield return new WaitUntil(() => HasMadeProgress);

        NumeroRef.SetGlitchMode(false);
        NumeroRef.SetFastMode(false);

        NumeroRef.ExitAnim();

        // Trigger warpback to hub & resume dialog
        yield return new WaitForSecondsRealtime(1);
        DronRef.ForceLookAt(TargetPlayer.transform);
        PlayerLookTarget(DronRef.transform, 0.5f, true);
        yield return new WaitUntil(() => HasMadeProgress);

        DronMovementAnimator.SetTrigger("reset");
        yield return new WaitForSeconds(0.5f);
        StopPlayerLookTarget();
        yield return new WaitForSeconds(0.2f);

        // Hands control back to the hub's default sequence, then clears the cheat that was set at
        // the start of the phase.
        GenericSingleton<HubManager>.Instance.ForceDefaultStorySequence();
        ConsoleV.ActiveCheats.InfiniteEnergy = false;

    }

    public void DeactivateGlitch()
    {
        ProgressPhase();
    }

    void ResumeDialog(DialogInstance targetDialog)
    {
        // When the open completes, ResumeDialogCallBack unpauses and advances the dialog.
        targetDialog.OpenDialog();
        targetDialog._dialogEvents.OnOpenComplete.AddListener(ResumeDialogCallBack);
    }

    void ForceDroneStateChange<T>(EnemyDronController drone) where T : EnemyDronState
    {
        // The drone is unlocked only for this one change and locked again right after, so its own
        // logic still cannot switch states.
        drone.IsStateChangeLocked = false;
        drone.ChangeState<T>();
        drone.IsStateChangeLocked = true;
    }

    /// <summary>
    /// Trigger Numero Applearance animation and force look at
    /// </summary>
    public void NumeroTwitch()
    {
        NumeroRef.ShowMesh();
        NumeroRef.Twitch();
        PlayerLookTarget(NumeroRef.transform, 0.5f, true);

        DronRef.ForceLookAt(NumeroRef.transform);
        // The drone watches Numero for 1 s of real time, then turns back to the player.
        StartCoroutine(DronLookAtPlayerDelayed());
    }

    IEnumerator DronLookAtPlayerDelayed()
    {
        yield return new WaitForSecondsRealtime(1f);
        DronRef.ForceLookAt(TargetPlayer.transform);
    }

    /// <summary>
    /// Progress Phase
    /// </summary>
    public void DronSpawn()
    {
        ProgressPhase();
    }

}
