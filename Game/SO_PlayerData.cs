/*
 * A ScriptableObject asset holding the player's tuning values together with runtime state shared
 * by the player states. Fields marked NonSerialized are not saved to the asset and start from
 * their initializers. HideInInspector fields are still serialized but hidden from the editor. The
 * grounded and airborne states read the gravity rotation, the Rewired player and the vault,
 * wall-ride and air-dash flags from here.
 */
using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;

[CreateAssetMenu(fileName="NewPlayerData" , menuName="CyberHook/PlayerData")]
public class SO_PlayerData : SO_CharacterData
{
    [HideInInspector]
    public bool _canAirDash = true;
    [HideInInspector]
    public float ActiveTimeWarpValue = 1;
    [HideInInspector]
    public float _activeWarpAmount = 1;
    [NonSerialized]
    public Vector3 _gravityModifier = Vector3.down;
    /// <summary>
    /// Rotates world down onto the current gravity direction. With the default of down, it is the
    /// identity. With _gravityModifier set to up, it is a 180-degree turn. The states apply its
    /// inverse to work in a frame where gravity is -Y.
    /// </summary>
    public Quaternion GetGravityRotation => Quaternion.FromToRotation(Vector3.down, _gravityModifier);
    [NonSerialized]
    public Vector3 _baseGravityModifier = Vector3.down;
    [NonSerialized]
    public List<GravityZone> _currentGravZones = new List<GravityZone>();
    public float PlayerGravityRotationDuration = .1f;
    public MouseLook _mouseLook;

    [NonSerialized] public float _hookRetractTimeStamp = 0;
    /// <summary>
    /// Source of the "Move X" and "Move Y" axes that the movement states read.
    /// </summary>
    public Player _rewiredPlayer;
    [HideInInspector]
    public float _cameraStartFov = 60;

    [NonSerialized] 
    public Vector3 _dynamicVelocity;
    [NonSerialized] 
    public int _dangerLevel = 0;
    [NonSerialized] 
    public Color _dangerColor;
    
    [Space]
    public AnimationCurve GravityRotationCurve;
    
    [Header("Energy")]
    public float EnergyMax = 2;
    public float EnergyPerShot = .3f;
    [NonSerialized] 
    public float _energy = 2;
    [NonSerialized] 
    public bool _allowTimeWarp = true;
    [NonSerialized] 
    public bool _allowShoot = true;
    [NonSerialized] 
    public bool _allowHook = true;
    [NonSerialized] 
    public bool _allowAirDash = true;

    [Header("TimeWarp")]
    public float MinEnergyForTimeWarp = 1;

    public float EnergyUsedPerSecond = .5f;

    [HideInInspector]
    public bool _canSlowTime = true;

    public float TimeScaleValue = .1f;
    public float FovMaxAdd = 5;
    public float VignettingMaxValue = -5;

    [Header("Grappling")] 
    public float PullingAcceleration = 50;

    public float PullingBrakeMultiplier = 2;
    [NonSerialized]
    public bool _canVault = true;

    public float ShootSpamDecreaseDelay = .2f;
    [Space]
    public float ShootSpamIncreaseAmount = .1f;
    
    [Header("Jump")]
    [NonSerialized]
    public float _jumpLastTimeStamp = 0;
    [NonSerialized] 
    public float _jumpLockOutTimeStamp = 0f;

    [Header("Ground Boost")]
    public Vector2 GroundBoostVector = new Vector2(1, .1f);
    [HideInInspector]
    public bool _isTimeWarping;
    [NonSerialized]
    public float _timeStampStartPulling;
    [NonSerialized]
    public float _timePulling;
    [NonSerialized]
    public bool _isPullMaxed;

    public AnimationCurve PullSpeedCurve;
    public AnimationCurve ReversePullSpeedCurve;
    [NonSerialized]
    [Space]
    public float _lastTimeShoot = 0;
    [NonSerialized]
    public float _currentShootSpamAmount;
    public AnimationCurve ShootSpamDecreaseSpeed;

    [Header("Vault")]
    [NonSerialized]
    public Vector3 _vaultDirection = Vector3.zero;
    [NonSerialized]
    public bool _hasReleasedVault;
    [NonSerialized]
    public float _vaultTimeRemaining;
    [NonSerialized]
    public bool _isVaulting = false;
    /// <summary>
    /// The airborne state checks this before entering a wall ride.
    /// </summary>
    [NonSerialized]
    public bool _isWallRiding = false;

    public AnimationCurve GroundBoostCurve;
    public AnimationCurve GroundBoostDecreaseCurve;
    [HideInInspector]
    public float _boostTimeCharged;
    public float MinChargeForBoost = .2f;
    public float MinChargeForLock = .5f;

    [Header("Gamesense")]
    public SO_Bind_Event_Animation GS_Airdash_active_event;
    public SO_Bind_Event_Animation GS_Death_event;
    public SO_Bind_Event_Animation GS_Win_event;
    public SO_Bind_Event_Animation GS_Hook_event;
    public SO_Bind_Event_Animation GS_Shoot_event;
    public SO_Bind_Event_Animation GS_Timewarp_event;
    [Space]
    public SO_Bind_Event GS_Controls_event;
    public SO_Bind_Event GS_Energy_event;
    /// <summary>
    /// The grounded state sends 1 through this event each time the player lands.
    /// </summary>
    public SO_Bind_Event GS_Airdash_event;
}
