/*
 * Runs the player's shared per-state behaviour: it reads Rewired buttons and axes, turns them into
 * hook, pull, shoot, time-warp, jump, hook-jump and air-dash actions, and keeps the player on a
 * locked hook's chain during physics steps. Most state lives in PlayerData (the SO_PlayerData
 * asset), plus the inherited _activeSpeed velocity and the controller's hook, animator, sound list
 * and camera shaker. Init must run before Update, because every InputTest method reads the Rewired
 * player it stores. OnEnterState subscribes to the hook's events and OnLeaveState removes the same
 * four handlers. Each frame Update calls ProcessInputs and then ProcessCameraRotation, while
 * FixedUpdate applies the chain constraint before FixedProcessInputs. Derived states override the
 * virtual InputTest, Action and Process methods.
 */
using System.Collections;
using System.Collections.Generic;
using static Curves;
using UnityEngine;
using Rewired;
using UnityEngine.UI;
using System;

// PlayerController override functions
[System.Serializable]
public class PlayerState : CharacterState
{
	#region Constructors

	/// <summary>
	/// Passes the controller to the base constructor and does no other setup.
	/// </summary>
	public PlayerState( ACharacterController targetController ) : base(targetController)
	{	}

	#endregion

	#region Getters & Setters
	/// <summary>
	/// Cache for the cast below, filled on first access.
	/// </summary>
	protected PlayerController __internalCastedPlayer;

	/// <summary>
	/// Casts _ControllerTarget to PlayerController on first use and reuses the result after that.
	/// The cast throws if the target is some other controller type. If the target is null, the cast
	/// is tried again on every access.
	/// </summary>
	protected PlayerController _PlayerControllerTarget
	{
		get
		{
			if (__internalCastedPlayer == null)
			{
				__internalCastedPlayer = (PlayerController)_ControllerTarget;
			}
			return __internalCastedPlayer;
		}
	}

	public SO_PlayerData PlayerData => _PlayerControllerTarget.PlayerData;

	/// <summary>
	/// While the hook is locked, holding Pull makes the player count as not grounded even when the
	/// ground check reports contact.
	/// </summary>
	protected bool IsGrounded => _PlayerControllerTarget.Hook.IsLocked ? _PlayerControllerTarget.GroundCheck.IsGrounded && !InputTestPulling() : _PlayerControllerTarget.GroundCheck.IsGrounded;

	/// <summary>
	/// Pulling state is read from the gun animator's "Pulling" bool, which ActionPullStart and
	/// ActionPullStop set. With no animator it reads false.
	/// </summary>
	public bool IsPulling => _PlayerControllerTarget.GunAnimator != null && _PlayerControllerTarget.GunAnimator.GetBool("Pulling");

	/// <summary>
	/// Scales the gravity magnitude by the Vector3 _gravityModifier, so the direction of gravity
	/// comes entirely from that modifier.
	/// </summary>
	public Vector3 Gravity => PlayerData._gravityModifier * Physics.gravity.magnitude;
	#endregion

	/// <summary>
	/// Stores the Rewired player named "Player" in PlayerData, where every input test and
	/// ProcessCameraRotation read it. The speed counter is also given this state's rigidbody.
	/// </summary>
	public override void Init( ACharacterController targetController )
	{
		base.Init( targetController );

		//LOAD CONTROLLER
		PlayerData._rewiredPlayer = ReInput.players.GetPlayer( "Player" );
		_PlayerControllerTarget.SpeedCounterRef.Init( _rigidB );
	}

	/// <summary>
	/// Handlers are added before base.OnEnterState, so hook events raised during base entry already
	/// reach this state.
	/// </summary>
	public override void OnEnterState()
	{
		_PlayerControllerTarget.Hook.OnNewState += OnHookStateChange;
		_PlayerControllerTarget.Hook.OnShoot += OnShoot;
		_PlayerControllerTarget.Hook.OnHookHit += OnHookHit;
		_PlayerControllerTarget.Hook.OnHookHitInvalid += OnHookHitInvalid;

		base.OnEnterState();
	}

	/// <summary>
	/// Removes exactly the handlers added in OnEnterState, so re-entering a state does not add
	/// duplicates.
	/// </summary>
	public override void OnLeaveState()
	{
		_PlayerControllerTarget.Hook.OnNewState -= OnHookStateChange;
		_PlayerControllerTarget.Hook.OnShoot -= OnShoot;
		_PlayerControllerTarget.Hook.OnHookHit -= OnHookHit;
		_PlayerControllerTarget.Hook.OnHookHitInvalid -= OnHookHitInvalid;

		// At this point the controller's active state is checked as the new state; when it is
		// PlayerFrozenState the wind sound is muted.
		if (_PlayerControllerTarget.ActiveState is PlayerFrozenState)
		{
			_PlayerControllerTarget.GetSoundList["character_wind_speed"].SetParameter("player_speed", 0f);
		}

		base.OnLeaveState();
	}

	/// <summary>
	/// Shooting needs five things: enough energy for one shot, shooting allowed, an active hook
	/// object, an idle hook, and more than 0.08 s of unscaled time since the last retract began.
	/// OnHookStateChange sets that retract time stamp when the hook enters Retracting.
	/// </summary>
	bool _canShoot => PlayerData._energy >= PlayerData.EnergyPerShot
		&& PlayerData._allowShoot
		&& _PlayerControllerTarget.Hook.gameObject.activeInHierarchy
		&& Time.unscaledTime - PlayerData._hookRetractTimeStamp > 0.08f
		&& _PlayerControllerTarget.Hook.ActiveState == GrapplingHookState.Idle;

