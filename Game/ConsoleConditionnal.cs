/*
 * Invokes the inspector-set Desktop event once when the object starts.
 */
using Rewired;
using UnityEngine;
using UnityEngine.Events;
using InputAction = Rewired.InputAction;

public class ConsoleConditionnal : MonoBehaviour
{
    public UnityEvent SwitchConsole;
    public UnityEvent Desktop;
    private void Start()
    {
        Desktop?.Invoke();
    }
}
