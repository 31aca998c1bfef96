/*
 * Shows an amount out of a maximum on one or more UI Image fill bars, easing between values in a
 * coroutine shaped by an animation curve. An optional instant bar jumps straight to a lower value,
 * or to any value if allowed, while on a rise it animates with the other bars. The offset variants
 * delay the animation. Init must run first because every ratio divides by the maximum.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FillBar : MonoBehaviour
{
    [SerializeField] private List<Image> _fillBars;
    [SerializeField] private Image _instantFillBar = null;
    [SerializeField] private bool _instantWithPositiveAmount = false;

    /// <summary>
    /// When true, each delayed update runs in its own untracked coroutine, so several can fire.
    /// When false, a new delayed update cancels whatever is pending or running.
    /// </summary>
    [SerializeField] private bool _startAtFirstOffset = true;
    [Space]
    [SerializeField] private float _updateDuration = 1f;
    [SerializeField] private float _updateOffset = 0.5f;
    [SerializeField] private AnimationCurve _fillCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

    private Coroutine _fillCoroutine;

    private float _maxAmount;
    private float _amount;
    public float Amount => _amount;

    public void Init(float maxAmount, float startRatio = 1f)
    {
        _maxAmount = maxAmount;
        SetAmount(maxAmount * startRatio, 0f);
    }

    public void ResetAmount(float resetRatio = 1f)
    {
        SetAmount(_maxAmount * resetRatio, 0f);
    }

    public void SetAmount(float newAmount)
    {
        SetAmount(newAmount, _updateDuration);
    }

    public void SetAmount(float newAmount, float duration)
    {
        UpdateAmount(newAmount, duration);
    }

    public void SetAmountOffset(float newAmount)
    {
        SetAmountOffset(newAmount, _updateDuration, _updateOffset);
    }

    public void SetAmountOffset(float newAmount, float duration, float offset)
    {
        if(offset == 0f || duration == 0f)
        {
            SetAmount(newAmount, duration);
            return;
        }

        bool hasUpdateInstantBar = false;

        // The instant bar is set before the delay, so a drop shows on it immediately while the
        // other bars wait.
        if(_instantFillBar)
        {
            hasUpdateInstantBar = TryUpdateInstantBar(newAmount);
        }

        if (_startAtFirstOffset)
        {
            StartCoroutine(UpdateFillAmountOffset(newAmount, duration, offset, hasUpdateInstantBar));
            return;
        }

        if (_fillCoroutine != null)
            StopCoroutine(_fillCoroutine);

        _fillCoroutine = StartCoroutine(UpdateFillAmountOffset(newAmount, duration, offset, hasUpdateInstantBar));
    }

    private void UpdateAmount(float newAmount, float duration, bool hasUpdateInstantBar = false)
    {
        bool needToFillInstantBar = false;
        
        // Zero duration sets every bar and the amount in one step, without a coroutine.
        if (duration == 0f)
        {
            for (int i = 0; i < _fillBars.Count; i++)
                _fillBars[i].fillAmount = newAmount / _maxAmount;

            _amount = newAmount;
            
            if (_instantFillBar)
                UpdateInstantBar(newAmount);

            return;
        }

        // A rise that has not already been shown on the instant bar is animated on it together
        // with the main bars.
        if (_instantFillBar && !hasUpdateInstantBar)
        {
            if(!TryUpdateInstantBar(newAmount))
                needToFillInstantBar = true;
        }

        if (_fillCoroutine != null)
            StopCoroutine(_fillCoroutine);

        _fillCoroutine = StartCoroutine(UpdateFillAmount(newAmount, duration, needToFillInstantBar));
    }

    private bool TryUpdateInstantBar(float newAmount)
    {
        // For example, with an amount of 50, a new value of 30 updates the instant bar, but 70
        // does not unless positive amounts are allowed.
        if (_instantWithPositiveAmount || newAmount <= _amount)
        {
            UpdateInstantBar(newAmount);
            return true;
        }

        return false;
    }

    private void UpdateInstantBar(float newAmount)
    {
        _instantFillBar.fillAmount = newAmount / _maxAmount;
    }

    private IEnumerator UpdateFillAmount(float newAmount, float duration, bool fillInstantBar = false)
    {
        // Starts from the first bar's current fill, so an interrupted animation continues from
        // where it stopped. The list must not be empty.
        float startRatio = _fillBars[0].fillAmount;
        float endRatio = newAmount / _maxAmount;

        float eT = 0f;
        while (true)
        {
            // For example, going from ratio 0.2 to 0.6 over 1 s, a linear curve gives 0.4 at 0.5
            // s.
            var currentRatio = Mathf.Lerp(startRatio, endRatio, _fillCurve.Evaluate(eT / duration));

            for (int i = 0; i < _fillBars.Count; i++)
                _fillBars[i].fillAmount = currentRatio;

            _amount = _maxAmount * currentRatio;

            if (fillInstantBar)
                _instantFillBar.fillAmount = currentRatio;

            if (eT >= duration)
                break;

            eT += Time.deltaTime;

            yield return null;
        }

        // Replaces the amount rebuilt from the eased ratio with the exact target.
        _amount = newAmount;
    }

    private IEnumerator UpdateFillAmountOffset(float newAmount, float duration, float offset, bool hasUpdateInstantBar)
    {
        yield return new WaitForSeconds(offset);
        UpdateAmount(newAmount, duration, hasUpdateInstantBar);
    }
}
