/*
 * Passes EventSystem select and deselect events on to two UnityEvents that can be set in the
 * inspector.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class SentSenderLevelDiv : MonoBehaviour, IDeselectHandler, ISelectHandler
{
    public UnityEvent OnSelectEvent, OnDeSelectEvent;

    public void OnDeselect(BaseEventData eventData)
    {
        OnDeSelectEvent.Invoke();
    }

    public void OnSelect(BaseEventData eventData)
    {
        OnSelectEvent.Invoke();
    }
}
