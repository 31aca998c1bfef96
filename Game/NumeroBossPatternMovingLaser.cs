/*
 * Sweeps the laser between two transforms while the pattern runs. UpdateCallback works only
 * between laser init and the schedule end. It evaluates _movementCurve at a ratio and passes the
 * result to a movement handler. Awake chooses that handler once from _circularMovement: linear
 * interpolation or spherical interpolation. ResetLaser puts the laser back at the start pose.
 */
using UnityEngine;

public class NumeroBossPatternMovingLaser : NumeroBossPatternLaser
{
    [SerializeField]
    private Transform _startTransform;
    [SerializeField]
    private Transform _endTransform;
    [SerializeField]
    private bool _circularMovement;

    [SerializeField]
    private AnimationCurve _movementCurve;
    [SerializeField, Min(0)]
    private float _movementDuration;
    [SerializeField, ReadOnly]
    private float _maxDuration;

    private event System.Action<float> onMovement;

    private float _MovementRatio
    {
        get
        {
            float time;
            // A movement shorter than the on time loops: with 2 s of movement and 5 s on, time 4.5
            // gives 0.25. Otherwise one pass spans the whole on time.
            if (_movementDuration < _laserOnDuration)
            {
                time = (_laserOnTime % _movementDuration) / _movementDuration;
            }
            else
            {
                time = _laserOnTime / _laserOnDuration;
            }
            return _movementCurve.Evaluate(time);
        }
    }

    protected override void Awake()
    {
        base.Awake();
        if (_circularMovement)
        {
            onMovement = SlerpedMovement;
        }
        else
        {
            onMovement = LerpedMovement;
        }
    }
    public override void ResetLaser()
    {
        base.ResetLaser();
        onMovement?.Invoke(0f);
    }
    
    protected override void UpdateCallback()
    {
        if (!_laserInit || IsLaserStopped())
        {
            return;
        }
        onMovement(_MovementRatio);
    }

    private void LerpedMovement(float ratio)
    {
        _laser.transform.position = Vector3.Lerp(_startTransform.position, _endTransform.position, ratio);
        _laser.transform.rotation = Quaternion.Lerp(_startTransform.rotation, _endTransform.rotation, ratio);
    }

    private void SlerpedMovement(float ratio)
    {
        // Circular mode slerps local positions, moving along an arc about the parent's origin and
        // blending the distance from it.
        _laser.transform.localPosition = Vector3.Slerp(_startTransform.localPosition, _endTransform.localPosition, ratio);
        _laser.transform.rotation = Quaternion.Slerp(_startTransform.rotation, _endTransform.rotation, ratio);
    }


}
