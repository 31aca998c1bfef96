/*
 * Moves and rescales an object between a closed and an open shape. Awake records the starting
 * world position as the open position and derives the closed position from it, then optionally
 * snaps to the closed state. Open and Close each start a coroutine that animates toward the
 * target. Assigning the Coroutine property stops any animation already running, so the latest call
 * always wins. SetOpenState and SetCloseState set an in-between state directly, with no animation.
 */
using System.Collections;
using UnityEngine;

public class CubeShaper : MonoBehaviour
{
    [SerializeField]
    private bool _startClosed = true;
    [SerializeField]
    private Vector3 _closeLocalScale;
    [SerializeField]
    private Vector3 _openLocalScale;
    
    [Header("Metrics")]
    [SerializeField]
    private Vector3 _normalizedCenter = Vector3.down;
    
    [Header("Timings")]
    [SerializeField]
    private float _closeDuration;
    [SerializeField]
    private float _openDuration;

    private Vector3 _closePosition;
    private Vector3 _openPosition;

    [Space]
    [SerializeField]
    private bool _saveOpenScaleOnValidate = true;

    private Coroutine _coroutine;
    private Coroutine Coroutine
    {
        set
        {
            if(_coroutine != null)
            {
                StopCoroutine(_coroutine);
            }
            _coroutine = value;
        }
    }

    public float CloseDuration => _closeDuration;
    public float OpenDuration => _openDuration;

    private void Awake()
    {
        // The offset is _normalizedCenter scaled per axis by the renderer's world-space half size.
        // For example, a bounds size of (2,4,2) with the default (0,-1,0) gives an offset of
        // (0,-2,0), so the closed position sits 2 units below the open one. Without a Renderer the
        // normalized value is used as a raw offset.
        Vector3 localOffset = _normalizedCenter;
        if(TryGetComponent<Renderer>(out var renderer))
        {
            Vector3 halfSize = renderer.bounds.size * .5f;
            localOffset.x *= halfSize.x;
            localOffset.y *= halfSize.y;
            localOffset.z *= halfSize.z;
        }

        _openPosition = transform.position;
        _closePosition = _openPosition + localOffset;

        if(_startClosed)
        {
            transform.position = _closePosition;
            transform.localScale = _closeLocalScale;
        }
    }
    public void Close()
    {
        Coroutine = StartCoroutine(Shape(_closeLocalScale, _closeDuration, false));
    }
    public void Open()
    {
        Coroutine = StartCoroutine(Shape(_openLocalScale, _openDuration, true));
    }
    public void SetOpenState(float ratio)
    {
        // A ratio of 0 is fully closed and 1 is fully open. Vector3.Lerp clamps the ratio, so
        // values outside 0..1 stop at the ends.
        transform.position = Vector3.Lerp(_closePosition, _openPosition, ratio);
        transform.localScale = Vector3.Lerp(_closeLocalScale, _openLocalScale, ratio);
    }
    public void SetCloseState(float ratio)
    {
        SetOpenState(1 - ratio);
    }
    private IEnumerator Shape(Vector3 newScale, float duration, bool open)
    {
        Vector3 startScale = transform.localScale;

        // The duration is scaled by the share of the full scale range still to cover. With an open
        // magnitude of 3, a closed magnitude of 1 and a current magnitude of 2, opening takes
        // |(3-2)/(3-1)| = half of _openDuration.
        float scaleRange = _openLocalScale.magnitude - _closeLocalScale.magnitude;
        if(scaleRange != 0)
        {
            duration *= Mathf.Abs((newScale.magnitude - startScale.magnitude) / scaleRange);
        }

        float eT = 0;

        while(true)
        {
            // Position always runs across the full close-open span, while scale starts from the
            // current scale.
            float ratio = duration > 0 ? eT / duration : 1f;
            transform.position = Vector3.Lerp(_closePosition, _openPosition, open ? ratio : 1 - ratio);
            transform.localScale = Vector3.Lerp(startScale, newScale, ratio);
            
            // The check comes after the assignments, so on the last pass the ratio is at least 1
            // and the clamped lerp lands exactly on the target.
            if(eT > duration)
            {
                break;
            }

            eT += Time.deltaTime;
            yield return null;
        }
    }
}
