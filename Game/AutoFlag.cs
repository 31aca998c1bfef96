/*
 * Polls each frame until the BrainCloud manager is ready with a non-blank country, then puts that
 * country's flag on this object's Image and stops; without an Image it never polls.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutoFlag : MonoBehaviour
{
    private Image _targetImage;

    private void Awake()
    {
        _targetImage = GetComponent<Image>();
        enabled = _targetImage != null;
    }

    private void Update()
    {
        if (GenericSingleton<BrainCloudManager>.IsInstantiated && BrainCloudManager.IsReady &&
            !string.IsNullOrWhiteSpace(BrainCloudManager.PlayerCountry))
        {
            _targetImage.sprite = CountriesFlags.LoadFlag(BrainCloudManager.PlayerCountry.ToLower());
            _targetImage.enabled = false;
            _targetImage.enabled = true;
            enabled = false;
        }
    }
}
