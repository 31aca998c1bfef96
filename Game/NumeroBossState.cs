/*
 * Base for the boss states: it gives each state its controller, cast once and cached, plus the
 * boss transform and delta time. OnHurt stores where to resume in a static field shared by every
 * boss state, then enters the hurt state.
 */
using UnityEngine;

public class NumeroBossState : CharacterState
{
    protected static NumeroBossState _nextState;

    private NumeroBossController _castedNumeroBossController;
    protected NumeroBossController _NumeroBossController
    {
        get
        {
            if(!_castedNumeroBossController)
                _castedNumeroBossController = (NumeroBossController)_ControllerTarget;
            return _castedNumeroBossController;
        }
    }

    protected Transform _BossTransform { get { return _NumeroBossController.transform; } }
    protected static float CustomDeltaTime => NumeroBossController.CustomDeltaTime;


    public NumeroBossState(ACharacterController targetController) : base(targetController)
    {
    }

    public void OnHurt()
    {
        _nextState = GetNextState();
        ChangeCharacterState<NumeroBossHurtState>();
    }

    protected virtual NumeroBossState GetNextState()
    {
        return this;
    }
}
