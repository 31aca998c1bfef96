/*
 * A player state that holds the body still. Speed and rigidbody velocity are zeroed on entry and
 * on exit, and the empty update and gravity overrides keep base movement from running meanwhile.
 */
using UnityEngine;

public class PlayerFrozenState : CharacterState
{ 
    public PlayerFrozenState (ACharacterController targetController) : base(targetController) { }

    public override void OnEnterState()
    {
        base.OnEnterState();

        _activeSpeed.Set(0, 0, 0);
        _rigidB.velocity = _activeSpeed;
    }

    public override void OnLeaveState()
    {
        base.OnLeaveState();

        _activeSpeed.Set(0, 0, 0);
        _rigidB.velocity = _activeSpeed;
    }

    public override void Update()
    {
    }

    public override void FixedUpdate()
    {
    }

    protected override void ProcessGravity() { }
}
