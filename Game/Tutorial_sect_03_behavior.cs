/*
 * Runs the third tutorial section. Awake records TutorialPhaseDone = 2, calls
 * SetStoryRequestedNShown(-1, -1) on the active story progression and saves, either at once or
 * when data loads. Phase 0 brings the drone to the player after loading and calls BeginLoop. Phase
 * 1 points out a cube, turns on shooting with ShootListener and a prompt, plays a glance sequence
 * between cube and player, then restores control and fades out.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using FMODUnity;
using Rewired;

public class Tutorial_sect_03_behavior : Tutorial_sequence
{
    [Space]
    public RewiredMultipleInputListener ShootListener;
    public GameObject CubeToDestroy;

    protected override void Awake()
    {
        base.Awake(); // do not remove, here for easy reference

        StartPhase(0);

        if (OptionManager.GameDataIsLoaded)
        {
            OptionManager.GameDataLoaded.TutorialPhaseDone = 2;
            GenericSingleton<StoryManager>.Instance.GetActiveStoryProgression().SetStoryRequestedNShown(-1, -1); // Prevent the story requirements to be shown

            OptionManager.SaveGameData();
        }
        else
        {
            // Does the same writes as the branch above, deferred until OnGameDataLoaded supplies
            // the data.
            OptionManager.OnGameDataLoaded += delegate (GameData data)
            {
                data.TutorialPhaseDone = 2;
                GenericSingleton<StoryManager>.Instance.GetActiveStoryProgression().SetStoryRequestedNShown(-1, -1); // Prevent the story requirements to be shown
                OptionManager.SaveGameData();
            };
        }
    }

    [ScriptedPhase(0)]
    protected IEnumerator PhaseCoroutine_00()
    {
        // Music and animation wait until the level has finished loading.
        yield return new WaitUntil(() => !LoadingInstance.IsLoading);
        
        TargetManager.LevelSoundList["world_music"]?.Play();
        TargetManager.LevelSoundList["world_music"]?.SetParameter("player_warp_amount", 1);
        DronRef.ForceLookAt(TargetPlayer.transform);

        _animator.SetTrigger("Reset");
        _animator.SetInteger("Progression", 0);
        yield return new WaitForSeconds(1);

        DronMovementAnimator.SetTrigger("MoveToPlayer");
        yield return new WaitForSeconds(.75f);

        PlayerLookTarget(DronRef.Body.transform, 0.5f);

        yield return new WaitForSeconds(.75f);

        Dialogs[0].LaunchDialog();

        yield return new WaitUntil(() => HasMadeProgress);

        DronMovementAnimator.SetTrigger("reset");
        yield return new WaitForSeconds(.5f);

        StopPlayerLookTarget();

        BeginLoop();
    }

    [ScriptedPhase(1)]
    protected IEnumerator PhaseCoroutine_01()
    {
        TargetPlayer.AllowRestart = false;

        DronBlockingZone.enabled = true;
        SafetyBlockingZone.enabled = true;

        TargetPlayer.AllowInput = false;

        PlayerLookTarget(DronRef.Body, 0.5f);

        TargetPlayer.ForceHookRetractAnim();

        // instructions + look at cube
        yield return new WaitForSeconds(.2f);

        Dialogs[1].LaunchDialog();

        // One second into the dialog, the drone and camera turn to the cube for 3 s and then
        // return to each other before the wait.
        yield return new WaitForSeconds(1);

        DronRef.ForceLookAt(CubeToDestroy.transform);
        PlayerLookTarget(CubeToDestroy.transform, 0.5f);

        yield return new WaitForSeconds(3);

        DronRef.ForceLookAt(TargetPlayer.PlayerCam.transform);
        PlayerLookTarget(DronRef.Body, 0.5f);

        yield return new WaitUntil(() => HasMadeProgress);

        // allow input
        ShootListener.enabled = true;
        PlayerLookTarget(CubeToDestroy.transform, 0.5f);
        // Shooting is enabled while movement stays locked, so the player can only aim and fire
        // from where they stand.
        TargetPlayer.SetAllowShoot(true);
        TargetPlayer.AllowInput = true;
        TargetPlayer.AllowMovement = false;

        var newInputPrompt = Instantiate(InputPromptPrefab);
        newInputPrompt.SetInputPromptSprite("Shoot");

        yield return new WaitUntil(() => HasMadeProgress);

        // The prompt is removed at the next HasMadeProgress, then input and the listener are
        // turned off.
        newInputPrompt.Remove();

        TargetPlayer.AllowInput = false;
        ShootListener.enabled = false;

        DronRef.SetFacialExpression(FacialExpression.Surprised);

        // The drone then alternates its gaze between cube and player in 0.7 s steps before the
        // closing dialog.
        yield return new WaitForSeconds(.1f);
        DronRef.ForceLookAt(CubeToDestroy.transform);

        yield return new WaitForSeconds(.7f);

        DronRef.ForceLookAt(TargetPlayer.PlayerCam.transform);
        PlayerLookTarget(DronRef.Body, 0.5f);

        yield return new WaitForSeconds(.7f);

        DronRef.ForceLookAt(CubeToDestroy.transform);

        yield return new WaitForSeconds(.7f);

        DronRef.ForceLookAt(TargetPlayer.PlayerCam.transform);

        yield return new WaitForSeconds(.7f);

        Dialogs[2].LaunchDialog();

        yield return new WaitUntil(() => HasMadeProgress);

        // The camera shows the exit door for 2 s, then returns to the drone.
        PlayerLookTarget(NextLevelDoor.transform, 0.5f);

        yield return new WaitForSeconds(2);

        PlayerLookTarget(DronRef.Body, 0.5f);

        yield return new WaitUntil(() => HasMadeProgress);

        yield return new WaitForSeconds(.3f);

        AutoFade.StartFade(.1f, .1f, .3f, Color.white);
        StopPlayerLookTarget();

        // Restore player and go next scene
        TargetPlayer.AllowInput = true;
        TargetPlayer.AllowMovement = true;
        TargetPlayer.AllowRestart = true;

        DronBlockingZone.enabled = false;
        SafetyBlockingZone.enabled = false;

        // Keep boss loop start silent until next section
        TargetManager.MusicVariableChanger.ForceStepValueAndLock(1);
    }
}
