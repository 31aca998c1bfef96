/*
 * Colours an image from a gradient using a value smoothed over the last five frames, and flashes
 * it with _flashColor while that value stays under _flashMinValue. In this class the value comes
 * only from the image's own fill, optionally inverted, when _useImageFill is set.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ImageFlasher : MonoBehaviour
{
    #region Variables

    [Header("Flash")]
    [SerializeField] private float _flashMinValue = 0.25f;
    [SerializeField] private float _flashUpTime = 0.02f;
    [SerializeField] private float _flashDownTime = 0.2f;
    [SerializeField] private Color _flashColor = Color.black;


    [SerializeField] private Image _targetImage;
    [SerializeField] private bool _useUnscaledTime;
    [SerializeField] private bool _useImageFill;
    [SerializeField] private bool _invertFillValue;
    public Gradient ColorGradient;

    /// <summary>
    /// Ring buffer of recent values; it starts at zero, so the average climbs over the first five
    /// frames.
    /// </summary>
    private float[] previousValues = new float[5];

    private float _previousTimeCalculated;

    #endregion

    void Start()
    {
        if (_targetImage == null)
        {
            _targetImage = GetComponent<Image>();
        }
    }

    private void Update()
    {
        if (_useImageFill)
        {
            UpdateValue(_invertFillValue ? (1 - _targetImage.fillAmount) : _targetImage.fillAmount);
        }
    }


    void UpdateValue(float newValue)
    {
        // Each frame writes the slot chosen by frame count, overwriting the value from five frames
        // earlier.
        previousValues[Time.frameCount % previousValues.Length] = Mathf.Clamp01(newValue);

        newValue = GetAverageFromPreviousValues();

        _targetImage.color = ColorGradient.Evaluate(newValue);
        if (newValue < _flashMinValue)
        {
            // The phase runs within one up-plus-down cycle, 0.22 s with the defaults.
            var flashCalc = (_useUnscaledTime ? Time.unscaledTime : Time.time) % (_flashDownTime + _flashUpTime);

            // Also flashes when the phase has wrapped since the last call, so a frame that skips
            // the short up window still shows the flash.
            if (flashCalc < _flashUpTime || _previousTimeCalculated > flashCalc)
            {
                _targetImage.color = _flashColor;
            }
            _previousTimeCalculated = flashCalc;
        }
    }

    private float GetAverageFromPreviousValues()
    {
        var valueHolder = 0f;
        for (int i = 0; i < previousValues.Length; i++)
        {
            valueHolder += previousValues[i];
        }

        return valueHolder /= previousValues.Length;
    }
}
