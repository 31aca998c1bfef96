/*
 * Base for boss actions built around a single power object, with each decision in an overridable
 * check. While preparing it counts the power's on-time, creates the power once allowed, moves it,
 * and hands over when IsPrepared holds. Execute activates the power, so it must already exist by
 * then. In the normal phase it deactivates the power and recovers once Duration is reached, and
 * recovery waits one second.
 */
using UnityEngine;

public class NumeroBossPowerAction : NumeroBossAction
{
    [SerializeField] protected SO_NumeroBossSubPhasePower _powerData;
    protected NumeroBossPower _power;

    protected float _powerOnDuration;

    // ---- Core logic

    public override void ResetAction(bool hardReset = false)
    {
        if (_power)
        {
            _power.Stop();
            _power = null;
        }
        base.ResetAction(false);
        // Reports recovery right after the reset.
        InvokeOnRecovered();
    }

    public override void Prepare()
    {
        base.Prepare();
        _powerOnDuration = 0;
        _bossController.StartAiming();
        // Cleared so CanCreatePower allows a new power.
        _power = null;
    }

    public override void Execute()
    {
        base.Execute();
        _power.Activate();
    }

    protected override void DoActionPrepare()
    {
        // Handle power duration
        if (_power != null)
            _powerOnDuration += NumeroBossController.CustomDeltaTime;

        // Handle delayed laser
        if (CanCreatePower())
            CreatePower(GetPowerTargetPos());

        // Handle movement
        if (CanMove())
            DoActionMovement();

        // Handle action
        if (IsPrepared())
            base.DoActionPrepare();
    }

    protected override void DoActionNormal()
    {
        // Handle power duration
        if (PowerIsOn())
            _powerOnDuration += NumeroBossController.CustomDeltaTime;

        // Handle deactivation
        if (CanStopPower())
            _power.Deactivate();

        // Handle movement
        if (CanMove())
            DoActionMovement();

        // Handle recover
        if (CanRecover())
            base.DoActionNormal();
    }

    protected override void DoActionRecover()
    {
        if (_timeSinceDoAction >= 1)
            base.DoActionRecover();
    }

    // ---- Power logic
    protected virtual void DoActionMovement() { }

    protected virtual bool CanCreatePower() => _power == null;
    protected virtual bool PowerIsOn() => true;
    /// <summary>
    /// Duration 3 with a 0.5 s deactivation starts deactivating at 2.5, so it finishes at Duration.
    /// </summary>
    protected virtual bool CanStopPower() => _power.Active && _timeSinceDoAction >= _powerData.Duration - _power.DeactivationDuration;
    protected virtual bool IsPrepared() => _timeSinceDoAction >= _powerData.ActionOffset;
    protected virtual bool CanMove() => _power != null;
    protected virtual bool CanRecover() => _timeSinceDoAction >= _powerData.Duration;

    protected virtual void CreatePower(Vector3 powerTargetPos) { }
    protected virtual Vector3 GetPowerTargetPos() => new Vector3();
}
