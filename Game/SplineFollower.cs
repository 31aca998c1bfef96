/*
 * Moves a rigidbody along the nearest of one or more Curvy splines. Each frame it finds the
 * nearest point on the chosen spline and steps ahead along the spline by the object's distance
 * from that point, at least one unit. It then eases velocity toward that target at Speed and faces
 * along the velocity, using the spline's up vector. Just after spawning it also adds the target
 * player's movement, weighted by PlayerSpeedCurve over the time since Awake. Nothing moves until
 * FollowSplines receives at least one spline.
 */
using FluffyUnderware.Curvy;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SplineFollower : MonoBehaviour
{
    Rigidbody _rigidBodyRef;

    private bool _canMove;
    /// <summary>
    /// Spline TF of the nearest point. GetTF sets it every frame, and MoveBy then advances it in
    /// place.
    /// </summary>
    private float _TFCache;

    List<CurvySpline> _targetSplines;
    /// <summary>
    /// The chosen spline is always read through this wrapper, which is built around GetNewSpline in
    /// Awake.
    /// </summary>
    TimeBufferedValue<CurvySpline> GetSplineToFollow;
    Vector3 _closestPointToSpline;

    public float Speed = 20;
    public float SpeedLerpAmount = 5;

    public AnimationCurve PlayerSpeedCurve = Curves.LinearCurve;

    PlayerController _targetPlayer;
    Vector3 _playerLastPos;
    float _playerPositionIncident;

    Animator _animator;

    float _tsStart;

    CurvySpline GetNewSpline()
    {
        // With a single spline the distance sort is skipped.
        if (_targetSplines.Count == 1)
        {
            return _targetSplines.First();
        }

        Vector3 tempDistance;
        return _targetSplines.OrderBy(a =>
        {
            // Each spline is ranked by the squared world distance from this object to its nearest
            // point. The position is converted to spline-local space for the query, and the result
            // is converted back to world space.
            a.GetNearestPointTF(a.transform.worldToLocalMatrix.MultiplyPoint(transform.position), out tempDistance);
            return (a.ToWorldPosition(tempDistance) - transform.position).sqrMagnitude;
        }).First();
    }

    void Awake()
    {
        GetSplineToFollow = new TimeBufferedValue<CurvySpline>(GetNewSpline, null, 0.1f);
        _rigidBodyRef = GetComponent<Rigidbody>();

        _animator = GetComponent<Animator>();

        _tsStart = Time.time; 
    }

    void Update()
    {
        if (!_canMove)
            return;

        {
            // After, process player movement to not noticed frame delay
            if (_playerPositionIncident > 0)
            {
                // Follow spline to capture player inertia
                var distancePlayer = (_targetPlayer.transform.position - _playerLastPos);
                // Adds the player's movement since the last frame, scaled by the weight: at 1 the
                // ghost moves exactly as far as the player did. Lerp clamps the weight to the 0..1
                // range.
                transform.position = Vector3.Lerp(transform.position, transform.position + distancePlayer, _playerPositionIncident);

                _playerLastPos = _targetPlayer.transform.position;
                // The weight is updated only inside this block, so once the curve gives 0 or less
                // the block stops and never runs again.
                _playerPositionIncident = PlayerSpeedCurve.Evaluate(Time.time - _tsStart);
            }

            // At TF 0.99 or above the animator runs three times faster; the speed is never set
            // back.
            if (_TFCache >= 0.99f)
                _animator.speed = 3;

            // Velocity closes SpeedLerpAmount times deltaTime of the gap each frame. For example,
            // 5 at 60 fps covers about 8% of the gap per frame.
            _rigidBodyRef.velocity = Vector3.Lerp(_rigidBodyRef.velocity, GetTargetSpeed(), SpeedLerpAmount * Time.deltaTime);
            ProcessRotation();
        }
    }

    void ProcessRotation()
    {
        transform.rotation = Quaternion.LookRotation(_rigidBodyRef.velocity.normalized, GetSplineToFollow.GetValue().GetOrientationUpFast(_TFCache));
    }

    Vector3 GetTargetSpeed()
    {
        return (GetCurveTarget() - transform.position).normalized * Speed;
    }

    Vector3 GetCurveTarget()
    {
        GetTF();

        int tempInt = 1;
        // The step length is the local-space distance from this object to its nearest spline
        // point, clamped to at least 1, so a ghost far from the spline aims further ahead.
        var a = GetSplineToFollow.GetValue().MoveBy(ref _TFCache, ref tempInt, Mathf.Max((GetSplineToFollow.GetValue().transform.worldToLocalMatrix.MultiplyPoint(transform.position) - _closestPointToSpline).magnitude, 1));
        Vector3 worldPosCache = GetSplineToFollow.GetValue().ToWorldPosition(a);

        // Debug marker drawn at the target point.
        Utils.DrawSphere(worldPosCache, 0.1f, Color.green, 5f);

        return worldPosCache;
    }

    void GetTF()
    {
        _TFCache = GetSplineToFollow.GetValue().GetNearestPointTF(GetSplineToFollow.GetValue().transform.worldToLocalMatrix.MultiplyPoint(transform.position), out _closestPointToSpline);
    }

    public void FollowSpline(CurvySpline splineToFollow)
    {
        FollowSplines(splineToFollow);
    }

    public void FollowSplines(params CurvySpline[] splinesToFollow)
    {
        _targetSplines = new List<CurvySpline>(splinesToFollow);
        // An empty array leaves the follower unable to move.
        _canMove = _targetSplines.Count != 0;

        if (_canMove)
        {
            // A chosen spline whose Count is below 1 makes the follower destroy itself.
            if (GetSplineToFollow.GetValue().Count < 1)
            {
                Debug.LogWarning("Level Spline is too short, need to have 1 Segment minimum for a SplineFollower to work");
                _canMove = false;
                Destroy(gameObject);
            }
            else
            {
                // The initial push is half of Speed along forward, so ProcessRotation has a
                // non-zero velocity to face. If SetTargetPlayer was called first, as
                // GhostHelperSpawner does, Speed already includes the player boost.
                _rigidBodyRef.velocity = transform.forward * Speed * 0.5f;

                ProcessRotation();
            }
        }
    }

    public void SetTargetPlayer(PlayerController targetPlayer)
    {
        _targetPlayer = targetPlayer;
        if (targetPlayer != null)
        {
            // Adds 75% of the player's current speed to Speed. For example, a base of 20 with the
            // player at 20 gives 35. Each call adds the boost again.
            Speed += _targetPlayer.RigidbodyRef.velocity.magnitude * 0.75f;

            _playerLastPos = targetPlayer.transform.position;
            // Full weight on the first frames; after that, PlayerSpeedCurve sets it.
            _playerPositionIncident = 1;
        }

    }
}
