/*
 * Hub behaviour with no timed play. Init stops the level manager from updating time and hides the
 * timer, the entry skips the intro camera animation, and ProcessBestTime does nothing, so no time
 * is stored. BeginLoopCoroutine respawns the player with input off, waits for the respawn, starts
 * the hub music and only then returns control.
 */
using System.Collections;
using Rewired;
using UnityEngine;

public class LevelBehavior_HUB : ALevelBehavior
{
    public LevelBehavior_HUB(LevelManager parentManager) : base(parentManager)
    {
    }



    public override void Init()
    {
        base.Init();

        _parentManager.UpdateTime = false;

        Player.TimerCanvasGroup.alpha = 0;
    }

    protected override IEnumerator EntryCoroutine()
    {
        GenericSingleton<PauseManager>.Instance.SetCanRestart(false);

        // Input starts on the Menu map; BeginLoopCoroutine switches to Default later unless a
        // panel is opening on its own.
        MiscExtensions.SwitchToRewiredMap(ReInput.players.GetPlayer("Player").controllers.maps, "Menu");
        Player.AllowInput = false;

        Player.GunAnimator.SetFloat("IsOut", 1);

        _childCamRef.gameObject.SetActive(false);

        GameManager.GameCam = Player.PlayerCam;

        PauseManager.CanPause = false;

        _soundListenerCamera.enabled = false;
        _soundListenerPlayer.enabled = true;

        ParentMusicVariableChanger.TargetEmitter.SetParameter("camera_progress", 1);

        yield return null;
    }

    protected override IEnumerator BeginLoopCoroutine()
    {
        ParentMusicVariableChanger.SetLockStepValue(false);

        PauseManager.CanPause = true;
        _levelEnded = false;
        _playerHasRespawned = false;
        Player.AllowInput = false;

        Player.ChangeState<PlayerAirborneState>();

        Player.Restart(false);

        _parentManager.ResetDynamicObjects(false);
        _parentManager.ResetCheckPoint(false);

        Player.EnterAnimation();

        // Waits half a real-time second, then until _playerHasRespawned is set, before music and
        // control are restored.
        yield return new WaitForSecondsRealtime(.5f);

        yield return new WaitUntil(() => _playerHasRespawned);

        if (LevelSoundList.HasEvent("world_music"))
        {
            if (!LevelSoundList["world_music"].IsPlaying())
            {
                LevelSoundList["world_music"].Play();
            }

            LevelSoundList["world_music"].SetParameter("player_warp_amount", 1);

            LevelSoundList["world_music"].SetParameter("camera_progress", 1);
        }

        TimeSinceStart = 0;

        LevelAnimator.SetBool("GlowActive", false);

        _isStarting = false;
        _canUpdate = true;

        PauseManager.CanPause = true;

        ParentMusicVariableChanger.SetLockStepValue(false);

        Player.AllowInput = true;

        // With a panel auto-opening and no story to show, the Menu map stays active so the panel
        // keeps input.
        if (!HubManager.IsAutoOpenningPanel || OptionManager.GameDataLoaded.StoryProgression.NeedToDisplayAnyStory())
        {
            MiscExtensions.SwitchToRewiredMap(ReInput.players.GetPlayer("Player").controllers.maps, "Default");
        }

        Player.ChangeState<PlayerAirborneState>();
    }

    protected override void ProcessBestTime()
    {
        return;
    }
}
