/*
 * A coroutine yield that keeps waiting until the singleton for T has registered itself.
 */
using UnityEngine;

public class WaitForManager<T> : CustomYieldInstruction where T : Component
{
    public override bool keepWaiting => !GenericSingleton<T>.IsInstantiated;
}
