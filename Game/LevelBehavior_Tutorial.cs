/*
 * A level behaviour for the tutorial. The timer is hidden and not updated, and pause and restart
 * are turned off. Entry locks the music step at 0, switches input to the "Menu" map, disables the
 * child camera and makes the player's camera the game camera. It also moves the audio listener to
 * the player. Beginning the loop soft-resets the player, dynamic objects and checkpoint, then
 * plays the entry animation. It waits for the respawn and for the game to be unpaused before
 * giving input back. EndLoop runs once, showing victory with a time of 0 and switching level.
 * Best-time processing does nothing, and there is no hub landing panel.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class LevelBehavior_Tutorial : ALevelBehavior
{
    public LevelBehavior_Tutorial(LevelManager parentManager) : base(parentManager)
    {
    }

    public override void Init()
    {
        base.Init();
        _parentManager.UpdateTime = false;
        Player.TimerCanvasGroup.alpha = 0;
        PauseManager.CanPause = false;
    }

    protected override IEnumerator EntryCoroutine()
    {
        ParentMusicVariableChanger.ForceStepValueAndLock(0f);
        GenericSingleton<PauseManager>.Instance.SetCanRestart(false);
        Rewired.ReInput.players.GetPlayer("Player").controllers.maps
            .SwitchToRewiredMap("Menu");
        Player.AllowInput = false;
        Player.GunAnimator.SetFloat("IsOut", 1f);
        _childCamRef.gameObject.SetActive(false);

        GameManager.GameCam = Player.PlayerCam;
        
        PauseManager.CanPause = false;

        _soundListenerCamera.enabled = false;
        _soundListenerPlayer.enabled = true;

        ParentMusicVariableChanger.TargetEmitter.SetParameter("camera_progress", 1f);
        yield return null;
    }

    protected override IEnumerator BeginLoopCoroutine()
    {
        _levelEnded = false;
        _playerHasRespawned = false;
        Player.AllowInput = false;
        Player.UnlockStateChange();
        Player.ChangeState<PlayerAirborneState>();
        Player.Restart(false);
        _parentManager.ResetDynamicObjects(false);
        _parentManager.ResetCheckPoint(false);
        Player.EnterAnimation();
        // _playerHasRespawned was cleared above, so this waits for the respawn that follows the
        // entry animation.
        yield return new WaitUntil(() => _playerHasRespawned);

        // Starts the world music only if the event exists and is not already playing, so a
        // replayed loop does not restart it.
        if (LevelDataSO != null && LevelSoundList.HasEvent("world_music") &&
            !LevelSoundList["world_music"].IsPlaying())
        {
            LevelSoundList["world_music"]?.Play();
            LevelSoundList["world_music"]?.SetParameter("player_warp_amount", 1);
        }

        TimeSinceStart = 0f;
        LevelAnimator.SetBool("GlowActive", false);
        // Input and pause come back only once the game is no longer paused.
        yield return new WaitUntil(() => !PauseManager.IsPaused);
        _isStarting = false;
        _canUpdate = true;
        PauseManager.CanPause = true;
        Player.AllowInput = true;
        Rewired.ReInput.players.GetPlayer("Player").controllers.maps
            .SwitchToRewiredMap("Default");
        Player.ChangeState<PlayerAirborneState>();
        OnBeginLoopFinished?.Invoke();
    }

    public override void EndLoop()
    {
        // _levelEnded makes later calls no-ops until BeginLoopCoroutine clears it.
        if (_levelEnded)
        {
            return;
        }

        _levelEnded = true;
        GenericSingleton<PauseManager>.Instance.OpenVictory(0f);
        _parentManager.SwitchLevel();
        GameManager.IsInReplay = false;
    }

    protected override void ProcessBestTime()
    {
    }

    public override System.Type GetHubLandingPanel()
    {
        return null;
    }
}
