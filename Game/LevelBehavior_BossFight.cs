/*
 * Runs a three-phase boss fight whose phases may be in the same scene or in separate phase scenes.
 * Init finds each phase controller, turns on only the earliest one found and hooks its end event.
 * Each phase-end handler saves the elapsed time in the static BossFightTime. It then either swaps
 * to the next controller already in the scene or unloads the current phase scene and launches the
 * next one behind a fade. After phase three the total time is submitted and the ending scene is
 * loaded.
 */
using System.Collections;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelBehavior_BossFight : ALevelBehavior
{
    /// <summary>
    /// Controller of the phase now in play; every subscription, boss reset and cinematic duration
    /// lookup goes through it, so it is only replaced via SwitchBossPhase or the phase inits.
    /// </summary>
    private NumeroBossController _bossRef;
    private NumeroBossControllerPhase1 _bossPhase1Ref;
    private NumeroBossControllerPhase2 _bossPhase2Ref;
    private NumeroBossControllerPhase3 _bossPhase3Ref;
    private float _cinematicDuration;
    /// <summary>
    /// Seconds of lead-in before the cinematic camera starts turning, also taken off the end, so
    /// the rotation itself lasts _cinematicDuration minus twice this value.
    /// </summary>
    private float _cinematicOffset = 0.5f;
    /// <summary>
    /// True while a phase or ending scene load is running; OnLevelExit reads it to leave the boss
    /// untouched during that window.
    /// </summary>
    private bool isLoadingScene = false;
    public LevelBehavior_BossFight(LevelManager parentManager) : base(parentManager)
    {
    }
    /// <summary>
    /// Static so the fight clock survives unloading one phase scene and loading the next; phase 1
    /// zeroes it and later phases seed TimeSinceStart from it.
    /// </summary>
    public static float BossFightTime;

    public override void Init()
    {
        base.Init();

        #region Boss
        // Stays true until the first phase controller found has been activated; any controller
        // found after that is switched off and not initialised.
        bool firstBoss = true;
        if (_bossPhase1Ref = FindObjectOfType<NumeroBossControllerPhase1>())
        {
            BossFightTime = 0;
            _bossPhase1Ref.SwitchLD(firstBoss);
            _bossPhase1Ref.gameObject.SetActive(firstBoss);

            BossInitPhase1();

            firstBoss = false;
        }
        if (_bossPhase2Ref = FindObjectOfType<NumeroBossControllerPhase2>())
        {
            TimeSinceStart = BossFightTime;

            _bossPhase2Ref.SwitchLD(firstBoss);
            _bossPhase2Ref.gameObject.SetActive(firstBoss);

            if (firstBoss)
            {
                BossInitPhase2();

                firstBoss = false;
            }
        }
        if (_bossPhase3Ref = FindObjectOfType<NumeroBossControllerPhase3>())
        {
            TimeSinceStart = BossFightTime;

            _bossPhase3Ref.SwitchLD(firstBoss);
            _bossPhase3Ref.gameObject.SetActive(firstBoss);

            if (firstBoss)
            {
                BossInitPhase3();

                firstBoss = false;
            }
        }

        // No phase controller is loaded, so the ending scene becomes the active scene; otherwise
        // one of the phase inits has set _bossRef.
        if (firstBoss)
        {
            SceneManager.SetActiveScene(SceneManager.GetSceneByName("Scene_Ending"));
        }
        #endregion

        else
        {
            _cinematicDuration = _bossRef.NumeroBossData.PlayerCinematicDuration;

            // SwitchBossPhase moves this subscription onto each new controller.
            _bossRef.OnEndCinematic += ResetPlayer;
        }
    }

    #region Boss Scene Loading
    private void LoadBossSceneAsync(string currentScene, string newScene)
    {
        // Started on the MainManager instance rather than on this object, so the coroutine's
        // lifetime follows that manager; half-second white fades on each side.
        GenericSingleton<MainManager>.Instance.StartCoroutine(AutoFade.StartFadeCo(.5f, LoadSceneAsync(currentScene, newScene), .5f, Color.white));
    }

    private void EndingLoadingScene(string currentScene, string newScene)
    {
        // Same load as LoadBossSceneAsync, but with a one-second black fade out, a two-second fade
        // in and an extra one-second pause after the unload.
        GenericSingleton<MainManager>.Instance.StartCoroutine(AutoFade.StartFadeCo(1, LoadSceneAsync(currentScene, newScene, true), 2, Color.black));
    }

    IEnumerator LoadSceneAsync(string currentScene, string newScene, bool ending = false)
    {
        // Set before unloading so that any OnLevelExit during the transition skips the boss reset
        // and handler removal.
        isLoadingScene = true;

        yield return SceneManager.UnloadSceneAsync(currentScene, UnloadSceneOptions.UnloadAllEmbeddedSceneObjects);

        if (ending)
        {
            yield return new WaitForSeconds(1);
        }

        GenericSingleton<GameManager>.Instance.LevelPack.FindLevelWithScene(newScene).Launch(false, true);

        yield return new WaitForSeconds(1);

        // The flag is cleared only after at least one second, the end of MainManager's level load,
        // and one further frame.
        yield return new WaitWhile(() => GenericSingleton<MainManager>.Instance.IsLoadingLevel);

        yield return null;

        isLoadingScene = false;
    } 
    #endregion

    #region Boss Phases Init
    private void BossInitPhase1()
    {
        SceneManager.SetActiveScene(SceneManager.GetSceneByName("BossPhase1"));

        _bossRef = _bossPhase1Ref;

        _bossPhase1Ref.OnInvokeCrystal = null;

        // Assigning null drops handlers left from an earlier Init on the same controller, so
        // Boss_OnEndPhase1 is subscribed once.
        _bossRef.OnEndPhase = null;

        _bossRef.OnEndPhase += Boss_OnEndPhase1;

        // A skipped phase raises its own end event synchronously, so the phase-end handler runs
        // before Init returns.
        if (_bossPhase1Ref.SkipPhase)
        {
            _bossRef.OnEndPhase?.Invoke();
        }
    }

    private void BossInitPhase2()
    {
        SceneManager.SetActiveScene(SceneManager.GetSceneByName("BossPhase2"));

        // Coming from phase 1 in the same scene, SwitchBossPhase has already pointed _bossRef at
        // phase 2.
        if (_bossRef == null)
        {
            _bossRef = _bossPhase2Ref;
        }

        _bossRef.OnEndPhase = null;

        _bossRef.OnEndPhase += Boss_OnEndPhase2;

        Player.SetStartLocationTo(LevelManager.Instance.SpawnPoint = _bossPhase2Ref.PhaseSpawnPoint);

        if (_bossPhase2Ref.SkipPhase)
        {
            _bossRef.OnEndPhase?.Invoke();
        }
    }

    private void BossInitPhase3()
    {
        SceneManager.SetActiveScene(SceneManager.GetSceneByName("BossPhase3"));

        if (_bossRef == null)
        {
            _bossRef = _bossPhase3Ref;
        }

        _bossRef.OnEndPhase += Boss_OnEndPhase3;

        Player.SetStartLocationTo(LevelManager.Instance.SpawnPoint = _bossPhase3Ref.PhaseSpawnPoint);
    }
    #endregion

    #region Boss Phases
    private void SwitchBossPhase(NumeroBossController nextPhaseController)
    {
        // Read from the outgoing controller before the swap: if that phase was skipped, the
        // incoming boss is not reset.
        bool needReset = !_bossRef.SkipPhase;

        // The ResetPlayer subscription is moved, not duplicated, so only the live controller's
        // cinematics reset the player.
        _bossRef.OnEndCinematic -= ResetPlayer;

        _bossRef.SwitchLD(false);

        _bossRef.gameObject.SetActive(false);

        _bossRef = nextPhaseController;

        _bossRef.gameObject.SetActive(true);

        _bossRef.SwitchLD(true);

        _bossRef.OnEndCinematic += ResetPlayer;

        Player.AllowInput = true;

        _cinematicDuration = _bossRef.NumeroBossData.PlayerCinematicDuration;

        if (needReset)
        {
            _bossRef.ResetBoss(false);
        }
    }

    private void Boss_OnEndPhase1()
    {
        _bossRef.OnEndPhase -= Boss_OnEndPhase1;

        BossFightTime = TimeSinceStart;

        // Phase 2 in this scene is swapped in place; otherwise BossPhase1 is unloaded and
        // BossPhase2 is loaded.
        if (_bossPhase2Ref != null)
        {
            SwitchBossPhase(_bossPhase2Ref);

            BossInitPhase2();
        }
        else
        {
            LoadBossSceneAsync("BossPhase1", "BossPhase2");
        }
    }

    private void Boss_OnEndPhase2()
    {
        _bossRef.OnEndPhase -= Boss_OnEndPhase2;
        BossFightTime = TimeSinceStart;
        LoadBossSceneAsync("BossPhase2", "BossPhase3");
    }

    private void Boss_OnEndPhase3()
    {
        _bossRef.OnEndPhase -= Boss_OnEndPhase3;

        BossFightTime = TimeSinceStart;

        // When this fixed-ID lookup returns null, no time is submitted, but the ending still
        // plays.
        SO_Level levelData = GenericSingleton<GameManager>.Instance.LevelPack.GetLevelFromID("d989e60e-e4dc-4ada-8e55-b5baade2963c", 40);

        if (levelData == null)
        {
            Debug.LogError("No level found to store boss time, wrong ID ?");
        }
        else
        {
            SendPBTime(levelData, BossFightTime, null);
        }

        StartCoroutine(EndBoss());
    }
    #endregion

    #region Utilities
    private void ResetPlayer()
    {
        Player.SetAllCameraEnabled(true);
        Player.SetInvulTime(1);
        Player.Restart(false);
        Player.ChangeState<PlayerAirborneState>();
        Player.AllowInput = true;
    }
    #endregion

    #region LD Manager
    /// <summary>
    /// Intro flyover: the player is frozen with collisions off and the audio listener sits on the
    /// level camera until control is handed back.
    /// </summary>
    protected override IEnumerator EntryCoroutine()
    {
        ParentMusicVariableChanger.SetLockStepValue(true);

        GenericSingleton<PauseManager>.Instance.FadeSoundIn();

        Player.SetAllCameraEnabled(false);

        _soundListenerCamera.enabled = true;
        _soundListenerPlayer.enabled = false;

        _isStarting = true;

        MiscExtensions.SwitchToRewiredMap(ReInput.players.GetPlayer("Player").controllers.maps, "Default");

        Player.AllowInput = false;

        Player.GunAnimator.SetFloat("IsOut", 1);

        Player.ActiveSpeed = Vector3.zero;

        Player.RigidbodyRef.detectCollisions = false;

        Player.ChangeState<PlayerFrozenState>();

        _childCamRef.gameObject.SetActive(true);

        GameManager.GameCam = _childCamRef;

        // Clearing the skip triggers first keeps a skip left over from an earlier run from cutting
        // this animation short.
        LevelAnimator.ResetTrigger("SkipCamAnim");
        LevelAnimator.ResetTrigger("SkipComplete");
        LevelAnimator.SetTrigger("StartCamAnim");
        LevelAnimator.SetBool("GlowActive", true);

        OnCameraAnimationStarted();
        LevelManager.OnCamAnimStart?.Invoke();
        _isInsideCameraAnimation = true;

        _parentManager.ResetCheckPoint(true);

        LevelSoundList["world_intro"]?.Play();
        LevelSoundList["world_music"]?.SetParameter("player_warp_amount", 1);

        if (!(LevelSoundList["world_music"]?.IsPlaying()).GetValueOrDefault())
        {
            LevelSoundList["world_music"]?.Play();
        }

        Time.timeScale = 1;


        ParentMusicVariableChanger.TargetEmitter.SetParameter("camera_progress", 0);

        LevelAnimator.speed = 1;


        if (OptionManager.GameDataIsLoaded && OptionManager.GameDataLoaded.AutoSkipIntro)
        {
            _autoSkipIntro = true;
        }

        // Each frame the animator speed follows Time.timeScale, camera_progress follows the
        // animation's normalised time, and holding Jump drives SkipOpen.
        while (_isInsideCameraAnimation && !_autoSkipIntro)
        {
            LevelAnimator.speed = Time.timeScale;

            ParentMusicVariableChanger.TargetEmitter.SetParameter("camera_progress", LevelAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime);

            LevelAnimator.SetBool("SkipOpen", GameManager.ActiveRewiredPlayer.GetButton("Jump"));
            OnCameraAnimationUpdate();

            yield return null;
        }

        // With auto-skip the loop never ran, so the finish callback is invoked here directly.
        if (_autoSkipIntro)
        {
            OnCameraAnimationFinished();
        }

        LevelManager.OnCamAnimEnd?.Invoke();
        _autoSkipIntro = false;

        Player.RigidbodyRef.detectCollisions = true;

        GameManager.GameCam = Player.PlayerCam;

        _soundListenerCamera.enabled = false;
        _soundListenerPlayer.enabled = true;

        ParentMusicVariableChanger.TargetEmitter.SetParameter("camera_progress", 1);

        yield return null;

        ParentMusicVariableChanger.TargetEmitter.SetParameter("camera_progress", -1);

        yield return null;

        ParentMusicVariableChanger.TargetEmitter.SetParameter("camera_progress", 1);

        ParentMusicVariableChanger.SetLockStepValue(false);

        BeginLoop();
    }

    protected override IEnumerator BeginLoopCoroutine()
    {
        // Only at the start of phase 1 and only until the first crystal exists: cameras go off
        // while it spawns and the loop waits for the controller's flag.
        if (_bossRef == _bossPhase1Ref && !_bossPhase1Ref.HasSpawnFirstCrystal)
        {
            Player.SetAllCameraEnabled(false);

            _bossPhase1Ref.SpawnFirstCrystal();

            yield return new WaitUntil(() => _bossPhase1Ref.HasSpawnFirstCrystal);
        }

        Player.SetAllCameraEnabled(true);

        _bossRef.ResetBoss(false);

        yield return base.BeginLoopCoroutine();
    }

    protected override void OnLevelExit()
    {
        if (_bossRef && !isLoadingScene)
        {
            _bossRef.ResetBoss(true);

            _bossRef.OnEndCinematic -= ResetPlayer;

            _bossRef.OnEndPhase = null;
        }

        base.OnLevelExit();
    }
    #endregion

    #region Camera Cinematic
    private void StartPlayerCameraCinematic(Transform target, bool followTarget = false, float offset = 0f)
    {
        StartCoroutine(PlayerCameraCinematicCoroutine(target, followTarget, offset));
    }

    /// <summary>
    /// Turns the player camera toward target using unscaled time, refilling energy each frame and
    /// stopping its clock while paused; with followTarget the end rotation tracks the target every
    /// frame.
    /// </summary>
    private IEnumerator PlayerCameraCinematicCoroutine(Transform target, bool followTarget, float offset = 0)
    {
        if (offset > 0)
        {
            yield return new WaitForSeconds(offset);
        }

        Player.ForceTimeWarpStart(false);

        Player.ChangeState<PlayerFrozenState>();

        var lastState = Player.ActiveState;

        var startPos = Player.transform.position;

        var startRotation = Player.PlayerCam.transform.rotation;
        var endRotation = Quaternion.LookRotation(target.position - startPos);

        // Example: a 3 s cinematic with the 0.5 s offset gives a 2 s curve; rotation begins after
        // 0.5 s, is evaluated at eT minus 0.5, reaches 1 at 2.5 s, and the loop exits at 3 s.
        var duration = _cinematicDuration - _cinematicOffset * 2;

        AnimationCurve rotationCurve = AnimationCurve.EaseInOut(0, 0, duration, 1);

        float eT = 0;

        while (true)
        {
            Player.PlayerData._energy = Player.PlayerData.EnergyMax;

            if (!PauseManager.IsPaused)
            {
                if (eT > _cinematicOffset && !PauseManager.IsPaused)
                {
                    if (followTarget)
                    {
                        endRotation = Quaternion.LookRotation(target.position - startPos);
                    }

                    Player.ApplyCameraRotation(Quaternion.Lerp(startRotation, endRotation, rotationCurve.Evaluate(eT - _cinematicOffset)));
                }

                if (eT >= _cinematicDuration)
                {
                    break;
                }

                eT += Time.unscaledDeltaTime;
            }

            yield return null;
        }

        Player.ChangeState(lastState);

        Player.ApplyCameraRotation(endRotation);

        Player.ForceTimeWarpStop();
    }  
    #endregion

    #region Boss End
    /// <summary>
    /// Waits in real time so the half-second pause does not depend on Time.timeScale.
    /// </summary>
    IEnumerator EndBoss()
    {
        Player.ChangeState<PlayerFrozenState>();

        yield return new WaitForSecondsRealtime(.5f);

        EndingLoadingScene("BossPhase3", "Scene_Ending");
    } 
    #endregion
}
