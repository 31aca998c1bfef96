/*
 * On Awake, compares the saved tutorial phase with TutorialGreaterOrEqual and raises Success or
 * Fail.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Simple script to test if the current player tutorial phase is greater or equal to the target
/// </summary>
public class UICondition_Tutorial : MonoBehaviour
{
    public int TutorialGreaterOrEqual;

    [Space]
    public UnityEvent Success;
    public UnityEvent Fail;

    private void Awake()
    {
        Activate();
    }

    private void Activate()
    {
        // If game data has not loaded yet, neither event fires, and the check is not retried.
        if(!OptionManager.GameDataIsLoaded)
        {
            return;
        }

        // With a threshold of 3, phase 3 raises Success and phase 2 raises Fail.
        if(OptionManager.GameDataLoaded.TutorialPhaseDone >= TutorialGreaterOrEqual)
        {
            Success?.Invoke();
        }
        else
        {
            Fail?.Invoke();
        }
    }
}
