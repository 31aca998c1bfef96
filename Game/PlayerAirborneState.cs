/*
 * Runs the player's in-air movement as one state of the character state machine. Each physics step
 * it asks the ground check for a hit along the current speed. When there is one, it starts a
 * coroutine that snaps the body onto that surface, reorients the speed with
 * PlayerGroundedState.OrientSpeed and switches to the grounded state. The coroutine handle is
 * shared with OnLeaveState and AirDashAction, which cancel it. Input steers only the
 * gravity-relative horizontal speed, and gravity is briefly raised by a curve of vertical
 * velocity.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class PlayerAirborneState : PlayerState
{
    public float AirSpeed = 8;
    public float MaxAirDashYSpeed = 10;
    public float MaxHookJumpYSpeed = 22;
    public float AirBrakeMultiplier = 3;

    [Space]
    public Vector2 AirDashVector = new Vector2(3, 10);
    public Vector2 HookJumpVector = new Vector2(2, 6f);
    public AnimationCurve AirDragHorizontalIncrease;
    public AnimationCurve AirJumpImpactCurve;
    
    [Header("Gravity Increase")]
    public AnimationCurve GravityIncreaseRange;
    public float GravityIncreaseRangeUp = .3f;
    public float GravityIncreaseRangeDown = 1;
    public float MaxGravityIncrease = 1;

    RaycastHit _tempGroundHit;
    Coroutine SnapGroundCoroutine;
    float _tempDragValue;

    public PlayerAirborneState(ACharacterController targetController) : base(targetController) { }

    public override void OnEnterState()
    {
        base.OnEnterState();
        // In the air, damping comes from the rigidbody's own drag, set to the y component of the
        // character drag. The grounded state sets it back to zero.
        _rigidB.drag = _characterData.Drag.y;
        GetState<PlayerWallRideState>().WallRideLockOut();
    }

    public override void OnLeaveState()
    {
        base.OnLeaveState();
        if (SnapGroundCoroutine != null) StopCoroutine(SnapGroundCoroutine);
        SnapGroundCoroutine = null;
    }

    public override void Update()
    {
        base.Update();
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();

        if (!IsPulling && !_ControllerTarget.IsStateChangeLocked) ProcessGroundRaycast();

        AchievementData.Instance.AddValue("length_fly", _activeSpeed.magnitude * Time.fixedDeltaTime, Time.fixedTime % 3 <= Time.fixedDeltaTime);
    }

    protected void ProcessGroundRaycast()
    {
        // Only one snap may be pending at a time. Without this guard, each following step would
        // start another coroutine before the first one runs.
        if (SnapGroundCoroutine != null) return;
        if (_PlayerControllerTarget.GroundCheck.ProcessGroundRaycast(_activeSpeed, out _tempGroundHit))
        {
            SnapGroundCoroutine = StartCoroutine(SnapToGroundRaycastPoint(_tempGroundHit));
        }
    }

    protected IEnumerator SnapToGroundRaycastPoint(RaycastHit groundHit)
    {
        yield return new WaitForFixedUpdate();

        Plane gh_Plane = new Plane(groundHit.normal, groundHit.point);
        // Predicts the position one fixed step ahead, projects it onto the hit surface and lifts
        // it a fixed 1.56 units along the surface normal.
        Vector3 targetPosition = gh_Plane.ClosestPointOnPlane(transform.position + _activeSpeed * Time.fixedDeltaTime) + groundHit.normal * 1.56f;
        _rigidB.MovePosition(targetPosition);
        TestImpact(groundHit.normal);

        _previousSpeed = _activeSpeed = PlayerGroundedState.OrientSpeed(_PlayerControllerTarget, _activeSpeed, _previousSpeed, _tempGroundHit.normal);
        _rigidB.velocity = _activeSpeed;

        // Cleared before the state change, because OnLeaveState stops any coroutine still stored
        // here, and that would be this one.
        SnapGroundCoroutine = null;
        ChangeCharacterState<PlayerGroundedState>();
    }

    public override void AirDashAction()
    {
        // A dash cancels a pending snap, so the snap cannot overwrite the dash speed or force the
        // grounded state.
        if (SnapGroundCoroutine != null) StopCoroutine(SnapGroundCoroutine);
        SnapGroundCoroutine = null;
        base.AirDashAction();
    }

    protected void ProcessAirDrag()
    {
        _tempDragValue = 1f - AirDragHorizontalIncrease.Evaluate(_activeSpeed.MagnitudeToKPH()) * Time.fixedDeltaTime;
        _activeSpeed *= _tempDragValue;
    }

    protected override void ProcessNextState()
    {
        base.ProcessNextState();
        // Lands only when the speed is not heading away from the ground. With an upward floor
        // normal, moving straight up gives a dot of -1 and stays airborne, while sliding along the
        // floor gives 0 and lands. Zero speed normalizes to zero and also lands.
        if (IsGrounded && Vector3.Dot(_activeSpeed.normalized, -_PlayerControllerTarget.GroundCheck.ContactNormal) > -.05f)
            ChangeCharacterState<PlayerGroundedState>();
    }

    protected override void ProcessInputs()
    {
        base.ProcessInputs();
        if (!_PlayerControllerTarget.AllowMovement) return;

        var inverseGravRot = Quaternion.Inverse(_PlayerControllerTarget.PlayerData.GetGravityRotation);
        _activeSpeed = inverseGravRot * _activeSpeed;

        var inputDir = new Vector3(PlayerData._rewiredPlayer.GetAxis("Move X"), 0, PlayerData._rewiredPlayer.GetAxis("Move Y")).normalized;
        // The brake factor is never below 1. Input opposite the horizontal speed gives a dot of
        // -1, so the factor equals AirBrakeMultiplier (3 by default). Sideways or forward input
        // gives 1.
        var airBrakeMultiplier = Mathf.Max(-Mathf.Min(Vector3.Dot(_activeSpeed.ZeroY().normalized, inputDir), 0) * AirBrakeMultiplier, 1);

        // The speed is in a frame where gravity points down. Its vertical part is saved and
        // restored, so steering changes only the horizontal part.
        var yedge = _activeSpeed.y;
        _activeSpeed = _activeSpeed.ZeroY().Push(inverseGravRot * _PlayerControllerTarget.PlayerCamRotationY.rotation * inputDir * airBrakeMultiplier * _characterData.Acceleration.y * Time.deltaTime, AirSpeed);
        _activeSpeed.y = yedge;
        _activeSpeed = _PlayerControllerTarget.PlayerData.GetGravityRotation * _activeSpeed;

        // wall ride checks here cause the airborne state can be reached from ungrounded only
        if (InputTestWallRideStart() && !PlayerData._isWallRiding && CheckAnyWallRideColliders())
            ChangeCharacterState<PlayerWallRideState>();
    }

    protected override void ProcessGravity()
    {
        float gravityMultiTemp = _characterData.GravityMultiplier;
        if (!_PlayerControllerTarget.Hook.IsLocked && !IsGrounded)
        {
            _characterData.GravityMultiplier += GravityIncreaseRange.Evaluate((Quaternion.Inverse(_PlayerControllerTarget.transform.rotation) * _rigidB.velocity).y);
        }

        base.ProcessGravity();
        // Restored after the base call, so the curve's addition affects this step only and does
        // not pile up on the shared character data.
        _characterData.GravityMultiplier = gravityMultiTemp;
    }
}
