/*
 * Chases a target transform each time GhostUpdate is called, at a speed read from the _speed curve
 * at the given elapsed time, then faces the target. The Reset and Skip animator triggers bracket
 * the spawn animation, and ResetTransform returns it to the spawn point.
 */
using DG.Tweening;
using UnityEngine;


public class InfiniteGhost : MonoBehaviour
{
    [SerializeField] private float _maxStartDistanceToTarget = 50f;

    [Header("References")]
    [SerializeField] private Animator _animator;
    [SerializeField] private Transform _spawnPoint;

    [Header("Metrics")]
    [SerializeField] private AnimationCurve _speed;

    public void StartSpawnAnimation()
    {
        _animator.SetTrigger("Reset");
    }

    public void EndSpawnAnimation()
    {
        _animator.SetTrigger("Skip");
    }

    public void ResetTransform()
    {
        transform.position = _spawnPoint.position;
        transform.rotation = _spawnPoint.rotation;
    }

    public void GhostUpdate(Transform target, float elapsedTime)
    {
        Vector3 direction = (target.position - transform.position).normalized;
            
        float speed = GetCurrentSpeed(elapsedTime);
        Vector3 velocity = direction * speed;

        Vector3 dtVelocity = transform.position + velocity * Time.deltaTime;
        float distance = Vector3.Distance(dtVelocity, target.position);
            
        // The allowed lag grows with speed relative to the curve's first key: with
        // _maxStartDistanceToTarget 50, a first key of 5 and a current speed of 10, the ghost may
        // trail up to 100 units before it is pulled closer.
        float wantedDistance = _maxStartDistanceToTarget * (speed / _speed.keys.First().value);
            
        if (distance > wantedDistance)
        {
            transform.position += direction * (distance - wantedDistance);
        }
        else
        {
            transform.position = dtVelocity;
        }
            
        transform.LookAt(target);
    }

    private float GetCurrentSpeed(float elapsedTime)
    {
        return _speed.Evaluate(elapsedTime);
    }
}
