/*
 * Writes a float into this object's TextMeshProUGUI using a numeric format string, so 3.14159 with
 * "0.0" shows 3.1.
 */
using UnityEngine;
using TMPro;

public class FloatToString : MonoBehaviour
{
    [SerializeField]
    private string _textFormat = "0.0";

    private TextMeshProUGUI _targetText;
    private void Awake()
    {
        _targetText = GetComponent<TextMeshProUGUI>();
    }

    public void SetText(float val)
    {
        // In the editor the text component is looked up on every call, so calls made before Awake
        // has run still find it.
        if(Application.isEditor)
        {
            _targetText = GetComponent<TextMeshProUGUI>();
        }

        _targetText.text = val.ToString(_textFormat);
    }
}
