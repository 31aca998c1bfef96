/*
 * Drives the player while riding along a wall. On entry it finds the touched wall colliders,
 * derives a wall normal and turns the current speed along the wall. Each physics step it queries
 * the colliders again, refreshes the normal, and applies wall attraction, drag and camera-relative
 * input, capped by the grounded state's speed curve. The shared _vaultNormal feeds movement,
 * camera roll and pushback. Leaving the state hands control to the grounded state, or pushes the
 * player off the wall into the airborne state, and stamps a time that IsInWallRideLockout compares
 * against.
 */
using UnityEngine;

public class PlayerWallRideState : PlayerState
{
	[Header("Wallrun vars")]
	public float WallRideLockoutDelay = 0.25f;
	/// <summary>
	/// Push-off direction before rotation into world space in ApplyPushback; as a Vector2 it
	/// converts to a vector with z = 0.
	/// </summary>
	public Vector2 WallRideWallPushBackAngle;
	/// <summary>
	/// Evaluated at MagnitudeToKPH of the current speed to scale the push-off vector.
	/// </summary>
	public AnimationCurve WallRideWallPushBackIntensity;
	/// <summary>
	/// Added along the negative normal every physics step, so the player keeps being pulled into
	/// the wall.
	/// </summary>
	public float WallAttractIntensity = 0.1f;
	/// <summary>
	/// Per-second fraction of speed removed by drag; at 0.05 with a 0.02 fixed step, speed is
	/// multiplied by 0.999 each step.
	/// </summary>
	public float WallRideDrag = 0.05f;
	/// <summary>
	/// Refreshed every FixedUpdate; an empty array means no wall is touched, which restores gravity
	/// and ends the ride.
	/// </summary>
	private Collider[] _collidersTouching;
	/// <summary>
	/// Stays zero when it is cleared and not yet recomputed, and ProcessCameraRotationCustom skips
	/// its work in that case.
	/// </summary>
	private Vector3 _vaultNormal = new Vector3();
	/// <summary>
	/// Position on GroundSpeedCurve's time axis; the curve at this time gives the current speed
	/// cap.
	/// </summary>
	protected float _movementElapsedTime;
	/// <summary>
	/// Keeps the last valid rotation for frames where camera forward lies along the wall normal.
	/// </summary>
	private Quaternion movementRotation = Quaternion.identity;
	private float _wallRideLockoutTS;
	/// <summary>
	/// Buffer used to skip repeated collider instance IDs; at most ten colliders are examined.
	/// </summary>
	private int[] tempColliderInstanceId = new int[10];

	protected bool _isTouching
	{
		get
		{
			return _collidersTouching.Length != 0;
		}
	}
	
	public PlayerWallRideState(ACharacterController targetController) : base(targetController){}

	public override void OnEnterState()
	{
		base.OnEnterState();
		// ProcessNormal indexes into this buffer, so it is rebuilt if it is null.
		tempColliderInstanceId = tempColliderInstanceId ?? new int[10];
		_PlayerControllerTarget.OnWallRide?.Invoke();
		PlayerData._isWallRiding = true;
		_PlayerControllerTarget.GunAnimator.SetBool("IsWallRiding", true);
		_collidersTouching = GetWallRideColliders();
		ProcessNormal();
		// Maps the entry speed back to a time on the ground curve, so acceleration continues from
		// the current speed instead of restarting from zero.
		_movementElapsedTime = GetState<PlayerGroundedState>().ReverseGroundSpeedCurve.Evaluate(_previousSpeed.magnitude);
		// Speed is kept in full up to |dot| 0.5 and falls to zero for a head-on hit; for example
		// |dot| 0.75 gives InverseLerp(1, 0.5, 0.75) = 0.5, so half the previous speed survives
		// along the wall plane.
		_activeSpeed = _rigidB.velocity = Vector3.ProjectOnPlane(_activeSpeed, _vaultNormal).normalized * _previousSpeed.magnitude * Mathf.InverseLerp(1f, 0.5f, Mathf.Abs(Vector3.Dot(_activeSpeed.normalized, _vaultNormal)));
		PlayerData._canAirDash = true;
		PlayerData.GS_Airdash_event?.SendEvent(1, false);
	}

	public override void Update()
	{
		base.Update();
		ProcessCameraRotationCustom();
	}

