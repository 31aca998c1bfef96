/*
 * Draws a fading aim line while the owning player is time-warping. Each frame it raycasts from the
 * player camera along its forward axis, moves the line's end point to the hit and eases a shader
 * alpha toward the warp amount, or toward zero with no hit or no warp. The alpha is written
 * through a MaterialPropertyBlock, so it is set per renderer.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class AimLine : MonoBehaviour
{
    private PlayerController _targetPlayer;
    private LineRenderer _lineRef;
    private Transform _targetPoint;
    private RaycastHit _hitRef;

    [Range(0, 1)]
    public float _displayedAlphaValue;

    private MaterialPropertyBlock _matPropBlock;

    void Awake()
    {
        _targetPlayer = GetComponentInParent<PlayerController>();
        _lineRef = GetComponent<LineRenderer>();
        // The end point is the first child of the line renderer's transform, so Awake needs that
        // child to exist.
        _targetPoint = _lineRef.transform.GetChild(0);

        _matPropBlock = new MaterialPropertyBlock();
    }
    void Update()
    {
        bool hasHit = false;

        float targetAlpha = 0;

        if (_targetPlayer.PlayerData._isTimeWarping)
        {
            // Ray length and layer mask come from the hook's chain settings.
            hasHit = Physics.Raycast(_targetPlayer.PlayerCam.transform.position,
                _targetPlayer.PlayerCam.transform.forward, out _hitRef,
                _targetPlayer.Hook.MaxChainLength, (int) _targetPlayer.Hook.CollisionMask);
        }

        if (hasHit)
        {
            _targetPoint.position = _hitRef.point;

            targetAlpha = _targetPlayer.PlayerData._isTimeWarping ? _targetPlayer.PlayerData._activeWarpAmount : 0;
        }

        // SmoothStep clamps its t, so at 60 fps t is about 0.33 and the alpha closes part of the
        // gap each frame; any frame longer than 0.05 s snaps straight to the target.
        _displayedAlphaValue = Mathf.SmoothStep(_displayedAlphaValue, targetAlpha, 20 * Time.unscaledDeltaTime);
        // The block is read first so other properties already on this renderer survive the write.
        _lineRef.GetPropertyBlock(_matPropBlock);
        _matPropBlock.SetFloat("_Alpha", _displayedAlphaValue);
        _lineRef.SetPropertyBlock(_matPropBlock);
    }
}
