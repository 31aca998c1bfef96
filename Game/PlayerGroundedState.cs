/*
 * Runs the player's ground movement and the hand-off to the airborne state. On entry, OrientSpeed
 * flattens the carried speed relative to gravity and picks a matching point on GroundSpeedCurve.
 * Each physics step, FixedUpdate applies drag and braking, adds camera-relative acceleration along
 * the ground plane, and caps the speed at GroundSpeedCurve evaluated at _movementElapsedTime.
 * ProcessNextState leaves for the airborne state when pulling with a locked hook or when
 * ungrounded for longer than the coyote time. A jump takes effect one physics step later, through
 * a coroutine. OrientSpeed is static so the airborne snap can reuse it.
 */
using Rewired;
using System;
using System.Collections;
using UnityEngine;

public class PlayerGroundedState : PlayerState
{
    public float JumpSpeed = 8;
    public float GroundedSpeed = 10;
    public float GroundBrakeMultiplier = 2;
    public float CoyoteTime = .4f;
    public AnimationCurve StrafeControlCurve_Speed;
    public AnimationCurve StrafeControlCurve_Angle;
    public AnimationCurve GroundSpeedCurve;
    public AnimationCurve ReverseGroundSpeedCurve;
    [NonSerialized]
    public Vector3 _dynamicVelocity;

    protected float _activeDelayBeforeNotGrounded;
    protected BumpData HeavyFootstepBumpRight;
    protected BumpData HeavyFootstepBumpLeft;
    protected float _movementElapsedTime;
    private Quaternion tempGroundRotation;

    public PlayerGroundedState(ACharacterController targetController) : base(targetController) {
    }
    public override void Init(ACharacterController targetController)
    {
        base.Init(targetController);

        // The left and right bump data are looked up by name once here and reused for every
        // footstep in OnFootStep.
        HeavyFootstepBumpLeft = _PlayerControllerTarget.PlayerShakes.GetShakeData<BumpData>("HeavyStepLeft");
        HeavyFootstepBumpRight = _PlayerControllerTarget.PlayerShakes.GetShakeData<BumpData>("HeavyStepRight");
    }

    public override void OnEnterState()
    {
        base.OnEnterState();
        _PlayerControllerTarget.GunAnimator.SetBool("IsGrounded", true);
        PlayerData._canAirDash = true;
        PlayerData.GS_Airdash_event?.SendEvent(1,false);

        _activeDelayBeforeNotGrounded = CoyoteTime;
        // Rigidbody drag is off on the ground, because FixedUpdate applies ground friction itself
        // through Drag.x.
        _rigidB.drag = 0;

        _previousSpeed = _activeSpeed = OrientSpeed(_PlayerControllerTarget, _activeSpeed, _previousSpeed, _PlayerControllerTarget.GroundCheck.ContactNormal, out _movementElapsedTime);
        _rigidB.velocity = _activeSpeed;
    }

    public static Vector3 OrientSpeed(PlayerController playerTarget, Vector3 inSpeed, Vector3 previousSpeed, Vector3 normal)
    {
        float _movementElapsedTime;
        // A convenience overload that discards the elapsed-time result.
        return OrientSpeed(playerTarget, inSpeed, previousSpeed, normal, out _movementElapsedTime);
    }

