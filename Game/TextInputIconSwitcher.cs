/*
 * Keeps a TextMeshPro text's sprite asset matched to the last input controller. When GameManager's
 * controller name changes, it picks the keyboard, PS4 or XBOX asset by name, then passes it
 * through OptionManager.GetUpdatedSpriteAsset. It also reapplies that step whenever
 * TextInputIconUpdater announces a rebuilt asset.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TextInputIconSwitcher : MonoBehaviour
{
    public TMP_SpriteAsset KeyboardAsset;
    public TMP_SpriteAsset XBOXAsset;
    public TMP_SpriteAsset PS4Asset;
    public TMP_SpriteAsset SwitchAsset;

    TextMeshProUGUI _targetText;

    string _lastInputControllerName;

    // Start is called before the first frame update
    void Start()
    {
        _targetText = GetComponent<TextMeshProUGUI>();

        TextInputIconUpdater.OnSpriteAssetUpdated += OnSpriteAssetUpdated;
        UpdateSpriteAsset();
    }

    // Update is called once per frame
    void Update()
    {
        if(_targetText == null)
        {
            return;
        }

        if (GameManager.IsInstantiated)
        {
            // The cached name starts null, so the first frame with a name always applies an asset.
            if(GameManager.Instance.LastInputControllerName != _lastInputControllerName)
            {
                // "Mouse", "Keyboard" and "Sony" match case-sensitively, while "playstation"
                // ignores case. For example, "Sony DualShock" gets PS4Asset, and any name that
                // matches nothing falls back to XBOXAsset.
                if (GameManager.Instance.LastInputControllerName.Contains("Mouse") || GameManager.Instance.LastInputControllerName.Contains("Keyboard"))
                {
                    _targetText.spriteAsset = KeyboardAsset;
                }
                else if (GameManager.Instance.LastInputControllerName.Contains("Sony") || GameManager.Instance.LastInputControllerName.ToLower().Contains("playstation"))
                {
                    _targetText.spriteAsset = PS4Asset;
                }
                else
                {
                    _targetText.spriteAsset = XBOXAsset;
                }

                UpdateSpriteAsset();
                _lastInputControllerName = GameManager.Instance.LastInputControllerName;
            }
        }
    }

    private void OnSpriteAssetUpdated(TMP_SpriteAsset asset)
    {
        UpdateSpriteAsset();
    }

    private void UpdateSpriteAsset()
    {
        _targetText.spriteAsset = OptionManager.GetUpdatedSpriteAsset(_targetText.spriteAsset);
    }

    private void OnDestroy()
    {
        // The event is static, so this removes the reference it would otherwise keep to a
        // destroyed object.
        TextInputIconUpdater.OnSpriteAssetUpdated -= OnSpriteAssetUpdated;
    }
}
