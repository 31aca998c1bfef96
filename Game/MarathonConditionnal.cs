using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// This script is used to add conditionnal event when in marathon mode
/// </summary>
public class MarathonConditionnal : MonoBehaviour
{
    //Used to start events on start call
    public bool TriggerOnAwake;

    //The event you will call if marathon mode
    public UnityEvent MarathonActive;
    //The event you will call if not marathon mode
    public UnityEvent NotMarathon;

    void Start()
    {
        if(TriggerOnAwake)
            TriggerEvents();
    }

    //Use this method to start the events manually instead of automatically
    public void TriggerEvents()
    {
        if (MarathonManager.MARATHON_ACTIVE)
            MarathonActive.Invoke();
        else
            NotMarathon.Invoke();
    }
}
