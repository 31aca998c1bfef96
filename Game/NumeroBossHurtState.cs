/*
 * Plays the hurt trigger on entry, then counts boss delta time. Once RecoverDuration has passed,
 * it raises OnRecover and moves to the state stored by OnHurt, which by default is the state that
 * was hurt.
 */
using UnityEngine;

public class NumeroBossHurtState : NumeroBossState
{
    [SerializeField]
    private string _hurtParam = "Hit";

    private float _timeSinceEnter;

    public event System.Action OnRecover;

    public NumeroBossHurtState(ACharacterController targetController) : base(targetController)
    {
    }

    public override void OnEnterState()
    {
        base.OnEnterState();
        _timeSinceEnter = 0;
        _NumeroBossController.AnimatorBoss?.SetTrigger(_hurtParam);
    }

    public override void Update()
    {
        _timeSinceEnter += CustomDeltaTime;

        if (_timeSinceEnter > _NumeroBossController.NumeroBossData.RecoverDuration)
        {
            OnRecover?.Invoke();
            ChangeCharacterState(_nextState);
        }
    }
}
