/*
 * Idle drone state: sets MovementPercent to zero on entry, then switches to alert once the player
 * is inside the scan cone and in sight.
 */
using UnityEngine;

public class EnemyDronIdleState : EnemyDronState {
    public EnemyDronIdleState(ACharacterController targetController) : base(targetController) {
    }

    public override void OnEnterState() {
	    base.OnEnterState();
	    _EnemyDronController.AnimatorEnemy.SetFloat("MovementPercent", 0);
    }

    public override void Update() {
        if (ChangePlayerInRange()) {
            ChangeCharacterState<EnemyDronAlertState>();
        }
    }
}
