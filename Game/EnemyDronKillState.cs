/*
 * Dead drone state: on entry it stops the idle and engine sounds, fires Kill, and disables the
 * hitbox, charge particles and look-at. Leaving re-enables only the hitbox.
 */
using UnityEngine;

public class EnemyDronKillState : EnemyDronState {
    public EnemyDronKillState(ACharacterController targetController) : base(targetController) {
    }

    public override void OnEnterState() {
        _EnemyDronController.GetSoundList["EnemyDron Idle"].Stop();
        _EnemyDronController.GetSoundList["EnemyDron Engine"].Stop();
        _EnemyDronController.AnimatorEnemy.SetTrigger("Kill");
        _EnemyDronController.HitBox.enabled = false;
        _EnemyDronController.ChargeParticles.Stop();
        
        _EnemyDronController.LookAtScript.enabled = false;
    }

    public override void OnLeaveState() {
        _EnemyDronController.HitBox.enabled = true;
    }
}