	#region INPUT CONDITIONS
	protected bool InputLocked()
	{
		return false;
	}
	/// <summary>
	/// A jump only fires in PlayerGroundedState. The lockout compares unscaled time, so time warp
	/// does not stretch the delay set by LockoutJump.
	/// </summary>
	public virtual bool InputTestJump()
	{
		return PlayerData._rewiredPlayer.GetButtonDown( "Jump" ) && _PlayerControllerTarget.AllowMovement && Time.unscaledTime > PlayerData._jumpLockOutTimeStamp && this is PlayerGroundedState;
	}
	/// <summary>
	/// Uses the same "AirDash" button as InputTestAirDash. ProcessInputs tests hook jump first, so
	/// with the hook locked a press becomes a hook jump instead of an air dash.
	/// </summary>
	public virtual bool InputTestHookJump()
	{
		return PlayerData._rewiredPlayer.GetButtonDown( "AirDash" ) && _PlayerControllerTarget.AllowMovement && Time.unscaledTime > PlayerData._jumpLockOutTimeStamp && _PlayerControllerTarget.Hook.IsLocked;
	}
	public virtual bool InputTestAirDash()
	{
		// The parentheses mean (_allowAirDash && _canAirDash) or the InfiniteAirDash cheat, so the
		// cheat bypasses both flags but not the movement or lockout checks.
		return PlayerData._rewiredPlayer.GetButtonDown("AirDash") 
			&& _PlayerControllerTarget.AllowMovement 
			&& Time.unscaledTime > PlayerData._jumpLockOutTimeStamp
			&& (PlayerData._allowAirDash && PlayerData._canAirDash || ConsoleV.ActiveCheats.InfiniteAirDash);
	}
	public virtual bool InputTestCrouch()
	{
		// Tests the held state, not a fresh press, so it stays true for as long as Crouch is down.
		return PlayerData._rewiredPlayer.GetButton( "Crouch" ) && _ControllerTarget.AllowInput;
	}
	public virtual bool InputTestWallRideStart()
	{
		// Needs Jump held, and no wall-ride lockout. ActionJump, AirDashAction, HookJump and
		// ActionRetract all start that lockout.
		return PlayerData._rewiredPlayer.GetButton( "Jump" ) && _PlayerControllerTarget.AllowMovement && !this.GetState<PlayerWallRideState>().IsInWallRideLockout();
	}
	public virtual bool InputTestWallRideStop()
	{
		// Wall riding ends as soon as Jump is released, with no input or movement gate.
		return !PlayerData._rewiredPlayer.GetButton("Jump");
	}
	public virtual bool InputTestLaunch()
	{
		// A launch is accepted while the hook is still retracting as well as when it is idle, so
		// the hook can be fired again during its return.
		return PlayerData._rewiredPlayer.GetButtonDown( "Hook" )
			&& _ControllerTarget.AllowInput 
			&& PlayerData._allowHook
			&& _PlayerControllerTarget.Hook.gameObject.activeInHierarchy
			&& (_PlayerControllerTarget.Hook.ActiveState == GrapplingHookState.Idle || _PlayerControllerTarget.Hook.ActiveState == GrapplingHookState.Retracting);
	}
	public virtual bool InputTestRetract()
	{
		// Retracts on a Retract press, or on releasing Hook when the loaded options enable
		// AutoReleaseHook (with no options loaded that counts as off). It only applies while the
		// hook is locked or still launching.
		return (PlayerData._rewiredPlayer.GetButtonDown("Retract") 
			|| ((OptionManager.GameDataLoaded?.AutoReleaseHook ?? false) 
				&& PlayerData._rewiredPlayer.GetButtonUp("Hook"))) 
			&& (_PlayerControllerTarget.Hook.IsLocked 
				|| _PlayerControllerTarget.Hook.ActiveState == GrapplingHookState.Launching) 
			&& _ControllerTarget.AllowInput;
	}
	public virtual bool InputTestPullStart()
	{
		// A press only starts a pull while the hook is locked and the pull has not reached its
		// maximum.
		return PlayerData._rewiredPlayer.GetButtonDown("Pull") 
			&& _ControllerTarget.AllowInput 
			&& _PlayerControllerTarget.Hook.IsLocked 
			&& !PlayerData._isPullMaxed;
	}
	public virtual bool InputTestPulling()
	{
		// Held version of the pull test, used by ProcessInputs to restart a pull that the button
		// was already holding. IsGrounded also uses it.
		return PlayerData._rewiredPlayer.GetButton("Pull") && _ControllerTarget.AllowInput && _PlayerControllerTarget.Hook.IsLocked && !PlayerData._isPullMaxed;
	}
	public virtual bool InputTestPullStop()
	{
		// Release is not tied to the hook being locked, so letting go always reaches
		// ActionPullStop, which ignores the call when no pull is running.
		return PlayerData._rewiredPlayer.GetButtonUp("Pull") && _ControllerTarget.AllowInput;
	}
	public virtual bool InputTestShooting()
	{
		// Requires a fresh Shoot press plus every condition in _canShoot.
		return PlayerData._rewiredPlayer.GetButtonDown( "Shoot" ) && _ControllerTarget.AllowInput && _canShoot;
	}
	public virtual bool InputTestTimeWarpStart()
	{
		return PlayerData._rewiredPlayer.GetButtonDown("Timewarp") 
			&& _ControllerTarget.AllowInput 
			&& PlayerData._canSlowTime 
			&& PlayerData._allowTimeWarp;
	}
	public virtual bool InputTestTimeWarping()
	{
		// True on every frame the button is held. ActionTimeWarpStart returns early once warping,
		// so calling it again each frame is harmless.
		return PlayerData._rewiredPlayer.GetButton("Timewarp") 
			&& _ControllerTarget.AllowInput 
			&& PlayerData._canSlowTime
			&& PlayerData._allowTimeWarp;
	}
	public virtual bool InputTestTimeWarpStop()
	{
		// Ignores AllowInput, so releasing the button still ends the warp while input is disabled.
		return PlayerData._rewiredPlayer.GetButtonUp("Timewarp") 
			&& PlayerData._allowTimeWarp;
	}
	/// <summary>
	/// Returns 0 when input is not allowed, which ProcessInputs treats as no scroll.
	/// </summary>
	public virtual float InputTestScroll()
	{
		if (!_ControllerTarget.AllowInput)
		{
			return 0f;
		}
		return PlayerData._rewiredPlayer.GetAxis("Scroll");
	}

	protected virtual bool InputTestResetDoublePress()
	{
		// Two Reset presses within 0.4 s count as a double press.
		return PlayerData._rewiredPlayer.GetButtonDoublePressDown("Reset", 0.4f) && _PlayerControllerTarget.AllowRestart;
	}
	protected virtual bool InputTestResetSinglePress()
	{
		return PlayerData._rewiredPlayer.GetButtonDown("Reset") && _PlayerControllerTarget.AllowRestart;
	}

	#endregion
	#region Events

	/// <summary>
	/// Sets the animator's IsLocked bool before the same-state check, so even a repeated
	/// notification refreshes it. After that, only a real state change reaches the branches below.
	/// </summary>
	protected void OnHookStateChange(GrapplingHook hookChanging, GrapplingHookState newState, GrapplingHookState oldState)
	{
		_PlayerControllerTarget.GunAnimator.SetBool("IsLocked", newState == GrapplingHookState.Locked);
		if (newState == oldState)
		{
			Debug.Log("Same state change");
			return;
		}

		// Back to Idle means the retract finished: play the finish vibration and sound.
		if (newState == GrapplingHookState.Idle)
		{
			HidSixAxisSensor.PlayVibration("Player_Retract_Vib", HidSixAxisSensor.OverrideNpadStyle.JoyConRight);
			_PlayerControllerTarget.GetSoundList["hook_retract_finish"]?.Play();
		}
		else if (newState == GrapplingHookState.Retracting)
		{
			// Only a retract that starts from Locked plays the start sound and ends any running
			// pull.
			if (oldState == GrapplingHookState.Locked)
			{
				_PlayerControllerTarget.GetSoundList["hook_retract_start"]?.Play();
				ActionPullStop();
			}
			_PlayerControllerTarget.GetSoundList["hook_retract"]?.Play();
			// This time stamp blocks shooting for the next 0.08 s through _canShoot.
			PlayerData._hookRetractTimeStamp = Time.unscaledTime;
		}
		else if (newState == GrapplingHookState.Launching)
		{
			_PlayerControllerTarget.GetSoundList["hook_shoot"]?.Play();
			_PlayerControllerTarget.GetSoundList["hook_travel"]?.Play();
			_PlayerControllerTarget.PlayerCamShakerCustom.Shake(_PlayerControllerTarget.PlayerShakes.GetShakeData("BumpHook"));
			_animToolkit.ActivateParticle("HookShootParticle");
		}
		else if( newState == GrapplingHookState.Locked )
		{
			// Locking onto a surface refreshes dynamic rotation points and restores both air dash
			// and vault.
			_PlayerControllerTarget.Hook.UpdateAllDynamicRotationPoints();
			PlayerData.GS_Airdash_event?.SendEvent(1);
			PlayerData._canAirDash = true;
			PlayerData._canVault = true;
		}
	}

	/// <summary>
	/// Handles the hook's OnShoot event. After a gap longer than ShootSpamDecreaseDelay, the spam
	/// amount is scaled by the curve value. The curve is evaluated at the elapsed time plus the
	/// delay: with a delay of 0.2 and 0.5 s since the last shot, it reads the curve at 0.7.
	/// </summary>
	protected virtual void OnShoot()
	{
		if (Time.time - PlayerData._lastTimeShoot > PlayerData.ShootSpamDecreaseDelay)
		{
			float _timeSinceLastShot = Time.time - PlayerData._lastTimeShoot + PlayerData.ShootSpamDecreaseDelay;
			PlayerData._currentShootSpamAmount *= PlayerData.ShootSpamDecreaseSpeed.Evaluate(_timeSinceLastShot);
		}

		// Clamped before it goes to the sound parameter. The increment added afterwards can push
		// the stored value above 1 until the next shot clamps it again.
		PlayerData._currentShootSpamAmount = Mathf.Clamp01(PlayerData._currentShootSpamAmount);

		_PlayerControllerTarget.GetSoundList["hook_shoot_bullet"]?.Play();
		_PlayerControllerTarget.GetSoundList["hook_shoot_bullet"].SetParameter("shoot_spam", PlayerData._currentShootSpamAmount);
		PlayerData._currentShootSpamAmount += PlayerData.ShootSpamIncreaseAmount;

		PlayerData._lastTimeShoot = Time.time;

		_PlayerControllerTarget.GunAnimator.SetTrigger("Shoot");
		_animToolkit.ActivateParticle("GunFireParticle");

		_PlayerControllerTarget.PlayerCamShakerCustom.Shake(_PlayerControllerTarget.PlayerShakes.GetShakeData("FovShoot"));
		_PlayerControllerTarget.PlayerCamShakerCustom.Shake(_PlayerControllerTarget.PlayerShakes.GetShakeData("BumpShootCam"));
		
		// Energy is charged here, on the hook's event. ActionShoot itself does not change energy.
		PlayerData._energy -= PlayerData.EnergyPerShot;
	}

