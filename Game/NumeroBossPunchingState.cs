/// <summary>
/// Times one punch with a clock advanced by the boss's custom delta time. Until the hit lands it
/// keeps moving toward the target. The hit FX show ImpactFXOffset before _hitOffset, and at
/// _hitOffset HitPunch is called once. After the hit, recovery starts at _timeBeforeRecover; the
/// _isRecovering check makes RecoverCallback run once. The state moves to the next pattern at
/// _timeBeforeRecover plus _recoverDuration, so hit 1, delay 2 and duration 0.5 give a recovery at
/// 2 and an exit at 2.5. SetPunchData fills these timings, and OnEnterState only resets the clock
/// and flags.
/// </summary>
public class NumeroBossPunchingState : NumeroBossPhase2State
{
    private SO_NumeroBossSubPhaseLowPunch LowPunchData;

    protected float _timeSinceEnter;
    protected float _hitOffset;
    protected float _timeBeforeRecover;
    protected float _recoverDuration;

    protected bool _hasDisplayFX;
    protected bool _hasPunched;
    protected bool _isRecovering;

    //Constructor
    public NumeroBossPunchingState(ACharacterController targetController) : base(targetController)
    {
    }
    public float HitOffset { get => _hitOffset; }

    #region CHARACTER STATES

    public override void OnEnterState()
    {
        base.OnEnterState();

        _timeSinceEnter = 0;
        _hasDisplayFX = false;
        _hasPunched = false;
        _isRecovering = false;
    }

    public virtual void SetPunchData()
    {
        LowPunchData = (SO_NumeroBossSubPhaseLowPunch)_NumeroBossPhaseController.SubPhaseAction;

        _hitOffset = LowPunchData.PunchHitOffset;
        _timeBeforeRecover = LowPunchData.PunchAnimDelay;
        _recoverDuration = LowPunchData.RecoverAnimDelay;
    }

    public override void Update()
    {
        _timeSinceEnter += NumeroBossController.CustomDeltaTime;

        if (!_hasPunched) //while punching
        {
            _NumeroBossPhaseController.MoveTranformToTarget();
        }

        if (_timeSinceEnter >= _hitOffset - _NumeroBossController.NumeroBossData.ImpactFXOffset && !_hasDisplayFX)
        {
            _hasDisplayFX = true;
            _NumeroBossPhaseController.DisplayHitFX();
        }

        if (_timeSinceEnter >= _hitOffset && !_hasPunched)
        {
            _hasPunched = true;
            PunchHitCallback();
        }

        if (_hasPunched)
        {
            if (CanRecover())
            {
                _isRecovering = true;
                RecoverCallback();
            }
            if (CanExitState())
            {
                ExitCallback();
            }
        }
    }
    protected virtual void PunchHitCallback()
    {
        _NumeroBossPhaseController.HitPunch();
    }
    protected virtual void RecoverCallback()
    {
    }

    protected virtual void ExitCallback()
    {
        _timeSinceEnter = 0;
        _hasPunched = false;
        ChangeCharacterState(_NumeroBossPhaseController.GetNextPattern());
    }

    protected virtual bool CanRecover()
    {
        return !_isRecovering && _timeSinceEnter >= _timeBeforeRecover;
    }

    protected virtual bool CanExitState()
    {
        return _timeSinceEnter >= _timeBeforeRecover + _recoverDuration;
    }
    #endregion

    protected override NumeroBossState GetNextState()
    {
        return _NumeroBossPhaseController.GetNextPattern();
    }
}
