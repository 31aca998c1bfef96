/*
 * Reports a hook hit as an on status for listeners. Without CanRepeat only the first hit fires
 * OnActivate, until Restart clears the state.
 */
using UnityEngine;

public class HookActivable : MonoBehaviour, ILevelDynamic, IActivable, IHookActivable
{
    bool _activationState = false;
    public bool CanRepeat;
    public UnityEngine.Events.UnityEvent OnActivate;

    public void HookActivation(RaycastHit colli)
    {
        if(!CanRepeat && _activationState)
        {
            return;
        }
        _activationState = true;
        OnActivate.Invoke();
    }

    public bool GetStatus()
    {
        return _activationState;
    }

    public void Restart(bool isHardReset)
    {
        _activationState=false;
    }
}