	protected virtual void OnHookHit()
	{
		_PlayerControllerTarget.GetSoundList["hook_hit"]?.Play();
		// The locked chain length starts as the player's distance from the active rotation point
		// at the moment of the hit.
		_PlayerControllerTarget.Hook.SetLockedActiveChainLength( (transformController.position - _PlayerControllerTarget.Hook.ActiveRotationPoint).magnitude );
		_PlayerControllerTarget.Hook.UpdateAllDynamicRotationPoints();
	}

	protected virtual void OnHookHitInvalid()
	{
		_PlayerControllerTarget.GetSoundList["hook_hit_invalid"]?.Play();
	}

	/// <summary>
	/// Stops vault and time warp, which both return early when inactive, then forces time scale and
	/// warp visuals back to normal so death is never played slowed.
	/// </summary>
	public override void OnKill( GameObject killer )
	{
		base.OnKill( killer );

		HidSixAxisSensor.PlayVibration("Player_Die_Vib");

		ActionVaultEnd();
		ActionTimeWarpStop();
		PlayerData.ActiveTimeWarpValue = 1f;
		Time.timeScale = 1f;
		PlayerData._activeWarpAmount = 0f;
		_PlayerControllerTarget.GetSoundList["character_timewarp_snapshot"].SetParameter( "player_warp_amount", PlayerData._activeWarpAmount );
		_PlayerControllerTarget.SpeedCounterRef.SetTimeWarpBars(PlayerData._activeWarpAmount);
		_PlayerControllerTarget.VignetteTimeWarp.DistanceMultiplier = 0f;
		_PlayerControllerTarget.GetSoundList["character_wind_speed"].SetParameter("player_speed", 0f);
		_PlayerControllerTarget.GetSoundList["character_death"]?.Play();
		_PlayerControllerTarget.GunAnimator.SetTrigger("Death");
		PlayerData.GS_Death_event?.PlayEvent();
	}

	/// <summary>
	/// Runs the base restart, then starts the respawn sequence as a coroutine.
	/// </summary>
	public override void OnRestart( bool isHardReset, bool isSilentRespawn = false )
	{
		base.OnRestart( isHardReset, isSilentRespawn );
		StartCoroutine( RespawnCoroutine( isHardReset, isSilentRespawn ) );
	}

	/// <summary>
	/// Part of the work happens at once: stop warp and pull, reset animator flags, disable
	/// collisions, retract the hook, freeze the player and start a fade. After 0.2 s, energy and
	/// abilities are restored, the player is placed at the respawn point with zero speed, and
	/// collisions come back on.
	/// </summary>
	IEnumerator RespawnCoroutine( bool isHardReset, bool isSilentRespawn = false )
	{
		PauseManager.CanPause = false;
		AchievementData.Instance._temp_hasUsedTimeWarp = false;
		AchievementData.Instance.AddValue("retry_amount", 1, true);
		PlayerData.GS_Controls_event?.PlayEvent();
		ActionTimeWarpStop();
		ActionPullStop();

		// Turns every ground-check collider back on, whatever state disabled them.
		for (int i = 0; i < _PlayerControllerTarget.GroundCheck.GroundCheckColliders.Length; i++)
		{
			_PlayerControllerTarget.GroundCheck.GroundCheckColliders[ i ].enabled = true;
		}
		// Time scale is set to 1 before the WaitForSeconds below, so the scaled 0.2 s wait is not
		// stretched by a leftover warp.
		PlayerData.ActiveTimeWarpValue = Time.timeScale = 1f;
		_PlayerControllerTarget.GunAnimator.SetFloat( "MoveSpeedPercent", 0f );

		_PlayerControllerTarget.GunAnimator.SetBool( "Pulling", false );
		_PlayerControllerTarget.GunAnimator.SetBool( "IsLocked", false );
		_PlayerControllerTarget.GunAnimator.SetBool( "IsAiming", false );
		_PlayerControllerTarget.GunAnimator.SetFloat( "TimeWarpTimeLeft", 1f );
		_PlayerControllerTarget.GunAnimator.SetBool( "IsTimeWarping", false );
		_PlayerControllerTarget.GunAnimator.SetBool( "IsWallRiding", false );
		// Collisions stay off until the body has been moved to the respawn point at the end of the
		// coroutine.
		_rigidB.detectCollisions = false;
		TimeStampLevelData.ResetTimeStampRef();
		_PlayerControllerTarget.PlayerCamShakerCustom.Shake( _PlayerControllerTarget.PlayerShakes.GetShakeData("ShakeRespawn") );
		_PlayerControllerTarget.Hook.ForceRetract();

		// The frozen state is entered before the wait, so no input is processed while respawning.
		// OnLeaveState mutes the wind sound for this switch.
		this.ChangeCharacterState<PlayerFrozenState>();

		if(!AutoFade.IsFading)
		{
			// A new fade starts only if none is running. Zero hue and saturation make a grey whose
			// brightness is the FlashBrightness option.
			AutoFade.StartFade(0.1f, 0.1f, 0.5f, Color.HSVToRGB(0f, 0f, OptionManager.GameDataLoaded.FlashBrightness));
		}
		yield return new WaitForSeconds(0.2f);
		if (!_PlayerControllerTarget._isFirstRespawn)
		{
			_PlayerControllerTarget.GetSoundList["character_respawn"]?.Play();
		}
		PlayerData._energy = PlayerData.EnergyMax;
		PlayerData.GS_Airdash_event?.SendEvent(1);
		PlayerData._canAirDash = true;
		PlayerData._isPullMaxed = false;
		PlayerData._isVaulting = false;
		// Falls back to the LevelManager's transform when no respawn point is set.
		Transform respawnPoint = _characterData._respawnPoint ?? LevelManager.Instance.transform;
		_PlayerControllerTarget.ApplyCameraRotation( respawnPoint.rotation );
		transformController.position = respawnPoint.position;
		_rigidB.detectCollisions = true;
		// The stored speed is zeroed first and then copied to the rigidbody, so both agree after
		// the teleport.
		_activeSpeed.Set(0f, 0f, 0f);
		_rigidB.velocity = _activeSpeed;

		// Cleared after the respawn sound check above, so the respawn sound is skipped only for
		// the first respawn.
		_PlayerControllerTarget._isFirstRespawn = false;
		LevelManager.Instance.PlayerHasRespawned();
		_ControllerTarget.OnRespawn?.Invoke();
	}

	#endregion

	#region Updates

	public override void Update()
	{
		// Wind volume follows speed in kph and is set to 0 while paused.
		_PlayerControllerTarget.GetSoundList["character_wind_speed"].SetParameter("player_speed", PauseManager.IsPaused ? 0f : _activeSpeed.MagnitudeToKPH());

		// ^^^ Will be silent when paused
		if (PauseManager.IsPaused)
		{
			return;
		}

		// Mouse look is skipped during replays and while input is disabled.
		if( _ControllerTarget.AllowInput && !GameManager.IsInReplay)
		{
			PlayerData._mouseLook.LookRotation( _PlayerControllerTarget.PlayerCamRotationY, _PlayerControllerTarget.PlayerCamRotationX );
		}
		
		base.Update();

		ProcessInputs();
		ProcessCameraRotation();

		// Maps the current time scale to a warp amount from 0 to 1, then eases it. With
		// TimeScaleValue 0.2 and ActiveTimeWarpValue 0.6, InverseLerp gives (0.6−1)/(0.2−1) = 0.5
		// before easing. This value then drives the sound, the speed-counter bars and the
		// vignette.
		PlayerData._activeWarpAmount = EaseInOutCurve.Evaluate( Mathf.InverseLerp( 1f, PlayerData.TimeScaleValue, PlayerData.ActiveTimeWarpValue ) );
		_PlayerControllerTarget.GetSoundList["character_timewarp_snapshot"].SetParameter( "player_warp_amount", PlayerData._activeWarpAmount);
		_PlayerControllerTarget.SpeedCounterRef.SetTimeWarpBars(PlayerData._activeWarpAmount);
		_PlayerControllerTarget.VignetteTimeWarp.DistanceMultiplier = Mathf.SmoothStep( 0f, PlayerData.VignettingMaxValue, PlayerData._activeWarpAmount );
		
		// Energy as a fraction of the maximum. The gauge maps 0.05–1 onto 0–1, so anything under
		// 5% shows empty, and a factor of 0.525 shows half.
		float _energyFactor = PlayerData._energy / PlayerData.EnergyMax;
		_PlayerControllerTarget.EnergyGage.UpdateValue(Mathf.InverseLerp(0.05f, 1f, _energyFactor), PlayerData._canAirDash);
		
		PlayerData.GS_Controls_event?.AutoUpdate(1);
		// Sends the energy percentage rounded down, so 0.999 becomes 99.
		PlayerData.GS_Energy_event?.AutoUpdate(Mathf.FloorToInt(100f * _energyFactor));
	}

