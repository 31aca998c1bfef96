/*
 * Waits WarmupTime in boss delta time after entry, then calls SetSecondState every frame until the
 * controller switches to another state.
 */
using UnityEngine;

public class NumeroBossSpawningState : NumeroBossState
{
    private float _timeSinceEnter;

    public NumeroBossSpawningState(ACharacterController targetController) : base(targetController)
    {
    }

    public override void OnEnterState()
    {
        base.OnEnterState();
        _timeSinceEnter = 0;
    }

    public override void Update()
    {
        _timeSinceEnter += CustomDeltaTime;

        if(_timeSinceEnter > _NumeroBossController.NumeroBossData.WarmupTime)
            _NumeroBossController.SetSecondState();
    }
}
