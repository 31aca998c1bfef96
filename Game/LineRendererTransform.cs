/*
 * Keeps a LineRenderer's points on a list of transforms every frame, in edit mode as well. It also
 * feeds LineSpeed into the line's material as _Speed through a property block, so the shared
 * material asset is never changed. Null entries are dropped and the remaining points are packed in
 * order.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(LineRenderer))]
public class LineRendererTransform : MonoBehaviour
{
    public float LineSpeed = 3;
    public Transform[] TargetTransforms;
    public LineRenderer _lineRendererTarget;
    private MaterialPropertyBlock _matPropBlock;

    // Start is called before the first frame update
    void Start()
    {
		if(_lineRendererTarget == null)
        {
            _lineRendererTarget = GetComponent<LineRenderer>();
        }
        _matPropBlock = new MaterialPropertyBlock();
    }

    // Update is called once per frame
    void Update()
    {
        // In edit mode Update can run before a block exists, so one is created on demand.
        if (!Application.isPlaying)
            _matPropBlock = _matPropBlock ?? new MaterialPropertyBlock();

        // Reading the existing block first keeps any other per-renderer properties and changes
        // only _Speed.
        _lineRendererTarget.GetPropertyBlock(_matPropBlock);
        _matPropBlock.SetFloat("_Speed", LineSpeed);
        _lineRendererTarget.SetPropertyBlock(_matPropBlock);

        UpdatePositions();
    }

    private void UpdatePositions()
    {
        if (_lineRendererTarget == null)
        {
            _lineRendererTarget = GetComponent<LineRenderer>();
        }

        if(_lineRendererTarget == null)
        {
            return;
        }

        if (TargetTransforms == null)
        {
            Debug.Log("No target transforms");
            return;
        }

        // The count starts at the full array length and drops by one for each null entry found.
        _lineRendererTarget.positionCount = TargetTransforms.Length;
        int index = 0;
        for (int i = 0; i < TargetTransforms.Length; i++)
        {

            if (TargetTransforms[i] == null)
            {
                _lineRendererTarget.positionCount -= 1;
                // index counts the null entries skipped so far, and later points shift down by
                // that amount. With [A, null, B], the count ends at 2, A goes to slot 0 and B to
                // slot 2-1 = 1.
                index++;
                continue;
            }

            _lineRendererTarget.SetPosition(i - index, TargetTransforms[i]?.position ?? default);
        }
    }
}
