/*
 * Shows the tracked rigidbody's speed in km/h as a three-digit label, averaged over the last ten
 * frames. The component disables itself when it has no TextMesh Pro label.
 */
using TMPro;
using UnityEngine;

public class SpeedTracker : MonoBehaviour
{
    #region Variables
    public Rigidbody RigidBToTrack;
    private TextMeshProUGUI _targetText;
    #endregion

    private float[] previousValues = new float[10];

    void Start()
    {
        _targetText = GetComponent<TextMeshProUGUI>();
        if (_targetText == null)
        {
            this.enabled = false;
        }
    }

    void Update()
    {
        if (RigidBToTrack == null || _targetText == null)
        {
            return;
        }

        // m/s times 3.6 gives km/h, stored in a ten-slot ring buffer indexed by frame count.
        previousValues[Time.frameCount % previousValues.Length] = RigidBToTrack.velocity.magnitude * 3.6f;
        // Floored and zero-padded, so 7.9 shows "007".
        _targetText.text = Mathf.FloorToInt(GetAverageFromPreviousValues()).ToString("000");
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
