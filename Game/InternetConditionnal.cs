/*
 * Mirrors the BrainCloud ready flag into two inspector events: Start fires one for the current
 * value, then each OnReadyUpdated change fires the matching one until the object is destroyed.
 */
using UnityEngine;
using UnityEngine.Events;

public class InternetConditionnal : MonoBehaviour
{
    public UnityEvent OnConnectionFound;
    public UnityEvent OnConnectionLost;

    private void Start()
    {
        BrainCloudManager.OnReadyUpdated += OnReadyChange;
        OnReadyChange(BrainCloudManager.ReadyValueStatic);
    }

    private void OnReadyChange(bool value)
    {
        if (value)
        {
            OnConnectionFound?.Invoke();
        }
        else
        {
            OnConnectionLost?.Invoke();
        }
    }

    private void OnDestroy()
    {
        BrainCloudManager.OnReadyUpdated -= OnReadyChange;
    }
}