	public override void LateUpdate()
	{
		base.LateUpdate();
		// 1.0 means the player is moving at GroundedSpeed.
		_PlayerControllerTarget.GunAnimator.SetFloat("MoveSpeedPercent", _activeSpeed.magnitude / GetState<PlayerGroundedState>().GroundedSpeed);
	}

	public override void FixedUpdate()
	{
		base.FixedUpdate();
		_collidersTouching = GetWallRideColliders();
		if(_isTouching)
		{
			ProcessNormal();
			ProcessMovement();
		}
	}

	protected void ProcessMovement()
	{
		if (GameManager.IsInReplay)
			return;

		_activeSpeed += -_vaultNormal * WallAttractIntensity;

		// grab movement directon from Camera
		Vector3 movementDir = Vector3.ProjectOnPlane(_PlayerControllerTarget.PlayerCamRotationX.forward, _vaultNormal).normalized;

		// set rotation of the movement vector
		if (Vector3.Angle(movementDir, _vaultNormal) != 0f)
		{
			// LookRotation needs a forward vector that is not parallel to its up vector, so the
			// previous rotation is kept when the angle is zero.
			movementRotation = Quaternion.LookRotation(movementDir, _vaultNormal);
		}

		// add the input, horizontal axis halved
		Vector3 input = new Vector3(PlayerData._rewiredPlayer.GetAxis("Move X") * 0.5f, 0f, PlayerData._rewiredPlayer.GetAxis("Move Y")).normalized;
		// With movement disabled, attraction and drag still act on the player.
		if(!_PlayerControllerTarget.AllowMovement)
			input = Vector3.zero;

		// get every variables ready
		float _appliedDrag = 1f;
		// Equals the speed that drag removes this step; with speed 50, a 0.02 step and drag 0.05
		// that is 0.05, and full input adds back twice that along the input direction.
		float lerpForCorrectDirection = _activeSpeed.magnitude * (Time.fixedDeltaTime * WallRideDrag * _appliedDrag);

		// drag the player
		_activeSpeed *= 1f - Time.fixedDeltaTime * WallRideDrag * _appliedDrag;

		// applying actual forces
		Vector3 proccessedInput = movementRotation * input * _characterData.Acceleration.x * Time.fixedDeltaTime;
		// The magnitude ratio recovers the input length (0 to 1), so partial stick input earns a
		// proportional share of the drag compensation.
		_activeSpeed += proccessedInput.normalized * (lerpForCorrectDirection * 2) * (proccessedInput.magnitude / (_characterData.Acceleration.x * Time.fixedDeltaTime));
		_activeSpeed += proccessedInput;

		if(input.sqrMagnitude != 0f)
		{
			_movementElapsedTime += Time.fixedDeltaTime;
		}

		// Clamped to the last key time so the curve is never evaluated past its end.
		_movementElapsedTime = Mathf.Clamp(_movementElapsedTime, 0f, GetState<PlayerGroundedState>().GroundSpeedCurve.keys.Last().time);
		float maxSpeed = GetState<PlayerGroundedState>().GroundSpeedCurve.Evaluate(_movementElapsedTime);

		_activeSpeed = Vector3.ClampMagnitude(_activeSpeed, maxSpeed);

		if (_activeSpeed.magnitude < maxSpeed)
		{
			// When the speed is below the cap, for example after drag or steering, the elapsed
			// time is resynced to the speed actually held.
			_movementElapsedTime = GetState<PlayerGroundedState>().ReverseGroundSpeedCurve.Evaluate(_activeSpeed.magnitude);
		}
	}