	/// <summary>
	/// base.FixedUpdate runs before the pause check, so it still runs while paused. Everything
	/// after the check is skipped when paused.
	/// </summary>
	public override void FixedUpdate()
	{
		base.FixedUpdate();
		
		if (PauseManager.IsPaused)
		{
			return;
		}
		
		// Chain constraint: when the next step would take the player past the hook's maximum
		// distance, the player is pushed back, the outward part of the velocity is turned
		// sideways, and the body is snapped onto the chain's end.
		if ( _PlayerControllerTarget.Hook.IsLocked )
		{
			// Check if Player is too far from Hook
			if ( IsTooFarFromHook() )
			{
				// if yes : Push him towards Hook
				Vector3 _overshotDistance = _PlayerControllerTarget.Hook.GetPullDynamicMovementDirection( transformController.position );
				// The overshoot is turned into a speed over one fixed step, and the push is capped
				// at the same size.
				_activeSpeed = _activeSpeed.Push( _overshotDistance / Time.fixedDeltaTime, _overshotDistance.magnitude / Time.fixedDeltaTime );

				// Offset from the rotation point to the player, at most the chain's maximum
				// length. It is added back to the rotation point below to place the body.
				Vector3 _distanceFromPlayer = _PlayerControllerTarget.Hook.GetMaxDistance( transformController.position );
				// At 0 or below, the velocity has an outward part along the chain.
				float _angleDifferenceFromMaxDistance = Vector3.Angle( _distanceFromPlayer.normalized, _activeSpeed.normalized ) - 90f;
				// Cancels part of this step's gravity: all of it when the chain points along
				// gravity (hanging straight below the anchor), falling to none at 90° or more.
				_activeSpeed -= Mathf.InverseLerp( 90f, 0f, Vector3.Angle( _distanceFromPlayer.normalized, Gravity.normalized ) ) * Gravity * Time.fixedDeltaTime * PlayerData.GravityMultiplier;

				if ( _angleDifferenceFromMaxDistance <= 0f )
				{
					// Rotates the velocity about the axis perpendicular to both vectors by (angle
					// − 90°), which makes it perpendicular to the chain without changing its
					// length.
					Vector3 _newSpeed = Quaternion.AngleAxis( ( Vector3.Angle( _distanceFromPlayer.normalized, _activeSpeed.normalized ) - 90f ), Vector3.Cross( _activeSpeed.normalized, _distanceFromPlayer.normalized ) ) * _activeSpeed;
					// Small corrections lose a little speed. At 80° the velocity turns 10°, the
					// dot is cos 10° ≈ 0.985, and the speed is multiplied by that. At 60° the dot
					// is cos 30° ≈ 0.87, below 0.95, so the speed is kept.
					if ( Vector3.Dot( _newSpeed.normalized, _activeSpeed.normalized ) > 0.95f )
					{
						_newSpeed *= Vector3.Dot( _newSpeed.normalized, _activeSpeed.normalized );
					}
					_activeSpeed = _newSpeed;
				}

				// Moves the body to the chain's end: the rotation point's world position plus the
				// offset.
				_rigidB.MovePosition( _PlayerControllerTarget.Hook.ActiveRotationPoint.GetWorldPoint() + _distanceFromPlayer );

				// if player is going against ground : jump
				if ( _overshotDistance.y > 0.1f && IsGrounded )
				{
					this.ChangeCharacterState<PlayerAirborneState>();
				}
			}

			// Update Hook Relative Positions
			_PlayerControllerTarget.Hook.UpdateAllDynamicRotationPoints();
		}

		if ( _PlayerControllerTarget.AllowInput)
		{
			FixedProcessInputs();
		}

		// While the pull is at its maximum, the velocity is zeroed every fixed step after the
		// input processing above.
		if (PlayerData._isPullMaxed)
		{
			_activeSpeed = Vector3.zero;
		}

		ProcessAccelerationFeedback();

		if(!GameManager.IsInReplay)
		{
			// The last argument is true once per second, in the fixed step where fixedTime modulo
			// 1 is within one fixedDeltaTime. With a 0.02 s step this happens at fixedTime 3.00
			// but not at 3.04.
			AchievementData.Instance.UpdateValue("max_speed", _activeSpeed.MagnitudeToKPH(), (Time.fixedTime % 1 <= Time.fixedDeltaTime));
		}
	}

	/// <summary>
	/// Blends CameraRotationValue toward a target between −1 and 1. The first matching case wins:
	/// vaulting, then a hook chain at its limit, then steering input when not wall riding. During a
	/// wall ride this method leaves the value unchanged.
	/// </summary>
	protected virtual void ProcessCameraRotation()
	{
		if (PlayerData._isVaulting)
		{
			// The dot with the camera's right vector is mapped from −0.7..0.7 onto −1..1. For
			// example, a dot of 0.35 gives 0.75 and then 0.5, and values outside that range clamp
			// to −1 or 1.
			float _angleDif = Mathf.Lerp(-1f, 1f, Mathf.InverseLerp(-0.7f, 0.7f, Vector3.Dot(_PlayerControllerTarget.PlayerCamRotationY.right, PlayerData._vaultDirection)));
			_PlayerControllerTarget.CameraRotationValue = Mathf.Lerp(_PlayerControllerTarget.CameraRotationValue, _angleDif, 7f * Time.deltaTime);
		}
		else if (IsTooFarFromHook(false))
		{
			float _angleDif = Mathf.Lerp(-1f, 1f, Mathf.InverseLerp(-0.7f, 0.7f, Vector3.Dot(_PlayerControllerTarget.PlayerCamRotationY.right, _PlayerControllerTarget.Hook.GetMaxDistance(transformController.position).normalized)));
			// The roll is reduced to 20% at 15 m/s or less and reaches full strength at 20 m/s.
			float _angleDifFactor = Mathf.Lerp(0.2f, 1f, Mathf.InverseLerp(15f, 20, _activeSpeed.magnitude));
			_PlayerControllerTarget.CameraRotationValue = Mathf.Lerp(_PlayerControllerTarget.CameraRotationValue, _angleDif * _angleDifFactor, 3f * Time.deltaTime);
		}
		else if (!PlayerData._isWallRiding)
		{
			// SECONDARY VARIABLES
			Vector3 _directionToLook = new Vector3(PlayerData._rewiredPlayer.GetAxis("Move X"), 0f, PlayerData._rewiredPlayer.GetAxis("Move Y")) * (_PlayerControllerTarget.AllowInput ? 1 : 0);
			if (_directionToLook.magnitude > 1)
			{
				_directionToLook.Normalize();
			}
			float _angleDif = Vector3Extensions.AnglePercent(_PlayerControllerTarget.PlayerCamRotationY.right, _PlayerControllerTarget.PlayerCamRotationY.rotation * _directionToLook) * -1f * 0.4f * _directionToLook.magnitude;
			// Steering roll ranges from 10% at 15 m/s up to 100% at 35 m/s.
			float _angleDifFactor = Mathf.Lerp(0.1f, 1f, Mathf.InverseLerp(15f, 35, _activeSpeed.magnitude));
			// This branch smooths with unscaled time, so it keeps its pace during time warp. The
			// other two branches use scaled deltaTime.
			_PlayerControllerTarget.CameraRotationValue = Mathf.Lerp(_PlayerControllerTarget.CameraRotationValue, _angleDif * _angleDifFactor, 2f * Time.unscaledDeltaTime);
		}
	}

	protected virtual void ProcessAccelerationFeedback()
	{
	}

	protected override void ProcessGravity()
	{
		// Adds one fixed step of scaled gravity to the stored velocity.
		_activeSpeed += Gravity * Time.fixedDeltaTime * _characterData.GravityMultiplier;
	}

	#endregion

	#region Actions

