/*
 * Scripts the first tutorial section as two phase coroutines, with phase 0 started from Awake.
 * Phase 0 greets the player by name and drops them into the level; phase 1 walks them through
 * hooking a cube, pulling it, releasing, jumping a gap and air-dashing. Each step sets player
 * permissions, dialogs, a shared input prompt and the camera look target, then waits on
 * HasMadeProgress before moving on. A miss counter fed by OnHookMiss sends the aim step into a
 * mocking detour after three misses. A level-end subscription records tutorial progress for
 * achievements.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using FMODUnity;
using UnityEngine.Animations;
using Rewired;

public class Tutorial_sect_01_behavior : Tutorial_sequence
{
    [Space]

    public MaterialFader FadeInCube;
    public Collider PullCollider;
    public RewiredMultipleInputListener JumpListener;
    public Transform SafetyRespawnPointBefore;
    public Transform SafetyRespawnPointAfterJump;
    public BlockingZone SafetyZone2;
    public Camera GlitchEffectCam;
    public GlitchScreenEffect GlitchEffect;
    public AnimationCurve GlitchEffectCurve;
    [EventRef] public string GlitchSound;

    /// <summary>
    /// LateUpdate forwards this each frame as the camera_progress music parameter.
    /// </summary>
    [HideInInspector] public float CameraProgress;
    bool startingAutoHookValue;
    /// <summary>
    /// Counts hook misses reported through OnHookMiss; reaching 3 during the aim step runs
    /// Mocking_Cant_Aim, which resets it to 0.
    /// </summary>
    int missCounter;

    protected override void Awake()
    {
        base.Awake(); // do not remove, here for easy reference

        StartPhase(0);
    }

    void LateUpdate()
    {
        // Forwarding happens only while the animator is active and enabled.
        if (_animator.isActiveAndEnabled)
        {
            TargetManager.MusicVariableChanger.TargetEmitter.SetParameter("camera_progress", CameraProgress);
        }
    }

    [ScriptedPhase(0)]
    protected IEnumerator PhaseCoroutine_00()
    {
        // subscribe to the event
        LevelManager.OnLevelEnd -= OnLevelEnd;
        // The removal just before keeps this to a single subscription if the phase runs again;
        // OnLevelEnd and OnDestroy both unsubscribe.
        LevelManager.OnLevelEnd += OnLevelEnd;

        // preventing pause menu from being opened accidentally the first time.
        MainManager.IsFirstTimePlaying = true; 

        BrainCloudManager.SendAnalyticsEventTimeStart("first_user_experience");

        PauseManager.CanPause = false;

        // Setup animator
        _animator.SetInteger("Progression", -1);
        _animator.SetTrigger("Reset");

        // In convention mode the name lookup runs as a separate coroutine, so this phase does not
        // wait for it. Otherwise the phase blocks until game data loads and puts DisplayedName
        // into value slot 0 of the first dialog.
        if (MainManager.CONVENTION_MODE)
        {
            StartCoroutine(TryRegisterGameSparks());
        }
        else
        {
            // Wait until game data is loaded to get the player name!
            yield return new WaitUntil(() => OptionManager.GameDataIsLoaded);
            Dialogs[0].UpdateIntegratedValue(0, OptionManager.GameDataLoaded.DisplayedName);
        }

        yield return new WaitForSeconds(1);

        Dialogs[0].LaunchDialog();

        // Wait until dialog is canceled
        yield return new WaitUntil(() => HasMadeProgress);

        _animator.SetInteger("Progression", 0);
        TargetPlayer.HudGlitchCanvasGroup.alpha = 0;
        TargetPlayer.ChangeState<PlayerAirborneState>();

        yield return new WaitForSeconds(2);

        // The ?. skips both calls when the lookup for world_music yields null.
        TargetManager.LevelSoundList["world_music"]?.Play();
        TargetManager.LevelSoundList["world_music"]?.SetParameter("player_warp_amount", 1);
    }

    public void StartGlitch()
    {
        RuntimeManager.PlayOneShotAttached(GlitchSound, TargetPlayer.PlayerCam.gameObject);

        StartCoroutine(GlitchCoroutine());
    }

    private IEnumerator GlitchCoroutine()
    {
        GlitchEffectCam.enabled = true;

        float eT = 0;

        // Samples the curve each frame until elapsed time passes its last key. Time is advanced
        // after the yield, so the first frame samples t = 0. Afterwards, intensity is zeroed and
        // the effect camera is turned off.
        while (eT < GlitchEffectCurve.keys.Last().time)
        {
            GlitchEffect.Intensity = GlitchEffectCurve.Evaluate(eT);

            yield return null;

            eT += Time.deltaTime;
        }

        GlitchEffect.Intensity = 0;
        GlitchEffectCam.enabled = false;
    }

    [ScriptedPhase(1)]
    private IEnumerator PhaseCoroutine_01()
    {
        TargetPlayer.AllowRestart = false;
        TargetPlayer.AllowInput = false;
        TargetPlayer.RigidbodyRef.drag = 5;

        PlayerLookTarget(DronRef.Body.transform, 0.5f);
        DronRef.ForceLookAt(TargetPlayer.PlayerCam.transform);

        DronBlockingZone.enabled = true;
        SafetyBlockingZone.enabled = true;

        _animator.SetInteger("Progression", 1);

        yield return new WaitForSeconds(0.1f);

        // Set respawn after safety zone death
        TargetPlayer.CharacterData._respawnPoint = SafetyRespawnPointBefore;
        Dialogs[1].OpenDialog();

        yield return new WaitUntil(() => HasMadeProgress);

        SafetyBlockingZone.enabled = false;
        PauseManager.CanPause = false;

        yield return new WaitForSeconds(0.15f);

        TargetPlayer.SetAllowHook(true);
        TargetPlayer.GunAnimator.SetTrigger("GetGun");

        Dialogs[1].CloseDialog();

        yield return new WaitForSeconds(4.5f);

        // Pausing is allowed again only after the 4.5 s gun pickup wait.
        PauseManager.CanPause = true;

        // First hook shot on cube
        Dialogs[2].LaunchDialog();

        yield return new WaitUntil(() => HasMadeProgress);

        TargetPlayer.Hook.OnHookMiss -= OnHookMiss;
        TargetPlayer.Hook.OnHookMiss += OnHookMiss;

        FadeInCube.Show(0);

        // The player's AutoReleaseHook choice is saved and forced off for the hook, pull and
        // release steps, then restored after the release dialog.
        bool startingAutoHookValue = OptionManager.GameDataLoaded.AutoReleaseHook;
        OptionManager.GameDataLoaded.AutoReleaseHook = false;

        yield return new WaitForSeconds(0.2f);

        DronMovementAnimator.SetTrigger("move_to_cube");
        yield return new WaitForSeconds(0.2f);

        PlayerLookTarget(FadeInCube.transform, 0.5f);

        yield return new WaitUntil(() => HasMadeProgress);

        // This one prompt instance is reused for the hook, pull, jump and dash steps through Open,
        // Close and SetInputPromptSprite, and is removed only at the end.
        var newInputPrompt = Instantiate(InputPromptPrefab);
        newInputPrompt.SetInputPromptSprite("Hook");
        StartCoroutine(SetPlayerUIAlphaOverTime(1, 1f));

        TargetPlayer.AllowInput = true;
        TargetPlayer.AllowMovement = false;
        TargetPlayer.SetAllowHook(true);

        // Polls each frame instead of using WaitUntil so misses can interrupt. After three misses
        // the mocking coroutine runs to completion, and then polling resumes.
        while (!HasMadeProgress)
        {
            if(missCounter >= 3)
                yield return StartCoroutine(Mocking_Cant_Aim());

            yield return null;
        }

        TargetPlayer.AllowInput = false;

        yield return new WaitForSeconds(0.3f);

        newInputPrompt.Close();
        // Unsubscribed once the hook step is done, so later misses are not counted.
        TargetPlayer.Hook.OnHookMiss -= OnHookMiss;

        // Pull cube instructions
        Dialogs[4].LaunchDialog();

        PlayerLookTarget(DronRef.Body.transform, 0.5f);

        yield return new WaitUntil(() => HasMadeProgress);

        newInputPrompt.Open();
        DronBlockingZone.enabled = false;

        TargetPlayer.AllowInput = true;
        PullCollider.enabled = true;

        PlayerLookTarget(FadeInCube.transform, 0.5f);

        yield return new WaitUntil(() => HasMadeProgress);

        newInputPrompt.Close();

        TargetPlayer.AllowInput = false;
        TargetPlayer.AllowMovement = false;
        PullCollider.enabled = false;

        yield return new WaitForSeconds(0.15f);

        // Realease hook instructions
        Dialogs[5].LaunchDialog();

        PlayerLookTarget(DronRef.Body.transform, 0.5f);

        yield return new WaitUntil(() => HasMadeProgress);

        yield return new WaitForSeconds(0.3f);

        OptionManager.GameDataLoaded.AutoReleaseHook = startingAutoHookValue;

        StopPlayerLookTarget();
        JumpListener.enabled = true;

        TargetPlayer.AllowInput = true;
        TargetPlayer.AllowMovement = true;
        newInputPrompt.SetInputPromptSprite("Jump");

        SafetyZone2.enabled = true;

        // jump over the gap instructions
        yield return new WaitUntil(() => HasMadeProgress);

        // Once the jump step completes, deaths respawn at the point past the gap.
        TargetPlayer.CharacterData._respawnPoint = SafetyRespawnPointAfterJump;
        TargetPlayer.ForceHookRetractAnim();
        newInputPrompt.Close();

        JumpListener.enabled = false;

        TargetPlayer.AllowInput = false;

        yield return new WaitForSeconds(0.2f);

        SafetyZone2.enabled = true;
        PlayerLookTarget(DronRef.Body.transform, 0.5f);

        yield return new WaitForSeconds(0.5f);
        Dialogs[6].LaunchDialog();

        DronMovementAnimator.SetTrigger("move_next_level");

        yield return new WaitUntil(() => HasMadeProgress);

        yield return new WaitForSeconds(0.1f);

        SafetyZone2.enabled = false;

        TargetPlayer.SetAllowHook(false);
        TargetPlayer.AllowInput = true;
        TargetPlayer.AllowMovement = true;
        newInputPrompt.Open();

        // The anonymous handler captures this local, and the phase waits until an air dash sets
        // it.
        bool hasAirDash = false;

        TargetPlayer.OnAirDash += delegate { hasAirDash = true; };

        yield return new WaitUntil(() => hasAirDash);

        // Assigning null drops the handler, so the captured flag is no longer touched.
        TargetPlayer.OnAirDash = null;
        newInputPrompt.Close();

        TargetPlayer.SetAllowHook(true);
        TargetPlayer.AllowMovement = false;
        TargetPlayer.AllowInput = false;

        yield return new WaitForSeconds(1f);

        SafetyZone2.enabled = true;
        Dialogs[7].LaunchDialog();

        yield return new WaitUntil(() => HasMadeProgress);

        PlayerLookTarget(NextLevelDoor, 0.5f);

        yield return new WaitUntil(() => HasMadeProgress);

        yield return new WaitForSeconds(.2f);

        newInputPrompt.Remove();
        AutoFade.StartFade(.1f, .1f, .3f, Color.white);

        Debug.Log("Tuto sect 01 complete");

        // Cleanup
        StopPlayerLookTarget();
        DronRef.SetFacialExpression(FacialExpression.Neutral);

        DronBlockingZone.enabled = false;
        SafetyBlockingZone.enabled = false;
        SafetyZone2.enabled = false;

        TargetPlayer.AllowMovement = true;
        TargetPlayer.AllowInput = true;
        TargetPlayer.AllowRestart = true;

        // Keep boss loop start silent until next section
        TargetManager.MusicVariableChanger.ForceStepValueAndLock(1);

        yield return new WaitForSeconds(1);
    }

    void OnHookMiss()
    {
        // Incremented only while the aim step's subscription is active.
        missCounter++;
    }

    IEnumerator Mocking_Cant_Aim()
    {
        TargetPlayer.AllowInput = false;

        DronMovementAnimator.SetTrigger("reset");
        DronRef.SetFacialExpression(FacialExpression.Judging);
        // Resetting here means another three misses are needed before the next mocking.
        missCounter = 0;

        PlayerLookTarget(DronRef.Body.transform, 0.5f);
        DronRef.ForceLookAt(TargetPlayer.PlayerCam.transform);

        Dialogs[3].LaunchDialog();

        yield return new WaitUntil(() => HasMadeProgress);

        DronMovementAnimator.SetTrigger("move_to_cube");
        yield return new WaitForSeconds(.5f);

        PlayerLookTarget(FadeInCube.transform, 0.5f);

        // Input comes back so the aim loop can carry on.
        TargetPlayer.AllowInput = true;
    }

    /// <summary>
    /// Shows "unknown" in the greeting until registration finishes. It then waits for game data,
    /// the BrainCloudManager instance and IsReady before putting in the convention player name.
    /// </summary>
    IEnumerator TryRegisterGameSparks()
    {
        Dialogs[0].UpdateIntegratedValue(0, "unknown");

        // Wait until game data is loaded to get the player name!
        yield return new WaitUntil(() => OptionManager.GameDataIsLoaded);

        // try player name access
        yield return new WaitForManager<BrainCloudManager>();

        GenericSingleton<BrainCloudManager>.Instance.RegisterNewDemoPlayer(null);

        yield return new WaitUntil(() => BrainCloudManager.IsReady);

        Dialogs[0].UpdateIntegratedValue(0, BrainCloudManager.ActiveConvPlayerName);
    }

    private void OnLevelEnd()
    {
        // Records tutorial_progress as 1 and unsubscribes, so one subscription reports at most
        // once.
        AchievementData.Instance.UpdateValue("tutorial_progress", 1);

        LevelManager.OnLevelEnd -= OnLevelEnd;
    }

    private void OnDestroy()
    {
        // Unsubscribes from the static event so a destroyed instance is not called later.
        LevelManager.OnLevelEnd -= OnLevelEnd;
    }
}
