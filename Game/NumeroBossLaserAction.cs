/*
 * Power action that spawns a laser at a clamped ground position and steers it toward a target.
 * Creation and power-on time both start PreviewOffset seconds before ActionOffset, and steering
 * runs while the on-time is under LaserFollowDuration.
 */
using UnityEngine;

public class NumeroBossLaserAction : NumeroBossPowerAction
{
    protected SO_NumeroBossSubPhaseLaser _laserData;
    protected NumeroBossLaser _laser;

    public override void Init(NumeroBossControllerPhase3 phaseController)
    {
        _laserData = (SO_NumeroBossSubPhaseLaser)_powerData;
        base.Init(phaseController);
    }

    public override void ResetAction(bool hardReset = false)
    {
        // Only lasers with NumeroBossUniqueLaser are destroyed here.
        if (_laser != null && _laser.TryGetComponent(out NumeroBossUniqueLaser uniqueLaser))
        {
            _power = _laser = null;
            Destroy(uniqueLaser.gameObject);
        }
        base.ResetAction(hardReset);
    }

    protected override void DoActionMovement()
    {
        // Each call moves the target 80% of the way from the laser to the target.
        _laser.UpdateTargetPos(Vector3.Lerp(_laser.transform.position, GetPowerTargetPos(), 0.8f));
    }

    protected override bool CanCreatePower() => base.CanCreatePower() && _timeSinceDoAction >= _powerData.ActionOffset - _laserData.PreviewOffset;

    protected override bool PowerIsOn() => _timeSinceDoAction >= _powerData.ActionOffset - _laserData.PreviewOffset;

    protected override bool CanMove() => base.CanMove() && _powerOnDuration < _laserData.LaserFollowDuration;

    protected override void CreatePower(Vector3 powerTargetPos)
    {
        _power = _laser = (NumeroBossLaser)Instantiate(_laserData._prefab);
        powerTargetPos = Vector3.ProjectOnPlane(powerTargetPos, Vector3.up);
        // Clamps the flat distance from the world origin between MinDistanceToEye and
        // MaxDistanceToEye: 5 with a minimum of 20 becomes 20 in the same direction.
        powerTargetPos = powerTargetPos.normalized * Mathf.Max(Mathf.Min(_bossController.MaxDistanceToEye, powerTargetPos.magnitude), _bossController.MinDistanceToEye);
        // The y coordinate is forced to a constant.
        powerTargetPos.y = 708;
        _laser.transform.position = powerTargetPos;
        _laser.Init(powerTargetPos);
    }

    protected override Vector3 GetPowerTargetPos()
    {
        // With a follow time the laser tracks the player now; without one it aims where the player
        // is predicted after PreviewOffset.
        return _laserData.LaserFollowDuration > 0 ?
            _bossController.PlayerRef.transform.position : _bossController.GetEstimatedNextPlayerPos(_laserData.PreviewOffset);
    }
}
