/*
 * Forwards select and deselect events to a target behaviour when it implements the matching
 * handler. Otherwise the event is dropped.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SelectTransmitter : MonoBehaviour,  ISelectHandler, IDeselectHandler
{
    public MonoBehaviour target;

    public void OnSelect(BaseEventData eventData)
    {
        (target as ISelectHandler)?.OnSelect(eventData);
    }

    public void OnDeselect(BaseEventData eventData)
    {
        (target as IDeselectHandler)?.OnDeselect(eventData);
    }
}
