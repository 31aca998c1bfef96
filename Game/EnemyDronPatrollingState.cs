/*
 * Patrol state for the drone. On entry it finds the path parameter nearest its position; each
 * physics step advances that parameter along the patrol path and steers ActiveSpeed toward the
 * resulting point. Update feeds the movement percentage to the animator, turns the drone toward
 * its velocity and switches to the alert state once a player is in range.
 */
using UnityEngine;

public class EnemyDronPatrollingState : EnemyDronState
{
    private float _TFCache;

    public EnemyDronPatrollingState(ACharacterController targetController) : base(targetController)
    {
    }
  
    public override void OnEnterState()
    {
        base.OnEnterState();
        GetDynamicTF();
    }

    public override void Update()
    {
        _EnemyDronController.AnimatorEnemy.SetFloat("MovementPercent", ActiveSpeed.magnitude / _EnemyDronController.PatrolSpeed);

        ProcessRotation();

        if (ChangePlayerInRange()) ChangeCharacterState<EnemyDronAlertState>();
    }

    public override void FixedUpdate()
    {
        ProcessMovement();
    }

    public void ProcessMovement()
    {
        // The lerp uses unscaled fixed time, so slow motion reaches the movement only through the
        // CustomTimeScale factor.
        ActiveSpeed = Vector3.Lerp(ActiveSpeed, GetTargetSpeed(), 10 * Time.fixedUnscaledDeltaTime) * CustomTimeScale;
    }

    private void ProcessRotation()
    {
        transform.rotation = Quaternion
            .LookRotation(Vector3.Slerp(transform.forward, ActiveSpeed.normalized, 5 * CustomDeltaTime), Vector3.up);
    }

    private Vector3 GetTargetSpeed()
    {
        return (GetCurveTarget() - transform.position) * 10;
    }

    private Vector3 GetCurveTarget()
    {
        // MoveBy advances _TFCache and the controller's PatrolDirection by reference, so each call
        // moves the patrol point on by PatrolSpeed times the step; an extra call per step would
        // speed the patrol up.
        var cp = _EnemyDronController.PatrolPath.ToWorldPosition(_EnemyDronController.PatrolPath.MoveBy(ref _TFCache, ref _EnemyDronController.PatrolDirection, _EnemyDronController.PatrolSpeed * CustomFixedDeltaTime, _EnemyDronController.PatrolClampMode, 0.002f));

        Debug.DrawLine(transform.position, cp, Color.green);
        Utils.DrawSphere(cp, 0.1f, Color.green);

        return cp;
    }

    private void GetDynamicTF()
    {
        // The drone's world position is moved into the path's local space before the nearest-point
        // search.
        _TFCache = _EnemyDronController.PatrolPath.GetNearestPointTF(_EnemyDronController.PatrolPath.transform.worldToLocalMatrix.MultiplyPoint(transform.position));
    }
}