	/// <summary>
	/// Clears the buffer, walks the touching colliders while skipping repeated IDs, and records the
	/// offset from the camera to each collider's closest point; then it sphere-casts back along the
	/// last offset to read the surface normal.
	/// </summary>
	protected void ProcessNormal()
	{
		_vaultNormal.Set(0f, 0f, 0f);

		System.Array.Clear(tempColliderInstanceId, 0,
			tempColliderInstanceId?.Length ?? 0);

		Vector3 direction = new Vector3();
		float shortestDistance = -1;
		for (var index = 0; index < _collidersTouching.Length && index < tempColliderInstanceId.Length; index++)
		{
			if (System.Array.IndexOf(tempColliderInstanceId, _collidersTouching[index].GetInstanceID()) == -1)
			{
				tempColliderInstanceId[index] = _collidersTouching[index].GetInstanceID();
				direction = (_PlayerControllerTarget.PlayerCam.transform.position - _collidersTouching[index].ClosestPoint(_PlayerControllerTarget.PlayerCam.transform.position));
				if (direction.sqrMagnitude < shortestDistance || shortestDistance == -1)
				{
					shortestDistance = direction.sqrMagnitude;
				}
			}
		}

		// Radius 0.2 and an extra 0.1 of length let the cast reach the surface; only
		// VaultLayerMask layers are hit.
		Physics.SphereCast(_PlayerControllerTarget.PlayerCam.transform.position, .2f, -direction, out tempHit,
			direction.magnitude + .1f, _PlayerControllerTarget.VaultLayerMask);
		_vaultNormal = tempHit.normal;
	}

	private RaycastHit tempHit;
	
	private void ProcessCameraRotationCustom()
	{
		if (_vaultNormal.sqrMagnitude == 0f)
			return;

		// Maps the camera-right projection onto the wall direction from -0.7..0.7 to -1..1; a wall
		// directly right gives 1, and a wall straight ahead gives 0.
		float directionValue = Mathf.Lerp(-1, 1, Mathf.InverseLerp(-.7f,.7f, Vector3.Dot(_PlayerControllerTarget.PlayerCamRotationY.right, -_vaultNormal)));
		// Frame-rate-scaled smoothing toward the target roll at a rate of 7 per second.
		_PlayerControllerTarget.CameraRotationValue = Mathf.Lerp(_PlayerControllerTarget.CameraRotationValue, directionValue, 7f * Time.deltaTime);
	}

	/// <summary>
	/// Builds a direction halfway between a wall-facing rotation and the camera rotation, turns it
	/// -90° about the player's up axis, scales it by the curve, then writes the result straight to
	/// the rigidbody.
	/// </summary>
	protected void ApplyPushback()
	{
		_PlayerControllerTarget.GetSoundList["character_jump"]?.Play();

		float pushBackMult = WallRideWallPushBackIntensity.Evaluate(_activeSpeed.MagnitudeToKPH());
		// 90 degrees away from wall + adjustments for camera tilt
		Vector3 awayNormal = Quaternion.Slerp(Quaternion.FromToRotation(Vector3.forward, _vaultNormal), _PlayerControllerTarget.PlayerCam.transform.rotation, 0.5f) * Quaternion.AngleAxis(-90f, transformController.up) * WallRideWallPushBackAngle * pushBackMult;

		var actualAwaySpeed = _activeSpeed.magnitude;
		_activeSpeed = _activeSpeed.Push(awayNormal, Mathf.Max(140, actualAwaySpeed)); 
		_rigidB.velocity = _activeSpeed;
	}
	
	protected override void ProcessGravity()
	{
		// Gravity applies only once no wall collider is touched.
		if (!_isTouching)
			base.ProcessGravity();
	}

	public override void OnLeaveState()
	{
		base.OnLeaveState();
		_PlayerControllerTarget.GunAnimator.SetBool("IsWallRiding", false);
		PlayerData._isWallRiding = false;
		GetState<PlayerWallRideState>().WallRideLockOut();
	}

	protected override void ProcessNextState()
	{
		base.ProcessNextState();
		// Ends when contact is lost or the stop input is given; a state-change lock defers the end
		// to a later step.
		if(!_isTouching || InputTestWallRideStop())
		{
			if (!_PlayerControllerTarget.IsStateChangeLocked)
				ForceWallRideEnd();
		}
	}

	public void ForceWallRideEnd()
	{
		// A grounded exit skips the pushback.
		if(IsGrounded)
		{
			ChangeCharacterState<PlayerGroundedState>();
		}
		else
		{
			ApplyPushback();
			ChangeCharacterState<PlayerAirborneState>();
		}
	}

	public void WallRideLockOut()
	{
		_wallRideLockoutTS = Time.realtimeSinceStartup;
	}

	public bool IsInWallRideLockout()
	{
		// True while fewer than WallRideLockoutDelay seconds have passed since the last
		// WallRideLockOut.
		return (Time.realtimeSinceStartup - _wallRideLockoutTS) < WallRideLockoutDelay;
	}
}
