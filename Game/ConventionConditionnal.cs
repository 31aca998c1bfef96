using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// This script is used to add conditionnal event while in convention or not
/// by calling TriggerEvents (or on awake) you can add custom behaviour from the inspector
/// </summary>
public class ConventionConditionnal : MonoBehaviour
{
    //Used to start events on awake call
    public bool TriggerOnAwake;

    //The event you will call if not convention mode
    public UnityEvent NormalEvent;

    //The event you will call if convention mode
    public UnityEvent ConventionEvent;

    private void Awake()
    {
        if(TriggerOnAwake)
            TriggerEvents();
    }

    //Use this method to start the events manually instead of automatically
    public void TriggerEvents()
    {
        if (MainManager.CONVENTION_MODE)
            ConventionEvent.Invoke();
        else
            NormalEvent.Invoke();
    }
}
