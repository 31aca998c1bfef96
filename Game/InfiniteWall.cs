/*
 * Moves a wall along a queue of Curvy splines through its rigidbody, running whatever delegate
 * doAction holds each frame. Init(float) starts on _startSpline with DoActionNormal; AddSpline
 * queues more, taken in order as each one ends, and the wall stops when none is left until another
 * is added. Speed is the _speed curve at the elapsed time times a factor that rises when the
 * target is far. A second mode tracks a current and next target Transform, and the trigger breaks
 * or fades cubes of the current pattern.
 */
using System;
using System.Collections.Generic;
using FluffyUnderware.Curvy;
using UnityEngine;


public class InfiniteWall : MonoBehaviour
{
    [Header("Prefabs")] 
    [SerializeField] private ParticleSystem destructionParticles;
    
    [SerializeField] private float _maxPlayerDistance = 60f;
    
    [Header("References")]
    [SerializeField] private Transform _spawnPoint;
    [SerializeField] private CurvySpline _startSpline;

    [SerializeField] private Rigidbody _rigidBody;
    [SerializeField] private Animator _animator;

    [Header("Metrics")]
    [SerializeField] private AnimationCurve _speed;
    private float _elapsedTime;

    [SerializeField] private float _speedFactor;
    [SerializeField] private float _targetSpeedFactor;
    [SerializeField] private float currentSpeed;

    private const float SPLINE_STEP_SIZE = .001f;
    private List<CurvySpline> _nextSplines = new List<CurvySpline>();
    private CurvySpline _spline;

    private float _TFCache;
    private int _splineDirection = 1;

    public event Action OnReachEnd;

    public void StartSpawnAnimation()
    {
        _animator.SetTrigger("Reset");
    }
    
    public void EndSpawnAnimation()
    {
        _animator.SetTrigger("Skip");
    }

    /// <summary>
    /// Stops movement by clearing doAction and returns to the spawn pose; with _elapsedTime back at
    /// 0, AdaptSpeedToTarget and the resume in AddSpline do nothing until elapsed time is positive
    /// again.
    /// </summary>
    public void ResetWall()
    {
        doAction = null;
        _elapsedTime = 0f;
        _rigidBody.velocity = Vector3.zero;
        _speedFactor = _targetSpeedFactor = 1f;
        transform.position = _spawnPoint.position;
        transform.rotation = _spawnPoint.rotation;
        _nextSplines.Clear();
    }

    private event Action doAction;

    private void Update()
    {
        doAction?.Invoke();
    }

    public void Init(float startElapsedTime = 0f)
    {
        _spline = _startSpline;
        _elapsedTime = startElapsedTime;
        _speedFactor = _targetSpeedFactor = 1f;
        _TFCache = 0f;
        doAction = DoActionNormal;
    }

    public void AddSpline(CurvySpline spline)
    {
        _nextSplines.Add(spline);
        
        // With no current spline and time already running, the wall has run out of splines, so it
        // resumes at once on the new one.
        if (!_spline && _elapsedTime > 0f)
        {
            OnReachSplineEnd();
        }
    }
    
    public void AdaptSpeedToTarget(Vector3 targetPos)
    {
        if(_elapsedTime <= 0f) return;
        
        // The factor stays 1 up to twice _maxPlayerDistance, then grows linearly and caps at 3:
        // with a distance of 60, a target 180 away gives 1 + (3 - 2) = 2, and 240 or more gives 3.
        _targetSpeedFactor = Mathf.Min((1f + Mathf.Max(0f, (Vector3.Distance(targetPos, transform.position) / _maxPlayerDistance) - 2f)), 3f);
    }

