/*
 * Runs the second tutorial section. Awake records TutorialPhaseDone = 1 in save data, either at
 * once or when data loads, and starts phase 0. Phase 0 chooses the drone's judgment reply from the
 * stars earned on the previous level and hands off through BeginLoop. Phase 1 teaches the timewarp
 * button, then restores the player and fades out.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using FMODUnity;
using Rewired;

public class Tutorial_sect_02_behavior : Tutorial_sequence
{
    /// <summary>
    /// Static, so it persists across scene loads; phase 0 passes it to
    /// PreviousLevel.GetStarsUnlocked as the completion time.
    /// </summary>
    public static float LastTime;

    [Space]

    public SO_Level PreviousLevel;
    public DialogLine JudgmentIntroLine;
    public Transform CustomRespawnPoint;

    protected override void Awake()
    {
        base.Awake(); // do not remove, here for easy reference

        StartPhase(0);

        // If data is already loaded, the write and save happen now; otherwise the OnGameDataLoaded
        // callback does them on the data it receives.
        if(OptionManager.GameDataIsLoaded)
        {
            OptionManager.GameDataLoaded.TutorialPhaseDone = 1;
            OptionManager.SaveGameData();
        }
        else
        {
            OptionManager.OnGameDataLoaded += delegate (GameData data)
            {
                data.TutorialPhaseDone = 1;
                OptionManager.SaveGameData();
            };
        }
    }

    [ScriptedPhase(0)]
    protected IEnumerator PhaseCoroutine_00()
    {
        int starCount = PreviousLevel.GetStarsUnlocked(LastTime);

        JudgmentIntroLine.NextLineIndex = starCount == 0 ? 0 : (starCount > 2 ? 2 : 1);

        // Music and animation wait until the level has finished loading.
        yield return new WaitUntil(() => !LoadingInstance.IsLoading);

        TargetManager.LevelSoundList["world_music"]?.Play();
        TargetManager.LevelSoundList["world_music"]?.SetParameter("player_warp_amount", 1);
        DronRef.ForceLookAt(TargetPlayer.transform);

        _animator.SetInteger("Progression", 0);
        _animator.SetTrigger("Reset");
        yield return new WaitForSeconds(.5f);

        DronMovementAnimator.SetTrigger("MoveToPlayer");
        yield return new WaitForSeconds(.5f);

        PlayerLookTarget(DronRef.Body.transform, 0.5f);

        yield return new WaitForSeconds(1.0f);

        Dialogs[0].LaunchDialog();

        yield return new WaitUntil(() => HasMadeProgress);

        // The face animations change at successive HasMadeProgress points during the first dialog.
        DronRef.FaceAnimator.SetTrigger("LookSide");

        yield return new WaitUntil(() => HasMadeProgress);

        DronRef.FaceAnimator.SetTrigger("ResetSpecial");

        yield return new WaitUntil(() => HasMadeProgress);
        
        DronMovementAnimator.SetTrigger("reset");
        yield return new WaitForSeconds(.5f);

        StopPlayerLookTarget();

        BeginLoop();
    }

    [ScriptedPhase(1)]
    protected IEnumerator PhaseCoroutine_01()
    {
        // Deaths during the lesson respawn at CustomRespawnPoint.
        TargetPlayer.SetStartLocationTo(CustomRespawnPoint);

        DronBlockingZone.enabled = true;
        SafetyBlockingZone.enabled = true;

        TargetPlayer.AllowInput = false;
        TargetPlayer.AllowRestart = false;

        PlayerLookTarget(DronRef.Body, 0.5f);

        TargetPlayer.ForceHookRetractAnim();

        // 1 - Explain timewarp.
        yield return new WaitForSeconds(.2f);

        Dialogs[1].LaunchDialog();

        yield return new WaitUntil(() => HasMadeProgress);

        TargetPlayer.SetAllowTimeWarp(true);
        TargetPlayer.AllowInput = true;
        TargetPlayer.AllowMovement = false;
        TargetPlayer.GunAnimator.SetTrigger("PowerUpTimeWarpNew");
        TargetPlayer.GunAnimator.SetLayerWeight(3, 0);

        var newInputPrompt = Instantiate(InputPromptPrefab);
        newInputPrompt.SetInputPromptSprite("Timewarp");

        // Unlike the other steps, this waits directly on a Rewired Timewarp button press instead
        // of HasMadeProgress.
        yield return new WaitUntil(() => GameManager.ActiveRewiredPlayer.GetButtonDown("Timewarp"));

        newInputPrompt.Remove();

        // Timewarp is turned off and gun layer 3 stays at 0 during the 2 s pause; both are
        // restored before the final dialog.
        TargetPlayer.PlayerData._allowTimeWarp = false;
        TargetPlayer.AllowInput = false;
        TargetPlayer.AllowMovement = true;
        TargetPlayer.GunAnimator.SetTrigger("PowerUpTimeWarpNewStop");

        // 3 - Race
        yield return new WaitForSeconds(2.0f);

        TargetPlayer.GunAnimator.SetLayerWeight(3, 1);
        TargetPlayer.PlayerData._allowTimeWarp = true;

        // 4 - End
        Dialogs[2].LaunchDialog();

        yield return new WaitUntil(() => HasMadeProgress);

        yield return new WaitForSeconds(.5f);

        AutoFade.StartFade(.1f, .1f, .3f, Color.white);
        StopPlayerLookTarget();

        // Restore player and go next scene
        TargetPlayer.AllowInput = true;
        TargetPlayer.AllowMovement = true;

        DronBlockingZone.enabled = false;
        SafetyBlockingZone.enabled = false;
        TargetPlayer.AllowRestart = true;

        // Keep boss loop start silent until next section
        TargetManager.MusicVariableChanger.ForceStepValueAndLock(1);
    }
}
