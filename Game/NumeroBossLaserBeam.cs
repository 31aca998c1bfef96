/*
 * Stretches a laser's preview mesh and beam renderer along z so they reach the first barrier on
 * the laser's line. _maxRatio, the fraction of the renderer's world depth to show, is the beam's z
 * scale and the lerp factor for the preview length. UpdateTargetPos sets it from a barrier
 * raycast, and UpdateScaleToTarget sets it from the distance to a point. The coroutines animate
 * the preview and beam scales over time. _init marks a completed preview toggle, after which
 * UpdateTargetPos keeps resizing both parts.
 */
using System.Collections;
using UnityEngine;

public class NumeroBossLaserBeam : NumeroBossLaser
{
    [SerializeField]
    private AnimationCurve _animationCurve;
    [SerializeField]
    private float _forceMaxDistance;

    [SerializeField]
    private LayerMask _barrierLayer = -1;
    [SerializeField]
    private float _previewToggleDuration = 1f;
    [SerializeField]
    private float _rayGrowDuration = 0.5f;

    [Space]
    [SerializeField]
    private float _maxDistanceOffset = 10f;

    private float _maxDistance = 2000f;
    private float _maxRatio = 1f;
    private Vector3 _previewStartScale;
    private Vector3 _previewCloseScale;
    private Vector3 _previewOpenScale;
    private Vector3 _rayCloseScale;
    private Vector3 _rayOpenScale;
    private bool _init;

    protected override void Awake()
    {
        // The renderer's world-space depth is the length that ratio 1 stands for; with 2000 and a
        // hit at 490 plus the offset of 10, the ratio is 0.25.
        _maxDistance = _renderer.GetComponent<Renderer>().bounds.size.z;
        // Overrides the inherited durations so ActivationDuration reports the ray grow time and
        // DeactivationDuration the preview toggle time.
        _activationDuration = _rayGrowDuration;
        _deactivationDuration = _previewToggleDuration;

        _previewOpenScale = _preview.transform.localScale;
        // The open preview is made as long as it is wide; the start pose has zero length, and the
        // closed pose keeps its length but has zero width.
        _previewOpenScale.z = _previewOpenScale.x;
        _previewStartScale = _previewOpenScale;
        _previewStartScale.z = 0f;
        _previewCloseScale = _previewOpenScale;
        _previewCloseScale.x = 0f;
        _previewCloseScale.y = 0f;

        // A closed ray keeps full length but has zero width, so ToggleRay toward _rayOpenScale
        // widens it.
        _rayOpenScale = Vector3.one;
        _rayCloseScale = _rayOpenScale;
        _rayCloseScale.x = 0f;
        _rayCloseScale.y = 0f;
        base.Awake();
    }
    public override void ResetPower()
    {
        base.ResetPower();
        _preview.transform.localScale = _previewStartScale;
        _renderer.transform.localScale = _rayCloseScale;
        // Cleared so UpdateTargetPos does not resize anything until a preview toggle completes
        // again, unless _forceMaxDistance is positive.
        _init = false;
    }
    public override void UpdateTargetPos(Vector3 targetPos)
    {
        transform.LookAt(targetPos);
        // Only colliders in _barrierLayer, within the full beam length, shorten the beam.
        if (Physics.Raycast(_renderer.transform.position, transform.forward, out var hitData, _maxDistance, _barrierLayer))
        {
            _maxRatio = (hitData.distance + _maxDistanceOffset) / _maxDistance;
        }
        else
        {
            _maxRatio = 1f;
        }

        if (_init || _forceMaxDistance > 0)
        {
            _preview.transform.localScale = Vector3.Lerp(_previewStartScale, _previewOpenScale, _maxRatio);
            // This also forces beam width to 1, unlike UpdateScaleToTarget, which keeps the
            // current width.
            _renderer.transform.localScale = new Vector3(1f, 1f, _maxRatio);
        }
    }
    public void UpdateScaleToTarget(Vector3 targetPos)
    {
        // Adds 5 units beyond the offset; scales are rewritten only when the ratio actually
        // changes.
        float newMaxRatio = (Vector3.Distance(targetPos, transform.position) + _maxDistanceOffset + 5) / _maxDistance;
        if (newMaxRatio != _maxRatio)
        {
            _maxRatio = newMaxRatio;
            _preview.transform.localScale = Vector3.Lerp(_previewStartScale, _previewOpenScale, _maxRatio);
            _renderer.transform.localScale = new Vector3(_renderer.transform.localScale.x, _renderer.transform.localScale.y, _maxRatio);
        }
    }

    IEnumerator TogglePreview(Vector3 targetScale, float maxRatio = 1f)
    {
        Vector3 startScale = _preview.transform.localScale;
        // The target length is scaled by the current _maxRatio, while the maxRatio parameter caps
        // the curve's lerp factor.
        targetScale.z *= _maxRatio;
        float eT = 0f;
        while (true)
        {
            _preview.transform.localScale = Vector3.Lerp(startScale, targetScale, Mathf.Min(_animationCurve.Evaluate(eT / _previewToggleDuration), maxRatio));
            if (eT >= _previewToggleDuration)
                break;
            eT += NumeroBossController.CustomDeltaTime;
            yield return null;
        }
        // Set only after the final pass at eT >= duration, so the preview has reached its target
        // first.
        _init = true;
    }

    IEnumerator ToggleRay(Vector3 targetScale)
    {
        Vector3 startScale = _renderer.transform.localScale;
        float eT = 0f;
        while (true)
        {
            _renderer.transform.localScale = Vector3.Lerp(startScale, targetScale, eT / _rayGrowDuration);
            if (eT >= _rayGrowDuration)
                break;
            eT += NumeroBossController.CustomDeltaTime;
            yield return null;
        }
    }
    IEnumerator StopLaserCoroutine()
    {
        yield return StartCoroutine(TogglePreview(_previewCloseScale));
        OnStopped();
    }
}