    private void DoActionNormal()
    {
        _elapsedTime += Time.deltaTime;
        // Eases toward the target factor at a rate of 10 per second instead of jumping to it.
        _speedFactor = Mathf.Lerp(_speedFactor, _targetSpeedFactor, 10f * Time.deltaTime);
        currentSpeed = GetSpeed(_elapsedTime);
        float speed = GetSpeed(_elapsedTime) * Time.deltaTime;

        // Distance left to the spline's end, measured before the move, so any overshoot past the
        // end can be carried onto the next spline.
        float distToFFEnd = _spline.TFToDistance(1f, CurvyClamping.Loop) - _spline.TFToDistance(_TFCache, CurvyClamping.Loop);
        Vector3 point = GetTargetPoint(speed);
        
        ProcessMovement(point);

        if (_TFCache >= 1f)
        {
            OnReachSplineEnd();
            if (_spline == null) return;
            // Spends the leftover part of this frame's distance on the new spline, starting from
            // its TF of 0.
            point = GetTargetPoint(speed - distToFFEnd);
            ProcessMovement(point);
        }
    }

    private void ProcessMovement(Vector3 targetPoint)
    {
        transform.rotation = Quaternion.Lerp(transform.rotation, _spline.GetOrientationFast(_TFCache) * _spline.transform.rotation, 2f * Time.deltaTime);
        // The velocity is the raw offset to the spline point, not divided by deltaTime.
        _rigidBody.velocity = targetPoint - transform.position;
    }
    
    private void OnReachSplineEnd()
    {
        if (_nextSplines.Count > 0)
        {
            if (_spline == null)
            {
                // doAction was nulled when the queue ran out, so the update delegate has to be
                // reattached.
                doAction += DoActionNormal;
            }
            
            _spline = _nextSplines[0];
            _nextSplines.RemoveAt(0);
        }
        else
        {
            _spline = null;
            doAction = null;
        }

        _TFCache = 0f;

        OnReachEnd?.Invoke();
    }
    
    
    // INFINITE WALL
    private Transform _target;
    private Transform _nextTarget;

    private Quaternion _lastRot;
    private Vector3 _lastPos;
    private Vector3 _shortWay;
    private Vector3 _direction;

    public void Init(Transform target)
    {
        _nextTarget = target;
        _lastPos = _spawnPoint.position;
        _lastRot = _spawnPoint.rotation;
        
        SwitchTarget();
    }

    public void SetNextEnd(Transform target)
    {
        _nextTarget = target;
    }

    private void OnReachTarget()
    {
        OnReachEnd?.Invoke();
        
        _lastPos = _target.position;
        _lastRot = _target.rotation;

        SwitchTarget();
    }

    private void SwitchTarget()
    {
        _target = _nextTarget;
        _shortWay = _target.position - transform.position;
        _direction = _shortWay.normalized;
    }

    private float GetSpeed(float elapsedTime)
    {
        return _speed.Evaluate(elapsedTime) * _speedFactor;
    }

    private Vector3 GetVelocity(float elapsedTime)
    {
        return _direction * GetSpeed(elapsedTime);
    }


    private Vector3 GetTargetPoint(float distance)
    {
        float tfBy = _spline.MoveBy(ref _TFCache, ref _splineDirection, distance, CurvyClamping.Loop, stepSize: SPLINE_STEP_SIZE);
        return _spline.ToWorldPosition(tfBy);
    }

    private void OnTriggerEnter(Collider other)
    {
        // Cubes are affected only while on the start spline, or when the collider belongs to the
        // same LevelPattern as the current spline.
        if (_spline != _startSpline &&
            (_spline == null || other.GetComponentInParent<LevelPattern>() != _spline.GetComponentInParent<LevelPattern>()))
        {
            return;
        }
                
        if (other.transform.parent.GetComponent<BreakableCube>() is var destroyCube && destroyCube != null)
        {
            destroyCube.ForceExplode();
        }
        else if (other.TryGetComponent(out CubeMaterial cube) && cube.TryGetComponent(out MaterialFader fader))
        {
            Instantiate(destructionParticles, fader.transform.position, transform.rotation);
            fader.Hide(0f, 0.3f);
        }
    }
}
