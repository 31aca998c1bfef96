/*
 * Shared base for drone states. It caches the controller cast to EnemyDronController and exposes
 * the custom time values. It also provides a player-detection test and a bullet-firing helper. Its
 * default reactions switch to the kill state when shot and to the spawning state on restart.
 */
using UnityEngine;

public class EnemyDronState : CharacterState {
    private Vector3 tempPlayerDir;

    private EnemyDronController _castedEnemyDronController;

    protected EnemyDronController _EnemyDronController {
        get {
            if (_castedEnemyDronController == null) {
                _castedEnemyDronController = (EnemyDronController)_ControllerTarget;
            }
            return _castedEnemyDronController;
        }
    }
    
    protected static float CustomDeltaTime => EnemyDronController.CustomDeltaTime;
    protected static float CustomFixedDeltaTime => EnemyDronController.CustomFixedDeltaTime;
    protected static float CustomTimeScale => EnemyDronController.CustomTimeScale;

    public EnemyDronState(ACharacterController targetController) : base(targetController) {
        
    }
    
    protected bool ChangePlayerInRange() {
        tempPlayerDir = _EnemyDronController._SoughtPlayer.transform.position - _EnemyDronController.AimTransform.position;
        // All three must hold, in order: the squared distance is under ScanRange squared, the
        // angle from AimTransform.forward is under half of ScanAngle, and a ray toward the player
        // hits nothing in SightBlockMask. Example: range 20 and angle 90 mean within 20 units and
        // 45°.
        return tempPlayerDir.sqrMagnitude < _EnemyDronController.EnemyDronData.ScanRange * _EnemyDronController.EnemyDronData.ScanRange && Vector3.Angle(tempPlayerDir, _EnemyDronController.AimTransform.forward) < _EnemyDronController.EnemyDronData.ScanAngle * 0.5f && !Physics.Raycast(transform.position, tempPlayerDir.normalized, tempPlayerDir.magnitude, (int) _EnemyDronController.EnemyDronData.SightBlockMask);
    }
    
    protected void ShootBullet(Vector3 direction) {
        // The bullet spawns at the aim point with its rotation and is given the controller as
        // shooter.
        Instantiate(_EnemyDronController.EnemyDronData.BulletPrefab, _EnemyDronController.AimTransform.position, _EnemyDronController.AimTransform.rotation).Shoot(_EnemyDronController, direction);
        _EnemyDronController.GetSoundList["EnemyDron Shoot"].Play();
    }
    
    public override void BulletHit(RayCastCollisionCustom colli) {
	    // The lock is lifted only for the kill transition and the OnKill call, then restored to
	    // its earlier value.
	    bool wasStateChangeLocked = _EnemyDronController.IsStateChangeLocked;
	    
	    _EnemyDronController.IsStateChangeLocked = false;
        ChangeCharacterState<EnemyDronKillState>();
        _EnemyDronController.OnKill?.Invoke(colli.gameObject);
        _EnemyDronController.IsStateChangeLocked = wasStateChangeLocked;
    }
    
    public override void OnRestart(bool isHardReset, bool isSilentRespawn = false) {
        base.OnRestart(isHardReset, isSilentRespawn);
        ChangeCharacterState<EnemyDronSpawningState>();
    }
}