	/// <summary>
	/// Only fires the hook and records the shot. Energy cost, sound and camera shake happen in
	/// OnShoot, which is subscribed to the hook's OnShoot event.
	/// </summary>
	public virtual void ActionShoot()
	{
		_PlayerControllerTarget.Hook.Shoot();
		PlayerData.GS_Shoot_event?.PlayEvent();
		TimeStampLevelData.SetIsShooting();

		HidSixAxisSensor.PlayVibration("Player_Shoot_Vib", HidSixAxisSensor.OverrideNpadStyle.JoyConRight);
	}

	public virtual void ActionHook()
	{
		// Starts the hook launch. The launching sound and shake come from OnHookStateChange when
		// the hook reports Launching.
		PlayerData.GS_Hook_event?.PlayEvent();
		
		_PlayerControllerTarget.Hook.ShootHook();
		_PlayerControllerTarget.GunAnimator.SetTrigger("Hook");

		TimeStampLevelData.SetIsHookLaunch();

		HidSixAxisSensor.PlayVibration("Player_Shoot_Vib", HidSixAxisSensor.OverrideNpadStyle.JoyConRight);
	}

	public virtual void ActionRetract()
	{
		// Any running pull is stopped before the retract, so pull vibration and sound do not carry
		// over.
		if (IsPulling)
		{
			ActionPullStop();
		}
		
		_PlayerControllerTarget.GetSoundList["character_hand_drop"].Play();
		GetState<PlayerWallRideState>().WallRideLockOut();
		_PlayerControllerTarget.Hook.ForceRetract();
		PlayerData._isPullMaxed = false;
		TimeStampLevelData.SetIsHookRetracting();
	}

	/// <summary>
	/// Calling this again while already warping does nothing. The FOV shake is tied to
	/// TimeWarpShakeNormalizedTime, which follows the warp until it ends.
	/// </summary>
	public virtual void ActionTimeWarpStart()
	{
		if (PlayerData._isTimeWarping)
		{
			return;
		}
		
		PlayerData.GS_Timewarp_event?.PlayEvent();
		AchievementData.Instance._temp_hasUsedTimeWarp = true;

		HidSixAxisSensor.PlayVibration("Player_TimeWarpIn_Vib", HidSixAxisSensor.OverrideNpadStyle.JoyConLeft);
		HidSixAxisSensor.PlayVibration("Player_TimeWarpLoop_Vib", HidSixAxisSensor.OverrideNpadStyle.JoyConLeft, true);

		TimeStampLevelData.SetIsTimeWarpStart();
		PlayerData._isTimeWarping = true;
		_PlayerControllerTarget.GunAnimator.SetBool("IsAiming", true);
		
		_PlayerControllerTarget.GetSoundList["character_timewarp"].SetParameter("timewarp_pitch", PlayerData._energy);
		_PlayerControllerTarget.GetSoundList["character_timewarp"].SetParameter("player_energy", PlayerData._energy);
		_PlayerControllerTarget.GetSoundList["character_timewarp"].Play();
		_PlayerControllerTarget.PlayerCamShakerCustom.Shake(_PlayerControllerTarget.PlayerShakes.GetShakeData("FovTimeWarping"), TimeWarpShakeNormalizedTime, true);
	}

	/// <summary>
	/// While warping, the shake's normalized time is 1 minus the warp amount. Once warping ends,
	/// the shake clears its own callback and stops tracking.
	/// </summary>
	void TimeWarpShakeNormalizedTime(ShakeData targetData)
	{
		if (PlayerData._isTimeWarping)
		{
			targetData.NormalizedTime = 1f - PlayerData._activeWarpAmount;
		}
		else
		{
			targetData.CustomUpdateFunction = null;
		}
	}

	/// <summary>
	/// The time-warp event is stopped before the guard, so it is stopped even when no warp is
	/// running.
	/// </summary>
	public virtual void ActionTimeWarpStop()
	{
		PlayerData.GS_Timewarp_event?.StopEvent();

		if (!PlayerData._isTimeWarping)
		{
			return;
		}

		HidSixAxisSensor.StopVibration("Player_TimeWarpIn_Vib");
		HidSixAxisSensor.StopVibration("Player_TimeWarpLoop_Vib");
		HidSixAxisSensor.PlayVibration("Player_TimeWarpOut_Vib");

		_PlayerControllerTarget.GunAnimator.SetBool("IsAiming", false);
		TimeStampLevelData.SetIsTimeWarpStop();
		PlayerData._isTimeWarping = false;
		_PlayerControllerTarget.GetSoundList["character_timewarp"].SetParameter("player_energy", 0f);
	}

	/// <summary>
	/// Starting again while already pulling does nothing. The boost charge is reset.
	/// </summary>
	public virtual void ActionPullStart()
	{
		if (IsPulling)
		{
			return;
		}

		PlayerData._boostTimeCharged = 0;
		HidSixAxisSensor.PlayVibration("Player_Pull_Vib", HidSixAxisSensor.OverrideNpadStyle.JoyConRight, true);

		TimeStampLevelData.SetIsHookPullStarting();
		_PlayerControllerTarget.GunAnimator.SetBool("Pulling", true);
		_PlayerControllerTarget.GetSoundList["hook_pull"]?.Play();
		PlayerData._timeStampStartPulling = Time.time;
		// Seeds _timePulling from the current speed through ReversePullSpeedCurve, plus one frame.
		// ActionPulling then advances it and uses PullSpeedCurve at that time as its speed cap.
		PlayerData._timePulling = PlayerData.ReversePullSpeedCurve.Evaluate(_activeSpeed.magnitude) + Time.deltaTime;

		_PlayerControllerTarget.PlayerCamShakerCustom.Shake(_PlayerControllerTarget.PlayerShakes.GetShakeData("FovPulling"), PullingNormalizedTime, true);
	}

	/// <summary>
	/// Counts down from the shake curve's last key time as the pull goes on, and stops at 0. With a
	/// last key at 0.5 and 0.2 s of pulling it gives 0.3. When the pull ends, the callback removes
	/// itself.
	/// </summary>
	void PullingNormalizedTime(ShakeData targetData)
	{
		if (IsPulling)
		{
			targetData.NormalizedTime = Math.Max(targetData.ShakeCurve.keys.Last().time + PlayerData._timeStampStartPulling - Time.time, 0);
		}
		else
		{
			targetData.CustomUpdateFunction = null;
		}
	}

	void BumpGunPushCustomUpdate(ShakeData targetData)
	{
		if (IsPulling)
		{
			targetData.NormalizedTime = Math.Max(targetData.ShakeCurve.keys.Last().time + PlayerData._timeStampStartPulling - Time.time, 0);
		}
		else
		{
			targetData.CustomUpdateFunction = null;
		}
	}

	/// <summary>
	/// Follows the boost charge. When the charge is 0, it sets normalized time to 1 and removes
	/// itself.
	/// </summary>
	void GroundBoostChargeShakeNormalizedTime(ShakeData data)
	{
		data.NormalizedTime = PlayerData._boostTimeCharged;
		if (PlayerData._boostTimeCharged == 0)
		{
			data.NormalizedTime = 1f;
			data.CustomUpdateFunction = null;
		}
	}

	/// <summary>
	/// Runs every frame a pull is active. It steers the velocity toward the hook with acceleration,
	/// caps it by PullSpeedCurve, and shortens the chain to the current distance.
	/// </summary>
	public virtual void ActionPulling()
	{
		// PULLING
		Vector3 _vectorTowardsHook = _PlayerControllerTarget.Hook.GetPullDirection( transformController.position );
		// Bends the pull direction toward the camera's forward vector by a factor from 0 to 0.42.
		// The factor is 0 when the dot is −0.5 or lower and 0.42 when it is 0.5 or higher.
		_vectorTowardsHook = Vector3.Slerp( _vectorTowardsHook.normalized, _PlayerControllerTarget.PlayerCamShakerCustom.transform.forward, Mathf.Lerp( 0f, 0.42f, Mathf.InverseLerp( -0.5f, 0.5f, Vector3.Dot( _PlayerControllerTarget.PlayerCamShakerCustom.transform.forward, _vectorTowardsHook ) ) ) );
		// The brake factor is never below 1. It grows only while moving away from the hook: at a
		// dot of −1 with PullingBrakeMultiplier 3 the acceleration is tripled, and any positive
		// dot gives 1.
		float _breakForce = Mathf.Max( -Mathf.Min( Vector3.Dot( _activeSpeed.normalized, _vectorTowardsHook ), 0f ) * PlayerData.PullingBrakeMultiplier, 1f );

		// Resetting the chain length each frame makes the chain shorten as the pull brings the
		// player closer.
		_PlayerControllerTarget.Hook.SetLockedActiveChainLength( (transformController.position - _PlayerControllerTarget.Hook.ActiveRotationPoint).magnitude );

		Vector3 __activeSpeed = _activeSpeed.Push( _vectorTowardsHook * ( PlayerData.PullingAcceleration * _breakForce ) * Time.deltaTime, PlayerData.PullSpeedCurve.Evaluate( PlayerData._timePulling ) );
		_activeSpeed = __activeSpeed;
		PlayerData._timePulling += Time.deltaTime;

		if ( _PlayerControllerTarget.Hook.IsMinPullDistance(1f) )
		{
			// Near the minimum pull distance, 25% of the speed is removed every frame.
			_activeSpeed *= 0.75f;
		}
	}