    public static Vector3 OrientSpeed(PlayerController playerTarget , Vector3 inSpeed , Vector3 previousSpeed , Vector3 normal , out float movementElapsedTime)
    {
        var inverseRot = Quaternion.Inverse(playerTarget.PlayerData.GetGravityRotation);
        inSpeed = inverseRot * inSpeed;
        previousSpeed = inverseRot * previousSpeed;
        // Speed is taken into a frame where gravity points down, and its vertical part is removed,
        // so only horizontal movement carries over.
        inSpeed = inSpeed.ZeroY();

        var inputDir = new Vector3(playerTarget.PlayerData._rewiredPlayer.GetAxis("Move X"), 0, playerTarget.PlayerData._rewiredPlayer.GetAxis("Move Y"));
        var angle = (inverseRot * playerTarget.PlayerCamRotationY.rotation * inputDir).AnglePercent(inSpeed.normalized);

        // ReverseGroundSpeedCurve turns a speed into a position on GroundSpeedCurve's time axis.
        // The InverseLerp factor goes from 0 at an angle value of -0.5 or below to 1 at 0.5 or
        // above, and scales the previous speed before that lookup.
        movementElapsedTime = playerTarget.GetState<PlayerGroundedState>().ReverseGroundSpeedCurve.Evaluate(previousSpeed.Multiply(Axis.y, .5f).magnitude * Mathf.InverseLerp(-.5f, .5f, angle));
        Quaternion	groundRotation = Quaternion.FromToRotation(playerTarget.transform.up, playerTarget.GroundCheck.ContactNormal);
        // After ClampMagnitude, the direction has length 1 at most, so the resulting length is
        // GroundSpeedCurve at the found time, or less when the horizontal speed was under 1. A
        // zero speed gives zero.
        Vector3 orientatedSpeed = Vector3.ClampMagnitude(playerTarget.PlayerData.GetGravityRotation * inSpeed, 1) * playerTarget.GetState<PlayerGroundedState>().GroundSpeedCurve.Evaluate(movementElapsedTime);

        return orientatedSpeed;
    }

    public override void OnLeaveState()
    {
        _PlayerControllerTarget.GunAnimator.SetBool("IsGrounded", false );
        base.OnLeaveState();
    }

    public override void Update()
    {
        base.Update();
        // Checked after base.Update, so nothing below runs once another state is active.
        if (!(_ControllerTarget.ActiveState is PlayerGroundedState)) return;

        if (PlayerData._hasReleasedVault )
            PlayerData._canVault = true;

          _PlayerControllerTarget.GetSoundList["character_footsteps"].gameObject.SetActive(IsGrounded);
        // Speed relative to GroundedSpeed, so 15 units at the default of 10 gives 1.5.
        _PlayerControllerTarget.GunAnimator.SetFloat("MoveSpeedPercent", _activeSpeed.magnitude / GroundedSpeed);
    }

    protected override void ProcessNextState()
    {
        base.ProcessNextState();
        if (InputTestPulling() && _PlayerControllerTarget.Hook.IsLocked)
        {
            ChangeCharacterState<PlayerAirborneState>();
            return;
        }

        if (!IsGrounded )
        {
            if (_activeDelayBeforeNotGrounded < 0)
            {
                ChangeCharacterState<PlayerAirborneState>();
                return;
            }
            else
            {
                // Coyote time: while ungrounded, the timer counts down in frame time, and the
                // state changes only once it drops below zero, about 0.4 s at the default.
                // Touching ground refills it.
                _activeDelayBeforeNotGrounded -= Time.deltaTime;
            }
        }
        else
        {
            _activeDelayBeforeNotGrounded = CoyoteTime;
        }
    }

