/*
 * Drives the grappling-hook crosshair every frame. Icons start in their default state, then the
 * hook runs a range test along the camera's forward, and the result code chooses the hook or
 * no-hook icon. The same test moves an animator "Range" value toward a curve reading, and a lock
 * sound plays once when that value saturates. The energy ring and air-dash icon follow the player
 * data, and the whole group fades when the player looks straight at a nearby drone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class CrossHair : MonoBehaviour
{
    #region Publics
    public CanvasGroup CrosshairGroup;

    public Image CrosshairPoint;
    public Image CrosshairHook;
    public Image CrosshairNoHook;
    public GameObject CrosshairLocked;
    public Image CrosshairAirDash;
    public ParticleSystem RangeClick;

    [Header("TimeWarp")]
    public Image CrosshairTimewarp;
    public AnimationCurve TimewarpAlphaChange;
    public AnimationCurve TimewarpFillAmountChange;

    public AnimationCurve RangeOverShootCurve;


    private PlayerController _targetPlayer;

    private DronBehavior DronCharacter;

    private bool DronIsActive;
    #endregion
    #region Private Variables

    private RaycastHit _hit;
    private float _rayDistance;

    private bool _pointState;
    private bool _hookState;
    private bool _noHookState;
    private const float _rangeMaxDelta = 0.25f;
    private bool _rangeLocked;

    Animator _animatorCrosshair;
    #endregion


    private void Start()
    {
        _animatorCrosshair = GetComponent<Animator>();
        _targetPlayer = GetComponentInParent<PlayerController>();

        DronCharacter = FindObjectOfType<DronBehavior>();
        DronIsActive = DronCharacter != null;

        CrosshairLocked.gameObject.SetActive(false);
        if (OptionManager.GameDataIsLoaded)
        {
            transform.localScale = Vector3.one * OptionManager.GameDataLoaded.CrosshairSize;
        }
    }

    private float _rangeParamValue;
    private RaycastHit _rangeTestHit;

    void Update()
    {
        // Reapplies the crosshair size option whenever it changes while playing.
        if (OptionManager.GameDataIsLoaded && transform.localScale.x != OptionManager.GameDataLoaded.CrosshairSize)
        {
            transform.localScale = Vector3.one * OptionManager.GameDataLoaded.CrosshairSize;
        }

        _pointState = true;
        _hookState = _noHookState = false;
        CrosshairLocked.gameObject.SetActive(false);

        // 2 is the result when the hook is unavailable; in this method 1 shows the hook icon, 2
        // shows the no-hook icon, and 0 lets the range value decay.
        int range = 2;

        if (_targetPlayer.Hook.gameObject.activeInHierarchy && !_targetPlayer._startingAbilities.PreventHook)
        {
            // Alpha runs from 0.6 to 1 with the time-warp value.
            CrosshairGroup.alpha = Mathf.Lerp(0.6f, 1, _targetPlayer.PlayerData.ActiveTimeWarpValue);
            // The test ray reaches past the chain length by the time of the overshoot curve's last
            // key.
            range = _targetPlayer.Hook.HookRangeTest(out _rangeTestHit, _targetPlayer.PlayerCam.transform.forward * (_targetPlayer.Hook.WarpedChainLength + RangeOverShootCurve.keys.Last().time));

            _hookState = range == 1;
            if (range == 2)
            {
                _noHookState = true;
                // Full alpha while the hook is launching, half otherwise.
                CrosshairNoHook.color = CrosshairNoHook.color.SetAlpha(_targetPlayer.Hook.ActiveState == GrapplingHookState.Launching ? 1 : 0.5f);
            }

            CrosshairLocked.SetActive(_targetPlayer.Hook.IsLocked);

            // The curve is read at hit distance minus chain length, which is negative while the
            // hit is within reach. Each frame moves the value at most 0.25, so a swing from 0 to 1
            // takes four frames whatever the frame rate.
            _rangeParamValue = range == 0 ? Mathf.MoveTowards(_rangeParamValue, 0f, _rangeMaxDelta) :
            Mathf.MoveTowards(_rangeParamValue, Mathf.Clamp01(RangeOverShootCurve.Evaluate(_rangeTestHit.distance - _targetPlayer.Hook.WarpedChainLength)), _rangeMaxDelta);

        }
        else
        {
            CrosshairGroup.alpha = Mathf.Lerp(0.6f, 1, _targetPlayer.PlayerData.ActiveTimeWarpValue);
            _rangeParamValue = Mathf.MoveTowards(_rangeParamValue, 0f, _rangeMaxDelta);
        }


        _animatorCrosshair.SetFloat("Range", _rangeParamValue);
        // Hysteresis: the sound and particles fire once above 0.99 with result 1, and re-arm only
        // after the value drops below 0.7.
        if (_rangeParamValue > 0.99f && range == 1)
        {
            if (!_rangeLocked)
            {
                _targetPlayer.GetSoundList["sfx_range_locked"].Play();
                RangeClick.Play();
                _rangeLocked = true;
            }
        }
        else if (_rangeParamValue < 0.7f)
        {
            _rangeLocked = false;
        }




        // SetActive is called only when the wanted state differs from the current one.
        if (_pointState != CrosshairPoint.gameObject.activeSelf)
        {
            CrosshairPoint.gameObject.SetActive(_pointState);
        }
        if (_hookState != CrosshairHook.gameObject.activeSelf)
        {
            CrosshairHook.gameObject.SetActive(_hookState);
        }
        if (_noHookState != CrosshairNoHook.gameObject.activeSelf)
        {
            CrosshairNoHook.gameObject.SetActive(_noHookState);
        }
        if (_targetPlayer.PlayerData._canAirDash != CrosshairAirDash.gameObject.activeSelf)
        {
            CrosshairAirDash.gameObject.SetActive(_targetPlayer.PlayerData._canAirDash);
        }

        // Energy as a fraction of EnergyMax, which must be nonzero.
        var fillAmount = _targetPlayer.PlayerData._energy / _targetPlayer.PlayerData.EnergyMax;
        CrosshairTimewarp.fillAmount = TimewarpFillAmountChange.Evaluate(fillAmount);
        // The hue comes from the energy gauge, or black if the gauge has no image; alpha eases
        // toward the curve value at a rate of 5 per second.
        CrosshairTimewarp.color = _targetPlayer.EnergyGage.ActiveColor.GetValueOrDefault().
            SetAlpha(Mathf.Lerp(CrosshairTimewarp.color.a, TimewarpAlphaChange.Evaluate(fillAmount), 5 * Time.deltaTime));
        // The ring turns by 180° times its fill, so a fill of 0.5 turns it 90°.
        CrosshairTimewarp.transform.localRotation = Quaternion.AngleAxis(180 * CrosshairTimewarp.fillAmount, Vector3.forward);

        if (DronIsActive)
        {
            // The dot product is 1 when the camera looks straight at the drone.
            var angle = Vector3.Dot(_targetPlayer.PlayerCam.transform.forward, (DronCharacter.Body.position - _targetPlayer.PlayerCam.transform.position).normalized);
            var dist = Vector3.Distance(DronCharacter.Body.position, _targetPlayer.transform.position);

            // Looking straight at the drone (dot 1) from 10 units or less scales alpha to 0, and
            // below a dot of 0.9 the factor is 1. The effect fades out between 10 and 20 units.
            CrosshairGroup.alpha *= Mathf.Lerp(Mathf.InverseLerp(1, 0.9f, angle), 1, Mathf.InverseLerp(10, 20, dist));
        }

    }
}
