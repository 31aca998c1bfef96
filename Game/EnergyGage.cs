/*
 * Shows energy as a filled image whose colour moves from MinColor to MaxColor by hue. It flashes
 * dark grey when energy is low and toggles an air-dash indicator.
 */
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;

public class EnergyGage : MonoBehaviour
{
    #region Variables

    /// <summary>
    /// Null while no Image has been found.
    /// </summary>
    public Color? ActiveColor { get { return _targetImage?.color; } }

    [SerializeField] private float _flashMinValue = 0.25f;
    [SerializeField] private float _flashSpeed = 0.125f;
    [SerializeField] private float _lerpMinValue = 0.2f;
    [Space]
    [SerializeField] private GameObject _airDashObj;
    [Space]
    [SerializeField] private Color MaxColor = Color.cyan;

    [SerializeField] private Color MinColor = Color.red;

    private Vector3 minHsv = Vector3.zero;

    private Vector3 maxHsv = Vector3.zero;

    private Image _targetImage;
    #endregion

    void Awake()
    {
        _targetImage = GetComponent<Image>();

        _targetImage.fillAmount = 1;

        Color.RGBToHSV(MinColor, out minHsv.x, out minHsv.y, out minHsv.z);
        Color.RGBToHSV(MaxColor, out maxHsv.x, out maxHsv.y, out maxHsv.z);
    }

    public void UpdateValue(float newValue, bool canAirDash)
    {
        // Toggled before the image check, so the indicator still updates when no image exists.
        _airDashObj.SetActive(canAirDash);

        if (_targetImage == null)
        {
            _targetImage = GetComponent<Image>();
            if (_targetImage == null)
            {
                return;
            }
        }

        // With _lerpMinValue 0.2, a value of 0.6 maps to 0.5, and anything at or below 0.2 gives
        // MinColor.
        var active = Mathf.InverseLerp(_lerpMinValue, 1, newValue);
        _targetImage.fillAmount = Mathf.Clamp01(newValue);

        _targetImage.color = ColorExtensions.LerpToColorHue(MinColor, MaxColor, active);

        if (newValue < _flashMinValue)
        {
            // Dark for the first third of each 3×_flashSpeed cycle (0.125 s out of 0.375 s by
            // default), on unscaled time so Time.timeScale has no effect.
            if (((Time.unscaledTime) % (_flashSpeed * 3)) < _flashSpeed)
            {
                _targetImage.color = new Color(0.1f, 0.1f, 0.1f, 1);
            }
        }
    }
}
