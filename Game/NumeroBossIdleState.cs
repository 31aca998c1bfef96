/*
 * Does nothing but count elapsed boss time, a total that is never reset when the state is entered
 * again.
 */
using UnityEngine;

public class NumeroBossIdleState : NumeroBossState
{
    private float _elapsedTime;


    public NumeroBossIdleState(ACharacterController targetController) : base(targetController)
    {
    }

    public override void OnEnterState()
    {
        base.OnEnterState();
        
    }

    public override void Update()
    {
        _elapsedTime += CustomDeltaTime;
    }
}
