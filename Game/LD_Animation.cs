/*
 * Freezes an Animator-driven level object at load, then replays it from its default states
 * whenever the level's camera animation or countdown starts. LevelInit caches the animator, all
 * child colliders and an optional idle sound emitter, subscribes LevelStartCallback to both
 * LevelManager events and sets the animator speed to 0. LevelStartCallback rewinds each layer and
 * arms a delay that FixedUpdate counts down in fixed steps before restoring speed 1. After that,
 * FixedUpdate pushes AnimationSpeed into a Speed parameter on each step. OnDestroy removes both
 * subscriptions.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class LD_Animation : BaseLevelObject
{
    /// <summary>
    /// Written on each fixed step to the animator's Speed parameter, when it has one, once the
    /// start delay is over; the animator's own speed stays 1.
    /// </summary>
    public float AnimationSpeed = 1.0f;
    public float DelayAnimation = 0.0f;

    [FMODUnity.EventRef]
    public string AnimationIdleSound;

    [HideInInspector]
    public Animator _animator;

    [HideInInspector]
    public string[] _animatorDefaultStates;

    private float _timeSinceStart = 0.0f;

    private bool _waitForInit = false;

    private Collider[] _animatedColliders;

    private FMODUnity.StudioEventEmitter idleEvent;

    #region Classes
    /// <summary>
    /// Tracks a collider's world pose between successive Update calls, so callers can read how far
    /// it moved and turned, and how that motion carries a nearby point.
    /// </summary>
    public class ColliderAnimationState
    {
        private Collider _targetCollider;
        private Vector3 pos;
        private Vector3 _oldPos;
        private Quaternion rot;
        private Quaternion _oldRot;

        public Vector3 posChange;
        public Quaternion rotChange;
        public float fixedTimeStamp;

        public Collider TargetCollider
        {
            get { return _targetCollider; }
        }

        public ColliderAnimationState(Collider parentCollider)
        {
            _targetCollider = parentCollider;
            Update();
        }

        public void Update()
        {
            _oldPos = pos;
            _oldRot = rot;
            pos = _targetCollider.transform.position;
            rot = _targetCollider.transform.rotation;
            posChange = pos - _oldPos;
            // The delta is chosen so that rotChange * _oldRot equals rot.
            rotChange = rot * Quaternion.Inverse(_oldRot);
            fixedTimeStamp = Time.fixedTime;
        }

        public void Reset()
        {
            _oldPos = pos = _targetCollider.transform.position;
            _oldRot = rot = _targetCollider.transform.rotation;
            fixedTimeStamp = Time.fixedTime;
            posChange.Set(0f, 0f, 0f);
            rotChange.Set(0f, 0f, 0f, 1f);
        }

        public Vector3 GetPositionOffsetFromPoint(Vector3 otherWorldPoint)
        {
            Vector3 localOffset = otherWorldPoint - pos;
            // The result is the translation plus the swing of the point around the collider's
            // position. With rotChange at 90° about Y and localOffset (1,0,0), the rotated offset
            // is (0,0,-1), so the result is posChange + (-1,0,-1).
            return posChange + (rotChange * localOffset - localOffset);
        }
    }
    #endregion


    #region Init
    protected override void LevelInit()
    {
        _animator = GetComponent<Animator>();
        idleEvent = GetComponent<FMODUnity.StudioEventEmitter>();
        if (idleEvent != null)
        {
            idleEvent.Event = AnimationIdleSound;
            idleEvent.Play();
        }

        _animatedColliders = GetComponentsInChildren<Collider>(true);
        LevelManager.OnCamAnimStart += LevelStartCallback;
        LevelManager.OnCountdownStart += LevelStartCallback;

        DeactivateAnimator();
    }
    #endregion

    #region Main Functions

    private void LevelStartCallback()
    {
        if(_animator == null) { return; }

        ResetAnimator();
        DeactivateAnimator();
        _timeSinceStart = 0.0f;
        _waitForInit = true;

        // Runs one countdown step at once, so with DelayAnimation 0 the first step already exceeds
        // it and the animator restarts inside this call.
        FixedUpdate();
    }

    private void FixedUpdate()
    {
        if (_waitForInit)
        {
            _timeSinceStart += Time.fixedDeltaTime;
            // The test is strictly greater. With DelayAnimation 0.5 and 0.02 s steps, the animator
            // starts after roughly 25 to 26 steps, depending on float rounding.
            if (_timeSinceStart > DelayAnimation)
            {
                ActivateAnimator();
                _waitForInit = false;
            }

            return;
        }

        if (_animator.HasParameter("Speed"))
        {
            _animator.SetFloat("Speed", AnimationSpeed);
        }

        ProcessColliderChanges();
    }

    private void ProcessColliderChanges()
    {

    }

    public void ResetAnimator()
    {
        for (int layer = 0; layer < _animator.layerCount; ++layer)
        {
            if (layer < _animatorDefaultStates.Length)
            {
                // Each layer restarts its listed state at normalized time 0; layers past the end
                // of the array are left as they are.
                _animator.Play(_animatorDefaultStates[layer], layer, 0f);
            }
        }
    }

    public void Restart(bool isHardReset)
    {
    }

    public void ActivateAnimator()
    {
        _animator.speed = 1.0f;
    }

    public void DeactivateAnimator()
    {
        _animator.speed = 0.0f;
    }

    public void UnHookPlayerIfNecessary()
    {
        // The colliders were gathered including inactive children, so hooking onto any of them
        // counts.
        if (Array.IndexOf(_animatedColliders, LevelManager.Instance.Player.Hook.HookedColliderPrimary) != -1)
        {
            Debug.Log("UnHooked the player through animation");

            LevelManager.Instance.Player.ForceHookRetractAnim();
        }
    }
    #endregion
    private void OnDestroy()
    {
        // The events are static, so without this they would keep calling LevelStartCallback on
        // this destroyed object.
        LevelManager.OnCountdownStart -= LevelStartCallback;
        LevelManager.OnCamAnimStart -= LevelStartCallback;
    }
}
