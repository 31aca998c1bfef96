/// <summary>
/// Heavy variant of the punching state. Recovery starts after the punch animation plus a recover
/// offset taken from the heavy-punch sub-phase data, and it reinforces the hand and fires the
/// animator's Recover trigger. Recovery and exit both also need the data's CanRecover flag and a
/// boss that isn't weak, so without these the state doesn't leave.
/// </summary>
public class NumeroBossHeavyPunchingState : NumeroBossPunchingState
{
    private SO_NumeroBossSubPhaseHeavyPunch HeavyPunchData;

    private bool _canRecover;

    public NumeroBossHeavyPunchingState(ACharacterController targetController) : base(targetController)
    {
    }

    public override void SetPunchData()
    {
        HeavyPunchData = (SO_NumeroBossSubPhaseHeavyPunch)_NumeroBossPhaseController.SubPhaseAction;

        _hitOffset = HeavyPunchData.PunchHitOffset;
        _timeBeforeRecover = HeavyPunchData.PunchAnimDuration + HeavyPunchData.RecoverOffset;
        _canRecover = HeavyPunchData.CanRecover;
        _recoverDuration = HeavyPunchData.RecoverAnimDuration;
    }

    protected override void RecoverCallback()
    {
        _NumeroBossPhaseController.ReinforceHand();
        _NumeroBossController.AnimatorBoss.SetTrigger("Recover");
    }
    protected override bool CanRecover()
    {
        return _canRecover && !_NumeroBossPhaseController.IsWeak && base.CanRecover();
    }

    protected override bool CanExitState()
    {
        return _canRecover && base.CanExitState() && !_NumeroBossPhaseController.IsWeak;
    }
}
