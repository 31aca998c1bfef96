/*
 * A character state that adds nothing beyond the base per-frame update.
 */
using UnityEngine;

public class BossDebugState : CharacterState
{
    public BossDebugState(ACharacterController targetController) : base(targetController)
    {
    }

    public override void Update()
    {
        base.Update();
    }
}
