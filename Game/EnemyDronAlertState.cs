/*
 * On entry it fires the Alert trigger, stops the idle sound and points LookAtScript at the sought
 * player's camera. After AlertTime of drone-scaled time it switches to seeking, and leaving turns
 * the look-at off.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class EnemyDronAlertState : EnemyDronState {
    private float _timeSinceEnter;

    public EnemyDronAlertState(ACharacterController targetController) : base(targetController) {
    }

    public override void OnEnterState() {
	    base.OnEnterState();
	    _EnemyDronController.AnimatorEnemy.SetTrigger("Alert");
	    
	    _EnemyDronController.GetSoundList["EnemyDron Idle"].Stop();
	    _EnemyDronController.LookAtScript.Target = _EnemyDronController._SoughtPlayer.PlayerCam.transform;
	    _EnemyDronController.LookAtScript.enabled = true;
	    _timeSinceEnter = 0;
    }

    public override void Update() {
	    // CustomDeltaTime makes the alert last longer in slow motion and not advance at all while
	    // paused.
	    _timeSinceEnter += EnemyDronController.CustomDeltaTime;

	    if (_timeSinceEnter > _EnemyDronController.EnemyDronData.AlertTime) {
		    ChangeCharacterState<EnemyDronSeekingState>();
	    }
    }

    public override void OnLeaveState() {
	    base.OnLeaveState();
	    _EnemyDronController.LookAtScript.enabled = false;
    }
}