	/// <summary>
	/// Charges a ground boost while the hook is roughly ahead of the camera and not too far along
	/// the ground normal, and the stick points against the pull. It returns true while charging and
	/// false otherwise.
	/// </summary>
	bool ProcessGroundBoostCharge()
	{
		Vector3 _vectorTowardsHook = _PlayerControllerTarget.Hook.GetPullDirection(transformController.position).normalized;
		float _angle = Vector3.Angle(_vectorTowardsHook, _PlayerControllerTarget.PlayerCamRotationY.forward);
		float _anglePercent = Vector3Extensions.AnglePercent(_vectorTowardsHook, _PlayerControllerTarget.GroundCheck.ContactNormal);
		// If the hook is more than 100° from the camera's forward vector or the ground check
		// fails, the charge decays by one frame's time instead of resetting.
		if (_angle > 100f || Mathf.Abs(_anglePercent) > 0.5f)
		{
			PlayerData._boostTimeCharged = PlayerData._boostTimeCharged.Reduce(Time.deltaTime);
			return false;
		}

		Vector3 _vectorCameraFront = _PlayerControllerTarget.PlayerCamRotationY.rotation * new Vector3(
			PlayerData._rewiredPlayer.GetAxis("Move X"),
			0f,
			PlayerData._rewiredPlayer.GetAxis("Move Y")).normalized;

		float _cameraAngleToPullPercent = Vector3Extensions.AnglePercent(_vectorTowardsHook, _vectorCameraFront);

		// The stick must point against the pull direction (AnglePercent below −0.4). Otherwise the
		// charge is reset to 0 at once.
		if (_cameraAngleToPullPercent < -0.4f)
		{
			// The charge shake starts only on the first charging frame, while the charge is still
			// 0.
			if (PlayerData._boostTimeCharged == 0)
			{
				ShakeData _GroundBoostChargeShake = _PlayerControllerTarget.PlayerShakes.GetShakeData("GroundBoostChargeShake");
				_PlayerControllerTarget.PlayerCamShakerCustom.Shake(_GroundBoostChargeShake, GroundBoostChargeShakeNormalizedTime, true);
			}

			PlayerData._boostTimeCharged += Time.deltaTime;

			if (PlayerData._boostTimeCharged > PlayerData.MinChargeForBoost)
			{
				// Once charged past MinChargeForBoost, a jump, hook-jump or air-dash press
				// releases the boost.
				if (InputTestJump() || InputTestHookJump() || InputTestAirDash())
				{
					ActionGroundBoost();
				}
			}
			return true;
		}
		else
		{
			PlayerData._boostTimeCharged = 0f;
		}
		return false;
	}

	/// <summary>
	/// Launches along the hook direction tilted toward the camera's forward vector by half their
	/// angle, capped at 45°: a 60° difference gives a 30° tilt. The launch strength is
	/// GroundBoostCurve at the charge, scaled by GroundBoostDecreaseCurve at the current speed.
	/// </summary>
	void ActionGroundBoost()
	{
		_PlayerControllerTarget.PlayerCamShakerCustom.Shake(_PlayerControllerTarget.PlayerShakes.GetShakeData("GroundBoostShake"));
		_PlayerControllerTarget.GetSoundList["character_ground_boost"].Play();

		Vector3 _vectorTowardsHook = _PlayerControllerTarget.Hook.GetPullDirection(transformController.position);
		Vector3 _vectorCameraFront = _PlayerControllerTarget.PlayerCamRotationX.forward;
		float _anglePullCameraDifference = Vector3.Angle(_vectorCameraFront, _vectorTowardsHook);
		Vector3 _bounceAxis = Vector3.Cross(_vectorTowardsHook, _vectorCameraFront);
		Vector3 _ActualChargedDirection = Quaternion.AngleAxis((Mathf.Lerp(0, 45, Mathf.InverseLerp(0, 90, _anglePullCameraDifference))), _bounceAxis) * _vectorTowardsHook;

		Quaternion _prependRotation = Quaternion.FromToRotation(Vector3.forward, _ActualChargedDirection);
		float _power = PlayerData.GroundBoostDecreaseCurve.Evaluate(_activeSpeed.magnitude);

		// GroundBoostVector is yawed by −90° and then turned into the charged direction's frame,
		// so its x component becomes the forward part of the launch.
		_activeSpeed += PlayerData.GroundBoostCurve.Evaluate(PlayerData._boostTimeCharged) * _power                                                                                // Magnitude
			 * (_prependRotation * Quaternion.Euler(0f, -90f, 0f) * PlayerData.GroundBoostVector)                                                                                   // Direction
			 ;

		_rigidB.velocity = _activeSpeed;

		// The hook is retracted and the jump lockouts are applied before switching to airborne.
		// Afterwards, state changes are locked for 0.5 s and movement for 0.25 s.
		ActionRetract();
		ActionJump();

		this.ChangeCharacterState<PlayerAirborneState>();
		_PlayerControllerTarget.LockStateChange(0.5f);
		_PlayerControllerTarget.LockMovement(0.25f);
	}

	public virtual void ActionPullStop()
	{
		if (!IsPulling)
		{
			return;
		}

		PlayerData._boostTimeCharged = 0;
		HidSixAxisSensor.StopVibration("Player_Pull_Vib");
		TimeStampLevelData.SetIsHookPullStopping();
		_PlayerControllerTarget.GunAnimator.SetBool("Pulling", false);
		_PlayerControllerTarget.GetSoundList["hook_pull"]?.Stop();
	}

	/// <summary>
	/// Only records the jump time and starts the wall-ride and 0.1 s jump lockouts. The jump
	/// velocity itself is not applied here.
	/// </summary>
	public virtual void ActionJump()
	{
		PlayerData._jumpLastTimeStamp = Time.unscaledTime;
		GetState<PlayerWallRideState>().WallRideLockOut();
		LockoutJump( 0.1f );
	}

	public void LockoutJump( float time )
	{
		// Based on unscaled time, so the lockout lasts the same real time during time warp.
		PlayerData._jumpLockOutTimeStamp = Time.unscaledTime + time;
	}

	public virtual void ActionHookJump()
	{
		TimeStampLevelData.SetIsHookJumping();
		HookJump();
	}

