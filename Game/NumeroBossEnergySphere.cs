/*
 * Animates a power's sphere by scaling its renderer: Activate grows it to scale 2, Deactivate
 * shrinks it to zero and Amplify grows it to _bigScale. Each change runs ToggleSphere, which turns
 * the kill-zone collider off, can turn it on again once _activateColliderDelay has passed, and
 * calls ResetPower when the target scale is zero.
 */
using System.Collections;
using UnityEngine;

public class NumeroBossEnergySphere : NumeroBossPower
{
    [SerializeField] private float _growDuration = .3f;
    [SerializeField] private float _activateColliderDelay = .5f;
    [SerializeField] private float _bigScale = 10f;

    protected override void Awake()
    {
        base.Awake();

        _renderer.transform.localScale = Vector3.zero;
        // Both base durations are set to the scale animation length.
        _activationDuration = _deactivationDuration = _growDuration;
    }

    public override void ResetPower()
    {
        base.ResetPower();
        _renderer.transform.localScale = Vector3.zero;
    }

    public override void Activate()
    {
        base.Activate();
        StartCoroutine(ToggleSphere(Vector3.one * 2));
    }

    public override void Deactivate()
    {
        base.Deactivate();
        StartCoroutine(ToggleSphere(Vector3.zero)); //taget no radius
    }

    public void Amplify()
    {
        StartCoroutine(ToggleSphere(Vector3.one * _bigScale)); //target big radius
    }

    private IEnumerator ToggleSphere(Vector3 targetScale)
    {
        Vector3 startScale = _renderer.transform.localScale;
        // eT advances by the boss's custom delta time, so the scale follows the boss's time scale;
        // with 0.3 s growth, 0.15 s in gives halfway between the start and target scales.
        float eT = 0;

        SoundListPower["StartSound"]?.Play();

        SetColliderStatus(false);

        while (true)
        {
            _renderer.transform.localScale = Vector3.Lerp(startScale, targetScale, eT / _growDuration);
            // The collider can only be re-enabled on a frame where the loop runs before the end
            // test breaks out.
            if (eT >= _activateColliderDelay && !_killZone.enabled)
            {
                SetColliderStatus(true);
            }
            if (eT >= _growDuration)
            {
                break;
            }

            eT += NumeroBossController.CustomDeltaTime;

            yield return null;
        }

        // After shrinking to nothing the power is fully reset.
        if (targetScale == Vector3.zero)
            ResetPower();
    }
}
