/*
 * Opening state of a drone. After BehaviorTimeOffset it fires the animator Reset trigger and the
 * spawn sound once; after a further WarmupTime it starts the engine and idle sounds and moves to
 * patrolling when a patrol path is set, otherwise to idle. Entering sets the rigidbody drag from
 * the data's Drag.x.
 */
using UnityEngine;
using FMODUnity;

public class EnemyDronSpawningState : EnemyDronState
{
    private float _timeSinceEnter;
    private bool _hasReset = false;

    public EnemyDronSpawningState(ACharacterController targetController) : base(targetController)
    {
    }

    public override void OnEnterState()
    {
        base.OnEnterState();
        _rigidB.drag = _characterData.Drag.x;
        _timeSinceEnter = 0;
        _hasReset = false;
    }

    public override void Update()
    {
        _timeSinceEnter += CustomDeltaTime;

        if (!_hasReset && _timeSinceEnter > _EnemyDronController.BehaviorTimeOffset)
        {
            _hasReset = true;
            _EnemyDronController.AnimatorEnemy.SetTrigger("Reset");
            _EnemyDronController.GetSoundList["EnemyDron Spawn"].Play();
            // Returning here pushes the warmup check to a later frame, so Reset and WarmupFinished
            // never fire in the same frame.
            return;
        }

        if (_timeSinceEnter > _EnemyDronController.EnemyDronData.WarmupTime + _EnemyDronController.BehaviorTimeOffset)
        {
            _EnemyDronController.AnimatorEnemy.SetTrigger("WarmupFinished");
            _EnemyDronController.GetSoundList["EnemyDron Engine"].Play();
            _EnemyDronController.GetSoundList["EnemyDron Idle"].Play();

            if (_EnemyDronController.PatrolPath != null)
            {
                ChangeCharacterState<EnemyDronPatrollingState>();
                return;
            }

            ChangeCharacterState<EnemyDronIdleState>();
        }
    }
}
