/*
 * Caches a getter's result and reads it again only after a real-time delay has passed, so a costly
 * value can be read often while the getter runs at most once per interval. The implicit conversion
 * lets an instance stand in for T.
 */
using System;
using UnityEngine;

public class TimeBufferedValue<T>
{
    private Func<T> _valueGetter;
    private Action<T> _valueSetter;

    private T _bufferedValue;
    private float _bufferedTS;
    private float _updateDelay = 0.001f;

    public TimeBufferedValue(Func<T> valueGetter, Action<T> valueSetter, float _updateDelay = 0.001f)
    {
        _valueGetter = valueGetter;
        _valueSetter = valueSetter;
        this._updateDelay = _updateDelay;
    }

    private bool NeedUpdate()
    {
        // Strict comparison: with a delay of 0.5 and a read at 10.0, calls up to 10.5 return the
        // cached value. _bufferedTS starts at 0, so default(T) comes back until real time first
        // exceeds the delay.
        return Time.realtimeSinceStartup > (_bufferedTS + _updateDelay);
    }

    private void BufferValue()
    {
        _bufferedTS = Time.realtimeSinceStartup;
        _bufferedValue = _valueGetter.Invoke();
    }

    public T GetValue()
    {
        if (NeedUpdate())
        {
            BufferValue();
        }

        return _bufferedValue;
    }

    public static implicit operator T(TimeBufferedValue<T> a)
    {
        return a.GetValue();
    }
}