	/// <summary>
	/// Works in a frame aligned with gravity: a falling speed is cancelled to 0, a dash impulse is
	/// added, and the result is turned back into world space and written to the rigidbody.
	/// </summary>
	public virtual void AirDashAction()
	{
		LockoutJump( 0.05f );
		PlayerData.GS_Airdash_active_event?.PlayEvent();
		PlayerData.GS_Airdash_event?.SendEvent(0);
		_PlayerControllerTarget.OnAirDash?.Invoke();
		GetState<PlayerWallRideState>().WallRideLockOut();
		TimeStampLevelData.SetIsAirDashing();
		_PlayerControllerTarget.GunAnimator.SetTrigger( "AirDash" );
		PlayerData._canAirDash = false;
		_PlayerControllerTarget.GetSoundList["character_air_dash"]?.Play();
		_PlayerControllerTarget.GetSoundList["character_hand_dash"].Play();
		_animToolkit.ActivateParticleDetached( "AirDashParticles" );

		_activeSpeed = Quaternion.Inverse(PlayerData.GetGravityRotation) * _activeSpeed;

		_activeSpeed.y = Mathf.Max( 0, _activeSpeed.y );

		Vector3 _XZDirection = new Vector3(
			PlayerData._rewiredPlayer.GetAxisRaw( "Move X" ),
			0f,
			PlayerData._rewiredPlayer.GetAxisRaw( "Move Y" ) )
			.normalized;

		// With no stick input, the rotation is identity and the dash vector below has no
		// horizontal part, so the dash goes straight up.
		Quaternion _xzAngle = _XZDirection.sqrMagnitude == 0 ? Quaternion.identity : Quaternion.AngleAxis( Vector3.Angle( Vector3.forward, _XZDirection ), Vector3.up );
		float _initialYSpeed = _activeSpeed.y;

		// Shared with HookJump. It is used both to scale the horizontal part and to blend the push
		// cap toward 1000.
		float _airJumpImpactCurveValue = GetState<PlayerAirborneState>().AirJumpImpactCurve.Evaluate( _activeSpeed.magnitude );

		// NORMAL AIR DASH
		if( _activeSpeed.y < GetState<PlayerAirborneState>().MaxAirDashYSpeed )
		{
			// The Vector2 converts to (x, y, 0), and the −90° yaw turns its x into forward. The
			// result is then turned by the stick angle and the camera's yaw.
			Vector2 _dashVector = new Vector2( _XZDirection.magnitude * _airJumpImpactCurveValue, 1f );
			_dashVector.Scale( GetState<PlayerAirborneState>().AirDashVector );
			Vector3 _AirDashVectorFinal = (Quaternion.Inverse(PlayerData.GetGravityRotation)) * _PlayerControllerTarget.PlayerCamRotationY.rotation * _xzAngle * Quaternion.Euler(0,-90,0) * _dashVector;

			_activeSpeed = _activeSpeed.Push( _AirDashVectorFinal, Mathf.Lerp( _activeSpeed.magnitude, 1000, _airJumpImpactCurveValue ) );

			if( _activeSpeed.y > GetState<PlayerAirborneState>().MaxAirDashYSpeed )
			{
				_activeSpeed.y = GetState<PlayerAirborneState>().MaxAirDashYSpeed;
			}
		}

		if( _activeSpeed.y < GetState<PlayerAirborneState>().AirDashVector.y )
		{
			// A shake plays only when the final upward speed is below AirDashVector.y. Its
			// rotation strength is the fraction of AirDashVector.y the dash actually added.
			_PlayerControllerTarget.PlayerCamShakerCustom.Shake( _PlayerControllerTarget.PlayerShakes.GetShakeData< BumpData >( "BumpAirDash" ) ).MultiplierRot = Mathf.InverseLerp( 0, GetState<PlayerAirborneState>().AirDashVector.y, _activeSpeed.y - _initialYSpeed );
		}
		
		_activeSpeed = PlayerData.GetGravityRotation * _activeSpeed;

		// A locked hook is released so the chain constraint does not pull the dash back.
		if ( _PlayerControllerTarget.Hook.IsLocked )
		{
			ActionRetract();
		}

		_rigidB.velocity = _activeSpeed;

		if (this is PlayerGroundedState)
		{
			this.ChangeCharacterState<PlayerAirborneState>();
		}
	}

	/// <summary>
	/// Retracts the hook, halves any downward speed, then pushes along HookJumpVector in the
	/// camera's yaw.
	/// </summary>
	protected void HookJump()
	{
		LockoutJump( 0.05f );
		GetState<PlayerWallRideState>().WallRideLockOut();
		_PlayerControllerTarget.GunAnimator.SetTrigger( "HookJump" );
		_PlayerControllerTarget.GetSoundList["character_hand_jump"].Play();

		ActionRetract();

		if( _activeSpeed.y < 0 )
		{
			_activeSpeed.y *= 0.5f;
		}

		Vector3 _jumpAngle = _PlayerControllerTarget.PlayerCamRotationY.rotation * Quaternion.Euler(0,-90,0) * GetState<PlayerAirborneState>().HookJumpVector;

		float _initialYSpeed = _activeSpeed.y;
		_activeSpeed = _activeSpeed.Push( _jumpAngle, Mathf.Lerp( _activeSpeed.magnitude, 1000, GetState<PlayerAirborneState>().AirJumpImpactCurve.Evaluate( _activeSpeed.magnitude ) ) );
		
		// The upward cap applies only if the player was rising slower than MaxHookJumpYSpeed
		// before the jump. A faster initial rise is left uncapped.
		if( _initialYSpeed < GetState<PlayerAirborneState>().MaxHookJumpYSpeed )
		{
			if( _activeSpeed.y > GetState<PlayerAirborneState>().MaxHookJumpYSpeed )
			{
				_activeSpeed.y = GetState<PlayerAirborneState>().MaxHookJumpYSpeed;
			}
		}

		_rigidB.velocity = _activeSpeed;

		if (this is PlayerGroundedState)
		{
			this.ChangeCharacterState<PlayerAirborneState>();
		}
	}

	public virtual void ActionVaultStart()
	{
		// Starting a vault while already vaulting does nothing, so the start sound plays once.
		if (PlayerData._isVaulting)
		{
			return;
		}
		
		_PlayerControllerTarget.GetSoundList["character_vault_in"].Play();

		PlayerData._hasReleasedVault = false;
		PlayerData._isVaulting = true;
	}

	public virtual void ActionVaultEnd()
	{
		// Ending a vault when none is running does nothing. OnKill and OnAllowInputChanged rely on
		// this.
		if (!PlayerData._isVaulting)
		{
			return;
		}
		
		_PlayerControllerTarget.GetSoundList["character_vault_out"].Play();

		PlayerData._isVaulting = false;
	}

    #endregion


    #region Inputs

    /// <summary>
    /// The order matters: retract is tested before launch, and pull start before pull stop. Jump,
    /// hook jump and air dash are mutually exclusive in that priority.
    /// </summary>
    protected virtual void ProcessInputs()
	{
		// BASIC INPUTS
		if (InputTestRetract())
		{
			ActionRetract();
		}

		if (InputTestLaunch())
		{
			ActionHook();
		}

		if (InputTestShooting())
		{
			ActionShoot();
		}

		if (InputTestTimeWarping())
		{
			ActionTimeWarpStart();
		}
		
		if (InputTestTimeWarpStop())
		{
			ActionTimeWarpStop();
		}
		
		if (InputTestPullStart())
		{
			ActionPullStart();
		}

		if (InputTestPullStop())
		{
			ActionPullStop();
		}

		// Restarts a pull whose button is still held, for example after a new lock, without
		// needing a fresh press.
		if (InputTestPulling() && !IsPulling)
		{
			ActionPullStart();
		}
		
		if (IsPulling)
		{
			ActionPulling();
		}

		if (InputTestJump())
		{
			ActionJump();
		}
		else if (InputTestHookJump())
		{
			ActionHookJump();
		}
		else if (InputTestAirDash())
		{
			AirDashAction();
		}

		if (_PlayerControllerTarget.Hook.IsLocked)
		{
			float _axis = InputTestScroll();
			if (_axis != 0)
			{
				// After normalizing, only the direction of this vector is used, which follows the
				// sign of the scroll. The push size is |axis| × 0.5, so an axis of −0.2 pushes 0.1
				// away from the pull direction.
				Vector3 _pullVector = _PlayerControllerTarget.Hook.GetPullDirection(transformController.position) * _axis * 10f * Time.deltaTime;
				if (_axis > 0)
				{
					_pullVector *= 10;
					// Scrolling forward also resets the chain length to the current distance.
					_PlayerControllerTarget.Hook.SetLockedActiveChainLength( (transformController.position - _PlayerControllerTarget.Hook.ActiveRotationPoint).magnitude );
				}
				_activeSpeed = _activeSpeed.Push( Mathf.Abs( _axis ) * _pullVector.normalized * 0.5f, -1f );
			}
		}

		if (PlayerData._isTimeWarping)
		{
			if (ConsoleV.ActiveCheats.InfiniteEnergy)
			{
				PlayerData._energy = PlayerData.EnergyMax;
			}
			else
			{
				// Energy drains in unscaled time, so the drain rate stays the same no matter how
				// slow time runs.
				PlayerData._energy = PlayerData._energy.Reduce( Time.unscaledDeltaTime * PlayerData.EnergyUsedPerSecond );
			}
			
			// Time warp can continue until energy is exactly 0, and then it stops below.
			PlayerData._canSlowTime = !(PlayerData._energy == 0);
			
			// Eases the time scale toward TimeScaleValue at 5 per real second. For example, from 1
			// toward 0.2 with unscaled delta 0.02, it moves 10% of the gap, to 0.92.
			PlayerData.ActiveTimeWarpValue = Mathf.Lerp(PlayerData.ActiveTimeWarpValue, PlayerData.TimeScaleValue, 5f * Time.unscaledDeltaTime);
			_PlayerControllerTarget.GetSoundList[ "character_timewarp" ].SetParameter( "timewarp_pitch", PlayerData._energy / PlayerData.EnergyMax );
			_PlayerControllerTarget.GetSoundList[ "character_timewarp" ].SetParameter( "player_energy", PlayerData._energy / PlayerData.EnergyMax );
			Time.timeScale = PlayerData.ActiveTimeWarpValue;
			if (!PlayerData._canSlowTime)
			{
				ActionTimeWarpStop();
			}
		}
		else
		{
			// Outside a warp, a new warp needs at least MinEnergyForTimeWarp. The time scale
			// recovers toward 1 at 10 per real second.
			PlayerData._canSlowTime = PlayerData._energy >= PlayerData.MinEnergyForTimeWarp;

			PlayerData.ActiveTimeWarpValue = Mathf.Lerp(PlayerData.ActiveTimeWarpValue, 1f, 10f * Time.unscaledDeltaTime);
			Time.timeScale = PlayerData.ActiveTimeWarpValue;
			// Regenerates 0.5 energy per scaled second, clamped between 0 and EnergyMax.
			PlayerData._energy = PlayerData._energy = Mathf.Clamp(PlayerData._energy + Time.deltaTime * 0.5f, 0, PlayerData.EnergyMax);
		}

		if (InputTestResetDoublePress())
		{
			// A double press kills the player and returns, which skips the animator updates below
			// for this frame.
			_ControllerTarget.OnKill.Invoke( gameObjectController );
			return;
		}
		else if (InputTestResetSinglePress())
		{
			_PlayerControllerTarget.TryToDeActivateGhost();
			_PlayerControllerTarget.DoubleResetPressAnimator.SetTrigger("Exit");
		}

		// Shader Inputs
		_PlayerControllerTarget.GunAnimator.SetFloat("TimeWarpTimeLeft", PlayerData._energy / PlayerData.EnergyMax);
		_PlayerControllerTarget.GunAnimator.SetBool("IsTimeWarping", PlayerData._isTimeWarping);

		if (GenericSingleton<PauseManager>.IsInstantiated)
		{
			_PlayerControllerTarget.GunAnimator.speed = PauseManager.IsPaused ? 0 : 1;
		}
	}

