/// <summary>
/// Aims before a punch. On entry it starts aiming and reads the punch sub-phase data. Each update
/// then advances a boss-time clock and moves toward the player. At ActionOffset minus PreviewOffset
/// it computes the target once, and from ActionOffset on it calls Punch with the data's side on
/// each update. For example, offsets of 2 and 0.5 give a preview at 1.5 seconds and the punch at 2.
/// </summary>
public class NumeroBossPreparePunchState : NumeroBossPhase2State
{
    private SO_NumeroBossSubPhasePunch PunchData;

    private float _timeSinceEnter;
    private float _previewOffset;

    private bool _hasDisplayPreview;

    public NumeroBossPreparePunchState(ACharacterController targetController) : base(targetController)
    {
    }

    public override void OnEnterState()
    {
        base.OnEnterState();

        _timeSinceEnter = 0;
        _hasDisplayPreview = false;

        _NumeroBossPhaseController.StartAiming();

        PunchData = (SO_NumeroBossSubPhasePunch)_NumeroBossPhaseController.SubPhaseAction;
        _previewOffset = PunchData.ActionOffset - PunchData.PreviewOffset;
    }

    public override void Update()
    {
        _timeSinceEnter += NumeroBossController.CustomDeltaTime;

        _NumeroBossPhaseController.MoveTranformToPlayer();

        if (!_hasDisplayPreview && _timeSinceEnter >= _previewOffset)
        {
            _hasDisplayPreview = true;
            _NumeroBossPhaseController.ComputeTargetPos(PunchData.PreviewOffset);
        }

        if (_hasDisplayPreview && _timeSinceEnter >= PunchData.ActionOffset)
        {
            _NumeroBossPhaseController.Punch(PunchData.leftPunch);
        }
    }
}
