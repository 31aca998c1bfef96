/*
 * Keeps a 1000-sample history of a pulse value taken 240 times a second. Each frame it sends the
 * history to the global shader array _GroundWaveArray, together with PulseColor. P sets the pulse
 * to 1, and holding O keeps it at 1. Otherwise each sample multiplies it by 0.9.
 */
using System.Collections.Generic;
using UnityEngine;

public class GroundWave : MonoBehaviour
{
    public static float FramePulseAmount;
    [ColorUsage(true, true)]
    public Color PulseColor;

    float[] _floatInitArray = new float[1000];
    private float _updatesPersecond = 240f;
    Queue<float> _floatQueue;

    private float _elaspedTimeSinceUpdate;

    void Awake()
    {
        _floatQueue = new Queue<float>(_floatInitArray);
    }

    void Update()
    {
        if (_updatesPersecond <= 0) return;

        if (Input.GetKeyDown(KeyCode.P))
        {
            FramePulseAmount = 1;
        }

        if (Input.GetKey(KeyCode.O))
        {
            FramePulseAmount = 1;
        }

        _elaspedTimeSinceUpdate += Time.deltaTime;

        // One sample per 1/240 s of elapsed time, with the remainder carried over; a 1/60 s frame
        // gives about four samples.
        while (_elaspedTimeSinceUpdate > 0)
        {
            _elaspedTimeSinceUpdate -= 1 / _updatesPersecond;
            _floatQueue.Dequeue();
            _floatQueue.Enqueue(FramePulseAmount);
            if (!Input.GetKey(KeyCode.O))
            {
                FramePulseAmount *= 0.9f;
            }
        }

        if (_elaspedTimeSinceUpdate <= 0)
        {
            Shader.SetGlobalFloatArray("_GroundWaveArray", _floatQueue.ToArray());
            Shader.SetGlobalColor("_GroundWaveColor", PulseColor);
        }
    }
}