	protected virtual void FixedProcessInputs()
	{
		
	}

	#endregion

	/// <summary>
	/// Predicts the next position from the current speed over one step, using the fixed or frame
	/// delta. For example, an anchor 10 m away with 5 m/s outward speed and a 0.02 s step gives
	/// 10.1 m, which is more than a 10 m maximum. Returns false when the hook is not locked.
	/// </summary>
	protected bool IsTooFarFromHook(bool fixedUpdate = true)
	{
		if(_PlayerControllerTarget.Hook.IsLocked)
		{
			var newPosition = _PlayerControllerTarget.Hook.ActiveRotationPoint - (transformController.position + _activeSpeed * (fixedUpdate ? Time.fixedDeltaTime : Time.deltaTime));
			return newPosition.magnitude > _PlayerControllerTarget.Hook.GetMaxDistance(transformController.position).magnitude;
		}

		return false;
	}

	protected bool CheckAnyWallRideColliders()
	{
		var colliders = GetWallRideColliders();
		if(colliders.Length == 0)
		{
			return false;
		}

		foreach(var collider in colliders)
		{
			var cube = collider.GetComponent<CubeMaterial>();
			// Colliders without a CubeMaterial are ignored. Any cube whose desired type is neither
			// Kill nor Kill_NoHook allows a wall ride.
			if(cube != null && cube.CubeDisplayState.CubeTypeDesired != CubeMaterial.CubeType.Kill_NoHook && cube.CubeDisplayState.CubeTypeDesired != CubeMaterial.CubeType.Kill)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Overlap results are cached per fixed step in static fields shared by every PlayerState. A
	/// second call in the same step returns the cache, and each call returns a new array copy.
	/// </summary>
	protected Collider[] GetWallRideColliders()
	{
		if(Time.fixedTime == WallRideColliderBufferTime)
		{
			return _bufferedWallrideColliders.ToArray();
		}
		
		WallRideColliderBufferTime = Time.fixedTime;
		_bufferedWallrideColliders.Clear();

		for (int i = 0; i < _PlayerControllerTarget.WallRideColliders.Length; i++)
		{
			_bufferedWallrideColliders.AddRange(_PlayerControllerTarget.WallRideColliders[i].Overlap(_PlayerControllerTarget.VaultLayerMask, QueryTriggerInteraction.UseGlobal));
		}
		
		return _bufferedWallrideColliders.ToArray();
	}

	static List<Collider> _bufferedWallrideColliders = new List<Collider>();
	static float WallRideColliderBufferTime = 0;

	/// <summary>
	/// Stores the frame of the last collision, so only the first collision in a frame tests for an
	/// impact.
	/// </summary>
	private int _frameCountLanding = 0;

	public override void OnCollisionEnter( Collision colli )
	{
		// An impact is tested only above 5 m/s on objects outside the NoGroundCheck layer, using
		// the first contact's normal.
		if (_previousSpeed.magnitude > 5f && _frameCountLanding != Time.frameCount && colli.gameObject.layer != LayerMask.NameToLayer("NoGroundCheck"))
		{
			TestImpact(colli.contacts[0].normal);
		}
		base.OnCollisionEnter(colli);
		_frameCountLanding = Time.frameCount;
	}

	/// <summary>
	/// The impact is the previous velocity scaled by how directly it hit the surface. At 20 m/s
	/// with 60° to the normal it measures 10, which is not above 10, so no bump. Straight down at
	/// 20 m/s measures 20.
	/// </summary>
	public virtual void TestImpact( Vector3 normal )
	{
		Vector3 _impactDirection = Mathf.Min(0, Vector3.Dot(_previousSpeed.normalized, normal)) * -_previousSpeed;
		if ( _impactDirection.magnitude > 10f )
		{
			var bump = _PlayerControllerTarget.PlayerCamShakerCustom.Shake<LerpBumpData>(_PlayerControllerTarget.PlayerShakes.GetShakeData<LerpBumpData>("LerpBumpLanding"), false);
			// A downward hit gives positive pitch (−20 m/s vertical gives 10). The vertical part
			// is then capped at 1 for the camera offset.
			bump.BumpAngle = new Vector3( -_impactDirection.y * 0.5f, 0, 0 );
			_impactDirection.y = Mathf.Min(_impactDirection.y, 1);
			bump.BumpPosition = _PlayerControllerTarget.PlayerCam.transform.rotation * _impactDirection * 0.05f;
			bump.Clamp( 0.1f, 10f );
			bump.StartShake( _PlayerControllerTarget.PlayerCamShakerCustom.TargetTransform );
		}

		// The landing sound plays only when not pulling and not already in PlayerGroundedState,
		// and its force parameter is the impact in kph.
		if ( !IsPulling && !(this is PlayerGroundedState) )
		{
			_PlayerControllerTarget.GetSoundList["character_landing_impact"].Play();
			_PlayerControllerTarget.GetSoundList["character_landing_impact"].SetParameter( "player_impact_force", _impactDirection.MagnitudeToKPH() ); 
		}
	}

	public override void OnCollisionStay( Collision colli ) { }

	/// <summary>
	/// A bullet hit kills the player, passing the bullet's sender as the killer.
	/// </summary>
	public override void BulletHit( RayCastCollisionCustom colli )
	{
		base.BulletHit( colli );
		_PlayerControllerTarget.OnKill.Invoke( colli.collisionSender );
	}

	/// <summary>
	/// When input is turned off, any vault and pull are ended. Time warp is also stopped unless a
	/// Tutorial_sect_02_behavior object exists in the scene.
	/// </summary>
	public virtual void OnAllowInputChanged(bool newAllowInputValue)
	{
		if(!newAllowInputValue)
		{
			if (PlayerData._isVaulting)
			{
				ActionVaultEnd();
			}
			
			if (IsPulling)
			{
				ActionPullStop();
			}
			
			if (PlayerData._isTimeWarping && !FindObjectOfType<Tutorial_sect_02_behavior>())
			{
				ActionTimeWarpStop();
			}
		}
	}
}
