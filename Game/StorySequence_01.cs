/*
 * Tutorial phase in which the drone greets the player and control is locked until the first
 * progress signal. Control then returns and the phase waits for a wall ride, holds the player
 * during a second dialog, fades out the wall and hands back to the hub's default story sequence.
 * The phase waits on HasMadeProgress three times, and the middle wait is released by the player's
 * OnWallRide event through WallRideCallback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// You can use this script whenever it stands that you want something to happen when riley enters and exits a certain hub!
/// </summary>
public class StorySequence_01 : StorySequence
{
    /// <summary>
    /// The default sequence that will trigger itself at the hub whenever Riley enters it
    /// </summary>
    /// <returns></returns>
    [ScriptedPhase(0)]
    protected IEnumerator PhaseCoroutine_00()
    {
        DronRef.ForceLookAt(TargetPlayer.transform);
        TargetPlayer.AllowInput = false;
        TargetPlayer.AllowMovement = false;
        yield return new WaitForSeconds(0.75f);
        DronMovementAnimator.SetTrigger("MoveToPlayer");
        yield return new WaitForSeconds(0.75f);
        LookAtSpeaker(Dialogs[0], 0.5f);
        yield return new WaitForSeconds(0.75f);
        Dialogs[0].LaunchDialog();
        yield return new WaitForSecondsRealtime(0.5f);
        TargetPlayer.EnterAnimation();

        yield return new WaitUntil(() => HasMadeProgress);

        TargetPlayer.AllowInput = true;
        TargetPlayer.AllowMovement = true;
        Rewired.ReInput.players.GetPlayer("Player").controllers.maps.SwitchToRewiredMap("Default");
        TargetPlayer.ChangeState<PlayerAirborneState>();
        // Subscribed only at this point, so wall rides during the opening dialog do not count as
        // progress.
        TargetPlayer.OnWallRide += WallRideCallback;
        StopPlayerLookTarget();


        InputPrompt promptInstance = Instantiate(InputPromptPrefab);
        promptInstance.SetInputPromptSprite("Jump", true);

        yield return new WaitUntil(() => HasMadeProgress);

        // For 2 real-time seconds the player's state cannot change while dialog 1 starts. After
        // that, a wall ride that is still running is forced to end.
        TargetPlayer.IsStateChangeLocked = true;
        TargetPlayer.AllowInput = false;
        TargetPlayer.OnWallRide -= WallRideCallback;
        promptInstance.Remove();
        Dialogs[1].LaunchDialog();
        yield return new WaitForSecondsRealtime(0.5f);
        LookAtSpeaker(Dialogs[1], 0.5f);
        yield return new WaitForSecondsRealtime(2f);
        TargetPlayer.IsStateChangeLocked = false;

        if (TargetPlayer.ActivePlayerState is PlayerWallRideState)
        {
            (TargetPlayer.ActivePlayerState as PlayerWallRideState).ForceWallRideEnd();
        }

        // _wallInstance is set only by LookAtWall, which must have run before this line.
        _wallInstance.GetComponentInChildren<MaterialFader>().Hide(1f);

        yield return new WaitUntil(() => HasMadeProgress);


        DronMovementAnimator.SetTrigger("reset");
        yield return new WaitForSeconds(0.5f);
        StopPlayerLookTarget();
        yield return new WaitForSeconds(0.2f);
        GenericSingleton<HubManager>.Instance.ForceDefaultStorySequence();
    }

    private void WallRideCallback()
    {
        ProgressPhase();
    }

    // Unity Callbacks
    public GameObject WallPrefabRef = null;
    /// <summary>
    /// Set by LookAtWall. Its MaterialFader is shown at once and hidden again by the phase over 1
    /// second.
    /// </summary>
    private GameObject _wallInstance = null;
    public void LookAtWall()
    {
        _wallInstance = Instantiate(WallPrefabRef);
        _wallInstance.GetComponentInChildren<MaterialFader>().Show(0f);
        PlayerLookTarget(_wallInstance.transform, 0.5f, true);
    }

    /// <summary>
    /// Removes the handler if the object is destroyed between the subscription and its removal
    /// inside the phase.
    /// </summary>
    private void OnDestroy()
    {
        TargetPlayer.OnWallRide -= WallRideCallback;
    }
}
