/*
 * A keyboard-lighting event: sends a value under its event name to the lighting device's client.
 * SendEvent sends every time unless told otherwise; AutoUpdate sends only when the value changes;
 * PlayEvent sends the event on (value 1).
 */
using GameSense;
using UnityEngine;

public class SO_Bind_Event : ScriptableObject
{
    public string EventName;

    [System.NonSerialized]
    private int? _lastValue;

    public void SendEvent(int value, bool forceSend = true)
    {
        if (!forceSend && _lastValue == value)
        {
            return;
        }
        _lastValue = value;
        GSClient.SendEvent(EventName, value);
    }

    public void AutoUpdate(int value)
    {
        SendEvent(value, false);
    }

    public void PlayEvent()
    {
        SendEvent(1);
    }
}