    public override void FixedUpdate()
    {
        // During replay the whole step is skipped, base.FixedUpdate included.
        if (GameManager.IsInReplay) return;

        AchievementData.Instance.AddValue("length_run", _activeSpeed.magnitude * Time.fixedDeltaTime, Time.fixedTime % 3 <= Time.fixedDeltaTime);

        var inputDir = new Vector3(PlayerData._rewiredPlayer.GetAxis("Move X"), 0, PlayerData._rewiredPlayer.GetAxis("Move Y")).normalized;
        if (!_PlayerControllerTarget.AllowMovement) inputDir = Vector3.zero;
        // The brake factor is never below 1. Input opposite the horizontal speed gives
        // GroundBrakeMultiplier, 2 by default, and any other direction gives 1.
        var brakeMultiplier = Mathf.Max(-Mathf.Min(Vector3.Dot(_PlayerControllerTarget.PlayerCamRotationY.rotation * inputDir, _activeSpeed.ZeroY().normalized), 0) * GroundBrakeMultiplier, 1);

        var yedge = _activeSpeed.y;
        // magn is the speed that drag removes this step. For example, speed 10, step 0.02, Drag.x
        // 5 and brake 1 remove 1, leaving 9.
        var magn = (_activeSpeed.magnitude * (Time.fixedDeltaTime * _characterData.Drag.x * brakeMultiplier));
        _activeSpeed *= (1 - Time.fixedDeltaTime * _characterData.Drag.x * brakeMultiplier);

        tempGroundRotation = Quaternion.FromToRotation(transformController.up, _PlayerControllerTarget.GroundCheck.ContactNormal);
        var controlSpeed = tempGroundRotation * _PlayerControllerTarget.PlayerCamRotationY.rotation * inputDir * _characterData.Acceleration.x * Time.fixedDeltaTime;
        // The ratio equals the input length, so with input held, twice the drag loss is redirected
        // toward the input direction. In the example above, 2 is added. With no input,
        // controlSpeed is zero and nothing is added.
        _activeSpeed += controlSpeed.normalized * (magn * 2) * (controlSpeed.magnitude/(_characterData.Acceleration.x * Time.fixedDeltaTime));

        _activeSpeed += controlSpeed;

        if (inputDir.sqrMagnitude != 0) _movementElapsedTime += Time.fixedDeltaTime;
        // The elapsed time grows only while input is held and stays within GroundSpeedCurve's time
        // range. The curve value at that time is the speed cap.
        _movementElapsedTime = Mathf.Clamp(_movementElapsedTime, 0, GroundSpeedCurve.keys.Last().time);
        var clampMagnitude = GroundSpeedCurve.Evaluate(_movementElapsedTime);
        _activeSpeed = Vector3.ClampMagnitude(_activeSpeed, clampMagnitude);

        // While ungrounded, the cap and steering may lower the vertical speed but never raise it.
        if (yedge < _activeSpeed.y && !IsGrounded) _activeSpeed.y = yedge;

        if (_activeSpeed.magnitude < clampMagnitude) 
        {
            // When the speed is under the cap, the elapsed time is reset to the point matching the
            // actual speed, so acceleration resumes from there after a slowdown.
            _movementElapsedTime = ReverseGroundSpeedCurve.Evaluate(_activeSpeed.magnitude);
        }

        base.FixedUpdate();
    }

    public override void ActionJump()
    {
        base.ActionJump();
        StartCoroutine(JumpCoroutine());
    }

    IEnumerator JumpCoroutine() 
    {
        // The jump is applied after the next physics step, then the state changes to airborne.
        yield return new WaitForFixedUpdate();
        TimeStampLevelData.SetIsJumping();

        if (_PlayerControllerTarget.Hook.IsLocked) ActionRetract();
        _PlayerControllerTarget.GetSoundList["character_jump"]?.Play();

        var gravityRot = PlayerData.GetGravityRotation;
        _activeSpeed = Quaternion.Inverse(gravityRot) * _activeSpeed;
        // The speed along gravity is set to JumpSpeed, whatever it was before, and the horizontal
        // speed is kept.
        _activeSpeed.y = JumpSpeed;
        _activeSpeed = gravityRot * _activeSpeed;

        _rigidB.velocity = _activeSpeed;

        ChangeCharacterState<PlayerAirborneState>();
    }

    private float stepLockTimeStamp = 0;
    // anim event
    public void OnFootStep(int direction)
    {
        // Footstep events closer than 0.1 s of real time to the last one are ignored.
        if (Time.realtimeSinceStartup < stepLockTimeStamp + 0.1f) return;
        if (!IsGrounded) return;

        stepLockTimeStamp = Time.realtimeSinceStartup;
        var heavyFootStepBump = direction > 0 ? HeavyFootstepBumpRight : HeavyFootstepBumpLeft;

        // The shake scales from 0 at 1.4 times GroundedSpeed to 1 at 2 times. At the default of
        // 10, a speed of 14 or less gives no shake, 17 gives 0.5, and 20 or more gives 1.
        var multiplierPercent = Mathf.InverseLerp(1.4f, 2f, _activeSpeed.magnitude / GroundedSpeed );
        // The multipliers are written onto the shared bump data before each shake.
        heavyFootStepBump.MultiplierPos = heavyFootStepBump.MultiplierRot = multiplierPercent;

        _PlayerControllerTarget.PlayerCamShakerCustom.Shake<BumpData>(heavyFootStepBump );
        _PlayerControllerTarget.GetSoundList["character_footsteps"].Play();
        _PlayerControllerTarget.GetSoundList["character_footsteps"].SetParameter("player_speed", _activeSpeed.MagnitudeToKPH(), false);
    }

    protected override void ProcessGravity()
    {
        // Gravity applies only when not grounded, which includes the coyote-time window.
        if (!IsGrounded) base.ProcessGravity();
    }
}
