/*
 * Controller for an enemy drone. Awake stores the spawn pose, finds a PlayerController if none is
 * set and loads the child FMOD emitters into a sound list. Start registers the drone with
 * LevelManager once that exists and is ready. Restart either puts the drone back at its spawn pose
 * and restarts its active state, or destroys it when ShouldRestartWithLevel is false. The static
 * CustomTimeScale remaps Time.timeScale for the drone's states, bullets, animator and look-at.
 * When selected in the editor, the drone draws its scan cone and a marker travelling along the
 * patrol spline.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using FluffyUnderware.Curvy;
using UnityEngine;

[LevelSerialized(typeof(EnemyDronSerializer))]
public class EnemyDronController : ACharacterController, ISoundList, IPreventChildSerialization {
    [NonSerialized] public PlayerController _SoughtPlayer;
    
    protected SO_EnemyDronData __castedEnemyDronData;

    [Header("Vars")]
    public bool ShouldRestartWithLevel = true;

    [NonSerialized] private SoundList _enemySoundList = new SoundList();

    [OptionalField]
    public float BehaviorTimeOffset = 0f;

    [Header("Refs")] 
    public Animator AnimatorEnemy;
    public Collider HitBox;
    public LookAtLerp LookAtScript;

    [Header("Particles")]
    public ParticleSystem ChargeParticles;
    public ParticleSystem ShootParticles;

    [Header("Movement")] public CurvySpline PatrolPath;
    public float PatrolSpeed = 10f;
    public CurvyClamping PatrolClampMode = CurvyClamping.Loop;
    [Range(-1, 1)]
    public int PatrolDirection = 1;

    #region Variables
    private Vector3 _spawnPos;
    private Quaternion _spawnRot;

    [NonSerialized] private float _tempEditorTime;
    [NonSerialized] private float _tempEditorTF;
    [NonSerialized] private int _tempEditorDirection;
    #endregion
    
    #region Properties
    public static float CustomDeltaTime {
        get {
	        // A frame longer than one real second counts as zero, so a long hitch does not jump
	        // drone timers forward.
	        if (Time.unscaledDeltaTime > 1) return 0;

	        return CustomTimeScale * UnityEngine.Time.unscaledDeltaTime;
        }
    }
    
    public static float CustomFixedDeltaTime {
	    get {
		    return CustomTimeScale * UnityEngine.Time.fixedUnscaledDeltaTime;
	    }
    }

    /// <summary>
    /// Maps timeScale into 0.05 to 1: for example 0.2 or less (but non-zero) gives 0.05, 0.6 gives
    /// 0.525, and 1 or more gives 1. Exactly 0 gives 0.
    /// </summary>
    public static float CustomTimeScale {
	    get {
		    if (Time.timeScale == 0) return 0;
		    
		    return Mathf.Lerp(0.05f, 1, Mathf.InverseLerp(0.2f, 1, Time.timeScale));
	    }
    }

    /// <summary>
    /// The cast is done once and cached; CharacterData must be an SO_EnemyDronData or the cast
    /// throws.
    /// </summary>
    public SO_EnemyDronData EnemyDronData {
        get {
	        if (__castedEnemyDronData != null)
		        return __castedEnemyDronData;

	        __castedEnemyDronData = (SO_EnemyDronData) CharacterData;
	        return __castedEnemyDronData;
        }
    }

    public SoundList GetSoundList => _enemySoundList;

    #endregion

    protected override void Awake() {
        base.Awake();

        _spawnPos = transform.position;
        _spawnRot = transform.rotation;

        // Keeps a player assigned beforehand, otherwise searches the scene for one.
        _SoughtPlayer = _SoughtPlayer ?? FindObjectOfType<PlayerController>();

        _enemySoundList.Init(GetComponentsInChildren<FMODUnity.StudioEventEmitter>(true));
    }

    private IEnumerator Start() {
	    // Waits for both the instance and the ready flag before registering as a dynamic object.
	    yield return new WaitUntil(() => LevelManager.Instance != null);
	    yield return new WaitUntil(() => LevelManager.IsReady);
	    
        LevelManager.Instance.AddDynamicObject(this);
    }

    public override void Restart(bool isHardReset, bool isSilentRespawn = false) {
	    base.Restart(isHardReset, isSilentRespawn);

	    // Unity's overloaded equality reports a destroyed object as null, so nothing is touched if
	    // the base restart destroyed the drone.
	    if (this == null) { //after base restart and destruction
		    return;
	    }
	    
        if (ShouldRestartWithLevel) {
            transform.position = _spawnPos;
            transform.rotation = _spawnRot;
            // For drone states this switches to the spawning state.
            ActiveState.OnRestart(isHardReset, isSilentRespawn);
            OnRespawn?.Invoke();
        }
        else {
            Destroy(gameObject);
        }
    }

    protected override void Update() {
	    base.Update();
	    LookAtScript.ForceMultiplier = CustomTimeScale;

		// The kill animation keeps normal speed, while other states follow the drone time scale.
		AnimatorEnemy.speed = ActiveState is EnemyDronKillState ? 1 : CustomTimeScale;
    }

    private void OnDrawGizmosSelected() {
        if (AimTransform == null) return;

        Debug.DrawRay(AimTransform.position, Quaternion.AngleAxis(EnemyDronData.ScanAngle * 0.5f, AimTransform.up) * AimTransform.forward * EnemyDronData.ScanRange);
        Debug.DrawRay(AimTransform.position, Quaternion.AngleAxis(-EnemyDronData.ScanAngle * 0.5f, AimTransform.up) * AimTransform.forward * EnemyDronData.ScanRange);
        Debug.DrawRay(AimTransform.position, Quaternion.AngleAxis(EnemyDronData.ScanAngle * 0.5f, AimTransform.right) * AimTransform.forward * EnemyDronData.ScanRange);
        Debug.DrawRay(AimTransform.position, Quaternion.AngleAxis(-EnemyDronData.ScanAngle * 0.5f, AimTransform.right) * AimTransform.forward * EnemyDronData.ScanRange);

        Utils.DrawPartCircle(AimTransform.position, AimTransform.rotation, EnemyDronData.ScanAngle, EnemyDronData.ScanRange);//up down
        Utils.DrawPartCircle(AimTransform.position, Quaternion.AngleAxis(90f, AimTransform.forward) * AimTransform.rotation, EnemyDronData.ScanAngle, EnemyDronData.ScanRange);//left right

        // Cap circle of the cone: centred cos(half angle) × range ahead with radius sin(half
        // angle) × range. For example, 90° and 20 give about 14.14 for both.
        Utils.DrawCircle(AimTransform.position + AimTransform.forward * (Mathf.Cos(EnemyDronData.ScanAngle * Mathf.Deg2Rad * 0.5f) * EnemyDronData.ScanRange), Quaternion.AngleAxis(90f, AimTransform.right) * AimTransform.rotation, Mathf.Sin(EnemyDronData.ScanAngle * 0.5f * Mathf.Deg2Rad) * EnemyDronData.ScanRange);//dome cap
        
        if (PatrolPath != null) {
            // After more than a second without drawing, the direction is reset from
            // PatrolDirection, but the position on the spline carries on.
            if (Time.realtimeSinceStartup - _tempEditorTime > 1f) { 
                _tempEditorTime = Time.realtimeSinceStartup; // Assign the first time it is rendered
                _tempEditorDirection = PatrolDirection;
            }

            // Moves the marker by PatrolSpeed times the real time since the last draw, so it
            // travels at patrol speed.
            Utils.DrawSphere(PatrolPath.ToWorldPosition(PatrolPath.MoveBy(ref _tempEditorTF, ref _tempEditorDirection, (PatrolSpeed * (Time.realtimeSinceStartup - _tempEditorTime)), PatrolClampMode, 0.002f)), 0.5f, Color.green); 
            _tempEditorTime = Time.realtimeSinceStartup;
        }
    }
    
	public void ForceSetStartingPoint(Transform target) {
		ForceSetStartingPoint(target.position, target.rotation);
	}

	/// <summary>
	/// Only changes the pose used by the next Restart; the drone itself is not moved.
	/// </summary>
	public void ForceSetStartingPoint(Vector3 point, Quaternion rot) {
		_spawnPos = point;
		_spawnRot = rot;
	}
}
